using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using VelveVio.Common;
using VelveVio.DAL;

namespace VelveVio
{
    partial class SchedulerWizard
    {
        #region Fields
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(SchedulerWizard));
        private IContainer components = null;
        private Task TaskModel;
        private SystemConfig _RunAsAccountType;
        private List<RunAsUser> _RunAsUser;
        private Dictionary<string, string> _MailSystemConfig;
        private Dictionary<string, string> _htmlToolTipData;
        private VelveVioRepository Repository = new VelveVioRepository();
        private string Caption = Singleton.applicationName;

        /// <summary>The saved event under the name the save code raises it.</summary>
        private SavedEventHandler SavedEvent => SavedNotification;

        private Label lblHeader, lblOnOFF;
        private Panel pnlScheduler, pnlCopyDetails, pnlOptions, pnlNotification, pnlFinish;
        private Button btnBack, btnNext, btnCancel, btnRunNow;
        private ImageList imgList;
        private RadioButton rbOnSchedule, rbScheduleManually, rbCopyAll, rbCopyChanges, rbMirror, rbMove, rbDIR, chkScheduleJob, chkRunManual;
        private TextBox txtSchedularName, txtSource, txtDestination, txtLogFile, txtLogSize, txtToAddress, txtCCAddress, txtBCCAddress;
        private ComboBox cmbSourceConnectAs, cmbDestConnectAs;
        private CheckBox chkCopyRootFolder, chkConnectService, chkLocked, chkCopyWithSecurity, chkPreserveDateTimeStamp, chkAttribute,
            chkbx_cb_Delete_older_than, chkLoggingOn, chkLogAppend, chkInputLogSize, chkEmail, chkTaskonOff;
        private GroupBox gbCopyOption, gbCopyFlag, gbMisc;
        private DateTimePicker dtpDate, dtpTime;
        private LinkLabel linkLabel1;
        private RichTextBox rtbConfirmation;
        private FolderBrowserDialog folderFileSystem;
        private SaveFileDialog saveFile;
        #endregion

        public SchedulerWizard(Task task, BindingList<Task> tasks)
        {
            InitializeComponent();
            TaskModel = task;
            Tasks = tasks;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private static T Put<T>(Control parent, T control, string text, int x, int y, int width) where T : Control
        {
            control.Text = text;
            control.Left = x; control.Top = y; control.Width = width;
            parent.Controls.Add(control);
            return control;
        }

        private Label HelpLabel(Control parent, string name, int x, int y)
        {
            Label label = Put(parent, new Label { Name = name, AutoSize = true }, "?", x, y, 16);
            label.MouseEnter += cb_Label_MouseEnter;
            return label;
        }

        private Panel NewPanel()
        {
            Panel panel = new Panel { Left = 0, Top = 40, Width = 560, Height = 330 };
            Controls.Add(panel);
            return panel;
        }

        private void InitializeComponent()
        {
            components = new Container();
            imgList = new ImageList(components);
            folderFileSystem = new FolderBrowserDialog();
            saveFile = new SaveFileDialog();
            lblHeader = Put(this, new Label { Font = new System.Drawing.Font(Font.FontFamily, 11, System.Drawing.FontStyle.Bold) }, "", 10, 10, 540);
            pnlScheduler = NewPanel(); pnlCopyDetails = NewPanel(); pnlOptions = NewPanel(); pnlNotification = NewPanel(); pnlFinish = NewPanel();

            // 1: how to create the job
            rbOnSchedule = Put(pnlScheduler, new RadioButton(), "Create the job with this wizard", 20, 20, 400);
            rbScheduleManually = Put(pnlScheduler, new RadioButton(), "Set up the job in the full editor", 20, 50, 400);
            btnRunNow = Put(pnlScheduler, new Button(), "Run now", 20, 90, 100);
            btnRunNow.Visible = false;

            // 2: source and destination
            Put(pnlCopyDetails, new Label(), "Job name", 10, 14, 90);
            txtSchedularName = Put(pnlCopyDetails, new TextBox(), "", 110, 10, 400);
            HelpLabel(pnlCopyDetails, "hlpTaskName", 516, 14);
            Put(pnlCopyDetails, new Label(), "Source", 10, 54, 90);
            txtSource = Put(pnlCopyDetails, new TextBox(), "", 110, 50, 360);
            Button btnBrowseSource = Put(pnlCopyDetails, new Button(), "...", 476, 48, 34);
            HelpLabel(pnlCopyDetails, "hlpSource", 516, 54);
            Put(pnlCopyDetails, new Label(), "Connect as", 110, 84, 80);
            cmbSourceConnectAs = Put(pnlCopyDetails, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, "", 190, 80, 200);
            chkCopyRootFolder = Put(pnlCopyDetails, new CheckBox(), "Copy as root folder", 400, 80, 150);
            Put(pnlCopyDetails, new Label(), "Destination", 10, 124, 90);
            txtDestination = Put(pnlCopyDetails, new TextBox(), "", 110, 120, 360);
            Button btnBrowseDestination = Put(pnlCopyDetails, new Button(), "...", 476, 118, 34);
            HelpLabel(pnlCopyDetails, "hlpDestination", 516, 124);
            Put(pnlCopyDetails, new Label(), "Connect as", 110, 154, 80);
            cmbDestConnectAs = Put(pnlCopyDetails, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, "", 190, 150, 200);
            chkConnectService = Put(pnlCopyDetails, new CheckBox(), "Run as service", 110, 190, 200);
            HelpLabel(pnlCopyDetails, "hlpRunAsService", 316, 194);

            // 3: copy options
            gbCopyOption = Put(pnlOptions, new GroupBox { Height = 150 }, "Copy option", 10, 10, 250);
            rbCopyAll = Put(gbCopyOption, new RadioButton(), "Copy all", 10, 18, 230);
            rbCopyChanges = Put(gbCopyOption, new RadioButton(), "Copy changes only", 10, 42, 230);
            rbMirror = Put(gbCopyOption, new RadioButton(), "Mirror", 10, 66, 230);
            rbMove = Put(gbCopyOption, new RadioButton(), "Move", 10, 90, 230);
            rbDIR = Put(gbCopyOption, new RadioButton(), "Folder structure only", 10, 114, 230);
            rbCopyAll.Checked = true;
            // Function.GetControlValue reads "rb" + TaskCopyOption and "chk" + TaskCopyFlag / TaskMisc from the names
            rbCopyChanges.Name = "rbCOPYCHANGES"; rbMirror.Name = "rbMIRROR"; rbCopyAll.Name = "rbCOPYALL"; rbMove.Name = "rbMOVE"; rbDIR.Name = "rbDIR";
            gbCopyFlag = Put(pnlOptions, new GroupBox { Height = 150 }, "Copy features", 270, 10, 280);
            chkLocked = Put(gbCopyFlag, new CheckBox { Name = "chkLOCKED" }, "Copy open/locked files", 10, 18, 260);
            chkPreserveDateTimeStamp = Put(gbCopyFlag, new CheckBox { Name = "chkPRESERVEDATETIMESTAMP" }, "Preserve date and time", 10, 42, 260);
            chkAttribute = Put(gbCopyFlag, new CheckBox { Name = "chkATTRIBUTE" }, "Copy attributes", 10, 66, 260);
            chkCopyWithSecurity = Put(gbCopyFlag, new CheckBox { Name = "chkCOPYWITHSECURITY" }, "Copy security (ACL)", 10, 90, 260);
            Button btnAdd = Put(pnlOptions, new Button(), "Add folder filter", 10, 180, 140);
            Button btnImport = Put(pnlOptions, new Button(), "Import filters", 160, 180, 140);
            chkbx_cb_Delete_older_than = Put(pnlOptions, new CheckBox(), "Delete older than", 10, 220, 200);

            // 4: logging, alerting and scheduling
            gbMisc = Put(pnlNotification, new GroupBox { Height = 80 }, "Log", 10, 4, 540);
            chkLoggingOn = Put(gbMisc, new CheckBox { Name = "chkLOG" }, "Log to", 10, 20, 70);
            txtLogFile = Put(gbMisc, new TextBox(), "", 84, 18, 400);
            Button btnOpenLogFile = Put(gbMisc, new Button(), "...", 490, 16, 34);
            chkLogAppend = Put(gbMisc, new CheckBox { Name = "chkLOGAPP" }, "Append", 84, 48, 90);
            chkInputLogSize = Put(gbMisc, new CheckBox { Name = "chkLOGSIZE" }, "Size limit (MB)", 180, 48, 120);
            txtLogSize = Put(gbMisc, new TextBox(), "", 304, 46, 60);
            chkEmail = Put(pnlNotification, new CheckBox(), "E-mail alerts", 10, 92, 120);
            HelpLabel(pnlNotification, "hlpEmail", 134, 96);
            txtToAddress = Put(pnlNotification, new TextBox(), "", 160, 90, 390);
            txtCCAddress = Put(pnlNotification, new TextBox(), "", 160, 118, 390);
            txtBCCAddress = Put(pnlNotification, new TextBox(), "", 160, 146, 390);
            chkScheduleJob = Put(pnlNotification, new RadioButton { Checked = true }, "Run on schedule", 10, 186, 140);
            chkRunManual = Put(pnlNotification, new RadioButton(), "Run manually", 160, 186, 140);
            dtpDate = Put(pnlNotification, new DateTimePicker(), "", 10, 216, 150);
            dtpTime = Put(pnlNotification, new DateTimePicker { Format = DateTimePickerFormat.Time, ShowUpDown = true }, "", 170, 216, 110);
            lblOnOFF = Put(pnlNotification, new Label(), "Run on the service", 300, 220, 120);
            chkTaskonOff = Put(pnlNotification, new CheckBox(), "", 424, 216, 30);
            linkLabel1 = Put(pnlNotification, new LinkLabel(), "Recurrence...", 10, 252, 150);

            // 5: confirmation
            rtbConfirmation = Put(pnlFinish, new RichTextBox { ReadOnly = true, Height = 320 }, "", 10, 4, 540);

            btnBack = Put(this, new Button(), "Back", 290, 380, 80);
            btnNext = Put(this, new Button(), "Next", 376, 380, 80);
            btnCancel = Put(this, new Button(), "Cancel", 462, 380, 80);
            CancelButton = btnCancel;
            ClientSize = new System.Drawing.Size(560, 416);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "New Job";

            Load += TaskWizardForm_Load;
            btnBack.Click += BackButton_Click;
            btnNext.Click += NextButton_Click;
            btnCancel.Click += btnCancel_Click;
            rbOnSchedule.CheckedChanged += rbOnSchedule_CheckedChange;
            rbScheduleManually.CheckedChanged += rbScheduleManually_CheckChanged;
            txtSchedularName.KeyUp += txtshedulername_KeyUp;
            btnBrowseSource.Click += btnBrowseSourceFile_Click;
            btnBrowseDestination.Click += btnBrowseDestinationFile_Click;
            chkConnectService.CheckedChanged += chbx_cb_UsingService_CheckedChanged;
            btnAdd.Click += btnAdd_Cliked;
            btnImport.Click += cb_BtnImport_Click;
            btnOpenLogFile.Click += btnOpenLogFile_Click;
            txtLogSize.KeyPress += txtNumeric_KeyPress;
            chkScheduleJob.CheckedChanged += chkScheduleJob_CheckedChanged;
            chkRunManual.CheckedChanged += chkRunManual_CheckedChanged;
            linkLabel1.LinkClicked += linkLabel1_LinkClicked;
        }
        #endregion
    }
}
