/*
 * Shows a tray-resident update prompt: the form stays hidden and announces a pending update with a
 * balloon tip, and clicking the tray icon or the balloon loads the auto-check setting and reveals
 * the confirmation panel. Install Now asks the registration service for a package URL, downloads
 * the setup file into the startup folder while pumping UI messages and showing progress, then
 * offers to run it. Remind Later stores the last check time, and the checkbox stores the
 * auto-check setting, both through the repository. The downloadState field links the download
 * callbacks to the waiting loop, and closing only hides the form unless the application is exiting
 * or Windows is shutting down.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using VelveVio.BlockCopyEngine.RemotableObjects;
using VelveVio.DAL;
using log4net;
using VelveVio.Common;
using System.Drawing;
#endregion

namespace VelveVio
{
    public class UpdateNotification : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.Button btnInstallNow;
        private System.Windows.Forms.Button btnInstallLater;
        private System.Windows.Forms.Panel pnlConfirmation;
        private System.Windows.Forms.Panel pnlProcess;
        private System.Windows.Forms.CheckBox chkRemind;
        private ProgressControls.ProgressIndicator progressIndicator;
        internal System.Windows.Forms.Label lblTitile;
        private System.Windows.Forms.Timer timerUpdate;
        public System.Windows.Forms.NotifyIcon notifyAutoUpdater;
        private string downloadupdateuri;
        private System.ComponentModel.IContainer components = null;
        private string updmessage = string.Empty;
        /// <summary>
        /// Gate read by SetVisibleCore: until displayNotificationforUpdates sets it, every request
        /// to show the form is turned into a hide.
        /// </summary>
        private bool allowvisible = false;
        /// <summary>
        /// Ensures the update balloon tip is shown only on the first visibility change.
        /// </summary>
        private bool isShowMessage = false;
        /// <summary>
        /// Download outcome shared with the async callbacks: 0 while pending, 1 after a successful
        /// download, -1 after any failure.
        /// </summary>
        private int downloadState = 0;
        private string setupfilename = Path.Combine(Application.StartupPath, "IxviVex.exe");

        public UpdateNotification()
        {
            updmessage = "There is a new update for " + Singleton.applicationName + " to be Installed. Do you want to download it now?";

            // Must run before the lines below, because they set properties on controls created
            // here.
            InitializeComponent();

            // Replaces the fixed designer texts with the configured application name.
            this.notifyAutoUpdater.BalloonTipIcon = ToolTipIcon.Info;
            this.notifyAutoUpdater.BalloonTipText = Singleton.applicationName + " Updater";
            this.notifyAutoUpdater.BalloonTipTitle = Singleton.applicationName + " Updater";
            this.notifyAutoUpdater.Text = Singleton.applicationName + " Updater";
            lblTitile.Text = Singleton.applicationName + " Updater";
            this.Text = Singleton.applicationName + " Updator";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both panels dock to fill the same area and are switched by toggling Visible.
        /// CancelButton is Remind Later, so Esc records the check time just as clicking that button
        /// does.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdateNotification));
            this.notifyAutoUpdater = new System.Windows.Forms.NotifyIcon(this.components);
            this.lblMessage = new System.Windows.Forms.Label();
            this.btnInstallNow = new System.Windows.Forms.Button();
            this.btnInstallLater = new System.Windows.Forms.Button();

            this.pnlConfirmation = new System.Windows.Forms.Panel();
            this.chkRemind = new System.Windows.Forms.CheckBox();

            this.pnlProcess = new System.Windows.Forms.Panel();
            this.progressIndicator = new ProgressControls.ProgressIndicator();
            this.lblTitile = new System.Windows.Forms.Label();
            this.timerUpdate = new System.Windows.Forms.Timer(this.components);
            this.pnlConfirmation.SuspendLayout();
            this.pnlProcess.SuspendLayout();
            this.SuspendLayout();
            // 
            // notifyAutoUpdater
            // 
            this.notifyAutoUpdater.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.notifyAutoUpdater.BalloonTipText = "VelveVio Updater";
            this.notifyAutoUpdater.BalloonTipTitle = "VelveVio Updater";
            this.notifyAutoUpdater.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyAutoUpdater.Icon")));
            this.notifyAutoUpdater.Text = "VelveVio Updater";
            this.notifyAutoUpdater.Visible = true;
            this.notifyAutoUpdater.BalloonTipClicked += new System.EventHandler(this.notifyAutoUpdater_BalloonTipClicked);
            this.notifyAutoUpdater.Click += new System.EventHandler(this.notifyAutoUpdater_Click);
            // 
            // lblMessage
            // 
            this.lblMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMessage.ForeColor = System.Drawing.Color.RoyalBlue;
            this.lblMessage.Location = new System.Drawing.Point(18, 41);
            this.lblMessage.Name = "labelMessage";
            this.lblMessage.Size = new System.Drawing.Size(615, 147);
            this.lblMessage.TabIndex = 0;
            this.lblMessage.Text = "labelMessage";
            // 
            // btnInstallNow
            // 
            this.btnInstallNow.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnInstallNow.Location = new System.Drawing.Point(409, 203);
            this.btnInstallNow.Name = "btnInstallNow";
            this.btnInstallNow.Size = new System.Drawing.Size(107, 35);
            this.btnInstallNow.TabIndex = 2;
            this.btnInstallNow.Text = "Install Now";
            this.btnInstallNow.UseVisualStyleBackColor = true;
            this.btnInstallNow.Click += new System.EventHandler(this.btnInstallNow_Click);
            // 
            // btnInstallLater
            // 
            this.btnInstallLater.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnInstallLater.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnInstallLater.Location = new System.Drawing.Point(522, 203);
            this.btnInstallLater.Name = "btnInstallLater";
            this.btnInstallLater.Size = new System.Drawing.Size(116, 35);
            this.btnInstallLater.TabIndex = 3;
            this.btnInstallLater.Text = "Remind Later";
            this.btnInstallLater.UseVisualStyleBackColor = true;
            this.btnInstallLater.Click += new System.EventHandler(this.btnInstallLater_Click);

            // 
            // pnlConfirmation
            //
            this.pnlConfirmation.Controls.Add(this.chkRemind);
            this.pnlConfirmation.Controls.Add(this.lblMessage);
            this.pnlConfirmation.Controls.Add(this.btnInstallLater);
            this.pnlConfirmation.Controls.Add(this.btnInstallNow);
            this.pnlConfirmation.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlConfirmation.Location = new System.Drawing.Point(0, 0);
            this.pnlConfirmation.Name = "pnlConfirmation";
            this.pnlConfirmation.Size = new System.Drawing.Size(650, 250);
            this.pnlConfirmation.TabIndex = 3;

            // 
            // chkRemind
            // 
            this.chkRemind.AutoSize = true;
            this.chkRemind.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.chkRemind.Location = new System.Drawing.Point(22, 214);
            this.chkRemind.Name = "chkRemind";
            this.chkRemind.Size = new System.Drawing.Size(242, 21);
            this.chkRemind.TabIndex = 1;
            this.chkRemind.Text = "Don\'t check for updates automatic";
            this.chkRemind.UseVisualStyleBackColor = true;
            this.chkRemind.CheckedChanged += new System.EventHandler(this.chkRemind_CheckedChanged);

            //
            // pnlProccess
            // 
            this.pnlProcess.Controls.Add(this.progressIndicator);
            this.pnlProcess.Controls.Add(this.lblTitile);
            this.pnlProcess.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlProcess.Location = new System.Drawing.Point(0, 0);
            this.pnlProcess.Name = "pnlProcess";
            this.pnlProcess.Size = new System.Drawing.Size(650, 250);
            this.pnlProcess.TabIndex = 4;

            // progressIndicator
            this.progressIndicator.BackColor = System.Drawing.Color.Transparent;
            this.progressIndicator.Location = new System.Drawing.Point(251, 68);
            this.progressIndicator.Name = "progressIndicator1";
            this.progressIndicator.Percentage = 0F;
            this.progressIndicator.ShowText = true;
            this.progressIndicator.Size = new System.Drawing.Size(149, 149);
            this.progressIndicator.TabIndex = 42;
            this.progressIndicator.TextDisplay = ProgressControls.TextDisplayModes.Ellipses;

            //lbltitle
            this.lblTitile.AutoSize = true;
            this.lblTitile.Font = new System.Drawing.Font("Agency FB", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitile.ForeColor = System.Drawing.Color.DarkGoldenrod;
            this.lblTitile.Location = new System.Drawing.Point(218, 33);
            this.lblTitile.Name = "Label80";
            this.lblTitile.Size = new System.Drawing.Size(214, 31);
            this.lblTitile.TabIndex = 41;
            this.lblTitile.Text = "VelveVio Updater";

            // 
            // timerUpdate
            // 
            this.timerUpdate.Enabled = true;
            this.timerUpdate.Interval = 1000;

            // 
            // UpdateNotification
            // 

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.btnInstallLater;
            this.ClientSize = new System.Drawing.Size(650, 250);
            this.Controls.Add(this.pnlConfirmation);
            this.Controls.Add(this.pnlProcess);

            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpdateNotification";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "VelveVio Updator";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Updator_FormClosing);
            this.Load += new System.EventHandler(this.frmUpdator_Load);
            this.Resize += new System.EventHandler(this.frmUpdator_Resize);
            
            this.pnlConfirmation.ResumeLayout(false);
            this.pnlConfirmation.PerformLayout();
            this.pnlProcess.ResumeLayout(false);
            this.pnlProcess.PerformLayout();
            this.ResumeLayout(false);
        }

        protected override void SetVisibleCore(bool value)
        {
            // Passing false while allowvisible is false keeps the form hidden even when
            // Application.Run or Show asks for it to be visible.
            base.SetVisibleCore(allowvisible ? value : allowvisible);
            if (isShowMessage == false)
            {
                this.notifyAutoUpdater.BalloonTipIcon = ToolTipIcon.Info;
                this.notifyAutoUpdater.BalloonTipTitle = Singleton.applicationName + " Updates";
                this.notifyAutoUpdater.BalloonTipText = updmessage;
                isShowMessage = true;
                this.notifyAutoUpdater.ShowBalloonTip(1000);
            }
        }   

        private void frmUpdator_Load(object sender, EventArgs e)
        {
            // The inner assignment yields true, so the confirmation panel is shown and the process
            // panel hidden.
            this.pnlProcess.Visible = !(this.pnlConfirmation.Visible = true);
            lblMessage.Text = updmessage;
        }

        private void frmUpdator_Resize(object sender, EventArgs e)
        {
            // Minimizing sends the form back to the tray icon.
            if (WindowState == FormWindowState.Minimized)
                this.Hide();
        }

        private void notifyAutoUpdater_Click(object sender, EventArgs e)
        {
            displayNotificationforUpdates();
        }

        private void notifyAutoUpdater_BalloonTipClicked(object sender, EventArgs e)
        {
            displayNotificationforUpdates();
        }
        private void Updator_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Any close other than an application exit or Windows shutdown is cancelled and the
            // form is hidden, so the Close calls in the button handlers also just hide it.
            e.Cancel = e.CloseReason != CloseReason.ApplicationExitCall && e.CloseReason != CloseReason.WindowsShutDown;
            this.Hide();
        }

        private void displayNotificationforUpdates()
        {
            DAL.VelveVioRepository velveVioRepo = new VelveVioRepository();
            var systemConfig = velveVioRepo.GetSystemConfig("IsCheckforUpdateAuto", false).FirstOrDefault();
            // Checked only when the setting exists and is not "TRUE". Changing Checked raises
            // chkRemind_CheckedChanged, which writes the opposite value back to the same setting.
            this.chkRemind.Checked = systemConfig != null && systemConfig.Value.ToString().ToUpper() != "TRUE";
            allowvisible = true;
            this.Show();
            this.WindowState = System.Windows.Forms.FormWindowState.Normal;
        }

        private void btnInstallNow_Click(object sender, EventArgs e)
        {
            downloadupdateuri = DownloadUpdateUrl();
            // True for both null (lookup threw) and empty (service unavailable or no package).
            bool isenable = String.IsNullOrEmpty(downloadupdateuri);
            if (!isenable)
            {
                // Swaps to the progress panel for the length of the download.
                this.pnlProcess.Visible = !(this.pnlConfirmation.Visible = false);
                this.progressIndicator.Start();
                bool isdownload = DownloadandGetsetupFile();

                if (isdownload)
                {
                    // isenable is reused here to hold the user's Yes or No answer.
                    isenable = MessageBox.Show(Singleton.applicationName + " new update setup " + setupfilename + " is downloaded. Do you like to update now?", "Install Update", MessageBoxButtons.YesNo) == DialogResult.Yes;
                    if (isenable)
                        System.Diagnostics.Process.Start(setupfilename);
                }
                this.progressIndicator.Stop();
                this.pnlProcess.Visible = !(this.pnlConfirmation.Visible = true);
            }
            else if (downloadupdateuri != null)
                MessageBox.Show("No updates found", Singleton.applicationName);
            Close();
        }

        private void btnInstallLater_Click(object sender, EventArgs e)
        {
           Dictionary<string, string> updatedic = new Dictionary<string, string>();
           updatedic.Add("lastTimeWhenChecked", DateTime.Now.ToString("MM-dd-yyyy HH:mm"));
           new VelveVioRepository().UpdateSystemConfig(updatedic);
           this.Close();
        }

        /// <summary>
        /// Returns the package URL, "" when the registration service is unreachable, or null after
        /// an exception.
        /// </summary>
        private string DownloadUpdateUrl()
        {
            string downloaduri = "";
            string productdir = "";
            string version = "";
            try
            {
                string[] regInfo = Encryption.GetRegistrationInformation(ref productdir);
                double AssemblyVersion = Convert.ToDouble(Singleton.ApplicationProductionVersion);
                var client = new RegServiceReference.VelveVioRegServiceClient();

                if (Function.IsRegistrationServiceAvailable(client))
                {
                    // Fields are joined with ";;". With no registration data and AssemblyVersion
                    // 2.5 the string is ";;;;;;2.5;;ONLINE" before encryption.
                    if (regInfo != null && regInfo.Length > 0)
                        version = regInfo[1] + ";;" + regInfo[0] + ";;" + regInfo[2] + ";;" + AssemblyVersion.ToString() + ";;" + regInfo[3].ToUpper();
                    else
                        version = ";;;;;;" + AssemblyVersion.ToString() + ";;" + "ONLINE";
                    version = Encryption.Encrypt(version);
                    downloaduri = client.GetUpdatePackageUrl(version);
                }
            }
            catch (Exception ex)
            {
                downloaduri = null;
                MessageBox.Show("Error occurred while checking for updates. Error = " + ex.Message, Singleton.applicationName);
            }
            return downloaduri;
        }
        /// <summary>
        /// Download Setup file to Startuppath
        /// </summary>
        private bool DownloadandGetsetupFile()
        {
            downloadState = 0;
            DownloadSetupFile();

            // Blocks the button handler while Application.DoEvents pumps messages, which lets the
            // WebClient callbacks run on the UI thread and change downloadState.
            while (Thread.VolatileRead(ref downloadState).ToString() == "0")
            {
                Application.DoEvents();
            }
            // Hides the percentage again; the progress callback turns it on.
            this.progressIndicator.ShowPercentage = false;

            if (Thread.VolatileRead(ref downloadState).ToString() == "1")
                return true;
            return false;
        }

        private void DownloadSetupFile()
        {
            try
            {
                // Removing the old file ensures the File.Exists check in the completion handler
                // reflects only this download.
                if (File.Exists(setupfilename)) File.Delete(setupfilename);

                WebClient webClient = new WebClient();
                {
                    webClient.DownloadFileCompleted -= new System.ComponentModel.AsyncCompletedEventHandler(webClient_DownloadFileCompleted);
                    webClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(webClient_DownloadFileCompleted);

                    webClient.DownloadProgressChanged -= new DownloadProgressChangedEventHandler(webClient_DownloadProgressChanged);
                    webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(webClient_DownloadProgressChanged);

                    webClient.DownloadFileAsync(new Uri(downloadupdateuri), setupfilename);
                }
            }
            catch (Exception)
            {
                // A synchronous failure moves the state from 0 to -1, so the waiting loop exits at
                // once and reports failure.
                Interlocked.Decrement(ref downloadState);
                if (File.Exists(setupfilename)) File.Delete(setupfilename);

            }
        }

        /// <summary>
        /// Runs on the UI thread, so it updates the indicator directly.
        /// </summary>
        void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            this.progressIndicator.ShowPercentage = true;
            progressIndicator.Percentage = e.ProgressPercentage;
        }

        /// <summary>
        /// Update DDL State to move to install
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Interlocked.Decrement(ref downloadState);
            }
            else
            {
                // A completion without an error counts as success only if the file actually landed
                // on disk.
                if (File.Exists(setupfilename)) Interlocked.Increment(ref downloadState);
                else Interlocked.Decrement(ref downloadState);
            }
        }

        private void chkRemind_CheckedChanged(object sender, EventArgs e)
        {
            Dictionary<string, string> updatedic = new Dictionary<string, string>();
            // The stored value is the inverse of the box: checked ("don't check") saves "FALSE".
            updatedic.Add("IsCheckforUpdateAuto", this.chkRemind.Checked ? "FALSE" : "TRUE");
            new VelveVioRepository().UpdateSystemConfig(updatedic);

        }
    }
}
