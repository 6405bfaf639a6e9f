/*
 * Registers a licence key with the remote registration service through a generated WCF client. The
 * key, this machine's id and the major version are joined into one string, encrypted and sent in a
 * single call. The string the service returns, or a connection error message, is shown to the
 * user. The form keeps no state beyond its text box.
 */
using System;
using System.Windows.Forms;
using VelveVio.Common;

namespace VelveVio
{
    /// <summary>
    /// Sends a licence key with this machine's id to the registration server and shows its answer.
    /// </summary>
    public class Register : Form
    {
        private TextBox txtLicenseKey = new TextBox();
        private Button btnRegister = new Button() { Text = "Register" };

        public Register()
        {
            Text = Singleton.applicationName + " - Register";
            ClientSize = new System.Drawing.Size(380, 80);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            Controls.Add(new Label() { Text = "Licence key", Left = 12, Top = 15, Width = 80 });
            txtLicenseKey.SetBounds(100, 12, 265, 22);
            btnRegister.SetBounds(290, 44, 75, 26);
            Controls.AddRange(new Control[] { txtLicenseKey, btnRegister });
            btnRegister.Click += btnRegister_Click;
        }

        private void btnRegister_Click(object sender, EventArgs e)
        {
            string answer;
            try
            {
                RegServiceReference.VelveVioRegServiceClient client = new RegServiceReference.VelveVioRegServiceClient();
                // The three parts are separated by ";;" before the whole string is encrypted, so
                // the key itself must not be trimmed into containing that separator ambiguously.
                answer = client.RegisterLicense(Encryption.Encrypt(txtLicenseKey.Text.Trim() + ";;" + Encryption.CurrentMachineId + ";;" + Singleton.ApplicationMajorProductionVersion));
            }
            catch (Exception ex)
            {
                // Any failure, such as no connection or a service fault, becomes a message instead
                // of propagating, so the button can simply be pressed again.
                answer = "The registration server cannot be reached: " + ex.Message;
            }
            MessageBox.Show(answer, Singleton.applicationName + "-Register");
        }
    }
}
