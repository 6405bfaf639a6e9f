/*
 * Reads mail settings from the system configuration store on first use and caches them in static
 * fields shared by the whole process. The first access to Email or EmailHelper goes through
 * EmailConfigs, which runs the repository query once and keeps every entry whose name starts with
 * "Mail". Email builds the sender and recipient settings from those entries, and EmailHelper
 * builds the server connection settings. ResetSettings drops all three caches so that the next
 * access reloads them. The class also holds the HTML body used for job notification mails.
 */
using VelveVio.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace VelveVio.DAL
{
    public class CommonFunction
    {
        /// <summary>
        /// A public static field that is not readonly, so any caller can change its value for the
        /// whole process.
        /// </summary>
        public static double BlockCopyRemotableObjectsVersion = 1.00;
        /// <summary>
        /// Null means the entries have not been loaded yet; an empty list that has been loaded
        /// stays cached and is not queried again.
        /// </summary>
        private static List<SystemConfig> emailConfigs = null;
        private static EmailHelper emailHelper = null;

        private static EMail email = null;

        /// <summary>
        /// Clears the caches together, so a changed mail setting reaches both Email and EmailHelper
        /// on their next access. Without this call, the values stay as they were first read.
        /// </summary>
        public static void ResetSettings()
        {
            emailConfigs = null;
            email = null;
            emailHelper = null;
        }
        public static List<SystemConfig> EmailConfigs
        {
            get
            {
                if (emailConfigs == null)
                {
                    // The name match is case-sensitive, so an entry named "mailFrom" is left out.
                    // An entry with a null Name throws here; inside the Email or EmailHelper
                    // getters, that exception is caught and the property returns null.
                    emailConfigs = new VelveVioRepository().GetSystemConfig("", false).Where(s => s.Name.StartsWith("Mail")).ToList();
                }

                return emailConfigs;
            }
        }

        public static EMail Email
        {
            get
            {
                if (email == null)
                {
                    // If an entry is missing, Find returns null and reading .Value throws, which
                    // lands in the catch. The null result is not remembered, so each later access
                    // tries to build the object again from the cached list.
                    try
                    {
                        if (EmailConfigs != null && EmailConfigs.Count > 0)
                        {


                            // Find returns the first entry whose name matches exactly, so if a
                            // name appears twice, only the first entry counts.
                            string From = EmailConfigs.Find(s => s.Name.Equals("MailFrom")).Value;
                            string To = EmailConfigs.Find(s => s.Name.Equals("MailTo")).Value;
                            string CC = EmailConfigs.Find(s => s.Name.Equals("MailCC")).Value;
                            string BCC = EmailConfigs.Find(s => s.Name.Equals("MailBCC")).Value;
                            // Convert.ToBoolean accepts "True" or "false" in any letter case and
                            // returns false for a null string. Text such as "1" or "yes" throws
                            // FormatException, so Email returns null.
                            bool MailSuccessNotification = Convert.ToBoolean(EmailConfigs.Find(s => s.Name.Equals("MailSuccessNotification")).Value);
                            bool MailErrorNotification = Convert.ToBoolean(EmailConfigs.Find(s => s.Name.Equals("MailErrorNotification")).Value);
                            email = new EMail(From, To, CC, BCC, MailSuccessNotification, MailErrorNotification);
                        }
                    }
                    catch
                    {
                        email = null;
                    }
                }

                return email;
            }
        }
        public static EmailHelper EmailHelper
        {
            get
            {
                if (emailHelper == null)
                {
                    try
                    {
                        if (EmailConfigs != null && EmailConfigs.Count > 0)
                        {


                            string MailServer = EmailConfigs.Find(s => s.Name.Equals("MailServer")).Value;
                            string MailUser = EmailConfigs.Find(s => s.Name.Equals("MailUser")).Value;
                            // The password is stored encrypted and is decrypted here. If
                            // decryption throws, EmailHelper stays null, just as it does when an
                            // entry is missing.
                            string MailPassword = VelveVio.Common.Encryption.Decrypt(EmailConfigs.Find(s => s.Name.Equals("MailPassword")).Value);
                            // The port and both flags are passed on as the raw config strings;
                            // nothing is parsed or checked here.
                            string MailPort = EmailConfigs.Find(s => s.Name.Equals("MailPort")).Value;
                            string MailUseDefaultCredentials = EmailConfigs.Find(s => s.Name.Equals("MailUseDefaultCredentials")).Value;
                            string MailEnableSsl = EmailConfigs.Find(s => s.Name.Equals("MailEnableSsl")).Value;
                            
                            
                            emailHelper = new EmailHelper(MailServer, MailUser, MailPassword, MailPort ,MailUseDefaultCredentials, MailEnableSsl);
                        }
                    }
                    catch
                    {
                        emailHelper = null;
                    }
                }

                return emailHelper;
            }
        }

        /// <summary>
        /// The HTML body of a job notification mail; TaskRun replaces its placeholders (JobNameJobName, ...).
        /// </summary>
        public static class EmailMessageTemplate
        {
            /// <summary>
            /// Each placeholder is a distinct text token, either a doubled name such as
            /// JobNameJobName or an underscore-prefixed name such as _filesSyncOnTarget. The quotes
            /// are doubled because this is a verbatim string. totalSizetotalSize and
            /// TotalSizeTotalSize differ only in letter case, so they stay distinct only when the
            /// text is matched case-sensitively.
            /// </summary>
            public const string MailTemplate = @"<html><body style=""font-size:9.0pt;font-family:Verdana,sans-serif;"">
<table cellpadding=""3"">
<tr><td>Job Name:</td><td>JobNameJobName</td></tr>
<tr><td>Running As:</td><td>RunningAsRunningAs</td></tr>
<tr><td>Source:</td><td>SourceSource</td></tr>
<tr><td>Destination:</td><td>DestinationDestination</td></tr>
<tr><td>Log File:</td><td>LogFilePathLogFilePath</td></tr>
<tr><td>Job Status:</td><td><span style=""font-size:9.0pt;font-family:&quot;Verdana&quot;,&quot;sans-serif&quot;;color:red;""> JobStatusJobStatus</span></td></tr>
<tr><td>Time Started:</td><td>TimeStartedTimeStarted</td></tr>
<tr><td>Time Finished:</td><td>TimeFinishedTimeFinished</td></tr>
<tr><td>Elapsed Time:</td><td>ElapsedTimeElapsedTime</td></tr>
<tr><td>Next Run Time:</td><td>NextRunTimeNextRunTime</td></tr>
<tr><td>Directories to Process:</td><td>totalDirtoProcess</td></tr>
<tr><td>Directories Created:</td><td>totalDirCreated</td></tr>
<tr><td>Directories Skipped:</td><td>totalDirCreationSkipped</td></tr>
<tr><td>Directories Not Discovered (No Access):</td><td>totalDirectoriesNotDiscovered</td></tr>
<tr><td>Files Processed:</td><td>NumberofFilesProcessedNumberofFilesProcessed</td></tr>
<tr><td>Files Copied:</td><td>NumberofFilesCopiedNumberofFilesCopied</td></tr>
<tr><td>Files Skipped:</td><td>NumberofFilesSkippedNumberofFilesSkipped</td></tr>
<tr><td>Total Size:</td><td>totalSizetotalSize</td></tr>
<tr><td>Data Processed:</td><td>totalParseSizetotalParseSize</td></tr>
<tr><td>Data Copied:</td><td>totalCopiedSizetotalCopiedSize</td></tr>
<tr><td>Data Skipped:</td><td>totalSkippedSizetotalSkippedSize</td></tr>
<tr><td>Locked Files Found:</td><td>NumberofLockedFilesNumberofLockedFiles</td></tr>
<tr><td>Files Copied Normally:</td><td>totalFilesCopiedNormally</td></tr>
<tr><td>Locked Files Copied:</td><td>totalFilesCopiedLocked</td></tr>
<tr><td>File Copy Errors:</td><td>NumberofFileCopyErrorsNumberofFileCopyErrors</td></tr>
<tr><td>File Copy Errors (Target Locked):</td><td>NumberofFileCopyErrorsTargetLockedNumberofFileCopyErrorsTargetLocked</td></tr>
<tr><td>File Copy Errors (Block Copy):</td><td>NumberofFileCopyErrorsBlockCopyNumberofFileCopyErrorsBlockCopy</td></tr>
<tr><td>Directories Without Security Copied:</td><td>_dirsSecurityNotCopiedtoTarget</td></tr>
<tr><td>Files Without Security Copied:</td><td>_filesSecurityNotCopiedtoTarget</td></tr>
<tr><td>Directories Deleted from Source During Copy:</td><td>_dirNotFoundonSource</td></tr>
<tr><td>Files Deleted from Source During Copy:</td><td>_filesNotFoundonSource</td></tr>
<tr><td>Directories Deleted from Target (Mirror):</td><td>_dirsSyncOnTarget</td></tr>
<tr><td>Directories Not Deleted from Target (Mirror):</td><td>_dirsNotSyncOnTarget</td></tr>
<tr><td>Files Deleted from Target (Mirror):</td><td>_filesSyncOnTarget</td></tr>
<tr><td>Files Not Deleted from Target (Mirror):</td><td>_filesNotSyncOnTarget</td></tr>
<tr><td>Files Not Deleted from Source After Move:</td><td>_filesNotDeleteOnSourceAfterMove</td></tr>
<tr><td>Data Size:</td><td>TotalSizeTotalSize</td></tr>
<tr><td>Data Transferred:</td><td>TotalCopiedTotalCopied</td></tr>
<tr><td>Saved by Block Copy:</td><td>TotalBlockCopyTotalBlockCopy</td></tr>
</table></body></html>";
        }
    }
}
