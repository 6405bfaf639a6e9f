/*
 * Shows one job's current progress and its past runs. The caller must set CurrentTask before the
 * form loads. On Load, the job's stored Progress text is split into a percentage and an activity
 * line, and the run history is filtered to that job, newest first. While a run goes on, the main
 * window forwards updates through ShowProgress, which may be called from a worker thread, and
 * KillAllThreads closes the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MelneRia;
using VelveVio.Common;
using VelveVio.DAL;

namespace VelveVio
{
    /// <summary>
    /// Run details of one job: its live progress (fed by the main window) and its run history.
    /// </summary>
    public class TaskRunDetails : Form
    {
        private Label lblTask;
        private ProgressBar progressBar;
        private Label lblActivity;
        private DataGridView dgvHistory;

        public TaskRunDetails()
        {
            lblTask = new Label() { Dock = DockStyle.Top, Height = 24 };
            progressBar = new ProgressBar() { Dock = DockStyle.Top, Height = 22 };
            lblActivity = new Label() { Dock = DockStyle.Top, Height = 40 };
            dgvHistory = new DataGridView() { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
            // Docked controls are added in reverse of their visual order: the control added last
            // docks first, so lblTask sits at the very top and the grid fills what is left.
            Controls.Add(dgvHistory);
            Controls.Add(lblActivity);
            Controls.Add(progressBar);
            Controls.Add(lblTask);
            ClientSize = new System.Drawing.Size(640, 360);
            StartPosition = FormStartPosition.CenterParent;
            Text = Singleton.applicationName + " - Run Details";
            Load += TaskRunDetails_Load;
        }

        /// <summary>
        /// The job whose details are shown.
        /// </summary>
        public Task CurrentTask { get; set; }

        private void TaskRunDetails_Load(object sender, EventArgs e)
        {
            lblTask.Text = CurrentTask.Name + ": " + CurrentTask.Source + " -> " + CurrentTask.Destination;
            // Progress is read as "percent;activity", e.g. "45;Copying" gives a 45% bar and the
            // text "Copying"; without a leading number the bar keeps its value.
            string[] progress = Convert.ToString(CurrentTask.Progress).Split(';');
            int percent;
            // The value is clamped to 0–100 because ProgressBar.Value throws outside its Minimum
            // and Maximum.
            if (int.TryParse(progress[0], out percent)) progressBar.Value = Math.Max(0, Math.Min(100, percent));
            lblActivity.Text = progress.Length > 1 ? progress[1] : string.Empty;
            dgvHistory.DataSource = new VelveVioRepository().GetTaskRunHistory()
                .Where(h => h.TaskID == CurrentTask.TaskID).OrderByDescending(h => h.TaskRunHistoryID)
                .Select(h => new { h.StartTime, h.EndTime, h.Status, h.Error }).ToList();
        }

        /// <summary>
        /// Shows a progress update of the current job.
        /// </summary>
        public void ShowProgress(FileCopyArg arg)
        {
            if (InvokeRequired)
            {
                // When called from a copy thread, the update is posted to the UI thread without
                // waiting, since controls may be touched only on the thread that created them.
                BeginInvoke(new Action<FileCopyArg>(ShowProgress), arg);
                return;
            }
            progressBar.Value = Math.Max(0, Math.Min(100, arg.progress));
            lblActivity.Text = arg.status + Environment.NewLine + arg.lastFileProcessed;
        }

        /// <summary>
        /// Stops showing progress; the window closes.
        /// </summary>
        public void KillAllThreads()
        {
            // Close is posted to the UI thread; before the window has a handle nothing is done,
            // because BeginInvoke needs one.
            if (IsHandleCreated) BeginInvoke(new MethodInvoker(Close));
        }
    }
}
