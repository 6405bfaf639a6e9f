/*
 * Runs the main form's scheduled database backup and update checks, and handles a set of task and
 * registration UI events. RunAutoDataBaseBackUp reads three entries from AutoBackUpInfo (last run,
 * interval in days, time of day) and decides whether a backup is due. If it is, it calls BackUpDB,
 * which copies the .sdf file into a BackUp subfolder and writes the new last-run value through
 * SaveConfigurationValue. Update checks start from either the button or the timer tick and go into
 * CheckForUpdates, which asks CheckSoftwareVersion for a package URL and shows an
 * UpdateNotification when one comes back; once that notification exists, later calls only show its
 * balloon again. The remaining handlers open dialogs, toggle a task's job status through the
 * repository, save the concurrency setting and blank out placeholder dates in a grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using VelveVio.Common;
using VelveVio.DAL;
using System.Diagnostics;
using log4net;
using log4net.Config;
using System.Timers;
using System.ServiceProcess;
using System.Management;
using System.Text.RegularExpressions;
using System.IO;
using System.Globalization;
using System.Security.Cryptography;

namespace VelveVio
{
    public partial class VelveVio : Form, CyveDor.ISubscriptionCallback
    {
        /// <summary>
        /// Does nothing while IsAllowedAutoBackup is false. Any exception, including a non-numeric
        /// AutoBackUpDays value rejected by Convert.ToInt32, is logged and swallowed, so the caller
        /// keeps running.
        /// </summary>
        private void RunAutoDataBaseBackUp()
        {
            try
            {
                if (IsAllowedAutoBackup == false)
                    return;

                if (IsAllowedAutoBackup == true)
                {
                    // If AutoBackUpLastRun is missing, the last run defaults to now. If it fails
                    // to parse, TryParseExact leaves DateTime.MinValue in the out value, and the
                    // MinValue check below turns that into now as well.
                    SystemConfig tmpAutoBackUpLastRun = AutoBackUpInfo.Where(x => x.Name.Equals("AutoBackUpLastRun")).FirstOrDefault();
                    DateTime autoBackUpLastRunDate = DateTime.Now;
                    if (tmpAutoBackUpLastRun != null)
                        DateTime.TryParseExact(tmpAutoBackUpLastRun.Value, "MM-dd-yyyy HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out autoBackUpLastRunDate);

                    if (autoBackUpLastRunDate == DateTime.MinValue)
                        autoBackUpLastRunDate = DateTime.Now;

                    SystemConfig tmpAutoBackUpDays = AutoBackUpInfo.Where(x => x.Name.Equals("AutoBackUpDays")).FirstOrDefault();
                    // If AutoBackUpDays is missing, the interval is 0 days.
                    int autoBackUpDays = tmpAutoBackUpDays != null ? Convert.ToInt32(tmpAutoBackUpDays.Value) : 0;

                    SystemConfig tmpAutoBackUpTime = AutoBackUpInfo.Where(x => x.Name.Equals("AutoBackUpTime")).FirstOrDefault();
                    DateTime tmpAutoBackUpTimeDate = DateTime.Now;
                    if (tmpAutoBackUpTime != null)
                        DateTime.TryParseExact(tmpAutoBackUpTime.Value, "MM-dd-yyyy HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out tmpAutoBackUpTimeDate);

                    if (tmpAutoBackUpTimeDate == DateTime.MinValue)
                        tmpAutoBackUpTimeDate = DateTime.Now;

                    // Builds today's date at the configured hour and minute. Seconds come out as
                    // zero, because the stored format carries none. Without the entry, the
                    // scheduled time is simply now.
                    DateTime autoBackUpTimeInCurrentDate = tmpAutoBackUpTime != null ? new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, tmpAutoBackUpTimeDate.Hour,
                            tmpAutoBackUpTimeDate.Minute, tmpAutoBackUpTimeDate.Second) : DateTime.Now;

                    // When the last run's time of day differs from the scheduled time (for
                    // example, it defaulted to now), the last run is moved to exactly one interval
                    // before today's scheduled time. The due moment then becomes today's scheduled
                    // time. Example: interval 3 and time 02:00, with a defaulted last run of
                    // 10:17, becomes 02:00 three days ago, so the backup is due today at 02:00.
                    if (autoBackUpLastRunDate.TimeOfDay != autoBackUpTimeInCurrentDate.TimeOfDay)
                        autoBackUpLastRunDate = autoBackUpTimeInCurrentDate.AddDays((autoBackUpDays * -1));

                    // The due moment is the last run plus the interval. A backup runs only when
                    // the due moment is no later than today's scheduled time and already in the
                    // past. Example: last run day 1 at 02:00 with interval 3 gives due day 4 at
                    // 02:00, so on day 4 at 09:00 it backs up. On day 3 the due moment is later
                    // than that day's 02:00, so it waits.
                    if (DateTime.Compare(autoBackUpTimeInCurrentDate, autoBackUpLastRunDate.AddDays(autoBackUpDays)) >= 0 &&
                        autoBackUpLastRunDate.AddDays(autoBackUpDays) < DateTime.Now)
                    {
                        // Passes the scheduled time rather than now. The stored last run then
                        // keeps the scheduled time of day, and the time-of-day comparison matches
                        // on the next call.
                        BackUpDB(autoBackUpTimeInCurrentDate);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog("RunAutoDataBaseBackUp()", ex);
            }
        }

        /// <summary>
        /// Returns true only when DatabasePath is set, the file exists and the copy finishes. It
        /// returns false when the path is empty, when the file is missing, or after a logged
        /// exception.
        /// </summary>
        private bool BackUpDB(DateTime autoBackUpTimeInCurrentDate)
        {
            try
            {
                // The backup name comes from the last path segment when the path contains ".sdf";
                // otherwise a fixed default name is used.
                string originalDBName = DatabasePath.Contains(".sdf") ? DatabasePath.Substring(DatabasePath.LastIndexOf("\\")+1) : "VelveVio.sdf";
                string dbFilePath = DatabasePath;
                // With auto backup on, the target is AutoBackupFolderPath, falling back to the
                // database's own folder when that value is blank. With auto backup off, the target
                // is always the database's folder.
                string destinationPath = IsAllowedAutoBackup ? AutoBackupFolderPath : DatabasePath.Substring(0, DatabasePath.LastIndexOf("\\"));
                
                if (string.IsNullOrEmpty(destinationPath.Trim()) && IsAllowedAutoBackup)
                    destinationPath = DatabasePath.Substring(0, DatabasePath.LastIndexOf("\\"));

                if (!string.IsNullOrEmpty(dbFilePath))
                {
                    //when auto back is enable, saved to auto path

                    destinationPath = destinationPath + "\\BackUp\\";

                    if (File.Exists(dbFilePath) == true)
                    {
                        if (!Directory.Exists(destinationPath))
                            Directory.CreateDirectory(destinationPath);

                        //back file name
                        destinationPath = destinationPath + originalDBName.Replace(".sdf", "_") + DateTime.Now.ToString("yyyyMMdd") + ".sdf";

                        // The file name is the base name plus "_" plus a yyyyMMdd stamp. A second
                        // backup on the same day therefore replaces the first, which is deleted
                        // before the copy.
                        if (File.Exists(destinationPath))
                            File.Delete(destinationPath);

                        File.Copy(dbFilePath, destinationPath, true);

                        FileInfo backupFileInfo = new FileInfo(dbFilePath);
                        FileInfo destFileInfo = new FileInfo(destinationPath);


                        // Sets the copy's write and creation times to one shared timestamp and
                        // touches the source file's last access time.
                        DateTime now = DateTime.Now;
                        new FileInfo(destinationPath).LastWriteTime = now;
                        destFileInfo.CreationTime = now;
                        backupFileInfo.LastAccessTime = now;

                        // Stored in the same MM-dd-yyyy HH:mm format the scheduler parses, and
                        // only after the copy has succeeded.
                        SaveConfigurationValue("AutoBackUpLastRun", autoBackUpTimeInCurrentDate.ToString("MM-dd-yyyy HH:mm"));

                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog("BackUpDB()", ex);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Edits the first RunAs user flagged as the service account. If there is none, it starts a
        /// new unsaved one marked IsNew with the flags cleared.
        /// </summary>
        private void RegLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            RunAsUser serviceAccountUser = this.RunAsUsers.Where(x => x.IsServiceAccount).FirstOrDefault();
            if (serviceAccountUser == null)
            {
                serviceAccountUser = new RunAsUser();
                serviceAccountUser.IsNew = true;
                serviceAccountUser.IsModified = false;
                serviceAccountUser.IsCancelled = false;
                serviceAccountUser.IsServiceAccount = true;
            }

            ShowCredentialsPopup(serviceAccountUser, "Service");
        }

        /// <summary>
        /// Both add buttons delegate to btnNew, so they share its new-item behaviour.
        /// </summary>
        private void btnAddNewTask_Click(object sender, EventArgs e)
        {
            btnNew.PerformClick();
        }

        private void btnAddNewRunAsUser_Click(object sender, EventArgs e)
        {
            btnNew.PerformClick();
        }

        /// <summary>
        /// Expects a selected row bound to a Task. Menu text "Enable Job" sets JobStatus 0 and any
        /// other text sets 1. If the save fails, the old status is restored so the grid matches
        /// stored data. If it succeeds, the task goes through _schedulerWizard_Saved just as a
        /// wizard save would.
        /// </summary>
        private void disableJobButton_Click(object sender, EventArgs e)
        {
            int taskId = (int)(this.dataGridViewJobTasks.SelectedRows[0].Cells["ID"].Value);
            Task curTask = this.dataGridViewJobTasks.SelectedRows[0].DataBoundItem as Task;
            int oldJobStatus = curTask.JobStatus;
            curTask.JobStatus = ((sender as ToolStripItem).Text == "Enable Job" ? 0 : 1);  //Enable Job or Disable Job
            curTask.ModifiedOn = DateTime.Now;

            String message = string.Empty;
            bool isAddOrEditSuccussed = new VelveVioRepository().SaveTask(ref message, curTask);
            if (!isAddOrEditSuccussed)
            {
                curTask.JobStatus = oldJobStatus;
                MessageBox.Show(message, Singleton.applicationName);
                return;
            }
            SchArg schArg = new SchArg();
            schArg.Task = curTask;
            _schedulerWizard_Saved(sender, schArg);
        }

        /// <summary>
        /// Reuses the form-closing logic to save the concurrency value without closing the form.
        /// </summary>
        private void btnChangeConcurrency_Click(object sender, EventArgs e)
        {
            VelveVio_FormClosing(sender, new CancelEventArgs());
        }

        /// <summary>
        /// Opens details only when a selected row exists and is bound to a Task; otherwise the
        /// click does nothing.
        /// </summary>
        private void viewDetailsButton_Click(object sender, EventArgs e)
        {
            if (this.dataGridViewJobTasks.Rows != null && this.dataGridViewJobTasks.Rows.Count > 0 && this.dataGridViewJobTasks.SelectedRows.Count > 0)
            {
                int taskId = (int)(this.dataGridViewJobTasks.SelectedRows[0].Cells["ID"].Value);
                Task curTask = this.dataGridViewJobTasks.SelectedRows[0].DataBoundItem as Task;
                if (curTask != null)
                {
                    this.currentTaskRunDetails = new TaskRunDetails();
                    this.currentTaskRunDetails.Owner = this;
                    this.currentTaskRunDetails.CurrentTask = curTask;
                    this.currentTaskRunDetails.ShowDialog(this);
                }
            }
        }

        /// <summary>
        /// Returns true only when an installed service's name matches
        /// Singleton.RichCopyServiceName, ignoring case. Any failure while listing services counts
        /// as unavailable.
        /// </summary>
        private bool IsAutoBackupAllowed()
        {
            bool isServiceAvailable = true;
            try
            {
                ServiceController[] services = ServiceController.GetServices();
                ServiceController service = services.FirstOrDefault(s => s.ServiceName.ToLower() == Singleton.RichCopyServiceName.ToLower());
                isServiceAvailable = (service == null ? false : true);
            }
            catch (Exception)
            {
                isServiceAvailable = false;
            }
            return isServiceAvailable;
        }

        /// <summary>
        /// Acts only when _isConcurrencyChanged is set and AppConcurrentThread has been loaded. The
        /// shared SystemConfigValues is cleared first so that only the thread count is saved, and
        /// the in-memory entry is then updated to match.
        /// </summary>
        private void VelveVio_FormClosing(object sender, CancelEventArgs e)
        {
            if (_isConcurrencyChanged)
            {
                if (this.AppConcurrentThread != null)
                {
                    SystemConfigValues.Clear();
                    SystemConfigValues.Add("AppConcurrentThread", numericUpConcurrent.Value.ToString());
                    SaveChanges(SystemConfigValues);

                    this.AppConcurrentThread.Value = numericUpConcurrent.Value.ToString();

                    MessageBox.Show("Changes in Concurrent Thread will be in effect after re-starting the \"" + Singleton.applicationName +
                           "\" Service and application.", Singleton.applicationName);
                }   
            }
        }

        /// <summary>
        /// Refreshes the registration display after the register dialog closes.
        /// </summary>
        private void registerNowLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            new Register().ShowDialog();
            showSoftwareRegDetails();
        }

        private void checkForUpdateButton_Click(object sender, EventArgs e)
        {
            try
            {
                // A missing setting or a value of "TRUE" counts as enabled, and no prompt appears.
                // Any other value offers to turn the setting back on. In either case the manual
                // check then runs.
                SystemConfig tmpIsCheckforUpdateAuto = new VelveVioRepository().GetSystemConfig("IsCheckforUpdateAuto", false).FirstOrDefault();
                if (tmpIsCheckforUpdateAuto == null || tmpIsCheckforUpdateAuto.Value.ToString().ToUpper() == "TRUE")
                {
                }
                else
                {
                    //Disabled
                    if (MessageBox.Show("Auto Checking for updates is disabled now. Do you want to enable this?", "Auto Checking for Updates", 
                        MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        Dictionary<string, string>  tmpInputKeyValues = new Dictionary<string, string>();
                        tmpInputKeyValues.Add("IsCheckforUpdateAuto", "TRUE");
                        new VelveVioRepository().UpdateSystemConfig(tmpInputKeyValues);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog("", ex);
            }

            //always will be in the normal mode (manually check update is in normal mode)
            CheckForUpdates(true);
        }

        /// <summary>
        /// isClicked only controls whether the "latest version" message appears when no package URL
        /// comes back. A notification that already exists is re-shown without checking again.
        /// </summary>
        private void CheckForUpdates(bool isClicked)
        {
            if (this.notifyIconCon360AutoUpdater != null)
            {
                this.notifyIconCon360AutoUpdater.notifyAutoUpdater.ShowBalloonTip(1000);
            }
            else
            {
                string urlnewZipArchive = CheckSoftwareVersion();
                if (!string.IsNullOrEmpty(urlnewZipArchive))
                {
                    //a newer version is available
                    this.notifyIconCon360AutoUpdater = new UpdateNotification();
                    this.notifyIconCon360AutoUpdater.Show();
                }
                else
                {
                    if (isClicked)
                    {
                        //no newer version is available
                        MessageBox.Show("You are running the latest version of this application.", Singleton.applicationName);
                    }
                }
            }
        }

        private String CheckSoftwareVersion()
        {
            String tmpUrlnewZipArchive = "";
            string ActivationKey = string.Empty;
            string regMesage = string.Empty;
            double appVer = 0;
            RegServiceReference.VelveVioRegServiceClient serviceClient = null;

            try
            {
                // When registration fields exist, they are joined with ";;" in the order 1, 0, 2,
                // version, 3. Without them, empty fields and ONLINE are used. The joined message
                // is encrypted before it is sent.
                string[] s = Encryption.GetRegistrationInformation(ref ActivationKey);

                appVer = Convert.ToDouble(Singleton.ApplicationProductionVersion);
                serviceClient = new RegServiceReference.VelveVioRegServiceClient();
                
                // The service is queried only when it reports available; otherwise the result
                // stays an empty string, which callers treat as "no update".
                if (Function.IsRegistrationServiceAvailable(serviceClient))
                {
                    if (s != null && s.Length > 0)
                        regMesage = s[1] + ";;" + s[0] + ";;" + s[2] + ";;" + appVer + ";;" + s[3].ToUpper();
                    else
                        regMesage = ";;;;;;" + appVer + ";;ONLINE";

                    regMesage = Encryption.Encrypt(regMesage);
                    tmpUrlnewZipArchive = serviceClient.GetUpdatePackageUrl(regMesage);
                }
            }
            catch (Exception ex)
            {
                WriteLog("CheckSoftwareVersion()", ex);
            }
            finally
            {
                // the channel is released whether the call succeeded or not
                if (serviceClient != null)
                    serviceClient.Abort();
            }
            return tmpUrlnewZipArchive;
        }

        /// <summary>
        /// The timer is disabled for the length of the tick, so a slow check cannot overlap the
        /// next tick. It is enabled again at the end.
        /// </summary>
        private void autoUpdateTimer_Tick(object sender, EventArgs e)
        {
            autoUpdateTimer.Enabled = false;

            SystemConfig tmpIsCheckforUpdateAuto = new VelveVioRepository().GetSystemConfig("IsCheckforUpdateAuto", false).FirstOrDefault();
            SystemConfig tmpLastCheckedTime = new VelveVioRepository().GetSystemConfig("lastTimeWhenChecked", false).FirstOrDefault();
            
            if (tmpIsCheckforUpdateAuto == null || tmpIsCheckforUpdateAuto.Value.ToString().ToUpper() == "TRUE")
            {
                DateTime lastCheckedDateTime;
                // A missing or unparsable last-checked value leaves DateTime.MinValue. The elapsed
                // time then far exceeds 24 hours, so a check runs.
                DateTime.TryParseExact(tmpLastCheckedTime == null ? null : tmpLastCheckedTime.Value, "MM-dd-yyyy HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out lastCheckedDateTime);

                if ((DateTime.Now - lastCheckedDateTime).TotalHours > 24)  //1 day
                {
                    CheckForUpdates(false);
                }
            }
            autoUpdateTimer.Enabled = true;
        }

        /// <summary>
        /// Builds one INSERT statement per key, with IDs from lblFrom to lblFrom + ValidKeyCount -
        /// 1; a count of zero or less returns an empty string. AllowedLicenseCount below 1 is
        /// raised to 1. Issued keys get GetDate() as their issue time, and unissued keys get null.
        /// </summary>
        private string CreateNewKeys(int lblFrom, int ValidKeyCount, int AllowedLicenseCount, bool IsIssued, int ValidforVersionStart, int ValidforVersionEnd)
        {
            if (AllowedLicenseCount <= 0)
                AllowedLicenseCount = 1;

            String query = "";
            for (int indx = lblFrom; indx < (lblFrom + ValidKeyCount); indx++)
            {
                query += @"Insert into LicenseKeys (ID,SerialKey,isforAmazon,AllowedLicenseCount,IsIssued,IssueDateTime,ValidforVersionStart,ValidforVersionEnd) Values (" +
                         indx + @",'" + HyphenateKey(Guid.NewGuid().ToString().Replace("-", "").ToUpper()) + @"'," + (IsIssued ? "1" : "0") + @"," + AllowedLicenseCount + @"," + (IsIssued ? "1" : "0") + @"," + (IsIssued ? "GetDate()" : "null") + @"," + ValidforVersionStart + @"," + ValidforVersionEnd + @");" + Environment.NewLine;
            }

            return query;
        }

        /// <summary>
        /// A GUID without hyphens has 32 hex characters. Adding a hyphen after each run of five and
        /// keeping 29 characters leaves five groups of five joined by four hyphens, using 25 of the
        /// 32 characters and dropping the trailing hyphen.
        /// </summary>
        private string HyphenateKey(string serialKey)
        {
            return Regex.Replace(serialKey, ".{5}", "$0-").Substring(0, 29);
        }

        /// <summary>
        /// Failures to open the browser are ignored.
        /// </summary>
        private void linkWebSite_Click(object sender, EventArgs e)
        {
            try
            {
                Process.Start("http://www.vendor.example");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Failures to start the mail client are ignored.
        /// </summary>
        private void linkSupport_Click(object sender, EventArgs e)
        {
            try
            {
                Process.Start("mailto:support@vendor.example");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// In column 4, values whose text contains a year of 0001 or 9999 in month/day/year form
        /// are shown blank. This hides DateTime.MinValue and MaxValue placeholders.
        /// </summary>
        private void dataGridView1_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.ColumnIndex == 4)
            {
                if ((this.dataGridView1[e.ColumnIndex, e.RowIndex].Value.ToString().Contains("1/0001 ") ||
                    this.dataGridView1[e.ColumnIndex, e.RowIndex].Value.ToString().Contains("/9999 ")))
                {
                    e.Value = null;
                }
            }
        }
    }
}
