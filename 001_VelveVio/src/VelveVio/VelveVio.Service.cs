/*
 * Connects the main form to the Windows service and manages the service and the database from the
 * UI. A duplex net.tcp channel is built with this form as the callback object, so progress the
 * service publishes arrives at PublishTaskProgress and is moved onto the UI thread. A status timer
 * polls the service and uses linkDownPictureBox.Tag ("linkUp"/"linkDown") as the last shown state
 * to detect transitions: it resubscribes, resets progress and updates the picture. Other handlers
 * start or kill the service, refresh its status label and buttons, and lazily build the local task
 * scheduler under the shared _lockObject. The rest saves auto-backup settings one at a time, and
 * backs up or restores the database, stopping tasks and the service before a restore and
 * restarting the application after.
 */
#region Namespace Importing
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using VelveVio.DAL;
using ProgressControls;
using MelneRia;
using log4net;
using System.ServiceProcess;
using System.IO;

using System.Diagnostics;
using VelveVio.Common;

using VelveVio.BlockCopyEngine.RemotableObjects;
using System.Drawing;
using System.Configuration;
using System.Threading;
using System.ServiceModel;
using CyveDor;
#endregion

namespace VelveVio
{
    /// <summary>
    /// Main Class of the Application. Form related methods are invoked from here 
    /// </summary>
    public partial class VelveVio : System.Windows.Forms.Form, ISubscriptionCallback
    {
        /// <summary>
        /// Unsubscribe From service
        /// </summary>
        /// <param name="publishingKey"></param>
        private void Unsubscribe(string publishingKey = "")
        {
            // Monitor.Enter with ref lockTaken lets the finally block release only a lock that was
            // actually taken; tmrTaskExe_Tick takes the same _lockObject, so the two never run
            // their locked parts at once.
            bool lockTaken = false;
            try
            {
                // Manage the same class shared object
                System.Threading.Monitor.Enter(_lockObject, ref lockTaken);
                if (null != _subscription)
                {
                    // An omitted or empty key falls back to the PublishingKey app setting.
                    if (string.IsNullOrEmpty(publishingKey))
                        publishingKey = Convert.ToString(System.Configuration.ConfigurationManager.AppSettings["PublishingKey"]);
                    if (!string.IsNullOrEmpty(publishingKey))
                    {
                    }
                }
            }
            catch (System.ServiceModel.CommunicationException cex)
            {
                // Channel errors and every other exception are logged and swallowed, so the caller
                // never sees an unsubscribe failure.
                WriteLog("VelveVio:Unsubscribe()", cex);
            }
            catch (Exception ex)
            {
                WriteLog("VelveVio:Unsubscribe()", ex);
            }
            finally
            {
                if (lockTaken)
                    System.Threading.Monitor.Exit(_lockObject);
            }
        }

        /// <summary>
        /// Subscribe to service
        /// </summary>
        private void SubscribeToMessageQueue()
        {

            // Net.tcp with SecurityMode.None and transaction flow on; the service endpoint's
            // binding must use matching settings or the channel cannot talk to it.
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            binding.TransactionFlow = true;
            // The address comes from the CyveDor.SubscriptionService app setting; if the key is
            // absent the indexer returns null and ToString throws, so the setting is required.
            string URL = System.Configuration.ConfigurationManager.AppSettings["CyveDor.SubscriptionService"].ToString();
            EndpointAddress endpointAddress = new EndpointAddress(URL);

            // Wrapping this form in the InstanceContext makes it the callback object, so calls the
            // service sends back through the duplex channel reach this instance's
            // ISubscriptionCallback members such as PublishTaskProgress.
            InstanceContext instanceContext = new InstanceContext(this);
            DuplexChannelFactory<CyveDor.ISubscription> factory = new DuplexChannelFactory<CyveDor.ISubscription>(instanceContext, binding, endpointAddress);
            // Each call replaces _subscription with a new channel; removing the Faulted handler
            // before adding it keeps exactly one handler attached even if this runs twice on the
            // same channel.
            _subscription = factory.CreateChannel();
            ((IClientChannel)_subscription).Faulted -= new EventHandler(channel_Faulted);
            ((IClientChannel)_subscription).Faulted += new EventHandler(channel_Faulted);
        }

        private void channel_Faulted(object sender, EventArgs e)
        {
            // When the channel raises Faulted it is rebuilt through Subscribe only while the
            // service is running; otherwise the status timer resubscribes once it sees the service
            // come back.
            if (IsRunningWindowsService(global::VelveVio.Common.Singleton.RichCopyServiceName))
                Subscribe("");
        }

        /// <summary>
        /// Progress on Publish from Service 
        /// </summary>
        /// <param name="topic"></param>
        /// <param name="payload"></param>
        public void PublishTaskProgress(String topic, CyveDor.Payload<CyveDor.TaskData> payload)
        {
            #region UI Changes
            try
            {

                // BeginInvoke posts the same call with the same topic and payload to the UI thread
                // and returns at once, so the service callback is not held while the form is busy;
                // the reposted call then takes the else branch.
                if (InvokeRequired)
                {
                    // Invocation required means the function execution is out of current context. 
                    // Calls are being made from any external service invokation or any other remote call. 
                    this.BeginInvoke(new ReloadSubscriptionTasksDelegate(PublishTaskProgress), new object[] { topic, payload });
                }
                else
                {
                    /*if stop service has been pressed then data stream from windows service should be invalidated*/
                    if (_isServiceStarted && _isSubscribed)
                    {
                        // Only the first entry of payload.Items is read; an empty Items list
                        // throws, lands in the catch below and is only logged.
                        if (null != payload)
                        {
                            if (null != payload.Items[0].FileCopyArg)
                                OnProgressChanged(payload.Items[0].FileCopyArg);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // The stack trace and the detailed message are logged as two entries, and nothing
                // is rethrown to the service.
                log.Error(e.StackTrace);
                log.Error(Common.LoggerDetailedError.GetDetailedErrorMessage(e));
            }
            #endregion
        }

        /// <summary>
        ///  Update the Pictures based on execution Status of Windows Service
        /// </summary>
        /// <param name="IsRunning"></param>
        private void ChangeServiceLinkPic(bool IsRunning)
        {
            // The resource names "linkUp" and "linkDown" double as state markers stored in the
            // picture box Tag.
            string linkState = (IsRunning ? "linkUp" : "linkDown").ToString();

            object res = App.ImageResources.ResourceManager.GetObject(linkState);
            // The image is swapped only when the resource exists and differs from the current Tag,
            // so Tag stays equal to the name of the image set here; an empty Tag means no state
            // has been shown yet.
            if (null != res && Convert.ToString(linkDownPictureBox.Tag) != linkState)
            {
                linkDownPictureBox.Image = res as System.Drawing.Image;
                linkDownPictureBox.Tag = linkState;
            }
        }

        /// <summary>
        /// Check if the service is running
        /// </summary>
        /// <param name="ServiceName"></param>
        /// <returns></returns>
        private bool IsRunningWindowsService(string ServiceName)
        {
            // Any failure of the status query, such as a service that is not installed, is
            // reported as not running instead of throwing.
            bool isRunning = false;
            try
            {
                using (ServiceController controller = new ServiceController(ServiceName))
                    isRunning = (controller.Status == ServiceControllerStatus.Running);
            }
            catch (Exception)
            {
            }
            return isRunning;
        }

        /// <summary>
        ///  Timer Event. Watches the Windows Service and keeps the link picture and subscription in step with it.
        /// </summary>
        /// <param name="sender">object type: sender</param>
        /// <param name="e">object type:e</param>
        private void tmrServiceStatus_Tick(object sender, EventArgs e)
        {
            try
            {
                // Disabling the timer stops another tick from starting while Subscribe, the list
                // refresh or the backup is still working; the finally block turns it back on even
                // after an exception.
                tmrServiceStatus.Enabled = false;
                // Transitions are read from Tag before anything changes it: running with Tag
                // "linkDown" resubscribes; stopped with Tag "linkUp" resets progress and switches
                // the picture down; stopped with an empty Tag only switches the picture; running
                // with "linkUp" or an empty Tag does nothing here.
                bool isRunning = IsRunningWindowsService(global::VelveVio.Common.Singleton.RichCopyServiceName);

                // Service came back, subscribe again
                if (isRunning && Convert.ToString(linkDownPictureBox.Tag) == "linkDown")
                    Subscribe("");

                // Service went down, reset the progress of the tasks
                if (!isRunning && Convert.ToString(linkDownPictureBox.Tag) == "linkUp")
                    GetTaskProgress();

                // The picture switches down only after the progress reset above, because both
                // checks need Tag to still read "linkUp"; this method never switches the picture
                // up.
                if (!isRunning && (Convert.ToString(linkDownPictureBox.Tag) == "linkUp" || string.IsNullOrEmpty(Convert.ToString(linkDownPictureBox.Tag))))
                    ChangeServiceLinkPic(false);

                // The task list refresh and the auto backup check run on every tick, whatever the
                // service state.
                RefreshTaskList();
                RunAutoDataBaseBackUp();
            }
            catch (Exception ex)
            {
                // Errors are logged with empty text and the timer keeps running.
                this.WriteLog("", ex);
            }
            finally
            {
                tmrServiceStatus.Enabled = true;
            }
        }

        /// <summary>
        /// Reset the progress of the active tasks that are not running at the application
        /// </summary>
        private void GetTaskProgress()
        {
            // The grid's data source must be a BindingList of Task, or the cast throws; a null or
            // empty list does nothing.
            BindingList<global::VelveVio.DAL.Task> lstDataSource = (BindingList<global::VelveVio.DAL.Task>)this.dataGridViewJobTasks.DataSource;
            if (lstDataSource != null && lstDataSource.Count > 0)
            {
                foreach (global::VelveVio.DAL.Task task in lstDataSource)
                {
                    // An active task (Status true) with no same-named entry in _taskRunList is not
                    // being run by this application, so the first entry in Tasks with that Name
                    // gets Progress "0"; names act as the matching key.
                    if (null != task && task.Status == true)
                    {
                        if (this._taskRunList.Where(t => t.Name == task.Name).FirstOrDefault() == null)
                        {
                            global::VelveVio.DAL.Task boundTask = Tasks.Where(t => t.Name == task.Name).FirstOrDefault();
                            boundTask.Progress = "0";
                            // Resetting bindings after each change makes the grid repaint the new
                            // progress.
                            Tasks.ResetBindings();
                        }
                    }
                }
            }
        }

        /// <summary>
        ///  Timer Event. Check if Program is start or not. 
        ///  Set Enabled false to this timer.
        /// </summary>
        /// <param name="sender">object type: sender</param>
        /// <param name="e">object type:e</param>
        private void tmrTaskExe_Tick(object sender, EventArgs e)
        {            
            // The timer is switched off and never re-enabled here, so a single tick does this
            // work; the scheduler is created only once, under the same lock as Unsubscribe.
            tmrTaskExe.Enabled = false;
            bool lockTaken = false;
            try
            {
                // Manage the same class shared object
                System.Threading.Monitor.Enter(_lockObject, ref lockTaken);
                if (null == _taskScheduler)
                {

                    // If not existing .create the new Task Schedulaer instance
                    _taskScheduler = new TaskScheduler(global::VelveVio.DAL.Enums.TaskExecutionWay.LoggedInUser);

                    _taskScheduler.Enabled = true;                        

                    // Register events which are needed for Progress or Completion
                    _taskScheduler.OnProgress -= new TaskScheduler.TaskSchedulerProgressEventHandler(_scheduler_OnProgress);                        
                    // Removing each handler before adding it keeps one handler per event on the
                    // scheduler.
                    _taskScheduler.OnProgress += new TaskScheduler.TaskSchedulerProgressEventHandler(_scheduler_OnProgress);
                    _taskScheduler.TaskCompleted -= new TaskScheduler.TaskSchedulerProgressEventHandler(_scheduler_TaskCompleted);
                    _taskScheduler.TaskCompleted += new TaskScheduler.TaskSchedulerProgressEventHandler(_scheduler_TaskCompleted);
                }
            }
            finally
            {
                if (lockTaken)
                    System.Threading.Monitor.Exit(_lockObject);
            }
        }

        /// <summary>
        /// WriteLog
        /// </summary>
        /// <param name="exceptionString"></param>
        /// <param name="ex"></param>
        private void WriteLog(string exceptionString, Exception ex = null)
        {
            // With no exception the text is logged as Info; otherwise it is logged as Error with
            // the detailed exception message on the next line, both prefixed "VelveVio : ".
            if (null == ex)
                log.Info("VelveVio : " + exceptionString);
            else
                log.Error("VelveVio : " + exceptionString + Environment.NewLine + Common.LoggerDetailedError.GetDetailedErrorMessage(ex));
        }

        /// <summary>
        ///  Notify Icon Double click event
        /// </summary>
        /// <param name="sender">object type : object sender</param>
        /// <param name="e">object type : eventArgs</param>
        private void notifyControls_MouseDoubleClick(object sender, EventArgs e)
        {
            // Showing the form and restoring Normal state undoes frm_Resize, which hides the form
            // when it is minimized, so double-clicking the tray icon brings the window back.
            base.Show();
            // Change the Window state of UI Interface
            WindowState = FormWindowState.Normal;
        }

        /// <summary>
        ///  Form resize event . Hide the Form 
        /// </summary>
        /// <param name="sender">object type : object sender</param>
        /// <param name="e">object type : eventArgs</param>
        private void frm_Resize(object sender, EventArgs e)
        {
            // Hide the Form
            if (WindowState == FormWindowState.Minimized)
                this.Hide();
        }

        /// <summary>
        ///  StartStopCyveDor
        /// </summary>
        /// <param name="IsStart"></param>
        /// <param name="AllowMessageBox"></param>
        /// <returns></returns>
        private bool StartStopCyveDor(bool IsStart, bool AllowMessageBox = true)
        {
            string msg = string.Empty;
            try
            {
                using (ServiceController ctlService = new ServiceController(global::VelveVio.Common.Singleton.RichCopyServiceName))
                {
                    DialogResult dialogResult = new DialogResult();
                    // for Start
                    if (IsStart)
                    {
                        // Start is requested only when the service is neither Running nor
                        // StartPending.
                        if (ctlService.Status != ServiceControllerStatus.Running && ctlService.Status != ServiceControllerStatus.StartPending)
                        {
                            ctlService.Start();
                            // ServiceController caches Status, so after a one-second wait Refresh
                            // reads it again; a service still starting reads as StartPending and
                            // still counts as success.
                            System.Threading.Thread.Sleep((1000));
                            ctlService.Refresh();
                        }

                        // Resubscription on success happens only when message boxes are allowed;
                        // silent callers leave it to the status timer.
                        if (AllowMessageBox)
                        {
                            if ((ctlService.Status == ServiceControllerStatus.Running || ctlService.Status == ServiceControllerStatus.StartPending))
                            {
                                msg = string.Format("{0} has been started successfully.", global::VelveVio.Common.Singleton.RichCopyServiceName);
                                // Resubscribe ...
                                Subscribe("");
                            }
                            else
                            {
                                // The hint about the "Log On As A Service" right is added only
                                // when the default company account option is selected.
                                if (RadDefaultCompanyAccount.Checked)
                                    msg = string.Format("{0} cannot start." + Environment.NewLine + "Please make sure that Selected Windows Service Account user has \"Log On As A Service\" Right in Local Security Policy (secpol.msc).", global::VelveVio.Common.Singleton.RichCopyServiceName);
                                else
                                    msg = string.Format("{0} cannot start.", global::VelveVio.Common.Singleton.RichCopyServiceName);
                            }
                        }
                        // The result is the status read after the wait: true for Running or
                        // StartPending.
                        return (ctlService.Status == ServiceControllerStatus.Running || ctlService.Status == ServiceControllerStatus.StartPending);
                    }
                    else if (!IsStart)
                    {
                        if (AllowMessageBox)
                        {
                            // Answering No returns false; the finally block still refreshes the
                            // status, and shows no message because msg is empty.
                            dialogResult = MessageBox.Show("Stopping service will abort/kill all the scheduled jobs. Are you sure you want to continue?", Singleton.applicationName, System.Windows.Forms.MessageBoxButtons.YesNo);
                            if (dialogResult == DialogResult.No)
                                return false;
                        }
                        Process[] process = null;
                        // Stopping kills the first process whose name is the service name with
                        // spaces removed, e.g. "A B Service" gives "ABService";
                        // ServiceController.Stop is not used, and when no process matches, control
                        // falls through to return true at the end.
                        process = Process.GetProcessesByName(global::VelveVio.Common.Singleton.RichCopyServiceName.Replace(" ", ""));
                        if (null != process && process.Length > 0)
                        {
                            process[0].Kill();
                            if (AllowMessageBox) msg = string.Format("{0} has been stopped successfully.", global::VelveVio.Common.Singleton.RichCopyServiceName);
                            return true;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                this.WriteLog("StartStopCyveDor", ex);
                // The failure text is shown only when message boxes are allowed, and the method
                // reports false.
                msg = string.Format("{0} failed to start/stop.", global::VelveVio.Common.Singleton.RichCopyServiceName);
                return false;
            }
            finally
            {
                // The finally block runs on every return path: it shows the message if one was
                // set, then refreshes the status label and buttons.
                if (msg.Length > 0 && AllowMessageBox)
                    MessageBox.Show(msg, Singleton.applicationName);
                RefreshServiceStatus();
            }
            return true;
        }

        /// <summary>
        ///  RefreshServiceStatus
        /// </summary>
        private void RefreshServiceStatus()
        {
            string controlStatus = string.Empty;
            bool enableButtons = true;
            string msrServiceNotInstalled = string.Empty;
            try
            {
                using (ServiceController ctlService = new ServiceController(global::VelveVio.Common.Singleton.RichCopyServiceName))
                {
                    // Running and StartPending count as active (green); Stopped, Paused,
                    // StopPending and any other state count as inactive (red).
                    switch (ctlService.Status)
                    {
                        case ServiceControllerStatus.Running:
                            {
                                controlStatus = "Running";
                                enableButtons = true;
                                break;
                            }

                        case ServiceControllerStatus.Stopped:
                            {
                                controlStatus = "Stopped";
                                enableButtons = false;
                                break;
                            }

                        case ServiceControllerStatus.Paused:
                            {
                                controlStatus = "Paused";
                                enableButtons = false;
                                break;
                            }

                        case ServiceControllerStatus.StartPending:
                            {
                                controlStatus = "Starting";
                                enableButtons = true;
                                break;
                            }

                        case ServiceControllerStatus.StopPending:
                            {
                                controlStatus = "Stopping";
                                enableButtons = false;
                                break;
                            }

                        default:
                            {
                                controlStatus = "Unknown";
                                enableButtons = false;
                                break;
                            }

                    }
                }
            }
            catch (Exception ex)
            {
                // Errors whose message contains "was not found on" are not logged; an exact match
                // of the inner (or outer) message with the not-installed text enables both buttons
                // and shows "Not Installed".
                if (!ex.Message.Contains("was not found on"))
                    this.WriteLog(ex.Message, null);
                msrServiceNotInstalled = "The specified service does not exist as an installed service";
                if ((ex.InnerException ?? ex).Message.Equals(msrServiceNotInstalled))
                {
                    btnStopAction.Enabled = btnSchAction.Enabled = true;
                    RadDefaultCompanyAccount.Enabled = true;
                    if (!RadDefaultCompanyAccount.Enabled)
                        RadLocalSystemAccount.Checked = true;
                    lblServiceStatus.ForeColor = Color.Red;
                    lblServiceStatus.Text = "Not Installed";
                }
            }
            // controlStatus stays empty only when the status query threw, so the label and buttons
            // are set from the switch only after a successful read.
            if (!string.IsNullOrEmpty(controlStatus))
            {
                RadDefaultCompanyAccount.Enabled = true;
                if (!RadDefaultCompanyAccount.Enabled)
                    RadLocalSystemAccount.Checked = true;
                lblServiceStatus.ForeColor = (enableButtons ? Color.Green : Color.Red);
                lblServiceStatus.Text = controlStatus;
                // The nested assignment sets btnSchAction.Enabled to !enableButtons and
                // btnStopAction.Enabled to its opposite: Running gives schedule off and stop on,
                // Stopped gives the reverse.
                btnStopAction.Enabled = !(btnSchAction.Enabled = !enableButtons);
            }
        }

        /// <summary>
        ///  Enables Auto backup turning on/off. 
        /// </summary>
        /// <param name="sender">object type:sender</param>
        /// <param name="e">object type:e</param>
        private void chkEnableAutoBackup_CheckedChanged(object sender, EventArgs e)
        {
            // Based on the checked status. move the control focus
            cboBackUpDays.Enabled = dtpBackUpTime.Enabled = chkDbBkUp.Checked;

            // Save User configurations/settings @database
            SaveConfigurationValue("AutoBackUp", chkDbBkUp.Checked ? "True" : "False");
        }

        /// <summary>
        ///  Combobox Days change selection and store user inputs to database
        /// </summary>
        /// <param name="sender">object type:sender</param>
        /// <param name="e">object type:e</param>
        private void cboDays_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // Save User configurations/settings @database
            SaveConfigurationValue("AutoBackUpDays", cboBackUpDays.SelectedItem.ToString());
        }

        /// <summary>
        ///  Change then store back up time @database
        /// </summary>
        /// <param name="sender">object type:sender</param>
        /// <param name="e">object type:e</param>
        private void dtpTime_ValueChanged(object sender, EventArgs e)
        {
            // To set the seconds as zero
            dtpBackUpTime.Value = dtpBackUpTime.Value.AddSeconds((-1 * dtpBackUpTime.Value.Second));

            // Save User configurations/settings @database
            SaveConfigurationValue("AutoBackUpTime", dtpBackUpTime.Value.ToString("MM-dd-yyyy HH:mm"));
        }

        /// <summary>
        ///  Parameterless Save Config... for only one property
        /// </summary>
        /// <param name="config"></param>
        /// <param name="value"></param>
        private void SaveConfigurationValue(string config, string value)
        {

            // Only settings already loaded into AutoBackUpInfo can be saved; an unknown name or a
            // null or empty list silently saves nothing.
            SystemConfig savingConfig = (null != AutoBackUpInfo && AutoBackUpInfo.Count > 0) ? AutoBackUpInfo.Where(a => a.Name == config).FirstOrDefault() : null;
            if (null != savingConfig)
            {

                savingConfig.Value = value;

                // To be able to save on demand.. supporting lazy loading ..
                savingConfig.IsModified = true;

                // Effectively Save 
                SystemConfigValues.Clear();
                // The shared SystemConfigValues collection is cleared and holds only this one key,
                // so SaveChanges writes just this setting and any earlier content is lost.
                SystemConfigValues.Add(config, savingConfig.Value);
                SaveChanges(SystemConfigValues);

                // To be avoid duplicate entries.
                savingConfig.IsModified = false;
            }
        }

        /// <summary>
        ///  btnSetAutoBackUpFolder Click
        /// </summary>
        /// <param name="sender"> object type:sender </param>
        /// <param name="e"> object type:e</param>
        private void btnSetAutoBackUpFolder_Click(object sender, EventArgs e)
        {
            // A cancelled dialog returns an empty string, leaving the text box and the stored
            // folder unchanged.
            string selectedFolder = OpenFolderBrowserToSelectBackUpFolder();

            if (!string.IsNullOrEmpty(selectedFolder))
            {
                txtBackUpFolder.Text = selectedFolder;
                SaveConfigurationValue("AutoBackUpFolder", selectedFolder);
            }
        }

        /// <summary>
        /// OpenFolderBrowserToSelectBackUpFolder
        /// </summary>
        /// <returns></returns>
        private string OpenFolderBrowserToSelectBackUpFolder()
        {
            // The dialog is owned by this form; only OK yields a path, anything else gives an
            // empty string.
            DialogResult result = folderBrowserBackUp.ShowDialog(this);
            if (result == DialogResult.OK)
            {
                return folderBrowserBackUp.SelectedPath.ToString();
            }
            return "";
        }

        /// <summary>
        /// Store the backup folder path
        /// </summary>
        /// <param name="sender">object type:sender</param>
        /// <param name="e">object type:e</param>
        private void txtBackUpPath_LostFocus(object sender, EventArgs e)
        {
            // The text is saved on every focus loss, even when unchanged or empty, and is not
            // checked to be an existing folder.
            SaveConfigurationValue("AutoBackUpFolder", txtBackUpFolder.Text.ToString());
        }

        /// <summary>
        ///  Initial Backup of the SDF
        /// </summary>
        /// <param name="sender">object type:sender</param>
        /// <param name="e">object type:e</param>
        private void btnBackUp_Click(object sender, EventArgs e)
        {
            // Begin Backup
            bool IsBackUpDone = BackUpDB(DateTime.Now);
            // BackUpDB is given the current time, and the message reports its boolean result.
            string msg = string.Format("The " + global::VelveVio.Common.Singleton.applicationName + " Database has been {0}", (IsBackUpDone ? "backed up successfully" : "failed !!"));
            MessageBox.Show(msg, Singleton.applicationName);
        }

        /// <summary>
        /// Restore the SDF with new BackUpped SDF
        /// </summary>
        /// <param name="sender">object type:sender</param>
        /// <param name="e">object type:e</param>
        private void btnRestore_Click(object sender, EventArgs e)
        {
            bool IsRestoringDB = false;
            bool IsAbortNeeded = false;
            bool IsStopped = false;
            string displayMsg = string.Empty;
            // A restore is refused while auto backup is allowed and the service is running; the
            // user must stop the service first.
            if (IsAutoBackupAllowed() && IsRunningWindowsService(global::VelveVio.Common.Singleton.RichCopyServiceName))
            {
                displayMsg = "Please stop the service before restoring the database and start the service after restoring. Try after stopping the " + global::VelveVio.Common.Singleton.applicationName + " service."; 
                MessageBox.Show(displayMsg, Singleton.applicationName, System.Windows.Forms.MessageBoxButtons.OK);
                return;
            }

            // First of all take confirmation from user
            displayMsg = "Restoring Database requires stopping all the scheduled jobs and restart the " + global::VelveVio.Common.Singleton.applicationName + " application. Are you sure you want to continue?";
            // Answering No returns before any task or service has been stopped.
            DialogResult dialogResult = MessageBox.Show(displayMsg, Singleton.applicationName, System.Windows.Forms.MessageBoxButtons.YesNo);

            if (dialogResult == DialogResult.No)
                return;

            // Open Dialog to select the saved sdf file, to restore
            try
            {
                // To Stop application from running.
                IsStopped = StopApplicationTask();
                // Setting IsAbortNeeded before returning makes the finally block skip the outcome
                // message and the restart, so this abort message is the only one shown.
                if (!IsStopped)
                {
                    MessageBox.Show("System encounter problem(s) while stopping jobs running at application. Restoration abort.", Singleton.applicationName);
                    IsAbortNeeded = true;
                    return;
                }
                // To Stop service from running.
                IsStopped = StartStopCyveDor(false, false);
                // The silent stop asks nothing and shows nothing, and also reports success when no
                // service process was found.
                if (!IsStopped)
                {
                    MessageBox.Show("System encounter problem(s) while stopping jobs running at service. Restoration abort.", Singleton.applicationName);
                    IsAbortNeeded = true;
                    return;
                }

                // IsStopped is always true at this point, since both failures have already
                // returned.
                if (IsStopped)
                {
                    // Example: DatabasePath "C:\Data\VelveVio.sdf" gives file "VelveVio.sdf" and
                    // folder "C:\Data"; a path without ".sdf" still takes its folder but uses the
                    // default file name.
                    string destFile = DatabasePath.Contains(".sdf") ? DatabasePath.Substring(DatabasePath.LastIndexOf("\\") + 1) : "VelveVio.sdf";
                    string destFolder = DatabasePath.Substring(0, DatabasePath.LastIndexOf("\\"));

                    // Backups are looked for in AutoBackupFolderPath when auto backup is allowed,
                    // otherwise in the database folder, plus "\BackUp\"; the dialog starts there
                    // only if the folder exists.
                    string destBackUpFolder = ((IsAllowedAutoBackup) ? AutoBackupFolderPath : DatabasePath.Substring(0, DatabasePath.LastIndexOf("\\"))) + "\\BackUp\\";
                    openFileRestore.FileName = destFile;

                    if (Directory.Exists(destBackUpFolder))
                        openFileRestore.InitialDirectory = destBackUpFolder;

                    // Do not confirm the existing of the file.
                    openFileRestore.CheckFileExists = false;
                    // With CheckFileExists off the dialog accepts any typed name; the File.Exists
                    // check below decides whether anything is copied.
                    dialogResult = openFileRestore.ShowDialog();
                    string sourceFile = string.Empty;
                    if (dialogResult == DialogResult.OK)
                    {
                        sourceFile = openFileRestore.FileName;

                        // The chosen file overwrites the database file, creating its folder if
                        // needed; a cancelled dialog or missing file leaves IsRestoringDB false,
                        // so the user is told the restore failed, no restart follows, and the
                        // service stays stopped.
                        if (File.Exists(sourceFile))
                        {
                            if (!Directory.Exists(destFolder))
                                Directory.CreateDirectory(destFolder);

                            destFolder = destFolder + "\\" + destFile;

                            // Restoring DB
                            System.IO.File.Copy(sourceFile, destFolder, true);
                            IsRestoringDB = true;
                        }
                    }
                    // CheckFileExists is switched back on here and again in finally, so an
                    // exception cannot leave the dialog accepting missing files.
                    openFileRestore.CheckFileExists = true;
                }
            }
            catch (Exception ex)
            {
                WriteLog("btnRestore_Click", ex);
                IsRestoringDB = false;
            }
            finally
            {
                openFileRestore.CheckFileExists = true;
                if (!IsAbortNeeded)
                {
                    displayMsg = (IsRestoringDB) ? "The Database Restoration has been done successfully, " + global::VelveVio.Common.Singleton.applicationName + " is going to re-start. Please be patient" : "The Database Restoration failed, Please contact administrator";
                    MessageBox.Show(displayMsg, Singleton.applicationName);
                    // Removing the FormClosing handler before Application.Restart keeps
                    // VelveVio_FormClosing from running while the form closes for the restart.
                    if (IsRestoringDB)
                    {
                        // Remove Closing Even
                        FormClosing -= new FormClosingEventHandler(VelveVio_FormClosing);
                        // Re-start application
                        Application.Restart();
                    }
                }
            }
        }
    }
}
