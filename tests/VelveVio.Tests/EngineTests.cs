using System;
using System.IO;
using System.Linq;
using System.Reflection;
using MelneRia;
using VelveVio.DAL;
using Xunit;

namespace VelveVio.Tests
{
    // Jobs saved in a fresh database and run through TaskRun.Run on temporary folders.
    public class EngineTests : IDisposable
    {
        readonly string _folder = Path.Combine(Path.GetTempPath(), "VelveVioEngine" + Guid.NewGuid().ToString("N"));
        readonly string _source, _target;

        public EngineTests()
        {
            _source = Path.Combine(_folder, "src");
            _target = Path.Combine(_folder, "dst");
            Directory.CreateDirectory(Path.Combine(_source, "sub", "deep"));
            ResetConnection();
            BaseRepository.ConnectionString = "Data Source=" + Path.Combine(_folder, "VelveVio.sdf");
            // the programs configure log4net at start; the job log's appender is added by the Logger
            ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Configured = true;
        }

        public void Dispose()
        {
            ResetConnection();
            Directory.Delete(_folder, true);
        }

        static void ResetConnection()
        {
            FieldInfo instance = typeof(SqlDbLayer).GetField("m_Instance", BindingFlags.NonPublic | BindingFlags.Static);
            ((SqlDbLayer)instance.GetValue(null))?.Dispose();
            instance.SetValue(null, null);
        }

        void Write(string relative, string text)
        {
            File.WriteAllText(Path.Combine(_source, relative), text);
        }

        bool InTarget(string relative)
        {
            return File.Exists(Path.Combine(_target, relative));
        }

        // Saves the job, loads it back as the programs do and runs it; returns the run's history row.
        TaskRunHistory Run(Enums.TaskCopyOption option, string flags = "", Action<Task> setup = null)
        {
            var task = new Task { Name = "job" + Guid.NewGuid().ToString("N"), Source = _source, Destination = _target, IsNew = true,
                OptionKey = ((int)option).ToString(), OptionFlagValue = flags, OptionMiscValue = "0", LogPath = Path.Combine(_folder, "logs", "job.log"), TaskConcurrency = 1 };
            setup?.Invoke(task);
            string error = "";
            var repository = new VelveVioRepository();
            repository.UpdateSchema();
            Assert.True(repository.SaveTask(ref error, task), error);
            new TaskRun(repository.GetAllTasks(task.TaskID).Single(), Enums.TaskExecutionWay.Manually).Run();
            return repository.GetTaskRunHistory().Single(h => h.TaskID == task.TaskID);
        }

        [Fact]
        public void CopyAllCopiesTheTreeAndRecordsTheRun()
        {
            Write("a.txt", "a");
            Write(Path.Combine("sub", "b.txt"), "bb");
            Write(Path.Combine("sub", "deep", "c.txt"), "ccc");
            TaskRunHistory history = Run(Enums.TaskCopyOption.COPYALL);
            Assert.Equal("ccc", File.ReadAllText(Path.Combine(_target, "sub", "deep", "c.txt")));
            Assert.True(InTarget("a.txt") && InTarget(Path.Combine("sub", "b.txt")));
            Assert.Equal("Successful", history.Status);
            Assert.Contains("File Copied/Moved : 3", File.ReadAllText(Path.Combine(_folder, "logs", "job.log")));
        }
    }
}
