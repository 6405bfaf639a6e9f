using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.ServiceModel;
using VelveVio.Common;
using System.Configuration;

namespace CyveDor
{
    /// <summary>
    /// This class is used do implement the subscriber implementation.
    /// </summary>
    public class ShowPublishedData : Form, ISubscriptionCallback
    {
        private System.Windows.Forms.RichTextBox txtOutput;
        private ISubscription subscription;
        private DuplexChannelFactory<ISubscription> factory;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Set only after Subscribe succeeds; callbacks that arrive while it is false are dropped.
        /// </summary>
        private bool IsConnected = false;
        private readonly object _sync = new object();

        //Application Name - used to fill the status bars etc
        private string g_applicationName = Singleton.applicationName;

        #region [ Constructors ]        

        public ShowPublishedData()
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
            if (disposing && (factory != null))
            {
                // Abort rather than Close, so disposing does not wait on the remote side or throw
                // on a faulted channel.
                factory.Abort();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.txtOutput = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            this.txtOutput.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtOutput.Location = new System.Drawing.Point(0, 0);
            this.txtOutput.Name = "txtOutput";
            this.txtOutput.Size = new System.Drawing.Size(522, 443);
            this.txtOutput.TabIndex = 0;
            this.txtOutput.Text = "";
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(522, 443);
            this.Controls.Add(this.txtOutput);
            this.Name = "ShowPublishedData";
            this.Text = "ShowPublishedData";
            this.Load += new System.EventHandler(this.ShowPublishedData_Load);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Form Load function
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowPublishedData_Load(object sender, EventArgs e)
        {
            string publishingKey = ConfigurationManager.AppSettings["PublishingKey"];
            // With a missing or empty key the form never subscribes and shows nothing.
            if (!string.IsNullOrEmpty(publishingKey))
            {
                //Subscribe the key by default.
                Subscribe(publishingKey);
            }
        }

        /// <summary>
        /// Subscribe the key.
        /// </summary>
        /// <param name="subscriberKey"></param>        
        public void Subscribe(string subscriberKey)
        {            
            // The lock stops two Subscribe calls from replacing the factory and channel under each
            // other.
            lock (_sync)
            {
                try
                {
                    //initialize the new connection with hosting service
                    InitializeConnection();

                    //subscribe the client for callbacks published under the given key
                    if (subscription != null)
                        subscription.Subscribe(subscriberKey);

                    IsConnected = true;
                }
                catch (CommunicationException cex)
                {
                    // Any failure leaves the form disconnected and is reported in a message box
                    // instead of propagating to the caller.
                    IsConnected = false;
                    MessageBox.Show(cex.Message, g_applicationName);
                }
                catch (Exception ex)
                {
                    IsConnected = false;
                    MessageBox.Show(ex.Message, g_applicationName);
                }
            }
        }

        /// <summary>
        /// This function is meant to unsubscribe the key; it currently takes no action.
        /// </summary>
        /// <param name="subscriberKey">Subscribed Key.</param>
        private void Unsubscribe(string subscriberKey)
        {
            lock (_sync)
            {
                try
                {
                    if (subscription != null)
                    {
                    }
                }
                catch (CommunicationException cex)
                {
                    MessageBox.Show(cex.Message, g_applicationName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, g_applicationName);
                }
            }
        }

        /// <summary>
        /// This function will initialize the connection between class and DuplexWCF  Service
        /// </summary>
        private void InitializeConnection()
        {
            // Security is off; this binding must match the service endpoint's, or the first call
            // on the channel fails.
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            binding.TransactionFlow = true;

            string strClient = ConfigurationManager.AppSettings["CyveDor.SubscriptionService"].ToString();

            EndpointAddress address = new EndpointAddress(strClient);
            // Wraps this form, so the service's callbacks arrive at its PublishTaskProgress.
            InstanceContext context = new InstanceContext(this);
            // The old factory is aborted first, so repeated Subscribe calls do not leave earlier
            // channels open.
            if (factory != null)
                factory.Abort();
            factory = new DuplexChannelFactory<ISubscription>(context, binding, address);
            // CreateChannel does not connect; connection errors surface on the first call,
            // Subscribe.
            subscription = factory.CreateChannel();
        }

        #region [ ISubscriptionCallback Implemitation ]

        /// <summary>
        /// This function will be callback by DuplexWCF
        /// </summary>
        /// <param name="topic">Client Subscription Key</param>
        /// <param name="payload">Data published by dataSource(Publisher).</param>
        public void PublishTaskProgress(string topic, Payload<TaskData> payload)
        {
            //this is to manage some cross thread issues
            if (InvokeRequired)
            {                
                // BeginInvoke queues the call to the UI thread without blocking the WCF callback
                // thread.
                BeginInvoke(new PublishTaskProgressHandler(PublishTaskProgress), new object[] { topic, payload });
            }
            else
            {                
                if (IsConnected == true)
                { //the client only processes data if it is conencted to the server.
                    if (payload != null)
                    {
                        // Reads only Items[0], so a non-null payload must hold at least one item
                        // or this line throws.
                        txtOutput.Text = txtOutput.Text + string.Format("Key= {0} , TaskID {1} ,Published DateTime {2} {3}", topic, payload.Items[0].FileCopyArg.taskID, payload.SentDateTime,Environment.NewLine); 
                    }
                }
            }
        }

        /// <summary>
        /// Same signature as PublishTaskProgress, so the method can marshal itself onto the UI
        /// thread.
        /// </summary>
        private delegate void PublishTaskProgressHandler(string topic, Payload<TaskData> payload);
        #endregion
    }     
}
