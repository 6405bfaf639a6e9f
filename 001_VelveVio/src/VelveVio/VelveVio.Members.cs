/*
 * Holds the main window's state and the helpers its other partial files call. The constructor
 * derives the database file path from the connection string, loads the run-as, concurrency and
 * auto-backup settings and the run-as accounts, binds the job grid, and applies the starting tab's
 * layout. The job list lives in a BindingList shown by the grid. BindTaskGrid reloads it whole,
 * and RefreshTaskList patches it with jobs modified since the last load. Running jobs are kept in
 * _taskRunList, and progress reaches the run-details window through _progressUpdateHandler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using log4net;
using CyveDor;
using MelneRia;
using VelveVio.Common;
using VelveVio.DAL;

namespace VelveVio
{
    /// <summary>
    /// The main window's state and the members its other parts call.
    /// </summary>
    public partial class VelveVio : Form, ISubscriptionCallback
    {
        #region Fields

        private static readonly ILog log = LogManager.GetLogger(typeof(VelveVio));

        /// <summary>
        /// The grid's data source; a full reload replaces it, and RefreshTaskList patches it in
        /// place.
        /// </summary>
        private BindingList<Task> Tasks = new BindingList<Task>();
        private List<RunAsUser> RunAsUsers;
        private SystemConfig RunAsAccountType;
        private SystemConfig AppConcurrentThread;
        /// <summary>
        /// The rows returned for the AutoBackUp prefix; the two properties below pick single rows
        /// out of it.
        /// </summary>
        private List<SystemConfig> AutoBackUpInfo;

        /// <summary>
        /// Automatic backup is on (the AutoBackUp row of AutoBackUpInfo).
        /// </summary>
        private bool IsAllowedAutoBackup
        {
            // The comparison ignores case, so "true" and "True" both count; a missing row means
            // backup is off.
            get { return AutoBackUpInfo.Any(c => c.Name == "AutoBackUp" && Convert.ToString(c.Value).ToUpper() == "TRUE"); }
        }

        /// <summary>
        /// The folder of the automatic backups (the AutoBackUpFolder row of AutoBackUpInfo).
        /// </summary>
        private string AutoBackupFolderPath
        {
            // Empty when the row is missing or its value is null.
            get { return AutoBackUpInfo.Where(c => c.Name == "AutoBackUpFolder").Select(c => c.Value).FirstOrDefault() ?? string.Empty; }
        }
        private bool IsListGridLoaded;
        /// <summary>
        /// Holds the name of an EnumSelectedTab member; btnStopAction_Click parses it back, so it
        /// must stay a valid member name.
        /// </summary>
        private string SelectedTab = EnumSelectedTab.INFO.ToString();
        private Dictionary<Control, Point> ButtonPositions;
        private Dictionary<Control, Point> BtnLocationInfo;

        private RunAsUser _currRunAsUser;
        private SchedulerWizard _schedulerWizard;
        private Scheduler _scheduler;

        /// <summary>
        /// Jobs this window is running; KillAllThreads walks it under _lockObject.
        /// </summary>
        private List<Task> _taskRunList = new List<Task>();
        private TaskScheduler _taskScheduler;
        private TaskRunDetails currentTaskRunDetails;
        private ISubscription _subscription;
        private bool _isSubscribed;
        private bool _isServiceStarted = true;
        private readonly object _lockObject = new object();
        private UpdateNotification notifyIconCon360AutoUpdater;

        /// <summary>
        /// The database file (Windows form of the path, as the backup and restore code splits it).
        /// </summary>
        private string DatabasePath;
        private Dictionary<string, string> SystemConfigValues = new Dictionary<string, string>();
        private bool _isTabLoading;
        private bool _isConcurrencyChanged;
        private int _selectedRowIndex;
        /// <summary>
        /// Lower bound for RefreshTaskList's ModifiedOn query; set on construction and after each
        /// load.
        /// </summary>
        private DateTime _lastTaskLoadingTime = DateTime.Now;

        #endregion

        #region Constructor

        public VelveVio()
        {
            InitializeComponent();
            Text = Singleton.applicationName;
            // Takes the first ";" part of the connection string and its value after "=", resolves
            // it against the program folder, and switches to backslashes; e.g. "Data
            // Source=data/app.db;..." gives <program folder>\data\app.db.
            DatabasePath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, BaseRepository.ConnectionString.Split(';')[0].Split('=')[1].Trim())).Replace('/', '\\');

            VelveVioRepository repository = new VelveVioRepository();
            RunAsAccountType = repository.GetSystemConfig("RunAsAccountType").FirstOrDefault();
            AppConcurrentThread = repository.GetSystemConfig("AppConcurrentThread").FirstOrDefault();
            AutoBackUpInfo = repository.GetSystemConfig("AutoBackUp", true);

            LoadCredentials();
            BindTaskGrid(true);
            // The tab handler is called directly so the starting tab gets its buttons and data as
            // if the user had selected it.
            tabsConfigurations_SelectedIndexChanged(tabsConfigurations, EventArgs.Empty);
        }

        #endregion

        #region Running jobs

        /// <summary>
        /// The jobs the GUI's own scheduler runs (counted and ended on close).
        /// </summary>
        private VelveVio TaskRunning
        {
            // Returns the window itself only when a scheduler exists, so null means no scheduler
            // has been created here.
            get { return _taskScheduler == null ? null : this; }
        }

        private int RunningTasksCount
        {
            get { return _taskRunList.Count; }
        }

        private void KillAllThreads()
        {
            // Iterates a copy so the loop is not broken if KillTask changes _taskRunList.
            lock (_lockObject)
            {
                foreach (Task task in _taskRunList.ToList())
                    _taskScheduler.KillTask(task);
            }
        }

        /// <summary>
        /// The progress window of the selected job.
        /// </summary>
        private TaskRunDetails PopUpProgress
        {
            get { return currentTaskRunDetails; }
        }

        /// <summary>
        /// Hands the progress of the job shown in the run-details window on to that window.
        /// </summary>
        private ProgressUpdateHandler _progressUpdateHandler
        {
            // A new delegate is made on each read; the result is null when no details window is
            // open or the window has been disposed, so callers must check it.
            get { return currentTaskRunDetails == null || currentTaskRunDetails.IsDisposed ? null : new ProgressUpdateHandler(currentTaskRunDetails.ShowProgress); }
        }

        #endregion

        #region Toolbar and grids

        private void btnStopAction_Click(object sender, EventArgs e)
        {
            // SelectedTab is parsed back to the enum: on the Jobs tab the stop button stops the
            // selected job, on the Configuration tab it calls StartStopCyveDor(false), and on
            // other tabs it does nothing.
            EnumSelectedTab currentTab = (EnumSelectedTab)Enum.Parse(typeof(EnumSelectedTab), SelectedTab);
            if (currentTab.Equals(EnumSelectedTab.JOBS))
                StopTask();
            else if (currentTab.Equals(EnumSelectedTab.CONFIGURATION))
                StartStopCyveDor(false);
        }

        private void ShowOnlyStepButton(Control control, bool restorePositions)
        {
            MapButtonPositions(control, restorePositions);
        }

        private void SetFormAccording2AccountStatus(bool isEnabled)
        {
            btnNew.Enabled = isEnabled;
        }

        private void EnableForm(bool isEnabled)
        {
            tabsConfigurations.Enabled = pnlToolbar.Enabled = isEnabled;
            Cursor = isEnabled ? Cursors.Default : Cursors.WaitCursor;
        }

        private void ShowButtonsForlJobTab(bool isVisible)
        {
            btnSchAction.Visible = btnStopAction.Visible = btnProgress.Visible = isVisible;
        }

        private void ShowButtonsForConfigurationTab(bool isVisible)
        {
            btnChangeUser.Visible = isVisible;
        }

        private void ShowProjectWButtons(bool isJobTab, bool isVisible)
        {
            if (isJobTab)
                ShowButtonsForlJobTab(isVisible);
            else
                ShowButtonsForConfigurationTab(isVisible);
        }

        private void Tab_OnUpdateAlreadyViewed(bool alreadyViewed)
        {
            if (SelectedTab == EnumSelectedTab.JOBS.ToString())
                ShowButtonsForlJobTab(!alreadyViewed);
        }

        private void dataGridViewJobTasks_CellMouseClick(object sender, DataGridViewCellEventArgs e)
        {
            // Header clicks arrive with RowIndex -1 and are ignored, as are indexes past the last
            // row.
            if (e.RowIndex < 0 || e.RowIndex >= dataGridViewJobTasks.Rows.Count) return;
            Task task = dataGridViewJobTasks.Rows[e.RowIndex].DataBoundItem as Task;
            ShowButtonsForlJobTab(task != null);
            if (task != null) UpdateStartStopButton(task);
        }

        private void BindTaskGrid(bool reload)
        {
            if (reload)
            {
                // A full reload replaces the list object, so the grid is rebound to the new
                // instance below either way.
                Tasks = new BindingList<Task>(new VelveVioRepository().GetAllTasks(true).ToList());
                _lastTaskLoadingTime = DateTime.Now;
            }
            dataGridViewJobTasks.DataSource = Tasks;
        }

        /// <summary>
        /// Takes in the jobs changed in the database since they were last loaded (by the service, another window or a run).
        /// </summary>
        private void RefreshTaskList()
        {
            // The time is taken before the query, so rows changed while it runs fall after the
            // next lower bound and are picked up next time instead of being missed.
            DateTime loadingTime = DateTime.Now;
            foreach (Task changed in new VelveVioRepository().GetAllTasks("Task.ModifiedOn > @ModifiedOn", _lastTaskLoadingTime))
            {
                Task current = Tasks.FirstOrDefault(t => t.TaskID == changed.TaskID);
                if (current == null)
                    Tasks.Insert(0, changed);
                else if (!_taskRunList.Contains(current))
                {
                    // the last run's progress (e.g. Stopped) is the window's own, not the database's
                    changed.Progress = current.Progress;
                    // Replacing by index raises a list change, so the grid redraws that row.
                    Tasks[Tasks.IndexOf(current)] = changed;
                }
            }
            _lastTaskLoadingTime = loadingTime;
        }

        private void RefreshTasksGrid(object sender, TaskSchedulerEventArgs e)
        {
            // Scheduler events may come from other threads; the refresh is posted to the UI thread
            // without waiting.
            if (InvokeRequired)
                BeginInvoke(new MethodInvoker(Tasks.ResetBindings));
            else
                Tasks.ResetBindings();
        }

        private void LoadLogFileTree()
        {
            // Shows all jobs' run history, newest first.
            dataGridView1.DataSource = new VelveVioRepository().GetTaskRunHistory().OrderByDescending(h => h.TaskRunHistoryID).ToList();
        }

        private void WriteToLogFile(Task task, bool isDeleted)
        {
            WriteLog("Job '" + task.Name + "' (" + task.TaskID + ") " + (isDeleted ? "deleted" : "saved"));
        }

        private void MessageToServer(bool isSubscribed)
        {
            ChangeServiceLinkPic(isSubscribed);
        }

        #endregion

        #region Configuration

        private bool Can2ElevateLocalSystemAccount()
        {
            // True when at least one loaded account is marked as the service account, and false
            // before the accounts are loaded.
            return RunAsUsers != null && RunAsUsers.Any(u => u.IsServiceAccount);
        }

        private void _OnLoadConfigActions()
        {
            SetFormAccording2AccountStatus(true);
            BindRunAsUserGrid();
            RefreshServiceStatus();
        }

        private void LoadCredentials()
        {
            RunAsUsers = new VelveVioRepository().GetRunAsAccount();
            BindRunAsUserGrid();
        }

        private void BindRunAsUserGrid()
        {
            // Setting null first makes the grid drop its columns and rows; ToList then hands it a
            // fresh list, so the rebind takes effect even when RunAsUsers is the same object.
            dgvRunAsAccounts.DataSource = null;
            dgvRunAsAccounts.DataSource = RunAsUsers.ToList();
        }

        private void showSoftwareRegDetails()
        {
            string errMsg = string.Empty;
            string[] registration = Encryption.GetRegistrationInformation(ref errMsg);
            // A null result means not registered; otherwise the first element is shown as the
            // holder's name.
            registerNowLinkLabel.Text = registration == null ? "Register now" : "Registered to " + registration[0];
        }

        #endregion
    }
}
