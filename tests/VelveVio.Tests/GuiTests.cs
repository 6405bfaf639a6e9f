/*
 * Tests the main window with one saved job, Job1, which copies a small src tree into dst, in a
 * fresh database. Each test shows the window, selects the JOBS tab and drives it mostly by calling
 * its private handlers through reflection, passing the sender and event arguments a click would
 * bring. Dialogs and message boxes are answered by OnModal and AnswerMessage, registered before
 * the handler that opens them. Results are checked in the database, the bound grids and the file
 * system. Background runs are awaited with WaitFor, which pumps the window's messages on the test
 * thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using VelveVio.DAL;
using Xunit;
using static VelveVio.Tests.TestSupport;

namespace VelveVio.Tests
{
    // The main window under Xvfb (DISPLAY), driven through its own handlers as clicks reach them.
    public class GuiTests : IDisposable
    {
        /// <summary>
        /// One folder per test instance holds the database, src and dst.
        /// </summary>
        readonly string _folder = Path.Combine(Path.GetTempPath(), "VelveVioGui" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Saved before the window opens; SaveTask gives it the TaskID that later tests use in
        /// their queries.
        /// </summary>
        readonly Task _job;
        readonly VelveVio _window;
        readonly DataGridView _grid;
        /// <summary>
        /// Holds the texts of the message boxes that AnswerMessage answers.
        /// </summary>
        readonly System.Collections.Generic.List<string> _messages = new System.Collections.Generic.List<string>();

        public GuiTests()
        {
            Directory.CreateDirectory(Path.Combine(_folder, "src", "sub"));
            // The contents "a" and "b" are checked in dst after a run.
            File.WriteAllText(Path.Combine(_folder, "src", "a.txt"), "a");
            File.WriteAllText(Path.Combine(_folder, "src", "sub", "b.txt"), "b");
            TestSupport.ResetConnection();
            BaseRepository.ConnectionString = "Data Source=" + Path.Combine(_folder, "VelveVio.sdf");
            string err = "";
            // OptionKey "0" and RunManual true. dst is not created here, so its presence shows
            // that a run happened.
            _job = new Task { Name = "Job1", Source = Path.Combine(_folder, "src"), Destination = Path.Combine(_folder, "dst"), OptionKey = "0", RunManual = true, IsNew = true };
            // Saving before the window is made lets the window load Job1 into its grid.
            Assert.True(new VelveVioRepository().SaveTask(ref err, _job), err);

            _window = new VelveVio();
            _window.Show();
            _grid = Get<DataGridView>("dataGridViewJobTasks");
            // Index 1 is the JOBS tab, per the tab order asserted below.
            Get<TabControl>("tabsConfigurations").SelectedIndex = 1;
        }

        public void Dispose()
        {
            // The window is disposed and the connection reset before the folder holding the
            // database is deleted.
            DisposeWindow(_window);
            TestSupport.ResetConnection();
            // An IOException from the delete is swallowed, so teardown does not fail a test that
            // passed.
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }


        T Get<T>(string name) => TestSupport.Get<T>(_window, name);

        /// <summary>
        /// Looks up the private handler by name and by the runtime type of e, so handlers taking
        /// (object, EventArgs) and (object, DataGridViewCellEventArgs) are both found. sender
        /// defaults to the window and e to EventArgs.Empty.
        /// </summary>
        void Click(string handler, object sender = null, EventArgs e = null) =>
            typeof(VelveVio).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(object), e == null ? typeof(EventArgs) : e.GetType() }, null)
                .Invoke(_window, new[] { sender ?? _window, e ?? EventArgs.Empty });

        // Takes in the jobs changed in the database, as the window's timer does.
        void Refresh() => typeof(VelveVio).GetMethod("RefreshTaskList", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_window, null);

        // Selects the job's row as a click on it does.
        void Select(string name)
        {
            // Single requires exactly one row bound to a job of that name.
            int row = _grid.Rows.Cast<DataGridViewRow>().Single(r => ((Task)r.DataBoundItem).Name == name).Index;
            // CurrentCell is set as a click would set it, and the handler is then called with
            // column 3 and the row's index.
            _grid.CurrentCell = _grid.Rows[row].Cells["JobName"];
            Click("dataGridViewJobTasks_CellMouseClick", _grid, new DataGridViewCellEventArgs(3, row));
        }

        // Pumps the window's messages until the condition holds (or the time is up).
        static bool WaitFor(Func<bool> condition, int seconds = 60)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            // DoEvents runs the window's pending messages and timers on this thread, with 50 ms
            // sleeps in between.
            while (!condition() && DateTime.Now < end) { Application.DoEvents(); System.Threading.Thread.Sleep(50); }
            // Returns the last check, so a time-out hands false to Assert.True. WaitFor(() =>
            // false, 3) simply pumps messages for three seconds.
            return condition();
        }

        [Fact]
        public void WindowOpensWithItsTabsAndTheJobsTabShowsTheSavedJob()
        {
            // The tabs in their order; CONFIGURATION, at index 3, is the tab the later tests
            // select.
            Assert.Equal(new[] { "INFO", "JOBS", "STATUSLOG", "CONFIGURATION" }, Get<TabControl>("tabsConfigurations").TabPages.Cast<TabPage>().Select(p => p.Text));
            Assert.True(Get<Button>("btnNew").Visible);
            Assert.Equal("Job1", ((Task)_grid.Rows.Cast<DataGridViewRow>().Single().DataBoundItem).Name);
        }

        [Fact]
        public void GridFormattingTipsTheFirstCellAndPassesOverTheHeaders()
        {
            // Cell (0,0) is formatted with the job's TaskID, and its tooltip becomes that ID.
            Function.GridView_CellFormatting(_grid, new DataGridViewCellFormattingEventArgs(0, 0, _job.TaskID, typeof(string), new DataGridViewCellStyle()));
            // Row -1 is the header row, and this call must return without throwing.
            Function.GridView_CellFormatting(_grid, new DataGridViewCellFormattingEventArgs(3, -1, "Job", typeof(string), new DataGridViewCellStyle()));
            Assert.Equal(_job.TaskID.ToString(), _grid.Rows[0].Cells[0].ToolTipText);
        }

        [Fact]
        public void RunNowCopiesTheFilesAndTheGridShowsTheJobDone()
        {
            Select("Job1");
            // btnSchAction starts the selected job.
            Get<Button>("btnSchAction").PerformClick();

            // The run is done when the bound job's Progress starts with "100;" and the private
            // _taskRunList has emptied.
            Assert.True(WaitFor(() => ((Task)_grid.Rows[0].DataBoundItem).Progress.StartsWith("100;") && Get<System.Collections.Generic.List<Task>>("_taskRunList").Count == 0));
            Assert.Equal("a", File.ReadAllText(Path.Combine(_folder, "dst", "a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(_folder, "dst", "sub", "b.txt")));
        }

        [Fact]
        public void DuplicateGivesANewNameAndDeleteRemovesIt()
        {
            // a job with a recurrence that has run once: the copy gets a recurrence of its own, the original keeps its count
            new VelveVioRepository().RunQuery("Insert into Recurrence (TaskID,RecurrenceCompleted) values (" + _job.TaskID + ",1)");
            // Bumping ModifiedOn lets Refresh take the change in.
            new VelveVioRepository().RunQuery("Update Task Set ModifiedOn=GetDate() Where TaskID=" + _job.TaskID);
            Refresh();
            Select("Job1");
            Click("bt_Duplicate_Click");
            Assert.Equal(new[] { "Copy of Job1", "Job1" }, new VelveVioRepository().GetAllTasks(true).Select(t => t.Name).OrderBy(n => n));
            // Ordered by TaskID: the original keeps 1, and the copy, with the higher ID, starts at
            // 0.
            Assert.Equal(new[] { 1, 0 }, new VelveVioRepository().GetAllTasks(true).OrderBy(t => t.TaskID).Select(t => t.TaskRecurrence.RecurrenceCompleted));
            // The copy comes first in the grid.
            Assert.Equal("Copy of Job1", ((Task)_grid.Rows[0].DataBoundItem).Name);

            Select("Copy of Job1");
            // Yes answers the delete confirmation that the Del cell click brings up.
            OnModal(box => box.DialogResult = DialogResult.Yes);
            Click("dgvJobs_CellContentClick", _grid, new DataGridViewCellEventArgs(_grid.Columns["Del"].Index, _grid.CurrentRow.Index));
            Assert.Equal(new[] { "Job1" }, new VelveVioRepository().GetAllTasks(true).Select(t => t.Name));
            Assert.Equal(new[] { "Job1" }, _grid.Rows.Cast<DataGridViewRow>().Select(r => ((Task)r.DataBoundItem).Name));
        }

        [Fact]
        public void DuplicateTheDatabaseRefusesIsNotAdded()
        {
            // A trigger that aborts every insert into Task with the message "database is full", so
            // saving the duplicate fails.
            new VelveVioRepository().RunQuery("Create Trigger NoNewJob Before Insert On Task Begin Select Raise(Abort, 'database is full'); End");
            Select("Job1");
            AnswerMessage(_messages);
            Click("bt_Duplicate_Click");
            // The database's message reaches the user in a single box, and the grid keeps only
            // Job1.
            Assert.Contains("database is full", _messages.Single());
            Assert.Equal(new[] { "Job1" }, _grid.Rows.Cast<DataGridViewRow>().Select(r => ((Task)r.DataBoundItem).Name));
        }

        [Fact]
        public void LogFileColumnTakesAJobWithoutALogFileAndAClickOnItsHeader()
        {
            ((Task)_grid.Rows[0].DataBoundItem).LogPath = null;
            // With LogPath cleared on the bound job, the log file cell formats to an empty string.
            Assert.Equal("", _grid.Rows[0].Cells["LogFile"].FormattedValue);
            // A click on the LogFile column's header, row -1, must not throw.
            Click("DisplayLogFile", _grid, new DataGridViewCellEventArgs(_grid.Columns["LogFile"].Index, -1));
        }

        [Fact]
        public void DisabledJobIsNotRun()
        {
            // a scheduled job run now, then disabled once the window has taken in the end of that run, is not run again
            new VelveVioRepository().RunQuery("Update Task Set RunManual=0,StartDateTime='2099-01-01 00:00:00',ModifiedOn=GetDate() Where TaskID=" + _job.TaskID);
            Refresh();
            Select("Job1");
            // btnStart_Click runs the selected job now, and Refresh then takes in the changed job.
            Click("btnStart_Click");
            Refresh();
            // The run is over once b.txt has been copied and RunNow is cleared in the database.
            Assert.True(WaitFor(() => File.Exists(Path.Combine(_folder, "dst", "sub", "b.txt")) && !new VelveVioRepository().GetAllTasks(true).Single().RunNow));
            Refresh();
            // dst is removed, so a second run would show itself by creating it again.
            Directory.Delete(Path.Combine(_folder, "dst"), true);
            Select("Job1");
            // The handler is called with a menu item as sender, and the job's JobStatus becomes 1.
            Click("disableJobButton_Click", new ToolStripMenuItem("Disable Job"));
            Assert.Equal(1, new VelveVioRepository().GetAllTasks(true).Single().JobStatus);

            Select("Job1");
            Click("btnStart_Click");
            // Pumps messages for three seconds. A missing dst and an empty run list afterwards
            // show that nothing was started.
            WaitFor(() => false, 3);
            Assert.False(Directory.Exists(Path.Combine(_folder, "dst")));
            Assert.Empty(Get<System.Collections.Generic.List<Task>>("_taskRunList"));
        }

        // Configuration tab

        void FillCredentials(Form dialog, string user, string password, bool serviceAccount)
        {
            TestSupport.Get<TextBox>(dialog, "txtUserName").Text = user;
            TestSupport.Get<TextBox>(dialog, "txtPassword").Text = password;
            TestSupport.Get<CheckBox>(dialog, "chkServiceAccount").Checked = serviceAccount;
            TestSupport.Get<Button>(dialog, "btnSave").PerformClick();
        }

        [Fact]
        public void RunAsUsersAreAddedEditedAndDeletedWithTheirPasswordsEncrypted()
        {
            Get<TabControl>("tabsConfigurations").SelectedIndex = 3;
            // Both users are added with the service account box ticked.
            OnModal(d => FillCredentials(d, "alice", "secret", true));
            Click("btnAddNewRunAsUser_Click");
            OnModal(d => FillCredentials(d, "bob", "pw2", true));
            Click("btnAddNewRunAsUser_Click");

            var users = new VelveVioRepository().GetRunAsAccount();
            RunAsUser alice = users.Single(u => u.UserName == "alice");
            // The stored password differs from what was typed and decrypts back to it.
            Assert.NotEqual("secret", alice.Password);
            Assert.Equal("secret", Common.Encryption.Decrypt(alice.Password));
            // After both were added as service accounts, only bob, the later one, is still marked
            // as one.
            Assert.Equal(new[] { "bob" }, users.Where(u => u.IsServiceAccount).Select(u => u.UserName));

            DataGridView grid = Get<DataGridView>("dgvRunAsAccounts");
            grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().Single(r => ((RunAsUser)r.DataBoundItem).UserName == "alice").Cells["UserName"];
            OnModal(d => FillCredentials(d, "alice2", "secret", false));
            // The EditAcc cell of alice's row opens the dialog, which renames her alice2 and
            // clears the service box.
            Click("dgvRunAsAccounts_CellContentClick", grid, new DataGridViewCellEventArgs(grid.Columns["EditAcc"].Index, grid.CurrentRow.Index));
            Assert.Equal(new[] { "alice2", "bob" }, new VelveVioRepository().GetRunAsAccount().Select(u => u.UserName).OrderBy(n => n));

            grid.CurrentCell = grid.Rows[1].Cells["UserName"]; // the bottom row
            // Yes confirms the delete, and the message box that follows is then answered.
            OnModal(box => { box.DialogResult = DialogResult.Yes; AnswerMessage(_messages); });
            Click("dgvRunAsAccounts_CellContentClick", grid, new DataGridViewCellEventArgs(grid.Columns["DelAcc"].Index, grid.CurrentRow.Index));
            // Row 1 held alice2, so only bob is left in the database and in the grid, and the
            // window stays open.
            Assert.Equal(new[] { "bob" }, new VelveVioRepository().GetRunAsAccount().Select(u => u.UserName));
            Assert.True(_window.Visible);
            Assert.Equal(new[] { "bob" }, grid.Rows.Cast<DataGridViewRow>().Select(r => ((RunAsUser)r.DataBoundItem).UserName));
        }

        [Fact]
        public void EmptyUserNameIsRefused()
        {
            Get<TabControl>("tabsConfigurations").SelectedIndex = 3;
            OnModal(d =>
            {
                // Registered inside the callback, so it answers the refusal shown after the
                // dialog's Save.
                AnswerMessage(_messages);
                FillCredentials(d, "", "pw", false);
                // The callback closes the dialog after the refusal, so Click can return.
                d.Close();
            });
            Click("btnAddNewRunAsUser_Click");
            Assert.Equal("Please enter the user name.", _messages.Single());
            // No account is saved.
            Assert.Empty(new VelveVioRepository().GetRunAsAccount());
        }

        [Fact]
        public void MailSettingsAndConcurrencyAreSavedAndReadBack()
        {
            // The mail settings dialog's boxes are found by control name, and its Save button by
            // its text.
            OnModal(d => { ((TextBox)d.Controls["MailServer"]).Text = "smtp.local"; ((TextBox)d.Controls["MailPassword"]).Text = "mailpw"; d.Controls.OfType<Button>().First(b => b.Text == "Save").PerformClick(); });
            Click("creatToolStripMenuItem_Click");
            // MailSystemConfig holds the server under the key MAILSERVER.
            Assert.Equal("smtp.local", Function.MailSystemConfig["MAILSERVER"]);
            CommonFunction.ResetSettings();
            // After ResetSettings, the mail helper's private m_Password holds the saved password
            // in plain text.
            Assert.Equal("mailpw", TestSupport.Get<string>(CommonFunction.EmailHelper, "m_Password"));

            Get<TabControl>("tabsConfigurations").SelectedIndex = 3;
            Get<NumericUpDown>("numericUpConcurrent").Value = 3;
            AnswerMessage(_messages);
            // The AnswerMessage registered above answers the box this change shows. The value is
            // stored as the text "3".
            Click("btnChangeConcurrency_Click");
            Assert.Equal("3", new VelveVioRepository().GetSystemConfig("AppConcurrentThread").Single().Value);
        }

        [Fact]
        public void BackupNowWritesACopyOfTheDatabase()
        {
            AnswerMessage(_messages);
            Click("btnBackUp_Click");
            // The backup is named VelveVio_ plus today's date as yyyyMMdd, with the .sdf
            // extension, in a BackUp folder beside the database.
            string backup = Path.Combine(_folder, "BackUp", "VelveVio_" + DateTime.Now.ToString("yyyyMMdd") + ".sdf");
            Assert.True(File.Exists(backup));
            TestSupport.ResetConnection();
            // The backup is opened as the database so its configuration can be read.
            BaseRepository.ConnectionString = "Data Source=" + backup;
            // The copy is the database file itself (rows still in its -wal file are not in it).
            Assert.Equal("6", new VelveVioRepository().GetSystemConfig("AppConcurrentThread").Single().Value);
        }

        [Fact]
        public void BackupFolderPickedWithTheButtonIsSaved()
        {
            Get<TabControl>("tabsConfigurations").SelectedIndex = 3;
            // SelectedPath is set on the window's dialog before it opens, so accepting the dialog
            // keeps _folder as the choice.
            Get<FolderBrowserDialog>("folderBrowserBackUp").SelectedPath = _folder;
            OnModal(dialog => dialog.AcceptButton.PerformClick());
            Click("btnSetAutoBackUpFolder_Click");
            // The chosen folder is saved as AutoBackUpFolder.
            Assert.Equal(_folder, new VelveVioRepository().GetSystemConfig("AutoBackUpFolder").Single().Value);
        }
    }
}
