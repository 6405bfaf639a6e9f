/*
 * Asks for the number of files a job copies at once, between 1 and 64. The count passed in is
 * clamped into that range before display. When the form closes, ThreadValue gets the chosen number
 * only if OK was pressed.
 */
using System;
using System.Windows.Forms;
using VelveVio.Common;

namespace VelveVio
{
    /// <summary>
    /// Asks for the number of files a job copies at the same time.
    /// </summary>
    public class TaskConcurrency : Form
    {
        private readonly NumericUpDown numThreads = new NumericUpDown { Left = 10, Top = 12, Width = 80, Minimum = 1, Maximum = 64 };

        /// <summary>The number chosen; 0 when the dialog is cancelled.</summary>
        public int ThreadValue { get; private set; }

        public TaskConcurrency(int threadCount)
        {
            // Clamped because NumericUpDown.Value throws outside its range, e.g. 0 shows as 1 and
            // 100 as 64.
            numThreads.Value = Math.Max(numThreads.Minimum, Math.Min(numThreads.Maximum, threadCount));
            Button btnOk = new Button { Text = "OK", Left = 100, Top = 10, Width = 80, DialogResult = DialogResult.OK };
            Button btnCancel = new Button { Text = "Cancel", Left = 186, Top = 10, Width = 80, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { numThreads, btnOk, btnCancel });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            ClientSize = new System.Drawing.Size(276, 44);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            Text = Singleton.applicationName + " - Files copied at once";
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Callers can treat 0 as "cancelled", since an accepted value is at least 1.
            ThreadValue = DialogResult == DialogResult.OK ? (int)numThreads.Value : 0;
            base.OnFormClosed(e);
        }
    }
}
