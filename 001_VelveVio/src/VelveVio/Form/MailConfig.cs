/*
 * Shows one text box per SystemConfig row returned for the Mail prefix and writes all of them back
 * on Save. The fields are built at run time and sorted by name, so the dialog's height grows with
 * the number of rows. Each text box is keyed in _fields by its config name, which is also the key
 * passed to UpdateSystemConfig. The MailPassword value is decrypted for display and encrypted
 * again on save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using VelveVio.Common;
using VelveVio.DAL;

namespace VelveVio
{
    /// <summary>
    /// The mail server settings: the SystemConfig rows named Mail*, which the job editors and the e-mail reports read.
    /// </summary>
    public class MailConfig : Form
    {
        private Dictionary<string, TextBox> _fields = new Dictionary<string, TextBox>();
        private Button btnSave = new Button() { Text = "Save" };
        private Button btnCancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel };

        public MailConfig()
        {
            Text = Singleton.applicationName + " - Mail Server";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            int top = 12;
            foreach (SystemConfig config in new VelveVioRepository().GetSystemConfig("Mail", true).OrderBy(c => c.Name))
            {
                Controls.Add(new Label() { Text = config.Name, Left = 12, Top = top + 3, Width = 150 });
                TextBox textBox = new TextBox() { Left = 170, Top = top, Width = 220, Text = config.Name == "MailPassword" ? Encryption.Decrypt(config.Value) : config.Value, Name = config.Name };
                // Any row whose name contains "Password", in any letter case, is masked, but only
                // MailPassword goes through Decrypt and Encrypt.
                textBox.UseSystemPasswordChar = config.Name.IndexOf("Password", StringComparison.OrdinalIgnoreCase) >= 0;
                Controls.Add(textBox);
                _fields.Add(config.Name, textBox);
                top += 30;
            }
            btnSave.SetBounds(230, top + 8, 75, 26);
            btnCancel.SetBounds(315, top + 8, 75, 26);
            Controls.AddRange(new Control[] { btnSave, btnCancel });
            // The height follows the row count: with three rows, top ends at 102, so the client
            // area is 148 high.
            ClientSize = new System.Drawing.Size(405, top + 46);
            CancelButton = btnCancel;
            btnSave.Click += btnSave_Click;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Every field is sent, changed or not; the password is encrypted without trimming and
            // the other values are trimmed.
            new VelveVioRepository().UpdateSystemConfig(_fields.ToDictionary(f => f.Key, f => f.Key == "MailPassword" ? Encryption.Encrypt(f.Value.Text) : f.Value.Text.Trim()));
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
