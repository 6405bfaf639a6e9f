/*
 * Tests the job wizard and the job editor by showing the forms, setting their controls and
 * pressing their buttons, then reading the saved job back from a fresh database. Each test gets
 * its own temporary folder, which holds the database file and the source, destination and log
 * folders. A modal dialog blocks the click that opens it, so every answer (OnModal, AnswerMessage,
 * AnswerFileDialog) is registered before the click or handler call that shows the dialog. Private
 * handlers that have no button to press are invoked by reflection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using VelveVio.DAL;
using Xunit;
using static VelveVio.Tests.TestSupport;

namespace VelveVio.Tests
{
    // The job editors opened as the main window opens them, driven through their own controls and handlers
    // (needs an X display, e.g. Xvfb). Modal dialogs and message boxes are answered by a timer.
    public class EditorTests : IDisposable
    {
        /// <summary>
        /// A new folder per test class instance, and xUnit makes a new instance for each test, so
        /// no two tests share a database or files.
        /// </summary>
        readonly string _folder = Path.Combine(Path.GetTempPath(), "VelveVioEditors" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// AnswerMessage fills this with the texts of the message boxes it answers, and the asserts
        /// read it after the click.
        /// </summary>
        readonly List<string> _messages = new List<string>();

        public EditorTests()
        {
            Directory.CreateDirectory(_folder);
            // The connection is reset before the connection string is pointed at this test's
            // database file. Dispose resets it again before deleting the folder that holds that
            // file.
            ResetConnection();
            BaseRepository.ConnectionString = "Data Source=" + Path.Combine(_folder, "VelveVio.sdf");
        }

        public void Dispose()
        {
            ResetConnection();
            // The recursive delete removes the database together with every folder that Folder or
            // the editors created.
            Directory.Delete(_folder, true);
        }


        /// <summary>
        /// Runs the named button's Click handler as a press would, synchronously, so any dialog it
        /// opens must already have its answer registered.
        /// </summary>
        static void Click(Form form, string button) => Get<Button>(form, button).PerformClick();

        /// <summary>
        /// Creates the subfolder if needed and returns its full path. CreateDirectory accepts an
        /// existing folder, so calling Folder("src") again gives the same path, which the asserts
        /// compare against the stored job.
        /// </summary>
        string Folder(string name) => Directory.CreateDirectory(Path.Combine(_folder, name)).FullName;


        // Mono's file dialog opens in the folder that ~/.mono/mwf_config remembers; one that is gone (a former run's
        // temp folder) falls back to ~/Desktop, missing under a bare HOME, and OK then stops on a message box. Open in path's folder.
        static void AnswerFileDialog(string path, Action then = null)
        {
            // MWFConfig is internal to Mono's WinForms assembly, so it is found by name through
            // reflection and its static SetValue is invoked.
            typeof(FileDialog).Assembly.GetType("System.Windows.Forms.MWFConfig").GetMethod("SetValue")
                .Invoke(null, new object[] { "FileDialog", "LastFolder", Path.GetDirectoryName(path) });
            OnModal(dialog =>
            {
                // The modal form shown is Mono's inner dialog form. Its private owner field holds
                // the FileDialog, whose private file name box and open/save button are set and
                // pressed here.
                object fileDialog = dialog.GetType().GetField("owner", Any).GetValue(dialog);
                ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", Any).GetValue(fileDialog)).Text = path;
                ((Button)typeof(FileDialog).GetField("openSaveButton", Any).GetValue(fileDialog)).PerformClick();
                // Runs only after OK has been pressed, so an answer registered here, such as
                // AnswerMessage, goes to the next modal box and not to the file dialog itself.
                then?.Invoke();
            });
        }

        static void AddFilter(Scheduler editor, string button, string name)
        {
            // The answer is registered before the click because the button opens the name dialog
            // modally, and Click does not return until that dialog closes.
            OnModal(dialog => { Get<TextBox>(dialog, "txtFileName").Text = name; ((Button)dialog.AcceptButton).PerformClick(); });
            Click(editor, button);
        }

        Scheduler OpenEditor(Task task, Action<Task> saved)
        {
            // The editor gets an empty job list alongside the task it edits.
            Scheduler editor = new Scheduler(task, new BindingList<Task>());
            // The callback receives the task carried by the event, and the tests reload it from
            // the database by its TaskID.
            editor.SavedNotification += (s, e) => saved(e.Task);
            editor.Show();
            Get<TabControl>(editor, "tabControl1").SelectedIndex = 1; // the filters
            // Every editor test fills in a name and two distinct folders; the wizard test shows an
            // empty name or equal folders being refused.
            Get<TextBox>(editor, "txtJobName").Text = "Editor job";
            Get<TextBox>(editor, "txtSource").Text = Folder("src");
            Get<TextBox>(editor, "txtDestination").Text = Folder("dst");
            return editor;
        }

        [Fact]
        public void WizardWalksItsPanelsRefusesBadInputAndFinishSavesTheJob()
        {
            SchedulerWizard wizard = new SchedulerWizard(new Task { IsNew = true, IsModified = false }, new BindingList<Task>());
            Task saved = null;
            wizard.SavedNotification += (s, e) => saved = e.Task;
            wizard.Show();
            // The first Next moves from the opening panel to panel 2.
            Click(wizard, "btnNext");
            Assert.Equal(2, wizard.PanelIndex);

            // The chained assignment gives source and destination the same folder while the job
            // name stays empty.
            Get<TextBox>(wizard, "txtSource").Text = Get<TextBox>(wizard, "txtDestination").Text = Folder("src");
            AnswerMessage(_messages);
            Click(wizard, "btnNext");
            // Next is refused and the panel stays at 2. The two Contains checks on the same Single
            // message show that one message box lists both complaints.
            Assert.Equal(2, wizard.PanelIndex);
            Assert.Contains("Please enter a Job Name", _messages.Single());
            Assert.Contains("Source and Destination folder can not be same.", _messages.Single());

            Get<TextBox>(wizard, "txtSchedularName").Text = "Wizard job";
            Get<TextBox>(wizard, "txtDestination").Text = Folder("dst");
            Click(wizard, "btnNext");
            // The stored OptionKey of "1" is checked against this mirror choice.
            Get<RadioButton>(wizard, "rbMirror").Checked = true;
            Click(wizard, "btnNext");
            // The log file is given without an extension, and the stored LogPath ends in
            // wizard.txt.
            Get<TextBox>(wizard, "txtLogFile").Text = Path.Combine(_folder, "log", "wizard");
            Click(wizard, "btnNext");
            Assert.Equal(5, wizard.PanelIndex);
            // Panel 5 is the confirmation summary, which begins with the job name.
            Assert.StartsWith("Job Name : Wizard job", Get<RichTextBox>(wizard, "rtbConfirmation").Text);
            // Next on the summary finishes the wizard: it ends up disposed, and saved holds the
            // task whose TaskID loads the stored row.
            Click(wizard, "btnNext");

            Assert.True(wizard.IsDisposed);
            Task stored = new VelveVioRepository().GetAllTasks(saved.TaskID).Single();
            Assert.Equal(new[] { "Wizard job", Folder("src"), Folder("dst"), "1", Path.Combine(_folder, "log", "wizard.txt") },
                new[] { stored.Name, stored.Source, stored.Destination, stored.OptionKey, stored.LogPath });
        }

        [Fact]
        public void WizardImportOfAFileWithABlankLineSaysItFailed()
        {
            SchedulerWizard wizard = new SchedulerWizard(new Task { IsNew = true, IsModified = false }, new BindingList<Task>());
            wizard.Show();
            string file = Path.Combine(_folder, "filters.cfg");
            // Two valid filter lines with an empty line between them.
            File.WriteAllLines(file, new[] { "File,1,*.tmp,Exclude", "", "Folder,1,keep,Include" });
            // The message box is answered only once the file dialog is done.
            AnswerFileDialog(file, () => AnswerMessage(_messages));
            // The import handler is private, so it is invoked by reflection with the wizard as
            // sender.
            wizard.GetType().GetMethod("cb_BtnImport_Click", Any).Invoke(wizard, new object[] { wizard, EventArgs.Empty });
            wizard.Close();
            // The blank line leads to exactly one message box, which reports the error.
            Assert.StartsWith("Error Occurred =", _messages.Single());
        }

        [Fact]
        public void EditorSavesFiltersOptionsLogMailAndRecurrenceAndCancelReverts()
        {
            Task task = new Task { IsNew = true, IsModified = false }, saved = null;
            Scheduler editor = OpenEditor(task, t => saved = t);
            AddFilter(editor, "btnAddFolderPattern", "keep");
            AddFilter(editor, "btnAddFilePattern", "*.tmp");
            AddFilter(editor, "btnAddFilePattern", "*.bak");
            // Filters added through the dialog come in as Include, so keep and *.bak land in the
            // Inc fields. Setting the bound FileLookup's Include_Exclude to Exclude moves *.tmp
            // into FileExc.
            Get<DataGridView>(editor, "dgFiles").Rows.Cast<DataGridViewRow>().Select(r => (FileLookup)r.DataBoundItem)
                .First(f => f.Description == "*.tmp").Include_Exclude = "Exclude";
            Get<RadioButton>(editor, "rbMirror").Checked = true;
            Get<CheckBox>(editor, "chkCopySecurity").Checked = true;
            Get<CheckBox>(editor, "chkLogActive").Checked = Get<CheckBox>(editor, "chkLogChange").Checked = true;
            Get<TextBox>(editor, "txtLogPath").Text = Path.Combine(_folder, "log", "editor");
            // The stored job's LogSize is checked as 5, taken from this box.
            Get<TextBox>(editor, "txtLogChangeMB").Text = "5";
            Get<CheckBox>(editor, "chkMailTo").Checked = true;
            Get<TextBox>(editor, "txtMailTo").Text = "ops@localhost";
            // Both radio buttons are checked by the chained assignment; the stored job comes back
            // with RecurrenceScheduled true and RunManual false.
            Get<RadioButton>(editor, "rdoRunSchedular").Checked = Get<RadioButton>(editor, "chkRunWRecurrence").Checked = true;
            // The recurrence dialog opened by the link gets the weekly choice and is accepted, and
            // the stored Recur is checked as "2".
            OnModal(dialog => { ((RadioButton)dialog.Controls.Find("rbWEEKLY", true)[0]).Checked = true; ((Button)dialog.AcceptButton).PerformClick(); });
            // The link handler is private, so it is called by reflection with a link event
            // argument that carries no link.
            editor.GetType().GetMethod("lnkRecurrencePattern_LinkClicked", Any).Invoke(editor, new object[] { editor, new LinkLabelLinkClickedEventArgs(null) });
            // button1 saves the job, and SavedNotification hands over the task.
            Click(editor, "button1");

            Task stored = new VelveVioRepository().GetAllTasks(saved.TaskID).Single();
            // The expected values follow the order of the fields listed below. FolderExc stays
            // empty because no folder filter was excluded.
            Assert.Equal(new[] { "keep", "", "*.bak", "*.tmp", "1", "1", "0,2", Path.Combine(_folder, "log", "editor.txt"), "ops@localhost", "2" },
                new[] { stored.FolderInc, stored.FolderExc, stored.FileInc, stored.FileExc, stored.OptionKey, stored.OptionFlagValue,
                    stored.OptionMiscValue, stored.LogPath, stored.MailTO, stored.TaskRecurrence.Recur });
            Assert.True(stored.IsMailActive && stored.RecurrenceScheduled && !stored.RunManual && stored.LogSize == 5);
            // Saving writes IDs back into the original task's FilesLookup: its two file filters
            // hold 1 and 2.
            Assert.Equal(new[] { 1, 2 }, task.FilesLookup.Where(f => f.Type == "File").Select(f => f.ID).OrderBy(i => i));

            Task reverted = null;
            // The stored job, with its three filters, is opened again.
            editor = OpenEditor(stored, t => reverted = t);
            AddFilter(editor, "btnAddFolderPattern", "more");
            // button2 cancels. SavedNotification still fires, and the task it carries has lost the
            // added folder filter: FolderInc is still keep and FilesLookup holds only the three
            // saved filters.
            Click(editor, "button2");
            Assert.Equal("keep", reverted.FolderInc);
            Assert.Equal(3, reverted.FilesLookup.Count);
        }

        [Fact]
        public void ExportedFiltersImportIntoAnotherJob()
        {
            Scheduler editor = OpenEditor(new Task { IsNew = true, IsModified = false }, t => { });
            AddFilter(editor, "btnAddFolderPattern", "keep"); // each grid's first filter
            // *.tmp is then marked Exclude through the grid's bound item, so the export holds one
            // included folder and one excluded file.
            AddFilter(editor, "btnAddFilePattern", "*.tmp");
            ((FileLookup)Get<DataGridView>(editor, "dgFiles").Rows[0].DataBoundItem).Include_Exclude = "Exclude";
            string file = Path.Combine(_folder, "filters.cfg");
            // The export's save dialog is answered before the button that opens it is clicked.
            AnswerFileDialog(file);
            Click(editor, "btnBackupFileFilters");
            Assert.True(File.Exists(file));
            editor.Close();

            Task other = new Task { IsNew = true, IsModified = false };
            editor = OpenEditor(other, t => { });
            AnswerFileDialog(file);
            // Restore loads both kinds of filter from the exported file into the new job. The
            // folder grid then shows one row, and the file grid's first row is *.tmp.
            Click(editor, "btnRestoreFolderFilters");
            Assert.Equal(new[] { "File *.tmp Exclude", "Folder keep Include" },
                other.FilesLookup.Select(f => f.Type + " " + f.Description + " " + f.Include_Exclude).OrderBy(s => s));
            Assert.Equal(1, Get<DataGridView>(editor, "dgFolder").Rows.Count);
            Assert.Equal("*.tmp", Get<DataGridView>(editor, "dgFiles").Rows[0].Cells["Description"].Value);
        }
    }
}
