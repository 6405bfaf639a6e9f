/*
 * Runs as a Windows service that hosts two WCF services and forwards task scheduler progress to
 * subscribers registered under the configured publishing key. OnStart first asks the repository to
 * update the database schema, then opens both service hosts, and only then enables the scheduler.
 * Each progress event goes through PublishTaskProgress, which builds a payload and passes it to a
 * reused SubscriptionCallbackService instance under a lock. OnStop reverses this order: it
 * disables the scheduler before closing the hosts. Start calls OnStart directly so the same
 * startup can run outside the service control manager.
 */
using System;
using System.ServiceProcess;
using System.ServiceModel;
using System.ComponentModel;
using System.Configuration;
using log4net;
using log4net.Config;
using MelneRia;
using VelveVio.Common;
using VelveVio.DAL;
using CyveDor.Service;

namespace CyveDor
{
    public class CyveDor : ServiceBase
    {
        private ServiceHost hostSubscriptionService;
        private ServiceHost hostSubscriptionCallbackService;
        private SubscriptionCallbackPublishingEventHandler publishingService;
        private IContainer components = null;
        /// <summary>
        /// Serializes publishing so that building the payload, calling the callback service and
        /// updating the timestamp never interleave between concurrent progress events.
        /// </summary>
        private readonly object _sync = new object();
        TaskScheduler _TaskScheduler = null;
        string clientKey = string.Empty;
        /// <summary>
        /// Local time of the last publish call that did not throw; stays at MinValue until the
        /// first one.
        /// </summary>
        DateTime lastPublishedOn = DateTime.MinValue;
        /// <summary>
        /// Created on the first publish and reused afterwards; it is called directly in-process,
        /// not through the WCF host opened in OnStart.
        /// </summary>
        SubscriptionCallbackService objSubscriptionCallbackService = null;

        public CyveDor()
        {
            InitializeComponent();
            // A missing PublishingKey setting makes ToString throw here, so construction fails
            // before the service can start.
            clientKey = ConfigurationManager.AppSettings["PublishingKey"].ToString();
        }
        protected static readonly ILog log = LogManager.GetLogger(typeof(CyveDor));

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }

        /// <summary>
        /// Only Use For TEST
        /// </summary>
        public void Start()
        {
            this.OnStart(null);
        }

        protected override void OnStart(string[] args)
        {
            VelveVioRepository objRepository = new VelveVioRepository();

            // A failed schema update is only logged, and startup goes on to open the hosts anyway.
            if (!objRepository.UpdateSchema())
            {
                LogError("Database is not updated as per new design, please share your database with MelriMex or Retry.");
            }

            // ServiceHost built from a type alone takes its endpoints and base addresses from the
            // application configuration.
            hostSubscriptionService = new ServiceHost(typeof(SubscriptionService));
            hostSubscriptionCallbackService = new ServiceHost(typeof(SubscriptionCallbackService));

            hostSubscriptionService.Open();
            hostSubscriptionCallbackService.Open();

            _TaskScheduler = new TaskScheduler(VelveVio.DAL.Enums.TaskExecutionWay.OnService);
            // Removing before adding keeps exactly one handler attached even if this code runs
            // twice on the same scheduler.
            _TaskScheduler.OnProgress -= new TaskScheduler.TaskSchedulerProgressEventHandler(_TaskScheduler_OnProgress);
            _TaskScheduler.OnProgress += new TaskScheduler.TaskSchedulerProgressEventHandler(_TaskScheduler_OnProgress);
            // The scheduler is enabled last, so progress events only arrive once both hosts are
            // open.
            _TaskScheduler.Enabled = true;
        }

        /// <summary>
        /// Handler for Task Progress
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void _TaskScheduler_OnProgress(object sender, TaskSchedulerEventArgs args)
        {
            PublishTaskProgress(args);
        }

        protected override void OnStop()
        {
            // The scheduler stops first so that no progress is published while the hosts are
            // closing.
            _TaskScheduler.Enabled = false;

            hostSubscriptionService.Close();
            hostSubscriptionCallbackService.Close();
        }

        /// <summary>
        /// Using SubscriptionCallbackService to Publish Data
        /// </summary>
        /// <param name="args"></param>
        void PublishTaskProgress(TaskSchedulerEventArgs args = null)
        {
            Payload<TaskData> payloadArg;
            try
            {
                if (objSubscriptionCallbackService == null)
                    objSubscriptionCallbackService = new SubscriptionCallbackService();

                lock (_sync)
                {
                    // With no event args the payload stays null, and that null is what gets
                    // published.
                    payloadArg = args == null ? null : new Payload<TaskData>();

                    //Task Progress Data can be empty when completed.
                    if (payloadArg != null)
                        payloadArg.Items.Add(new TaskData(args.FileCopyArg));

                    objSubscriptionCallbackService.PublishTaskProgress(clientKey, payloadArg);
                    lastPublishedOn = DateTime.Now;
                }
            }
            catch (Exception oException)
            {
                LogError("PublishData(TaskSchedulerEventArgs arg)", oException);
            }
        }

        #region [ Common Functions For Logging ]
        /// <summary>
        /// Common Function To Publish info Log
        /// </summary>
        /// <param name="strMessage"></param>
        void LogError(string strMessage, Exception oException = null)
        {
            // With no exception the message is written at Info level; with one, it is written at
            // Error level followed by the detailed exception text.
            if (oException == null)
                log.Info("VelveVio : " + strMessage);
            else
                log.Error("VelveVio : " + strMessage + System.Environment.NewLine + LoggerDetailedError.GetDetailedErrorMessage(oException));
        }
        #endregion
    }
}
