using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using VelveVio.DAL;
using Xunit;

namespace VelveVio.Tests
{
    // The main window under Xvfb (DISPLAY), driven through its own handlers as clicks reach them.
    public class GuiTests : IDisposable
    {
        readonly string _folder = Path.Combine(Path.GetTempPath(), "VelveVioGui" + Guid.NewGuid().ToString("N"));
        readonly Task _job;
        readonly VelveVio _window;
        readonly DataGridView _grid;

        public GuiTests()
        {
            Directory.CreateDirectory(Path.Combine(_folder, "src", "sub"));
            File.WriteAllText(Path.Combine(_folder, "src", "a.txt"), "a");
            File.WriteAllText(Path.Combine(_folder, "src", "sub", "b.txt"), "b");
            ResetConnection();
            BaseRepository.ConnectionString = "Data Source=" + Path.Combine(_folder, "VelveVio.sdf");
            string err = "";
            _job = new Task { Name = "Job1", Source = Path.Combine(_folder, "src"), Destination = Path.Combine(_folder, "dst"), OptionKey = "0", RunManual = true, IsNew = true };
            Assert.True(new VelveVioRepository().SaveTask(ref err, _job), err);

            _window = new VelveVio();
            _window.Show();
            _grid = Get<DataGridView>("dataGridViewJobTasks");
            Get<TabControl>("tabsConfigurations").SelectedIndex = 1;
        }

        public void Dispose()
        {
            Get<Timer>("tmrTaskExe").Enabled = Get<Timer>("tmrServiceStatus").Enabled = false;
            MelneRia.TaskScheduler scheduler = Get<MelneRia.TaskScheduler>("_taskScheduler");
            if (scheduler != null) scheduler.Enabled = false;
            _window.Dispose();
            ResetConnection();
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        static void ResetConnection()
        {
            FieldInfo instance = typeof(SqlDbLayer).GetField("m_Instance", BindingFlags.NonPublic | BindingFlags.Static);
            ((SqlDbLayer)instance.GetValue(null))?.Dispose();
            instance.SetValue(null, null);
        }

        T Get<T>(string name) => (T)typeof(VelveVio).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_window);

        void Click(string handler, object sender = null, EventArgs e = null) =>
            typeof(VelveVio).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(object), e == null ? typeof(EventArgs) : e.GetType() }, null)
                .Invoke(_window, new[] { sender ?? _window, e ?? EventArgs.Empty });

        // Selects the job's row as a click on it does.
        void Select(string name)
        {
            int row = _grid.Rows.Cast<DataGridViewRow>().Single(r => ((Task)r.DataBoundItem).Name == name).Index;
            _grid.CurrentCell = _grid.Rows[row].Cells["JobName"];
            Click("dataGridViewJobTasks_CellMouseClick", _grid, new DataGridViewCellEventArgs(3, row));
        }

        // Pumps the window's messages until the condition holds (or the time is up).
        static bool WaitFor(Func<bool> condition, int seconds = 60)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < end) { Application.DoEvents(); System.Threading.Thread.Sleep(50); }
            return condition();
        }

        // Answers the next message box with the given button.
        static void Answer(DialogResult result)
        {
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                if (box != null) { timer.Stop(); box.DialogResult = result; }
            };
            timer.Start();
        }

        [Fact]
        public void WindowOpensWithItsTabsAndTheJobsTabShowsTheSavedJob()
        {
            Assert.Equal(new[] { "INFO", "JOBS", "STATUSLOG", "CONFIGURATION" }, Get<TabControl>("tabsConfigurations").TabPages.Cast<TabPage>().Select(p => p.Text));
            Assert.True(Get<Button>("btnNew").Visible);
            Assert.Equal("Job1", ((Task)_grid.Rows.Cast<DataGridViewRow>().Single().DataBoundItem).Name);
        }

        [Fact]
        public void RunNowCopiesTheFilesAndTheGridShowsTheJobDone()
        {
            Select("Job1");
            Get<Button>("btnSchAction").PerformClick();

            Assert.True(WaitFor(() => ((Task)_grid.Rows[0].DataBoundItem).Progress.StartsWith("100;") && Get<System.Collections.Generic.List<Task>>("_taskRunList").Count == 0));
            Assert.Equal("a", File.ReadAllText(Path.Combine(_folder, "dst", "a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(_folder, "dst", "sub", "b.txt")));
        }

        [Fact]
        public void DuplicateGivesANewNameAndDeleteRemovesIt()
        {
            Select("Job1");
            Click("bt_Duplicate_Click");
            Assert.Equal(new[] { "Copy of Job1", "Job1" }, new VelveVioRepository().GetAllTasks(true).Select(t => t.Name).OrderBy(n => n));
            Assert.Equal("Copy of Job1", ((Task)_grid.Rows[0].DataBoundItem).Name);

            Select("Copy of Job1");
            Answer(DialogResult.Yes);
            Click("dgvJobs_CellContentClick", _grid, new DataGridViewCellEventArgs(_grid.Columns["Del"].Index, _grid.CurrentRow.Index));
            Assert.Equal(new[] { "Job1" }, new VelveVioRepository().GetAllTasks(true).Select(t => t.Name));
            Assert.Equal(new[] { "Job1" }, _grid.Rows.Cast<DataGridViewRow>().Select(r => ((Task)r.DataBoundItem).Name));
        }

        [Fact]
        public void DisabledJobIsNotRun()
        {
            Select("Job1");
            Click("disableJobButton_Click", new ToolStripMenuItem("Disable Job"));
            Assert.Equal(1, new VelveVioRepository().GetAllTasks(true).Single().JobStatus);

            Select("Job1");
            Click("btnStart_Click");
            WaitFor(() => false, 3);
            Assert.False(Directory.Exists(Path.Combine(_folder, "dst")));
            Assert.Empty(Get<System.Collections.Generic.List<Task>>("_taskRunList"));
        }
    }
}
