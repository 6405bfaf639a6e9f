/*
 * Tests the publish/subscribe hosts and the service class that opens them. A duplex client
 * subscribes to a topic, and publishes on other topics must not reach it. A client that drops its
 * channel must leave the subscriber registry. Start must create the database, listen on two TCP
 * ports and enable its scheduler. Every test body runs through OnOwnThread.
 */
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using CyveDor;
using CyveDor.Service;
using MelneRia;
using Startup;
using VelveVio.DAL;
using Xunit;

namespace VelveVio.Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// Callbacks are dispatched on WCF's own threads instead of a captured context, so they
        /// arrive while the test thread blocks in TryTake.
        /// </summary>
        [CallbackBehavior(UseSynchronizationContext = false)]
        class Subscriber : ISubscriptionCallback
        {
            /// <summary>
            /// Each received payload is queued so the test can wait for it with a timeout.
            /// </summary>
            public readonly BlockingCollection<Payload<TaskData>> Received = new BlockingCollection<Payload<TaskData>>();
            public readonly ISubscription Channel;

            public Subscriber(string topic)
            {
                var address = new EndpointAddress(ConfigurationManager.AppSettings["CyveDor.SubscriptionService"]);
                // Passing this as the InstanceContext sends the service's callbacks to
                // PublishTaskProgress below. The binding is built in code, so its security and
                // transaction settings have to agree with the service endpoint.
                Channel = new DuplexChannelFactory<ISubscription>(new InstanceContext(this),
                    new NetTcpBinding(SecurityMode.None) { TransactionFlow = true }, address).CreateChannel();
                // The subscription is registered at once, so a publish made right after
                // construction can reach it.
                Channel.Subscribe(topic);
            }

            public void PublishTaskProgress(string topic, Payload<TaskData> payload) { Received.Add(payload); }
        }

        static Payload<TaskData> Progress(int taskID)
        {
            var payload = new Payload<TaskData>();
            // The taskID is the only mark that tells a test which publish arrived.
            payload.Items.Add(new TaskData(new FileCopyArg(Enums.TaskExecutionWay.OnService) { taskID = taskID }));
            return payload;
        }

        static ServiceHost Open(Type service)
        {
            var host = new ServiceHost(service);
            host.Open();
            return host;
        }

        // Mono's WCF leaves an ambient transaction on the thread that opens a host or calls a transaction-flow channel,
        // which would spoil later tests' database work: each test runs on a thread of its own.
        static void OnOwnThread(Action action)
        {
            Exception error = null;
            // An exception on the worker thread is captured, then rethrown after Join on the
            // test's own thread, so a failed assertion still fails the test.
            var thread = new Thread(() => { try { action(); } catch (Exception e) { error = e; } });
            thread.Start();
            thread.Join();
            if (error != null)
                throw error;
        }

        [Fact]
        public void SubscriberReceivesWhatIsPublishedForItsTopicOnly()
        {
            OnOwnThread(() =>
            {
                using (Open(typeof(SubscriptionService)))
                using (Open(typeof(SubscriptionCallbackService)))
                {
                    var subscriber = new Subscriber("jobs");
                    var publisher = new SubscriptionCallbackPublishingEventHandler();
                    // The other topic is published first; if it leaked, the first payload would
                    // carry taskID 2.
                    publisher.ProcessTaskData("other", Progress(2));
                    publisher.ProcessTaskData("jobs", Progress(1));

                    Assert.True(subscriber.Received.TryTake(out var payload, 10000));
                    Assert.Equal(1, payload.Items[0].FileCopyArg.taskID);
                    // A second take that waits a full second and gets nothing shows only one
                    // payload was delivered.
                    Assert.False(subscriber.Received.TryTake(out payload, 1000));
                }
            });
        }

        [Fact]
        public void ClosedSubscriberIsRemoved()
        {
            OnOwnThread(() =>
            {
                using (Open(typeof(SubscriptionService)))
                {
                    var subscriber = new Subscriber("closing");
                    // The constructor's Subscribe has registered exactly one subscriber for the
                    // topic.
                    Assert.Single(SubscriptionRegistry.GetSubscribers("closing"));

                    ((IClientChannel)subscriber.Channel).Abort();
                    // Publishes up to 50 times, 100 ms apart (about five seconds), until the
                    // registry has dropped the subscriber whose delivery fails.
                    for (int i = 0; i < 50 && SubscriptionRegistry.GetSubscribers("closing").Count > 0; i++)
                    {
                        new SubscriptionCallbackService().PublishTaskProgress("closing", Progress(1));
                        Thread.Sleep(100);
                    }
                    Assert.Empty(SubscriptionRegistry.GetSubscribers("closing"));
                }
            });
        }

        [Fact]
        public void StartOpensBothHostsAndStartsTheSchedulerOnAFreshDatabase()
        {
            OnOwnThread(() =>
            {
                // A new .sdf path that does not exist yet, so File.Exists later proves Start
                // created it.
                string file = Path.Combine(Path.GetTempPath(), "CyveDor" + Guid.NewGuid().ToString("N") + ".sdf");
                // The earlier connection string is kept so the finally block can restore it for
                // later tests.
                string previous = UseDatabase("Data Source=" + file);

                var service = new global::CyveDor.CyveDor();
                service.Start();
                try
                {
                    Assert.True(File.Exists(file));
                    // TcpClient throws if nothing accepts the connection, so these two lines prove
                    // both hosts are listening.
                    new TcpClient("127.0.0.1", 18731).Close();
                    new TcpClient("127.0.0.1", 18732).Close();
                    // The scheduler is read from a private field through reflection, since the
                    // class has no public way to reach it.
                    var scheduler = typeof(global::CyveDor.CyveDor).GetField("_TaskScheduler", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service);
                    Assert.True(((TaskScheduler)scheduler).Enabled);
                }
                finally
                {
                    // Stop runs even when an assertion fails, so the ports and the database file
                    // are released.
                    service.Stop();
                    UseDatabase(previous);
                    File.Delete(file);
                }
            });
        }

        // Points the DAL at the given database.
        static string UseDatabase(string connectionString)
        {
            // The old string is read before the reset, so the caller gets back the value in use
            // until now.
            string previous = BaseRepository.ConnectionString;
            TestSupport.ResetConnection();
            BaseRepository.ConnectionString = connectionString;
            return previous;
        }
    }
}
