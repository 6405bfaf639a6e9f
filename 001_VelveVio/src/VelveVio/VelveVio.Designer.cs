namespace VelveVio
{
    partial class VelveVio
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pnlToolbar = new System.Windows.Forms.Panel();
            this.btnNew = new System.Windows.Forms.Button();
            this.btnSchAction = new System.Windows.Forms.Button();
            this.btnStopAction = new System.Windows.Forms.Button();
            this.btnProgress = new System.Windows.Forms.Button();
            this.btnshowbackup = new System.Windows.Forms.Button();
            this.btnUpDirectory = new System.Windows.Forms.Button();
            this.btnblockpreviewaction = new System.Windows.Forms.Button();
            this.btnChangeUser = new System.Windows.Forms.Button();
            this.linkDownPictureBox = new System.Windows.Forms.PictureBox();
            this.closeApplicationLinkLabel = new System.Windows.Forms.LinkLabel();
            this.tabsConfigurations = new System.Windows.Forms.TabControl();
            this.tabInfo = new System.Windows.Forms.TabPage();
            this.lblInfo = new System.Windows.Forms.Label();
            this.linkWebSite = new System.Windows.Forms.LinkLabel();
            this.linkSupport = new System.Windows.Forms.LinkLabel();
            this.registerNowLinkLabel = new System.Windows.Forms.LinkLabel();
            this.checkForUpdateButton = new System.Windows.Forms.Button();
            this.tabJobs = new System.Windows.Forms.TabPage();
            this.dataGridViewJobTasks = new System.Windows.Forms.DataGridView();
            this.tabStatusLog = new System.Windows.Forms.TabPage();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.tabConfiguration = new System.Windows.Forms.TabPage();
            this.radioButtonCredentialContainer = new System.Windows.Forms.GroupBox();
            this.RadLocalSystemAccount = new System.Windows.Forms.RadioButton();
            this.RadDefaultCompanyAccount = new System.Windows.Forms.RadioButton();
            this.lblServiceAccount = new System.Windows.Forms.Label();
            this.lblServiceStatus = new System.Windows.Forms.Label();
            this.RegLinkLabel = new System.Windows.Forms.LinkLabel();
            this.dgvRunAsAccounts = new System.Windows.Forms.DataGridView();
            this.btnAddNewRunAsUser = new System.Windows.Forms.Button();
            this.grpBackUp = new System.Windows.Forms.GroupBox();
            this.chkDbBkUp = new System.Windows.Forms.CheckBox();
            this.cboBackUpDays = new System.Windows.Forms.ComboBox();
            this.dtpBackUpTime = new System.Windows.Forms.DateTimePicker();
            this.txtBackUpFolder = new System.Windows.Forms.TextBox();
            this.btnSetAutoBackUpFolder = new System.Windows.Forms.Button();
            this.lblConcurrent = new System.Windows.Forms.Label();
            this.numericUpConcurrent = new System.Windows.Forms.NumericUpDown();
            this.btnChangeConcurrency = new System.Windows.Forms.Button();
            this.ToolTipInformationLabel = new System.Windows.Forms.ToolTip(this.components);
            this.notifyIconSystemTray = new System.Windows.Forms.NotifyIcon(this.components);
            this.cms_ConfigurationGrid = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tmrServiceStatus = new System.Windows.Forms.Timer(this.components);
            this.tmrTaskExe = new System.Windows.Forms.Timer(this.components);
            this.autoUpdateTimer = new System.Windows.Forms.Timer(this.components);
            this.folderBrowserBackUp = new System.Windows.Forms.FolderBrowserDialog();
            this.openFileRestore = new System.Windows.Forms.OpenFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.linkDownPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewJobTasks)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvRunAsAccounts)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpConcurrent)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlToolbar
            // 
            this.pnlToolbar.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlToolbar.Height = 44;
            this.pnlToolbar.Controls.AddRange(new System.Windows.Forms.Control[] { this.btnNew, this.btnSchAction, this.btnStopAction, this.btnProgress, this.btnshowbackup, this.btnUpDirectory, this.btnblockpreviewaction, this.btnChangeUser, this.linkDownPictureBox, this.closeApplicationLinkLabel });
            this.SetToolbarButton(this.btnNew, "btnNew", "New", 8, this.btnNew_Click);
            this.SetToolbarButton(this.btnSchAction, "btnSchAction", "Start", 96, this.btnStart_Click);
            this.SetToolbarButton(this.btnStopAction, "btnStopAction", "Stop", 184, this.btnStopAction_Click);
            this.SetToolbarButton(this.btnProgress, "btnProgress", "Progress", 272, this.viewDetailsButton_Click);
            this.SetToolbarButton(this.btnshowbackup, "btnshowbackup", "Backup", 360, this.btnBackUp_Click);
            this.SetToolbarButton(this.btnUpDirectory, "btnUpDirectory", "Restore", 448, this.btnRestore_Click);
            this.SetToolbarButton(this.btnblockpreviewaction, "btnblockpreviewaction", "Mail Server", 536, this.creatToolStripMenuItem_Click);
            this.SetToolbarButton(this.btnChangeUser, "btnChangeUser", "Service Account", 624, (s, e) => this.RegLinkLabel_LinkClicked(s, null));
            this.linkDownPictureBox.Location = new System.Drawing.Point(740, 8);
            this.linkDownPictureBox.Name = "linkDownPictureBox";
            this.linkDownPictureBox.Size = new System.Drawing.Size(28, 28);
            this.linkDownPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.linkDownPictureBox.Image = App.ImageResources.linkDown;
            this.linkDownPictureBox.Tag = "linkDown";
            this.closeApplicationLinkLabel.Location = new System.Drawing.Point(900, 14);
            this.closeApplicationLinkLabel.Name = "closeApplicationLinkLabel";
            this.closeApplicationLinkLabel.Size = new System.Drawing.Size(80, 20);
            this.closeApplicationLinkLabel.Text = "Close";
            this.closeApplicationLinkLabel.MouseClick += new System.Windows.Forms.MouseEventHandler(this.closeApplicationLinkLabel_MouseClick);
            // 
            // tabsConfigurations: the tab texts are the names of EnumSelectedTab
            // 
            this.tabsConfigurations.Controls.AddRange(new System.Windows.Forms.Control[] { this.tabInfo, this.tabJobs, this.tabStatusLog, this.tabConfiguration });
            this.tabsConfigurations.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabsConfigurations.Name = "tabsConfigurations";
            this.tabsConfigurations.SelectedIndexChanged += new System.EventHandler(this.tabsConfigurations_SelectedIndexChanged);
            this.tabsConfigurations.SelectedIndexChanged += new System.EventHandler(this.OnTabSwitched);
            this.tabInfo.Text = "INFO";
            this.tabJobs.Text = "JOBS";
            this.tabStatusLog.Text = "STATUSLOG";
            this.tabConfiguration.Text = "CONFIGURATION";
            // 
            // tabInfo
            // 
            this.tabInfo.Controls.AddRange(new System.Windows.Forms.Control[] { this.lblInfo, this.linkWebSite, this.linkSupport, this.registerNowLinkLabel, this.checkForUpdateButton });
            this.lblInfo.Location = new System.Drawing.Point(20, 20);
            this.lblInfo.Size = new System.Drawing.Size(600, 40);
            this.lblInfo.Text = "Copy jobs scheduled on this computer or run as a service.";
            this.linkWebSite.Location = new System.Drawing.Point(20, 70);
            this.linkWebSite.Size = new System.Drawing.Size(200, 20);
            this.linkWebSite.Text = "Website";
            this.linkWebSite.Click += new System.EventHandler(this.linkWebSite_Click);
            this.linkSupport.Location = new System.Drawing.Point(20, 95);
            this.linkSupport.Size = new System.Drawing.Size(200, 20);
            this.linkSupport.Text = "Support";
            this.linkSupport.Click += new System.EventHandler(this.linkSupport_Click);
            this.registerNowLinkLabel.Location = new System.Drawing.Point(20, 120);
            this.registerNowLinkLabel.Size = new System.Drawing.Size(200, 20);
            this.registerNowLinkLabel.Text = "Register now";
            this.registerNowLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.registerNowLinkLabel_LinkClicked);
            this.checkForUpdateButton.Location = new System.Drawing.Point(20, 150);
            this.checkForUpdateButton.Size = new System.Drawing.Size(160, 28);
            this.checkForUpdateButton.Text = "Check for updates";
            this.checkForUpdateButton.Click += new System.EventHandler(this.checkForUpdateButton_Click);
            // 
            // dataGridViewJobTasks
            // 
            this.tabJobs.Controls.Add(this.dataGridViewJobTasks);
            this.dataGridViewJobTasks.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridViewJobTasks.Name = "dataGridViewJobTasks";
            this.dataGridViewJobTasks.AutoGenerateColumns = false;
            this.dataGridViewJobTasks.AllowUserToAddRows = false;
            this.dataGridViewJobTasks.ReadOnly = true;
            this.dataGridViewJobTasks.MultiSelect = false;
            this.dataGridViewJobTasks.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridViewJobTasks.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
                NewColumn(new System.Windows.Forms.DataGridViewTextBoxColumn(), "ID", "TaskID", "ID", false),
                NewColumn(new System.Windows.Forms.DataGridViewImageColumn(), "Status", "StatusImage", ""),
                NewColumn(new System.Windows.Forms.DataGridViewImageColumn(), "Email", "EmailImage", ""),
                NewColumn(new System.Windows.Forms.DataGridViewTextBoxColumn(), "JobName", "Name", "Job"),
                NewColumn(new System.Windows.Forms.DataGridViewTextBoxColumn(), "Source", "Source", "Source"),
                NewColumn(new System.Windows.Forms.DataGridViewTextBoxColumn(), "Destination", "Destination", "Destination"),
                NewColumn(new System.Windows.Forms.DataGridViewTextBoxColumn(), "JobProgress", "Progress", "Progress"),
                NewColumn(new System.Windows.Forms.DataGridViewTextBoxColumn(), "LastRun", "LastRun", "Last Run"),
                NewColumn(new System.Windows.Forms.DataGridViewTextBoxColumn(), "NextRunSchedule", "NextRunSchedule", "Next Run"),
                NewColumn(new System.Windows.Forms.DataGridViewLinkColumn(), "LogFile", "LogPath", "Log File"),
                NewColumn(new System.Windows.Forms.DataGridViewImageColumn(), "Edit", "EditImage", "Edit"),
                NewColumn(new System.Windows.Forms.DataGridViewImageColumn(), "Del", "DelImage", "Delete")});
            this.dataGridViewJobTasks.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvJobs_CellContentClick);
            this.dataGridViewJobTasks.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.DisplayLogFile);
            this.dataGridViewJobTasks.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewJobTasks_CellMouseClick);
            this.dataGridViewJobTasks.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.TasksGrid_CellDoubleClick);
            this.dataGridViewJobTasks.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.SetIconMessageInGridView);
            this.dataGridViewJobTasks.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ConfigurationGrid_OnMouseRightClick);
            // 
            // cms_ConfigurationGrid: items 3 and 4 are read by their text in disableJobButton_Click
            // 
            this.cms_ConfigurationGrid.Items.Add("New Job", null, this.btnAddNewTask_Click);
            this.cms_ConfigurationGrid.Items.Add("Run Now", null, this.btnStart_Click);
            this.cms_ConfigurationGrid.Items.Add("View Details", null, this.viewDetailsButton_Click);
            this.cms_ConfigurationGrid.Items.Add("Enable Job", null, this.disableJobButton_Click);
            this.cms_ConfigurationGrid.Items.Add("Disable Job", null, this.disableJobButton_Click);
            this.cms_ConfigurationGrid.Items.Add("Duplicate Job", null, this.bt_Duplicate_Click);
            // 
            // dataGridView1: the run history of the jobs, with their log files
            // 
            this.tabStatusLog.Controls.Add(this.dataGridView1);
            this.dataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.AutoGenerateColumns = false;
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
                NewColumn(new System.Windows.Forms.DataGridViewTextBoxColumn(), "HistoryID", "TaskRunHistoryID", "ID", false),
                NewColumn(new System.Windows.Forms.DataGridViewTextBoxColumn(), "TaskName", "TaskName", "Job"),
                NewColumn(new System.Windows.Forms.DataGridViewTextBoxColumn(), "Status", "Status", "Status"),
                NewColumn(new System.Windows.Forms.DataGridViewTextBoxColumn(), "StartTime", "StartTime", "Start"),
                NewColumn(new System.Windows.Forms.DataGridViewTextBoxColumn(), "EndTime", "EndTime", "End"),
                NewColumn(new System.Windows.Forms.DataGridViewTextBoxColumn(), "Error", "Error", "Error")});
            this.dataGridView1.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.dataGridView1_CellFormatting);
            // 
            // tabConfiguration
            // 
            this.tabConfiguration.Controls.AddRange(new System.Windows.Forms.Control[] { this.radioButtonCredentialContainer, this.dgvRunAsAccounts, this.btnAddNewRunAsUser, this.grpBackUp, this.lblConcurrent, this.numericUpConcurrent, this.btnChangeConcurrency });
            this.radioButtonCredentialContainer.Location = new System.Drawing.Point(10, 10);
            this.radioButtonCredentialContainer.Size = new System.Drawing.Size(460, 130);
            this.radioButtonCredentialContainer.Text = "Service";
            this.radioButtonCredentialContainer.Controls.AddRange(new System.Windows.Forms.Control[] { this.RadLocalSystemAccount, this.RadDefaultCompanyAccount, this.lblServiceAccount, this.lblServiceStatus, this.RegLinkLabel });
            // Function.SetRadioButton matches "RB" + the RunAsAccountType names
            this.RadLocalSystemAccount.Name = "rbLocalSystemAccount";
            this.RadLocalSystemAccount.Text = "Local System Account";
            this.RadLocalSystemAccount.Location = new System.Drawing.Point(12, 22);
            this.RadLocalSystemAccount.Size = new System.Drawing.Size(200, 22);
            this.RadLocalSystemAccount.CheckedChanged += new System.EventHandler(this.rbtnLoggedInAccount_CheckedChanged);
            this.RadDefaultCompanyAccount.Name = "rbServiceAccount";
            this.RadDefaultCompanyAccount.Text = "Service Account";
            this.RadDefaultCompanyAccount.Location = new System.Drawing.Point(12, 48);
            this.RadDefaultCompanyAccount.Size = new System.Drawing.Size(200, 22);
            this.RadDefaultCompanyAccount.CheckedChanged += new System.EventHandler(this.rbtnServiceAccount_CheckedChanged);
            this.lblServiceAccount.Location = new System.Drawing.Point(220, 24);
            this.lblServiceAccount.Size = new System.Drawing.Size(230, 20);
            this.lblServiceStatus.Location = new System.Drawing.Point(12, 80);
            this.lblServiceStatus.Size = new System.Drawing.Size(200, 20);
            this.RegLinkLabel.Location = new System.Drawing.Point(220, 50);
            this.RegLinkLabel.Size = new System.Drawing.Size(200, 20);
            this.RegLinkLabel.Text = "Set service account";
            this.RegLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.RegLinkLabel_LinkClicked);
            this.dgvRunAsAccounts.Location = new System.Drawing.Point(10, 150);
            this.dgvRunAsAccounts.Size = new System.Drawing.Size(665, 200);
            this.dgvRunAsAccounts.Name = "dgvRunAsAccounts";
            this.dgvRunAsAccounts.AutoGenerateColumns = false;
            this.dgvRunAsAccounts.AllowUserToAddRows = false;
            this.dgvRunAsAccounts.ReadOnly = true;
            this.dgvRunAsAccounts.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvRunAsAccounts.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
                NewColumn(new System.Windows.Forms.DataGridViewTextBoxColumn(), "AccountName", "AccountName", "Account"),
                NewColumn(new System.Windows.Forms.DataGridViewTextBoxColumn(), "UserName", "UserName", "User"),
                NewColumn(new System.Windows.Forms.DataGridViewTextBoxColumn(), "Domain", "Domain", "Domain"),
                NewColumn(new System.Windows.Forms.DataGridViewImageColumn(), "IsActive", "IsActiveImage", "Service"),
                NewColumn(new System.Windows.Forms.DataGridViewImageColumn(), "EditAcc", "EditImage", "Edit"),
                NewColumn(new System.Windows.Forms.DataGridViewImageColumn(), "DelAcc", "DelImage", "Delete")});
            this.dgvRunAsAccounts.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvRunAsAccounts_CellContentClick);
            this.btnAddNewRunAsUser.Location = new System.Drawing.Point(10, 356);
            this.btnAddNewRunAsUser.Size = new System.Drawing.Size(120, 26);
            this.btnAddNewRunAsUser.Text = "Add Account";
            this.btnAddNewRunAsUser.Click += new System.EventHandler(this.btnAddNewRunAsUser_Click);
            // 
            // grpBackUp
            // 
            this.grpBackUp.Location = new System.Drawing.Point(490, 10);
            this.grpBackUp.Size = new System.Drawing.Size(460, 100);
            this.grpBackUp.Text = "Database backup";
            this.grpBackUp.Controls.AddRange(new System.Windows.Forms.Control[] { this.chkDbBkUp, this.cboBackUpDays, this.dtpBackUpTime, this.txtBackUpFolder, this.btnSetAutoBackUpFolder });
            this.chkDbBkUp.Location = new System.Drawing.Point(12, 22);
            this.chkDbBkUp.Size = new System.Drawing.Size(200, 22);
            this.chkDbBkUp.Text = "Automatic backup every";
            this.chkDbBkUp.CheckedChanged += new System.EventHandler(this.chkEnableAutoBackup_CheckedChanged);
            this.cboBackUpDays.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboBackUpDays.Items.AddRange(new object[] { "1", "2", "3", "5", "7", "14", "30" });
            this.cboBackUpDays.Location = new System.Drawing.Point(220, 22);
            this.cboBackUpDays.Size = new System.Drawing.Size(60, 22);
            this.cboBackUpDays.SelectionChangeCommitted += new System.EventHandler(this.cboDays_SelectionChangeCommitted);
            this.dtpBackUpTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.dtpBackUpTime.ShowUpDown = true;
            this.dtpBackUpTime.Location = new System.Drawing.Point(290, 22);
            this.dtpBackUpTime.Size = new System.Drawing.Size(120, 22);
            this.dtpBackUpTime.ValueChanged += new System.EventHandler(this.dtpTime_ValueChanged);
            this.txtBackUpFolder.Location = new System.Drawing.Point(12, 56);
            this.txtBackUpFolder.Size = new System.Drawing.Size(360, 22);
            this.txtBackUpFolder.LostFocus += new System.EventHandler(this.txtBackUpPath_LostFocus);
            this.btnSetAutoBackUpFolder.Location = new System.Drawing.Point(380, 55);
            this.btnSetAutoBackUpFolder.Size = new System.Drawing.Size(60, 24);
            this.btnSetAutoBackUpFolder.Text = "...";
            this.btnSetAutoBackUpFolder.Click += new System.EventHandler(this.btnSetAutoBackUpFolder_Click);
            this.lblConcurrent.Location = new System.Drawing.Point(490, 124);
            this.lblConcurrent.Size = new System.Drawing.Size(200, 20);
            this.lblConcurrent.Text = "Concurrent jobs";
            this.numericUpConcurrent.Location = new System.Drawing.Point(700, 122);
            this.numericUpConcurrent.Size = new System.Drawing.Size(60, 22);
            this.numericUpConcurrent.Minimum = 1;
            this.numericUpConcurrent.Maximum = 64;
            this.numericUpConcurrent.Value = 6;
            this.numericUpConcurrent.ValueChanged += (s, e) => this._isConcurrencyChanged = this.IsListGridLoaded;
            this.btnChangeConcurrency.Location = new System.Drawing.Point(770, 120);
            this.btnChangeConcurrency.Size = new System.Drawing.Size(80, 26);
            this.btnChangeConcurrency.Text = "Apply";
            this.btnChangeConcurrency.Click += new System.EventHandler(this.btnChangeConcurrency_Click);
            // 
            // notifyIconSystemTray
            // 
            this.notifyIconSystemTray.Icon = App.ImageResources.app;
            this.notifyIconSystemTray.Text = "VelveVio";
            this.notifyIconSystemTray.Visible = true;
            this.notifyIconSystemTray.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.notifyControls_MouseDoubleClick);
            // 
            // timers
            // 
            this.tmrServiceStatus.Interval = 5000;
            this.tmrServiceStatus.Enabled = true;
            this.tmrServiceStatus.Tick += new System.EventHandler(this.tmrServiceStatus_Tick);
            this.tmrTaskExe.Interval = 1000;
            this.tmrTaskExe.Enabled = true;
            this.tmrTaskExe.Tick += new System.EventHandler(this.tmrTaskExe_Tick);
            this.autoUpdateTimer.Interval = 60000;
            this.autoUpdateTimer.Enabled = true;
            this.autoUpdateTimer.Tick += new System.EventHandler(this.autoUpdateTimer_Tick);
            // 
            // VelveVio
            // 
            this.ClientSize = new System.Drawing.Size(1000, 640);
            this.Controls.Add(this.tabsConfigurations);
            this.Controls.Add(this.pnlToolbar);
            this.Icon = App.ImageResources.app;
            this.Name = "VelveVio";
            this.Text = "VelveVio";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.VelveVio_FormClosing);
            this.Resize += new System.EventHandler(this.frm_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.linkDownPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewJobTasks)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvRunAsAccounts)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpConcurrent)).EndInit();
            this.ResumeLayout(false);
        }

        private void SetToolbarButton(System.Windows.Forms.Button button, string name, string text, int left, System.EventHandler click)
        {
            button.Name = name;
            button.Text = text;
            button.Location = new System.Drawing.Point(left, 8);
            button.Size = new System.Drawing.Size(84, 28);
            button.Click += click;
        }

        private static System.Windows.Forms.DataGridViewColumn NewColumn(System.Windows.Forms.DataGridViewColumn column, string name, string dataPropertyName, string headerText, bool visible = true)
        {
            column.Name = name;
            column.DataPropertyName = dataPropertyName;
            column.HeaderText = headerText;
            column.Visible = visible;
            return column;
        }

        #endregion

        private System.Windows.Forms.Panel pnlToolbar;
        private System.Windows.Forms.Button btnNew;
        private System.Windows.Forms.Button btnSchAction;
        private System.Windows.Forms.Button btnStopAction;
        private System.Windows.Forms.Button btnProgress;
        private System.Windows.Forms.Button btnshowbackup;
        private System.Windows.Forms.Button btnUpDirectory;
        private System.Windows.Forms.Button btnblockpreviewaction;
        private System.Windows.Forms.Button btnChangeUser;
        private System.Windows.Forms.PictureBox linkDownPictureBox;
        private System.Windows.Forms.LinkLabel closeApplicationLinkLabel;
        private System.Windows.Forms.TabControl tabsConfigurations;
        private System.Windows.Forms.TabPage tabInfo;
        private System.Windows.Forms.Label lblInfo;
        private System.Windows.Forms.LinkLabel linkWebSite;
        private System.Windows.Forms.LinkLabel linkSupport;
        private System.Windows.Forms.LinkLabel registerNowLinkLabel;
        private System.Windows.Forms.Button checkForUpdateButton;
        private System.Windows.Forms.TabPage tabJobs;
        private System.Windows.Forms.DataGridView dataGridViewJobTasks;
        private System.Windows.Forms.TabPage tabStatusLog;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.TabPage tabConfiguration;
        private System.Windows.Forms.GroupBox radioButtonCredentialContainer;
        private System.Windows.Forms.RadioButton RadLocalSystemAccount;
        private System.Windows.Forms.RadioButton RadDefaultCompanyAccount;
        private System.Windows.Forms.Label lblServiceAccount;
        private System.Windows.Forms.Label lblServiceStatus;
        private System.Windows.Forms.LinkLabel RegLinkLabel;
        private System.Windows.Forms.DataGridView dgvRunAsAccounts;
        private System.Windows.Forms.Button btnAddNewRunAsUser;
        private System.Windows.Forms.GroupBox grpBackUp;
        private System.Windows.Forms.CheckBox chkDbBkUp;
        private System.Windows.Forms.ComboBox cboBackUpDays;
        private System.Windows.Forms.DateTimePicker dtpBackUpTime;
        private System.Windows.Forms.TextBox txtBackUpFolder;
        private System.Windows.Forms.Button btnSetAutoBackUpFolder;
        private System.Windows.Forms.Label lblConcurrent;
        private System.Windows.Forms.NumericUpDown numericUpConcurrent;
        private System.Windows.Forms.Button btnChangeConcurrency;
        private System.Windows.Forms.ToolTip ToolTipInformationLabel;
        private System.Windows.Forms.NotifyIcon notifyIconSystemTray;
        private System.Windows.Forms.ContextMenuStrip cms_ConfigurationGrid;
        private System.Windows.Forms.Timer tmrServiceStatus;
        private System.Windows.Forms.Timer tmrTaskExe;
        private System.Windows.Forms.Timer autoUpdateTimer;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserBackUp;
        private System.Windows.Forms.OpenFileDialog openFileRestore;
    }
}
