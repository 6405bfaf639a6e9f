/*
 * Drives a multi-tab wizard form that collects a copy job's settings and saves them as a task.
 * IsValid checks one tab panel at a time. It gathers that tab's problems into one string shown in
 * a single message box, and it also rewrites the source, destination and log-file text in place.
 * btnSave_Click copies the controls into the shared TaskModel, turns the include/exclude filter
 * list into comma-separated strings through GetFilterValue, and hands the model to
 * Repository.SaveTask. AddToFilterFile and RemoveFromFilterFile edit TaskModel.FilesLookup, which
 * the save step later reads, and the recurrence link stores its result on the same TaskModel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using VelveVio.DAL;
using static VelveVio.DAL.Enums;
using VelveVio.Common;
using System.IO;

namespace VelveVio
{
    public partial class SchedulerWizard : Form
    {
        #region "Private Methods"
        /// <summary>
        /// Returns whether the given tab number passes its checks. Tabs 1 and 3 always pass, and a
        /// number with no case also returns true. Messages are appended so several problems on one
        /// tab appear together, then shown once before false is returned.
        /// </summary>
        private bool IsValid(int TabPanelNo)
        {
            string strMessage = "";
            bool bValid = true;
            switch (TabPanelNo)
            {
                case 1:
                    //General Section
                    break;
                case 2:
                    //Source Section
                    if (string.IsNullOrEmpty(txtSchedularName.Text.ToString().Trim()))
                    {
                        strMessage = "Please enter a Job Name";
                        strMessage += Environment.NewLine;
                        bValid = false;
                        
                    }
                    else
                    {
                        // Characters rejected in a job name; IndexOfAny returns -1 only when none
                        // of them occur in the text.
                        char[] symbols = new char[] { '\\', '/', '\'', '"', ':' };
                        if (txtSchedularName.Text.IndexOfAny(symbols) != -1)
                        {
                            strMessage = "Special characters \\, /, ', : and \"  are now allowed in job name.";
                            strMessage += Environment.NewLine;
                            bValid = false;
                        }
                    }
                    // The duplicate-name check applies only to new tasks and uses an exact,
                    // case-sensitive match on the untrimmed text, so an existing job being edited
                    // may keep its own name.
                    if (Tasks != null && TaskModel.IsNew && Tasks.Where(x => x.Name == txtSchedularName.Text).FirstOrDefault() != null)
                    {
                        strMessage += "Job with similar name already existed, please enter a different name";
                        strMessage += Environment.NewLine;
                        bValid = false;
                    }
                    if (string.IsNullOrEmpty(txtSource.Text.ToString().Trim()))
                    {
                        strMessage += "Source path is invalid, Please enter a valid path";
                        strMessage += Environment.NewLine;
                        bValid = false;
                    }
                    else
                    {
                        // A short path such as C:\ may be a drive root. DirectoryInfo.Parent is
                        // null for a root, which cannot be recreated as a named folder on the
                        // destination when the root-folder option is set.
                        if ( chkCopyRootFolder.Checked && txtSource.Text.Length < 5)
                        {
                            DirectoryInfo diDirectory = new DirectoryInfo(txtSource.Text);
                            if (diDirectory.Parent == null)
                            { 
                                strMessage += "This is root folder, so it cannot be created as folder on destination";
                                strMessage += Environment.NewLine;
                                bValid = false;
                            }
                        }
                    }

                    if (string.IsNullOrEmpty(txtDestination.Text.ToString().Trim()))
                    {
                        strMessage += "Destination path is invalid, Please enter a valid path"; 
                        strMessage += Environment.NewLine;
                        bValid = false;
                    }
                    // Comparison is on trimmed, upper-cased text, so C:\Data and c:\data count as
                    // the same folder.
                    if (!string.IsNullOrEmpty(txtSource.Text.ToString().Trim()) &&
                        !string.IsNullOrEmpty(txtDestination.Text.ToString().Trim()) &&
                        (txtSource.Text.Trim().ToUpper() == txtDestination.Text.Trim().ToUpper())
                       )
                    {
                        strMessage += "Source and Destination folder can not be same.";
                        strMessage += Environment.NewLine;
                        bValid = false;
                    }

                    // Only after every check passes are the boxes trimmed and one trailing
                    // backslash dropped. The last-character index is in range because both values
                    // were confirmed non-empty after trimming.
                    if (bValid)
                    {
                        txtSource.Text = txtSource.Text.Trim();
                        txtDestination.Text = txtDestination.Text.Trim();
                        if (txtSource.Text[txtSource.Text.Length - 1] == '\\')
                            txtSource.Text = txtSource.Text.Substring(0, txtSource.Text.Length - 1);
                        if (txtDestination.Text[txtDestination.Text.Length - 1] == '\\')
                            txtDestination.Text = txtDestination.Text.Substring(0, txtDestination.Text.Length - 1);
                        // The comparison is repeated because C:\Data\ and C:\Data only match once
                        // the trailing backslash is gone.
                        if (txtSource.Text.Trim().ToUpper() == txtDestination.Text.Trim().ToUpper())
                        {
                            strMessage = "Source and Destination folder can not be same.";
                            strMessage += Environment.NewLine;
                            bValid = false;
                        }

                    }
                    break;

                case 3:
                    //Filter/Copy/Misc Tab
                    break;

                case 4:
                    //Schedule/Log/Email Tab
                    txtLogFile.Text = txtLogFile.Text.Trim();
                    // A log file name without an extension gets .txt, so C:\Logs\job becomes
                    // C:\Logs\job.txt before the existence check below.
                    if (chkLoggingOn.Checked && txtLogFile.Text != "")
                    {
                        string strExtension;
                        strExtension = Path.GetExtension(txtLogFile.Text);
                        if (string.IsNullOrEmpty(strExtension))
                            txtLogFile.Text = txtLogFile.Text + ".txt";
                    }

                    //Log file validation
                    if (chkLoggingOn.Checked && txtLogFile.Text != "" && !File.Exists(txtLogFile.Text))
                    {
                        // Creates the log's folder and an empty file now, so a path that cannot be
                        // written is reported during validation. Dispose releases the stream
                        // File.Create returns.
                        try
                        {
                            string path = Path.GetDirectoryName(txtLogFile.Text);
                            if (!Directory.Exists(path))
                                Directory.CreateDirectory(path);
                            File.Create(txtLogFile.Text).Dispose();
                            if (txtLogFile.Text.IndexOfAny(System.IO.Path.GetInvalidPathChars()) != -1)
                            {
                                strMessage = "Log File " + txtLogFile.Text + " has invalid characters in path.";
                                strMessage += Environment.NewLine;
                                bValid = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception while creating the folder or file ends up here with an
                            // access message.
                            strMessage = "Log File " + txtLogFile.Text + " unable to create. Please check for access on the folder";
                            strMessage += Environment.NewLine;
                            bValid = false;
                        }

                    }
                    //Email Tab
                    if (chkEmail.Checked && txtToAddress.Text.Trim() == "" && txtCCAddress.Text.Trim() == "" && txtBCCAddress.Text.Trim() == "")
                    {
                        // Email notification needs at least one of the To, CC or BCC boxes to hold
                        // text.
                        strMessage += "Please enter at least one email address to send email for job status.";
                        strMessage += Environment.NewLine;
                        bValid = false;
                    }
                    break;
            }
            // One box lists every collected message for the tab; nothing is shown when the tab
            // passes.
            if (!bValid) MessageBox.Show(strMessage, Caption);
            return bValid;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // A negative TaskID is taken to mean the task has not yet been stored.
            TaskModel.IsNew = (TaskModel.TaskID < 0);
            TaskModel.Name = txtSchedularName.Text.ToString().Trim();
            TaskModel.Source = txtSource.Text.ToString().Trim();
            TaskModel.SourceRunAsUserID = Convert.ToInt32(cmbSourceConnectAs.SelectedValue);
            TaskModel.Destination = txtDestination.Text.ToString().Trim();
            TaskModel.DestinationRunAsUserID = Convert.ToInt32(cmbDestConnectAs.SelectedValue);

            if (txtLogFile.Text.Trim() != "")
            {
                TaskModel.LogPath = txtLogFile.Text.Trim();
            }
            else
            {
                // Without a log path, a default is built under a fixed folder on drive C from the
                // job name, so job Nightly logs to VelveVio.txt inside a Nightly subfolder there.
                TaskModel.LogPath = (@"C:\GSRichCopy360Log\" + TaskModel.Name + "\\VelveVio.txt").ToString().Trim();
            }
            TaskModel.Description = TaskModel.Name + " Created via wizard.";
            // The account is looked up by the source combo's displayed text. -1 is stored both
            // when no account matches and when chkConnectService is unchecked.
            var runasUser = RunAsUser.Where(x => x.AccountName == cmbSourceConnectAs.Text.Trim()).FirstOrDefault();
            if (runasUser != null)
                TaskModel.RunAsUserID = (chkConnectService.Checked) ? runasUser.RunAsUserID : -1;
            else
                TaskModel.RunAsUserID = -1;
            // Each group box is read through Function.GetControlValue, given the control type to
            // look for and the box's name.
            TaskModel.OptionKey = Function.GetControlValue("RadioButton", this.gbCopyOption, "gbCopyOption");
            TaskModel.OptionFlagValue = Function.GetControlValue("CheckBox", this.gbCopyFlag, "gbCopyFlag");
            TaskModel.OptionMiscValue = Function.GetControlValue("CheckBox", this.gbMisc, "gbMisc");
            // The root-folder option is stored as flag 4 added to the comma-separated flag list,
            // giving "4" alone or, for example, "1,2,4".
            if (chkCopyRootFolder.Checked)
            {
                if (string.IsNullOrEmpty(TaskModel.OptionFlagValue))
                    TaskModel.OptionFlagValue = "4";
                else
                    TaskModel.OptionFlagValue += ",4";
            }
            TaskModel.Status = chkTaskonOff.Checked;
            // An empty size box stores 0; non-numeric text makes Convert.ToInt32 throw a
            // FormatException.
            TaskModel.LogSize = (txtLogSize.Text.Length > 0) ? Convert.ToInt32(txtLogSize.Text.ToString()) : 0;
            // FilesLookup is split by type and by Include or Exclude into four comma-joined
            // strings.
            TaskModel.FileExc = GetFilterValue(TaskModel.FilesLookup, "File", "Exclude").ToString().Trim();
            TaskModel.FileInc = GetFilterValue(TaskModel.FilesLookup, "File", "Include").ToString().Trim();
            TaskModel.FolderExc = GetFilterValue(TaskModel.FilesLookup, "Folder", "Exclude").ToString().Trim();
            TaskModel.FolderInc = GetFilterValue(TaskModel.FilesLookup, "Folder", "Include").ToString().Trim();

            TaskModel.IsMailActive = chkEmail.Checked;
            TaskModel.MailTO = txtToAddress.Text.ToString().Trim();
            TaskModel.MailCC = txtCCAddress.Text.ToString().Trim();
            TaskModel.MailBCC = txtBCCAddress.Text.ToString().Trim();

            // Created and modified fields get the same user and time on every save, edits
            // included.
            TaskModel.CreatedBy = TaskModel.ModifiedBy = Environment.UserName;
            TaskModel.CreatedOn = TaskModel.ModifiedOn = DateTime.Now;
            TaskModel.RunManual = chkRunManual.Checked;
            // Recurrence counts as scheduled whenever the recurrence dialog has left a value on
            // the model.
            TaskModel.RecurrenceScheduled = TaskModel.TaskRecurrence != null;
            // The start time joins the date picker's day with the time picker's clock, ignoring
            // the other half of each picker.
            TaskModel.StartDateTime = new DateTime(dtpDate.Value.Year, dtpDate.Value.Month, dtpDate.Value.Day, dtpTime.Value.Hour, dtpTime.Value.Minute, dtpTime.Value.Second);
            TaskModel.TaskConcurrency = 4;
            //send to repository to be save to database
            var errormessage = string.Empty;
            // SaveTask reports success as its return value and passes back its error text through
            // the ref argument.
            bool bResult = Repository.SaveTask(ref errormessage, TaskModel);
            if (bResult)
            {
                // The form closes only when a listener is subscribed to SavedEvent; listeners
                // receive the saved model in SchArg.
                if (SavedEvent != null)
                {
                    var args = new SchArg();
                    args.Task = TaskModel;
                    SavedEvent(this, args);  //use to signal other form to refresh their grid
                    this.Close();
                }
            }
            else
                MessageBox.Show("Error Occurred =" + Environment.NewLine + errormessage, Caption + "-Schedule");
        }

        private void btnBrowseSourceFile_Click(object sender, EventArgs e)
        { //Source File Button
            string strFilePath = Folder();
            if (!String.IsNullOrEmpty(strFilePath))
                txtSource.Text = strFilePath;
        }


        private void btnBrowseDestinationFile_Click(object sender, EventArgs e)
        {
            string strFilePath = Folder();
            if (!String.IsNullOrEmpty(strFilePath))
                txtDestination.Text = strFilePath;
        }

        /// <summary>
        /// Returns the chosen folder, or an empty string on cancel, which both browse handlers
        /// treat as no change.
        /// </summary>
        private string Folder()
        {
            DialogResult result = folderFileSystem.ShowDialog(this);
            if (result == DialogResult.OK)
            {
                return folderFileSystem.SelectedPath.ToString();

            }
            else 
                return "";
        }



        /// <summary>
        /// Opens a folder picker and adds a non-empty result as an included folder filter.
        /// </summary>
        private void btnAdd_Cliked(object sender, EventArgs e)
        {
            FileForm frmFile = new FileForm();
            frmFile.DialogBoxType = DialogType.Folder;
            frmFile.ShowDialog(this);

            string folderName = frmFile.FileName.Trim();
            if (folderName.Length > 0 )
            {
                AddToFilterFile(folderName, "Folder", "Include");
            }
        }

        private void btnExcludeFile_Click(object sender, EventArgs e)
        {

        }

        private void txtFileToExclude_KeyPress(object sender, EventArgs e)
        {

        }
        private void btnModifyFile_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Adds a filter only if no entry with the same description and type exists. Include or
        /// Exclude is not part of that match, so a folder already excluded is not added again as
        /// included.
        /// </summary>
        private void AddToFilterFile(string Description, string Type, string Include_Exclude)
        {
            if(Description.Length == 0)
                    return;

            if (Description.Length > 0)
            {
                if (TaskModel.FilesLookup == null)
                    TaskModel.FilesLookup = new List<FileLookup>();

                // IDs are assigned per type as the highest existing ID plus one. With folder IDs 1
                // and 3 the next folder gets 4, and an empty list starts at 1 through
                // DefaultIfEmpty(0).
                int newid = TaskModel.FilesLookup.Where(x => x.Type == Type).Select(x => x.ID).DefaultIfEmpty(0).Max();
                newid++;
                var existingFilter = TaskModel.FilesLookup.Where(x => x.Description == Description && x.Type == Type).FirstOrDefault();

                if (existingFilter == null)
                {
                    TaskModel.FilesLookup.Add(new FileLookup
                    {
                        ID = newid,
                        Description = Description,
                        Type = Type,
                        Include_Exclude = Include_Exclude
                    });
                    LoadGrid();
                }
            }
        }

        /// <summary>
        /// Removes the entry matching both ID and type, since IDs repeat across types. IDs of zero
        /// or below and a missing list are ignored.
        /// </summary>
        private void RemoveFromFilterFile(int TableID, string Type)
        {
            if (TableID <= 0 || TaskModel.FilesLookup == null)
                return;


            var f = TaskModel.FilesLookup.Where(x => x.ID == TableID && x.Type == Type).FirstOrDefault();


            if (f != null)
            {
                TaskModel.FilesLookup.Remove(f);
                LoadGrid();
            }
           
        }

        public void LoadGrid()
        {
        }

        /// <summary>
        /// Joins the matching descriptions with commas; folders A and B marked Include give "A,B".
        /// A null or empty list yields an empty string.
        /// </summary>
        private string GetFilterValue(List<FileLookup> f, string filetype, string includeorexclude)
        {
            if (f == null || f.Count() == 0)
                return string.Empty;

            var q = f.Where(x => x.Include_Exclude == includeorexclude && x.Type == filetype);
            return String.Join(",", q.Select(x => x.Description).ToArray());
        }


        private void btnRemove_Click(object sender, EventArgs e)
        {
        }




        /// <summary>
        /// CheckFileExists is turned off so a not-yet-existing log file name can be chosen, then
        /// turned back on after the dialog closes.
        /// </summary>
        private void btnOpenLogFile_Click(object sender, EventArgs e)
        {
            saveFile.FileName = "";
            saveFile.CheckFileExists = false;
            DialogResult result = saveFile.ShowDialog();
            if (result == DialogResult.OK)
            {
                txtLogFile.Text = saveFile.FileName;
            }
            saveFile.CheckFileExists = true;
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The recurrence dialog starts from the current rule, and its result is written back
            // whichever way the dialog was closed.
            Recurrence rec = new Recurrence(TaskModel.TaskRecurrence);
            rec.ShowDialog(this);
            TaskModel.TaskRecurrence = rec.TaskRecurrence;
        }

        private void txtLogFile_TextChanged(object sender, EventArgs e)
        {

        }

        private void gbLoggingOption_Enter(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Checking the schedule box shows the on/off switch and enables the date and time pickers;
        /// either change resets the switch to off.
        /// </summary>
        private void chkScheduleJob_CheckedChanged(object sender, EventArgs e)
        {
            chkTaskonOff.Visible = lblOnOFF.Visible = chkScheduleJob.Checked;
            dtpDate.Enabled = dtpTime.Enabled = chkScheduleJob.Checked;
            chkTaskonOff.Checked = false;
        }

        /// <summary>
        /// Manual run disables the date and time pickers and always hides the on/off switch after
        /// resetting it to off.
        /// </summary>
        private void chkRunManual_CheckedChanged(object sender, EventArgs e)
        {
            dtpDate.Enabled = dtpTime.Enabled = !chkRunManual.Checked;
            chkTaskonOff.Checked = false;
            chkTaskonOff.Visible = lblOnOFF.Visible = false;
        }

        private void txtTaskJobname_TextChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Cancelling the FileOk event keeps the dialog open unless the chosen name ends in .cfg,
        /// in any letter case.
        /// </summary>
        private void saveConfigFile_FileOk(object sender, CancelEventArgs e)
        {
            SaveFileDialog dialog = sender as SaveFileDialog;
            if (Path.GetExtension(dialog.FileName).ToLower() != ".cfg")
            {
                e.Cancel = true;
                MessageBox.Show("Please only use the extension cfg", Caption + "-Schedule");
            }
        }

        #endregion
    }
}
