/*
 * Tab handling, shutdown and job/credential dialogs for the main form, which also implements
 * ISubscriptionCallback. Switching tabs rebuilds the toolbar and tooltips for that tab. The
 * configuration tab also fills controls from stored settings and reads the service's logon account
 * through WMI. Closing asks the user whether to end running jobs, stops task threads on a
 * background thread and removes the tray icons before exiting. The New button and the wizard-saved
 * handler share the Tasks list, and the saved handler merges an edited or new task back into it
 * and reselects its grid row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceProcess;
using System.Threading;
using System.Reflection;
using System.Management;

using System.Data;
using System.Data.SqlClient;
using System.Data.Objects;

using CyveDor;
using MelneRia;
using VelveVio.AdUsers;
using VelveVio.Common;
using VelveVio.DAL;

namespace VelveVio
{
    public partial class VelveVio : Form, ISubscriptionCallback
    {
        #region Event Handlers

        private void InitializeSelectedTab()
        {
            // Called from other threads, this queues itself on the UI thread with BeginInvoke and
            // returns at once, so callers cannot rely on the tab being set up when the call
            // returns.
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(InitializeSelectedTab));
                return;
            }

            // ButtonPositions is filled from BtnLocationInfo only when still unset, and
            // ShowOnlyStepButton gets true only when at least one stored position exists.
            if (ButtonPositions == null) ButtonPositions = BtnLocationInfo;


            ShowOnlyStepButton(this, (ButtonPositions != null && ButtonPositions.Count > 0));

            // Tooltips from the previous tab are cleared here, so each case below must add back
            // every tooltip its visible buttons need.
            ToolTipInformationLabel.RemoveAll();

            ToolTipInformationLabel.SetToolTip(closeApplicationLinkLabel, "Application Close");

            // A Tag of exactly "linkDown" selects the not-running-as-a-service text and any other
            // Tag selects the running text, so Tag must already be set when this runs.
            if (linkDownPictureBox.Tag.ToString() == "linkDown") ToolTipInformationLabel.SetToolTip(linkDownPictureBox, Singleton.applicationName + " is not running as a service. Go to configuration tab, install and configure service to have it run under a service account (recommended)");
            else ToolTipInformationLabel.SetToolTip(linkDownPictureBox, Singleton.applicationName + " is running as a service.");

            // SelectedTab is parsed case-sensitively into EnumSelectedTab. A string matching no
            // member makes Enum.Parse throw before any case runs.
            switch (((EnumSelectedTab)Enum.Parse(typeof(EnumSelectedTab), this.SelectedTab)))
            {
                case EnumSelectedTab.INFO:
                    this.btnProgress.Visible = this.btnshowbackup.Visible = this.btnChangeUser.Visible = this.btnSchAction.Visible = this.btnStopAction.Visible = this.btnblockpreviewaction.Visible = this.linkDownPictureBox.Visible = false;

                    SetFormAccording2AccountStatus(false);
                    break;
                case EnumSelectedTab.JOBS:
                    this.btnNew.Text = "New";
                    // On the jobs tab the New button takes over the position of the block-preview
                    // button, and its text is reset to "New", which btnNew_Click checks on the
                    // configuration tab.
                    this.btnNew.Location = this.btnblockpreviewaction.Location;
                    this.btnNew.Visible = true;

                    this.linkDownPictureBox.Visible = this.btnProgress.Visible = this.btnshowbackup.Visible = this.btnSchAction.Visible = false;
                    this.btnblockpreviewaction.Visible = this.btnUpDirectory.Visible = true;

                    this.btnChangeUser.Visible = false;
                    this.btnStopAction.Enabled = this.btnSchAction.Enabled = false;

                    this.ToolTipInformationLabel.SetToolTip(this.btnNew, "New job");
                    this.ToolTipInformationLabel.SetToolTip(this.btnSchAction, "Start selected job");
                    this.ToolTipInformationLabel.SetToolTip(this.btnStopAction, "Stop running job");
                    this.ToolTipInformationLabel.SetToolTip(this.btnProgress, "View progress for running job");

                    if (linkDownPictureBox.Tag.ToString() == "linkDown") ToolTipInformationLabel.SetToolTip(linkDownPictureBox, Singleton.applicationName + " is not running as a service. Go to configuration tab, install and configure service to have it run under a service account (recommended)");
                    else ToolTipInformationLabel.SetToolTip(linkDownPictureBox, Singleton.applicationName + " is running as a service.");

                    ShowButtonsForlJobTab(false);
                    SetFormAccording2AccountStatus(true);
                    break;
                case EnumSelectedTab.STATUSLOG:
                    this.btnNew.Visible = this.btnProgress.Visible = this.btnshowbackup.Visible = this.btnUpDirectory.Visible = this.btnSchAction.Visible = this.btnStopAction.Visible = this.btnblockpreviewaction.Visible = this.btnChangeUser.Visible = this.linkDownPictureBox.Visible = false;

                    LoadLogFileTree();
                    SetFormAccording2AccountStatus(true);
                    break;
                case EnumSelectedTab.CONFIGURATION:
                    // The flag stays false while this case fills the configuration controls and is
                    // set true only after _OnLoadConfigActions has run at the end.
                    IsListGridLoaded = false;

                    this.ToolTipInformationLabel.SetToolTip(this.btnNew, "Setup new credential to use in Connect As");
                    this.ToolTipInformationLabel.SetToolTip(this.btnSchAction, "Start " + Singleton.applicationName + " service");
                    this.ToolTipInformationLabel.SetToolTip(this.btnStopAction, "Stop " + Singleton.applicationName + " service. (This will prevent all jobs configured to run as a service from running.");
                    this.ToolTipInformationLabel.SetToolTip(this.btnshowbackup, "Create a backup of " + Singleton.applicationName + " database");
                    this.ToolTipInformationLabel.SetToolTip(this.btnUpDirectory, "Restore from backup of " + Singleton.applicationName + " database");
                    this.ToolTipInformationLabel.SetToolTip(this.btnblockpreviewaction, "Specify email server configuration parameters");

                    this.btnProgress.Visible = false;
                    this.btnblockpreviewaction.Visible = true;
                    this.btnNew.Visible = true;

                    this.btnUpDirectory.Visible = this.btnSchAction.Visible = this.btnStopAction.Visible = this.btnshowbackup.Visible = this.linkDownPictureBox.Visible = true;

                    SetFormAccording2AccountStatus(false);

                    string selRadSchedule = string.Empty;
                    // The radio button name is "rb" plus the RunAsAccountType member name for the
                    // stored number, trimmed and upper-cased. A member named Abc gives "RBABC". An
                    // empty stored value leaves the name empty.
                    if (string.IsNullOrEmpty(RunAsAccountType.Value) == false)
                        selRadSchedule = "rb" + ((global::VelveVio.DAL.Enums.RunAsAccountType)Convert.ToInt16(RunAsAccountType.Value)).ToString().Trim();
                    selRadSchedule = selRadSchedule.ToUpper();
                    Function.SetRadioButton(this.radioButtonCredentialContainer, selRadSchedule);

                    // When the local system account cannot be elevated, the change-user button is
                    // disabled and the local system radio button is forced on.
                    this.btnChangeUser.Enabled = this.Can2ElevateLocalSystemAccount();
                    if (this.btnChangeUser.Enabled == false) this.RadLocalSystemAccount.Checked = true;

                    bool isAutoBackUp = false;
                    string backUpDays = "";
                    DateTime backUpTime = DateTime.MinValue;
                    string backUpFolder = string.Empty;
                    // Every lookup below dereferences FirstOrDefault, so all four named settings
                    // must exist whenever AutoBackUpInfo is not null.
                    if (AutoBackUpInfo != null)
                    {
                        isAutoBackUp = Convert.ToBoolean(AutoBackUpInfo.Where(W => W.Name == "AutoBackUp").FirstOrDefault().Value.ToString());
                        backUpDays = AutoBackUpInfo.Where(W => W.Name == "AutoBackUpDays").FirstOrDefault().Value.ToString();

                        // The time must match "MM-dd-yyyy HH:mm" in the invariant culture. On a
                        // failed parse TryParseExact leaves DateTime.MinValue, which the next line
                        // replaces with the current time.
                        DateTime.TryParseExact(AutoBackUpInfo.Where(W => W.Name == "AutoBackUpTime").FirstOrDefault().Value.ToString(), "MM-dd-yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out backUpTime);
                        if (backUpTime == DateTime.MinValue) backUpTime = DateTime.Now;

                        backUpFolder = AutoBackUpInfo.Where(W => W.Name == "AutoBackUpFolder").FirstOrDefault().Value.ToString();
                    }
                    this.chkDbBkUp.Checked = isAutoBackUp;
                    this.cboBackUpDays.SelectedItem = backUpDays;
                    this.dtpBackUpTime.Value = backUpTime;
                    this.txtBackUpFolder.Text = backUpFolder;

                    // Without a stored setting the concurrent-thread control shows 6. Otherwise
                    // the stored value is converted to a 16-bit integer.
                    this.numericUpConcurrent.Value = AppConcurrentThread == null ? 6 : Convert.ToInt16(AppConcurrentThread.Value);

                    if (linkDownPictureBox.Tag.ToString() == "linkDown") ToolTipInformationLabel.SetToolTip(linkDownPictureBox, Singleton.applicationName + " is not running as a service. Go to configuration tab, install and configure service to have it run under a service account (recommended)");
                    else ToolTipInformationLabel.SetToolTip(linkDownPictureBox, Singleton.applicationName + " is running as a service.");

                    ShowButtonsForConfigurationTab(false);

                    // The WMI object path has the form Win32_Service.Name='name', and its
                    // startname property holds the account the service logs on as.
                    string q = string.Format("Win32_Service.Name='{0}'", Singleton.RichCopyServiceName);
                    try
                    {
                    using (ManagementObject service = new ManagementObject(new ManagementPath(q)))
                    {
                        string currserviceAccount = Convert.ToString(service["startname"]);
                        // The comparison is made on upper-cased strings, so both built-in accounts
                        // match in any letter case and select the local system radio button.
                        if (currserviceAccount.ToUpper() == "NT AUTHORITY\\LOCALSERVICE" || currserviceAccount.ToUpper() == "LOCALSYSTEM") RadLocalSystemAccount.Checked = true;
                        else
                        {
                            RunAsUser defaultUserSelected = RunAsUsers.Where(u => (((u.Domain ?? "") != "" ? u.Domain : ".") + "\\" + u.UserName).ToUpper() == currserviceAccount.ToUpper()).FirstOrDefault();
                            if (defaultUserSelected != null) RadDefaultCompanyAccount.Checked = true; else RadLocalSystemAccount.Checked = true;
                        }
                    }
                    }
                    catch (Exception ex)
                    {
                        // Any WMI failure is only logged, and the radio buttons keep the state set
                        // earlier in this case.
                        WriteLog("Win32_Service startname", ex);
                    }

                    _OnLoadConfigActions();
                    IsListGridLoaded = true;
                    break;
            }
        }

        private void closeApplicationLinkLabel_MouseClick(object sender, EventArgs e)
        {
            try
            {
                // Close raises VelveVio_FormClosing, which decides whether the form really closes.
                Close();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Returns true when nothing is running (a null TaskRunning counts as zero) or the user
        /// picks Yes. No hides the form and returns false, as does Cancel. isRunning is set before
        /// the prompt, so the caller learns about running jobs even when false is returned. For
        /// example, two running jobs and No give isRunning true, a hidden form and false.
        /// </summary>
        private bool RunningJobEndconfimation(ref bool isRunning)
        {
            try
            {
                int? runningJobs = (TaskRunning == null ? 0 : TaskRunning.RunningTasksCount);

                isRunning = runningJobs > 0;


                if (runningJobs <= 0) return true;

                string msgRunningJobs = string.Format("There are currently {0} job(s) running. Closing the application will abort/stop the jobs as per their schedule, Do you want to close (Yes) or minimize (No) the application?", runningJobs);

                DialogResult confirmEndJobs = MessageBox.Show(msgRunningJobs, ProductName, MessageBoxButtons.YesNoCancel);
                if (confirmEndJobs == DialogResult.Yes)
                {
                    return true;
                }

                if (confirmEndJobs == DialogResult.No)
                {
                    this.Hide();
                }
            }
            catch (Exception ex)
            {
                // An exception here is logged and falls through to false, so the close is
                // cancelled.
                WriteLog("", ex);
            }

            return false;
        }

        private void VelveVio_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                bool isJobRunning = true;
                // A false result cancels the close, which covers both the No choice that has
                // already hidden the form and the Cancel choice.
                if (RunningJobEndconfimation(ref isJobRunning))
                {
                    if (isJobRunning == true)
                    {
                        DateTime cur = DateTime.Now;
                        // StopAllApplicationTasks is void and parameterless, so it can start this
                        // thread. Running it as a background thread keeps it from holding the
                        // process open.
                        var longWait = new Thread(StopAllApplicationTasks);
                        longWait.IsBackground = true;
                        longWait.Start();

                        // Messages are pumped about once a second for roughly five to six seconds,
                        // keeping the UI responsive while the stop thread runs.
                        while (cur.AddSeconds(5) >= DateTime.Now)
                        {
                            Application.DoEvents();
                            Thread.Sleep(1000);
                        }

                        RemoveNotifyIcons();

                        // After the grace period the first process found with the application's
                        // name is killed outright.
                        System.Diagnostics.Process[] proc = System.Diagnostics.Process.GetProcessesByName(Singleton.applicationName);
                        if (proc != null && proc.Length > 0)
                        {
                            proc[0].Kill();
                            Application.Exit();
                        }
                    }

                    // Reached both with no jobs and after the forced stop. The second call to
                    // RemoveNotifyIcons does nothing because the fields are already null.
                    RemoveNotifyIcons();
                    Application.Exit();
                }
                else e.Cancel = true;

            }
            catch (Exception ex)
            {
                WriteLog("", ex);
            }
        }

        /// <summary>
        /// Each icon is cleared and hidden before its reference is dropped, so it disappears from
        /// the tray immediately. Nulling the fields makes repeated calls harmless.
        /// </summary>
        private void RemoveNotifyIcons()
        {
            if (notifyIconSystemTray != null)
            {
                notifyIconSystemTray.Icon = null;
                notifyIconSystemTray.Visible = false;
                notifyIconSystemTray = null;
            }

            if (notifyIconCon360AutoUpdater != null && notifyIconCon360AutoUpdater.notifyAutoUpdater != null)
            {
                notifyIconCon360AutoUpdater.notifyAutoUpdater.Icon = null;
                notifyIconCon360AutoUpdater.notifyAutoUpdater.Visible = false;
                notifyIconCon360AutoUpdater.notifyAutoUpdater = null;
            }
        }

        /// <summary>
        /// Stops the threads of both the running-task holder and the progress popup, returning
        /// false only when either call throws.
        /// </summary>
        private bool StopApplicationTask()
        {
            try
            {
                if (TaskRunning != null)
                {
                    TaskRunning.KillAllThreads();
                }

                if (PopUpProgress != null)
                {
                    PopUpProgress.KillAllThreads();
                }

                return true;

            }
            catch (Exception ex)
            {
                WriteLog("StopApplicationTask()", ex);
                return false;
            }
        }

        /// <summary>
        /// Does the same work as StopApplicationTask but returns nothing, so it can be used as a
        /// thread start method.
        /// </summary>
        private void StopAllApplicationTasks()
        {
            try
            {
                if (TaskRunning != null)
                {
                    TaskRunning.KillAllThreads();
                }

                if (PopUpProgress != null)
                {
                    PopUpProgress.KillAllThreads();
                }


            }
            catch (Exception ex)
            {
                WriteLog("StopAllApplicationTasks()", ex);
            }
        }

        #endregion


        private void btnNew_Click(object sender, EventArgs e)
        {
            // The form is set with false while the dialog runs and with true again once the chosen
            // dialog has closed.
            SetFormAccording2AccountStatus(false);

            switch (((EnumSelectedTab)Enum.Parse(typeof(EnumSelectedTab), this.SelectedTab)))
            {
                case EnumSelectedTab.INFO:
                    break;
                case EnumSelectedTab.JOBS:
                    // A fresh task marked new and unmodified is passed to the wizard, and a saved
                    // result comes back through _schedulerWizard_Saved.
                    Task currTask = new Task() { IsNew = true, IsModified = false };
                    ShowSchedulerWizardForTask(currTask, true);
                    break;
                case EnumSelectedTab.STATUSLOG:
                    break;
                case EnumSelectedTab.CONFIGURATION:
                    // A credential is created only when the button text is exactly "New". Any
                    // other text makes this case do nothing.
                    bool isNewRunAs = (this.btnNew.Text.Equals("New"));
                    if (isNewRunAs)
                    {
                        _currRunAsUser = new RunAsUser() { IsNew = true, IsModified = false, IsCancelled = false };
                        ShowCredentialsPopup(_currRunAsUser, "Normal");
                    }
                    break;
            }

            SetFormAccording2AccountStatus(true);
        }

        /// <summary>
        /// Both waits share one 60-second budget. If stopping takes 12000 ms, the start wait gets
        /// the remaining 48000 ms. A wait that runs out throws, and any failure ends in the message
        /// box below.
        /// </summary>
        private void RestartRichCopy360Service()
        {
            // for the stop and the start together; the service manager itself waits up to 30 seconds for a service to start
            int timeOutMillisec = 60000;

            var svcController = new ServiceController(Singleton.RichCopyServiceName);
            try
            {
                int startTickCount = Environment.TickCount;

                TimeSpan timeout = TimeSpan.FromMilliseconds(timeOutMillisec);
                svcController.Stop();
                svcController.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

                int stopTickCount = Environment.TickCount;
                timeout = TimeSpan.FromMilliseconds(timeOutMillisec - (stopTickCount - startTickCount));
                svcController.Start();
                svcController.WaitForStatus(ServiceControllerStatus.Running, timeout);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Error occurred while re-starting \"" + Singleton.RichCopyServiceName + "\" service. Error = {0}", ex.Message.ToString()), ProductName + "-Configuration");
            }
            finally
            {
                svcController.Dispose();
            }
        }

        /// <summary>
        /// With popup true, the wizard is shown first and the scheduler dialog opens only if the
        /// wizard requests it. With popup false, the scheduler opens directly. Both dialogs report
        /// saves to _schedulerWizard_Saved.
        /// </summary>
        private void ShowSchedulerWizardForTask(Task chosenTask, bool popup = false)
        {
            bool runSchedularManually = false;
            if (popup == true)
            {
                _schedulerWizard = new SchedulerWizard(chosenTask, Tasks);
                // Removing the handler before adding it keeps exactly one subscription, so a save
                // is handled once.
                _schedulerWizard.SavedNotification -= new SchedulerWizard.SavedEventHandler(_schedulerWizard_Saved);
                _schedulerWizard.SavedNotification += new SchedulerWizard.SavedEventHandler(_schedulerWizard_Saved);
                _schedulerWizard.ShowDialog(this);
                runSchedularManually = _schedulerWizard.RunSchedularManually;
                // Dialogs shown with ShowDialog are not disposed on close, so each one is disposed
                // explicitly after use.
                _schedulerWizard.Dispose();
            }
            else runSchedularManually = true;

            if (runSchedularManually)
            {
                _scheduler = new Scheduler(chosenTask, Tasks);
                _scheduler.SavedNotification -= new Scheduler.SavedEventHandler(_schedulerWizard_Saved);
                _scheduler.SavedNotification += new Scheduler.SavedEventHandler(_schedulerWizard_Saved);
                _scheduler.ShowDialog(this);
                _scheduler.Dispose();
            }
        }

        private void ShowCredentialsPopup(RunAsUser newRunAsUser, string actType)
        {
            // newRunAsUser is passed by reference, and the credentials list is reloaded after the
            // dialog closes whatever the user chose.
            using (Credentials credentials = new Credentials(actType, ref newRunAsUser, RunAsUsers, log,RadDefaultCompanyAccount.Checked))
                credentials.ShowDialog();

            LoadCredentials();
        }

        #region SchedulerWizard Events

        /// <summary>
        /// Merges a saved task into Tasks by TaskID. An existing task's runtime state is copied
        /// onto the saved copy, and the saved copy replaces the old one at the same index. A new
        /// task is inserted at index 0.
        /// </summary>
        private void _schedulerWizard_Saved(Object sender, SchArg e)
        {
            int index = 0;
                   
            Task currTask = e.Task;
                    
            if (currTask == null) return;
            
            Task selRow = Tasks.Where(T => T.TaskID == currTask.TaskID).FirstOrDefault();
            
            
            if (selRow != null)
            {
                index = Tasks.IndexOf(selRow);

                currTask.TaskThread = selRow.TaskThread;
                currTask.FileOperation = selRow.FileOperation;
                currTask.Progress = selRow.Progress;
                currTask.NextRunSchedule = selRow.NextRunSchedule;

                // The next run time is recomputed from the saved settings and written to the
                // repository before the list is updated.
                currTask.NextRunSchedule = VelveVioRepository.GetNextRunTimeforTask(currTask, true);
                new VelveVioRepository().UpdateTaskNextRunSchedule(currTask.TaskID, currTask.NextRunSchedule);

                // Removing and then inserting at the old index keeps the task's position. A task
                // at index 3 stays at index 3.
                Tasks.Remove(selRow);
                Tasks.Insert(index, currTask);
            }
            else
            {
                index = 0;
                Tasks.Insert(0, currTask);
            }

            ShowButtonsForlJobTab(false);

            // The grid row is chosen by the same index used in Tasks, which assumes the grid shows
            // tasks in list order. The simulated click on column 1 refreshes the selection the
            // same way a user click would.
            dataGridViewJobTasks.Rows[index].Selected = true;
            dataGridViewJobTasks.CurrentCell = dataGridViewJobTasks.Rows[index].Cells[1];
            dataGridViewJobTasks_CellMouseClick(dataGridViewJobTasks, new DataGridViewCellEventArgs(1, index));
        }

        #endregion
    }
}
