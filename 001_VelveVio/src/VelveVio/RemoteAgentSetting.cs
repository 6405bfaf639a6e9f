/*
 * Lets the user set a job's remote agent connection: address, port, minimum block size, and the
 * compression and encryption switches. The constructor copies the values from the Task passed in
 * and raises numbers to the boxes' minimums. The Task itself is not changed here. The form writes
 * results to its own properties only on OK, and the caller copies them back from there.
 */
using System;
using System.Windows.Forms;
using VelveVio.Common;
using VelveVio.DAL;

namespace VelveVio
{
    /// <summary>
    /// Asks for the address and options of the remote block-copy agent a job uses.
    /// </summary>
    public class RemoteAgentSetting : Form
    {
        private readonly TextBox txtIpAddress = new TextBox { Left = 130, Top = 10, Width = 160 };
        /// <summary>
        /// Port is limited to 1–65535, the TCP port range.
        /// </summary>
        private readonly NumericUpDown numPort = new NumericUpDown { Left = 130, Top = 38, Width = 80, Minimum = 1, Maximum = 65535 };
        /// <summary>
        /// The upper bound is int.MaxValue, so the value fits the int cast on close.
        /// </summary>
        private readonly NumericUpDown numMinBlockSizeKB = new NumericUpDown { Left = 130, Top = 66, Width = 80, Minimum = 1, Maximum = int.MaxValue };
        private readonly CheckBox chkUseCompression = new CheckBox { Left = 130, Top = 94, Width = 160, Text = "Compression" };
        private readonly CheckBox chkUseEncryption = new CheckBox { Left = 130, Top = 118, Width = 160, Text = "Encryption" };

        /// <summary>The agent's IP address or host name; empty when the dialog is cancelled.</summary>
        public string IpAddress { get; private set; } = "";
        public int Port { get; private set; }
        public int MinBlockSizeKB { get; private set; }
        public bool UseCompression { get; private set; }
        public bool UseEncryption { get; private set; }

        public RemoteAgentSetting(Task task)
        {
            txtIpAddress.Text = task.IpAddress;
            // Raised to the minimum so an unset value of zero does not make the Value setter
            // throw; a stored 0 shows as 1.
            numPort.Value = Math.Max(numPort.Minimum, task.Port);
            numMinBlockSizeKB.Value = Math.Max(numMinBlockSizeKB.Minimum, task.MinBlockSizeKB);
            // The task stores each switch as a number, and any non-zero value counts as on.
            chkUseCompression.Checked = task.UseCompression != 0;
            chkUseEncryption.Checked = task.UseEncryption != 0;
            Button btnOk = new Button { Text = "OK", Left = 124, Top = 146, Width = 80, DialogResult = DialogResult.OK };
            Button btnCancel = new Button { Text = "Cancel", Left = 210, Top = 146, Width = 80, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { new Label { Text = "IP address/host", Left = 10, Top = 14, Width = 115 }, txtIpAddress,
                new Label { Text = "Port", Left = 10, Top = 42, Width = 115 }, numPort,
                new Label { Text = "Min. block size (KB)", Left = 10, Top = 70, Width = 115 }, numMinBlockSizeKB,
                chkUseCompression, chkUseEncryption, btnOk, btnCancel });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            ClientSize = new System.Drawing.Size(300, 180);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            Text = Singleton.applicationName + " - Remote agent";
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
            {
                // Copied only on OK; after a cancel, Port and MinBlockSizeKB stay 0 and both
                // switches stay false.
                IpAddress = txtIpAddress.Text.Trim();
                Port = (int)numPort.Value;
                MinBlockSizeKB = (int)numMinBlockSizeKB.Value;
                UseCompression = chkUseCompression.Checked;
                UseEncryption = chkUseEncryption.Checked;
            }
            base.OnFormClosed(e);
        }
    }
}
