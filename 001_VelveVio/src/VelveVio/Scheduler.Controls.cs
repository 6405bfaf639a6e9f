/*
 * A partial Windows Forms class that edits one copy job: its fields hold the job and the shared
 * job list, the mail and run-as settings, a modified flag and the form's controls. The
 * constructors store the job and list after InitializeComponent runs. When the form loads, it
 * reads mail settings and the run-as account type, calls Clear, attaches tooltips, and only then
 * resets the modified flag. Last, it turns off premium options depending on the product version
 * and on whether registration information is found. The version check and the registration check
 * each only disable controls, so a control turned off by one is never turned back on by the other.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.ServiceProcess;
using System.Windows.Forms;
using VelveVio.DAL;

namespace VelveVio {
    public partial class Scheduler : Form {
        /// <summary>
        /// A single static logger shared by every Scheduler instance, named after the Scheduler
        /// type.
        /// </summary>
        protected static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(Scheduler));
        /// <summary>
        /// The job being edited; it is null when the form is built through the parameterless
        /// constructor.
        /// </summary>
        private Task Task;
        /// <summary>
        /// Subscribers to SavedNotification get the sending object and a SchArg value.
        /// </summary>
        public delegate void SavedEventHandler(object sender, SchArg e);
        public event SavedEventHandler SavedNotification;
        /// <summary>
        /// Starts true and is set to false only at the very end of Scheduler_Load, so a change
        /// raised while the form is still loading does not stay recorded.
        /// </summary>
        bool WasModified = true;
        private ToolTip toolTip1 = new ToolTip();
        /// <summary>
        /// Filled in Scheduler_Load with the first "RunAsAccountType" entry from the repository, or
        /// with the type's default value when the repository returns no entries.
        /// </summary>
        public SystemConfig RunAsAccountType { get; set; }
        public List<RunAsUser> RunAsUser { get; set; }
        /// <summary>
        /// Mail settings as string pairs, copied from Function.MailSystemConfig when the form
        /// loads.
        /// </summary>
        public Dictionary<string, string> MailSystemConfig { get; set; }
        /// <summary>
        /// The job list passed to the constructor; it may be null.
        /// </summary>
        public BindingList<Task> Tasks { get; set; }
        /// <summary>
        /// Takes Common.Singleton.applicationName once, when the form instance is created.
        /// </summary>
        string executablePath = Common.Singleton.applicationName;
        private bool GetDataReadSettings = false;
        private IContainer components = null;

        /// <summary>
        /// The form's dialogs, labels, inputs and grids; Scheduler_Load sets the tooltips and
        /// enabled state of many of them.
        /// </summary>
        private FolderBrowserDialog FolderBrowserDlg;
        private Label label1;
        private TextBox txtSource;
        private Button btnBrowseSource;
        private Button btnBrowseDestination;
        private TextBox txtDestination;
        private Label label2;
        private ComboBox cboDestinationAccountList;
        private GroupBox groupBox1;
        private GroupBox groupBox2;
        private GroupBox groupBox3;
        private GroupBox groupBox4;
        private RadioButton rbDirectoryStructureOnly;
        private RadioButton rbMove;
        private RadioButton rbMirror;
        private RadioButton rbCopyAll;
        private Button button1;
        private Label label3;
        private TextBox txtLogChangeMB;
        private CheckBox chkLogChange;
        private CheckBox chkAppendLog;
        private CheckBox chkLogActive;
        private CheckBox chkCopyLockedFiles;
        private CheckBox chkCopySecurity;
        private ImageList imageList1;
        private Button button2;
        private TextBox txtJobName;
        private Label label4;
        private RadioButton rbRunOnService;
        private Label label5;
        private TextBox textBox1;
        private Label label6;
        private TextBox textBox2;
        private Label label7;
        private TextBox textBox3;
        private CheckBox checkBox1;
        private ComboBox cboSourceAccountList;
        private CheckBox chkPreserveLastModified;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private TabPage tabPage2;
        private TabPage tabPage3;
        private Button btnAddFolderName;
        private Button btnDeleteFolderFilter;
        private Button btnAddFileName;
        private Button btnDeleteFileFilter;
        private DataGridView dgFiles;
        private DataGridView dgFolder;
        private TextBox txtLogPath;
        private CheckBox chkReplaceLink;
        private Button button3;
        private OpenFileDialog openFileDlgPath;
        private TextBox textBox4;
        private Label label8;
        private Label label9;
        private ComboBox comboBox1;
        private GroupBox groupBox5;
        private LinkLabel linkLabel1;
        private RadioButton rbRunAsLoggedInUser;
        private RadioButton radioButton2;
        private GroupBox groupBox6;
        private RadioButton radioButton3;
        private RadioButton radioButton4;
        private DateTimePicker dateTimePicker1;
        private Button btnRestoreFileFilters;
        private Button btnBackupFileFilters;
        private Button btnBackupFolderFilters;
        private Button btnRestoreFolderFilters;
        private DateTimePicker dateTimePicker2;
        private GroupBox groupBox7;
        private Label label10;
        private TextBox textBox5;
        private CheckBox chkCopyAttributes;
        private RadioButton rbCopyModified;
        private Label label11;
        private Label label12;
        private CheckBox chkBlockLevelReplication;
        private CheckBox chkRealTimeChangeDetection;
        private LinkLabel linkLabel2;
        private LinkLabel linkLabel3;
        private Button btnAddFilePattern;
        private Button btnAddFolderPattern;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private DataGridViewComboBoxColumn dataGridViewComboBoxColumn1;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;
        private DataGridViewComboBoxColumn dataGridViewComboBoxColumn2;

        /// <summary>
        /// Chains to the main constructor with two nulls, so both Task and Tasks end up null.
        /// </summary>
        public Scheduler() : this(null, null) {
        }

        public Scheduler(Task task, BindingList<Task> tasks = null) {
            // Runs first so that the control fields exist before any later code in the form uses
            // them.
            InitializeComponent();
            Tasks = new BindingList<Task>();
            // This replaces the list created on the line above, so Tasks holds exactly the
            // caller's list, or null when the argument is left out.
            Tasks = tasks;
            Task = task;
        }

        /// <summary>
        /// Load handler: config is read before Clear, tooltips come next, and the modified flag is
        /// reset only after both.
        /// </summary>
        private void Scheduler_Load(object sender, EventArgs e) {
            // Real-time detection and block-level replication need major version 8 or later; for
            // example, version 7 disables both boxes, while version 8 leaves them as they are.
            if (Common.Singleton.ApplicationMajorProductionVersion < 8) {
                chkRealTimeChangeDetection.Enabled = chkBlockLevelReplication.Enabled = false;
            }

            // Takes the shared mail settings dictionary before Clear runs, so Clear can see it.
            MailSystemConfig = Function.MailSystemConfig;
            // Creates a new repository for the lookup; FirstOrDefault means an empty result leaves
            // the property at its default instead of throwing.
            RunAsAccountType = new VelveVioRepository().GetSystemConfig("RunAsAccountType").FirstOrDefault();
            // Called after both settings are loaded and before the tooltips and the modified-flag
            // reset.
            Clear();

            // One ToolTip component serves every control; each SetToolTip call links one control
            // to its text.
            toolTip1.SetToolTip(txtJobName, "This is the name of the job that you will be able to identify it with.");
            toolTip1.SetToolTip(txtSource, "Enter or Browse the path of the folder you would like to copy (source).");
            // The two literals are joined into a single tooltip text.
            toolTip1.SetToolTip(cboSourceAccountList, "You may choose the user to connect to the source as, otherwise it will use existing user account (or service account) it is running under."+
            "You will need to have a user account specified if you don't see one listed. You can enter the user credential under \"Configuration Tab\" from the main screen.");
            toolTip1.SetToolTip(chkReplaceLink, "This will create the source root folder regardless of file(s)/folder(s) selected.");
            toolTip1.SetToolTip(txtDestination, "Enter or Browse the path of the folder you would like to file(s)/folder to be copied (destination).");
            toolTip1.SetToolTip(cboDestinationAccountList, "You may choose the user to connect to the destination as, otherwise it will use existing user account (or service account) it is running under.You will need to have a user account specified if you don't see one listed. You can enter the user credential under \"Configuration Tab\" from the main screen.");
            toolTip1.SetToolTip(rbRunOnService, "It is recommended to use a service account if this job will run routinely on a scheduled interval as this way it will run uninterrupted. However, if this is a one time job (manually run), then run as a logged in user could suffice.");

            toolTip1.SetToolTip(chkCopyLockedFiles, "Locked files on source will be also copied to target.");
            toolTip1.SetToolTip(chkCopySecurity, "Security will be copied to target file/dir.");
            toolTip1.SetToolTip(chkPreserveLastModified, "Last modified date will be preserved.");
            toolTip1.SetToolTip(chkCopyAttributes, "File/Dir attributes will be copied to target file/Dir");

            toolTip1.SetToolTip(rbCopyAll, "Copy all files and folders to destination.");
            toolTip1.SetToolTip(rbCopyModified, "Copy only modified files and folders to destination.");
            toolTip1.SetToolTip(rbMove, "Move files from source to destination. This will not be able to move files that are locked.");
            toolTip1.SetToolTip(rbMirror, "It will copy all files from source and remove additional files from target which are not available on source.");
            toolTip1.SetToolTip(rbDirectoryStructureOnly, "It will create only directory structure similar to source.");

            toolTip1.SetToolTip(btnRestoreFileFilters, "Restore inclusion/exclusion settings");
            toolTip1.SetToolTip(btnBackupFileFilters, "Backup inclusion/exclusion settings");
            toolTip1.SetToolTip(btnAddFileName, "Specify file name that you would like to include/exclude. You have the choice to use absolute path.");
            toolTip1.SetToolTip(btnAddFilePattern, "Specify file name pattern that you would like to include/exclude. You have the choice to use wildcards, \"?,*\" for wild character.");
            toolTip1.SetToolTip(btnDeleteFileFilter, "Delete selected entry");

            toolTip1.SetToolTip(btnRestoreFolderFilters, "Restore inclusion/exclusion settings");
            toolTip1.SetToolTip(btnBackupFolderFilters, "Backup inclusion/exclusion settings");
            toolTip1.SetToolTip(btnAddFolderName, "Specify folder name that you would like to include/exclude. You have the choice to use absolute path.");
            toolTip1.SetToolTip(btnAddFolderPattern, "Specify folder name pattern that you would like to include/exclude. You have the choice to use wildcards, \"?,*\" for wild character.");
            toolTip1.SetToolTip(btnDeleteFolderFilter, "Delete selected entry");

            toolTip1.SetToolTip(txtLogPath, "Specify log file location");
            // This checkbox shows the same text as the log path box.
            toolTip1.SetToolTip(chkLogActive, "Specify log file location");
            toolTip1.SetToolTip(chkAppendLog, "Does not overwrite logs upon subsequent re-runs");
            // The size checkbox and its megabyte box share one text.
            toolTip1.SetToolTip(chkLogChange, "Once the size is reached, log will stop collecting (to avoid running out of space or getting a large file).");
            toolTip1.SetToolTip(txtLogChangeMB, "Once the size is reached, log will stop collecting (to avoid running out of space or getting a large file).");

            // The application name is spliced into the text when the form loads, so the tooltip
            // shows the name held in Common.Singleton.
            toolTip1.SetToolTip(chkBlockLevelReplication, "Select this option to enable/disable block level replication. Through the use of this feature " + Common.Singleton.applicationName + " " +
                "will be able to transmit only the bytes/blocks of a file that have changed instead of transferring the entire file.");
            // A long description built from several literals plus the application name, which
            // appears twice.
            toolTip1.SetToolTip(chkRealTimeChangeDetection,
                "This feature allows the Real-Time feature in " + Common.Singleton.applicationName + " to detect individual changes to "
                + "files and synchronize only the file which has changed without scanning the entire folder where the change occurred. "
                + "Normally, synchronization software scans and compares all files into a folder which is being synchronized. This feature "
                + "does not scan folders unless the change is indeterminate. If a file or folder is renamed, " + Common.Singleton.applicationName +
                " will rename the corresponding Target File or folder using rename functions "
                + "as opposed to copying the newly renamed Source Folder to the Target and then subsequently deleting the outdated Target file/folder. "
                + "This feature greatly reduces the time required to synchronize files and also reduces network band width requirements.");

            // Clears the flag after Clear and all tooltip setup, so only edits made by the user
            // after loading count as modifications.
            WasModified = false;

            // Passed by ref so GetRegistrationInformation can fill it in; the message is not used
            // after the call.
            string registrationMessage = "";
            // A null result disables real-time detection, block-level replication and the Move
            // option. For example, on version 9 with no registration, all three are turned off. On
            // version 7 with no registration, the two checkboxes are already off and Move is
            // turned off as well.
            if (Common.Encryption.GetRegistrationInformation(ref registrationMessage) == null) {
                chkRealTimeChangeDetection.Enabled = chkBlockLevelReplication.Enabled = rbMove.Enabled = false;
            }
        }
    }
}
