/*
 * Handles the main form's jobs and run-as account tabs. Grid clicks open the scheduler wizard,
 * delete jobs or accounts through VelveVioRepository, or trigger the progress button. The two
 * service-account radio handlers save RunAsAccountType to system config, change the Windows
 * service logon through WMI and set its start mode through ServiceHelper. Starting a job either
 * sets flags on the task's database row or queues the task on a lazily created TaskScheduler and
 * records it in _taskRunList. Scheduler progress and completion events update grid rows and remove
 * finished tasks from _taskRunList under _lockObject, while _isTabLoading suppresses prompts and
 * service changes during programmatic tab setup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using VelveVio.Common;
using System.ServiceProcess;
using System.ServiceModel;
using VelveVio.BlockCopyEngine;
using VelveVio.DAL;
using MelneRia;
using VelveVio.BlockCopyEngine.Services;
using VelveVio.BlockCopyEngine.ClientProxies;
using log4net;
using System.Security;
using System.Drawing;
using VelveVio.Common.UserSecurity;
using static VelveVio.DAL.Enums;
using VelveVio.BlockCopyEngine.RemotableObjects;
using System.ComponentModel;
using System.Threading;
using System.Management;
using CyveDor;


namespace VelveVio
{
    public partial class VelveVio : Form, ISubscriptionCallback
    {
        /// <summary>
        /// To Map Link controls to their Original Positions,
        /// It is required when Switching on Hide/UnHide functionality
        /// </summary>
        private void MapButtonPositions(Control control, Boolean Recursive)
        {
            // With Recursive false, records the location of every Button nested anywhere under
            // control; with true, moves each recorded button back to its saved point, which relies
            // on an earlier false pass having filled ButtonPositions.
            if (!Recursive)
            {
                if (ButtonPositions == null)
                    ButtonPositions = new Dictionary<Control, Point>();
                if (ButtonPositions != null)
                    foreach (Control item in control.Controls)
                    {
                        // The exact type comparison skips subclasses of Button, and Dictionary.Add
                        // throws on a button that is already mapped, so a second mapping pass into
                        // the same dictionary fails.
                        if (item.GetType() == typeof(Button))
                            ButtonPositions.Add(item, item.Location);
                        // Recurses into every child, buttons included, so buttons inside panels
                        // and group boxes are captured; Recursive stays false all the way down.
                        MapButtonPositions(item, Recursive);
                    }
            }
            else
            {
                // The cast to Button holds because only Button instances are ever added as keys.
                foreach (KeyValuePair<Control, Point> item in ButtonPositions)
                {
                    ((Button)item.Key).Location = item.Value;
                }
            }

        }

        private void tabsConfigurations_SelectedIndexChanged(object sender, EventArgs e)
        {
            // btnStart_Click later parses this caption with Enum.Parse as an EnumSelectedTab name,
            // so a caption that matches no member makes that parse throw.
            SelectedTab = tabsConfigurations.SelectedTab.Text;
            // The flag is held only around InitializeSelectedTab, so radio handlers that fire
            // while the tab is being set skip their confirmation prompts and service
            // reconfiguration.
            _isTabLoading = true;
            InitializeSelectedTab();
            _isTabLoading = false;
        }

        private void dgvJobs_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                #region GridClickEvent

                // Reads CurrentRow without a null check; any exception here lands in the catch,
                // which logs it and re-enables the form.
                Task task = (Task)dataGridViewJobTasks.CurrentRow.DataBoundItem;
                if (task != null)
                    UpdateStartStopButton(task);
                _selectedRowIndex = dataGridViewJobTasks.CurrentRow.Index;
                // Only the Edit, Del and JobProgress columns disable the form; a click on any
                // other cell just refreshes the start and stop buttons and the remembered row
                // index.
                if (e.ColumnIndex.Equals(dataGridViewJobTasks.Columns["Edit"].Index) ||
                    e.ColumnIndex.Equals(dataGridViewJobTasks.Columns["Del"].Index) ||
                    e.ColumnIndex.Equals(dataGridViewJobTasks.Columns["JobProgress"].Index)
                     )
                {
                    // The form stays disabled while the wizard, confirmation or progress action
                    // runs, and is re-enabled afterwards or in the catch block.
                    EnableForm(false);

                    if (e.ColumnIndex.Equals(dataGridViewJobTasks.Columns["Edit"].Index))
                    {
                        #region Edit
                        if (task != null)
                        {
                            // A TaskID of zero or less marks an unsaved task: TaskID 0 gives IsNew
                            // true, TaskID 12 gives IsNew false.
                            task.IsNew = task.TaskID > 0 ? false : true;
                            ShowSchedulerWizardForTask(task, false);
                        }
                        #endregion
                    }
                    else if (task != null && e.ColumnIndex.Equals(dataGridViewJobTasks.Columns["Del"].Index))
                    {
                        #region Delete

                        // Deletion proceeds only when the user answers Yes; No leaves the job
                        // untouched.
                        DialogResult dialogResult = MessageBox.Show("Are you sure, you want to delete job '" + task.Name.ToString() + "' permanently, deleting a job can not be recovered.", Singleton.applicationName + "-Delete Job", MessageBoxButtons.YesNo);
                        if (dialogResult == DialogResult.Yes)
                        {
                            if (task != null)
                                DeleteJob(task);
                        }
                        #endregion
                    }
                    else if (e.ColumnIndex.Equals(dataGridViewJobTasks.Columns["JobProgress"].Index))
                    {
                        #region View Progress/Start & Stop

                        // Runs the progress button's own Click handler instead of repeating its
                        // logic here.
                        btnProgress.PerformClick();

                        #endregion
                    }

                    EnableForm(true);
                }

                #endregion
            }
            catch (Exception ex)
            {
                WriteLog("", ex);
                EnableForm(true);
            }
        }

        private void TasksGrid_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {

            // Unlike the content-click handler, a double-click on any cell opens the wizard, and
            // this method has no catch of its own.
            Task task = (Task)dataGridViewJobTasks.CurrentRow.DataBoundItem;
            if (task != null)
                UpdateStartStopButton(task);
            EnableForm(false);
            if (task != null)
            {
                task.IsNew = task.TaskID > 0 ? false : true;
                ShowSchedulerWizardForTask(task, false);
            }
            EnableForm(true);
        }

        private void dgvRunAsAccounts_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex.Equals(dgvRunAsAccounts.Columns["EditAcc"].Index) ||
                 e.ColumnIndex.Equals(dgvRunAsAccounts.Columns["DelAcc"].Index)
                 )
            {
                // The bound RunAsUser is read only for the edit and delete columns; clicks in
                // other columns do nothing.
                RunAsUser rsUser = (RunAsUser)dgvRunAsAccounts.CurrentRow.DataBoundItem;

                if (e.ColumnIndex.Equals(dgvRunAsAccounts.Columns["EditAcc"].Index))
                {
                    if (rsUser != null)
                    {
                        _currRunAsUser = rsUser;
                        _currRunAsUser.IsModified = true;
                        // The chained assignment leaves both IsNew and IsModified false,
                        // overwriting the true set on the line before.
                        _currRunAsUser.IsNew = _currRunAsUser.IsModified = false;
                        ShowCredentialsPopup(_currRunAsUser, "Normal");
                    }
                }
                else if (rsUser != null && e.ColumnIndex.Equals(dgvRunAsAccounts.Columns["DelAcc"].Index))
                {
                    // The account is deleted only on Yes.
                    DialogResult result = MessageBox.Show("Are you sure, you want to delete account '" + rsUser.AccountName.ToString() + "' permanently, deleting an  account can not be recovered.", Singleton.applicationName + "-Delete Account", MessageBoxButtons.YesNo);
                    if (result == DialogResult.Yes)
                    {
                        if (rsUser != null)
                            DeleteRunAsUser(rsUser);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the database row first; only when that succeeds is a running instance killed,
        /// the task removed from Tasks and the grid rebound. On failure the repository's message is
        /// shown and in-memory state is unchanged.
        /// </summary>
        private void DeleteJob(Task task)
        {
            string msg = string.Empty;
            VelveVioRepository dbRepository = new VelveVioRepository();
            // The repository reports failure by returning false and writing its reason into msg.
            if (dbRepository.DeleteTask(ref msg, task))
            {
                // 1=> Kill running Background existing Instance
                if (_taskScheduler != null)
                    _taskScheduler.KillTask(task);
                // Removed from the in-memory list only after the database delete succeeded, so the
                // grid never drops a job the database still holds.
                Tasks.Remove(task);
                BindTaskGrid(false);
            }
            else
            {
                MessageBox.Show(msg.ToString(), Singleton.applicationName + "-Delete Job");
            }
        }

        private void DeleteRunAsUser(RunAsUser rsUser)
        {
            string msg = string.Empty;
            VelveVioRepository dbRepository = new VelveVioRepository();
            // Same order as DeleteJob: the account leaves RunAsUsers and the grid only after the
            // database delete returns true.
            if (dbRepository.DeleteRunAsUser(ref msg, rsUser))
            {
                RunAsUsers.Remove(rsUser);
                BindRunAsUserGrid();
                MessageBox.Show("Service Account is deleted successfully", Singleton.applicationName + "-Configuration");
            }
            else
            {
                MessageBox.Show(msg.ToString(), Singleton.applicationName + "-Configuration");
            }
        }

        /// <summary>
        /// Acts only when RadLocalSystemAccount becomes checked; the event raised by the radio
        /// being unchecked does nothing here.
        /// </summary>
        private void rbtnLoggedInAccount_CheckedChanged(object sender, EventArgs e)
        {

            if (RadLocalSystemAccount.Checked)
            {
                // Clearing first means UpdateSystemConfig receives only the RunAsAccountType key.
                SystemConfigValues.Clear();
                SystemConfigValues.Add("RunAsAccountType", "0");
                lblServiceAccount.Text = "Local System Account";
                if (RunAsAccountType != null)
                    RunAsAccountType.Value = "0";
                // Saved before the confirmation below, so declining still leaves type 0 stored
                // until the company-account handler writes 1.
                SaveChanges(SystemConfigValues);


                if (!_isTabLoading)
                {
                    string msg = "Changing the way service account runs will result in terminating any jobs currently running as a service." + Environment.NewLine + "Are you sure you want to do this?";
                    if (MessageBox.Show(msg, "Switch to LoggedIn User", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                    {
                        // Null account and domain take the LocalSystem path: null != "" holds, so
                        // account becomes "\" and is then reset to null inside
                        // ChangeServiceAccount.
                        bool passChanged = ChangeServiceAccount(Singleton.RichCopyServiceName, null, null, null);
                        if (!passChanged)
                        {
                            MessageBox.Show("Either you don't have permission or unable to configure user account for \"" + Singleton.applicationName + "\" Service\".", Singleton.applicationName + "-Configuration");
                        }
                        // After the switch the service status is refreshed, the start mode set to
                        // Manual, and the label forced to Stopped rather than read back from the
                        // service.
                        RefreshServiceStatus();
                        btnSchAction.Enabled = true;
                        btnStopAction.Enabled = false;
                        ChangeStartMode(ServiceStartMode.Manual);

                        lblServiceStatus.ForeColor = Color.Red;
                        lblServiceStatus.Text = "Stopped";
                    }
                    else
                    {
                        // Re-checks the company-account radio with _isTabLoading set, so
                        // rbtnServiceAccount_CheckedChanged, when it runs for this change, skips
                        // the service reconfiguration and writes type 1.
                        _isTabLoading = true;
                        RadDefaultCompanyAccount.Checked = true;
                        _isTabLoading = false;
                    }
                }
            }
        }
        /// <summary>
        /// Opens a ServiceController for the configured service name and lets ServiceHelper change
        /// its start mode; any exception is logged and reported as false.
        /// </summary>
        private bool ChangeStartMode(ServiceStartMode startMode)
        {
            bool changed = false;
            try
            {
                using (ServiceController serviceController = new ServiceController(Singleton.RichCopyServiceName))
                {
                    changed = ServiceHelper.ChangeStartMode(serviceController, startMode);
                }
            }
            catch (Exception exc)
            {
                WriteLog("ChangeStartMode()", exc);
                return false;
            }
            return changed;
        }

        /// <summary>
        /// Runs when the company-account radio is checked; uses the first RunAsUser flagged
        /// IsServiceAccount, loading RunAsUsers from the repository if it is still null.
        /// </summary>
        private void rbtnServiceAccount_CheckedChanged(object sender, EventArgs e)
        {
            if (RadDefaultCompanyAccount.Checked)
            {
                lblServiceAccount.Text = "";
                if (RunAsUsers == null)
                    RunAsUsers = new VelveVioRepository().GetRunAsAccount();
                if (RunAsUsers != null)
                {
                    RunAsUser rsUser = (from rUser in RunAsUsers where rUser.IsServiceAccount == true select rUser).FirstOrDefault();

                    // Without a service account the choice reverts to local system: type 0 is
                    // saved and the method returns before the type 1 save at the end.
                    if (rsUser == null)
                    {
                        _isTabLoading = true;
                        // Set while _isTabLoading is true, so the local-system handler, if it runs
                        // for this change, saves type 0 without its confirmation prompt.
                        RadLocalSystemAccount.Checked = true;
                        MessageBox.Show("No Service account found, Create a service account before selecting this option.", Singleton.applicationName + "-Configuration");
                        _isTabLoading = false;
                        SystemConfigValues.Clear();
                        SystemConfigValues.Add("RunAsAccountType", "0");
                        lblServiceAccount.Text = "Local System Account";
                        if (RunAsAccountType != null)
                            RunAsAccountType.Value = "0";
                        SaveChanges(SystemConfigValues);
                        return;
                    }
                    else
                    {
                        lblServiceAccount.Text = rsUser.UserName.ToString();
                        if (!_isTabLoading)
                        {
                            // The stored password is decrypted only for this WMI call; Domain is
                            // trimmed because ChangeServiceAccount compares it to an empty string
                            // to choose the domain form or the local form.
                            bool passChanged = ChangeServiceAccount(Singleton.RichCopyServiceName, rsUser.UserName, Encryption.Decrypt(rsUser.Password), rsUser.Domain.Trim());
                            if (!passChanged)
                            {
                                MessageBox.Show("Either you don't have permission or unable to configure user account for \"" + Singleton.applicationName + "\" Service.", Singleton.applicationName + "-Configuration");
                            }
                            else
                            {
                                MessageBox.Show("The new logon credentials will not take effect until you stop and start the service.", Singleton.applicationName + "-Configuration");
                            }
                            // Runs whether or not the credential change succeeded.
                            ChangeStartMode(ServiceStartMode.Automatic);
                        }
                        btnSchAction.Enabled = true;
                    }
                }
                // Reached both when a service account was found and when RunAsUsers came back
                // null, so type 1 is saved in both cases.
                SystemConfigValues.Clear();
                SystemConfigValues.Add("RunAsAccountType", "1");
                if (RunAsAccountType != null)
                    RunAsAccountType.Value = "1";
                SaveChanges(SystemConfigValues);
            }
        }

        /// <summary>
        /// Changes the service logon through WMI Win32_Service.Change; a null account switches to
        /// LocalSystem. A return value of 0 counts as success, and any exception is logged and
        /// gives false.
        /// </summary>
        private bool ChangeServiceAccount(string serviceName, String account, string password, string domain)
        {
            bool retVal = false;
            try
            {
                account = (domain != "") ? domain + "\\" + account : @".\" + account;
                // Collapses an empty user name in either form to null, which selects the
                // LocalSystem branch below.
                if (account == @"\" || account == @".\")
                    account = null;
                string svcPath;
                // The WMI object path is keyed by the service name, inserted inside single quotes.
                svcPath = string.Format("Win32_Service.Name='{0}'", serviceName);
                using (ManagementObject service = new ManagementObject(new ManagementPath(svcPath)))
                {
                    if (account != null)
                    {
                        // Change takes eleven positional arguments; only the seventh and eighth,
                        // StartName and StartPassword, are set, and null leaves every other
                        // setting as it is.
                        object result = service.InvokeMethod("Change", new object[] { null, null, null, null, null, null, account, password, null, null, null });
                        // With the object-array overload the result is the method's return code,
                        // and "0" means success.
                        retVal = Convert.ToString(result) == "0";
                    }
                    else
                    {
                        ManagementBaseObject param = null;
                        // Named-parameter form: only StartName is filled, so no password is passed
                        // for LocalSystem.
                        param = service.GetMethodParameters("Change");
                        param["StartName"] = ".\\" + "LocalSystem";
                        
                        ManagementBaseObject changeResult = service.InvokeMethod("Change", param, null);
                        // This overload returns an out-parameter object, so the code is read from
                        // its ReturnValue property.
                        retVal = Convert.ToString(changeResult.Properties["ReturnValue"].Value) == "0";
                    }
                }
            }
            catch (Exception exc)
            {
                WriteLog(exc.Message, exc);
            }
            return retVal;
        }

        private void SaveChanges(Dictionary<string, string> currSystemConfig)
        {
            // A new repository is created per call and given the dictionary as it stands.
            VelveVioRepository dbRepository = new VelveVioRepository();
            dbRepository.UpdateSystemConfig(currSystemConfig);
        }

        private void creatToolStripMenuItem_Click(object sender, EventArgs e)
        {
            EnableForm(false);
            MailConfig mailConfigDialog = new MailConfig();
            // Shown modally, so the form stays disabled until the mail dialog closes.
            mailConfigDialog.ShowDialog(this);
            EnableForm(true);
        }

        private void UpdateStartStopButton(Task _currentTask)
        {
            // The inner assignment sets Stop enabled when the task is in _taskRunList, and Start
            // is enabled only for a stopped task not in that list. Because && short-circuits, a
            // task whose status is not TASK_STOP leaves Stop's state unchanged. Example: a stopped
            // task in the list gives Stop on and Start off.
            btnSchAction.Enabled = _currentTask.JobStatus == JobStatus.TASK_STOP && !(btnStopAction.Enabled = _taskRunList.Contains(_currentTask));
        }

        private void btnStart_Click(object sender, EventArgs e)
        {
            EnableForm(false);
            try
            {
                // A SelectedTab caption that is not an EnumSelectedTab name makes Parse throw; the
                // catch logs it and the form is still re-enabled.
                EnumSelectedTab currentTab = (EnumSelectedTab)Enum.Parse(typeof(EnumSelectedTab), SelectedTab);
                if (currentTab.Equals(EnumSelectedTab.JOBS))
                {
                    StartSelectedJob();
                }
                else if (currentTab.Equals(EnumSelectedTab.CONFIGURATION))
                {
                    // On the configuration tab the same button calls StartStopCyveDor with true.
                    this.StartStopCyveDor(true);
                }
            }
            catch (Exception ex)
            {
                WriteLog("VelveVio:btnStart_Click()", ex);

            }
            EnableForm(true);
        }

        /// <summary>
        /// Starts the selected job only when it is stopped and not already in _taskRunList, which
        /// stops one job from being started twice.
        /// </summary>
        private void StartSelectedJob()
        {
            #region  Schedule Act

            //Bind Selected Task
            if (dataGridViewJobTasks.CurrentRow != null)
            {
                Task task = dataGridViewJobTasks.CurrentRow.DataBoundItem as Task;
                if ((task != null && !_taskRunList.Contains(task)) && task.JobStatus == JobStatus.TASK_STOP)
                {
                    // The scheduler is created on first use and runs tasks as the logged-in user.
                    if (_taskScheduler == null)
                    {
                        _taskScheduler = new TaskScheduler(TaskExecutionWay.LoggedInUser);
                        _taskScheduler.Enabled = true;
                        // Removing each handler before adding it keeps each event subscribed
                        // exactly once.
                        _taskScheduler.OnProgress -= _scheduler_OnProgress;
                        _taskScheduler.OnProgress += _scheduler_OnProgress;
                        _taskScheduler.TaskCompleted -= _scheduler_TaskCompleted;
                        _taskScheduler.TaskCompleted += _scheduler_TaskCompleted;


                    }
                    // _lockObject also guards _taskRunList in _scheduler_TaskCompleted.
                    lock (_lockObject)
                    {
                        if (_taskScheduler != null && _taskScheduler.Enabled)//##Static Schedule Item
                        {
                            // Non-manual tasks are not run in-process: the row gets JobStatus 1,
                            // then after four seconds RunNow 1 and JobStatus 0. The sleep runs on
                            // the UI thread while _lockObject is held.
                            if (!task.RunManual)
                            {
                                VelveVioRepository dbRepository = new VelveVioRepository();
                                dbRepository.RunQuery("Update Task Set ModifiedOn=GetDate(),JobStatus=1 Where taskid = " + task.TaskID.ToString());
                                Thread.Sleep(4000);
                                new VelveVioRepository().RunQuery("Update Task Set ModifiedOn=GetDate(),RunNow=1,JobStatus=0 Where taskid = " + task.TaskID.ToString());
                            }
                            else
                            {
                                // Manual tasks are queued on the local scheduler, shown as Queued
                                // at 0, and added to _taskRunList so UpdateStartStopButton enables
                                // Stop for them.
                                _taskScheduler.CreateSchedulerItem(task);//To Add Schedule Task
                                SendProgressUpdate(task, 0, "Queued");//For Processing Message
                                _taskRunList.Add(task);
                            }
                        }
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Copy Job Complete/Fail Event
        /// </summary>
        void _scheduler_TaskCompleted(object sender, TaskSchedulerEventArgs e)
        {
            // Looks up the finished task in _taskRunList by taskID outside the lock; only
            // completions run as LoggedInUser clear its thread and remove it, so the job can be
            // started again.
            if (e.FileCopyArg != null)
            {
                Task completedTask = _taskRunList.Where(x => x.TaskID == e.FileCopyArg.taskID).FirstOrDefault();
                if (completedTask != null)
                {
                    lock (_lockObject)
                    {
                        if (e.FileCopyArg.taskExecutionWay == TaskExecutionWay.LoggedInUser)
                        {
                            completedTask.TaskThread = null;
                            _taskRunList.Remove(completedTask);
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Copy Job Process Event
        /// </summary>
        private void _scheduler_OnProgress(object sender, TaskSchedulerEventArgs e)
        {
            // dirtyFlag collects whether a trigger time or a start time shown in the grid actually
            // changed.
            bool dirtyFlag = false;
            // Assumes the grid is bound to a BindingList<Task>; an unbound grid gives null and
            // skips the row updates.
            BindingList<Task> currBindingData = (BindingList<Task>)dataGridViewJobTasks.DataSource;
            if (currBindingData != null && currBindingData.Count > 0)
            {
                if (e != null)
                {
                    // A schedule trigger's ScheduleItemID is matched against TaskID to update the
                    // task's NextRunSchedule.
                    if (e.Item != null)//##Static Schedul-Trigger Event
                    {
                        Task task = currBindingData.Where(x => x.TaskID == e.Item.ScheduleItemID).FirstOrDefault(); ;
                        if (task != null)
                        {
                            // Compared before assigning, so an unchanged trigger time causes no
                            // refresh.
                            dirtyFlag = task.NextRunSchedule != e.Item.TriggerTime;
                            task.NextRunSchedule = e.Item.TriggerTime;
                        }
                    }
                    if (e.FileCopyArg != null)//#Process further for threads
                    {
                        Task task = currBindingData.Where(x => x.TaskID == e.FileCopyArg.taskID).FirstOrDefault();;
                        if (task != null)
                        {
                            // A start time of DateTime.MinValue means no start was recorded, so
                            // LastRun is kept; a new, different time sets the flag.
                            if (e.FileCopyArg.startTime != DateTime.MinValue && task.LastRun != e.FileCopyArg.startTime)
                            {
                                task.LastRun = e.FileCopyArg.startTime;
                                dirtyFlag = true;
                            }
                        }
                    }
                    // The grid is refreshed only when a shown value changed, not on every progress
                    // tick.
                    if (dirtyFlag)// Refresh datasource
                        RefreshTasksGrid(sender, e);
                }
            }

            //Real update
            if (e.FileCopyArg != null) //Process further for threads
                OnProgressChanged(e.FileCopyArg);
        }

    }
}
