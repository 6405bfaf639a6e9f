using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using System.Diagnostics;
using System.ServiceModel;

using System.IO;

using System.ServiceProcess;
using System.Security.Principal;


using VelveVio.Common;
using VelveVio.DAL;


namespace VelveVio
{
    public partial class SchedulerWizard : Form
    {
        public delegate void SavedEventHandler(object sender, SchArg e);


        /// <summary>
        /// Each line of the chosen file is split on commas and must have at least four fields:
        /// field 0 equal to "File" targets file patterns and any other value targets folders, while
        /// field 3 equal to "Include" sets the include value and anything else sets the exclude
        /// value, both taken from field 2. For example, "File,a,*.tmp,Exclude" sets FileExc to
        /// "*.tmp". Later lines overwrite earlier ones, so only the last value of each kind
        /// survives.
        /// </summary>
        private void cb_BtnImport_Click(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Title = "Import Inclusion/Exclusion Settings";
                dlg.Filter = "Config Files (*.cfg)|*.cfg";
                dlg.Multiselect = false;
                dlg.CheckFileExists = true;
                dlg.CheckPathExists = true;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // All four values and the lookup list are cleared first so nothing from an
                    // earlier import remains; a line with fewer than four fields then throws into
                    // the catch below and leaves only the values read so far.
                    TaskModel.FileExc = "";
                    TaskModel.FileInc = "";
                    TaskModel.FolderExc = "";
                    TaskModel.FolderInc = "";
                    TaskModel.FilesLookup = new List<FileLookup>();
                    using (StreamReader reader = new StreamReader(dlg.FileName))
                    {
                        while (reader.EndOfStream == false)
                        {
                            string[] contents = reader.ReadLine().Split(',');
                            if (contents[0] == "File")
                            {
                                if (contents[3] == "Include") TaskModel.FileInc = contents[2];
                                else TaskModel.FileExc = contents[2];
                            }
                            else
                            {
                                if (contents[3] == "Include") TaskModel.FolderInc = contents[2];
                                else TaskModel.FolderExc = contents[2];
                            }
                        }
                    }
                    // The grid is reloaded only after the reader is closed and only when the
                    // dialog returned OK.
                    LoadGrid();
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("Error Occurred =" + Environment.NewLine + ex.Message, Caption + "-Schedule");
            }
        }

        private void cb_BtnExport_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The sender is cast directly to Label, so this handler only works when attached to
        /// labels; the label's Name is the tooltip key and its top-left corner on screen anchors
        /// the popup.
        /// </summary>
        private void cb_Label_MouseEnter(object sender, EventArgs e)
        {
            var label = (Label)sender;

            var screenPoint = label.PointToScreen(Point.Empty);

            ShowTip(label.Name, screenPoint);
        }

     
        private void ShowTip(string inputName, Point screenPoint)
        {
            // Labels with no entry in the tooltip table show nothing.
            if (_htmlToolTipData.ContainsKey(inputName))
                Help.ShowPopup(this, _htmlToolTipData[inputName].ToString(), screenPoint); 
        }

        private void chbx_cb_UsingService_CheckedChanged(object sender, EventArgs e)
        {
            if (chkConnectService.Checked)
            {
                bool isRunning = false;
                // Any failure to query the service, such as the service not being installed,
                // leaves isRunning false.
                try
                {
                    using (ServiceController serviceController = new ServiceController(Singleton.RichCopyServiceName))
                    {
                        isRunning = (serviceController.Status != ServiceControllerStatus.Running) ? false : true;
                    }
                }
                catch (Exception) { }

                // The process name is the service name with its spaces removed; the box stays
                // checked only if the service reports Running and such a process exists.
                Process[] processes = Process.GetProcessesByName(Singleton.RichCopyServiceName.Replace(" ", ""));
                if (!isRunning || processes == null || processes.Length <= 0)
                {
                    MessageBox.Show("Cannot run the job as service. This is either because the BrileZo Service is not running or the service is not installed.");
                    // Unchecking raises this handler again, but it then does nothing because the
                    // box is no longer checked.
                    chkConnectService.Checked = false;
                }
            }
        }

        
        private void txtNumeric_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Setting Handled to true discards the keystroke.
            e.Handled = Function.isNonNumericKey(e);
        }

        private void txtshedulername_KeyUp(object sender, KeyEventArgs e)
        {
            // This runs on every key release, so the delete option is rechecked whenever the name
            // is non-empty and cleared when it is empty, overriding any manual change.
            chkbx_cb_Delete_older_than.Checked = txtSchedularName.Text.Length > 0;
        }
    }
}
