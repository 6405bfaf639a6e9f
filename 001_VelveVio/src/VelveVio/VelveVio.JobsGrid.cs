/*
 * Keeps the job grid of the main form in step with the job scheduler and the background service.
 * Progress and job-list callbacks can arrive on other threads, so they are moved onto the UI
 * thread before they change the bound Tasks list. Only the tasks whose values changed cause the
 * grid to rebind. Cell formatting picks the status icon, the tooltip and the hidden placeholder
 * dates for each row. Grid actions stop a job, duplicate it, open its log or show a context menu.
 * Subscribe registers the form with the publishing service and reports the outcome back to the
 * server.
 */
using System;
using System.Linq;
using System.Threading;
using System.Data;
using System.Security;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceModel;
using System.Timers;
using System.Configuration;
using System.ServiceProcess;
using System.Management;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Contexts;
using System.ComponentModel;
using System.Collections.Concurrent;

using CyveDor;

using VelveVio.Common;
using VelveVio.BlockCopyEngine;
using VelveVio.BlockCopyEngine.RemotableObjects;
using VelveVio.DAL;
using static VelveVio.DAL.Enums;
using ProgressBarStyle = ProgressControls.ProgressBarStyle;

using MelneRia;

namespace VelveVio
{
  public partial class VelveVio : Form, ISubscriptionCallback
  {
    #region Events
    /// <summary>
    /// Service callback event used for when the task list has been updated or new 
    /// jobs have been added or existing jobs changed.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnJobListChanged(object sender, EventArgs e)
    {
      // The rebind is wrapped in a delegate so the same code can run directly or be marshalled to
      // the UI thread. ResetBindings raises a list reset, and the bound grid then redraws every
      // row.
      MethodInvoker methodInvoker = () =>
      {
        Tasks.ResetBindings();
      };

      // Callbacks can come from a service thread. Invoke blocks the caller until the UI thread has
      // rebound the grid.
      if (InvokeRequired)
      {
        Invoke(methodInvoker);
      }
      else
      {
        methodInvoker();
      }
    }
    
    /// <summary>
    /// Service callback method used for progress updates when a file is being copied
    /// by a copy job.
    /// </summary>
    /// <param name="args"></param>
    private void OnProgressChanged(FileCopyArg args)
    {
      try
      {
        if (this.InvokeRequired)
        {
          // BeginInvoke queues this same method on the UI thread without waiting. The return stops
          // the background pass from touching any controls.
          this.BeginInvoke(new ProgressUpdateHandler(OnProgressChanged), new object[] { args });
          return;
        }
        if (args != null)
        {
          // An update is applied when it comes from a logged-in-user run, or when the task is not
          // in _taskRunList. A task that is in _taskRunList ignores updates that arrive through
          // the service.
          if (args.taskExecutionWay == TaskExecutionWay.LoggedInUser || (this._taskRunList == null || this._taskRunList.FirstOrDefault(t => t.TaskID == args.taskID)==null))
          {
            // Updates that come from the service are dropped while linkDownPictureBox.Tag holds
            // "linkDown".
            if(!(args.taskExecutionWay==TaskExecutionWay.OnService && Convert.ToString(this.linkDownPictureBox.Tag)=="linkDown"))
            { 
            Task currentTask = Tasks.Where(t => t.TaskID == args.taskID).FirstOrDefault();
            if (currentTask != null)
            {
              // The changed flag decides whether the whole grid is rebound, so repeated identical
              // updates do not redraw it.
              bool changed = false;
              if (args.startTime != DateTime.MinValue)
              {
                //when there's only binary status update, then this value will be DateTime.MinValue. better not to update start time coz its
                //going to screw up gridview sorting.
                if (currentTask.LastRun != args.startTime)
                {
                  currentTask.LastRun = args.startTime;
                  changed = true;
                }
              }
              // A set nextTriggerdate marks a schedule update. Otherwise the argument carries
              // progress, stored as "progress;status": progress 42 with status "Copying" gives
              // "42;Copying".
              if (args.nextTriggerdate != DateTime.MinValue)
              {
                if (!changed)
                  changed = currentTask.NextRunSchedule != args.nextTriggerdate;
                currentTask.NextRunSchedule = args.nextTriggerdate;
              }
              else
              {
                if (!changed) changed = currentTask.Progress != args.progress.ToString() + ";" + args.status;
                currentTask.Progress = args.progress.ToString() + ";" + args.status;
              }

              if (changed) Tasks.ResetBindings();

              //Update the progress of the current task on UI, if this is the running task.
              if (this._progressUpdateHandler != null && currentTaskRunDetails != null && currentTaskRunDetails.CurrentTask != null && currentTaskRunDetails.CurrentTask.TaskID == args.taskID && args.startTime != DateTime.MinValue)
              {
                // The handler is forwarded only for the task held in currentTaskRunDetails, and
                // only when startTime is set. Status-only updates therefore never reach it.
                _progressUpdateHandler(args);
              }
            }
          }
          }
        }
      }
      catch(Exception ex)
      {
        // Errors are logged and not rethrown, so a failed update leaves the grid as it was.
        WriteLog("OnProgressChanged()", ex);
      }
    }

    /// <summary>
    /// The UI update method that triggers when TabSwitch is clicked.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnTabSwitched(object sender, EventArgs e)
    {
      // The already-viewed state is first cleared and then recomputed in the finally block, after
      // the tab-specific work.
      Tab_OnUpdateAlreadyViewed(false);

      try
      {
        // Enum.Parse throws on a SelectedTab name it does not know. The exception is caught, and
        // the finally block still runs.
        var tab = (EnumSelectedTab)Enum.Parse(typeof(EnumSelectedTab), SelectedTab);

        if (tab.Equals(EnumSelectedTab.JOBS))
        {
        }
        else if (tab.Equals(EnumSelectedTab.CONFIGURATION))
        {
          ToolbarConfigurationItemOnClick(true);
        }
      }
      catch (Exception exception)
      {
      }
      finally
      {
        // true is passed only when no task row is selected.
        bool displayWButtons = Tasks.Where(p => p.IsSelected).ToList().Count > 0;
        Tab_OnUpdateAlreadyViewed(displayWButtons ? false : true);
      }
    }

    private void ToolbarCheckBoxItemOnClick()
    {
      // Both toolbar handlers share ShowProjectWButtons and differ only in the first flag.
      ShowProjectWButtons(true, true);
    }

    private void ToolbarConfigurationItemOnClick(bool display = true)
    {
      ShowProjectWButtons(false, display);
    }

    private void StopTask()
    {
      // Without a current row there is nothing to stop.
      if (this.dataGridViewJobTasks.CurrentRow != null)
      {
        Task task = this.dataGridViewJobTasks.CurrentRow.DataBoundItem as Task;
        // The run-list lookup tells a job running in this process apart from one that is only
        // flagged elsewhere.
        Task currentTask = this._taskRunList.Where(t => t.TaskID == task.TaskID).FirstOrDefault();

        if (this._taskScheduler != null && currentTask!= null)
        {
          // KillTask runs only when a scheduler exists and the task is in the run list. The grid's
          // progress is then reset to 0 with an empty status.
          this._taskScheduler.KillTask(task);
          SendProgressUpdate(task, 0,"");
        }

        if (currentTask == null)
        {
          // When the task is not in the run list, only a pending RunNow request in the database is
          // cleared.
          new VelveVioRepository().RunQuery(@"Update Task Set ModifiedOn=GetDate(),RunNow=0 Where RunNow=1 and taskid = " + task.TaskID);
        }
        
        // The run history is read to find the newest run of this task, the one with the highest
        // TaskRunHistoryID.
        List<TaskRunHistory> lstHistory = new VelveVioRepository().GetTaskRunHistory();

        if (lstHistory != null && lstHistory.Count > 0)
        {
          TaskRunHistory latestTaskRunHistory = lstHistory.Where(t => t.TaskID == task.TaskID).OrderByDescending(t => t.TaskRunHistoryID).FirstOrDefault();

          // A run counts as unfinished when StartTime equals EndTime or EndTime is MinValue and
          // its status is neither "Successful" nor "Stopped". Only then is RunNow cleared and the
          // grid progress reset.
          if (latestTaskRunHistory != null && ((latestTaskRunHistory.StartTime == latestTaskRunHistory.EndTime || latestTaskRunHistory.EndTime==DateTime.MinValue) && latestTaskRunHistory.Status !="Successful") && latestTaskRunHistory.Status!="Stopped")
          {
            new VelveVioRepository().RunQuery(@"Update Task Set ModifiedOn=GetDate(),RunNow=0 Where Task.Taskid = " + task.TaskID);
            SendProgressUpdate(task, 0,"");
            System.Threading.Thread.Sleep(4000); //making sure that job stop also inserted tasksrunhistory
          }
        }

      }
    }

    private void DisplayLogFile(object sender, DataGridViewCellEventArgs e)
    {
      // The column is found by its name, so reordering the columns does not break the check.
      var column = this.dataGridViewJobTasks.Columns["LogFile"].Index;

      // RowIndex -1 is the header row and is ignored.
      if (e.ColumnIndex == column && e.RowIndex >= 0)
      {
        if (this.dataGridViewJobTasks.Rows[e.RowIndex].Cells[e.ColumnIndex] is DataGridViewLinkCell)
        {
          string filePath = this.dataGridViewJobTasks.Rows[e.RowIndex].Cells[e.ColumnIndex].Value as string;

          if (File.Exists(filePath))
          {
            // The log path is opened with the shell's default handler for its file type, but only
            // if the file exists.
            Process.Start(filePath);
          }
        }
      }
    }

    /// <summary>
    /// Loaded with DataGridView.CellFormatting, also is page specific
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void SetIconMessageInGridView(object sender, DataGridViewCellFormattingEventArgs e)
    {
      // Column 8 is blanked when the column 1 tooltip, set by the column 1 branch below, reads
      // Disabled or Manual.
      if (e.ColumnIndex == 8)
      {
        var cell = dataGridViewJobTasks.Rows[e.RowIndex].Cells[1];
        if (cell.ToolTipText == "Disabled" || cell.ToolTipText == "Manual")
        {
          e.Value = "";
        }
      }

      // Placeholder dates are hidden by matching text. In a culture that prints "1/1/0001 12:00:00
      // AM", the value contains "1/0001 " and is shown empty. The same goes for year 9999.
      if (Convert.ToString(dataGridViewJobTasks[e.ColumnIndex, e.RowIndex].Value).Contains("1/0001 ") || Convert.ToString(dataGridViewJobTasks[e.ColumnIndex, e.RowIndex].Value).Contains("/9999 "))
      {
        e.Value = null;
      }
      else
      {

        if (e.ColumnIndex == 2)
        {
          // The grid's row index is used directly as an index into the bound list.
          BindingList<Task> bindingList = (BindingList<Task>)dataGridViewJobTasks.DataSource;
          if (bindingList != null && bindingList.Count > 0)
          {
            Task task = bindingList[e.RowIndex];
            if (task != null) //email notification status
            {
              var cell = dataGridViewJobTasks.Rows[e.RowIndex].Cells[e.ColumnIndex];
              // Column 2 only gets a tooltip that reflects IsMailActive.
              if (!task.IsMailActive)
                cell.ToolTipText = "No email notification set";
              else
                cell.ToolTipText = "Email notification set";
            }
          }
        }
        else if (e.ColumnIndex == 1)
        {
          BindingList<Task> bindingList = (BindingList<Task>)dataGridViewJobTasks.DataSource;
          if (bindingList != null && bindingList.Count > 0)
          {
            Task task = bindingList[e.RowIndex];
            if (task != null)
            {
              var cell = dataGridViewJobTasks.Rows[e.RowIndex].Cells[e.ColumnIndex];

              // Any JobStatus other than TASK_STOP shows the disabled icon. TASK_STOP starts as
              // manual, and the branch below may refine it.
              if (task.JobStatus != JobStatus.TASK_STOP)
              {
                e.Value = App.ImageResources.disabled;
                cell.ToolTipText = "Disabled";
              }
              else
              {
                e.Value = App.ImageResources.manual;
                cell.ToolTipText = "Manual";
                
                if (_taskRunList.Where(p=>p.TaskID == task.TaskID).FirstOrDefault()==null)
                { 
                  //if task is not running then only do following calculations

                  if (!task.RunManual)
                  {
                    // For a count-limited recurrence (RecurType "1") that is not yet used up, the
                    // recurrence is reloaded while column 8 still shows a placeholder date. The
                    // checks below then use a fresh completed count. For example, a condition of
                    // "5" with 3 completed triggers the reload.
                    if (task.RecurrenceScheduled && task.TaskRecurrence != null && task.TaskRecurrence.RecurType == "1" && Convert.ToInt16(task.TaskRecurrence.RecurTypeCondition) > task.TaskRecurrence.RecurrenceCompleted &&
                        (dataGridViewJobTasks[8, e.RowIndex].Value.ToString().Contains("1/0001 ") || dataGridViewJobTasks[8, e.RowIndex].Value.ToString().Contains("/9999 ")))
                    {
                      task.TaskRecurrence = new VelveVioRepository().GetTaskRecurrence(task.TaskID);
                    }

                    // A one-off job whose start time has passed is shown as complete.
                    if (!task.RecurrenceScheduled && task.StartDateTime <= DateTime.Now)
                    {
                      e.Value = App.ImageResources.taskOver;
                      cell.ToolTipText = "Job Complete";
                    }
                    else if (task.RecurrenceScheduled && task.TaskRecurrence == null)
                    {
                      e.Value = App.ImageResources.noRecurrenceFound;
                      cell.ToolTipText = "No Recurrence Defined";
                    }
                    else if (task.RecurrenceScheduled && task.TaskRecurrence != null && task.TaskRecurrence.RecurType == "1" && Convert.ToInt16(task.TaskRecurrence.RecurTypeCondition) <= task.TaskRecurrence.RecurrenceCompleted)
                    {
                      // The run limit has been reached. With a condition of "5" and 5 runs
                      // completed, the job shows as complete.
                      e.Value = App.ImageResources.taskOver;
                      cell.ToolTipText = "Job Complete";
                    }
                    else
                    {
                      if (task.Status)
                      {
                        //if status = true means run on system account (Windows Service) everytime even if user logs in /out.
                        e.Value = App.ImageResources.serviceRecurrence;
                        cell.ToolTipText = "Scheduled on Service";
                      }
                      else
                      {
                        e.Value = App.ImageResources.loggedinuserRecurrence;
                        cell.ToolTipText = "Scheduled as LoggedIn User";
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Sends a progress update for the given task to the UI.
    /// </summary>
    private void SendProgressUpdate(
        Task task, int progress, string status)
    {
      // Tagging the argument as LoggedInUser lets it pass the first filter in OnProgressChanged,
      // whatever the contents of _taskRunList.
      OnProgressChanged(new FileCopyArg(TaskExecutionWay.LoggedInUser)
      {
        taskID = task.TaskID,
        progress = progress,
        status = status
      });
    }

    /// <summary>
    /// Tries the base name first, then the base plus 1, 2 and so on. If "Copy of A" and "Copy of
    /// A1" exist, it returns "Copy of A2". An empty or null grid source returns the name unchanged.
    /// </summary>
    private string GenerateNewNameForDuplicate(string taskName)
    {
      BindingList<Task> tasks = (BindingList<Task>)this.dataGridViewJobTasks.DataSource;

      if (tasks != null && tasks.Count > 0)
      {
        Task task = null;
        int i = 1;
        string newName = taskName;

        while (true)
        {
          // The lambda reads newName at each pass, so every new suffix is checked against the
          // whole list.
          task = tasks.Where(t => t.Name == newName).FirstOrDefault();

          if (task == null)
            return newName;

          newName = taskName + i.ToString();
          i++;
        }
      }

      return taskName;
    }


    /// <summary>
    /// Duplicate a task by reading it, cloning it, and giving it a new task ID.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void bt_Duplicate_Click(object sender, EventArgs e)
    {
      if (this.dataGridViewJobTasks.SelectedRows.Count > 0)
      {
        //Set the task for editing...
        int tskId = (int)this.dataGridViewJobTasks.SelectedRows[0].Cells["ID"].Value;

        //Reads a task from the data-store.
        Task task = (Task)(this.dataGridViewJobTasks.SelectedRows[0].DataBoundItem as Task).Clone();

        // IsNew, together with TaskID -1, makes SaveTask insert a new row instead of updating the
        // source job.
        task.IsNew = true;
        task.IsModified = false;

        // The name is made unique against the names in the grid.
        task.Name = GenerateNewNameForDuplicate("Copy of " + task.Name);
        task.JobStatus = 1;

        //Save the task under the new id. This should generate a new task in the data-store.
        task.TaskID = -1;

        string message = string.Empty;
        // Run-time state is cleared so the copy does not share the thread, progress or file
        // operation of the source task.
        task.TaskThread = null;
        task.Progress = "";
        task.FileOperation = null;

        if (task.TaskRecurrence != null)
        {
          // The recurrence gets the same new-row markers as the task.
          task.TaskRecurrence.RecurrenceID = -1;
          task.TaskRecurrence.IsNew = true;
          task.TaskRecurrence.IsModified = false;
        }

        // saves the copy's recurrence as a new row too (not over the original's)
        bool isSaved = new VelveVioRepository().SaveTask(ref message, task);
        // On a failed save the message is shown and nothing reaches the scheduler or the log.
        if (!isSaved)
        {
          MessageBox.Show(message, Singleton.applicationName + "-Duplicate Job");
          return;
        }
        // After the insert the copy is treated as an existing task.
        task.IsNew = false;

        // The copy goes through the same saved-handler path that the scheduler wizard uses.
        SchArg args = new SchArg();
        args.Task = task;

        //tell scheduler about edit
        _schedulerWizard_Saved(sender, args);

        //tell other guis about edit
        WriteToLogFile(task, false);

      }
    }

    private void ConfigurationGrid_OnMouseRightClick(object sender, MouseEventArgs e)
    {
      if (e.Button == MouseButtons.Right)
      {
        // HitTest maps the click point to a cell. Clicks on headers or empty space give RowIndex
        // -1 and show no menu.
        DataGridView.HitTestInfo hit = dataGridViewJobTasks.HitTest(e.X, e.Y);

        if (hit.RowIndex >= 0)
        {
          this.dataGridViewJobTasks.ClearSelection();
          this.dataGridViewJobTasks.Rows[hit.RowIndex].Selected = true;
          // Setting CurrentCell makes CurrentRow match the selection, and StopTask reads
          // CurrentRow.
          this.dataGridViewJobTasks.CurrentCell = this.dataGridViewJobTasks.Rows[hit.RowIndex].Cells[1];

          int selectedTaskId = (int)this.dataGridViewJobTasks.SelectedRows[0].Cells["ID"].Value;

          Task task = (this.dataGridViewJobTasks.SelectedRows[0].DataBoundItem as Task);

          // Menu items depend on state. Item 3 shows for any status other than TASK_STOP, and
          // items 1, 2 and 4 show only for TASK_STOP.
          this.cms_ConfigurationGrid.Items[3].Visible = task.JobStatus == JobStatus.TASK_STOP ? false : true;
          this.cms_ConfigurationGrid.Items[4].Visible = task.JobStatus == JobStatus.TASK_STOP ? true : false;
          this.cms_ConfigurationGrid.Items[1].Visible = task.JobStatus == JobStatus.TASK_STOP ? true : false;
          this.cms_ConfigurationGrid.Items[2].Visible = task.JobStatus == JobStatus.TASK_STOP ? true : false;

          this.cms_ConfigurationGrid.Items[5].Visible = task != null ?  true : false;

          this.cms_ConfigurationGrid.Show(dataGridViewJobTasks, e.Location);
        }
      }
    }

    #endregion

    #region Service
    public void Subscribe( string subscriberKey = "")
    {
      // The lock serializes subscribe attempts so _isSubscribed and the server report stay
      // consistent.
      lock (this._lockObject)
      {
        try
        {
          // With no key given, the key falls back to the PublishingKey app setting.
          if (string.IsNullOrEmpty(subscriberKey))
            subscriberKey = Convert.ToString(ConfigurationManager.AppSettings["PublishingKey"]);

          // Without a key nothing is subscribed and _isSubscribed keeps its previous value. The
          // finally block still reports it.
          if (!string.IsNullOrEmpty(subscriberKey))
          {
            // SubscribeToMessageQueue runs before _subscription is checked.
            this.SubscribeToMessageQueue();
            if (this._subscription != null)
            {
              this._subscription.Subscribe(subscriberKey);
            }

            // The flag is set whenever a key is present and no exception occurred, even if
            // _subscription is null.
            this._isSubscribed = true;
          }
        }
        catch (CommunicationException comEx)
        {
          // A communication failure and any other exception both leave the form marked as
          // unsubscribed.
          this._isSubscribed = false;
          this.WriteLog("VelveVio:Subscribe() - " + comEx.Message, null);
        }
        catch (Exception ex)
        {
          this._isSubscribed = false;
          this.WriteLog("VelveVio:Subscribe() - " + ex.Message, null);
        }
        finally
        {
          // Every call reports the final subscription state to the server, whether it succeeded or
          // failed.
          this.MessageToServer(this._isSubscribed);
        }
      }
    }
    #endregion
  }
}
