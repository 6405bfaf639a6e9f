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
using VelveVio.DAL.Enums;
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
            if (!Recursive)
            {
                if (ButtonPositions == null)
                    ButtonPositions = new Dictionary<Control, Point>();
                if (ButtonPositions != null)
                    foreach (Control item in control.Controls)
                    {
                        if (item.GetType() == typeof(Button))
                            ButtonPositions.Add(item, item.Location);
                        MapButtonPositions(item, Recursive);
                    }
            }
            else
            {
                foreach (KeyValuePair<Control, Point> item in ButtonPositions)
                {
                    ((Button)item.Key).Location = item.Value;
                }
            }

        }

        private void tabsConfigurations_SelectedIndexChanged(object sender, EventArgs e)
        {
            SelectedTab = cdbbc82e3adf37cb1931a9ac6367a7d6c.SelectedTab.Text;
            cf1fe060648bf3494b965d7d10aa1a853 = true;
            InitializeSelectedTab();
            cf1fe060648bf3494b965d7d10aa1a853 = false;
        }

        private void dgvJobs_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                #region GridClickEvent

                Task task = (Task)c3c3c1b5e5be942f6b38016bcba85f45d.CurrentRow.DataBoundItem;
                UpdateStartStopButton(task);
                c535d73553fa0e57c5c39746a82fe9eba = c3c3c1b5e5be942f6b38016bcba85f45d.CurrentRow.Index;
                if (e.ColumnIndex.Equals(c3c3c1b5e5be942f6b38016bcba85f45d.Columns["Edit"].Index) ||
                    e.ColumnIndex.Equals(c3c3c1b5e5be942f6b38016bcba85f45d.Columns["Del"].Index) ||
                    e.ColumnIndex.Equals(c3c3c1b5e5be942f6b38016bcba85f45d.Columns["JobProgress"].Index)
                     )
                {
                    EnableForm(false);

                    if (e.ColumnIndex.Equals(c3c3c1b5e5be942f6b38016bcba85f45d.Columns["Edit"].Index))
                    {
                        #region Edit
                        if (task != null)
                        {
                            task.IsNew = task.TaskID > 0 ? false : true;
                            FrmJobConfig(task, false);
                        }
                        #endregion
                    }
                    else if (e.ColumnIndex.Equals(c3c3c1b5e5be942f6b38016bcba85f45d.Columns["Del"].Index))
                    {
                        #region Delete

                        DialogResult dialogResult = MessageBox.Show("Are you sure, you want to delete job '" + task.Name.ToString() + "' permanently, deleting a job can not be recovered.", cea51d544a8ddb7c7bc84927cee30b903 + "-Delete Job", MessageBoxButtons.YesNo);
                        if (dialogResult == DialogResult.Yes)
                        {
                            if (task != null)
                                DeleteJob(task);
                        }
                        #endregion
                    }
                    else if (e.ColumnIndex.Equals(c3c3c1b5e5be942f6b38016bcba85f45d.Columns["JobProgress"].Index))
                    {
                        #region View Progress/Start & Stop

                        c4cbd90d5e8db116f9ffa9732321d1cdd.PerformClick();

                        #endregion
                    }

                    EnableForm(true);
                }

                #endregion
            }
            catch (Exception ex)
            {
                PromptMessage("", ex);
            }
        }

        private void TasksGrid_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {

            Task task = (Task)c3c3c1b5e5be942f6b38016bcba85f45d.CurrentRow.DataBoundItem;
            UpdateStartStopButton(task);
            EnableForm(false);
            if (task != null)
            {
                task.IsNew = task.TaskID > 0 ? false : true;
                FrmJobConfig(task, false);
            }
            EnableForm(true);
        }

        private void dgvRunAsAccounts_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex.Equals(c8a902c80b261413110fedcb84850b1d0.Columns["EditAcc"].Index) ||
                 e.ColumnIndex.Equals(c8a902c80b261413110fedcb84850b1d0.Columns["DelAcc"].Index)
                 )
            {
                RunAsUser rsUser = (RunAsUser)c8a902c80b261413110fedcb84850b1d0.CurrentRow.DataBoundItem;

                if (e.ColumnIndex.Equals(c8a902c80b261413110fedcb84850b1d0.Columns["EditAcc"].Index))
                {
                    if (rsUser != null)
                    {
                        _currRunAsUser = rsUser;
                        _currRunAsUser.IsModified = true;
                        _currRunAsUser.IsNew = _currRunAsUser.IsModified = false;
                        ResetActionStatus(_currRunAsUser, "Normal");
                    }
                }
                else if (e.ColumnIndex.Equals(c8a902c80b261413110fedcb84850b1d0.Columns["DelAcc"].Index))
                {
                    DialogResult result = MessageBox.Show("Are you sure, you want to delete account '" + rsUser.AccountName.ToString() + "' permanently, deleting an  account can not be recovered.", cea51d544a8ddb7c7bc84927cee30b903 + "-Delete Account", MessageBoxButtons.YesNo);
                    if (result == DialogResult.Yes)
                    {
                        if (rsUser != null)
                            DeleteRunAsUser(rsUser);
                    }
                }
            }
        }

        private void DeleteJob(Task task)
        {
            string msg = string.Empty;
            VelveVioRepository dbRepository = new VelveVioRepository();
            if (dbRepository.DeleteTask(out msg, task))
            {
                // 1=> Kill running Background existing Instance
                if (c81e09a61f961f408bb9a9cc28dc4d768 != null)
                    c81e09a61f961f408bb9a9cc28dc4d768.KillTask(task);
                Tasks.Remove(task);
                BindTaskGrid(false);
            }
            else
            {
                MessageBox.Show(msg.ToString(), cea51d544a8ddb7c7bc84927cee30b903 + "-Delete Job");
            }
        }

        private void DeleteRunAsUser(RunAsUser rsUser)
        {
            string msg = string.Empty;
            VelveVioRepository dbRepository = new VelveVioRepository();
            if (dbRepository.DeleteRunAsUser(out msg, rsUser))
            {
                RunAsUsers.Remove(rsUser);
                BindRunAsUserGrid();
                MessageBox.Show("Service Account is deleted successfully", cea51d544a8ddb7c7bc84927cee30b903 + "-Configuration");
            }
            else
            {
                MessageBox.Show(msg.ToString(), cea51d544a8ddb7c7bc84927cee30b903 + "-Configuration");
            }
        }

        private void rbtnLoggedInAccount_CheckedChanged(object sender, EventArgs e)
        {

            if (c0f28ef70e40f4c5d51ac4ae71edccb4e.Checked)
            {
                cb056f17efb3c88000548168ec334d9fb.Clear();
                cb056f17efb3c88000548168ec334d9fb.Add("RunAsAccountType", "0");
                ce10f0c829b49151cda7dc11aa8a0fbe1.Text = "Local System Account";
                if (RunAsAccountType != null)
                    RunAsAccountType.Value = "0";
                SaveChanges(cb056f17efb3c88000548168ec334d9fb);


                if (!cf1fe060648bf3494b965d7d10aa1a853)
                {
                    string msg = "Changing the way service account runs will result in terminating any jobs currently running as a service." + Environment.NewLine + "Are you sure you want to do this?";
                    if (MessageBox.Show(msg, "Switch to LoggedIn User", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                    {
                        bool passChanged = ChangeServiceAccount(Singleton.RichCopyServiceName, null, null, null);
                        if (!passChanged)
                        {
                            MessageBox.Show("Either you don't have permission or unable to configure user account for \"" + Singleton.applicationName + "\" Service\".", cea51d544a8ddb7c7bc84927cee30b903 + "-Configuration");
                        }
                        UpdateServicePanel(false);
                        c578d525876e177bb696b4f4e47acf85c.Enabled = true;
                        c9a916ab9ca393447d2dc6cd442b96945.Enabled = false;
                        ChangeStartMode(ServiceStartMode.Manual);

                        c823908283a6fc273a034f292f318e8bc.ForeColor = Color.Red;
                        c823908283a6fc273a034f292f318e8bc.Text = "Stopped";
                    }
                    else
                    {
                        cf1fe060648bf3494b965d7d10aa1a853 = true;
                        c88af1d040e0f84184a20140be9acb6b2.Checked = true;
                        cf1fe060648bf3494b965d7d10aa1a853 = false;
                    }
                }
            }
        }
        private bool ChangeStartMode(ServiceStartMode startMode)
        {
            try
            {
                using (ServiceController serviceController = new ServiceController(Singleton.RichCopyServiceName))
                {
                    bool changed = ServiceHelper.ChangeStartMode(serviceController, startMode);
                }
            }
            catch (Exception exc)
            {
                return false;
            }
            return true;
        }

        private void rbtnServiceAccount_CheckedChanged(object sender, EventArgs e)
        {
            if (c88af1d040e0f84184a20140be9acb6b2.Checked)
            {
                ce10f0c829b49151cda7dc11aa8a0fbe1.Text = "";
                if (RunAsUsers == null)
                    RunAsUsers = new VelveVioRepository().GetRunAsAccount();
                if (RunAsUsers != null)
                {
                    RunAsUser rsUser = (from rUser in RunAsUsers where rUser.IsDefault == true select rUser).FirstOrDefault();

                    if (rsUser == null)
                    {
                        cf1fe060648bf3494b965d7d10aa1a853 = true;
                        c0f28ef70e40f4c5d51ac4ae71edccb4e.Checked = true;
                        MessageBox.Show("No Service account found, Create a service account before selecting this option.", cea51d544a8ddb7c7bc84927cee30b903 + "-Configuration");
                        cf1fe060648bf3494b965d7d10aa1a853 = false;
                        cb056f17efb3c88000548168ec334d9fb.Clear();
                        cb056f17efb3c88000548168ec334d9fb.Add("RunAsAccountType", "0");
                        ce10f0c829b49151cda7dc11aa8a0fbe1.Text = "Local System Account";
                        if (RunAsAccountType != null)
                            RunAsAccountType.Value = "0";
                        SaveChanges(cb056f17efb3c88000548168ec334d9fb);
                        return;
                    }
                    else
                    {
                        ce10f0c829b49151cda7dc11aa8a0fbe1.Text = rsUser.UserName.ToString();
                        if (!cf1fe060648bf3494b965d7d10aa1a853)
                        {
                            bool passChanged = ChangeServiceAccount(Singleton.RichCopyServiceName, rsUser.UserName, Encryption.Decrypt(rsUser.Password), rsUser.Domain.Trim());
                            if (!passChanged)
                            {
                                MessageBox.Show("Either you don't have permission or unable to configure user account for \"" + Singleton.applicationName + "\" Service.", cea51d544a8ddb7c7bc84927cee30b903 + "-Configuration");
                            }
                            else
                            {
                                MessageBox.Show("The new logon credentials will not take effect until you stop and start the service.", cea51d544a8ddb7c7bc84927cee30b903 + "-Configuration");
                            }
                            ChangeStartMode(ServiceStartMode.Automatic);
                        }
                        c578d525876e177bb696b4f4e47acf85c.Enabled = true;
                    }
                }
                cb056f17efb3c88000548168ec334d9fb.Clear();
                cb056f17efb3c88000548168ec334d9fb.Add("RunAsAccountType", "1");
                if (RunAsAccountType != null)
                    RunAsAccountType.Value = "1";
                SaveChanges(cb056f17efb3c88000548168ec334d9fb);
            }
        }

        private bool ChangeServiceAccount(string serviceName, String account, string password, string domain)
        {
            bool retVal = false;
            try
            {
                account = (domain != "") ? domain + "\\" + account : @".\" + account;
                if (account == @"\" || account == @".\")
                    account = null;
                string svcPath;
                svcPath = string.Format("Win32_Service.Name='{0}'", serviceName);
                using (ManagementObject obj = new ManagementObject(new ManagementPath(svcPath)))
                {
                    if (account != null)
                    {
                        object result = obj.InvokeMethod("Change", new object[] { null, null, null, null, null, null, account, password, null, null, null });
                        retVal = Convert.ToString(result) == "0";
                    }
                    else
                    {
                        ManagementBaseObject param = null;
                        param = obj.GetMethodParameters("Change");
                        param["StartName"] = ".\\" + "LocalSystem";
                        
                        ManagementBaseObject result2 = obj.InvokeMethod("Change", param, null);
                        retVal = Convert.ToString(result2.Properties["ReturnValue"].Value) == "0";
                    }
                }
            }
            catch (Exception exc)
            {
                PromptMessage(exc.Message, exc);
            }
            return retVal;
        }

        private void SaveChanges(Dictionary<string, string> currSystemConfig)
        {
            VelveVioRepository dbRepository = new VelveVioRepository();
            dbRepository.UpdateSystemConfig(currSystemConfig);
        }

        private void creatToolStripMenuItem_Click(object sender, EventArgs e)
        {
            EnableForm(false);
            MailConfig mailConfigDialog = new MailConfig();
            mailConfigDialog.ShowDialog(this);
            EnableForm(true);
        }

        private void UpdateStartStopButton(Task _currentTask)
        {
            c578d525876e177bb696b4f4e47acf85c.Enabled = c9a916ab9ca393447d2dc6cd442b96945.Enabled = _currentTask.JobStatus == JobStatus.TASK_STOP ? true : false;
        }

        private void btnStart_Click(object sender, EventArgs e)
        {
            EnableForm(false);
            try
            {
                EnumSelectedTab currentTab = (EnumSelectedTab)Enum.Parse(typeof(EnumSelectedTab), SelectedTab);
                if (currentTab.Equals(EnumSelectedTab.JOBS))
                {
                    StartSelectedJob();
                }
                else if (currentTab.Equals(EnumSelectedTab.CONFIGURATION))
                {
                    this.StartService();
                }
            }
            catch (Exception ex)
            {
                PromptMessage("VelveVio:btnStart_Click()", ex);

            }
        }

        private void StartSelectedJob()
        {
            #region  Schedule Act

            //Bind Selected Task
            if (c3c3c1b5e5be942f6b38016bcba85f45d.CurrentRow != null)
            {
                Task task = c3c3c1b5e5be942f6b38016bcba85f45d.CurrentRow.DataBoundItem as Task;
                if ((task != null && !ccd74b8429c3538ef27b5e5dfcff19bf2.Contains(task)) && task.JobStatus == JobStatus.TASK_STOP)
                {
                    if (c81e09a61f961f408bb9a9cc28dc4d768 == null)
                    {
                        c81e09a61f961f408bb9a9cc28dc4d768 = new TaskScheduler(TaskExecutionWay.WindowForm);
                        c81e09a61f961f408bb9a9cc28dc4d768.Enabled = true;
                        c81e09a61f961f408bb9a9cc28dc4d768.OnProgress -= _scheduler_OnProgress;
                        c81e09a61f961f408bb9a9cc28dc4d768.OnProgress += _scheduler_OnProgress;
                        c81e09a61f961f408bb9a9cc28dc4d768.TaskCompleted -= _scheduler_TaskCompleted;
                        c81e09a61f961f408bb9a9cc28dc4d768.TaskCompleted += _scheduler_TaskCompleted;


                    }
                    lock (c3dcc8c1978553631b7d086c8e7747197)
                    {
                        if (c81e09a61f961f408bb9a9cc28dc4d768 != null && c81e09a61f961f408bb9a9cc28dc4d768.Enabled)//##Static Schedule Item
                        {
                            if (!task.RunManual)
                            {
                                VelveVioRepository dbRepository = new VelveVioRepository();
                                dbRepository.RunQuery("Update Task Set ModifiedOn=GetDate(),JobStatus=1 Where taskid = " + task.TaskID.ToString());
                                Thread.Sleep(4000);
                                new VelveVioRepository().RunQuery("Update Task Set ModifiedOn=GetDate(),RunNow=1,JobStatus=0 Where taskid = " + task.TaskID.ToString());
                            }
                            else
                            {
                                c81e09a61f961f408bb9a9cc28dc4d768.CreateSchedulerItem(task);//To Add Schedule Task
                                UpdateIntemLog(task, 0, "Queued");//For Processing Message
                                ccd74b8429c3538ef27b5e5dfcff19bf2.Add(task);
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
            if (e.FileCopyArg != null)
            {
                Task somethingFound = ccd74b8429c3538ef27b5e5dfcff19bf2.Where(x => x.TaskID == e.FileCopyArg.taskID).FirstOrDefault();
                if (somethingFound != null)
                {
                    lock (c3dcc8c1978553631b7d086c8e7747197)
                    {
                        if (e.FileCopyArg.taskExecutionWay == TaskExecutionWay.WindowForm)
                        {
                            somethingFound.TaskThread = null;
                            ccd74b8429c3538ef27b5e5dfcff19bf2.Remove(somethingFound);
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
            bool dirtyFlag = false;
            BindingList<Task> currBindingData = (BindingList<Task>)c3c3c1b5e5be942f6b38016bcba85f45d.DataSource;
            if (currBindingData != null && currBindingData.Count > 0)
            {
                if (e != null)
                {
                    if (e.Item != null)//##Static Schedul-Trigger Event
                    {
                        Task task = currBindingData.Where(x => x.TaskID == e.Item.ScheduleItemID).FirstOrDefault(); ;
                        if (task != null)
                        {
                            dirtyFlag = task.NextRunSchedule != e.Item.TriggerTime;
                            task.NextRunSchedule = e.Item.TriggerTime;
                        }
                    }
                    if (e.FileCopyArg != null)//#Process further for threads
                    {
                        Task task = currBindingData.Where(x => x.TaskID == e.FileCopyArg.taskID).FirstOrDefault();;
                        if (task != null)
                        {
                            if (e.FileCopyArg.startTime != DateTime.MinValue && task.LastRun != e.FileCopyArg.startTime)
                            {
                                task.LastRun = e.FileCopyArg.startTime;
                                dirtyFlag = true;
                            }
                        }
                    }
                    if (dirtyFlag)// Refresh datasource
                        RefreshTasksGrid(sender, e);
                }
            }

            //Real update
            if (e.FileCopyArg != null) //Process further for threads
                UdpateTaskItem(e.FileCopyArg);
        }

    }
}
