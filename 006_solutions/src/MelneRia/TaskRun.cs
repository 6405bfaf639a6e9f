/*
 * Runs one stored copy task from start to finish. Run first calls GetTaskInformation to turn the
 * task's stored option codes into fields, and saves a "Queued" run-history row. It then resolves
 * the source and destination run-as credentials, builds a FileOperation and blocks until its
 * directory copy returns. In finally it saves the final status, raises TaskRunCompleted and starts
 * the email summary on a background thread. FileOperation progress reaches TaskRunProgress
 * subscribers through FileCopyProgress. GetTaskInformation has to run before the FileOperation is
 * built, because the fields it fills are passed to that constructor.
 */
using VelveVio.BlockCopyEngine;
using VelveVio.Common;
using VelveVio.DAL;
using static VelveVio.DAL.Enums;
using log4net;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using System.Windows.Forms;

namespace MelneRia
{
   /// <summary>
   /// Each instance wraps one task object and one execution way, and Run changes that task object
   /// in place (LastRun, FileOperation), so callers see those changes afterwards.
   /// </summary>
   public  class TaskRun
    {
       
       
        #region TaskRun Events
        public delegate void TaskRunStartEventHandler(object sender, FileCopyArg e);
        public delegate void TaskRunProgressEventHandler(object sender, FileCopyArg e);
        public delegate void TaskRunCompletedEventHandler(object sender, FileCopyArg e);
        /// <summary>
        /// All three events carry a FileCopyArg stamped with the execution way. Started is raised
        /// with progress 0 and status "Queued"; completed is normally raised with progress 100 and
        /// the saved history status.
        /// </summary>
        public event TaskRunStartEventHandler TaskRunStarted;
        public event TaskRunProgressEventHandler TaskRunProgress;
        public event TaskRunCompletedEventHandler TaskRunCompleted;
        #endregion
        #region Private Class Members

        //---Task Details
        Task _currentTask = null;
        /// <summary>
        /// These description strings are filled by GetTaskInformation from the task's numeric codes
        /// and handed to FileOperation; an empty string means no option of that kind was set.
        /// </summary>
        string _copyOption = string.Empty;
        string _copyFlag = string.Empty;
        /// <summary>
        /// The filter strings are copied from the task only when the task value is non-empty;
        /// otherwise they stay empty.
        /// </summary>
        string _fileInclusion = string.Empty;
        string _folderInclusion = string.Empty;
        string _fileExclusion = string.Empty;
        string _folderExclusion = string.Empty;
        string _logPath = string.Empty;

        /// <summary>
        /// These are set only when the task's misc options contain LOGSIZE or LOGAPP, and they go
        /// to the Logger rather than to FileOperation.
        /// </summary>
        private int _logSize = 0;
        private bool _splitLogFiles = false;

        TaskExecutionWay _taskExecutionWay;

        /// <summary>
        /// If no Process has been assigned, GetTaskInformation creates one.
        /// </summary>
        Process __process;
        public Process _process
        {
            get { return __process; }
            set { __process = value; }
        }
        //---process History details
        TaskRunHistory _taskRunHistory = null;
        /// <summary>
        /// Created on first use in GetTaskInformation; Run uses it to save the history row before
        /// the copy and again in finally.
        /// </summary>
        VelveVioRepository _taskdal = null;
        protected static readonly log4net.ILog log = LogManager
                                                 .GetLogger(typeof(TaskRun));
        #endregion

        #region Public Class Members
        /// <summary>
        /// Chains to the main constructor with a null task and execution way value 0.
        /// </summary>
        public TaskRun()
            : this(null, 0)
        {
        }
        /// <summary>
        /// Only stores its arguments; nothing is read from the task until Run.
        /// </summary>
        public TaskRun(Task task, TaskExecutionWay taskExecutionWay)
        {
            _currentTask = task;
            // The chained assignment resets all three strings to empty in one statement.
            _logPath = _copyFlag = _copyOption = string.Empty;
            _taskExecutionWay = taskExecutionWay;

        }
        /// <summary>
        /// Creating Task Run History
        /// </summary>
        void GetTaskInformation()
        {
            if (_process == null) _process = new Process();
            if (_taskdal == null)
            {
                _taskdal = new VelveVioRepository();
            }
            if (_taskRunHistory == null)
            {

                // Loads every history row through a fresh repository and keeps the newest "Queued"
                // row for this task, chosen by the highest TaskRunHistoryID. An already queued row
                // is therefore reused rather than a second one being created.
                var taskRunHistory = new VelveVioRepository().GetTaskRunHistory();
                _taskRunHistory = taskRunHistory.Where(history => history.TaskID.Equals(_currentTask.TaskID) && history.Status.Equals("Queued")).OrderByDescending(x => x.TaskRunHistoryID).FirstOrDefault();

                if (_taskRunHistory == null)

                {
                    // When no queued row exists, a new one is built with IsNew set to true and no
                    // ID of its own yet.
                    _taskRunHistory = new TaskRunHistory
                   {
                       TaskID = _currentTask.TaskID,
                       StartTime = DateTime.Now,
                       Status = "Queued",
                       Error = string.Empty,
                       CreatedBy = string.Empty,
                       CreatedOn = DateTime.Now,
                       IsNew = true,
                       IsModified = false
                   };
                }
            }

            
            


            // OptionKey is converted to Int16 and cast to TaskCopyOption, and that enum's
            // description becomes the copy option text.
            var _option = ((TaskCopyOption)Convert.ToInt16(_currentTask.OptionKey));
            _copyOption = _option.GetDescription();


            if (!string.IsNullOrEmpty(_currentTask.FileInc))
            {
                _fileInclusion = _currentTask.FileInc;
            }
            if (!string.IsNullOrEmpty(_currentTask.FileExc))
            {
                _fileExclusion = _currentTask.FileExc;
            }
            if (!string.IsNullOrEmpty(_currentTask.FolderInc))
            {
                _folderInclusion = _currentTask.FolderInc;
            }
            if (!string.IsNullOrEmpty(_currentTask.FolderExc))
            {
                _folderExclusion = _currentTask.FolderExc;
            }
            // OptionFlagValue is a comma list of flag codes. It is sorted as strings, so "10"
            // comes before "2", and each code is parsed and its description appended with a
            // leading space: "3,1" gives " <desc of 1> <desc of 3>". A code that is not a number
            // makes Convert.ToInt16 throw FormatException, which Run's catch records.
            if (!string.IsNullOrEmpty(_currentTask.OptionFlagValue))
            {
                _copyFlag = "";
                foreach (string value in _currentTask.OptionFlagValue.Split(',').OrderBy(x => x.ToString()))
                {
                    var t = ((TaskCopyFlag)Convert.ToInt16(value));

                    _copyFlag += " " + t.GetDescription();

                }
            }

            // Misc codes are handled one at a time; codes not matched by a case in the switch are
            // ignored.
            if (!string.IsNullOrEmpty(_currentTask.OptionMiscValue))
            {
                _logPath = "";

                foreach (string value in _currentTask.OptionMiscValue.Split(',').OrderBy(x => x.ToString()))
                {
                    var t = ((TaskMisc)Convert.ToInt16(value));
                    switch (t)
                    {
                        case TaskMisc.LOG:
                            _logPath += " " + t.GetDescription();

                            // The log file's folder is created if missing. A creation failure is
                            // logged and rethrown, so Run's catch records the error and no copy is
                            // attempted.
                            string dirpath = Path.GetDirectoryName(_currentTask.LogPath);

                            if (!Directory.Exists(dirpath))
                            {
                                // If Directory, Log Directory doesnot, create it  
                                try
                                {
                                    Directory.CreateDirectory(dirpath);
                                }
                                catch (Exception ex)
                                {
                                    WriteToRichCopyLog(@"Error : Error in creating Directory " + dirpath, ex);                             
                                    throw;
                                }
                            }
                            _logPath = _currentTask.LogPath;
                            break;
                        // LOGAPP and LOGSIZE only set the split flag and the size limit for the
                        // Logger; neither reads the log path.
                        case TaskMisc.LOGAPP:
                            _splitLogFiles = true;
                            break;
                        case TaskMisc.LOGSIZE:
                            _logSize = _currentTask.LogSize;
                            break;
                    }
                }
            }

        }
        /// <summary>
        /// Forwards FileOperation progress to TaskRunProgress with this TaskRun as the sender in
        /// place of the original sender. Run's abort handler also uses it to push a "Stopped"
        /// update.
        /// </summary>
        void FileCopyProgress(Object taskItem, FileCopyArg e)
        {

            if (TaskRunProgress != null)
                TaskRunProgress(this, e);



        }

        /// <summary>
        /// Updates the taskrunHistory and TaskItem,raises the events,
        /// checks whether email has to be send.
        /// </summary>
        public void Run()
        {

            // These are declared outside the try so that the catch blocks and finally can read
            // whatever state was reached before a failure.
            FileOperation copy = null;
            string user = Environment.UserName;
            bool status = false;
            string errorStr = string.Empty;
            Logger _logger = null;
            bool IsJobAborted = false;
            try
            {
                //Read all the Task attirbutes and set them to Member Variables

                GetTaskInformation();

                if (_taskRunHistory != null)
                {
                    //Update the Status of Task to Queued
                    _taskRunHistory.CreatedBy = user;
                    // An existing queued row is flagged as modified; a newly built row keeps
                    // IsNew. The flag pair is then handed to SaveTaskRunHistory.
                    _taskRunHistory.IsModified = !_taskRunHistory.IsNew;//if it is not new Task set it to Modified
                    _taskdal.SaveTaskRunHistory(_taskRunHistory);

                    // LastRun is taken from the ModifiedOn of the history row just saved.
                    _currentTask.LastRun = _taskRunHistory.ModifiedOn;
                    // Only a scheduled, non-manual, non-test run whose recurrence type is
                    // ENDAFTEROCCURANCE marks the recurrence completed, and this happens before
                    // copying starts.
                    if (_taskExecutionWay != TaskExecutionWay.TestingRecurrence && !_currentTask.RunManual && _currentTask.RecurrenceScheduled && _currentTask.TaskRecurrence != null && Convert.ToInt16(_currentTask.TaskRecurrence.RecurType) == (int)RecurType.ENDAFTEROCCURANCE)
                        new VelveVioRepository().UpdateTaskRecurrenceCompleted(_currentTask.TaskID);
                    if (TaskRunStarted != null)
                    {
                        var eTaskRun = new FileCopyArg(_taskExecutionWay)
                        {
                            taskID = _currentTask.TaskID,
                            progress = 0,
                            status = "Queued"

                        };
                        TaskRunStarted(this, eTaskRun);
                    }

                }


                //Get Service RunAs User
                var runAsCollection = new VelveVioRepository().GetRunAsAccount();

                //Get Source RunAs User
                var sourceRunAs = runAsCollection.Where(runAs => runAs.RunAsUserID.Equals(_currentTask.SourceRunAsUserID)).FirstOrDefault();
                // Credentials stay empty strings when the run-as ID is not found or is 0. When a
                // match is found, the stored password is decrypted here before being passed to
                // FileOperation.
                string sCurrUserName = "", sCurrPwd = "", DestUserName = "", DestPwd = "", sCurrDomain = "", DestDomain = "";
                if (sourceRunAs != null && sourceRunAs.RunAsUserID != 0)
                {
                    sCurrUserName = sourceRunAs.UserName;
                    sCurrPwd = Encryption.Decrypt(sourceRunAs.Password);
                    sCurrDomain = sourceRunAs.Domain;
                }

                //Get Destination Run As User
                var destinationRunAs = runAsCollection.Where(runAs => runAs.RunAsUserID.Equals(_currentTask.DestinationRunAsUserID)).FirstOrDefault();
                if (destinationRunAs != null && destinationRunAs.RunAsUserID != 0)
                {
                    DestUserName = destinationRunAs.UserName;
                    DestPwd = Encryption.Decrypt(destinationRunAs.Password);
                    DestDomain = destinationRunAs.Domain;


                }

                // TaskConcurrency is parsed through its string form; a failed parse or a value of
                // 0 both give 1 copy task, so "8" gives 8 and 0 gives 1.
                int _tasksCount = 0;
                Int32.TryParse(_currentTask.TaskConcurrency.ToString(), out _tasksCount);
                _tasksCount = (_tasksCount == 0) ? 1 : _tasksCount;
                // All-level logging is on when the LogLevel app setting equals "ALL" in any letter
                // case.
                bool logAllLevels = Convert.ToString(ConfigurationManager.AppSettings["LogLevel"]).ToUpper() == "ALL";
                bool splitLogFiles = false;
                // This config-level flag goes to FileOperation, while the task-level
                // _splitLogFiles goes to the Logger; an unparsable value leaves it false.
                bool.TryParse(Convert.ToString(ConfigurationManager.AppSettings["SplitLogFiles"]), out splitLogFiles);

                // File logging is enabled when the misc list contains the LOG code as text; the ??
                // stops a null list from throwing on Split.
                _logger = new Logger(_currentTask.Name, _logPath, _splitLogFiles, _logSize, (_currentTask.OptionMiscValue ?? "").Split(',').Contains(((int)TaskMisc.LOG).ToString()), logAllLevels);

                //if _logPath empty or unavailable use default
                string logFilePath = string.IsNullOrEmpty(_logPath) ? @"C:\GSRichCopy360Log" : new FileInfo(_logPath).DirectoryName;

                copy = new FileOperation(_logger, _currentTask.TaskID, _currentTask.Source, _currentTask.Destination, _fileInclusion, _fileExclusion,
                    _folderInclusion, _folderExclusion, _copyOption, _copyFlag, _tasksCount, sCurrUserName, sCurrPwd, DestUserName, DestPwd, sCurrDomain, DestDomain, _taskExecutionWay,
                    _currentTask.IpAddress, _currentTask.Port, _currentTask.MinBlockSizeKB, Convert.ToBoolean(_currentTask.UseCompression), Convert.ToBoolean(_currentTask.UseEncryption), splitLogFiles
                    , _currentTask.Name, // add name to identify unique log file for each job
                    logFilePath);

                // The running copy is attached to the task object so other code holding that task
                // can reach it, and it is given the ID of the history row.
                copy.TaskRunHistoryID = _taskRunHistory.TaskRunHistoryID;
                _currentTask.FileOperation = copy;
                // Subscribed before the copy starts so that no progress is missed; finally
                // unsubscribes it.
                copy.FileCopyProgress += FileCopyProgress;


                // Blocks until the whole copy ends and returns whether it succeeded.
                status = copy.CopyAllfilesofDirectory();
                // a kill cancels the copy (TaskScheduler.KillTask), which then ends without an abort
                IsJobAborted = copy.cts.IsCancellationRequested;

            }
            catch (System.Threading.ThreadAbortException)
            {
                // ResetAbort cancels the pending abort, so the thread carries on into finally and
                // the history row is saved as "Stopped".
                IsJobAborted = true;
                System.Threading.Thread.ResetAbort();

                var estoppedEvent = new FileCopyArg(_taskExecutionWay)
                {
                    taskID = _currentTask.TaskID,
                    progress = 0,
                    status = "Stopped"

                };
                FileCopyProgress(this, estoppedEvent);

                if (copy != null)
                {
                    // The cancellation source is dropped so nothing else can signal the aborted
                    // copy.
                    copy.cts = null;
                }
                // the finally raises it once the run history is saved
                if (TaskRunCompleted != null && _taskRunHistory == null) TaskRunCompleted(this, estoppedEvent);
            }
            catch (Exception ex)
            {
                // Only the message is kept for the history row's Error column; the full details go
                // to the log.
                errorStr = ex.Message;
                WriteToRichCopyLog(@"Error : TaskRun.Run()", ex);
                status = false;
            }
            finally
            {
                // Email goes out only when a FileOperation was built and produced its argument
                // object. The background thread works on clones made here, so finally can go on
                // saving history without waiting for mail.
                if (copy != null && copy.FileCopyArgument != null)
                {
                    copy.FileCopyArgument.isJobStopped = IsJobAborted;
                    var taskClone = _currentTask.Clone() as Task;
                    var fileCopyArgClone = copy.FileCopyArgument.Clone() as FileCopyArg;
                    var emailThread = new Thread(() => SendEmailNotification(taskClone, status, fileCopyArgClone));
                    emailThread.IsBackground = true;
                    emailThread.Start();

                }
                if (_taskRunHistory != null)
                {
                    // The assignment sets IsNew to false and yields false, and negating it sets
                    // IsModified to true, so this save always updates the row.
                    _taskRunHistory.IsModified = !(_taskRunHistory.IsNew = false);
                    //Update TaskRun History

                    if (IsJobAborted)
                        _taskRunHistory.Status = "Stopped";
                    else
                        _taskRunHistory.Status = status ? "Successful" : "Error";

                    // Error stays empty unless the general catch captured a message.
                    _taskRunHistory.Error = errorStr;
                    _taskRunHistory.EndTime = DateTime.Now;
                    _taskdal.SaveTaskRunHistory(_taskRunHistory);

                    //Raise the Events

                    if (TaskRunCompleted != null)
                    {
                        var etaskRunComplted = new FileCopyArg(_taskExecutionWay)
                        {
                            taskID = _currentTask.TaskID,
                            progress = 100,
                            status = _taskRunHistory.Status

                        };
                        TaskRunCompleted(this, etaskRunComplted);
                    }
                }



                // The log appender is keyed by the task name and is removed after every run,
                // successful or not.
                if (_logger != null)
                {
                    _logger.RemoveAppender(_currentTask.Name);
                }
                // Unsubscribing and clearing the references leaves no link from the finished copy
                // back to this TaskRun.
                if (copy != null) copy.FileCopyProgress -= FileCopyProgress;
                if (copy != null && copy.cts != null) copy.cts = null;
                if (copy != null) copy = null;
            }
        }
        /// <summary>
        /// The _currentTask parameter hides the field of the same name, so this method reads the
        /// clone passed in by Run. Nothing is sent unless mail is active for the task.
        /// </summary>
        public void SendEmailNotification(Task _currentTask, bool status, FileCopyArg fileCopyArg)
        {

            //SendMail
            if (_currentTask.IsMailActive)
            {

                string emailerror = "";
                var email = CommonFunction.EmailHelper;
                // The shared email settings are cloned so that the recipients and subject set here
                // stay off the shared object used by other runs.
                var crEmail = CommonFunction.Email.Clone();
                //Get the subject and message to be included in the email based on
                //the status of the job
                crEmail.TO = _currentTask.MailTO;
                crEmail.CC = _currentTask.MailCC;
                crEmail.BCC = _currentTask.MailBCC;
                if (fileCopyArg.isJobStopped)
                {
                    crEmail.Subject = Singleton.applicationName + "  - " + _currentTask.Name +
                                      " - Job Stopped";
                }
                else
                    crEmail.Subject = Singleton.applicationName + "  - " + _currentTask.Name +
                                      " - Job " + (status ? "Successful" : "Failed");
                // Placeholders are mostly doubled words swapped by Replace, which is
                // case-sensitive, so "totalSizetotalSize" and "TotalSizeTotalSize" are separate
                // slots.
                string strBody = CommonFunction.EmailMessageTemplate.MailTemplate;
                strBody = strBody.Replace("JobNameJobName", _currentTask.Name);

                strBody = strBody.Replace("RunningAsRunningAs", fileCopyArg.taskExecutionWay + "");
                strBody = strBody.Replace("SourceSource", _currentTask.Source);
                strBody = strBody.Replace("DestinationDestination", _currentTask.Destination);
                strBody = strBody.Replace("LogFilePathLogFilePath", _currentTask.LogPath);
                if (status)
                {


                    // On success the red status span is recoloured green. This must run before the
                    // JobStatus text is replaced, because it matches the span with the placeholder
                    // still in it.
                    strBody = strBody.Replace("<span style=\"font-size:9.0pt;font-family:&quot;Verdana&quot;,&quot;sans-serif&quot;;color:red;\"> JobStatusJobStatus</span>", "<span style=\"font-size:9.0pt;font-family:&quot;Verdana&quot;,&quot;sans-serif&quot;;color:green;\"> JobStatusJobStatus</span>");
                }
                if (fileCopyArg.isJobStopped)
                    strBody = strBody.Replace("JobStatusJobStatus", "Stopped");
                else
                    strBody = strBody.Replace("JobStatusJobStatus",
                                              status ? "Successful" : "Failed");
                // "{0:#,0}" inserts group separators, so 1234567 becomes "1,234,567" under an
                // English culture. The undiscovered-directory count is inserted without this
                // formatting.
                strBody = strBody.Replace("totalDirtoProcess", string.Format("{0:#,0}", fileCopyArg.totalDirtoProcess));
                strBody = strBody.Replace("totalDirCreated", string.Format("{0:#,0}", fileCopyArg.totalDirCreated));
                strBody = strBody.Replace("totalDirectoriesNotDiscovered", fileCopyArg.totalDirectoriesNotDiscovered.ToString());

                strBody = strBody.Replace("totalDirCreationSkipped", string.Format("{0:#,0}", fileCopyArg.totalDirCreationSkipped));
                strBody = strBody.Replace("NumberofFilesProcessedNumberofFilesProcessed", string.Format("{0:#,0}", fileCopyArg.totalProcessedFiles));
                strBody = strBody.Replace("NumberofFilesCopiedNumberofFilesCopied",string.Format("{0:#,0}", fileCopyArg.totalFilesCopied));
                strBody = strBody.Replace("NumberofFilesSkippedNumberofFilesSkipped", string.Format("{0:#,0}", fileCopyArg.totalFilesSkipped));

                // GetBytesinGBMB returns text, so the numeric format pattern leaves that text as
                // it is.
                strBody = strBody.Replace("totalSizetotalSize", string.Format("{0:#,0}", fileCopyArg.GetBytesinGBMB(fileCopyArg.totalSize)));
                strBody = strBody.Replace("totalParseSizetotalParseSize", string.Format("{0:#,0}", fileCopyArg.GetBytesinGBMB(fileCopyArg.totalParseSize)));
                strBody = strBody.Replace("totalCopiedSizetotalCopiedSize", string.Format("{0:#,0}", fileCopyArg.GetBytesinGBMB(fileCopyArg.totalCopiedSize)));
                strBody = strBody.Replace("totalSkippedSizetotalSkippedSize", string.Format("{0:#,0}", fileCopyArg.GetBytesinGBMB(fileCopyArg.totalSkippedSize)));
                strBody = strBody.Replace("NumberofLockedFilesNumberofLockedFiles", string.Format("{0:#,0}", fileCopyArg.totalLockedFilesFound));
                strBody = strBody.Replace("totalFilesCopiedNormally", string.Format("{0:#,0}", fileCopyArg.totalFilesCopiedNormally));
                strBody = strBody.Replace("totalFilesCopiedLocked", string.Format("{0:#,0}", fileCopyArg.totalFilesCopiedLocked));
                strBody = strBody.Replace("NumberofFileCopyErrorsNumberofFileCopyErrors", string.Format("{0:#,0}", fileCopyArg.totalFilesnotCopiedDuetoError));
                strBody = strBody.Replace("NumberofFileCopyErrorsTargetLockedNumberofFileCopyErrorsTargetLocked",
                                          string.Format("{0:#,0}", fileCopyArg.totalFilesnotCopiedDuetoLockTarget));
                strBody = strBody.Replace("NumberofFileCopyErrorsBlockCopyNumberofFileCopyErrorsBlockCopy",
                                          string.Format("{0:#,0}", fileCopyArg.totalFilesnotCopiedDuetoErrorinBlockCopy));
                strBody = strBody.Replace("_dirsSecurityNotCopiedtoTarget", string.Format("{0:#,0}", fileCopyArg.totalDirsSecurityNotCopiedtoTarget));
                strBody = strBody.Replace("_filesSecurityNotCopiedtoTarget", string.Format("{0:#,0}", fileCopyArg.totalfilesSecurityNotCopiedtoTarget));

                strBody = strBody.Replace("_dirNotFoundonSource", string.Format("{0:#,0}", fileCopyArg.totalSourceDirDeletedinMidofOperation));
                strBody = strBody.Replace("_filesNotFoundonSource", string.Format("{0:#,0}", fileCopyArg.totalSourceFilesDeletedinMidofOperation));
                strBody = strBody.Replace("_dirsSyncOnTarget", string.Format("{0:#,0}", fileCopyArg.totalSourceDirSynced));
                strBody = strBody.Replace("_dirsNotSyncOnTarget", string.Format("{0:#,0}", fileCopyArg.totalDirssnotSyncDuetoError));
                strBody = strBody.Replace("_filesSyncOnTarget", string.Format("{0:#,0}", fileCopyArg.totalSourceFilesSynced));
                strBody = strBody.Replace("_filesNotSyncOnTarget", string.Format("{0:#,0}", fileCopyArg.totalFilesnotSyncDuetoError));
                strBody = strBody.Replace("_filesNotDeleteOnSourceAfterMove", string.Format("{0:#,0}", fileCopyArg.totalFilesNotDeletedFromSourceAfterMove));

                strBody = strBody.Replace("TotalSizeTotalSize", fileCopyArg.GetBytesinGBMB(fileCopyArg.totalParseSize));
                strBody = strBody.Replace("TotalCopiedTotalCopied", fileCopyArg.GetBytesinGBMB(fileCopyArg.totalCopiedSize));
                // Negative block-copy savings are clamped to 0 before being converted to text.
                strBody = strBody.Replace("TotalBlockCopyTotalBlockCopy",
                                          fileCopyArg.GetBytesinGBMB(Math.Max(fileCopyArg.totalBytesSavedinBlockCopy, 0)));
                // Times use a 12-hour clock with AM/PM.
                strBody = strBody.Replace("TimeStartedTimeStarted", fileCopyArg.startTime.ToString("MM/dd/yyyy hh:mm:ss tt"));
                strBody = strBody.Replace("TimeFinishedTimeFinished", DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss tt"));
                // Hours come from TotalHours, so a run of 1 day 2 h 3 min 4 s shows "26 Hr:3 Min:4
                // Sec" rather than 2 hours.
                long elapsedTicks = DateTime.Now.Ticks - fileCopyArg.startTime.Ticks;
                TimeSpan elapsedSpan = new TimeSpan(elapsedTicks);
                strBody = strBody.Replace("ElapsedTimeElapsedTime", string.Format("{0} Hr:{1} Min:{2} Sec", (int)elapsedSpan.TotalHours, elapsedSpan.Minutes, elapsedSpan.Seconds));

                // Both the next-run placeholder and its label are removed, since no next run time
                // is filled in here.
                strBody = strBody.Replace("NextRunTimeNextRunTime", "");
                strBody = strBody.Replace("Next Run Time:", "");

                crEmail.Body = strBody;
                // A successful run follows the success-notification setting; any run with status
                // false, including a stopped run, follows the error-notification setting.
                crEmail.IsMailToBeSent = status ? crEmail.IsNotifyForSuccess : crEmail.IsNotifyForError;
                //Send it
                email.SendMail(ref emailerror, crEmail);
            }
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Write the RichCopy Logs
        /// </summary>
        /// <param name="msg">Message that u want to write</param>
        /// <param name="ex">Exception if any</param>
        private void WriteToRichCopyLog(string msg, Exception ex = null)
        {
            // Without an exception the message is logged as info; with one it is logged as an
            // error followed by the detailed exception text.
            if (ex == null)
                log.Info("VelveVio : " + msg);
            else
                log.Error("VelveVio : " + msg + System.Environment.NewLine + LoggerDetailedError.GetDetailedErrorMessage(ex));
        }

        #endregion
    }
}
