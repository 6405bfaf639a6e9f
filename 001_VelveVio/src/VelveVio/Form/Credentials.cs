/*
 * Edits one run-as account in a fixed-layout dialog and writes it straight to the database. The
 * constructor fills the fields from the RunAsUser passed in and decrypts the stored password for
 * display. On Save, the same object is updated in place, its password is encrypted again, its
 * audit fields are stamped, and it is passed to the repository. The form closes with OK only when
 * the repository returns a result; on a failed save the error is logged and shown, and the dialog
 * stays open. The fields are written to the object before the save, so they remain on it if the
 * save fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using log4net;
using VelveVio.Common;
using VelveVio.DAL;

namespace VelveVio
{
    /// <summary>
    /// Adds or edits a run-as account (the credentials jobs and the service run under); the password is stored encrypted.
    /// </summary>
    public class Credentials : Form
    {
        /// <summary>
        /// Holds the account passed in; Save writes the edited values to this object and hands it
        /// to the repository.
        /// </summary>
        private RunAsUser _runAsUser;
        private ILog _log;
        private TextBox txtAccountName = new TextBox();
        private TextBox txtUserName = new TextBox();
        private TextBox txtPassword = new TextBox() { UseSystemPasswordChar = true };
        private TextBox txtDomain = new TextBox();
        private CheckBox chkServiceAccount = new CheckBox() { Text = "Use as the service account" };
        private Button btnSave = new Button() { Text = "Save" };
        private Button btnCancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel };

        /// <param name="actionType">"Normal" for a run-as account, "Service" for the service account</param>
        public Credentials(string actionType, ref RunAsUser runAsUser, List<RunAsUser> runAsUsers, ILog log, bool isServiceAccountSelected)
        {
            _runAsUser = runAsUser;
            _log = log;
            Text = Singleton.applicationName + " - Credentials";
            ClientSize = new System.Drawing.Size(360, 230);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            int top = 12;
            // Lays out the four label and text box pairs 32 pixels apart, starting at 12, so top
            // ends at 140; the check box goes there and the buttons sit 36 pixels below it.
            foreach (KeyValuePair<string, TextBox> field in new Dictionary<string, TextBox>() { { "Account name", txtAccountName }, { "User name", txtUserName }, { "Password", txtPassword }, { "Domain", txtDomain } })
            {
                Controls.Add(new Label() { Text = field.Key, Left = 12, Top = top + 3, Width = 100 });
                field.Value.SetBounds(120, top, 220, 22);
                Controls.Add(field.Value);
                top += 32;
            }
            chkServiceAccount.SetBounds(120, top, 220, 22);
            btnSave.SetBounds(180, top + 36, 75, 26);
            btnCancel.SetBounds(265, top + 36, 75, 26);
            Controls.AddRange(new Control[] { chkServiceAccount, btnSave, btnCancel });
            CancelButton = btnCancel;
            btnSave.Click += btnSave_Click;

            txtAccountName.Text = runAsUser.AccountName;
            txtUserName.Text = runAsUser.UserName;
            // An empty stored password is shown as empty instead of being passed to Decrypt.
            txtPassword.Text = string.IsNullOrEmpty(runAsUser.Password) ? string.Empty : Encryption.Decrypt(runAsUser.Password);
            txtDomain.Text = runAsUser.Domain;
            // Opening with actionType "Service" pre-ticks the box even for an account not yet
            // marked as the service account.
            chkServiceAccount.Checked = runAsUser.IsServiceAccount || actionType == "Service";
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtUserName.Text.Trim()))
            {
                MessageBox.Show("Please enter the user name.", Singleton.applicationName + "-Credentials");
                return;
            }
            // An empty account name falls back to the trimmed user name, e.g. user "backup" with
            // no account name is saved as account "backup".
            _runAsUser.AccountName = string.IsNullOrEmpty(txtAccountName.Text.Trim()) ? txtUserName.Text.Trim() : txtAccountName.Text.Trim();
            _runAsUser.UserName = txtUserName.Text.Trim();
            // The password is encrypted exactly as typed, without the trimming the other text
            // fields get.
            _runAsUser.Password = Encryption.Encrypt(txtPassword.Text);
            _runAsUser.Domain = txtDomain.Text.Trim();
            _runAsUser.IsServiceAccount = chkServiceAccount.Checked;
            _runAsUser.ModifiedBy = Environment.UserName;
            _runAsUser.ModifiedOn = DateTime.Now;
            // New accounts get creation stamps; existing ones are flagged IsModified instead.
            if (_runAsUser.IsNew)
            {
                _runAsUser.CreatedBy = Environment.UserName;
                _runAsUser.CreatedOn = DateTime.Now;
            }
            else
                _runAsUser.IsModified = true;

            string msg = string.Empty;
            // A null result means the save failed and msg carries the reason; the dialog stays
            // open so the entry can be corrected.
            if (new VelveVioRepository().SaveRunAsUser(ref msg, _runAsUser) == null)
            {
                _log.Error("VelveVio : Credentials " + msg);
                MessageBox.Show(msg, Singleton.applicationName + "-Credentials");
                return;
            }
            // After a successful save both flags are cleared so the object reads as unchanged to
            // later code.
            _runAsUser.IsNew = _runAsUser.IsModified = false;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
