/*
 * Tests the copy engine end to end. Each test writes files under a temporary source tree, saves a
 * job with a copy option, flags and filters into a fresh database, loads it back and runs it
 * through TaskRun. The checks then read the destination tree, the job's run-history row and its
 * log file. The constructor sets up the repository and its schema for each test, after the
 * connection string points at that test's folder. Two tests go past TaskRun: one calls
 * FileOperation.ExecuteProcess directly, and the other catches the job's mail with a small SMTP
 * listener on the loopback address.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using MelneRia;
using VelveVio.DAL;
using Xunit;
using static VelveVio.DAL.Enums;

namespace VelveVio.Tests
{
    // Jobs saved in a fresh database and run through TaskRun.Run, as the programs run them, on temporary folders.
    public class EngineTests : IDisposable
    {
        /// <summary>
        /// One folder per test instance holds src, dst, logs and the database file, and Dispose
        /// deletes it.
        /// </summary>
        readonly string _folder = Path.Combine(Path.GetTempPath(), "VelveVioEngine" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Only the source is created in the constructor. The run makes the destination, except
        /// where a test builds it on purpose.
        /// </summary>
        readonly string _source, _target;
        readonly VelveVioRepository _repository;

        public EngineTests()
        {
            _source = Path.Combine(_folder, "src");
            _target = Path.Combine(_folder, "dst");
            // Creates src with sub/deep inside it; MoveRemovesTheSources expects even these
            // folders to be gone after a move.
            Directory.CreateDirectory(Path.Combine(_source, "sub", "deep"));
            TestSupport.ResetConnection();
            BaseRepository.ConnectionString = "Data Source=" + Path.Combine(_folder, "VelveVio.sdf");
            // Settings are reset only after the connection string points at this test's database.
            CommonFunction.ResetSettings();
            // the programs configure log4net at start; the job log's appender is added by the Logger
            ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Configured = true;
            _repository = new VelveVioRepository();
            // Builds the tables in the new database file; Run saves jobs and reads TaskRunHistory
            // through them.
            _repository.UpdateSchema();
        }

        public void Dispose()
        {
            TestSupport.ResetConnection();
            Directory.Delete(_folder, true);
        }


        /// <summary>
        /// Writes each relative path under src with the path itself as content, creating parent
        /// folders as needed. A target file's text therefore shows which source file it came from,
        /// e.g. sub/deep/c.txt holds "sub/deep/c.txt".
        /// </summary>
        void Write(params string[] files)
        {
            foreach (string file in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(_source, file)));
                File.WriteAllText(Path.Combine(_source, file), file);
            }
        }

        bool InTarget(string relative)
        {
            // Checks only that the file exists, not its content.
            return File.Exists(Path.Combine(_target, relative));
        }

        // Saves the job, loads it back and runs it; returns its run-history row.
        DataRow Run(TaskCopyOption option, string flags = "", Action<Task> setup = null)
        {
            // A new name on each call lets one test save several jobs. OptionKey holds the
            // option's number as text, and the log goes to logs/job.log under the test folder.
            var task = new Task { Name = "job" + Guid.NewGuid().ToString("N"), Source = _source, Destination = _target, IsNew = true, TaskConcurrency = 1,
                OptionKey = ((int)option).ToString(), OptionFlagValue = flags, OptionMiscValue = "0", LogPath = Path.Combine(_folder, "logs", "job.log") };
            // setup runs before saving, so the filters or mail fields it sets are stored and read
            // back.
            setup?.Invoke(task);
            string error = "";
            // SaveTask fills error on failure, and that text becomes the assert message.
            Assert.True(_repository.SaveTask(ref error, task), error);
            // The job is reloaded from the database so the run uses what was stored. The files and
            // history are checked as soon as Run returns.
            new TaskRun(_repository.GetAllTasks(task.TaskID).Single(), TaskExecutionWay.Manually).Run();
            // Single requires exactly one history row for the new job's TaskID; the tests compare
            // its columns as strings.
            return _repository.RunQueryandReturnTable("select * from TaskRunHistory where TaskID=" + task.TaskID).Rows.Cast<DataRow>().Single();
        }

        [Fact]
        public void CopyAllCopiesTheTreeWithHistoryAndLog()
        {
            Write("a.txt", "sub/b.txt", "sub/deep/c.txt");
            // Three files are written, and the history shows three to process, three copied and
            // none in error.
            DataRow history = Run(TaskCopyOption.COPYALL);
            Assert.Equal("sub/deep/c.txt", File.ReadAllText(Path.Combine(_target, "sub", "deep", "c.txt")));
            Assert.True(InTarget("a.txt") && InTarget("sub/b.txt"));
            Assert.Equal(new object[] { "Successful", "3", "3", "0" }, new[] { history["Status"], history["FiletoProcess"], history["FileCopiedMoved"], history["FilenotCopiedMovedduetoError"] });
            Assert.Contains("File Copied/Moved : 3", File.ReadAllText(Path.Combine(_folder, "logs", "job.log")));
        }

        [Fact]
        public void CopyChangesCopiesOnlyChangedFiles()
        {
            Write("a.txt", "sub/b.txt");
            // A first job copies both files; a.txt is then changed so that only it differs from
            // the target.
            Run(TaskCopyOption.COPYALL);
            File.AppendAllText(Path.Combine(_source, "a.txt"), "changed");
            DataRow history = Run(TaskCopyOption.COPYCHANGES);
            Assert.Equal("a.txtchanged", File.ReadAllText(Path.Combine(_target, "a.txt")));
            // The second job copies the changed a.txt and skips the unchanged sub/b.txt, so both
            // counts are 1.
            Assert.Equal(new object[] { "1", "1" }, new[] { history["FileCopiedMoved"], history["FilesSkipped"] });
        }

        [Fact]
        public void MirrorRemovesWhatTheSourceDoesNotHold()
        {
            Write("a.txt", "sub/b.txt");
            // The target holds a folder and a file that the source lacks.
            Directory.CreateDirectory(Path.Combine(_target, "gone"));
            File.WriteAllText(Path.Combine(_target, "gone", "x.txt"), "x");
            File.WriteAllText(Path.Combine(_target, "old.txt"), "old");
            DataRow history = Run(TaskCopyOption.MIRROR);
            Assert.True(InTarget("a.txt") && InTarget("sub/b.txt"));
            Assert.False(InTarget("old.txt") || Directory.Exists(Path.Combine(_target, "gone")));
            // Both counts are 1: old.txt is the one file counted, while gone/x.txt is removed
            // along with its folder.
            Assert.Equal(new object[] { "1", "1" }, new[] { history["FilesDeletedfromTargetforMirroring"], history["DirectoryDeletedfromTargetforMirroring"] });
        }

        [Fact]
        public void MoveRemovesTheSources()
        {
            Write("a.txt", "sub/deep/c.txt");
            Run(TaskCopyOption.MOVE);
            Assert.True(InTarget("a.txt") && InTarget("sub/deep/c.txt"));
            // A move leaves src with no files and no folders, including the sub/deep tree the
            // constructor made.
            Assert.Empty(Directory.GetFileSystemEntries(_source));
        }

        [Fact]
        public void DirWithRootCreatesOnlyTheFoldersUnderTheSourceName()
        {
            Write("a.txt", "sub/deep/c.txt");
            // The flags are the flag's number as text. The target gets the source folder's own
            // name, src, as the root of the copied folders and receives no files.
            Run(TaskCopyOption.DIR, ((int)TaskCopyFlag.COPYASROOT).ToString());
            Assert.True(Directory.Exists(Path.Combine(_target, "src", "sub", "deep")));
            Assert.Empty(Directory.GetFiles(_target, "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void FileAndFolderFiltersChooseWhatIsCopied()
        {
            Write("a.txt", "a.tmp", "sub/b.txt", "sub/b.tmp", "skip/c.txt", "other/d.txt");
            // The excluded folder is given as a full path. FileInc keeps only the .txt files, and
            // skip is left out.
            Run(TaskCopyOption.COPYALL, setup: t => { t.FileInc = "*.txt"; t.FolderExc = Path.Combine(_source, "skip"); });
            Assert.True(InTarget("a.txt") && InTarget("sub/b.txt") && InTarget("other/d.txt"));
            Assert.False(InTarget("a.tmp") || InTarget("sub/b.tmp") || InTarget("skip/c.txt"));

            // The target is cleared so that the second job's result is seen on its own.
            Directory.Delete(_target, true);
            // Here the included folder is given as the bare name sub, and .tmp files are excluded.
            Run(TaskCopyOption.COPYALL, setup: t => { t.FileExc = "*.tmp"; t.FolderInc = "sub"; });
            Assert.True(InTarget("sub/b.txt"));
            Assert.False(InTarget("sub/b.tmp") || InTarget("skip/c.txt") || InTarget("other/d.txt"));
        }

        [Fact]
        public void FolderExcludeKeepsASiblingWhoseNameStartsTheSame()
        {
            // skipped begins with the same letters as skip, yet skipped/d.txt must still be copied
            // while skip/c.txt is not.
            Write("skip/c.txt", "skipped/d.txt");
            Run(TaskCopyOption.COPYALL, setup: t => t.FolderExc = Path.Combine(_source, "skip"));
            Assert.True(InTarget("skipped/d.txt"));
            Assert.False(InTarget("skip/c.txt"));
        }

        [Fact]
        public void ExecuteProcessEndsAProcessThatOutlastsItsTimeout()
        {
            // A FileOperation built directly, with no task and the /COPYALL option; only
            // ExecuteProcess and ProcessIds are used.
            var copy = new FileOperation(null, 1, _source, _target, "", "", "", "", "/COPYALL", "", 1, "", "", "", "", "", "", TaskExecutionWay.Manually, "", 0, 0, false, false, false, "job", _folder);
            string output;
            var watch = System.Diagnostics.Stopwatch.StartNew();
            // sleep 20 outlasts the timeout argument. Finishing within ten seconds shows the
            // process was ended rather than waited for, and ProcessIds is empty afterwards.
            copy.ExecuteProcess("sleep", "20", _folder, 500, out output);
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10));
            Assert.Empty(copy.ProcessIds);
        }

        [Fact]
        public void UnregisteredCopyKeepsFiveFilesPerFolder()
        {
            // Six files in one folder, f1.txt to f6.txt.
            Write(Enumerable.Range(1, 6).Select(i => "sub/f" + i + ".txt").ToArray());
            DataRow history = Run(TaskCopyOption.COPYALL);
            // Only five arrive, and the history counts five files to process, not six.
            Assert.Equal(5, Directory.GetFiles(Path.Combine(_target, "sub")).Length);
            Assert.Equal("5", history["FiletoProcess"]);
        }

        [Fact]
        public void FailedCopyIsLoggedAndNotTakenAsMoved()
        {
            // a file where the target's folder goes: the copy into it fails, and the log says why
            Write("a.txt", "sub/b.txt");
            Directory.CreateDirectory(_target);
            // A file named sub sits where the target's sub folder must go. Copying sub/b.txt
            // therefore fails, and the log names that source file.
            File.WriteAllText(Path.Combine(_target, "sub"), "file");
            Run(TaskCopyOption.COPYALL);
            Assert.Contains("Error in Copying file " + Path.Combine(_source, "sub", "b.txt"), File.ReadAllText(Path.Combine(_folder, "logs", "job.log")));

            // a move with locked-file copy onto a target that cannot be replaced (immutable here): the source stays
            Directory.Delete(_target, true);
            Directory.CreateDirectory(_target);
            string old = Path.Combine(_target, "a.txt");
            File.WriteAllText(old, "old");
            if (!Chattr("+i", old)) return; // chattr needs root and a file system that keeps the flag
            // The finally clears the immutable flag even if the run throws, so Dispose can still
            // delete the target.
            try { Run(TaskCopyOption.MOVE, ((int)TaskCopyFlag.LOCKED).ToString()); }
            finally { Chattr("-i", old); }
            // The source keeps its content, so the failed replace was not counted as a move.
            Assert.Equal("a.txt", File.ReadAllText(Path.Combine(_source, "a.txt")));
        }

        static bool Chattr(string change, string file)
        {
            // Runs chattr on the quoted path and reports success as exit code 0. It is used both
            // to set and to clear the flag.
            using (var chattr = System.Diagnostics.Process.Start("chattr", change + " \"" + file + "\""))
            {
                chattr.WaitForExit();
                return chattr.ExitCode == 0;
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task MailOfTheJobReachesTheSmtpServer()
        {
            // Port 0 lets the system pick a free port. That port is read back from LocalEndpoint
            // and stored as MailPort, so the job's mail goes to this listener.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _repository.UpdateSystemConfig(new Dictionary<string, string> { { "MailPort", ((IPEndPoint)listener.LocalEndpoint).Port.ToString() } });
            // The receiver starts on a pool thread before the job runs, so it is already waiting
            // when the mail is sent.
            var received = System.Threading.Tasks.Task.Run(() => Receive(listener));
            Write("a.txt");
            Run(TaskCopyOption.COPYALL, setup: t => { t.IsMailActive = true; t.MailTO = "ops@localhost"; });
            // WhenAny with a 20-second delay bounds the wait: if no mail comes, the assert fails
            // instead of the test hanging on the receiver.
            Assert.Same(received, await System.Threading.Tasks.Task.WhenAny(received, System.Threading.Tasks.Task.Delay(20000)));
            listener.Stop();
            // The collected message text must contain the job's success line.
            Assert.Contains("Job Successful", await received);
        }

        // A minimal SMTP server: accepts one message and returns it.
        static string Receive(TcpListener listener)
        {
            using (TcpClient client = listener.AcceptTcpClient())
            {
                var reader = new StreamReader(client.GetStream());
                var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
                var mail = new StringBuilder();
                bool data = false;
                // The server greets first, since SMTP clients wait for the server to speak.
                writer.WriteLine("220 localhost");
                // Reads command lines until a QUIT line arrives or the client closes the stream.
                for (string line; (line = reader.ReadLine()) != null && !line.StartsWith("QUIT");)
                {
                    // In DATA mode every line except the lone dot is kept. Otherwise each line
                    // gets a reply: 354 after DATA, and 250 to anything else, including the dot
                    // that ends the message.
                    if (data && line != ".") mail.AppendLine(line);
                    else writer.WriteLine(!data && line.StartsWith("DATA") ? "354 go on" : "250 OK");
                    // Switches modes, e.g. "DATA" turns data on, "Subject: x" is then appended,
                    // and "." turns it off again.
                    data = data ? line != "." : line.StartsWith("DATA");
                }
                // Sent after QUIT, before the client is closed.
                writer.WriteLine("221 bye");
                return mail.ToString();
            }
        }
    }
}
