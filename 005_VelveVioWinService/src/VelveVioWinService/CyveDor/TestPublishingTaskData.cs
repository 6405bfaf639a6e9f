/*
 * A Windows Forms test harness that publishes fake task progress once per second while its timer
 * is enabled. Each tick builds a payload with one TaskData whose taskID counts up, and passes it
 * with the configured publishing key to a SubscriptionCallbackPublishingEventHandler. The Start
 * button enables the timer and opens a new ShowPublishedData window to display what arrives. The
 * Stop button disables the timer. The timer is created and wired in the Load handler, so the
 * buttons need the form to have loaded first.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Configuration;
using System.Threading;
using System.Timers;
using VelveVio.Common;
using CyveDor.Service;
using MelneRia;

namespace CyveDor
{
    /// <summary>
    /// Test Publishing
    /// </summary>
    public class TestPublishingTaskData : Form
    {
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.Button btnStop;
        /// <summary>
        /// Created on the first tick inside the lock and reused for every later tick.
        /// </summary>
        private SubscriptionCallbackPublishingEventHandler publishingService;
        private System.ComponentModel.IContainer components = null;
        string clientKey = string.Empty;
        /// <summary>
        /// A System.Timers.Timer with no synchronizing object, so Elapsed runs on thread pool
        /// threads rather than the UI thread.
        /// </summary>
        System.Timers.Timer tmr = null;
        /// <summary>
        /// Increases by one on each tick under the lock, so consecutive payloads carry taskID 1, 2,
        /// 3 and so on.
        /// </summary>
        int TaskID = 0;
        private readonly object _sync = new object();

        //Application Name - used to fill the status bars etc
        private string g_applicationName = Singleton.applicationName;

        #region [ Constructor ]

        public TestPublishingTaskData()
        {
            InitializeComponent();
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing && (tmr != null))
            {
                tmr.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.btnStart = new System.Windows.Forms.Button();
            this.btnStop = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.btnStart.Location = new System.Drawing.Point(27, 248);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(140, 48);
            this.btnStart.TabIndex = 0;
            this.btnStart.Text = "Start";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            this.btnStop.Location = new System.Drawing.Point(244, 246);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(140, 48);
            this.btnStop.TabIndex = 1;
            this.btnStop.Text = "Stop";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(464, 348);
            this.Controls.Add(this.btnStop);
            this.Controls.Add(this.btnStart);
            this.Name = "TestPublishingTaskData";
            this.Text = "TestPublishingTaskData";
            this.Load += new System.EventHandler(this.TestPublishingTaskData_Load);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Form Load Function
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TestPublishingTaskData_Load(object sender, EventArgs e)
        {
            if (tmr == null)
                tmr = new System.Timers.Timer();

            // 1000 ms gives one publish per second while the timer is enabled.
            tmr.Interval = 1000;
            // Removing the handler before adding it stops a repeated Load from making each tick
            // publish twice.
            tmr.Elapsed -= tmr_Elapsed;
            tmr.Elapsed += tmr_Elapsed;
            clientKey = ConfigurationManager.AppSettings["PublishingKey"].ToString();
        }

        #region [ Publishing Functions Call  ]
        
        /// <summary>
        /// Timer Event to Publish Messages Frequently
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void tmr_Elapsed(object sender, ElapsedEventArgs e)
        {
            PublishTaskProgress();
        }

        private void PublishTaskProgress()
        {
            try
            {
                // the timer's ticks may overlap on pool threads
                lock (_sync)
                {
                    if (publishingService == null)
                    {
                        publishingService = new SubscriptionCallbackPublishingEventHandler();
                    }

                    var testPayload = new Payload<TaskData>();
                    TaskID++;

                    MelneRia.FileCopyArg oFileCopyArg = new MelneRia.FileCopyArg(VelveVio.DAL.Enums.TaskExecutionWay.OnService);
                    oFileCopyArg.taskID = TaskID;
                    var objTaskData = new TaskData(oFileCopyArg);

                    testPayload.Items.Add(objTaskData);
                    // The payload always holds exactly one item, built from a FileCopyArg whose
                    // only field set here is taskID.
                    publishingService.ProcessTaskData(clientKey, testPayload);                
                }
            }
            catch (Exception ex)
            {
                // This runs on a pool thread, and the message box blocks that tick while still
                // holding the lock, so later ticks wait behind it.
                MessageBox.Show("Error: " + ex.Message, g_applicationName);
            }
        }

        /// <summary>
        /// Timer Enable function using delegate
        /// </summary>
        /// <param name="state"></param>
        public void EnableTimer(bool state) 
        {
            // Button clicks already arrive on the UI thread; Invoke marshals any call that comes
            // from another thread back to it.
            if (this.InvokeRequired)
            {
                this.Invoke(new Action<bool>(EnableTimer),
                    state);
            }
            else
            {
                tmr.Enabled = state;
            }
        }

        #endregion

        #region [ Control button click events ]

        private void btnStart_Click(object sender, EventArgs e)
        {
            EnableTimer(true);
            // Each click opens another ShowPublishedData window, and each window subscribes on its
            // own when it loads.
            ShowPublishedData oShowPublishedData = new ShowPublishedData() ;
            oShowPublishedData.Show();               
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            EnableTimer(false);
        }

        #endregion        
    }
}
