/*
 * Reads and writes the scheduler's SQL Server Compact tables for tasks, recurrence rules, run
 * history, run-as accounts and system settings, and works out each task's next run time. Each
 * database method opens and disposes its own SqlDal connection. Every task loaded costs one extra
 * query for its recurrence row, and then the static GetNextRunTimeforTask fills its
 * NextRunSchedule. The boolean GetAllTasks overload keeps a static BindingList shared by all
 * instances, and all three overloads take one static lock. Save methods insert when IsNew is set
 * and otherwise update only when IsModified is set, then write the ID back and clear IsNew.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Configuration;

using System.Data.SqlServerCe;
using System.Data;
using System.Transactions;
using System.Globalization;
using VelveVio.Common;
using System.Data.Common;
using System.Linq;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Core;
using log4net.Repository.Hierarchy;
using log4net.Repository;


namespace VelveVio.DAL
{
    /// <summary>
    /// connectionString and BindDataToObject are not declared here, so they come from
    /// BaseRepository. No connection is held between calls.
    /// </summary>
    public class VelveVioRepository : BaseRepository
    {
        #region Variable Declaration

        /// <summary>
        /// A single log4net logger shared by all instances. Both WriteInLogFile overloads write
        /// through it and prefix each message with "VelveVio : ".
        /// </summary>
        protected static readonly ILog log = LogManager.GetLogger(typeof(VelveVioRepository));
        /// <summary>
        /// The task cache is static, so every repository instance sees the same list. Only the
        /// boolean GetAllTasks overload fills or replaces it under the lock, but the public Tasks
        /// setter can also change it.
        /// </summary>
        static BindingList<Task> _tasks;
        /// <summary>
        /// A static lock, so the three GetAllTasks overloads never run their queries at the same
        /// time, even when called on different repository instances.
        /// </summary>
        private static readonly object _obj4GetAllTasks = new object();
        /// <summary>
        /// The history row count above which GetTaskRunHistory purges the oldest rows. The
        /// constructor always overwrites this initializer, because TryParse assigns its out
        /// argument even when parsing fails.
        /// </summary>
        int _jobHistoryAutoPurgeLevel = 2500;

        #endregion

        #region Constructor

        public VelveVioRepository()
        {
            // A missing or non-numeric JobHistoryAutoPurgeLevel setting makes TryParse return
            // false and store 0, which the clamp below raises to 2500.
            int.TryParse(ConfigurationManager.AppSettings["JobHistoryAutoPurgeLevel"], out _jobHistoryAutoPurgeLevel);
            // Clamps the level to the range 2500 to 4000. For example, a setting of 3000 stays
            // 3000, 10000 becomes 4000, and 100 or an unparsable value becomes 2500.
            if (_jobHistoryAutoPurgeLevel < 2500)
                _jobHistoryAutoPurgeLevel = 2500;
            else if (_jobHistoryAutoPurgeLevel > 4000)
                _jobHistoryAutoPurgeLevel = 4000;
        }
       
        #endregion

        #region Properties

        /// <summary>
        /// This static accessor takes no lock. Setting it to null makes the next GetAllTasks() call
        /// reload from the database even when loadFromDb is false.
        /// </summary>
        public static BindingList<Task> Tasks
        {
            get { return _tasks; }
            set { _tasks = value; }
        }

        #endregion
      
        #region  Supported Method

        /// <summary>
        /// Returns the cached list unless the cache is null or loadFromDb is true. Otherwise it
        /// rebuilds the cache from Task joined to TaskRunHistory, highest TaskID first. On any
        /// failure the cache is set to null and null is returned, so the next call reloads.
        /// </summary>
        public BindingList<Task> GetAllTasks(bool loadFromDb = false)
        {
            lock (_obj4GetAllTasks)
            {
                // On a cache hit every caller gets the same list instance, so a change made
                // through one caller's reference is seen by all.
                if (Tasks != null && !loadFromDb)
                {
                    return Tasks;
                }

                // The new list is stored in the static field before any row is read. Code reading
                // Tasks outside this lock can therefore see it while it is still filling.
                Tasks = new BindingList<Task>();

                try
                {
                    // The LEFT OUTER JOIN keeps tasks that have never run, and for those
                    // MAX(TaskRunHistory.StartTime) gives a null LastRun. GetDate() only supplies
                    // a NextRunSchedule column; the value is replaced for each row below.
                    string sqlQuery = @"SELECT  Task.TaskID, Task.Name, Task.Source, Task.SourceRunAsUserID,Task.Destination, Task.DestinationRunAsUserID, Task.StartDateTime, Task.Status, 
                                            Task.RunAsUserID, Task.OptionKey, Task.OptionFlagValue, Task.OptionMiscValue, Task.LogSize, Task.FileExc, Task.FileInc, 
                                            Task.FolderExc, Task.FolderInc, Task.IsMailActive, Task.MailTo, Task.MailCC, Task.MailBCC, Task.CreatedBy, Task.CreatedOn, Task.ModifiedBy, 
                                            Task.ModifiedOn, Task.LogPath,GetDate() as NextRunSchedule, MAX(TaskRunHistory.StartTime) AS LastRun,Task.Description,Task.JobStatus,Task.RunManual,Task.RecurrenceScheduled,Task.TaskConcurrency,Task.RunNow,Task.IpAddress,Task.Port,Task.MinBlockSizeKB,Task.UseEncryption,Task.UseCompression
                                FROM        Task LEFT OUTER JOIN
                                            TaskRunHistory ON Task.TaskID = TaskRunHistory.TaskID ";

                    // Every column that is not aggregated is listed in GROUP BY, so MAX(StartTime)
                    // collapses a task's history rows into one row per task.
                    sqlQuery += @" GROUP BY    Task.TaskID, Task.Name, Task.Source, Task.SourceRunAsUserID, Task.Destination, Task.DestinationRunAsUserID, Task.StartDateTime, Task.Status, 
                                            Task.RunAsUserID, Task.OptionKey,  Task.OptionFlagValue, Task.OptionMiscValue, Task.LogSize, Task.FileExc, Task.FileInc, 
                                            Task.FolderExc, Task.FolderInc, Task.IsMailActive, Task.MailTo, Task.MailCC, Task.MailBCC, Task.CreatedBy, Task.CreatedOn, Task.ModifiedBy, 
                                            Task.ModifiedOn, Task.LogPath,NextRunSchedule,Task.Description,Task.JobStatus,Task.RunManual,Task.RecurrenceScheduled,Task.TaskConcurrency,Task.RunNow,Task.IpAddress,Task.Port,Task.MinBlockSizeKB,Task.UseEncryption,Task.UseCompression
                                            ORDER BY TASKID DESC";

                    // The reader and then the SqlDal are disposed when the loop ends or throws, so
                    // the connection is closed before the catch runs.
                    using (SqlDal dal = new SqlDal(connectionString))
                    using (SafeDataReader reader = dal.ExecuteReader(sqlQuery))
                    {
                        while (reader.Read())
                        {
                            Task task = new Task();

                            BindDataToObject(task, reader);
                            // This is one further query per task. GetTaskRecurrence rethrows its
                            // errors, so one bad recurrence row aborts the whole load and leaves
                            // the cache null.
                            task.TaskRecurrence = GetTaskRecurrence(task.TaskID);

                            // With preserveOldNextScheduledTime false, the result is MinValue,
                            // MaxValue or the task's StartDateTime. The exception is the
                            // end-after-occurrences recurrence type, which returns the
                            // NextRunSchedule the task already holds.
                            task.NextRunSchedule = GetNextRunTimeforTask(task, false);

                            Tasks.Add(task);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is logged and the cache is cleared instead of being left half
                    // filled, so callers of this overload must handle a null return.
                    WriteInLogFile(ex);
                    Tasks = null;
                }

               return Tasks;
            }
        }

        /// <summary>
        /// Gets the tasks matching the given where clause; @ModifiedOn is bound to the last task loading time.
        /// </summary>
        /// <param name="whereClause"></param>
        /// <param name="lastTaskLoadingTime"></param>
        /// <returns></returns>
        public BindingList<Task> GetAllTasks(string whereClause, DateTime lastTaskLoadingTime)
        {
            // This overload neither reads nor writes the static cache. It shares the lock only so
            // its queries do not overlap those of the other overloads.
            lock (_obj4GetAllTasks)
            {
                // Unlike the other two overloads, this one keeps its list on failure. An error
                // returns an empty or partly filled list, never null.
                BindingList<Task> tasks = new BindingList<Task>();

                try
                {
                    string sqlQuery = @"SELECT     Task.TaskID, Task.Name, Task.Source, Task.SourceRunAsUserID,Task.Destination, Task.DestinationRunAsUserID, Task.StartDateTime, Task.Status, 
                                            Task.RunAsUserID, Task.OptionKey, Task.OptionFlagValue, Task.OptionMiscValue, Task.LogSize, Task.FileExc, Task.FileInc, 
                                            Task.FolderExc, Task.FolderInc, Task.IsMailActive, Task.MailTo, Task.MailCC, Task.MailBCC, Task.CreatedBy, Task.CreatedOn, Task.ModifiedBy, 
                                            Task.ModifiedOn, Task.LogPath,GetDate() as NextRunSchedule, MAX(TaskRunHistory.StartTime) AS LastRun,Task.Description,Task.JobStatus,Task.RunManual,Task.RecurrenceScheduled,Task.TaskConcurrency,Task.RunNow,Task.IpAddress,Task.Port,Task.MinBlockSizeKB,Task.UseEncryption,Task.UseCompression
                                FROM        Task LEFT OUTER JOIN
                                            TaskRunHistory ON Task.TaskID = TaskRunHistory.TaskID ";
                    // The caller's clause text goes in as given, between FROM and GROUP BY. Pass
                    // an empty string, not null, to load every task: null is not equal to "", so
                    // it would add a WHERE with no condition.
                    if (whereClause != "")
                        sqlQuery = sqlQuery + " Where " + whereClause;

                    sqlQuery += @" GROUP BY    Task.TaskID, Task.Name, Task.Source, Task.SourceRunAsUserID, Task.Destination, Task.DestinationRunAsUserID, Task.StartDateTime, Task.Status, 
                                            Task.RunAsUserID, Task.OptionKey, Task.OptionFlagValue, Task.OptionMiscValue, Task.LogSize, Task.FileExc, Task.FileInc, 
                                            Task.FolderExc, Task.FolderInc, Task.IsMailActive, Task.MailTo, Task.MailCC, Task.MailBCC, Task.CreatedBy, Task.CreatedOn, Task.ModifiedBy, 
                                            Task.ModifiedOn, Task.LogPath,NextRunSchedule ,Task.Description,Task.JobStatus,Task.RunManual,Task.RecurrenceScheduled,Task.TaskConcurrency,Task.RunNow,Task.IpAddress,Task.Port,Task.MinBlockSizeKB,Task.UseEncryption,Task.UseCompression
                                            ORDER BY TASKID DESC";

                    using (SqlDal dal = new SqlDal(connectionString))
                    {
                        SqlCeCommand command = null;
                        command = dal.Connection.CreateCommand();
                        command.CommandText = sqlQuery;

                        if (whereClause != "")
                        {
                            command.Parameters.AddWithValue("@ModifiedOn", lastTaskLoadingTime);
                        }

                        // The command is built on dal.Connection directly, not through
                        // dal.ExecuteReader, so that the @ModifiedOn parameter can be attached.
                        // The reader is disposed before the connection.
                        using (SafeDataReader reader = new SafeDataReader(command.ExecuteReader()))
                        {
                            while (reader.Read())
                            {
                                Task task = new Task();
                                BindDataToObject(task, reader);

                                task.TaskRecurrence = GetTaskRecurrence(task.TaskID);

                                task.NextRunSchedule = GetNextRunTimeforTask(task, false);

                                tasks.Add(task);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteInLogFile(ex);
                }

                return tasks;

            }
        }

        //to return Specific Row Set
        public BindingList<Task> GetAllTasks(int TaskID)
        {

            // Loads one task by ID with the same query shape, recurrence lookup and next-run
            // calculation as the other overloads. It returns an empty list when no task has that
            // ID and null when the load fails. The static cache is not touched.
            lock (_obj4GetAllTasks)
            {
                BindingList<Task> tasks = new BindingList<Task>();
                try
                {
                    string sqlQuery = @"SELECT     Task.TaskID, Task.Name, Task.Source, Task.SourceRunAsUserID,Task.Destination, Task.DestinationRunAsUserID, Task.StartDateTime, Task.Status, 
                                            Task.RunAsUserID, Task.OptionKey, Task.OptionFlagValue, Task.OptionMiscValue, Task.LogSize, Task.FileExc, Task.FileInc, 
                                            Task.FolderExc, Task.FolderInc, Task.IsMailActive, Task.MailTo, Task.MailCC, Task.MailBCC, Task.CreatedBy, Task.CreatedOn, Task.ModifiedBy, 
                                            Task.ModifiedOn, Task.LogPath,GetDate() as NextRunSchedule, MAX(TaskRunHistory.StartTime) AS LastRun,Task.Description,Task.JobStatus,Task.RunManual,Task.RecurrenceScheduled,Task.TaskConcurrency,Task.RunNow,Task.IpAddress,Task.Port,Task.MinBlockSizeKB,Task.UseEncryption,Task.UseCompression
                                FROM        Task LEFT OUTER JOIN
                                            TaskRunHistory ON Task.TaskID = TaskRunHistory.TaskID ";
                    // TaskID is an int, so its text is only digits and an optional minus sign. The
                    // WHERE is added before GROUP BY, where SQL requires it.
                    sqlQuery = sqlQuery + " WHERE Task.TaskID=" + TaskID.ToString();
                    sqlQuery += @" GROUP BY    Task.TaskID, Task.Name, Task.Source, Task.SourceRunAsUserID, Task.Destination, Task.DestinationRunAsUserID, Task.StartDateTime, Task.Status, 
                                            Task.RunAsUserID, Task.OptionKey,Task.OptionFlagValue, Task.OptionMiscValue, Task.LogSize, Task.FileExc, Task.FileInc, 
                                            Task.FolderExc, Task.FolderInc, Task.IsMailActive, Task.MailTo, Task.MailCC, Task.MailBCC, Task.CreatedBy, Task.CreatedOn, Task.ModifiedBy, 
                                            Task.ModifiedOn, Task.LogPath,NextRunSchedule ,Task.Description,Task.JobStatus,Task.RunManual,Task.RecurrenceScheduled,Task.TaskConcurrency,Task.RunNow,Task.IpAddress,Task.Port,Task.MinBlockSizeKB,Task.UseEncryption,Task.UseCompression
                                            ORDER BY TASKID DESC";

                    using (SqlDal dal = new SqlDal(connectionString))
                    using (SafeDataReader reader = dal.ExecuteReader(sqlQuery))
                    {
                        while (reader.Read())
                        {
                            Task task = new Task();
                            BindDataToObject(task, reader);

                            task.TaskRecurrence = GetTaskRecurrence(task.TaskID);

                            task.NextRunSchedule = GetNextRunTimeforTask(task, false);
                            tasks.Add(task);
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteInLogFile(ex);
                    tasks = null;
                }

                return tasks;
            }
        }

        /// <summary>
        /// Updates the next run schedule of a task; an empty date is stored as null.
        /// </summary>
        /// <param name="taskID"></param>
        /// <param name="NextRunSchedule"></param>
        /// <returns></returns>
        public bool UpdateTaskNextRunSchedule(int taskID, DateTime NextRunSchedule)
        {
            try
            {
                string sqlQuery = string.Empty;

                // The task ID is compared as a quoted literal. NextRunSchedule is passed as a
                // parameter so that it can be set to NULL below.
                sqlQuery = @"Update Task 
                                 Set NextRunSchedule=@NextRunSchedule
                                    Where TaskID='" + taskID.ToString() + @"'";

                using (SqlDal dal = new SqlDal(connectionString))
                {
                    SqlCeCommand command = null;
                    command = dal.Connection.CreateCommand();
                    command.CommandText = sqlQuery;

                    // MinValue and MaxValue are the two sentinel results of GetNextRunTimeforTask.
                    // Both are written to the column as NULL, not as extreme dates.
                    if (NextRunSchedule == DateTime.MinValue || NextRunSchedule == DateTime.MaxValue)
                    {
                        // Hack for resetting empty date
                        command.Parameters.Add("@NextRunSchedule", SqlDbType.DateTime).Value = System.DBNull.Value;
                    }
                    else
                        command.Parameters.AddWithValue("NextRunSchedule", NextRunSchedule);

                    // The affected row count is ignored, so the method returns true even when no
                    // task has this ID. False only means an exception was logged.
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                WriteInLogFile(ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds one to RecurrenceCompleted on the task's recurrence rows in the database only. The
        /// in-memory TaskRecurrence keeps its old count, so GetNextRunTimeforTask sees the new
        /// value only after the task is reloaded. Returns true even when no row matched.
        /// </summary>
        public bool UpdateTaskRecurrenceCompleted(int taskID)
        {
            try
            {
                string sqlQuery = string.Empty;

                sqlQuery = @"Update Recurrence Set RecurrenceCompleted=RecurrenceCompleted + 1 Where TaskID='" + taskID.ToString() + @"'";

                using (SqlDal dal = new SqlDal(connectionString))
                {
                    SqlCeCommand command = null;
                    command = dal.Connection.CreateCommand();
                    command.CommandText = sqlQuery;
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                WriteInLogFile(ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the task's recurrence row, or null when it has none; if several rows match, the
        /// last one read wins. Unlike most methods here, it logs and rethrows errors, so a failure
        /// aborts the calling GetAllTasks loop as a whole.
        /// </summary>
        public TaskRecurrence GetTaskRecurrence(int TaskID)
        {
            TaskRecurrence taskRecurrence = null;

            try
            {
                string sqlQuery = "SELECT * FROM RECURRENCE WHERE TASKID=" + TaskID.ToString();

                using (SqlDal dal = new SqlDal(connectionString))
                using (SafeDataReader reader = dal.ExecuteReader(sqlQuery))
                {
                    while (reader.Read())
                    {
                        taskRecurrence = new TaskRecurrence();
                        BindDataToObject(taskRecurrence, reader);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteInLogFile(ex);
                taskRecurrence = null;
                throw;
            }

            return taskRecurrence;
        }

        /// <summary>
        /// Inserts a new task or updates a modified one, then writes its recurrence. For an
        /// unchanged existing task no task SQL runs, but the recurrence is still saved with its
        /// completed count reset to 0. Any exception, including one rethrown by SaveTaskRecurrence,
        /// sets errMessage and returns false. No transaction covers both writes, so the task row
        /// may already be stored when false comes back.
        /// </summary>
        public bool SaveTask(ref string errMessage, Task task)
        {

            bool isproceed = false;

            try
            {
                string sqlQuery = string.Empty;

                if (task.IsNew == true)
                {
                    sqlQuery = @"Insert into Task (Name,Source,SourceRunAsUserID,Destination,DestinationRunAsUserID
                                                   ,StartDateTime,Status,RunAsUserID
                                                   ,OptionKey,OptionFlagValue,OptionMiscValue,LogSize
                                                   ,FileExc,FileInc,FolderExc,FolderInc
                                                   ,IsMailActive,MailTo,MailCC,MailBCC
                                                   ,CreatedBy,CreatedOn,ModifiedBy,ModifiedOn,LogPath,Description,JobStatus,RunManual,RecurrenceScheduled,TaskConcurrency,IpAddress,Port,MinBlockSizeKB,UseEncryption,UseCompression) 
                                            Values(@Name,@Source,@SourceRunAsUserID,@Destination,@DestinationRunAsUserID
                                                  ,@StartDateTime,@Status,@RunAsUserID
                                                  ,@OptionKey,@OptionFlagValue,@OptionMiscValue,@LogSize
                                                  ,@FileExc,@FileInc,@FolderExc,@FolderInc
                                                  ,@IsMailActive,@MailTo,@MailCC,@MailBCC
                                                  ,@CreatedBy,@CreatedOn,@ModifiedBy,@ModifiedOn,@LogPath,@Description,@JobStatus,@RunManual,@RecurrenceScheduled,@TaskConcurrency,@IpAddress,@Port,@MinBlockSizeKB,@UseEncryption,@UseCompression)";

                    isproceed = task.IsNew;
                }
                else
                {
                    // CreatedBy and CreatedOn are not in the SET list, so an update keeps the
                    // creation audit values. The row is picked by task.TaskID as a quoted literal.
                    sqlQuery = @"Update Task 
                                 Set Name=@Name
                                    ,Source=@Source
                                    ,SourceRunAsUserID=@SourceRunAsUserID
                                    ,Destination=@Destination
                                    ,DestinationRunAsUserID=@DestinationRunAsUserID
                                    ,StartDateTime=@StartDateTime
                                    ,Status=@Status
                                    ,RunAsUserID=@RunAsUserID
                                    ,OptionKey=@OptionKey
                                    ,OptionFlagValue=@OptionFlagValue
                                    ,OptionMiscValue=@OptionMiscValue
                                    ,LogSize=@LogSize
                                    ,FileExc=@FileExc
                                    ,FileInc=@FileInc
                                    ,FolderExc=@FolderExc
                                    ,FolderInc=@FolderInc
                                    ,IsMailActive=@IsMailActive
                                    ,MailTo=@MailTo
                                    ,MailCC=@MailCC
                                    ,MailBCC=@MailBCC
                                    ,ModifiedBy=@ModifiedBy
                                    ,ModifiedOn=@ModifiedOn
                                    ,LogPath=@LogPath
                                    ,Description=@Description
                                    ,JobStatus=@JobStatus
                                    ,RunManual=@RunManual
                                    ,RecurrenceScheduled=@RecurrenceScheduled
                                    ,TaskConcurrency=@TaskConcurrency
                                    ,RunNow=@RunNow
                                    ,IpAddress=@IpAddress
                                    ,Port=@Port
                                    ,MinBlockSizeKB=@MinBlockSizeKB
                                    ,UseEncryption=@UseEncryption
                                    ,UseCompression=@UseCompression
                                    Where TaskID='" + task.TaskID.ToString() + @"'";

                    isproceed = task.IsModified;
                }


                using (SqlDal dal = new SqlDal(connectionString))
                {
                    SqlCeCommand command = null;

                    // When isproceed is false, command stays null. The ExecuteScalar below is
                    // reached only for new tasks, and new tasks always set isproceed, so the null
                    // command is never used.
                    if (isproceed == true)
                    {

                        command = dal.Connection.CreateCommand();
                        command.CommandText = sqlQuery;

                        command.Parameters.AddWithValue("Name", task.Name);
                        command.Parameters.AddWithValue("Source", task.Source);
                        command.Parameters.AddWithValue("SourceRunAsUserID", task.SourceRunAsUserID);
                        command.Parameters.AddWithValue("Destination", task.Destination);
                        command.Parameters.AddWithValue("DestinationRunAsUserID", task.DestinationRunAsUserID);
                        command.Parameters.AddWithValue("StartDateTime", task.StartDateTime);
                        command.Parameters.AddWithValue("Status", task.Status);
                        command.Parameters.AddWithValue("RunAsUserID", task.RunAsUserID);
                        command.Parameters.AddWithValue("OptionKey", task.OptionKey);
                        command.Parameters.AddWithValue("OptionFlagValue", task.OptionFlagValue);
                        command.Parameters.AddWithValue("OptionMiscValue", task.OptionMiscValue);
                        command.Parameters.AddWithValue("LogSize", task.LogSize);
                        command.Parameters.AddWithValue("FileExc", task.FileExc);
                        command.Parameters.AddWithValue("FileInc", task.FileInc);
                        command.Parameters.AddWithValue("FolderExc", task.FolderExc);
                        command.Parameters.AddWithValue("FolderInc", task.FolderInc);
                        command.Parameters.AddWithValue("IsMailActive", task.IsMailActive);
                        command.Parameters.AddWithValue("MailTo", task.MailTO);
                        command.Parameters.AddWithValue("MailCC", task.MailCC);
                        command.Parameters.AddWithValue("MailBCC", task.MailBCC);
                        // The creation audit parameters are bound only for an insert, which is the
                        // only statement that names those columns.
                        if (task.IsNew == true)
                        {
                            command.Parameters.AddWithValue("CreatedBy", task.CreatedBy);
                            command.Parameters.AddWithValue("CreatedOn", task.CreatedOn);
                        }
                        command.Parameters.AddWithValue("ModifiedBy", task.ModifiedBy);
                        command.Parameters.AddWithValue("ModifiedOn", task.ModifiedOn);
                        command.Parameters.AddWithValue("LogPath", task.LogPath);
                        command.Parameters.AddWithValue("Description", task.Description);
                        command.Parameters.AddWithValue("JobStatus", task.JobStatus);
                        command.Parameters.AddWithValue("RunManual", task.RunManual);
                        command.Parameters.AddWithValue("RecurrenceScheduled", task.RecurrenceScheduled);
                        command.Parameters.AddWithValue("TaskConcurrency", task.TaskConcurrency);
                        command.Parameters.AddWithValue("RunNow", task.RunNow);
                        command.Parameters.AddWithValue("IpAddress", task.IpAddress);
                        command.Parameters.AddWithValue("Port", task.Port);
                        command.Parameters.AddWithValue("MinBlockSizeKB", task.MinBlockSizeKB);
                        command.Parameters.AddWithValue("UseEncryption", task.UseEncryption);
                        command.Parameters.AddWithValue("UseCompression", task.UseCompression);

                        command.ExecuteNonQuery();

                        // For an insert, the same command on the same open connection is reused to
                        // read @@IDENTITY through the ExecuteScalar below. An update logs an info
                        // line instead.
                        if (task.IsNew == true)
                        {
                            command.CommandText = "SELECT @@IDENTITY";
                        }
                        else
                            WriteInLogFile("Job Saved " + task.TaskID.ToString());
                    }

                    // In case of new task provide taskid of task generated in task table
                    object result = (task.IsNew ? command.ExecuteScalar() : task.TaskID);

                    // result holds the new identity after an insert, or the existing TaskID
                    // otherwise. Convert.ToInt32 turns whatever numeric type the scalar comes back
                    // as into the int ID.
                    if (result != null)
                    {
                        task.TaskID = Convert.ToInt32(result);
                        task.IsNew = false;

                        // The recurrence is linked to the possibly new TaskID and forced through
                        // SaveTaskRecurrence. Setting IsModified to true makes an existing row
                        // update. Setting RecurrenceCompleted to 0 restarts the run count that
                        // GetNextRunTimeforTask compares with the allowed number of occurrences.
                        if (task.TaskRecurrence != null)
                        {
                            task.TaskRecurrence.TaskID = task.TaskID;
                            task.TaskRecurrence.IsModified = true;
                            task.TaskRecurrence.RecurrenceCompleted = 0;
                            SaveTaskRecurrence(task.TaskRecurrence);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // errMessage gets only the top-level exception text; the detailed message goes to
                // the log.
                WriteInLogFile(ex);
                errMessage = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes every recurrence row for the task. Errors are only logged, and
        /// SaveTaskRecurrence goes on to insert regardless.
        /// </summary>
        private void DeleteTaskRecurrence(int TaskId)
        {
            try
            {
                // For each modification when a new record is to be inserted in lookup for history maintenance
                // existing one based on task id has to be removed
                using (SqlDal dal = new SqlDal(connectionString))
                {
                    SqlCeCommand command = null;
                    command = dal.Connection.CreateCommand();
                    command.CommandText = "Delete FROM RECURRENCE WHERE TASKID=" + TaskId.ToString();
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                WriteInLogFile(ex);
            }
        }

        /// <summary>
        /// Inserts a new recurrence, replacing any rows the task already has, or updates a modified
        /// one by RecurrenceID; an unchanged existing one is left as it is. Afterwards RecurrenceID
        /// holds the generated or existing ID and IsNew is false. Exceptions are logged and
        /// rethrown, and SaveTask turns them into false.
        /// </summary>
        public void SaveTaskRecurrence(TaskRecurrence taskRecurrence)
        {

            bool isproceed = false;

            try
            {
                string sqlQuery = string.Empty;

                if (taskRecurrence.IsNew == true)
                {
                    // Deleting first means the insert replaces the task's recurrence instead of
                    // adding to it, so GetTaskRecurrence finds a single row.
                    DeleteTaskRecurrence(taskRecurrence.TaskID);
                    sqlQuery = @"Insert into Recurrence (TaskID,StartTime,EndTime,Interval,Recur,RecurValue,RecurKey,RecurKeyValue,RecurKeyValueCondition,RecurStartDate,RecurType,RecurTypeCondition,CreatedBy,CreatedOn,ModifiedBy,ModifiedOn,RecurrenceCompleted) 
                              Values(@TaskID,@StartTime,@EndTime,@Interval,@Recur,@RecurValue,@RecurKey,@RecurKeyValue,@RecurKeyValueCondition,@RecurStartDate,@RecurType,@RecurTypeCondition,@CreatedBy,@CreatedOn,@ModifiedBy,@ModifiedOn,@RecurrenceCompleted)";

                    isproceed = taskRecurrence.IsNew;
                }
                else
                {
                    sqlQuery = @"Update Recurrence  
                                 Set 
                                     StartTime=@StartTime
                                    ,EndTime=@EndTime
                                    ,Interval=@Interval
                                    ,Recur=@Recur
                                    ,RecurValue=@RecurValue
                                    ,RecurKey=@RecurKey
                                    ,RecurKeyValue=@RecurKeyValue
                                    ,RecurKeyValueCondition=@RecurKeyValueCondition
                                    ,RecurStartDate=@RecurStartDate
                                    ,RecurType=@RecurType
                                    ,RecurTypeCondition=@RecurTypeCondition
                                    ,ModifiedBy=@ModifiedBy
                                    ,ModifiedOn=@ModifiedOn
                                    ,RecurrenceCompleted=@RecurrenceCompleted
                                     Where RecurrenceID='" + taskRecurrence.RecurrenceID + @"'";

                    // The update is keyed by RecurrenceID, not TaskID, so an existing object must
                    // carry the ID read from the table. An update never changes the row's TaskID.
                    isproceed = taskRecurrence.IsModified;
                }


                using (SqlDal dal = new SqlDal(connectionString))
                {
                    SqlCeCommand command = null;

                    // As in SaveTask, command stays null when nothing is written. Only new records
                    // reach ExecuteScalar, and new records always pass through this block.
                    if (isproceed == true)
                    {

                        command = dal.Connection.CreateCommand();
                        command.CommandText = sqlQuery;

                        if (taskRecurrence.IsNew == true)
                        {
                            command.Parameters.AddWithValue("TaskID", taskRecurrence.TaskID);
                        }

                        command.Parameters.AddWithValue("StartTime", taskRecurrence.StartTime);
                        command.Parameters.AddWithValue("EndTime", taskRecurrence.EndTime);
                        command.Parameters.AddWithValue("Interval", taskRecurrence.Interval);
                        command.Parameters.AddWithValue("Recur", taskRecurrence.Recur);
                        command.Parameters.AddWithValue("RecurValue", taskRecurrence.RecurValue);
                        command.Parameters.AddWithValue("RecurKey", taskRecurrence.RecurKey);
                        command.Parameters.AddWithValue("RecurKeyValue", taskRecurrence.RecurKeyValue);
                        command.Parameters.AddWithValue("RecurKeyValueCondition", taskRecurrence.RecurKeyValueCondition);
                        command.Parameters.AddWithValue("RecurStartDate", taskRecurrence.RecurStartDate);
                        command.Parameters.AddWithValue("RecurType", taskRecurrence.RecurType);
                        command.Parameters.AddWithValue("RecurTypeCondition", taskRecurrence.RecurTypeCondition);

                        if (taskRecurrence.IsNew == true)
                        {
                            command.Parameters.AddWithValue("CreatedBy", taskRecurrence.CreatedBy);
                            command.Parameters.AddWithValue("CreatedOn", taskRecurrence.CreatedOn);
                        }
                        command.Parameters.AddWithValue("ModifiedBy", taskRecurrence.ModifiedBy);
                        command.Parameters.AddWithValue("ModifiedOn", taskRecurrence.ModifiedOn);
                        command.Parameters.AddWithValue("RecurrenceCompleted", taskRecurrence.RecurrenceCompleted);

                        command.ExecuteNonQuery();

                        if (taskRecurrence.IsNew == true)
                        {
                            command.CommandText = "SELECT @@IDENTITY";
                        }
                    }

                    // In case of new recurrence provide recurrenceid generated in recurrence table
                    object result = (taskRecurrence.IsNew ? command.ExecuteScalar() : taskRecurrence.RecurrenceID);

                    // After an insert the value is @@IDENTITY on this connection. For an existing
                    // record it is the RecurrenceID already held, so the conversion leaves it
                    // unchanged.
                    if (result != null)
                    {
                        taskRecurrence.RecurrenceID = Convert.ToInt32(result);
                        taskRecurrence.IsNew = false;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteInLogFile(ex);
                throw;
            }
        }

        /// <summary>
        /// Deletes the task's recurrence rows and then the task row inside one TransactionScope.
        /// Errors set errMessage and return false. This method issues no delete against
        /// TaskRunHistory.
        /// </summary>
        public bool DeleteTask(ref string errMessage, Task task)
        {
            try
            {
                using (TransactionScope trans = new TransactionScope())
                {
                    using (SqlDal dal = new SqlDal(connectionString))
                    {
                        SqlCeCommand command = null;
                        command = dal.Connection.CreateCommand();
                        // The recurrence rows are removed before the task row they belong to.
                        command.CommandText = "DELETE FROM RECURRENCE WHERE TASKID=" + task.TaskID.ToString();
                        command.ExecuteNonQuery();
                        command.CommandText = "DELETE FROM TASK WHERE TASKID=" + task.TaskID.ToString();
                        command.ExecuteNonQuery();
                    }

                    // Complete is reached only when both deletes succeed. An exception skips it,
                    // and the scope is disposed without committing.
                    trans.Complete();
                }
            }
            catch (Exception ex)
            {
                WriteInLogFile(ex);
                errMessage = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Lists every run-as account, highest ID first. It returns null, not an empty list, when
        /// the query fails.
        /// </summary>
        public List<RunAsUser> GetRunAsAccount()
        {
            List<RunAsUser> runAsUsers = new List<RunAsUser>();

            try
            {
                string sqlQuery = "SELECT * FROM RUNASUSER ORDER BY RUNASUSERID DESC";

                using (SqlDal dal = new SqlDal(connectionString))
                using (SafeDataReader reader = dal.ExecuteReader(sqlQuery))
                {
                    while (reader.Read())
                    {
                        RunAsUser runAsUser = new RunAsUser();
                        BindDataToObject(runAsUser, reader);

                        runAsUsers.Add(runAsUser);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteInLogFile(ex);
                runAsUsers = null;
            }

            return runAsUsers;
        }

        /// <summary>
        /// Inserts or updates a run-as account and returns the same object with its ID set, or
        /// returns null with errMessage filled on failure. When the account is flagged as the
        /// service account, the flag is cleared on every other row, so after a successful call only
        /// this account keeps it.
        /// </summary>
        public RunAsUser SaveRunAsUser(ref string errMessage, RunAsUser runAsUser)
        {
            bool isproceed = false;

            try
            {
                string sqlQuery = string.Empty;

                if (runAsUser.IsNew == true)
                {
                    sqlQuery = @"Insert into RunAsUser (AccountName,UserName,Password,Domain,IsServiceAccount,CreatedBy,CreatedOn,ModifiedBy,ModifiedOn) 
                Values(@AccountName,@UserName,@Password,@Domain,@IsServiceAccount,@CreatedBy,@CreatedOn,@ModifiedBy,@ModifiedOn)";

                    isproceed = runAsUser.IsNew;
                }
                else
                {
                    sqlQuery = @"Update RunAsUser 
                                 Set AccountName=@AccountName
                                    ,UserName=@UserName
                                    ,Password=@Password
                                    ,Domain=@Domain
                                    ,IsServiceAccount=@IsServiceAccount
                                    ,ModifiedBy=@ModifiedBy
                                    ,ModifiedOn=@ModifiedOn
                                    Where RunAsUserID='" + runAsUser.RunAsUserID.ToString() + @"'";

                    isproceed = runAsUser.IsModified;
                }


                using (SqlDal dal = new SqlDal(connectionString))
                {
                    // Unlike the other save methods, the command is always created here, because
                    // it is reused below for the service-account update even when nothing else is
                    // written.
                    SqlCeCommand command = dal.Connection.CreateCommand();

                    if (isproceed == true)
                    {
                        command.CommandText = sqlQuery;

                        command.Parameters.AddWithValue("AccountName", runAsUser.AccountName);
                        command.Parameters.AddWithValue("UserName", runAsUser.UserName);
                        command.Parameters.AddWithValue("Password", runAsUser.Password);
                        command.Parameters.AddWithValue("Domain", runAsUser.Domain);
                        command.Parameters.AddWithValue("IsServiceAccount", runAsUser.IsServiceAccount);
                        if (runAsUser.IsNew == true)
                        {
                            command.Parameters.AddWithValue("CreatedBy", runAsUser.CreatedBy);
                            command.Parameters.AddWithValue("CreatedOn", runAsUser.CreatedOn);
                        }
                        command.Parameters.AddWithValue("ModifiedBy", runAsUser.ModifiedBy);
                        command.Parameters.AddWithValue("ModifiedOn", runAsUser.ModifiedOn);

                        command.ExecuteNonQuery();

                        if (runAsUser.IsNew == true)
                        {
                            command.CommandText = "SELECT @@IDENTITY";
                        }
                    }

                    // In case of new run as user provide runasuserid of user generated in runasuser table
                    object result = (runAsUser.IsNew ? command.ExecuteScalar() : runAsUser.RunAsUserID);
                    // For an existing account, result is its current ID, so the conversion leaves
                    // it unchanged.
                    runAsUser.RunAsUserID = Convert.ToInt32(result);
                    runAsUser.IsNew = false;

                    // The ID must be set before this update so that the <> filter excludes this
                    // account's own row. For example, a new account that gets ID 7 clears the flag
                    // on every row except row 7.
                    if (runAsUser.IsServiceAccount == true)
                    {
                        command.CommandText = "Update RunAsUser Set IsServiceAccount=0 Where RunAsUserID<>'" + runAsUser.RunAsUserID.ToString() + @"'";
                        // ExecuteScalar runs the UPDATE here, and its return value is not used.
                        command.ExecuteScalar();

                    }

                    return runAsUser;
                }
            }
            catch (Exception ex)
            {
                WriteInLogFile(ex);
                errMessage = ex.Message;
                // The caller tells failure apart by the null return, and the reason is in
                // errMessage.
                return null;
            }
        }

        /// <summary>
        /// Deletes one run-as account inside a TransactionScope. Task rows that hold this ID in
        /// their run-as columns are not changed here.
        /// </summary>
        public bool DeleteRunAsUser(ref string errMessage, RunAsUser runAsUser)
        {
            try
            {
                using (TransactionScope trans = new TransactionScope())
                {
                    using (SqlDal dal = new SqlDal(connectionString))
                    {
                        SqlCeCommand command = null;
                        command = dal.Connection.CreateCommand();
                        command.CommandText = "DELETE FROM RUNASUSER WHERE RUNASUSERID=" + runAsUser.RunAsUserID.ToString();
                        command.ExecuteNonQuery();
                    }

                    trans.Complete();
                }
            }
            catch (Exception ex)
            {
                WriteInLogFile(ex);
                errMessage = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads SystemConfig rows: all of them for an empty key, the row whose Name equals key,
        /// or, with matchAll, every name starting with key. Returns null on failure. A null key
        /// also ends up returning null, because key.Equals throws inside the try.
        /// </summary>
        public List<SystemConfig> GetSystemConfig(string key = "", bool matchAll = false)
        {
            List<SystemConfig> systemConfigs = new List<SystemConfig>();

            string sqlQuery = string.Empty;

            try
            {
                // For example, key "Auto" with matchAll gives Name Like @Name bound to "Auto%",
                // and without matchAll it gives Name =@Name bound to "Auto". A % or _ inside key
                // also acts as a LIKE wildcard.
                sqlQuery = "SELECT * FROM SystemConfig " + (key.Equals(string.Empty) ? "" : @" Where Name " + (matchAll ? "Like @Name" : "=@Name"));

                using (SqlDal dal = new SqlDal(connectionString))
                {
                    SqlCeCommand command = null;
                    command = dal.Connection.CreateCommand();
                    command.CommandText = sqlQuery;

                    if (!key.Equals(string.Empty))
                    {
                        command.Parameters.AddWithValue("@Name", matchAll ? key + "%" : key);
                    }

                    using (SafeDataReader reader = new SafeDataReader(command.ExecuteReader()))
                    {
                        while (reader.Read())
                        {
                            SystemConfig systemConfig = new SystemConfig();
                            BindDataToObject(systemConfig, reader);

                            systemConfigs.Add(systemConfig);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A missing database file is not logged, but the caller still gets null.
                if (!ex.Message.Contains("The database file cannot be found.")) WriteInLogFile(ex);
                systemConfigs = null;
            }

            return systemConfigs;
        }

        /// <summary>
        /// Updates the Value of each named setting, stamping ModifiedBy with the Windows user name
        /// and ModifiedOn with the database time. Names with no existing row are skipped, because
        /// only UPDATE is issued. On an error the remaining settings are not written, those already
        /// written stay, and the exception is only logged.
        /// </summary>
        public void UpdateSystemConfig(Dictionary<string, string> settings)
        {
            string sqlQuery;

            try
            {
                using (SqlDal dal = new SqlDal(connectionString))
                {
                    SqlCeCommand command = null;
                    // One command serves every setting. Parameters.Clear stops the previous
                    // iteration's values from piling up under the same names.
                    command = dal.Connection.CreateCommand();

                    foreach (KeyValuePair<string, string> setting in settings)
                    {
                        sqlQuery = @"Update SystemConfig 
                                    Set Value=@Value,ModifiedBy=@ModifiedBy
                                    ,ModifiedOn=GetDate() Where Name=@Name";

                        command.CommandText = sqlQuery;
                        command.Parameters.Clear();
                        // A null value is written as an empty string.
                        command.Parameters.AddWithValue("@Value", setting.Value ?? string.Empty);
                        command.Parameters.AddWithValue("@ModifiedBy", Environment.UserName ?? string.Empty);
                        command.Parameters.AddWithValue("@Name", setting.Key);
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteInLogFile(ex);
            }
        }

        /// <summary>
        /// Returns every history row with its task name, newest first, then purges the oldest rows
        /// once the count is over the configured level. The purge runs after the list is built, so
        /// this call still returns the full list. For example, with level 2500 and 2600 rows, 2600
        /// come back and the 100 oldest are deleted. Returns null on failure.
        /// </summary>
        public List<TaskRunHistory> GetTaskRunHistory()
        {
            List<TaskRunHistory> taskRunHistory = new List<TaskRunHistory>();

            try
            {
                // The INNER JOIN drops history rows whose TaskID is no longer in Task, so the
                // count compared with the purge level covers only rows that still have a task.
                string sqlQuery = @"SELECT TH.TaskRunHistoryID, TH.TaskID, TH.StartTime, TH.EndTime, TH.Status, TH.Error,
                                 TH.CreatedBy, TH.CreatedOn, T.Name AS TaskName
                                FROM Task AS T INNER JOIN
                                TaskRunHistory AS TH ON T.TaskID = TH.TaskID 
                                ORDER BY TH.TaskRunHistoryID DESC";

                using (SqlDal dal = new SqlDal(connectionString))
                using (SafeDataReader reader = dal.ExecuteReader(sqlQuery))
                {
                    while (reader.Read())
                    {
                        TaskRunHistory taskRunHIst = new TaskRunHistory();
                        BindDataToObject(taskRunHIst, reader);

                        taskRunHistory.Add(taskRunHIst);
                    }
                }

                if (taskRunHistory != null && taskRunHistory.Count > _jobHistoryAutoPurgeLevel)
                {
                    DeleteExtraTaskRunHistory();
                }

            }
            catch (Exception ex)
            {
                WriteInLogFile(ex);
                taskRunHistory = null;
            }

            return taskRunHistory;
        }

        /// <summary>
        /// Saves a run-history record, but first marks every other Queued or Running row of the
        /// same task as Error, so that one row per task stays active. For a new record whose ID is
        /// still 0, the &lt;&gt; test matches all of the task's existing rows. This marking goes
        /// through ExecuteQuery, whose errors are only logged, and it runs even when nothing is
        /// saved. Errors from the save itself are logged and rethrown.
        /// </summary>
        public void SaveTaskRunHistory(TaskRunHistory taskRunHistory)
        {

            bool isproceed = false;
            try
            {
                string sqlQuery = string.Empty;

                if (taskRunHistory.IsNew == true)
                {
                    sqlQuery = @"Insert into TaskRunHistory (TaskID,StartTime,EndTime,Status,Error,CreatedBy,CreatedOn) 
                                                Values(@TaskID,@StartTime,@EndTime,@Status,@Error,@CreatedBy,@CreatedOn)";

                    isproceed = taskRunHistory.IsNew;
                }
                else
                {
                    sqlQuery = @"Update TaskRunHistory  
                                 Set 
                                     StartTime=@StartTime
                                    ,EndTime=@EndTime
                                    ,Status=@Status
                                    ,Error=@Error
                                     Where TaskRunHistoryID='" + taskRunHistory.TaskRunHistoryID + @"';";

                    isproceed = taskRunHistory.IsModified;
                }


                // Adding following code to ensure single instance of current job running
                ExecuteQuery(@"Update TaskRunHistory  Set Status='Error'
                                     Where TaskRunHistoryID<>" + taskRunHistory.TaskRunHistoryID + " and Taskid=" + taskRunHistory.TaskID.ToString() +
                                     " and  Status In  ('Queued','Running')");

                using (SqlDal dal = new SqlDal(connectionString))
                {
                    SqlCeCommand command = null;

                    if (isproceed == true)
                    {
                        command = dal.Connection.CreateCommand();
                        command.CommandText = sqlQuery;

                        if (taskRunHistory.IsNew == true)
                        {
                            command.Parameters.AddWithValue("TaskID", taskRunHistory.TaskID);
                        }

                        command.Parameters.AddWithValue("StartTime", taskRunHistory.StartTime);

                        // Hack for resetting empty date
                        if (taskRunHistory.EndTime == DateTime.MinValue || taskRunHistory.EndTime == DateTime.MaxValue)
                        {
                            // An end time of MinValue or MaxValue is stored as NULL, the same way
                            // UpdateTaskNextRunSchedule stores its sentinels.
                            command.Parameters.Add("@EndTime", SqlDbType.DateTime).Value = System.DBNull.Value;
                        }
                        else
                            command.Parameters.AddWithValue("EndTime", taskRunHistory.EndTime);

                        command.Parameters.AddWithValue("Status", taskRunHistory.Status);
                        command.Parameters.AddWithValue("Error", taskRunHistory.Error);
                        if (taskRunHistory.IsNew == true)
                        {
                            command.Parameters.AddWithValue("CreatedBy", taskRunHistory.CreatedBy);
                            command.Parameters.AddWithValue("CreatedOn", taskRunHistory.CreatedOn);
                        }

                        command.ExecuteNonQuery();

                        // The MAX query reuses the @TaskID parameter that is still bound on this
                        // command from the insert.
                        if (taskRunHistory.IsNew == true)
                        {
                            // the job's own newest row: @@IDENTITY of the shared connection may be another job's insert
                            command.CommandText = "SELECT MAX(TaskRunHistoryID) FROM TaskRunHistory WHERE TaskID=@TaskID";
                        }
                    }

                    // In case of new history record provide taskrunhistoryid generated in taskrunhistory table
                    object result = (taskRunHistory.IsNew ? command.ExecuteScalar() : taskRunHistory.TaskRunHistoryID);

                    if (result != null)
                    {
                        taskRunHistory.TaskRunHistoryID = Convert.ToInt32(result);
                        taskRunHistory.IsNew = false;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteInLogFile(ex);
                throw;
            }
        }

        /// <summary>
        /// Runs one non-query statement on its own connection. Errors are logged and swallowed, and
        /// the affected row count is discarded.
        /// </summary>
        private void ExecuteQuery(string sqlQuery)
        {
            try
            {
                using (SqlDal dal = new SqlDal(connectionString))
                {
                    SqlCeCommand command = null;
                    command = dal.Connection.CreateCommand();
                    command.CommandText = sqlQuery;
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                WriteInLogFile(ex);
            }
        }

        /// <summary>
        /// Returns the row count from ExecuteNonQuery, or -2 when the statement throws.
        /// UpdateSchema checks for -2 to stop after a failed ALTER.
        /// </summary>
        public int RunQuery(string sqlQuery)
        {
            int result = 0;

            try
            {
                using (SqlDal dal = new SqlDal(connectionString))
                {
                    SqlCeCommand command = null;
                    command = dal.Connection.CreateCommand();
                    command.CommandText = sqlQuery;
                    result = command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                WriteInLogFile(ex);
                result = -2;
            }

            return result;
        }

        /// <summary>
        /// Fills a DataTable with the query result. It returns null when the failure comes before
        /// the table is created. If Fill itself throws, the table created just before is returned
        /// with whatever it holds.
        /// </summary>
        public DataTable RunQueryandReturnTable(string sqlQuery)
        {
            DataTable dataTable = null;

            try
            {
                using (SqlDal dal = new SqlDal(connectionString))
                {
                    SqlCeCommand command = null;
                    command = dal.Connection.CreateCommand();
                    command.CommandText = sqlQuery;
                    using (SqlCeDataAdapter adapter = new SqlCeDataAdapter(command))
                    {
                        // The table is assigned before Fill runs, which is why a failing Fill
                        // still returns a table instead of null.
                        dataTable = new DataTable();
                        adapter.Fill(dataTable);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteInLogFile(ex);
            }

            return dataTable;
        }

        /// <summary>
        /// Returns the IDs of tasks whose ManualRunningState equals the enum's integer value, or an
        /// empty list on failure.
        /// </summary>
        public List<int> GetTaskswithSpecificManualRunningState(Enums.ManualTaskRunningState state)
        {
            List<int> runningTasks = new List<int>();
            try
            {
                // The enum is written as its number. For example, a member whose value is 2 gives
                // ManualRunningState=2.
                string sqlQuery = "Select taskid from Task Where ManualRunningState=" + ((int)state).ToString();
                using (SqlDal dal = new SqlDal(connectionString))
                using (SafeDataReader reader = dal.ExecuteReader(sqlQuery))
                {
                    while (reader.Read())
                    {
                        runningTasks.Add(Convert.ToInt32(reader[0]));
                    }
                }

            }
            catch (Exception ex)
            {
                WriteInLogFile(ex);
            }

            return runningTasks;
        }

        /// <summary>
        /// Keeps the newest _jobHistoryAutoPurgeLevel rows by TaskRunHistoryId and deletes the
        /// rest; with level 2500 and 2600 rows, the 100 lowest IDs go. Errors are logged and
        /// swallowed.
        /// </summary>
        private void DeleteExtraTaskRunHistory()
        {
            try
            {
                using (SqlDal dal = new SqlDal(connectionString))
                {
                    SqlCeCommand command = null;
                    command = dal.Connection.CreateCommand();
                    // The clamped count from the constructor is spliced in as TOP's number.
                    // Ordering by ID treats higher IDs as newer rows.
                    command.CommandText = "DELETE FROM TaskRunHistory WHERE TaskRunHistoryId NOT IN (SELECT TOP (" + _jobHistoryAutoPurgeLevel.ToString() + ") TaskRunHistoryId FROM TaskRunHistory ORDER BY TaskRunHistoryId DESC)";
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                WriteInLogFile(ex);
            }
        }

        /// <summary>
        /// With no exception the title is logged at Info level, as the Job Saved message is. With
        /// an exception it is logged at Error level, together with the text LoggerDetailedError
        /// builds from that exception.
        /// </summary>
        private void WriteInLogFile(String errorTitle, Exception ex = null)
        {
            if (ex == null)
                log.Info("VelveVio : " + errorTitle);
            else
                log.Error("VelveVio : " + errorTitle + Environment.NewLine + LoggerDetailedError.GetDetailedErrorMessage(ex));
        }

        /// <summary>
        /// This overload is for exception-only logging, and a null exception writes nothing.
        /// </summary>
        private void WriteInLogFile(Exception ex = null)
        {
            if (ex != null)
                this.WriteInLogFile(string.Empty, ex);
        }

        /// <summary>
        /// Brings an older database up to the current layout and returns true when every step is
        /// reached. The steps run in this order: add 28 columns to TaskRunHistory when it has 8,
        /// insert the ApplicationId setting if it is missing, then set its value to the current
        /// machine ID. A failed ALTER returns false at once. Later RunQuery failures are only
        /// logged and still give true.
        /// </summary>
        public bool UpdateSchema()
        {
            bool updation = false;
            StringBuilder alterStatement = new StringBuilder();

            try
            {
                // WHERE 1=0 returns no rows but still returns the column list, which is all that
                // is needed to count the table's columns.
                DataTable dtTaskRunHistory = this.RunQueryandReturnTable("Select * from TaskRunHistory where 1=0");
                int result;

                // Exactly 8 columns triggers the ALTER, and afterwards the table has 36, so this
                // block does not run again on later calls. A null table, or an empty one from a
                // failed Fill, has no columns and skips the block.
                if (dtTaskRunHistory != null && dtTaskRunHistory.Columns.Count == 8)
                {
                    alterStatement.Append("ALTER TABLE TaskRunHistory ADD ");
                    alterStatement.Append("[Progress] nvarchar(60),");
                    alterStatement.Append("DirtoProcess nvarchar(60),");
                    alterStatement.Append("DirCreated nvarchar(60),");
                    alterStatement.Append("DirSkipped nvarchar(60),");
                    alterStatement.Append("FiletoProcess nvarchar(60),");
                    alterStatement.Append("FileCopiedMoved nvarchar(60),");
                    alterStatement.Append("FilesSkipped nvarchar(60),");
                    alterStatement.Append("TotalDataSize nvarchar(60),");
                    alterStatement.Append("TotalDataProcessed nvarchar(60),");
                    alterStatement.Append("DataCopiedMoved nvarchar(60),");
                    alterStatement.Append("DataSkipped nvarchar(60),");
                    alterStatement.Append("LockedFilefoundonSource nvarchar(60),");
                    alterStatement.Append("FileCopiedMovedinNormalway nvarchar(60),");
                    alterStatement.Append("FileCopiedMovedwithVSS nvarchar(60),");
                    alterStatement.Append("FilenotCopiedMovedduetoError  nvarchar(60),");
                    alterStatement.Append("FilenotCopiedMovedduetoLockedonTarget nvarchar(60),");
                    alterStatement.Append("UnabletoCopySecuritytoDirectories nvarchar(60),");
                    alterStatement.Append("UnabletoCopySecuritytoFiles nvarchar(60),");
                    alterStatement.Append("UnabletoCopyAttributestoFiles  nvarchar(60),");
                    alterStatement.Append("DirectoryDeletedfromSourceinMidofcopyOperation  nvarchar(60),");
                    alterStatement.Append("Directoriesnotdiscoveredduetonoaccess  nvarchar(60),");
                    alterStatement.Append("FilesDeletedfromSourceinMidofcopyOperation  nvarchar(60),");
                    alterStatement.Append("DirectoryDeletedfromTargetforMirroring  nvarchar(60),");
                    alterStatement.Append("DirectoryNotDeletedfromTargetforMirroring  nvarchar(60),");
                    alterStatement.Append("FilesDeletedfromTargetforMirroring  nvarchar(60),");
                    alterStatement.Append("FilesNotDeletedfromTargetforMirroring  nvarchar(60),");
                    alterStatement.Append("FilesNotDeletedfromSourceAfterMove  nvarchar(60),");
                    // The last column has no trailing comma, which keeps the comma-separated ADD
                    // list valid. Keep it that way when adding columns.
                    alterStatement.Append("ErrorCount  nvarchar(60)");

                    result = this.RunQuery(alterStatement.ToString());

                    if (result == -2)
                    {
                        updation = false;
                        return updation;
                    }
                }

                // The variable is reused for a SystemConfig lookup. A null result from a failed
                // query skips the insert.
                dtTaskRunHistory = this.RunQueryandReturnTable("Select * from SystemConfig where [Name]='ApplicationId'");
                if (dtTaskRunHistory != null && dtTaskRunHistory.Rows.Count <= 0)
                {
                    // INSERT ... SELECT copies the audit columns from the AutoBackUpLastRun row,
                    // so nothing is inserted when that row does not exist. The machine ID is
                    // spliced in as a string literal.
                    this.RunQuery("Insert into SystemConfig (name,Value,isactive,CreatedBy,CreatedOn,ModifiedBy,ModifiedOn) Select 'ApplicationId','" + Encryption.CurrentMachineId + "',1,CreatedBy,CreatedOn,ModifiedBy,ModifiedOn from SystemConfig Where [Name]='AutoBackUpLastRun'");
                }

                // This runs even when the row already existed, so the stored ID always follows the
                // current machine.
                UpdateAppIdFromOldToNew();
                updation = true;
            }
            catch (Exception ex)
            {
                WriteInLogFile("", ex);
            }

            return updation;
        }

        /// <summary>
        /// Sets the ApplicationId value to Encryption.CurrentMachineId when it differs. It reads
        /// through a new repository instance, which repeats the constructor's configuration read.
        /// </summary>
        void UpdateAppIdFromOldToNew()
        {
            // When GetSystemConfig fails it returns null, and FirstOrDefault on null throws
            // ArgumentNullException. UpdateSchema catches that and returns false.
            var existingAppId = new VelveVioRepository().GetSystemConfig("ApplicationId").FirstOrDefault();
            // A missing row also leads to UpdateSystemConfig, but that method only issues UPDATE,
            // so no row is created here.
            if (existingAppId == null || existingAppId.Value != Encryption.CurrentMachineId)
            {
                var settings = new Dictionary<string, string>();
                settings.Add("ApplicationId", Encryption.CurrentMachineId);
                this.UpdateSystemConfig(settings);
            }
        }

        /// <summary>
        /// Works out a task's next run from its flags and recurrence. MinValue is returned for
        /// JobStatus 1, for manual tasks, for a used-up run count and for a recurring task with no
        /// recurrence. MaxValue is returned for a past one-time start, a recurrence past its end,
        /// and recurring tasks when preserveOldNextScheduledTime is false. The task's existing
        /// NextRunSchedule comes back only for the end-after-occurrences type or when preserve is
        /// true. A non-numeric RecurType or RecurTypeCondition throws from Convert.
        /// </summary>
        public static DateTime GetNextRunTimeforTask(Task task, bool preserveOldNextScheduledTime)
        {
            DateTime nextTaskRun = DateTime.MinValue;

            if (task.JobStatus == 1 || task.RunManual == true)
            {
                nextTaskRun = DateTime.MinValue;
            }
            else
            {
                if (task.RunManual == false && task.RecurrenceScheduled == false)
                {
                    nextTaskRun = task.StartDateTime;

                    // The start must be now or later. A start 30 minutes ahead gives +30 and is
                    // returned; one 30 minutes ago gives -30 and yields MaxValue.
                    if (new TimeSpan(task.StartDateTime.Ticks - DateTime.Now.Ticks).TotalMinutes >= 0)
                        nextTaskRun = task.StartDateTime;
                    else
                    {
                        nextTaskRun = DateTime.MaxValue;
                    }
                }
                else
                {
                    // A recurrence limited to a number of runs is complete once that many runs are done
                    if (task.RecurrenceScheduled && task.TaskRecurrence != null &&
                        task.TaskRecurrence.RecurType == "1" && Convert.ToInt16(task.TaskRecurrence.RecurTypeCondition) <= task.TaskRecurrence.RecurrenceCompleted)
                    {
                        // Example: RecurType "1" with RecurTypeCondition "5" and
                        // RecurrenceCompleted 5 gives 5 <= 5, so MinValue. With 4 completed, the
                        // checks below run instead. RecurType is compared here as the string "1",
                        // not through the enum.
                        nextTaskRun = DateTime.MinValue;
                    }
                    else if (task.RunManual == false && task.RecurrenceScheduled == true && task.TaskRecurrence == null)
                    {
                        nextTaskRun = DateTime.MinValue;
                    }
                    else if (task.RunManual == false && task.RecurrenceScheduled == true && task.TaskRecurrence != null)
                    {

                        DateTime EndDate = DateTime.Now;
                        if (Convert.ToInt32(task.TaskRecurrence.RecurType) == (int)Enums.RecurType.ENDBY)
                        {
                            // Parse End Date
                            DateTime.TryParseExact(task.TaskRecurrence.RecurTypeCondition, "MM-dd-yyyy",
                                                                                CultureInfo.InvariantCulture,
                                                                                DateTimeStyles.None, out EndDate);
                            // TryParseExact leaves MinValue when the text is not in MM-dd-yyyy
                            // form, and that is replaced by now. An unreadable end date therefore
                            // counts as ending today.
                            if (EndDate == DateTime.MinValue)
                                EndDate = DateTime.Now;
                        }

                        // End-after-occurrences returns the stored NextRunSchedule whatever
                        // preserveOldNextScheduledTime says. Its count limit was already checked
                        // above.
                        if (Convert.ToInt32(task.TaskRecurrence.RecurType) == (int)Enums.RecurType.ENDAFTEROCCURANCE)
                            nextTaskRun = task.NextRunSchedule;
                        else if (Convert.ToInt32(task.TaskRecurrence.RecurType) == (int)Enums.RecurType.ENDBY && DateTime.Now.Date > EndDate.Date)
                        {
                            // Today is later than the end date, so the recurrence has ended.
                            nextTaskRun = DateTime.MaxValue;
                        }
                        else
                        {
                            // Validity is tested only on the end date and only outside the
                            // StartTime to EndTime window. It holds when the current time of day
                            // is not after either bound. Example: with a 14:00-16:00 window, 12:00
                            // is valid, while 17:00 is not and gives MaxValue. On every other day,
                            // valid is true.
                            bool valid = Convert.ToInt32(task.TaskRecurrence.RecurType) == (int)Enums.RecurType.ENDBY && DateTime.Now.Date == EndDate.Date
                                                      && !IsCurrentTimeInBetween(DateTime.Now, task.TaskRecurrence.StartTime, task.TaskRecurrence.EndTime) ?
                                                      DateTime.Now.TimeOfDay <= task.TaskRecurrence.EndTime.TimeOfDay && DateTime.Now.TimeOfDay <= task.TaskRecurrence.StartTime.TimeOfDay : true;

                            if (!valid)
                                nextTaskRun = DateTime.MaxValue;
                            else
                            {
                                // GetAllTasks passes false, so loaded recurring tasks get MaxValue
                                // here. A caller passing true keeps the NextRunSchedule already on
                                // the task.
                                if (preserveOldNextScheduledTime)
                                    nextTaskRun = task.NextRunSchedule;
                                else
                                    nextTaskRun = DateTime.MaxValue;
                            }
                        }
                    }
                }
            }
            return nextTaskRun;
        }
        /// <summary>
        /// Tests whether currTime's time of day lies within the inclusive window from sTime to
        /// eTime. Only the hours, minutes and seconds of the two bounds are used.
        /// </summary>
        static bool IsCurrentTimeInBetween(DateTime currTime, DateTime sTime, DateTime eTime)
        {
            var currTS = currTime.TimeOfDay;
            var sDt = new TimeSpan(sTime.Hour, sTime.Minute, sTime.Second);
            var eDt = new TimeSpan(eTime.Hour, eTime.Minute, eTime.Second);
            // Example: for 09:00-17:00, 12:00 is inside and 18:00 is not.
            if (sDt < eDt)
            {
                return (sDt <= currTS && currTS <= eDt);
            }
            // cover overnight gap with reverse check
            else
            {
                // Example: 22:00-02:00 contains 23:30 and 01:00 but not 12:00. Equal bounds also
                // take this branch and match every time, since any time is either at or before the
                // bound, or at or after it.
                return (currTS <= eDt || sDt <= currTS);
            }
        }


        #endregion

    }
}
