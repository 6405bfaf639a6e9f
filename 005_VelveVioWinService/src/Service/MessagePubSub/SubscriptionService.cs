using System;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using log4net;
using Startup;

[assembly: InternalsVisibleTo("VelveVio.Tests")]

namespace CyveDor.Service
{
    /// <summary>
    /// Service that registers subscribers for topics
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class SubscriptionService : ISubscription
    {
        /// <summary>
        /// Registers the caller's callback channel for the topic
        /// </summary>
        /// <param name="topic">Client Subscription Key</param>
        public void Subscribe(string topic)
        {
            // Only valid inside a duplex call, where OperationContext.Current is set.
            SubscriptionRegistry.AddSubscriber(topic, OperationContext.Current.GetCallbackChannel<ISubscriptionCallback>());
        }
    }

    /// <summary>
    /// Publishes task data to the hosted SubscriptionCallbackService
    /// </summary>
    public class SubscriptionCallbackPublishingEventHandler
    {
        private SubscriptionCallbackClient client;
        private readonly object _sync = new object();

        /// <summary>
        /// Publishes the payload under the key
        /// </summary>
        /// <param name="key">Client Subscription Key</param>
        /// <param name="payload">Data to publish.</param>
        public void ProcessTaskData(string key, Payload<TaskData> payload)
        {
            lock (_sync)
            {
                // A faulted or closed WCF client cannot be used again, so it is replaced; the lock
                // keeps concurrent callers from creating two clients or publishing on one being
                // swapped.
                if (client == null || client.State == CommunicationState.Faulted || client.State == CommunicationState.Closed)
                {
                    // Abort, not Close, since Close on a faulted channel throws.
                    if (client != null)
                        client.Abort();
                    client = new SubscriptionCallbackClient();
                }
                client.PublishTaskProgress(key, payload);
            }
        }
    }
}
