/*
 * Collects one file or folder name for a job's filters through a small modal dialog. The caller
 * sets DialogBoxType before showing the form. The browse button then opens a folder picker or a
 * file picker and writes the choice into the text box, and the user may also type a name or
 * pattern directly. When the form closes, OnFormClosed copies the text box into FileName only if
 * the dialog ended with OK, so callers read FileName after ShowDialog returns.
 */
using System;
using System.IO;
using System.Windows.Forms;
using VelveVio.Common;
using VelveVio.DAL;

namespace VelveVio
{
    /// <summary>
    /// Asks for the name (or wildcard pattern) of a file or folder for a job's filters.
    /// </summary>
    public class FileForm : Form
    {
        private readonly TextBox txtFileName = new TextBox { Left = 10, Top = 12, Width = 300 };

        /// <summary>Whether the browse button picks a folder or a file.</summary>
        public Enums.DialogType DialogBoxType { get; set; }

        /// <summary>The name entered; empty when the dialog is cancelled.</summary>
        public string FileName { get; private set; } = "";

        public FileForm()
        {
            Button btnBrowse = new Button { Text = "...", Left = 316, Top = 10, Width = 34 };
            Button btnOk = new Button { Text = "OK", Left = 180, Top = 44, Width = 80, DialogResult = DialogResult.OK };
            Button btnCancel = new Button { Text = "Cancel", Left = 270, Top = 44, Width = 80, DialogResult = DialogResult.Cancel };
            btnBrowse.Click += btnBrowse_Click;
            Controls.AddRange(new Control[] { txtFileName, btnBrowse, btnOk, btnCancel });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            ClientSize = new System.Drawing.Size(360, 78);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            Text = Singleton.applicationName;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // FileName is set at close rather than in a button handler, so it is right however the
            // dialog ended; closing by the title bar also arrives here with a non-OK result.
            FileName = DialogResult == DialogResult.OK ? txtFileName.Text : "";
            base.OnFormClosed(e);
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            if (DialogBoxType == Enums.DialogType.Folder)
            {
                // The folder branch keeps the full selected path, unlike the file branch below.
                using (FolderBrowserDialog dialog = new FolderBrowserDialog())
                    if (dialog.ShowDialog(this) == DialogResult.OK) txtFileName.Text = dialog.SelectedPath;
            }
            else
            {
                // CheckFileExists is off so a name that does not exist yet can be entered; the
                // folder part is dropped, e.g. C:\data\report.txt becomes report.txt.
                using (OpenFileDialog dialog = new OpenFileDialog { CheckFileExists = false })
                    if (dialog.ShowDialog(this) == DialogResult.OK) txtFileName.Text = Path.GetFileName(dialog.FileName);
            }
        }
    }
}
