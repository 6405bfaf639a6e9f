/*
 * Runs the job scheduler against a database file and folders created fresh for each test, then
 * checks which jobs ran and what their run history records. The constructor creates the folder and
 * database and points the data layer at them. Save stores a job over that folder, and Start builds
 * a scheduler whose completion events feed one blocking queue. Tests wait on that queue with
 * timeouts, then read the run history through History or a direct query. Dispose turns the
 * scheduler off before dropping the connection and deleting the folder.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using MelneRia;
using VelveVio.DAL;
using Xunit;

namespace VelveVio.Tests
{
    // The scheduler on a fresh database; its jobs copy between temporary folders.
    public class SchedulerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder and database
        /// file under the temp directory.
        /// </summary>
        readonly string _folder = Path.Combine(Path.GetTempPath(), "VelveVioScheduler" + Guid.NewGuid().ToString("N"));
        readonly VelveVioRepository _repository;
        /// <summary>
        /// The scheduler raises completions on its own threads; a blocking queue lets a test wait
        /// for them with a timeout.
        /// </summary>
        readonly BlockingCollection<FileCopyArg> _completed = new BlockingCollection<FileCopyArg>();
        TaskScheduler _scheduler;

        public SchedulerTests()
        {
            Directory.CreateDirectory(Path.Combine(_folder, "src"));
            File.WriteAllText(Path.Combine(_folder, "src", "a.txt"), "a");
            // The shared connection is dropped before the connection string changes, so the next
            // data call opens this test's file.
            TestSupport.ResetConnection();
            BaseRepository.ConnectionString = "Data Source=" + Path.Combine(_folder, "VelveVio.sdf");
            ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Configured = true;
            _repository = new VelveVioRepository();
            // Creates the tables in the new, empty database file.
            _repository.UpdateSchema();
        }

        public void Dispose()
        {
            // The scheduler is turned off before the connection is dropped and the folder deleted,
            // so it stops polling a database that is about to go.
            if (_scheduler != null)
                _scheduler.Enabled = false;
            // Gives any scheduler work already under way a moment to end before its files
            // disappear.
            Thread.Sleep(200);
            TestSupport.ResetConnection();
            Directory.Delete(_folder, true);
        }


        Task Save(Action<Task> setup)
        {
            // Defaults give a job due two seconds from now that copies src, holding a.txt, into
            // dst.
            var task = new Task { Name = "job" + Guid.NewGuid().ToString("N"), Source = Path.Combine(_folder, "src"), Destination = Path.Combine(_folder, "dst"),
                OptionKey = "0", Status = true, StartDateTime = DateTime.Now.AddSeconds(2), IsNew = true };
            // The caller's changes are applied before the save, so they are what the database
            // stores.
            setup(task);
            string error = "";
            // SaveTask reports its failure reason through error, which becomes the assertion
            // message.
            Assert.True(_repository.SaveTask(ref error, task), error);
            return task;
        }

        TaskScheduler Start(Enums.TaskExecutionWay way)
        {
            _scheduler = new TaskScheduler(way);
            // The handler is attached before Enabled is set, so a completion can't be raised
            // before anything listens.
            _scheduler.TaskCompleted += (sender, e) => _completed.Add(e.FileCopyArg);
            _scheduler.Enabled = true;
            return _scheduler;
        }

        string[] History(Task task)
        {
            // Returns only this job's statuses, in the order the history query returns them.
            return _repository.GetTaskRunHistory().Where(h => h.TaskID == task.TaskID).Select(h => h.Status).ToArray();
        }

        [Fact]
        public void DueServiceJobRunsOnceButNotDisabledManualOrLoggedInUserJobs()
        {
            // four jobs due at the same moment, each over its own number of files
            DateTime at = DateTime.Now.AddSeconds(2);
            // Job n gets its own source folder holding n files, so each history row's copied count
            // shows which job wrote it: job 3 must log 3.
            Task[] due = Enumerable.Range(1, 4).Select(n => Save(t =>
            {
                t.StartDateTime = at;
                t.Source = Directory.CreateDirectory(Path.Combine(_folder, "src" + n)).FullName;
                t.Destination = Path.Combine(_folder, "dst" + n);
                for (int f = 0; f < n; f++)
                    File.WriteAllText(Path.Combine(t.Source, f + ".txt"), "f");
            })).ToArray();
            // Three more jobs keep the default start time and differ in one field: JobStatus 1,
            // RunManual, or Status false.
            Task disabled = Save(t => t.JobStatus = 1), manual = Save(t => t.RunManual = true), guiJob = Save(t => t.Status = false);
            Start(Enums.TaskExecutionWay.OnService);

            FileCopyArg completed;
            // Each of the four takes waits up to 20 seconds, and a timeout yields 0, which matches
            // no saved ID. Both sides are sorted because jobs due together may finish in any
            // order.
            Assert.Equal(due.Select(t => t.TaskID).OrderBy(id => id), Enumerable.Range(0, 4).Select(i => _completed.TryTake(out completed, 20000) ? completed.taskID : 0).OrderBy(id => id));
            // No fifth completion within three seconds: no due job ran twice, and none of the
            // three other jobs finished.
            Assert.False(_completed.TryTake(out completed, 3000));
            // For n = 2 the only history row of the second job must read "Successful|2".
            for (int n = 1; n <= 4; n++)
                Assert.Equal(new[] { "Successful|" + n }, _repository.RunQueryandReturnTable("select Status, FileCopiedMoved from TaskRunHistory where TaskID=" + due[n - 1].TaskID)
                    .Rows.Cast<System.Data.DataRow>().Select(r => r[0] + "|" + r[1]));
            Assert.Empty(History(disabled).Concat(History(manual)).Concat(History(guiJob)));
        }

        [Fact]
        public void DailyRecurrenceTriggersOnItsNextDayAtItsTime()
        {
            // every second day from three days ago at 06:30: next is tomorrow 06:30
            Task daily = Save(t => { t.RecurrenceScheduled = true; t.TaskRecurrence = new TaskRecurrence { Recur = "1", Interval = 2,
                RecurType = "0", RecurStartDate = DateTime.Today.AddDays(-3).AddHours(15), StartTime = DateTime.Today.AddHours(6.5) }; });
            var triggers = new BlockingCollection<TriggerItem>();
            // Progress events carry the next trigger; the handler is attached before the scheduler
            // starts so the first one is caught.
            _scheduler = new TaskScheduler(Enums.TaskExecutionWay.OnService);
            _scheduler.OnProgress += (sender, e) => { if (e.Item != null) triggers.Add(e.Item); };
            _scheduler.Enabled = true;

            TriggerItem item;
            Assert.True(triggers.TryTake(out item, 10000));
            // With a two-day interval starting three days ago, runs fall on day -3, day -1 and day
            // +1. Yesterday's slot is past, so the next run is tomorrow. Its time comes from
            // StartTime, 06:30, not from the start date's 15:00.
            Assert.Equal(new object[] { daily.TaskID, DateTime.Today.AddDays(1).AddHours(6.5) }, new object[] { item.ScheduleItemID, item.TriggerTime });
        }

        [Fact]
        public void AgeOnTheBirthdayCountsTheWholeYears()
        {
            // A birth date exactly n years before today must give an age of n, not n - 1.
            Assert.Equal(new[] { 1, 2, 3 }, new[] { 1, 2, 3 }.Select(years => MelneRia.Helper.DateTimeHelper.Age(DateTime.Today.AddYears(-years))));
        }

        [Fact]
        public void KillTaskStopsRunningJobAndHistorySaysStopped()
        {
            // unregistered: five files a folder, so many folders make a copy that lasts
            for (int d = 0; d < 400; d++)
            {
                // 400 folders of five 20,000-byte files make 2,000 files, so the copy can't finish
                // before the kill.
                Directory.CreateDirectory(Path.Combine(_folder, "src", "d" + d));
                for (int f = 0; f < 5; f++)
                    File.WriteAllBytes(Path.Combine(_folder, "src", "d" + d, f + ".bin"), new byte[20000]);
            }
            // a mirror job: a stopped run must not go on to delete what the source doesn't hold
            string destination = Directory.CreateDirectory(Path.Combine(_folder, "dst")).FullName, extra = Path.Combine(destination, "extra.txt");
            File.WriteAllText(extra, "kept");
            // Saved with RunManual, so only the explicit CreateSchedulerItem below runs it.
            Task manual = Save(t => { t.RunManual = true; t.OptionKey = ((int)Enums.TaskCopyOption.MIRROR).ToString(); });
            Start(Enums.TaskExecutionWay.LoggedInUser).CreateSchedulerItem(manual);
            // Waits until at least one file has arrived, so the kill hits a copy already in
            // progress.
            Assert.True(SpinWait.SpinUntil(() => Directory.Exists(destination) && Directory.EnumerateFiles(destination, "*.bin", SearchOption.AllDirectories).Any(), 20000));
            _scheduler.KillTask(manual);

            FileCopyArg completed;
            Assert.True(_completed.TryTake(out completed, 20000));
            // A killed job still raises its completion event, with status "Stopped".
            Assert.Equal("Stopped", completed.status);
            Assert.Equal(new[] { "Stopped" }, History(manual));
            // Fewer than all 2,000 files arrived, so the copy really was cut short.
            Assert.True(Directory.EnumerateFiles(destination, "*.bin", SearchOption.AllDirectories).Count() < 2000);
            // A finished mirror would remove extra.txt because the source lacks it; the file still
            // being there shows the stopped run skipped that step.
            Assert.True(File.Exists(extra));
        }
    }
}
