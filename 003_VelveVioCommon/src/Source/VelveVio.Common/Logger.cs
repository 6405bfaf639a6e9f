using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Security;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace VelveVio.Common
{
	/// <summary>
	/// Class to log the application activity information in log file
	/// </summary>
	public class Logger
	{
        private readonly object mylock = new object();

		/// <summary>
		/// core logger object for allowing log into file
		/// </summary>
        private ILog coreLoggerObject = null;
	
		/// <summary>
		/// Bool indicating the logging to be done or not
		/// </summary>
		private bool IsLogRequired = true;

        /// <summary>
        /// Bool indicting the log all information to file or only start/finish of a copy
        /// </summary>
        private bool LogMsgInfo = true; 

        /// <summary>
		/// Parameterize constructor
		/// </summary>
		/// <param name="taskName">Name of logger</param>
		/// <param name="fileName">File name</param>
		/// <param name="appendLog">Option to append logs</param>
		/// <param name="fileSize">Maximum file size</param>
		/// <param name="dotheLogging">Bool indicating the logging to be done or not</param>
        /// <param name="logAllInfo">Bool indicting the log all information to file or only start/finish of a copy</param>
        public Logger(string taskName, string fileName, bool appendLog, long fileSize, bool dotheLogging, bool logAllInfo)
		{
            this.coreLoggerObject = LogManager.GetLogger(taskName);
            this.LogMsgInfo = logAllInfo;
			
            // An appender with the same name is removed and closed first. Otherwise, building a
            // second Logger for the same task would write every line twice.
            RemoveAppender(taskName);
            AddAppender(taskName, createAppender(taskName, fileName, appendLog, fileSize));
			
            // The appender is attached even when logging is off. The flag only gates the Write
            // methods.
            this.IsLogRequired = dotheLogging;
		}

        /// <summary>
        /// This method removes the Appender from logger
        /// </summary>
        /// <param name="taskName"></param>
        public void RemoveAppender(string taskName)
        {
            IAppender appender = FindAppender(taskName);
            if (appender != null)
            {
                log4net.Repository.Hierarchy.Logger log = (log4net.Repository.Hierarchy.Logger)this.coreLoggerObject.Logger;
                log.RemoveAppender(appender);
                appender.Close();
            }
        }

        private void SetLevel(string taskName, string levelName)
        {
            log4net.Repository.Hierarchy.Logger log = (log4net.Repository.Hierarchy.Logger)this.coreLoggerObject.Logger;
            log.Level = log.Hierarchy.LevelMap[levelName];
        }

        private void AddAppender(string taskName, IAppender appender)
        {
            log4net.Repository.Hierarchy.Logger log = (log4net.Repository.Hierarchy.Logger)this.coreLoggerObject.Logger;
            // This keeps events from also reaching appenders of parent loggers.
            log.Additivity = false;
            log.AddAppender(appender);
        }

        private IAppender FindAppender(string taskName)
        {
            // The search covers every appender in the default repository and returns the first one
            // with a matching name, or null if there is none.
            foreach (IAppender appender in LogManager.GetRepository().GetAppenders())
            {
                if (appender.Name == taskName)
                {
                    return appender;
                }
            }

            return null;
        }

		private IAppender createAppender(string taskName, string fileName, bool appendLog, long fileSize )
		{
			RollingFileAppender roller = new RollingFileAppender();
			roller.Name = taskName;
			roller.File = fileName;
			roller.AppendToFile = appendLog;
            // The file is opened and closed around each write, so other processes can open it
            // between writes.
            roller.LockingModel = new FileAppender.MinimalLock();
			roller.RollingStyle = RollingFileAppender.RollingMode.Size;
			// With zero backups, no rolled files are kept, and reaching the size limit restarts
			// the single log file.
			roller.MaxSizeRollBackups = 0;
		
			if ( fileSize > 0 )
			{
				// The size is given in megabytes, so 10 becomes 10 * 1024 * 1024 = 10,485,760
				// bytes.
				fileSize = fileSize * 1024 * 1024;
				roller.MaximumFileSize = fileSize.ToString();
				roller.MaxFileSize = fileSize;
			}
			else
			{
				if(!appendLog)
				{
					// Fallback limit when no size is given and the file is overwritten: 5 * 1024 *
					// 1024 * 1000 = 5,242,880,000 bytes. The cast to long comes first so the
					// product cannot overflow int. When appending with no size, the appender keeps
					// its default limit.
					fileSize = (long)5 * 1024 * 1024 * 1000;
					roller.MaximumFileSize = fileSize.ToString();
					roller.MaxFileSize = fileSize;
				}
			}
			roller.DatePattern = "yyyyMMdd";
			roller.Layout = new log4net.Layout.PatternLayout();
			roller.StaticLogFileName = true;
			roller.ActivateOptions();

			PatternLayout patternLayout = new PatternLayout();
			// The level is printed twice: padded to five characters before the timestamp, and
			// again in brackets after it.
			patternLayout.ConversionPattern = "%-5p%d{yyyy-MM-dd HH:mm:ss}-[%level]- %m%n";
			patternLayout.ActivateOptions();

			roller.Layout = patternLayout;
			// The appender is activated again so the final pattern layout takes effect.
			roller.ActivateOptions();
			
			return roller;
		}

		/// <summary>
		/// Log for Information
		/// </summary>
		/// <param name="message">Message to be put into logger</param>
		public void WriteInfo(string message, bool showMemoryUsage = false)
		{
            // Info lines need both flags. WriteAlways below checks only IsLogRequired, so it still
            // writes when logAllInfo is false.
            if (!this.IsLogRequired || !this.LogMsgInfo)
            {
                // Do not allow the logging to be done unless
                // the LogFlag is set to True
                return;    
            }

	        lock (mylock)
            {
                coreLoggerObject.Info("Logger: " + LoggerDetailedError.RefineMessage(message) + (showMemoryUsage ? " " + LoggerDetailedError.GetMemoryDumpInformation() : ""));
            }
        }

        /// <summary>
        /// Log always irrespective of value of LogFlag
        /// </summary>
        /// <param name="message">Message to be put into logger</param>
        public void WriteAlways(string message, bool showMemoryUsage = false)
        {
            if (!this.IsLogRequired)
            {
                // Do not allow the logging to be done unless
                // the LogFlag is set to True
                return;
            }

            lock (mylock)
            {
                coreLoggerObject.Info("Logger: " + LoggerDetailedError.RefineMessage(message) + (showMemoryUsage ? " " + LoggerDetailedError.GetMemoryDumpInformation() : ""));
            }
        }

		/// <summary>
		/// Log for Error
		/// </summary>
		/// <param name="message">Message to be put into logger</param>
		public void WriteError(string message, bool showMemoryUsage = false)
		{
			if (!this.IsLogRequired)
			{
				// Do not allow the logging to be done unless
				// the LogFlag is set to True
				return;    
			}
			
			coreLoggerObject.Error("Logger: " + LoggerDetailedError.RefineMessage(message) + (showMemoryUsage ? " " + LoggerDetailedError.GetMemoryDumpInformation() : ""));
		}

		/// <summary>
		/// Log for Error
		/// </summary>
		/// <param name="ex">Exception to be put into error log</param>
		public void WriteError(Exception ex)
		{
			WriteError(ex, "");
		}
		
		/// <summary>
		/// Log for Error
		/// </summary>
		/// <param name="ex">Message to be put into error log</param>
		/// <param name="additionalMessage">Additional Message to be put in to Log</param>
		public void WriteError(Exception ex, string additionalMessage)
		{
		    LogDetailedError(ex, additionalMessage);	
		}

        /// <summary>
        /// This method write exception detail into Error Log
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="additionalMessage"></param>
        private void LogDetailedError(Exception ex, string additionalMessage)
        {
            if (!this.IsLogRequired)
            {
                // Do not allow the logging to be done unless
                // the LogFlag is set to True
                return;
            }

            // An exception whose message is exactly this text is not logged at all.
            if (ex.Message == "Thread was being aborted.")
                return;

            System.Text.StringBuilder error = new System.Text.StringBuilder();

            // the first frame outside the logger is the caller
            StackFrame callingFrame = new StackFrame(1, true);
            // Frame 1 may still be inside this class, because WriteError(Exception) reaches here
            // through two overloads. The walk continues until the first frame whose method is
            // declared outside Logger, so the reported caller is the code that asked for the log.
            for (int frame = 2; callingFrame.GetMethod().DeclaringType == typeof(Logger); frame++)
                callingFrame = new StackFrame(frame, true);
            string callingMethodName = callingFrame.GetMethod().Name;
            string callingMethodNamespace = callingFrame.GetMethod().ReflectedType.FullName;

            // "ErrorLineNumber" is only the last five characters of the stack trace. A trace
            // shorter than five characters makes Substring throw.
            string errorlinenumber = ex.StackTrace != null ? ex.StackTrace.Substring(ex.StackTrace.Length - 5) : "";

            error.Append(LoggerDetailedError.RefineMessage(ex.Message) + Environment.NewLine);
            if (ex.InnerException != null)
            {
                error.Append("  " + LoggerDetailedError.RefineMessage(Convert.ToString(ex.InnerException)) + Environment.NewLine);
            }
            if (ex.StackTrace != null)
                error.Append("  " + ex.StackTrace);

            lock (mylock)
            {
                // Memory information is always added for exceptions, unlike the message overloads
                // where it depends on showMemoryUsage.
                string detailedErrorMessage = "Logger: [" + callingMethodNamespace + "." + callingMethodName + "] - ErrorLineNumber "
                                + errorlinenumber + " - " + ex.GetType().ToString() + ' '
                                + Convert.ToString(ex.Message)
                                + LoggerDetailedError.GetMemoryDumpInformation() + Environment.NewLine;

                // WriteError(Exception) passes an empty string, so no "Additional Info" line is
                // added in that case.
                if (additionalMessage != "")
                {
                    detailedErrorMessage = detailedErrorMessage + "Additional Info : " + LoggerDetailedError.RefineMessage(additionalMessage) + Environment.NewLine;
                }

                // The checks run in order and the first match wins. IOException is compared by
                // exact type, not with "is", so FileNotFoundException and other subclasses fall
                // through to their own branches below. Message tests cover both English and French
                // text.
                if (ex is SocketException)
                    coreLoggerObject.Error(detailedErrorMessage + "Reason : Remote Block Copy Agent service is not up on target machine.");
                else if ((ex.GetType() == typeof(System.IO.IOException)) || ex.Message.Contains("The process cannot access the file because it is being used by another process") || ex.Message.Contains("Le processus ne peut pas accéder au fichier car ce fichier est utilisé par un autre processus"))
                    coreLoggerObject.Error(detailedErrorMessage + "Reason : The process cannot access the file because it is being used by another process");
                else if ((ex is SecurityException) || (ex is UnauthorizedAccessException) || ex.Message.Contains("Access to the path") || ex.Message.Contains("Attempted to perform an unauthorized operation")
                    || (ex.Message.Contains("Access to the path") && ex.Message.Contains("is denied")) || ex.Message.Contains("Access is denied : ") || ex.Message.Contains("L'accès au chemin") || ex.Message.Contains("Tentative d'effectuer une opération non autorisée")
                    || (ex.Message.Contains("L'accès au chemin") && ex.Message.Contains("est refusé")) || ex.Message.Contains("Accès refusé :"))
                    coreLoggerObject.Error(detailedErrorMessage + "Reason : Login user does not have access to this path or this folder may be open in explorer or used by other app.");
                else if ((ex is System.IO.FileNotFoundException) || ex.Message.Contains("Could not find file ") || ex.Message.Contains("Invalid File or Directory attributes value") || ex.Message.Contains("Impossible de trouver le fichier ") || ex.Message.Contains("Fichier non valide ou attributs d'annuaire valeur"))
                    coreLoggerObject.Error(detailedErrorMessage + "Reason : This file/folder may be deleted mean while the copy process by some other User/App.");
                else if (ex.Message.Contains("The specified path, file name, or both are too long. The fully qualified file name must be less than 260 characters, and the directory name must be less than 248 characters.") || ex.Message.Contains("Le chemin d'accès spécifié , le nom de fichier , ou les deux sont trop longs . Le nom de fichier complet doit être inférieure à 260 caractères , et le nom du répertoire doit être inférieure à 248 caractères."))
                    coreLoggerObject.Error(detailedErrorMessage + "Reason : Application does not support long path for copying security.");
                else if (ex.Message.Contains(" is not valid for this usage of the type FileSystemRights") || ex.Message.Contains(" ne est pas valide pour cet usage des FileSystemRights de type"))
                    coreLoggerObject.Error(detailedErrorMessage + "Reason : Some FileSystemRights can not be set on target file/folder.");
                else if (ex.Message.Contains("Invalid name.\r\nParameter name: name") || (ex.Message.Contains("Nom invalide") && ex.Message.Contains("Parameter nom : . Nom")))
                    coreLoggerObject.Error(detailedErrorMessage + "Reason : FileSystemRights can not be set on target file/folder if path contains more than 260 characters.");
                else if (ex.Message.Contains("The specified path is invalid") || ex.Message.Contains("Le chemin d'accès spécifié ne est pas valide"))
                    coreLoggerObject.Error(detailedErrorMessage + "Reason : The specified path is invalid or not accessible.");
                else
                    coreLoggerObject.Error(detailedErrorMessage + Convert.ToString(error));
            }
        }
		
	}
}
