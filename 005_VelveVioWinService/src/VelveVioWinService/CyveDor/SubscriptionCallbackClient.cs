using System.ServiceModel;
using CyveDor;

namespace Startup
{
    /// <summary>
    /// WCF client proxy for the subscription callback service
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Reentrant)]
    class SubscriptionCallbackClient : ClientBase<ISubscriptionCallback>, ISubscriptionCallback
    {
        public void PublishTaskProgress(string topic, Payload<TaskData> payload)
        {
            // Calls go straight to the remote endpoint; the attribute lets callbacks run off the
            // synchronization context and re-enter.
            Channel.PublishTaskProgress(topic, payload);
        }
    }
}
