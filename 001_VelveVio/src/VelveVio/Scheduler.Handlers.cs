/*
 * Event handlers for the Scheduler form's task settings: folder and file pickers, the
 * include/exclude lookup grids, log path, recurrence, run mode and copy mode. Lookup entries live
 * in Task.FilesLookup. AddToLookup and DelFromLookup change that list and then call LoadGrid,
 * which splits it into the file and folder grids. Those grids can be exported to a comma-separated
 * .cfg file. Importing a .cfg file fills Task's FileInc, FileExc, FolderInc and FolderExc strings.
 * Several run-mode handlers skip their warnings while initLoad is true, so they stay quiet while
 * the form is being populated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Data;
using VelveVio.DAL;
using System.IO;
using System.ServiceProcess;
using MelneRia;
using VelveVio.Common;

namespace VelveVio
{
    public partial class Scheduler : Form
    {
        private void btnSrcBrowse_Click(object sender, EventArgs e)
        {
            // GetFolder returns an empty string on cancel, so the textbox keeps its old value
            // unless the user picks a folder.
            string szFolder = GetFolder();
            if (!string.IsNullOrEmpty(szFolder)) txtSource.Text = szFolder;
        }

        private void btnTargetBrowse_Click(object sender, EventArgs e)
        {
            string szFolder = GetFolder();
            if (!string.IsNullOrEmpty(szFolder)) txtDestination.Text = szFolder;
        }

        /// <summary>
        /// Shared by both browse buttons. It shows the folder dialog owned by this form and returns
        /// the selected path, or "" if the dialog result is anything other than OK.
        /// </summary>
        private string GetFolder()
        {
            DialogResult dr = FolderBrowserDlg.ShowDialog(this);
            if (dr == DialogResult.OK)
            {
                return FolderBrowserDlg.SelectedPath.ToString();
            }
            return "";
        }

        private void RefreshthreadCount_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Setting Handled to true swallows the key, so the textbox rejects any key for which
            // Function.isNonNumericKey returns true.
            e.Handled = Function.isNonNumericKey(e);
        }

        private void threadCount_Enter(object sender, KeyEventArgs e)
        {
            // Keeps the threads checkbox in step with the count box: it is checked only when the
            // box holds at least one character.
            chkUseThreads.Checked = txtNoOfConcurrentFileCopy.Text.Length > 0;
        }

        private void chkLogFile_CheckedChanged(object sender, EventArgs e)
        {
        }

        private void btnFolderInc_Click(object sender, EventArgs e)
        {
            DialogResult dr = FolderBrowserDlg.ShowDialog();
            if (dr == DialogResult.OK)
            {
                string szValue = FolderBrowserDlg.SelectedPath;
                // Stores the full selected path as a Folder entry marked Include.
                AddToLookup(szValue, "Folder", "Include");
            }
        }

        private void btnFolderDelLookup_Click(object sender, EventArgs e)
        {
            if (dgFolder.SelectedCells != null && dgFolder.SelectedCells.Count > 0)
            {
                // Reads the ID from the current row's FID cell, which LoadGrid binds to
                // FileLookup.ID. Convert.ToInt16 throws on text that is not numeric or that
                // exceeds 32767.
                string szId = dgFolder.CurrentRow.Cells["FID"].Value.ToString();
                if (!szId.Equals(string.Empty) && szId.Length > 0)
                {
                    DelFromLookup(Convert.ToInt16(szId), "Folder");
                }
            }
        }

        private void btnFileInc_Click(object sender, EventArgs e)
        {
            // ValidateNames is turned off only while the dialog is open, then restored to its
            // previous value.
            bool validateNames = openFileDlgPath.ValidateNames;
            openFileDlgPath.ValidateNames = false;
            DialogResult dr = openFileDlgPath.ShowDialog();
            openFileDlgPath.ValidateNames = validateNames;
            if (dr == DialogResult.OK)
            {
                // SafeFileName holds only the file name without its directory, so file lookups
                // store bare names, unlike folder lookups.
                string szValue = openFileDlgPath.SafeFileName;
                AddToLookup(szValue, "File", "Include");
            }
        }

        private void btnFileDelLookup_Click(object sender, EventArgs e)
        {
            if (dgFiles.SelectedCells != null && dgFiles.SelectedCells.Count > 0)
            {
                // Here the ID comes from the "ID" column of dgFiles, the file grid's counterpart
                // of FID.
                string szId = dgFiles.CurrentRow.Cells["ID"].Value.ToString();
                if (!szId.Equals(string.Empty) && szId.Length > 0)
                {
                    DelFromLookup(Convert.ToInt16(szId), "File");
                }
            }
        }

        /// <summary>
        /// Adds one lookup entry unless an entry with the same Description and Type already exists.
        /// IDs are numbered per Type: the new ID is one more than the highest ID already used by
        /// that Type. Example: File IDs 1 and 3 exist, so Max gives 3 and the new file gets 4,
        /// whatever IDs the folders use. If the Type has no entries yet, FLIdx stays 0 and becomes
        /// 1.
        /// </summary>
        private void AddToLookup(string p_Desription, string p_Type, string p_IncludeExclude)
        {
            if (p_Desription.Length == 0) return;
            int FLIdx = 0;

            if (p_Desription.Length > 0)
            {
                // Creates the list on first use so that the Any, Max and Add calls below have
                // something to work on.
                if (Task.FilesLookup == null) Task.FilesLookup = new List<FileLookup>();
                // Max throws on an empty sequence, so it is only evaluated after Any confirms an
                // entry of this Type exists.
                if (Task.FilesLookup.Any(f => f.Type.Equals(p_Type)))
                    FLIdx =
                        (from n in Task.FilesLookup
                         where n.Type.Equals(p_Type)
                         select n.ID).Max();

                FLIdx++;
                // Matching is exact and case-sensitive through string.Equals, so "A.txt" and
                // "a.txt" count as different entries.
                FileLookup existingLookup =
                    Task.FilesLookup
          .Where((f) => (f.Description.Equals(p_Desription) == true && f.Type.Equals(p_Type) == true)).FirstOrDefault();

                if (existingLookup == null)
                {
                    Task.FilesLookup.Add(new FileLookup()
                    {
                        ID = FLIdx,
                        Description = p_Desription,
                        Type = p_Type,
                        Include_Exclude = p_IncludeExclude
                    });
                    // The grids are rebound only when something was added; a duplicate leaves both
                    // the list and the grids unchanged.
                    LoadGrid();
                }
            }
        }

        /// <summary>
        /// Removes the first entry whose ID and Type both match. The Type must be checked too,
        /// because file and folder IDs are numbered separately and can repeat across the two types.
        /// IDs of zero or less return at once.
        /// </summary>
        private void DelFromLookup(int p_id, string p_type)
        {
            if (p_id <= 0 || Task.FilesLookup == null) return;

            FileLookup existingLookup =
                        Task.FilesLookup
              .Where((f) => (f.ID == p_id && f.Type.Equals(p_type) == true)).FirstOrDefault();

            if (existingLookup != null)
            {
                Task.FilesLookup.Remove(existingLookup);
                LoadGrid();
            }


        }

        /// <summary>
        /// Rebuilds both grids from Task.FilesLookup, showing the highest IDs, and so the newest
        /// entries, first. Setting DataSource to null before assigning the new list forces the grid
        /// to rebind even when the source changed in place. Column bindings are set by name, so the
        /// designer columns ID, Description, Inc_Exc, FID, FDescription and FInc_Exc must exist.
        /// ClearSelection leaves no row selected after a reload.
        /// </summary>
        public void LoadGrid()
        {
            if (Task.FilesLookup == null) return;
            List<FileLookup> Files =
                    Task.FilesLookup
                  .Where((f) => (f.Type.Equals("File") == true)).OrderByDescending((v) => v.ID).Distinct().ToList();

            dgFiles.AutoGenerateColumns = false;
            dgFiles.RowHeadersVisible = false;
            dgFiles.DataSource = null;
            dgFiles.DataSource = Files;
            dgFiles.Columns["ID"].DataPropertyName = "ID";
            dgFiles.Columns["Description"].DataPropertyName = "Description";
            dgFiles.Columns["Inc_Exc"].DataPropertyName = "Include_Exclude";
            dgFiles.ClearSelection();

            List<FileLookup> Folder =
                 Task.FilesLookup
                    .Where((f) => (f.Type.Equals("Folder") == true)).OrderByDescending((v) => v.ID).ToList();

            dgFolder.AutoGenerateColumns = false;
            dgFolder.RowHeadersVisible = false;
            dgFolder.DataSource = null;
            dgFolder.DataSource = Folder;
            dgFolder.Columns["FID"].DataPropertyName = "ID";
            dgFolder.Columns["FDescription"].DataPropertyName = "Description";
            dgFolder.Columns["FInc_Exc"].DataPropertyName = "Include_Exclude";
            dgFolder.ClearSelection();
        }

        /// <summary>
        /// Joins the Description of every entry matching both the type and the include/exclude
        /// flag, separated by commas. Example: two File entries marked Include, "a.txt" and
        /// "b.txt", give "a.txt,b.txt". A null or empty list gives an empty string, and so does a
        /// list with no matching entries.
        /// </summary>
        private string GetLookupValue(List<FileLookup> p_Lookup, string p_FileFolder, string p_incExc)
        {
            if (p_Lookup != null && p_Lookup.Count() != 0)
            {
                return string.Join(",", p_Lookup.Where((f) => f.Include_Exclude.Equals(p_incExc) && f.Type.Equals(p_FileFolder))
                .Select((f) => f.Description).ToArray()).ToString();
            }
            else
                return string.Empty;
        }

        #region Progress Grid
        
        private void UnselectAll(object sender, EventArgs e)
        {
            // Only bound grids are cleared, so this is harmless before LoadGrid has run.
            if (dgFiles.DataSource != null) dgFiles.ClearSelection();
            if (dgFolder.DataSource != null) dgFolder.ClearSelection();
        }
        #endregion Progress Grid

        private void btnLogFileBrowse_Click(object sender, EventArgs e)
        {
            // CheckFileExists is turned off so the user can name a log file that does not exist
            // yet. Afterwards it is set back to true, not to its earlier value.
            openFileDlgPath.FileName = "";
            openFileDlgPath.CheckFileExists = false;
            DialogResult dr = openFileDlgPath.ShowDialog();
            if (dr == DialogResult.OK)
            {
               txtLogPath.Text = openFileDlgPath.FileName;
            }
            openFileDlgPath.CheckFileExists = true;
        }

        private void lnkRecurrencePattern_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The dialog starts from the task's current recurrence. Its TaskRecurrence is copied
            // back however the dialog was closed.
            Recurrence r = new Recurrence(Task.TaskRecurrence);
            r.ShowDialog(this);
            Task.TaskRecurrence = r.TaskRecurrence;
        }

        #region Schedule
        private void chkSchedule_CheckedChanged(object sender, EventArgs e)
        {
            groboxSchedule.Enabled = rdoRunSchedular.Checked;
        }

        private void rbRunManually_CheckedChanged(object sender, EventArgs e)
        {
            groboxSchedule.Enabled = !rbRunManually.Checked;
            
        }

        private void rbStartSpecificDate_CheckedChanged(object sender, EventArgs e)
        {
            gboxScheduledDate.Visible = rdoRunSchedular.Checked;
            // The date and time pickers are usable only while the scheduled-run option is
            // selected.
            dtpSchTime.Enabled = dtpSchDate.Enabled = rdoRunSchedular.Checked;  
        }

        #endregion

        private void rbRunOnService_CheckedChanged(object sender, EventArgs e)
        {
            // The scheduled-date group is hidden only in manual mode.
            gboxScheduledDate.Visible = !rbRunManually.Checked;
            dtpSchTime.Enabled = dtpSchDate.Enabled = rdoRunSchedular.Checked;

            // Run-on-service together with run-manually is refused. The service option is
            // unchecked and the reason is shown, but only after initial loading, so loading saved
            // settings shows no dialog.
            if (rbRunManually.Checked && rbRunOnService.Checked && (!initLoad))
            {
                rbRunOnService.Checked = false;
                MessageBox.Show("Run on Service can only be run on schedule. Selecting \"Run Manually\" will always be run under the logged in user context and the application has to remain open and the user session must stay logged in until the job completes." + System.Environment.NewLine +
                                "In order for the job to run under a service account, schedule the job to start at a specific time.", messageTitle, MessageBoxButtons.OK);
            }
        }

        private void btnExportCfgFilter_Click(object sender, EventArgs e)
        {
            try
            {
                StringBuilder szBuild = new StringBuilder();
                // Each row is written as "File," or "Folder," followed by its first three cell
                // values, one line per row. A null cell value throws, and the catch below reports
                // it.
                foreach (DataGridViewRow dgr in dgFiles.Rows)
                {
                    szBuild.Append("File," + dgr.Cells[0].Value.ToString() +
                                    "," + dgr.Cells[1].Value.ToString() +
                                    "," + dgr.Cells[2].Value.ToString() + Environment.NewLine);
                }
                foreach (DataGridViewRow dgr in dgFolder.Rows)
                {
                    szBuild.Append("Folder," + dgr.Cells[0].Value.ToString() +
                                    "," + dgr.Cells[1].Value.ToString() +
                                    "," + dgr.Cells[2].Value.ToString() + Environment.NewLine);
                }
                SaveFileDialog sfNew = new SaveFileDialog();
                sfNew.Title = "Export Inclusion/Exclusion Settings";
                // The FileOk handler can cancel the OK click, so the file is written only once its
                // name passes the .cfg check.
                sfNew.FileOk += new CancelEventHandler(ValidateSchedSettings);
                sfNew.Filter = "Config Files (*.cfg)|*.cfg";
                if (sfNew.ShowDialog() == DialogResult.OK) File.WriteAllText(sfNew.FileName, szBuild.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error Occurred =" + Environment.NewLine + ex.Message, messageTitle + "-Schedule");
            }
        }

        private void ValidateSchedSettings(object sender, CancelEventArgs e)
        {
            SaveFileDialog sfNewEntry = sender as SaveFileDialog;
            // The extension is compared in lower case, so ".CFG" is accepted. A name with no
            // extension gives "" and is rejected. Setting e.Cancel keeps the dialog open so the
            // user can try again.
            if (Path.GetExtension(sfNewEntry.FileName).ToLower() != ".cfg")
            {
                e.Cancel = true;
                MessageBox.Show("Please only use the extension cfg", messageTitle + "-Schedule");
            }
        }

        private void btnImportCfgFilter_Click(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog ofNew = new OpenFileDialog();
                ofNew.Title = "Import Inclusion/Exclusion Settings";
                ofNew.Filter = "Config Files (*.cfg)|*.cfg";
                ofNew.Multiselect = false;
                ofNew.CheckFileExists = true;
                ofNew.CheckPathExists = true;
                if (ofNew.ShowDialog() == DialogResult.OK)
                {
                    // Importing clears all four include/exclude strings and replaces FilesLookup
                    // with an empty list before reading.
                    Task.FileExc = "";
                    Task.FileInc = "";
                    Task.FolderExc = "";
                    Task.FolderInc = "";
                    Task.FilesLookup = new List<FileLookup>();
                    using (StreamReader srNewFile = new StreamReader(ofNew.FileName))
                    {
                        while (!srNewFile.EndOfStream)
                        {
                            // Each line is split on commas. Field 0 chooses File, and any other
                            // value is treated as Folder. Field 2 is the value stored. Field 3
                            // equal to "Include" selects the include string, and anything else
                            // selects exclude. A line with fewer than four fields throws
                            // IndexOutOfRange, which the catch reports.
                            string[] szArray = srNewFile.ReadLine().Split(',');
                            if (szArray[0] == "File")
                            {
                                // Each matching line overwrites the string, so the last
                                // File/Include line in the file decides FileInc, and the same
                                // holds for the other three.
                                if (szArray[3] == "Include") Task.FileInc = szArray[2];
                                else Task.FileExc = szArray[2];
                            }
                            else
                            {
                                if (szArray[3] == "Include") Task.FolderInc = szArray[2];
                                else Task.FolderExc = szArray[2];
                            }
                        }
                    }
                    // Rebinds both grids to the freshly replaced FilesLookup list.
                    LoadGrid();
                }
            }
            catch (Exception ex)
            {
                // The grids are reloaded on failure too, since FilesLookup may already have been
                // replaced when the exception occurred.
                LoadGrid();
                MessageBox.Show("Error Occurred =" + Environment.NewLine + ex.Message, messageTitle + "-Schedule");
            }
        }
        #region RunTask

        private void rbRunOnService_Enter(object sender, EventArgs e)
        {

            // Checks made when the service option gets focus: it is refused in manual mode, and it
            // requires the service to be up.
            if (!initLoad)
            {
                if (rbRunOnService.Checked)
                {
                    if (rbRunManually.Checked)
                    {
                        rbRunOnService.Checked = false;
                        MessageBox.Show("Run on Service can only be run on schedule. Selecting \"Run Manually\" will always be run under the logged in user context and the application has to remain open and the user session must stay logged in until the job completes." + System.Environment.NewLine +
                                        "In order for the job to run under a service account, schedule the job to start at a specific time.", messageTitle, MessageBoxButtons.OK);
                        return;
                    }

                    // Starts as stopped, so any exception from ServiceController, such as a
                    // service that is not installed, leaves it counted as stopped.
                    bool isServiceStopped = true;
                    try
                    {
                        using (ServiceController scService = new ServiceController(Singleton.RichCopyServiceName)) isServiceStopped = (scService.Status != ServiceControllerStatus.Running);
                    }
                    catch (Exception)
                    {

                    }
                    // The process name is the service name with its spaces removed. The job may
                    // use the service only if the service reports Running and at least one such
                    // process exists; otherwise the run falls back to the logged-in user.
                    System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName(Singleton.RichCopyServiceName.Replace(" ", ""));
                    if (!(!isServiceStopped && processes != null && processes.Length > 0))
                    {
                        MessageBox.Show("Cannot run the job under the service account. This is either because the \"" +
                                       Singleton.applicationName + "\" Service is not running, the software is not configured to run as a service, or the service is not installed." + System.Environment.NewLine +
                                       "Please go to the configuration tab for more information.");
                        rbRunAsLoggedInUser.Checked = true;
                    }
                }
            }

        }

        private void rbCopyAll_CheckedChanged(object sender, EventArgs e)
        {

            // The copy-all warning appears only after loading and only when the task is not set to
            // run on a schedule.
            if (!initLoad && !rdoRunSchedular.Checked && rbCopyAll.Checked)
            {
                MessageBox.Show("Copy all will recopy every file from source to the target. " +
                               "Depending on the size and number of files, this could take a long time to process. " +
                               "This option should only be used as intended. Matching files in target will NOT be skipped.", Singleton.applicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            string szMachId = "";
            bool szEnable;
            // The diff-comparison checkbox is enabled only when three conditions hold:
            // GetRegistrationInformation returns a non-null value, copy-modified is selected, and
            // the major version is at least 10. szMachId is passed by reference to that call.
            bool szLicense = ((Encryption.GetRegistrationInformation(ref szMachId) != null) &&
                           (rbCopyModified.Checked || rbCopyModified.Checked)) &&
                            Singleton.ApplicationMajorProductionVersion >= 10;

            if (szLicense)
            {
                chkDiffComp.Enabled = szEnable = true;
            }
            else
            {
                // When not allowed, the checkbox is both disabled and unchecked, so a hidden
                // earlier choice cannot stay active.
                chkDiffComp.Enabled = szEnable = false;
                chkDiffComp.Checked = szEnable;
            }
        }
        #endregion
    }
}
