using log4net;
using System;
using System.Linq;
using System.ServiceModel;
using Startup;

namespace CyveDor
{
    /// <summary>
    /// Service that supports multiple clients (one publisher/multiple subscriber)
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class SubscriptionCallbackService : ISubscriptionCallback
    {
        protected static readonly ILog log = LogManager.GetLogger(typeof(SubscriptionCallbackService));

        /// <summary>
        /// Notify the callback service that the specified "typed" message has arrived
        /// </summary>
        /// <param name="topic">Client Subscription Key</param>
        /// <param name="payload">Data published by dataSource.</param>
        public void PublishTaskProgress(string topic, Payload<TaskData> payload)
        {
            //if no clients are subscribed to this message type, there is nothing for us to do
            if (SubscriptionRegistry.GetSubscribers(topic) == null)
                return;

            // ToList takes a copy, so removing subscribers inside the loop does not change the
            // list being walked.
            var subscribers = SubscriptionRegistry.GetSubscribers(topic).ToList();

            if (subscribers == null || subscribers.Count() == 0)
                return;

            //send the message to all subscribers clients. In this implementation, each message type is treated independently
            //and can have different sets of subscribers
            for (var i = subscribers.Count - 1; i >= 0; i--)
            {
                // Each subscriber is handled on its own, so one broken channel does not stop
                // delivery to the rest.
                ISubscriptionCallback callbackChannel = null;
                try
                {
                    //get a reference to the callback channel
                    callbackChannel = subscribers[i];                    
                    // Every registered callback must also be an ICommunicationObject; if it is
                    // not, the cast throws and the catch removes it.
                    var state = ((ICommunicationObject)callbackChannel).State;
                    
                    switch (state)
                    {
                        // Only opened channels get data; channels still opening or closing are
                        // skipped but kept for the next publish.
                        case CommunicationState.Opened:
                            callbackChannel.PublishTaskProgress(topic, payload);                            
                            break;
                        case CommunicationState.Closed:
                        // A closed or faulted channel cannot carry calls again, so it is dropped
                        // from this topic.
                        case CommunicationState.Faulted:
                            LogError("SubscriptionCallbackService:Subscriber Removed Initiated By State = " + state.ToString() + "*******************");
                            SubscriptionRegistry.RemoveSubscriber(topic, callbackChannel);
                            break;
                    }
                }
                catch (Exception cex)
                {
                    //the callback channel is no longer active for some exceptional reason, remove the subscriber from the subscription                    
                    LogError("SubscriptionCallbackService:Subscriber Removed Initiated By Catch Block Error = " + cex.Message);
                    // Any exception while sending removes that subscriber from this topic only.
                    SubscriptionRegistry.RemoveSubscriber(topic, callbackChannel);
                }
            }
        }

        #region [ Common Functions For Logging ]
        /// <summary>
        /// Common Function To Publish info Log
        /// </summary>
        /// <param name="strMessage"></param>
        void LogError(string strMessage, Exception oException = null)
        {
            if (oException == null)
                log.Info("VelveVio : " + strMessage);
            else
                log.Error("VelveVio : " + strMessage + System.Environment.NewLine + VelveVio.Common.LoggerDetailedError.GetDetailedErrorMessage(oException));
        }
        #endregion
    }
}
