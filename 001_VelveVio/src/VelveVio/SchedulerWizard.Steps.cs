/*
 * Drives a five-step job scheduling wizard: a schedule choice, source and destination, copy
 * options, logging and alerts, then a confirmation summary. PanelIndex holds the current step,
 * Next advances only after IsValid passes for that step, and Back steps down. ShowPanel brings the
 * matching panel to the front and sets the Next button's caption to "Next" or "Finish" through
 * ShowInWaitMode. The load handlers fill fields from TaskModel, the mail defaults and the run-as
 * account setting, and BindRunAsUser fills both connect-as combos from the shared RunAsUser list.
 * On Finish, the caption and the checked schedule radio decide whether the form just closes for a
 * manual run or goes through the save handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using VelveVio.DAL;
using static VelveVio.DAL.Enums;
using VelveVio.Common;

namespace VelveVio
{
    public partial class SchedulerWizard : Form
    {
        public event SavedEventHandler SavedNotification;

        #region TaskWizardForm Edit
        /// <summary>
        /// First SystemConfig row named "RunAsAccountType", loaded by the load handler; the
        /// parameterless TaskWizardForm_Load parses its Value as a RunAsAccountType number to tick
        /// the service checkbox.
        /// </summary>
        public SystemConfig RunAsAccountType
        {
            get { return _RunAsAccountType; }
            set { _RunAsAccountType = value; }
        }

        /// <summary>
        /// Shared account list behind both connect-as combos. BindRunAsUser loads it from the
        /// repository only when it is null, and may insert a "Logged in User" entry into this same
        /// list, so a list assigned from outside is changed in place.
        /// </summary>
        public List<RunAsUser> RunAsUser
        {
            get { return _RunAsUser; }
            set { _RunAsUser = value; }
        }


        /// <summary>
        /// Must hold the MAILTO, MAILCC and MAILBCC keys before a new task is loaded, because the
        /// indexer throws KeyNotFoundException for a missing key.
        /// </summary>
        public Dictionary<string, string> MailSystemConfig
        {
            get { return _MailSystemConfig; }
            set { _MailSystemConfig = value; }
        }

        public BindingList<Task> Tasks { get; set; }

        void TaskWizardForm_Load(object sender, EventArgs e)
        {
            IntialiseToolTips();

            try
            {
                if (TaskModel != null)
                {
                    // For a new task whose name box is still empty, the box stays blank; in every
                    // other case it takes TaskModel.Name.
                    txtSchedularName.Text = TaskModel.IsNew == true && string.IsNullOrEmpty(txtSchedularName.Text) ?
                        "" : TaskModel.Name.ToString();
                    BindRunAsUser();
                }

                // The wizard always opens on step 1, the schedule choice panel.
                PanelIndex = 1;
                ShowPanel(PanelIndex);

                // Both settings must be loaded here, before the mail address fields below read
                // MailSystemConfig.
                this.MailSystemConfig = Function.MailSystemConfig;
                this.RunAsAccountType = new VelveVioRepository().GetSystemConfig("RunAsAccountType").FirstOrDefault();

                if (TaskModel != null)
                {
                    chkEmail.Checked = TaskModel.IsMailActive;
                    // New tasks take the configured default addresses; saved tasks show their own
                    // stored addresses.
                    txtToAddress.Text = TaskModel.IsNew ? this.MailSystemConfig["MAILTO"].ToString() : TaskModel.MailTO;
                    txtCCAddress.Text = TaskModel.IsNew ? this.MailSystemConfig["MAILCC"].ToString() : TaskModel.MailCC;
                    txtBCCAddress.Text = TaskModel.IsNew ? this.MailSystemConfig["MAILBCC"].ToString() : TaskModel.MailBCC;

                    // A new task turns email on when any default address is present, even if
                    // IsMailActive is false.
                    if (TaskModel.IsNew && (txtToAddress.Text != "" || txtCCAddress.Text != "" || txtBCCAddress.Text != ""))
                        chkEmail.Checked = true;

                    // New tasks force logging on; for saved tasks the checkbox keeps whatever
                    // state it already had.
                    chkLoggingOn.Checked = TaskModel.IsNew || chkLoggingOn.Checked;
                    txtLogFile.Text = Convert.ToString(TaskModel.LogPath);
                }


                // ShowPanel(1) has just checked rbOnSchedule, so both pickers start enabled.
                this.dtpDate.Enabled = this.dtpTime.Enabled = rbOnSchedule.Checked;

                // Both pickers get the same value, for example 14:05 now gives 14:15; the
                // confirmation later takes the date from dtpDate and the time from dtpTime.
                this.dtpDate.Value = this.dtpTime.Value = DateTime.Now.AddMinutes(10);

                string strred = "";
                // When no registration information comes back, Run Now is disabled.
                if (Encryption.GetRegistrationInformation(ref strred) == null)
                {
                    this.btnRunNow.Enabled = false;
                }

                txtSchedularName.Focus();
                
            }
            catch (Exception ex)
            {
                // The same exception is logged four times, under an empty message, its source, its
                // stack trace and its target site, before the message box is shown.
                Log.Fatal("", ex);
                Log.Fatal(ex.Source, ex);
                Log.Fatal(ex.StackTrace, ex);
                Log.Fatal(ex.TargetSite.ToString(), ex);
                MessageBox.Show("Error Occurred =" + Environment.NewLine + ex.Message, Caption);
            }
        }

        /// <summary>
        /// Maps each help control's name to its tooltip text. A fresh dictionary on each call keeps
        /// Add from throwing on keys left by an earlier call, but each key must still be unique
        /// within this method.
        /// </summary>
        void IntialiseToolTips()
        {
            _htmlToolTipData = new Dictionary<string, string>();
            _htmlToolTipData.Clear();
            _htmlToolTipData.Add("hlpTaskName","This is the name of the job that you will be able to identify it with.");
            _htmlToolTipData.Add("hlpSource", "Enter or Browse the path of the folder you would like to copy (source).");
            _htmlToolTipData.Add("hlpSourceConnectAs", "You may choose the user to connect to the source as, otherwise it will use existing user account (or service account) it is running under." +
                "You will need to have a user account specified if you don't see one listed. You can enter the user credential under \"Configuration Tab\" from the main screen.");
            _htmlToolTipData.Add("hlpCopyRootFolder", "This will create the source root folder regardless of file(s)/folder(s) selected.");

            _htmlToolTipData.Add("hlpDestination", "Enter or Browse the path of the folder you would like to file(s)/folder to be copied (destination).");
            _htmlToolTipData.Add("hlpDestinationConnectAs", "You may choose the user to connect to the destination as, otherwise it will use existing user account (or service account) it is running under." +
                "You will need to have a user account specified if you don't see one listed. You can enter the user credential under \"Configuration Tab\" from the main screen.");
            _htmlToolTipData.Add("hlpRunAsService", "It is recommended to use a service account if this job will run routinely on a scheduled interval as this way it will " +
                "run uninterrupted. However, if this is a one time job (manually run), then run as a logged in user could suffice.");

            _htmlToolTipData.Add("hlprbCopyAll", "Copy all files and folders to destination.");
            _htmlToolTipData.Add("hlprbCopyChanges", "Copy only modified files and folders to destination.");
            _htmlToolTipData.Add("hlprbMIR", "It will copy all files from source and remove additional files from target which are not available on source.");
            _htmlToolTipData.Add("hlprbDIR", "It will create only directory structure similar to source.");
            _htmlToolTipData.Add("hlprbMove", "Move files from source to destination. This will not be able to move files that are locked.");

            _htmlToolTipData.Add("hlpchkLocked", "Locked files on source will be also copied to target.");
            _htmlToolTipData.Add("hlpchkCopyWithSecurity", "Security will be copied to target file/dir.");
            _htmlToolTipData.Add("hlpchkPreserveDateTimeStamp", "Last modified date will be preserved.");
            _htmlToolTipData.Add("hlpchkAttribute", "File/Dir attributes will be copied to target file/Dir");

            _htmlToolTipData.Add("hlpLogAppend", "It will not overwrite existing file.");
            _htmlToolTipData.Add("hlpLogFileName", "The log file will be created on specified path with specified name.");
            _htmlToolTipData.Add("hlpLogSize", "If size is reached, new log file will be created.");
            _htmlToolTipData.Add("hlpEmail", "In order for emails to be sent, you must set the email server settings. You can do so by going to the configuration tab from the main screen then click on mail button.");
        }

        #region Tasks Wizard
        /// <summary>
        /// Current wizard step, from 1 (schedule choice) to 5 (confirmation).
        /// </summary>
        public int PanelIndex { get; set; }

        private void BackButton_Click(object sender, EventArgs e)
        {
            // Step 1 has no previous step, so Back does nothing there.
            if (PanelIndex > 1 && PanelIndex <= 5)
            {
                PanelIndex--; ShowPanel(PanelIndex);
            }
        }

        /// <summary>
        /// True only when Finish is pressed with manual scheduling chosen; in that case the form
        /// closes without the save handler running.
        /// </summary>
        public bool RunSchedularManually { get; set; }

        private void NextButton_Click(object sender, EventArgs e)
        {
            // The branches key off the button caption, so these strings must match the captions
            // ShowInWaitMode and ShowPanel set. With "Finish" shown and neither schedule radio
            // checked, nothing happens.
            if (btnNext.Text.Equals("Next"))
            {
                RunSchedularManually = false;
                if (PanelIndex >= 1 && PanelIndex < 5)
                {
                    // IsValid checks the current step's inputs; on failure the wizard stays on the
                    // same panel.
                    if (IsValid(PanelIndex))
                    {
                        PanelIndex++;
                        ShowPanel(PanelIndex);
                    }
                }
            }
            else if (btnNext.Text.Equals("Finish") && rbScheduleManually.Checked)
            {
                // A manual run needs no save here; the form simply closes.
                RunSchedularManually = true;
                this.Close();
            }
            else if (btnNext.Text.Equals("Finish") && rbOnSchedule.Checked)
            {
                // A scheduled job is stored by running the save handler with the same sender and
                // arguments.
                RunSchedularManually = false;
               btnSave_Click(sender, e);
            }
        }

        /// <summary>
        /// Any index outside 1 to 5 changes nothing. Steps 2 to 4 force the caption to "Next", and
        /// step 5 forces "Finish".
        /// </summary>
        private void ShowPanel(int panelIndex)
        {
            switch (panelIndex)
            {
                case 1:
                    btnBack.Visible = false;
                    btnNext.Text = "Next";
                    lblHeader.Text = "Job Schedule Wizard";
                    pnlScheduler.BringToFront();
                    // Coming back to step 1 resets the choice to an on-schedule run.
                    rbOnSchedule.Checked = true;
                    break;
                case 2:
                    btnBack.Visible = btnNext.Visible = true;
                    ShowInWaitMode(true);
                    lblHeader.Text = "Step 1: Select Source and Destination :";
                    pnlCopyDetails.BringToFront();
                    txtSchedularName.Focus();
                    break;
                case 3:
                    btnBack.Visible = btnNext.Visible = true;
                    ShowInWaitMode(true);
                    lblHeader.Text = "Step 2: Set Copy Options :";
                    pnlOptions.BringToFront();
                    break;
                case 4:
                    btnBack.Visible = btnNext.Visible = true;
                    ShowInWaitMode(true);
                    lblHeader.Text = "Step 3: Logging, Alerting and Scheduling :";
                    pnlNotification.BringToFront();
                    break;
                case 5:
                    btnBack.Visible = true;
                    ShowInWaitMode(false);
                    lblHeader.Text = "Confirmation :";
                    // The summary is rebuilt on every visit to step 5, so it reflects edits made
                    // after going back.
                    GenerateConfirmationMessage();
                    pnlFinish.BringToFront();
                    break;
            }
        }

        private void GenerateConfirmationMessage()
        {
            // Fixed run of spaces used to indent detail lines in the summary.
            string tab = "           ";
            StringBuilder sbWords = new StringBuilder();
            sbWords.Append("Job Name : " + txtSchedularName.Text.ToString() + ( chkConnectService.Checked ? " (Run as Service)" : " ") + Environment.NewLine + Environment.NewLine);
            sbWords.Append("Source : " +  txtSource.Text + Environment.NewLine);
            // The root-folder note is appended to the source account line only when
            // chkCopyRootFolder is ticked.
            sbWords.Append(tab + "Connect As : " + (cmbSourceConnectAs.Text != "Logged in User" ? cmbSourceConnectAs.Text : "Logged in User") + (chkCopyRootFolder.Checked ? " || Copy as Root" : "") +  Environment.NewLine + Environment.NewLine);
            sbWords.Append("Destination : " + txtDestination.Text + Environment.NewLine);
            sbWords.Append(tab + "Connect As : " + (cmbDestConnectAs.Text != "Logged in User" ? cmbDestConnectAs.Text : "Logged in User") + Environment.NewLine + Environment.NewLine);

            // Only the first checked option in this order is described; if none is checked, no
            // Copy Options line is written.
            if (rbMirror.Checked)
                sbWords.Append("Copy Options : Mirror files(s) and folder(s) from source to destination and remove additional available files from destination." + Environment.NewLine + Environment.NewLine);
            else if (rbCopyAll.Checked)
                sbWords.Append("Copy Options : Copy files(s) and folder(s) from source to destination." + Environment.NewLine + Environment.NewLine);
            else if (rbMove.Checked)
                sbWords.Append("Copy Options : Move files(s) and folder(s) from source to destination." + Environment.NewLine + Environment.NewLine);
            else if (rbDIR.Checked)
                sbWords.Append("Copy Options : Create empty folder(s) structure from source to destination." + Environment.NewLine + Environment.NewLine);

            // The header is written even when no feature box is ticked, leaving it with no lines
            // under it.
            sbWords.Append( "Copy Features : " + Environment.NewLine);
            sbWords.Append(chkLocked.Checked ? tab + "Copy open/locked file(s) (VSS)." + Environment.NewLine : "");
            sbWords.Append(chkPreserveDateTimeStamp.Checked ? tab + "Preserve date and time on destination file(s)/folder(s) to match source file(s)/folder(s)." + Environment.NewLine : "");
            sbWords.Append(chkAttribute.Checked ? tab + "Copy file(s)/folder(s) attributes." + Environment.NewLine : "");
            sbWords.Append(chkCopyWithSecurity.Checked ? tab + "Copy NTFS security permissions (ACL)." + Environment.NewLine : "");
            sbWords.Append(Environment.NewLine);

            if (chkLoggingOn.Checked)
            {
                sbWords.Append("Logging : " + Environment.NewLine);
                sbWords.Append( tab + "Log file : " + txtLogFile.Text + Environment.NewLine);
                sbWords.Append(chkLogAppend.Checked ? tab + "Append to log " + Environment.NewLine : "");
                // The size is shown as the raw text of txtLogSize followed by "MB".
                sbWords.Append(chkInputLogSize.Checked ? tab + "Log file size " + txtLogSize.Text + " MB" + Environment.NewLine : "");
                sbWords.Append(Environment.NewLine);
            }

            if (chkEmail.Checked)
            {
                sbWords.Append("Send Email Alerts to : " + Environment.NewLine);
                // All three address lines are written, even when a box is empty.
                sbWords.Append(tab + txtToAddress.Text + Environment.NewLine);
                sbWords.Append(tab + txtCCAddress.Text + Environment.NewLine);
                sbWords.Append(tab + txtBCCAddress.Text + Environment.NewLine);
                sbWords.Append(string.Concat(Environment.NewLine));               
            }
            // Depends on chkRunManual, not on the radio buttons. When it is unchecked, the date
            // part of dtpDate and the time part of dtpTime are joined and shown as abbreviated
            // month, day, four-digit year and 12-hour time with AM or PM.
            sbWords.Append("Run this Job " + (!chkRunManual.Checked ? " on " +
                                               new DateTime(
                                                           dtpDate.Value.Year
                                                           , dtpDate.Value.Month
                                                           , dtpDate.Value.Day
                                                           , dtpTime.Value.Hour
                                                           , dtpTime.Value.Minute, dtpTime.Value.Second).ToString( "MMM d, yyyy hh:mm:ss tt")
                                             : "Manually") + Environment.NewLine + Environment.NewLine);
            rtbConfirmation.Text = sbWords.ToString();
            // Keeps the current font family but sets the size to 9 points.
            rtbConfirmation.Font = new System.Drawing.Font(rtbConfirmation.Font.Name, 9);
        }

        private void rbOnSchedule_CheckedChange(object sender, EventArgs e)
        {
            // On-schedule runs need the later steps, so the button shows "Next".
            ShowInWaitMode(rbOnSchedule.Checked);
        }
        private void rbScheduleManually_CheckChanged(object sender, EventArgs e)
        {
            // A manual run skips the remaining steps, so the button turns to "Finish".
            ShowInWaitMode(!rbScheduleManually.Checked);
        }

        /// <summary>
        /// True gives "Next" with Next.png; false gives "Finish" with ok.png, both looked up by key
        /// in imgList.
        /// </summary>
        private void ShowInWaitMode(bool status)
        {
            btnNext.Text = status ? "Next" : "Finish";
            btnNext.Image = status ? imgList.Images["Next.png"] : imgList.Images["ok.png"];
        }
        #endregion
        #endregion

        #region TaskWizardForm Edit Methods
        /// <summary>
        /// Fills the source and destination fields and the connect-as choices from TaskModel.
        /// BindRunAsUser must run before the combo indexes are set, since it assigns their data
        /// sources.
        /// </summary>
        private void TaskWizardForm_Load()
        {
            string strstatus, tag;

            if (TaskModel != null)
            {
                txtSchedularName.Text = TaskModel.IsNew == true && string.IsNullOrEmpty(txtSchedularName.Text) ?
                    "" : TaskModel.Name.ToString();
                txtSource.Text = TaskModel.Source.ToString();
                txtDestination.Text = TaskModel.Destination.ToString();

                BindRunAsUser();

                // Saved tasks look up their stored user IDs in the bound list; new tasks take the
                // first entry.
                cmbSourceConnectAs.SelectedIndex = TaskModel.IsNew == false ? (cmbSourceConnectAs.DataSource as List<RunAsUser>).FindIndex(u => u.RunAsUserID == Convert.ToInt16(TaskModel.SourceRunAsUserID)) : 0;
                cmbDestConnectAs.SelectedIndex = TaskModel.IsNew == false ? (cmbDestConnectAs.DataSource as List<RunAsUser>).FindIndex(u => u.RunAsUserID == Convert.ToInt16(TaskModel.DestinationRunAsUserID)) : 0;

                // FindIndex returns -1 when a stored ID is not in the list, so that combo falls
                // back to its first entry.
                if (cmbSourceConnectAs.SelectedIndex == -1)
                    cmbSourceConnectAs.SelectedIndex = 0;
                if (cmbDestConnectAs.SelectedIndex == -1)
                    cmbDestConnectAs.SelectedIndex = 0;

                // An empty value leaves the checkbox as it is. Otherwise the number is cast to
                // RunAsAccountType and the box is ticked only when the uppercased name is
                // "SERVICEACCOUNT"; an undefined number gives its digits as the name, so the box
                // is cleared.
                strstatus = this.RunAsAccountType.Value;
                if (!string.IsNullOrEmpty(strstatus))
                {
                    strstatus = ((RunAsAccountType)Convert.ToInt16(this.RunAsAccountType.Value)).ToString().Trim().ToUpper();
                    chkConnectService.Checked =  strstatus.Equals("SERVICEACCOUNT");
                }

                // Saved tasks (TaskID above 0) use OptionKey and new ones use 0; the value is cast
                // to TaskCopyOption and turned into "RB" plus the uppercased option name.
                tag = (TaskModel.TaskID > 0 ? TaskModel.OptionKey.ToString() : 0.ToString());
                if (!string.IsNullOrEmpty(tag))
                    tag = string.Concat("rb" , ((TaskCopyOption)Convert.ToInt16(tag)).ToString().Trim()).ToUpper();
            }
        }

        /// <summary>
        /// Fills both connect-as combos from RunAsUser and can be called more than once, since both
        /// load handlers call it.
        /// </summary>
        private void BindRunAsUser()
        {
            if (RunAsUser == null)
                RunAsUser = new VelveVioRepository().GetRunAsAccount();

            if (RunAsUser != null)
            {

                // The name check keeps repeated calls from inserting a second "Logged in User"
                // entry; when one is added it gets ID 0 and goes to the top.
                if (RunAsUser.Where(u => u.AccountName.Equals("Logged in User")).FirstOrDefault() == null)
                {
                    RunAsUser.Insert(0, new RunAsUser() { RunAsUserID = 0, AccountName = "Logged in User" });
                }

                // Each combo gets its own list, because two combos bound to one list share a
                // currency manager and would select the same item together. Entries with negative
                // IDs are left out of both.
                List<RunAsUser> source = new List<RunAsUser>();
                source.AddRange(RunAsUser.Where(u => u.RunAsUserID >= 0).ToList());

                List<RunAsUser> dest = new List<RunAsUser>();
                dest.AddRange(RunAsUser.Where(u => u.RunAsUserID >= 0).ToList());

                // Clearing DataSource first drops the previous binding before the new list is
                // attached.
                cmbSourceConnectAs.DataSource = null;
                cmbSourceConnectAs.DataSource = source;
                cmbSourceConnectAs.DisplayMember = "AccountName";
                cmbSourceConnectAs.ValueMember = "RunAsUserID";

                cmbDestConnectAs.DataSource = null;
                cmbDestConnectAs.DataSource = dest;
                cmbDestConnectAs.DisplayMember = "AccountName";
                cmbDestConnectAs.ValueMember = "RunAsUserID";
            }
        }
        #endregion
    }
}
