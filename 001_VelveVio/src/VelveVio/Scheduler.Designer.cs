using System;
using System.Windows.Forms;
using VelveVio.Common;

namespace VelveVio
{
    partial class Scheduler
    {
        #region Fields
        // Controls the code uses that Scheduler.Controls.cs does not declare.
        private TextBox txtDescription, txtMailTo, txtMailCC, txtMailBCC, txtNoOfConcurrentFileCopy;
        private CheckBox chkUseRemoteBlockCopy, chkMailTo, chkUseThreads, chkDiffComp;
        private RadioButton rbRunManually, rdoRunSchedular, chkRunOnce, chkRunWRecurrence;
        private GroupBox gbCopyOption, gbCopyFlag, gbMisc, groboxSchedule, gboxScheduledDate;
        private DateTimePicker dtpSchDate, dtpSchTime;
        private ComboBox cboJobStatus, cboRecurrenceList;
        private LinkLabel btnNetworkSettings;
        private Button btnThreadCount;

        private bool initLoad = true;
        private bool isValidUserCredential;
        private string messageTitle = Singleton.applicationName;

        /// <summary>The saved event under the name the editor's code raises it.</summary>
        private SavedEventHandler Saved => SavedNotification;
        #endregion

        #region Windows Form Designer generated code
        private static T Put<T>(Control parent, T control, string text, int x, int y, int width) where T : Control
        {
            control.Text = text;
            control.Left = x; control.Top = y; control.Width = width;
            parent.Controls.Add(control);
            return control;
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            FolderBrowserDlg = new FolderBrowserDialog();
            openFileDlgPath = new OpenFileDialog();
            tabControl1 = Put(this, new TabControl(), "", 8, 8, 620);
            tabControl1.Height = 470;
            tabPage1 = new TabPage("General"); tabPage2 = new TabPage("Filters"); tabPage3 = new TabPage("Log, e-mail and schedule");
            tabControl1.TabPages.AddRange(new[] { tabPage1, tabPage2, tabPage3 });

            // General: job, source, destination, copy option and flags
            label4 = Put(tabPage1, new Label(), "Job name", 8, 12, 90);
            txtJobName = Put(tabPage1, new TextBox(), "", 100, 8, 300);
            label8 = Put(tabPage1, new Label(), "Description", 8, 40, 90);
            txtDescription = Put(tabPage1, new TextBox(), "", 100, 36, 490);
            label1 = Put(tabPage1, new Label(), "Source", 8, 72, 90);
            txtSource = Put(tabPage1, new TextBox(), "", 100, 68, 450);
            btnBrowseSource = Put(tabPage1, new Button(), "...", 556, 66, 34);
            label11 = Put(tabPage1, new Label(), "Connect as", 100, 100, 80);
            cboSourceAccountList = Put(tabPage1, new ComboBox(), "", 180, 96, 200);
            chkReplaceLink = Put(tabPage1, new CheckBox(), "Create source root folder", 390, 96, 200);
            label2 = Put(tabPage1, new Label(), "Destination", 8, 132, 90);
            txtDestination = Put(tabPage1, new TextBox(), "", 100, 128, 450);
            btnBrowseDestination = Put(tabPage1, new Button(), "...", 556, 126, 34);
            label12 = Put(tabPage1, new Label(), "Connect as", 100, 160, 80);
            cboDestinationAccountList = Put(tabPage1, new ComboBox(), "", 180, 156, 200);
            cboSourceAccountList.DropDownStyle = cboDestinationAccountList.DropDownStyle = ComboBoxStyle.DropDownList;

            gbCopyOption = Put(tabPage1, new GroupBox(), "Copy option", 8, 190, 190);
            gbCopyOption.Height = 150;
            rbCopyAll = Put(gbCopyOption, new RadioButton(), "Copy all", 10, 18, 170);
            rbCopyModified = Put(gbCopyOption, new RadioButton(), "Copy changes only", 10, 42, 170);
            rbMirror = Put(gbCopyOption, new RadioButton(), "Mirror", 10, 66, 170);
            rbMove = Put(gbCopyOption, new RadioButton(), "Move", 10, 90, 170);
            rbDirectoryStructureOnly = Put(gbCopyOption, new RadioButton(), "Folder structure only", 10, 114, 170);
            // Function.GetControlValue/SetRadioButton read the option from the name: "rb" + TaskCopyOption
            rbCopyAll.Name = "rbCOPYALL"; rbCopyModified.Name = "rbCOPYCHANGES"; rbMirror.Name = "rbMIRROR";
            rbMove.Name = "rbMOVE"; rbDirectoryStructureOnly.Name = "rbDIR";

            gbCopyFlag = Put(tabPage1, new GroupBox(), "Copy flags", 206, 190, 200);
            gbCopyFlag.Height = 170;
            chkCopyLockedFiles = Put(gbCopyFlag, new CheckBox(), "Copy locked files", 10, 18, 185);
            chkCopySecurity = Put(gbCopyFlag, new CheckBox(), "Copy security", 10, 42, 185);
            chkPreserveLastModified = Put(gbCopyFlag, new CheckBox(), "Preserve date/time", 10, 66, 185);
            chkCopyAttributes = Put(gbCopyFlag, new CheckBox(), "Copy attributes", 10, 90, 185);
            chkRealTimeChangeDetection = Put(gbCopyFlag, new CheckBox(), "Real-time change detection", 10, 114, 185);
            chkBlockLevelReplication = Put(gbCopyFlag, new CheckBox(), "Block-level copy", 10, 138, 185);
            // "chk" + TaskCopyFlag
            chkCopyLockedFiles.Name = "chkLOCKED"; chkCopySecurity.Name = "chkCOPYWITHSECURITY";
            chkPreserveLastModified.Name = "chkPRESERVEDATETIMESTAMP"; chkCopyAttributes.Name = "chkATTRIBUTE";
            chkRealTimeChangeDetection.Name = "chkDETECTFILECHANGESREALTIME"; chkBlockLevelReplication.Name = "chkUSEBLOCKLEVELCOPY";

            groupBox1 = Put(tabPage1, new GroupBox(), "Run on", 414, 190, 190);
            groupBox1.Height = 70;
            rbRunOnService = Put(groupBox1, new RadioButton(), "The service", 10, 18, 170);
            rbRunAsLoggedInUser = Put(groupBox1, new RadioButton(), "This program (logged in user)", 10, 42, 170);
            rbRunAsLoggedInUser.Checked = true;
            chkDiffComp = Put(tabPage1, new CheckBox(), "Differential compare", 414, 268, 190);
            chkUseRemoteBlockCopy = Put(tabPage1, new CheckBox(), "Use remote agent", 414, 292, 190);
            btnNetworkSettings = Put(tabPage1, new LinkLabel(), "Set Remote IP/Hostname and Port", 414, 318, 190);
            btnNetworkSettings.Visible = false;
            label3 = Put(tabPage1, new Label(), "Threads", 8, 372, 90);
            txtNoOfConcurrentFileCopy = Put(tabPage1, new TextBox(), "", 100, 368, 60);
            btnThreadCount = Put(tabPage1, new Button(), "...", 166, 366, 34);
            chkUseThreads = Put(tabPage1, new CheckBox(), "Use threads", 210, 368, 120);

            // Filters: file and folder inclusion/exclusion
            dgFiles = Put(tabPage2, new DataGridView(), "", 8, 8, 480);
            dgFolder = Put(tabPage2, new DataGridView(), "", 8, 220, 480);
            dataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn { Name = "ID", DataPropertyName = "ID", HeaderText = "ID", ReadOnly = true, Width = 40 };
            dataGridViewTextBoxColumn2 = new DataGridViewTextBoxColumn { Name = "Description", DataPropertyName = "Description", HeaderText = "File", ReadOnly = true, Width = 280 };
            dataGridViewComboBoxColumn1 = new DataGridViewComboBoxColumn { Name = "Inc_Exc", DataPropertyName = "Include_Exclude", HeaderText = "Include/Exclude", Width = 120 };
            dataGridViewTextBoxColumn3 = new DataGridViewTextBoxColumn { Name = "FID", DataPropertyName = "ID", HeaderText = "ID", ReadOnly = true, Width = 40 };
            dataGridViewTextBoxColumn4 = new DataGridViewTextBoxColumn { Name = "FDescription", DataPropertyName = "Description", HeaderText = "Folder", ReadOnly = true, Width = 280 };
            dataGridViewComboBoxColumn2 = new DataGridViewComboBoxColumn { Name = "FInc_Exc", DataPropertyName = "Include_Exclude", HeaderText = "Include/Exclude", Width = 120 };
            dataGridViewComboBoxColumn1.Items.AddRange("Include", "Exclude");
            dataGridViewComboBoxColumn2.Items.AddRange("Include", "Exclude");
            dgFiles.Columns.AddRange(dataGridViewTextBoxColumn1, dataGridViewTextBoxColumn2, dataGridViewComboBoxColumn1);
            dgFolder.Columns.AddRange(dataGridViewTextBoxColumn3, dataGridViewTextBoxColumn4, dataGridViewComboBoxColumn2);
            dgFiles.Height = dgFolder.Height = 200;
            dgFiles.AllowUserToAddRows = dgFolder.AllowUserToAddRows = false;
            btnAddFileName = Put(tabPage2, new Button(), "Add file", 496, 8, 110);
            btnAddFilePattern = Put(tabPage2, new Button(), "Add pattern", 496, 38, 110);
            btnDeleteFileFilter = Put(tabPage2, new Button(), "Delete", 496, 68, 110);
            btnBackupFileFilters = Put(tabPage2, new Button(), "Export", 496, 98, 110);
            btnRestoreFileFilters = Put(tabPage2, new Button(), "Import", 496, 128, 110);
            btnAddFolderName = Put(tabPage2, new Button(), "Add folder", 496, 220, 110);
            btnAddFolderPattern = Put(tabPage2, new Button(), "Add pattern", 496, 250, 110);
            btnDeleteFolderFilter = Put(tabPage2, new Button(), "Delete", 496, 280, 110);
            btnBackupFolderFilters = Put(tabPage2, new Button(), "Export", 496, 310, 110);
            btnRestoreFolderFilters = Put(tabPage2, new Button(), "Import", 496, 340, 110);

            // Log, e-mail and schedule
            gbMisc = Put(tabPage3, new GroupBox(), "Log", 8, 8, 596);
            gbMisc.Height = 80;
            chkLogActive = Put(gbMisc, new CheckBox(), "Log to", 10, 20, 70);
            txtLogPath = Put(gbMisc, new TextBox(), "", 84, 18, 460);
            button3 = Put(gbMisc, new Button(), "...", 550, 16, 34);
            chkAppendLog = Put(gbMisc, new CheckBox(), "Append", 84, 48, 90);
            chkLogChange = Put(gbMisc, new CheckBox(), "Size limit (MB)", 180, 48, 120);
            txtLogChangeMB = Put(gbMisc, new TextBox(), "", 304, 46, 60);
            // "chk" + TaskMisc
            chkLogActive.Name = "chkLOG"; chkAppendLog.Name = "chkLOGAPP"; chkLogChange.Name = "chkLOGSIZE";

            chkMailTo = Put(tabPage3, new CheckBox(), "E-mail the job status", 8, 100, 200);
            label5 = Put(tabPage3, new Label(), "To", 8, 130, 40);
            txtMailTo = Put(tabPage3, new TextBox(), "", 50, 126, 554);
            label6 = Put(tabPage3, new Label(), "CC", 8, 158, 40);
            txtMailCC = Put(tabPage3, new TextBox(), "", 50, 154, 554);
            label7 = Put(tabPage3, new Label(), "BCC", 8, 186, 40);
            txtMailBCC = Put(tabPage3, new TextBox(), "", 50, 182, 554);

            groupBox6 = Put(tabPage3, new GroupBox(), "Schedule", 8, 214, 596);
            groupBox6.Height = 220;
            rbRunManually = Put(groupBox6, new RadioButton(), "Run manually", 10, 20, 140);
            rdoRunSchedular = Put(groupBox6, new RadioButton(), "Run on schedule", 160, 20, 140);
            label9 = Put(groupBox6, new Label(), "Job status", 320, 24, 80);
            cboJobStatus = Put(groupBox6, new ComboBox(), "", 400, 20, 120);
            cboJobStatus.DropDownStyle = ComboBoxStyle.DropDownList;
            cboJobStatus.Items.AddRange(new object[] { "Enabled", "Disabled" });
            gboxScheduledDate = Put(groupBox6, new GroupBox(), "Start", 10, 48, 576);
            gboxScheduledDate.Height = 54;
            dtpSchDate = Put(gboxScheduledDate, new DateTimePicker(), "", 10, 20, 160);
            dtpSchTime = Put(gboxScheduledDate, new DateTimePicker(), "", 180, 20, 120);
            dtpSchTime.Format = DateTimePickerFormat.Time;
            dtpSchTime.ShowUpDown = true;
            groboxSchedule = Put(groupBox6, new GroupBox(), "Recurrence", 10, 108, 576);
            groboxSchedule.Height = 100;
            chkRunOnce = Put(groboxSchedule, new RadioButton(), "Once", 10, 20, 120);
            chkRunWRecurrence = Put(groboxSchedule, new RadioButton(), "Recurring", 10, 44, 120);
            linkLabel1 = Put(groboxSchedule, new LinkLabel(), "Recurrence pattern...", 140, 46, 160);
            cboRecurrenceList = Put(groboxSchedule, new ComboBox(), "", 310, 42, 200);

            button1 = Put(this, new Button(), "OK", 446, 486, 88);
            button2 = Put(this, new Button(), "Cancel", 540, 486, 88);
            AcceptButton = button1;
            ClientSize = new System.Drawing.Size(636, 520);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Job";

            Load += Scheduler_Load;
            Shown += (s, e) => initLoad = false;
            btnBrowseSource.Click += btnSrcBrowse_Click;
            btnBrowseDestination.Click += btnTargetBrowse_Click;
            txtNoOfConcurrentFileCopy.KeyPress += RefreshthreadCount_KeyPress;
            txtNoOfConcurrentFileCopy.KeyUp += threadCount_Enter;
            btnThreadCount.Click += btnThreadCount_Click;
            chkUseRemoteBlockCopy.CheckedChanged += chkRemoteAgent_CheckedChanged;
            btnNetworkSettings.LinkClicked += lnkRemoteAgent_LinkClicked;
            rbRunOnService.CheckedChanged += rbRunOnService_CheckedChanged;
            rbRunOnService.Click += rbRunOnService_Enter;
            rbCopyAll.CheckedChanged += rbCopyAll_CheckedChanged;
            btnAddFileName.Click += btnFileInc_Click;
            btnAddFilePattern.Click += btnAddFile_Click;
            btnDeleteFileFilter.Click += btnFileDelLookup_Click;
            btnAddFolderName.Click += btnFolderInc_Click;
            btnAddFolderPattern.Click += btnAddFolder_Click;
            btnDeleteFolderFilter.Click += btnFolderDelLookup_Click;
            btnBackupFileFilters.Click += btnExportCfgFilter_Click;
            btnBackupFolderFilters.Click += btnExportCfgFilter_Click;
            btnRestoreFileFilters.Click += btnImportCfgFilter_Click;
            btnRestoreFolderFilters.Click += btnImportCfgFilter_Click;
            tabControl1.SelectedIndexChanged += UnselectAll;
            chkLogActive.CheckedChanged += chkLogFile_CheckedChanged;
            button3.Click += btnLogFileBrowse_Click;
            rbRunManually.CheckedChanged += rbRunManually_CheckedChanged;
            rdoRunSchedular.CheckedChanged += chkSchedule_CheckedChanged;
            rdoRunSchedular.CheckedChanged += rbStartSpecificDate_CheckedChanged;
            linkLabel1.LinkClicked += lnkRecurrencePattern_LinkClicked;
            button1.Click += btnOk_Click;
            button2.Click += Cancel_Click;
        }
        #endregion
    }
}
