/*
 * Exercises VelveVioRepository against a new database file in a temporary folder for each test
 * instance. It covers saving, loading, copying and deleting tasks with their recurrence and file
 * filters, the rule that only one run-as account is the service account, saving and purging run
 * history, the schema update, and the rules for a task's next run time. The connection string is a
 * static on BaseRepository, so the constructor resets the connection and sets the string before it
 * builds the repository. Dispose resets the connection again before it deletes the folder.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using VelveVio.Common;
using VelveVio.DAL;
using Xunit;

namespace VelveVio.Tests
{
    public class DalTests : IDisposable
    {
        /// <summary>
        /// A fresh folder name for each test instance, so the database files of different tests
        /// never meet.
        /// </summary>
        readonly string _folder = Path.Combine(Path.GetTempPath(), "VelveVioDal" + Guid.NewGuid().ToString("N"));
        readonly VelveVioRepository _repository;

        // Each test works on a fresh database file, created by the DAL from the shipped schema.
        public DalTests()
        {
            Directory.CreateDirectory(_folder);
            TestSupport.ResetConnection();
            BaseRepository.ConnectionString = "Data Source=" + Path.Combine(_folder, "VelveVio.sdf");
            _repository = new VelveVioRepository();
        }

        public void Dispose()
        {
            TestSupport.ResetConnection();
            Directory.Delete(_folder, true);
        }

        Task SavedTask()
        {
            string err = "";
            // Two file exclusions and one folder inclusion make the three filter rows that the
            // load test counts and the copy test lists.
            Task task = new Task { Name = "Backup", Source = @"C:\src", Destination = @"D:\dst", FileExc = "*.tmp,*.bak", FolderInc = "docs",
                MailTO = "ops@example.com", RecurrenceScheduled = true, IsNew = true,
                TaskRecurrence = new TaskRecurrence { Recur = "1", RecurType = "1", RecurTypeCondition = "3" } };
            Assert.True(_repository.SaveTask(ref err, task), err);
            return task;
        }

        [Fact]
        public void TaskIsSavedLoadedAndDeletedWithItsRecurrenceAndFilters()
        {
            Task task = SavedTask();
            task.Description = "nightly";
            string err = "";
            // This second save of the same object must update the row, because the Single call
            // below fails if it added another task.
            Assert.True(_repository.SaveTask(ref err, task), err);

            Task loaded = _repository.GetAllTasks(true).Single();
            Assert.Equal(new object[] { task.TaskID, "nightly", "ops@example.com", 3 }, new object[] { loaded.TaskID, loaded.Description, loaded.MailTO, loaded.FilesLookup.Count });
            Assert.Equal(task.TaskRecurrence.RecurrenceID, loaded.TaskRecurrence.RecurrenceID);
            Assert.Equal("3", loaded.TaskRecurrence.RecurTypeCondition);

            // the scheduler's poll sees a task the GUI touched since its last load, and only then
            _repository.RunQuery("Update Task Set ModifiedOn=GetDate() Where TaskID=" + task.TaskID);
            // The update stamps ModifiedOn with the current time. A cutoff two seconds back finds
            // the task, and a cutoff one minute ahead finds none.
            Assert.Single(_repository.GetAllTasks("Task.ModifiedOn > @ModifiedOn", DateTime.Now.AddSeconds(-2)));
            Assert.Empty(_repository.GetAllTasks("Task.ModifiedOn > @ModifiedOn", DateTime.Now.AddMinutes(1)));

            Assert.True(_repository.DeleteTask(ref err, loaded), err);
            Assert.Empty(_repository.GetAllTasks(true));
            // Deleting the task also removes its recurrence.
            Assert.Null(_repository.GetTaskRecurrence(task.TaskID));
            // a new job never takes a deleted job's id (nor its run history), as with SQL Server Compact's identity
            Assert.NotEqual(task.TaskID, SavedTask().TaskID);
        }

        [Fact]
        public void CopyOfATaskKeepsItsFilterLookup()
        {
            SavedTask();
            Task copy = (Task)_repository.GetAllTasks(true).Single().Clone();
            // The rows are sorted before the comparison, so the order in which the filters are
            // stored or loaded does not matter.
            Assert.Equal(new[] { "File *.bak Exclude", "File *.tmp Exclude", "Folder docs Include" },
                copy.FilesLookup.Select(f => f.Type + " " + f.Description + " " + f.Include_Exclude).OrderBy(f => f));
        }

        [Fact]
        public void JobLogGivesTheReasonOfAMissingFile()
        {
            ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Configured = true;
            string log = Path.Combine(_folder, "job.log");
            // A name unique to this run, so this logger shares its name with no other logger.
            Logger logger = new Logger("job" + Guid.NewGuid().ToString("N"), log, true, 0, true, true);
            try { File.ReadAllText(Path.Combine(_folder, "missing.txt")); }
            catch (FileNotFoundException ex) { logger.WriteError(ex, ""); }
            // Checks that WriteError adds a reason line for a FileNotFoundException and that the
            // line reaches the log file.
            Assert.Contains("Reason : This file/folder may be deleted", File.ReadAllText(log));
        }

        [Fact]
        public void ServiceAccountFlagMovesToTheLastSavedServiceAccount()
        {
            string err = "";
            _repository.SaveRunAsUser(ref err, new RunAsUser { AccountName = "first", IsServiceAccount = true, IsNew = true });
            // Saving a second service account takes the flag off the first, so exactly one account
            // stays flagged.
            RunAsUser second = _repository.SaveRunAsUser(ref err, new RunAsUser { AccountName = "second", IsServiceAccount = true, IsNew = true });
            Assert.Equal(new[] { "second" }, _repository.GetRunAsAccount().Where(u => u.IsServiceAccount).Select(u => u.AccountName));
            // saving the service account again, unchanged
            Assert.NotNull(_repository.SaveRunAsUser(ref err, _repository.GetRunAsAccount().Single(u => u.IsServiceAccount)));

            Assert.True(_repository.DeleteRunAsUser(ref err, second), err);
            // Single shows that deleting second leaves first as the only account.
            Assert.Equal("first", _repository.GetRunAsAccount().Single().AccountName);
        }

        [Fact]
        public void RunHistoryIsSavedOnceSingleInstanceAndPurgedPastTheLevel()
        {
            Task task = SavedTask();
            TaskRunHistory run = new TaskRunHistory { TaskID = task.TaskID, Status = "Running", IsNew = true };
            _repository.SaveTaskRunHistory(run);
            run.Status = "Successful";
            run.EndTime = DateTime.Now;
            // The second save of the same object updates its row, and Single proves that no second
            // row was added.
            _repository.SaveTaskRunHistory(run);
            Assert.Equal("Successful", _repository.GetTaskRunHistory().Single().Status);

            // a new run of the same task ends one still marked running
            run.Status = "Running";
            _repository.SaveTaskRunHistory(run);
            _repository.SaveTaskRunHistory(new TaskRunHistory { TaskID = task.TaskID, Status = "Queued", IsNew = true });
            // The newest run comes first: the queued run, then the earlier run, which was still
            // Running and is now Error.
            Assert.Equal(new[] { "Queued", "Error" }, _repository.GetTaskRunHistory().Select(h => h.Status));

            // The recursive query counts i from 1 to 2600 and inserts one successful run for each
            // value. With the two rows above, that makes 2602 rows.
            _repository.RunQuery("Insert into TaskRunHistory (TaskID,StartTime,Status) With Recursive n(i) As (Select 1 Union All Select i+1 From n Where i<2600) Select " + task.TaskID + ",GetDate(),'Successful' From n");
            Assert.Equal(2602, _repository.GetTaskRunHistory().Count);
            // The first read still returns all 2602 rows and the second returns only 2500, so the
            // purge shows up from the read after the one that found the table past the limit.
            Assert.Equal(2500, _repository.GetTaskRunHistory().Count);
        }

        [Fact]
        public void UpdateSchemaAddsTheProgressColumnsAndTheApplicationId()
        {
            Assert.True(_repository.UpdateSchema());
            // The clause where 1=0 returns no rows but the full column list, which is 36 columns
            // after the update.
            Assert.Equal(36, _repository.RunQueryandReturnTable("Select * from TaskRunHistory where 1=0").Columns.Count);
            // The update also stores this machine's id under ApplicationId.
            Assert.Equal(Encryption.CurrentMachineId, _repository.GetSystemConfig("ApplicationId").Single().Value);
        }

        [Fact]
        public void NextRunTimeFollowsTheSchedule()
        {
            DateTime later = DateTime.Now.AddHours(1);
            // A JobStatus of 1, or RunManual, gives MinValue even when the start time is still
            // ahead.
            Assert.Equal(DateTime.MinValue, VelveVioRepository.GetNextRunTimeforTask(new Task { JobStatus = 1, StartDateTime = later }, false));
            Assert.Equal(DateTime.MinValue, VelveVioRepository.GetNextRunTimeforTask(new Task { RunManual = true, StartDateTime = later }, false));
            // A one-off task runs at its start time while that time is ahead; once it has passed,
            // the answer is MaxValue.
            Assert.Equal(later, VelveVioRepository.GetNextRunTimeforTask(new Task { StartDateTime = later }, false));
            Assert.Equal(DateTime.MaxValue, VelveVioRepository.GetNextRunTimeforTask(new Task { StartDateTime = DateTime.Now.AddHours(-1) }, false));

            // The recurrence window covers today, from 00:00:00 to 23:59:59.
            TaskRecurrence recurrence = new TaskRecurrence { RecurType = "1", RecurTypeCondition = "2", RecurrenceCompleted = 1,
                StartTime = DateTime.Today, EndTime = DateTime.Today.AddDays(1).AddSeconds(-1) };
            Task recurring = new Task { RecurrenceScheduled = true, NextRunSchedule = later, TaskRecurrence = recurrence };
            // With RecurrenceCompleted at 1 the answer is NextRunSchedule; at 2 it is MinValue.
            Assert.Equal(later, VelveVioRepository.GetNextRunTimeforTask(recurring, false));
            recurrence.RecurrenceCompleted = 2;
            Assert.Equal(DateTime.MinValue, VelveVioRepository.GetNextRunTimeforTask(recurring, false));

            recurrence.RecurType = "2";
            // The condition is a date in MM-dd-yyyy form. With the last argument true, yesterday
            // gives MaxValue, while tomorrow or an empty condition gives NextRunSchedule.
            recurrence.RecurTypeCondition = DateTime.Today.AddDays(-1).ToString("MM-dd-yyyy", CultureInfo.InvariantCulture);
            Assert.Equal(DateTime.MaxValue, VelveVioRepository.GetNextRunTimeforTask(recurring, true));
            recurrence.RecurTypeCondition = DateTime.Today.AddDays(1).ToString("MM-dd-yyyy", CultureInfo.InvariantCulture);
            Assert.Equal(later, VelveVioRepository.GetNextRunTimeforTask(recurring, true));
            recurrence.RecurTypeCondition = "";
            Assert.Equal(later, VelveVioRepository.GetNextRunTimeforTask(recurring, true));
        }
    }
}
