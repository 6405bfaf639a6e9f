/*
 * A Windows Forms editor for one copy job: it loads the shared Task into the controls, validates
 * what the user enters, then writes the controls back into that same Task and saves it through the
 * repository. Clear fills the controls, and it calls LoadUserAccount before it can pick the
 * account combo entries. Valid checks every rule, shows all failures in a single message box, and
 * trims the source and destination paths before SaveTask reads them. The isValidUserCredential
 * flag is set in Clear and read in SaveTask. The RunAsUser list is cached across calls. Both Ok
 * and Cancel report a task to listeners through the Saved event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using VelveVio.BlockCopyEngine.RemotableObjects;
using VelveVio.Common;
using VelveVio.DAL;
using static VelveVio.DAL.Enums;
using ProgressControls;
using CyveDor;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.ServiceProcess;

namespace VelveVio
{
    public partial class Scheduler : Form
    {
        #region Methods
        /// <summary>
        /// Does nothing when Task is null; a new task gets an empty job name, while an existing one
        /// shows its stored name.
        /// </summary>
        private void Clear()
        {
            if (Task != null)
            {
                rbRunOnService.Checked = false;
                txtJobName.Text = Task.IsNew ? "" : Task.Name.ToString();
                txtSource.Text = Task.Source.ToString();
                txtDescription.Text = Task.Description;
                txtDestination.Text = Task.Destination.ToString();

                // Must run before the next two lines, because they cast each combo's DataSource to
                // a list and search it; the lists exist only after LoadUserAccount binds them.
                LoadUserAccount();

                // New tasks take the first entry. Existing tasks look up their stored account ID;
                // FindIndex gives -1 when that ID is no longer in the list, which the next lines
                // handle.
                cboSourceAccountList.SelectedIndex = Task.IsNew ? 0 : (cboSourceAccountList.DataSource as List<RunAsUser>).FindIndex(r => r.RunAsUserID == Task.SourceRunAsUserID);
                cboDestinationAccountList.SelectedIndex = Task.IsNew ? 0 : (cboDestinationAccountList.DataSource as List<RunAsUser>).FindIndex(r => r.RunAsUserID == Task.DestinationRunAsUserID);

                // Falls back to the first entry, so a deleted account never leaves a combo with
                // nothing selected.
                if (cboSourceAccountList.SelectedIndex == -1) cboSourceAccountList.SelectedIndex = 0;
                if (cboDestinationAccountList.SelectedIndex == -1) cboDestinationAccountList.SelectedIndex = 0;

                // The stored value is parsed as Int16 and cast to the enum; the credential flag is
                // true only when the enum name is SERVICEACCOUNT. When the value is empty, the
                // flag keeps its previous value.
                String accountType = RunAsAccountType.Value;
                if (!string.IsNullOrEmpty(accountType))
                {
                    accountType = ((RunAsAccountType)Convert.ToInt16(RunAsAccountType.Value)).ToString().Trim().ToUpper();
                    isValidUserCredential = accountType.Equals("SERVICEACCOUNT");
                }


                // Only tasks with a positive TaskID use their stored option key; others default to
                // "4". The key becomes a radio button name made of "RB" plus the uppercased enum
                // name, so a member named Mirror would give "RBMIRROR".
                string flag = Task.TaskID > 0 ? Task.OptionKey.ToString() : "4";
                if (!string.IsNullOrEmpty(flag))
                    flag = ("rb" + ((TaskCopyOption)Convert.ToInt16(flag)).ToString().Trim()).ToUpper();

                Function.SetRadioButton(gbCopyOption, flag);
                // Names from both the flag value and the misc value go into one list, and both
                // group boxes receive the whole list.
                List<string> checkBoxNames = new List<string>();
                checkBoxNames.AddRange(Function.GetCheckBox("OptionFlagValue", Task.OptionFlagValue.ToString()));
                checkBoxNames.AddRange(Function.GetCheckBox("OptionMiscValue", Task.OptionMiscValue.ToString()));
                Function.SetCheckBox(gbCopyFlag, checkBoxNames); Function.SetCheckBox(gbMisc, checkBoxNames);

                // The replace-link box is driven by the "4" that SaveTask appends to
                // OptionFlagValue, not by a separate field.
                chkReplaceLink.Checked = Task.OptionFlagValue.IndexOf("4") >= 0;

                // New tasks always start with logging on; an existing task keeps whatever state
                // the checkbox already had.
                chkLogActive.Checked = Task.IsNew || chkLogActive.Checked;
                txtLogPath.Text = Convert.ToString(Task.LogPath);
                // The remote endpoint text depends on the current state of the block-copy
                // checkbox, which this method does not set from the task.
                if (chkUseRemoteBlockCopy.Checked && !string.IsNullOrEmpty(Task.IpAddress))
                    btnNetworkSettings.Text = "IP/Hostname: " + Convert.ToString(Task.IpAddress) + " Port: " + Convert.ToString(Task.Port);
                else
                    btnNetworkSettings.Text = "Set Remote IP/Hostname and Port";
                btnNetworkSettings.Visible = chkUseRemoteBlockCopy.Checked;
                if (chkLogChange.Checked)
                    txtLogChangeMB.Text = Task.LogSize.ToString();

                // The date and time pickers are usable only when the scheduler option is chosen.
                rbRunManually.Checked = Task.RunManual;
                rdoRunSchedular.Checked = !rbRunManually.Checked;
                dtpSchDate.Enabled = dtpSchTime.Enabled = rdoRunSchedular.Checked;
                if (Task.RecurrenceScheduled)
                    chkRunWRecurrence.Checked = true; else chkRunWRecurrence.Checked = false;
                chkRunOnce.Checked = !chkRunWRecurrence.Checked;
                // Both pickers get the full start value; SaveTask later takes the date from one
                // and the time from the other.
                dtpSchDate.Value = Task.StartDateTime;
                dtpSchTime.Value = Task.StartDateTime;
                // Manual tasks never show as running on the service; other tasks show their stored
                // Status.
                if (Task.RunManual) rbRunOnService.Checked = false; else
                    rbRunOnService.Checked = Task.Status;
                cboJobStatus.SelectedIndex = Task.JobStatus;
                cboRecurrenceList.Visible = rdoRunSchedular.Checked;
                LoadGrid();
                chkMailTo.Checked = Task.IsMailActive;
                // New tasks take their addresses from the mail configuration, and existing tasks
                // use their own.
                txtMailTo.Text = Task.IsNew ? MailSystemConfig["MAILTO"].ToString() : Task.MailTO;
                txtMailCC.Text = Task.IsNew ? MailSystemConfig["MAILCC"].ToString() : Task.MailCC;
                txtMailBCC.Text = Task.IsNew ? MailSystemConfig["MAILBCC"].ToString() : Task.MailBCC;

                // A new task with any default address filled in starts with mail turned on.
                if (Task.IsNew && (!string.IsNullOrEmpty(txtMailTo.Text) || !string.IsNullOrEmpty(txtMailCC.Text) ||
                !string.IsNullOrEmpty(txtMailBCC.Text))) chkMailTo.Checked = true;


                txtNoOfConcurrentFileCopy.Text = Task.TaskConcurrency.ToString();
            }
        }

        /// <summary>
        /// Fetches the accounts once and caches them in RunAsUser. The "Logged in User" entry with
        /// ID 0 is inserted only when no ID 0 exists, so repeated calls add no duplicates. Entries
        /// with negative IDs are left out of both combos.
        /// </summary>
        private void LoadUserAccount()
        {
            if (RunAsUser == null)
                RunAsUser = (new VelveVioRepository()).GetRunAsAccount();

            if (RunAsUser != null)
            {
                List<RunAsUser> sourceItems;
                List<RunAsUser> destinationItems;

                //# define none settings
                if (RunAsUser.Where(x => x.RunAsUserID == 0).FirstOrDefault() == null)
                {
                    RunAsUser.Insert(0,
                        new RunAsUser { RunAsUserID = 0, AccountName = "Logged in User" });
                }
                // Each combo gets its own list, because two ComboBoxes bound to the same list
                // object in one binding context share a current position and would select
                // together.
                sourceItems = new List<RunAsUser>();
                sourceItems.AddRange(RunAsUser.Where(x => x.RunAsUserID >= 0).ToList());

                destinationItems = new List<RunAsUser>();
                destinationItems.AddRange(RunAsUser.Where(x => x.RunAsUserID >= 0).ToList());

                // Setting DataSource to null first drops the old binding, so the new list, display
                // member and value member apply cleanly.
                cboSourceAccountList.DataSource = null;
                cboSourceAccountList.DataSource = sourceItems;
                cboSourceAccountList.DisplayMember = "AccountName";
                cboSourceAccountList.ValueMember = "RunAsUserID";

                cboDestinationAccountList.DataSource = null;
                cboDestinationAccountList.DataSource = destinationItems;
                cboDestinationAccountList.DisplayMember = "AccountName";
                cboDestinationAccountList.ValueMember = "RunAsUserID";
            }
        }

        /// <summary>
        /// Builds up every failure in sMsg rather than stopping at the first one. It returns false
        /// after showing them all; on success it normalizes the paths.
        /// </summary>
        private bool Valid()
        {
            string sMsg = "";
            bool bRes = true;
            // When the registration lookup returns null or the major version is below 8, the
            // block-copy options are unchecked and disabled as a side effect of validating.
            string sLicenseKey = ""; if (Encryption.GetRegistrationInformation(ref sLicenseKey) == null || Singleton.ApplicationMajorProductionVersion < 8 ) 
            {
                chkUseRemoteBlockCopy.Checked = chkBlockLevelReplication.Checked = chkUseRemoteBlockCopy.Enabled = chkBlockLevelReplication.Enabled = false;
            }
            char[] invalidNameChars = { '\\', '/', '\'', '"', ':' };
            if (txtJobName.Text.IndexOfAny(invalidNameChars) != -1)
            {
                sMsg += "Special characters \\, /, ', : and \"  are now allowed in job name.";
                sMsg += Environment.NewLine;
                bRes = false;
            }

            // The comparison is trimmed and case-insensitive, so "D:\Data " equals "d:\data". A
            // trailing backslash has not been stripped yet, so "D:\Data\" and "D:\Data" still
            // count as different here.
            if (txtSource.Text.Trim().ToUpper() == txtDestination.Text.Trim().ToUpper())
            {
                sMsg += "Source and Destination folder can not be same.";
                sMsg += Environment.NewLine;
                bRes = false;
            }

            txtLogPath.Text = txtLogPath.Text.Trim();
            // Adds ".txt" when there is no extension, so "D:\Logs\job" becomes "D:\Logs\job.txt".
            if (chkLogActive.Checked && txtLogPath.Text != "")
            {
                string logExtension = Path.GetExtension(txtLogPath.Text);
                if (string.IsNullOrEmpty(logExtension))
                    txtLogPath.Text = txtLogPath.Text + ".txt";
            }        

            // Creates the missing folder and an empty file; Dispose releases the handle at once.
            // Any exception becomes a message instead of propagating.
            if (chkLogActive.Checked && (txtLogPath.Text != "" && !File.Exists(txtLogPath.Text)))
            {
                try
                {
                    //# define check log path exists
                    string logDirectory = Path.GetDirectoryName(txtLogPath.Text);
                    if (!Directory.Exists(logDirectory))
                    {
                        //# create log path
                        Directory.CreateDirectory(logDirectory);
                    }

                 
                    File.Create(txtLogPath.Text).Dispose();

                    // The invalid-character check runs only after the file was created
                    // successfully.
                    if (txtLogPath.Text.IndexOfAny(Path.GetInvalidPathChars()) != -1)
                    {
                        sMsg += "Log File " + txtLogPath.Text + " has invalid characters in path.";
                        sMsg += Environment.NewLine;
                        bRes = false;
                    }
                }
                catch (Exception)
                {
                    sMsg += "Log File " + txtLogPath.Text + " unable to create. Please check for access on the folder";
                    sMsg += Environment.NewLine;
                    bRes = false;
                }
            }


            if (string.IsNullOrEmpty(txtJobName.Text.ToString().Trim()))
            {
                sMsg += "Please enter a Job Name";
                sMsg += Environment.NewLine;
                bRes = false;
            }

            // Duplicate names are checked only for new tasks, using an exact, case-sensitive match
            // against the trimmed name; a null Tasks list skips the check.
            if (Tasks != null && Task.IsNew && Tasks.Where(t => t.Name == txtJobName.Text.Trim()).FirstOrDefault() != null)
            {
                sMsg += "Job with similar name already existed, please enter a different name";
                sMsg += Environment.NewLine;
                bRes = false;
            }

            if (string.IsNullOrEmpty(txtSource.Text.ToString().Trim()))
            {
                sMsg += "Source path is invalid, Please enter a valid path";
                sMsg += Environment.NewLine;
                bRes = false;
            }

            else if (chkReplaceLink.Checked && (txtSource.Text.Length < 5))
            {
                DirectoryInfo Root = new DirectoryInfo(txtSource.Text);
                if (Root.Parent == null)
                {
                    sMsg += "This is root folder, so it cannot be created as folder on destination";
                    sMsg += Environment.NewLine;
                    bRes = false;
                }
            }

            if (string.IsNullOrEmpty(txtDestination.Text.ToString().Trim()))
            {
                sMsg += "Destination path is invalid, Please enter a valid path";
                sMsg += Environment.NewLine;
                bRes = false;
            }

            //# define check Mailto, CC and BCC are not blank
            if (chkMailTo.Checked && (((txtMailTo.Text.Trim()) == string.Empty) && (txtMailCC.Text.Trim() == string.Empty)) && (txtMailBCC.Text.Trim() == string.Empty))
            {
                sMsg += "Please enter at least one email address to send email for job status.";
                sMsg += Environment.NewLine;
                bRes = false;
            }

            //# define check Recurrence is not set and Job isset to run on schedule
            if (Task.TaskRecurrence == null && chkRunWRecurrence.Checked)
            {
                sMsg += "Job is set to run on Scheduling but Recurrence is not set for this Job.";
                sMsg += Environment.NewLine;
                bRes = false;
            }

            //# define check for if Block level copy is on and IP Address is not set.
            if (chkUseRemoteBlockCopy.Checked && Task.IpAddress == string.Empty)
            {
                sMsg += "Job is set to run using Block Level copy but IpAddress/Host Name and Port are not set of Remote Agent for this Job.";
                sMsg += Environment.NewLine;
                bRes = false;
            }
            // The emptiness checks above set bRes false, so this branch only sees non-empty
            // trimmed paths and indexing Length - 1 is valid. One trailing backslash is removed,
            // so "D:\Data\" becomes "D:\Data".
            if (!bRes)
                MessageBox.Show(sMsg, messageTitle);
            else
            {
                txtSource.Text = txtSource.Text.Trim();
                txtDestination.Text = txtDestination.Text.Trim();
                if (txtSource.Text[txtSource.Text.Length - 1] == '\\')
                    txtSource.Text = txtSource.Text.Substring(0, txtSource.Text.Length - 1);
                if (txtDestination.Text[txtDestination.Text.Length - 1] == '\\')
                    txtDestination.Text = txtDestination.Text.Substring(0, txtDestination.Text.Length - 1);
            }
            return bRes;
        }

        /// <summary>
        /// Reloads the stored task by its ID and passes that to listeners, so they receive the
        /// persisted version and the edits on screen are dropped.
        /// </summary>
        private void Cancel_Click(object sender, EventArgs e)
        {
            if (Saved != null)
            {
	            Saved(this, new SchArg()
	            {
	                Task = (new VelveVioRepository()).GetAllTasks(Task.TaskID).FirstOrDefault(),
	            });
            }
            Close();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Valid has to run first: besides blocking bad input, it fixes up the log and path
            // text that SaveTask reads.
            if (Valid())
            {
                SaveTask(Task);
            }
        }

        private void SaveTask(Task task)
        {
            // A negative TaskID marks the task as not yet stored.
            task.IsNew = task.TaskID < 0;
            task.Name = txtJobName.Text.ToString().Trim();
            task.Source = txtSource.Text.ToString().Trim();
            task.SourceRunAsUserID = Convert.ToInt32(cboSourceAccountList.SelectedValue);
            task.Destination = txtDestination.Text.ToString().Trim();
            task.DestinationRunAsUserID = Convert.ToInt32(cboDestinationAccountList.SelectedValue);

            // A blank log path falls back to a fixed folder with a subfolder for the job name;
            // Name is assigned above so it can be used here.
            if (txtLogPath.Text.Trim() != "")
            {
                task.LogPath = txtLogPath.Text.Trim();
            }
            else
            {
                task.LogPath = ("C:\\GSRichCopy360Log\\" + task.Name + "\\VelveVio.txt").ToString().Trim();
            }
            task.Description = txtDescription.Text;

            // The task's run-as ID comes from the source account only when isValidUserCredential
            // was set in Clear. If it was not set, or no account matches, the ID is -1.
            RunAsUser runAsUser = RunAsUser.Where(r => r.RunAsUserID == Convert.ToInt32(cboSourceAccountList.SelectedValue)).FirstOrDefault();
            if (runAsUser != null)
                task.RunAsUserID = isValidUserCredential ? runAsUser.RunAsUserID : -1; else
                task.RunAsUserID = -1;


            task.OptionKey = Function.GetControlValue("RadioButton", gbCopyOption, "gbCopyOption");
            task.OptionFlagValue = Function.GetControlValue("CheckBox", gbCopyFlag, "gbCopyFlag");
            task.OptionMiscValue = Function.GetControlValue("CheckBox", gbMisc, "gbMisc");

            // Stores replace-link as an extra "4", so "1,2" becomes "1,2,4" and an empty value
            // becomes "4".
            if (chkReplaceLink.Checked)
            {
                if (string.IsNullOrEmpty(task.OptionFlagValue))
                    task.OptionFlagValue = "4"; else
                    task.OptionFlagValue += ",4";
            }

            //# blank out the block copy engine config section
            if (!chkUseRemoteBlockCopy.Checked)
            {
                task.IpAddress = string.Empty;
                task.Port = 0;
            }

            // Non-empty text that is not numeric makes Convert.ToInt32 throw a FormatException.
            // This differs from the concurrency field below, which falls back to 0.
            task.LogSize = txtLogChangeMB.Text.Length > 0 ? Convert.ToInt32(txtLogChangeMB.Text.ToString()) : 0;

            // The include and exclude filters are rebuilt from FilesLookup for each pair of kind
            // (File or Folder) and direction.
            task.FileExc = GetLookupValue(task.FilesLookup, "File", "Exclude").ToString().Trim();
            task.FileInc = GetLookupValue(task.FilesLookup, "File", "Include").ToString().Trim();
            task.FolderExc = GetLookupValue(task.FilesLookup, "Folder", "Exclude").ToString().Trim();
            task.FolderInc = GetLookupValue(task.FilesLookup, "Folder", "Include").ToString().Trim();

            task.IsMailActive = chkMailTo.Checked;
            
            task.MailTO = txtMailTo.Text.ToString().Trim();
            task.MailCC = txtMailCC.Text.ToString().Trim();
            task.MailBCC = txtMailBCC.Text.ToString().Trim();

            // Both the created and the modified stamps are set to the current Windows user and
            // local time on every save.
            task.CreatedBy = task.ModifiedBy = Environment.UserName;
            task.CreatedOn = task.ModifiedOn = DateTime.Now;
            task.RunManual = rbRunManually.Checked;

            task.RecurrenceScheduled = chkRunWRecurrence.Checked;
            // Milliseconds are dropped, and the seconds come from the time picker.
            task.StartDateTime = new DateTime(dtpSchDate.Value.Year, dtpSchDate.Value.Month, dtpSchDate.Value.Day, dtpSchTime.Value.Hour, dtpSchTime.Value.Minute, dtpSchTime.Value.Second);
            task.Status = rbRunOnService.Checked;
            task.JobStatus = cboJobStatus.SelectedIndex;

            task.RunNow = false;
            int taskConcurrency = 0;
            // Text that is empty or not a number leaves the concurrency at 0.
            int.TryParse(txtNoOfConcurrentFileCopy.Text, out taskConcurrency);
            task.TaskConcurrency = taskConcurrency;
            string msg = string.Empty;
            // The repository reports success as its return value and puts any error text in msg,
            // which is shown below.
            bool bRes = (new VelveVioRepository()).SaveTask(ref msg, task);
            if (bRes)
            {
                // The form closes only when something listens to Saved; with no listeners, a
                // successful save leaves the form open.
                if (Saved != null)
                {
                    Saved(this, new SchArg()
                    {
                        Task = task
                    });
                    Close();
                }
            }
            else
            {
                MessageBox.Show("Error Occurred =" + Environment.NewLine + msg, messageTitle + "-Schedule");
            }
        }

        #endregion
    }
}
