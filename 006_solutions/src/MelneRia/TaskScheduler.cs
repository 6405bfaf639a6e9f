using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using log4net;
using MelneRia.Helper;
using VelveVio.Common;
using VelveVio.DAL;
using static VelveVio.DAL.Enums;

namespace MelneRia
{
    /// <summary>
    /// Runs the jobs of the database on their schedule. The service's scheduler (OnService) runs the jobs
    /// set to run on the service (Task.Status true), the GUI's (LoggedInUser) those set to run as the
    /// logged-in user. It polls the jobs changed since its last look (Task.ModifiedOn), keeps one
    /// <see cref="TriggerItem"/> a job, runs each due job (or one asked for with RunNow) through
    /// <see cref="TaskRun"/> on its own thread, at most AppConcurrentThread at a time.
    /// </summary>
    /// <remarks>
    /// Recurrence row (as the Recurrence dialog writes it): Recur = <see cref="Recur"/>; Interval = every N days/weeks/months/years;
    /// RecurValue = the <see cref="WeekDays"/> of a weekly recurrence; RecurStartDate = first day, whose day (and month, yearly)
    /// a monthly (yearly) recurrence keeps; StartTime = time of day of the run. RecurKey may ask for every week day
    /// (DailyRecurEveryWeekDay), another day of the month (RecurKeyValue) or the <see cref="DayOccurrence"/> (RecurKeyValue)
    /// of a <see cref="WeekDays"/> (RecurKeyValueCondition) (MonthlyRecurSpecificDay, YearlyRecurOnThe).
    /// </remarks>
    public class TaskScheduler
    {
        #region TaskScheduler Events
        public delegate void TaskSchedulerProgressEventHandler(object sender, TaskSchedulerEventArgs e);
        public event TaskSchedulerProgressEventHandler OnProgress;
        public event TaskSchedulerProgressEventHandler TaskCompleted;
        #endregion

        #region Private Class Members
        protected static readonly ILog log = LogManager.GetLogger(typeof(TaskScheduler));
        /// <summary>
        /// Timer period in milliseconds; the first tick runs as soon as the scheduler is enabled.
        /// </summary>
        const int PollInterval = 1000;

        /// <summary>
        /// RunNow marks a run asked for through the job's RunNow column. Scheduled marks a run
        /// queued by a due trigger. A run from CreateSchedulerItem has neither flag.
        /// </summary>
        class QueuedRun
        {
            public Task Task;
            public bool RunNow;
            public bool Scheduled;
        }

        readonly TaskExecutionWay _taskExecutionWay;
        readonly object _sync = new object();
        readonly Dictionary<int, Task> _tasks = new Dictionary<int, Task>();
        readonly Dictionary<int, TriggerItem> _triggers = new Dictionary<int, TriggerItem>();
        readonly Dictionary<int, Task> _running = new Dictionary<int, Task>();
        /// <summary>
        /// Holds the ModifiedOn of the RunNow request already taken for each job. A row read again,
        /// whether through the two-second margin or unchanged, does not queue a second run.
        /// </summary>
        readonly Dictionary<int, DateTime> _runNowServed = new Dictionary<int, DateTime>();
        /// <summary>
        /// Holds the running jobs that were started by RunNow. Clearing RunNow stops such a job,
        /// and its end resets the column.
        /// </summary>
        readonly HashSet<int> _runNow = new HashSet<int>();
        readonly List<QueuedRun> _queue = new List<QueuedRun>();
        Timer _timer;
        DateTime _lastTaskLoadingTime = DateTime.MinValue;
        /// <summary>
        /// Set to 1 while a Tick runs, so that a timer callback arriving meanwhile returns at once.
        /// </summary>
        int _ticking;
        #endregion

        #region Public Class Members
        public TaskScheduler(TaskExecutionWay taskExecutionWay)
        {
            _taskExecutionWay = taskExecutionWay;
        }

        /// <summary>
        /// Starts (true) or stops (false) looking for due jobs; running jobs go on.
        /// </summary>
        public bool Enabled
        {
            get { lock (_sync) return _timer != null; }
            set
            {
                lock (_sync)
                {
                    if (value == (_timer != null))
                        return;
                    if (value)
                    {
                        // Makes the first tick after enabling read every job again, since the
                        // dictionaries were cleared on disable.
                        _lastTaskLoadingTime = DateTime.MinValue;
                        _timer = new Timer(Tick, null, 0, PollInterval);
                    }
                    else
                    {
                        _timer.Dispose();
                        _timer = null;
                        _tasks.Clear();
                        _triggers.Clear();
                        // Only trigger runs are dropped; manual and RunNow runs stay queued, and
                        // running jobs go on.
                        _queue.RemoveAll(q => q.Scheduled);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the job now, whatever its schedule.
        /// </summary>
        public void CreateSchedulerItem(Task task)
        {
            lock (_sync)
            {
                // A job that is already running or queued is not queued again, and the request is
                // dropped.
                if (!_running.ContainsKey(task.TaskID) && !_queue.Any(q => q.Task.TaskID == task.TaskID))
                    _queue.Add(new QueuedRun { Task = task });
            }
            // Called outside the lock because it reads the database.
            StartQueued();
        }

        /// <summary>
        /// Stops the job if it runs here (its run history says Stopped); its schedule stays.
        /// </summary>
        public void KillTask(Task task)
        {
            Task running;
            lock (_sync)
            {
                _queue.RemoveAll(q => q.Task.TaskID == task.TaskID);
                if (!_running.TryGetValue(task.TaskID, out running))
                    return;
            }
            // Stop is called outside the lock. Queued runs of the job are dropped even when it is
            // not running.
            Stop(running);
        }
        #endregion

        #region Internal Methods
        void Tick(object state)
        {
            // A tick still running makes this one return without doing anything.
            if (Interlocked.Exchange(ref _ticking, 1) == 1)
                return;
            try
            {
                var events = new List<TaskSchedulerEventArgs>();
                var withdrawn = new List<Task>();
                // The time is taken before the read, so rows changed during the read are read
                // again on the next tick.
                DateTime loadTime = DateTime.Now;
                // Rows changed since the last look (a margin covers the database's rounding of GetDate())
                BindingList<Task> changed = _lastTaskLoadingTime == DateTime.MinValue ? new VelveVioRepository().GetAllTasks("", _lastTaskLoadingTime)
                    : new VelveVioRepository().GetAllTasks("Task.ModifiedOn >= @ModifiedOn", _lastTaskLoadingTime.AddSeconds(-2));
                lock (_sync)
                {
                    // Enabled may have been set to false during the read; the result is then
                    // dropped.
                    if (_timer == null)
                        return;
                    _lastTaskLoadingTime = loadTime;
                    // ToList is needed because Schedule changes _triggers inside the loop. Every
                    // trigger has its job in _tasks, since both are added and removed together.
                    foreach (TriggerItem item in _triggers.Values.Where(t => t.TriggerTime <= DateTime.Now).ToList())
                    {
                        Task task = _tasks[item.TaskID];
                        if (!_running.ContainsKey(task.TaskID) && !_queue.Any(q => q.Task.TaskID == task.TaskID))
                            _queue.Add(new QueuedRun { Task = task, Scheduled = true });
                        // The trigger time is already past, so this moves the trigger to the next
                        // run after now.
                        Schedule(task, events);
                    }
                    foreach (Task task in changed)
                        LoadTask(task, events, withdrawn);
                }
                // Stops and events run outside the lock, so handlers and stopping threads never
                // hold _sync.
                foreach (Task running in withdrawn)
                    Stop(running);
                foreach (var e in events)
                    Raise(OnProgress, e);
                StartQueued();
            }
            catch (Exception ex)
            {
                LogError("TaskScheduler.Tick()", ex);
            }
            finally
            {
                Interlocked.Exchange(ref _ticking, 0);
            }
        }

        /// <summary>
        /// Takes in a job read from the database: its trigger, a RunNow asked for or withdrawn.
        /// </summary>
        void LoadTask(Task task, List<TaskSchedulerEventArgs> events, List<Task> withdrawn)
        {
            int id = task.TaskID;
            // Status true belongs to the service's scheduler and false to the GUI's. A job of the
            // other side is dropped here, but a run of it already started goes on.
            if (task.Status != (_taskExecutionWay == TaskExecutionWay.OnService))
            {
                _tasks.Remove(id);
                _triggers.Remove(id);
                return;
            }
            _tasks[id] = task;
            bool isRunning = _running.ContainsKey(id);
            DateTime served;
            // A job running by RunNow whose row no longer asks for it is stopped.
            if (isRunning && _runNow.Contains(id) && !task.RunNow)
                withdrawn.Add(_running[id]);
            else if (task.RunNow && !(_runNowServed.TryGetValue(id, out served) && served == task.ModifiedOn))
            {
                _runNowServed[id] = task.ModifiedOn;
                if (!isRunning && !_queue.Any(q => q.Task.TaskID == id))
                    _queue.Add(new QueuedRun { Task = task, RunNow = true });
            }
            Schedule(task, events);
        }

        /// <summary>
        /// Sets the job's next trigger, stores it and tells the listeners.
        /// </summary>
        void Schedule(Task task, List<TaskSchedulerEventArgs> events)
        {
            int id = task.TaskID;
            DateTime next = NextTriggerTime(task, DateTime.Now);
            TriggerItem item;
            _triggers.TryGetValue(id, out item);
            // DateTime.MinValue means no run. The database is written only when a trigger was
            // removed, so repeated ticks do not write again.
            if (next == DateTime.MinValue)
            {
                if (_triggers.Remove(id))
                    new VelveVioRepository().UpdateTaskNextRunSchedule(id, next);
                return;
            }
            // An unchanged trigger causes no database write and no event.
            if (item != null && item.TriggerTime == next)
                return;
            // A new TriggerItem is made rather than the old one changed, so items already passed
            // to listeners keep their time.
            _triggers[id] = item = new TriggerItem(id, next);
            new VelveVioRepository().UpdateTaskNextRunSchedule(id, next);
            events.Add(new TaskSchedulerEventArgs(item, next)
            {
                FileCopyArg = new FileCopyArg(_taskExecutionWay) { taskID = id, nextTriggerdate = next }
            });
        }

        /// <summary>
        /// The first run of the job after the given time, or DateTime.MinValue for none.
        /// </summary>
        static DateTime NextTriggerTime(Task task, DateTime after)
        {
            DateTime next = VelveVioRepository.GetNextRunTimeforTask(task, false);
            TaskRecurrence r = task.TaskRecurrence;
            if (next == DateTime.MinValue)
                return DateTime.MinValue;
            // A job that does not recur runs only if its time is still to come. MaxValue also
            // means no run.
            if (!task.RecurrenceScheduled || r == null)
                return next != DateTime.MaxValue && next > after ? next : DateTime.MinValue;

            // The first day falls back to the job's StartDateTime when no recurrence start date is
            // set.
            DateTime endBy = DateTime.MaxValue, first = r.RecurStartDate == DateTime.MinValue ? task.StartDateTime : r.RecurStartDate;
            // The end date counts through its whole day: the limit becomes the next midnight.
            if (ToInt(r.RecurType, 0) == (int)RecurType.ENDBY && DateTime.TryParseExact(Convert.ToString(r.RecurTypeCondition), "MM-dd-yyyy",
                CultureInfo.InvariantCulture, DateTimeStyles.None, out endBy))
                endBy = endBy.StartOfNextDay();

            // An unreadable Recur counts as daily, and an unreadable RecurKey as 0.
            int recur = ToInt(r.Recur, (int)Recur.DAILY), key = ToInt(r.RecurKey, 0);
            // Interval is at least 1, so the modulo in IsRunDay never divides by zero.
            var daily = new TriggerDaily { IsEveryWeekDay = key == (int)RecurKey.DAILYRECUREVERYWEEKDAY, Interval = (ushort)Math.Max(1, r.Interval) };
            var calendar = new TriggerYearly { Interval = daily.Interval };
            // RecurValue is a comma list of day numbers with Sunday as 0. For example, "1,3" gives
            // Monday and Wednesday. Entries outside 0–6 are dropped; with none left, the first
            // day's weekday is used.
            foreach (int day in ToInts(r.RecurValue).Where(d => d >= 0 && d < 7).DefaultIfEmpty((int)first.DayOfWeek))
                calendar.WeekDay.DayOfWeek[day] = true;
            // A yearly recurrence keeps only the first day's month; the others allow every month.
            for (int m = 0; m < 12; m++)
                calendar.Month[m] = recur != (int)Recur.YEARLY || m == first.Month - 1;
            if (key == (int)RecurKey.MONTHLYRECURSPECIFICDAY || key == (int)RecurKey.YEARLYRECURONTHE)
            {
                // This clears the weekly days set above. WeekNumber 0–3 are the first to fourth
                // occurrence, and 4 is the last.
                calendar.WeekDay.DayOfWeek = new bool[7];
                calendar.WeekDay.WeekNumber[Math.Min(4, Math.Max(0, ToInt(r.RecurKeyValue, 0)))] = true;
                calendar.WeekDay.DayOfWeek[Math.Min(6, Math.Max(0, ToInt(r.RecurKeyValueCondition, 0)))] = true;
            }
            else
                calendar.DaysOfMonth[Math.Min(31, Math.Max(1, ToInt(r.RecurKeyValue, first.Day)))] = true;

            // Days are scanned from the later of the first day and today, up to the end date or
            // five years ahead. Finding none gives DateTime.MinValue.
            for (DateTime day = first.Date > after.Date ? first.Date : after.Date; day < endBy && day <= after.Date.AddYears(5); day = day.StartOfNextDay())
            {
                // Today counts only if its StartTime is still to come.
                if (IsRunDay(recur, day, first, daily, calendar) && day + r.StartTime.TimeOfDay > after)
                    return day + r.StartTime.TimeOfDay;
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Whether the recurrence runs the job on this day.
        /// </summary>
        static bool IsRunDay(int recur, DateTime day, DateTime first, TriggerDaily daily, TriggerYearly calendar)
        {
            switch (recur)
            {
                case (int)Recur.ONETIMEONLY:
                    return day == first.Date;
                case (int)Recur.DAILY:
                    if (daily.IsEveryWeekDay)
                        return day.DayOfWeek != DayOfWeek.Saturday && day.DayOfWeek != DayOfWeek.Sunday;
                    // Counted from the first day. With Interval 3, the job runs 0, 3, 6, … days
                    // after it.
                    return (day - first.Date).Days % daily.Interval == 0;
                case (int)Recur.WEEKLY:
                    return calendar.WeekDay.DayOfWeek[(int)day.DayOfWeek]
                        && (day.StartOfThisWeek() - first.StartOfThisWeek()).Days / 7 % calendar.Interval == 0;
            }
            // Months (or years, when yearly) since the first day. With a monthly Interval 3,
            // months 0, 3, 6 are kept.
            int periods = recur == (int)Recur.YEARLY ? day.Year - first.Year : (day.Year - first.Year) * 12 + day.Month - first.Month;
            if (!calendar.Month[day.Month - 1] || periods % calendar.Interval != 0)
                return false;
            int last = day.DaysInMonth();
            if (calendar.DaysOfMonth.Any(d => d))
                return calendar.DaysOfMonth[day.Day] || (day.Day == last && calendar.DaysOfMonth.Skip(last + 1).Any(d => d));
            // Days 1–7 are occurrence 0 and 8–14 are occurrence 1. The weekday is the last one
            // when a week later falls past the month: 25 + 7 > 31.
            int week = (day.Day - 1) / 7;
            return calendar.WeekDay.DayOfWeek[(int)day.DayOfWeek]
                && ((week < 4 && calendar.WeekDay.WeekNumber[week]) || (day.Day + 7 > last && calendar.WeekDay.WeekNumber[4]));
        }

        static int ToInt(object value, int defaultValue)
        {
            int result;
            // Null or text that is not a number gives the default.
            return int.TryParse(Convert.ToString(value), out result) ? result : defaultValue;
        }

        static IEnumerable<int> ToInts(object value)
        {
            // Entries that are not numbers become -1.
            return Convert.ToString(value).Split(',').Select(v => ToInt(v, -1));
        }

        /// <summary>
        /// Starts queued jobs while fewer than AppConcurrentThread run.
        /// </summary>
        void StartQueued()
        {
            lock (_sync)
                if (_queue.Count == 0)
                    return;
            var settings = new VelveVioRepository().GetSystemConfig("AppConcurrentThread");
            var setting = settings == null ? null : settings.FirstOrDefault();
            // AppConcurrentThread is read on each call, so a change applies to the next start. It
            // defaults to 6 and is at least 1.
            int concurrency = Math.Max(1, setting == null ? 6 : ToInt(setting.Value, 6));
            while (true)
            {
                QueuedRun run;
                lock (_sync)
                {
                    run = _queue.FirstOrDefault();
                    if (run == null || _running.Count >= concurrency)
                        return;
                    // The run leaves the queue before the database re-read, which happens outside
                    // the lock.
                    _queue.Remove(run);
                }
                Task task = run.Task;
                if (run.Scheduled)
                {
                    // Read again: the job may be gone, disabled or done since it was scheduled
                    var fresh = new VelveVioRepository().GetAllTasks(task.TaskID);
                    task = fresh == null ? null : fresh.FirstOrDefault();
                    // A NextRunSchedule of MinValue means Schedule found no run left, and the
                    // queued run is then dropped.
                    if (task == null || task.NextRunSchedule == DateTime.MinValue)
                        continue;
                }
                lock (_sync)
                {
                    // The job may have been started since it was queued; this run is then dropped.
                    if (_running.ContainsKey(task.TaskID))
                        continue;
                    var thread = new Thread(() => RunTask(task)) { IsBackground = true };
                    // TaskThread is set before the start so that Stop can abort the thread. The
                    // thread starts under the lock, so RunTask cannot remove the job from _running
                    // before it is added.
                    task.TaskThread = thread;
                    _running[task.TaskID] = task;
                    if (run.RunNow)
                        _runNow.Add(task.TaskID);
                    thread.Start();
                }
            }
        }

        /// <summary>
        /// Runs one job (on its own thread) and raises OnProgress and TaskCompleted.
        /// </summary>
        void RunTask(Task task)
        {
            int id = task.TaskID;
            FileCopyArg completed = null;
            try
            {
                var taskRun = new TaskRun(task, _taskExecutionWay);
                // Handlers of these events run on the job's thread.
                taskRun.TaskRunStarted += (sender, e) => Raise(OnProgress, new TaskSchedulerEventArgs(null, DateTime.Now) { FileCopyArg = e });
                taskRun.TaskRunProgress += (sender, e) => Raise(OnProgress, new TaskSchedulerEventArgs(null, DateTime.Now) { FileCopyArg = e });
                taskRun.TaskRunCompleted += (sender, e) =>
                {
                    // Stays null when the run ends without completing, and an Error argument is
                    // then raised below.
                    completed = e;
                    Raise(OnProgress, new TaskSchedulerEventArgs(null, DateTime.Now) { FileCopyArg = e });
                };
                taskRun.Run();
            }
            catch (ThreadAbortException)
            {
                // Cancels the abort, so it is not raised again after this catch and the run ends
                // through the finally like any other.
                Thread.ResetAbort();
            }
            catch (Exception ex)
            {
                LogError("TaskScheduler.RunTask() " + task.Name, ex);
            }
            finally
            {
                bool wasRunNow;
                TriggerItem item;
                lock (_sync)
                    wasRunNow = _runNow.Remove(id);
                if (wasRunNow)
                    new VelveVioRepository().RunQuery("Update Task Set ModifiedOn=GetDate(),RunNow=0 Where TaskID=" + id.ToString());
                // Read again: the run may have used up an end-after-N recurrence
                var events = new List<TaskSchedulerEventArgs>();
                var fresh = new VelveVioRepository().GetAllTasks(id);
                lock (_sync)
                {
                    // The job leaves _running only after the re-read. A job dropped from _tasks
                    // meanwhile is not scheduled again.
                    _running.Remove(id);
                    if (fresh != null && fresh.Count == 1 && _tasks.ContainsKey(id))
                        Schedule(_tasks[id] = fresh[0], events);
                    _triggers.TryGetValue(id, out item);
                }
                task.TaskThread = null;
                foreach (var e in events)
                    Raise(OnProgress, e);
                // Item is null when the job has no trigger left.
                Raise(TaskCompleted, new TaskSchedulerEventArgs(item, DateTime.Now)
                {
                    FileCopyArg = completed ?? new FileCopyArg(_taskExecutionWay) { taskID = id, progress = 100, status = "Error" }
                });
                // The finished run has freed a slot for the next queued job.
                StartQueued();
            }
        }

        /// <summary>
        /// Cancels the running job's copy (its listing and copying check the token), or aborts its thread
        /// before the copy starts, so that its run ends as Stopped. Mono may end a thread aborted inside the
        /// copy's parallel loops without running its handlers, so the copy is not aborted.
        /// </summary>
        static void Stop(Task running)
        {
            Thread thread = running.TaskThread;
            var copy = running.FileOperation as FileOperation;
            CancellationTokenSource cts = copy == null ? null : copy.cts;
            // Cancelling is tried first; the thread is aborted only when there is no copy to
            // cancel.
            if (cts != null)
                cts.Cancel();
            else if (thread != null)
                thread.Abort();
        }

        void Raise(TaskSchedulerProgressEventHandler handler, TaskSchedulerEventArgs e)
        {
            try
            {
                if (handler != null)
                    handler(this, e);
            }
            catch (ThreadAbortException)
            {
                // An abort of a job thread inside a handler must reach RunTask. Other handler
                // failures are logged so that they do not end the tick or the run.
                throw;
            }
            catch (Exception ex)
            {
                LogError("TaskScheduler.Raise()", ex);
            }
        }

        /// <summary>
        /// Write the scheduler's logs
        /// </summary>
        void LogError(string msg, Exception ex = null)
        {
            // With no exception, the message is logged as Info.
            if (ex == null)
                log.Info("VelveVio : " + msg);
            else
                log.Error("VelveVio : " + msg + Environment.NewLine + LoggerDetailedError.GetDetailedErrorMessage(ex));
        }
        #endregion
    }
}
