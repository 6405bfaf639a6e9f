using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using VelveVio.Common;
using CyveDor;

namespace Startup
{
    /// <summary>
    /// Contains all subscriptions against each topic 
    /// </summary>
    internal class SubscriptionRegistry
    {
        /// <summary>
        /// Client subscriptions per topic requests
        /// </summary>
        static Dictionary<String, List<ISubscriptionCallback>> m_subscribers
                        = new Dictionary<string, List<ISubscriptionCallback>>();

        /// <summary>
        /// LogType 
        /// </summary>
        protected static readonly ILog Logger = LogManager.GetLogger(typeof(SubscriptionRegistry));
        /// <summary>
        /// Object to add lock
        /// </summary>
        private static readonly object m_syncRoot = new object(); 

        /// <summary>
        /// Returns all subscribers
        /// </summary>
        public static Dictionary<String, List<ISubscriptionCallback>> Subscribers
        {
            get
            {
                
                // Monitor locks are re-entrant, so GetSubscribers and AddSubscriber can read this
                // property while already holding m_syncRoot.
                lock (m_syncRoot)
                {
                    // The shared dictionary itself is returned, so the lock covers only fetching
                    // the reference, not what the caller does with it.
                    return m_subscribers;
                }
            } 
        }

        /// <summary>
        /// Returns all the subscribers for the passed topic name
        /// </summary>
        public static List<ISubscriptionCallback> GetSubscribers(String c_strTopicName)
        {
            lock (m_syncRoot)
            {
                if (Subscribers.ContainsKey(c_strTopicName))
                {
                    // The live list is returned, not a copy.
                    return Subscribers[c_strTopicName];
                    
                }
            }
            // Null only for a topic that was never subscribed; a topic whose subscribers were all
            // removed returns an empty list.
            return null;
        }

        private static String GetSubscribersCount(String c_strTopicName)
        {
            lock (m_syncRoot)
            {
                // Gives "0" for a missing key or a null list.
                return !m_subscribers.ContainsKey(c_strTopicName) ? "0" : (m_subscribers[c_strTopicName] == null ? "0" : m_subscribers[c_strTopicName].Count.ToString());
            }
        }


        /// <summary>
        /// Adds new subscriber for the passed topic name
        /// </summary>
        public static void AddSubscriber(String c_strTopicName, ISubscriptionCallback c_objSubsCallback)
        {
            // A null callback throws here, before anything changes. The previous count is read in
            // its own lock, so other threads may change it before the add.
            String l_strLogMsg =  "Subscribers:New Subscriber Added for topic = " + c_strTopicName
                                + ",SubsCallback = "
                                + c_objSubsCallback.GetType().Name + " , Prev Count = "
                                + GetSubscribersCount(c_strTopicName)
                                + ", Curr Count = {0}";

            lock (m_syncRoot)
            {
                //Check if any subscriber has already existed for the topic
                if (Subscribers.ContainsKey(c_strTopicName))
                {
                    //Check if the subscriber has already been added for the topic
                    if (!Subscribers[c_strTopicName].Exists(s => ReferenceEquals(s, c_objSubsCallback)))
                    {
                        //Add the subscriber to the list                        
                        Subscribers[c_strTopicName].Add(c_objSubsCallback);
                    }
                }
                else
                {
                    //Create new list of callbacks and associate it with the new topic
                    List<ISubscriptionCallback> newSubListenersList = new List<ISubscriptionCallback>();
                    // Duplicates are detected by reference only, so two distinct but equal
                    // callbacks are both kept.
                    newSubListenersList.Add(c_objSubsCallback);
                    
                    //Add it to the subscribers list
                    Subscribers.Add(c_strTopicName, newSubListenersList);
                }
            }

            // Read after the lock is released, so this count may include changes made by other
            // threads.
            HandleLogging(String.Format(l_strLogMsg
                    , GetSubscribersCount(c_strTopicName))
                    );
        }

        /// <summary>
        /// Removes the subscriber for the passed topic name
        /// </summary>
        public static void RemoveSubscriber(String c_strTopicName, ISubscriptionCallback c_objSubsCallback)
        {

            // An unknown topic or absent callback changes nothing but is still logged.
            String l_strLogMsg = "Subscribers:Subscriber Removed for topic = " + c_strTopicName
                                + ",SubsCallback = "
                                + c_objSubsCallback.GetType().Name + " , Prev Count = "
                                + GetSubscribersCount(c_strTopicName)
                                + ", Curr Count = {0}";

            lock (m_syncRoot)
            {
                //Check if the key exists
                if (Subscribers.ContainsKey(c_strTopicName))
                {
                    //Remove the subscriber from the list
                    if (Subscribers[c_strTopicName].Exists(s => ReferenceEquals(s, c_objSubsCallback)))
                    {
                        // Removes every copy of the reference; the topic key stays even when its
                        // list becomes empty.
                        Subscribers[c_strTopicName].RemoveAll(s => ReferenceEquals(s, c_objSubsCallback));
                    }
                }
            }

            HandleLogging(String.Format(l_strLogMsg
                                                , GetSubscribersCount(c_strTopicName))
                    );
        }

        /// <summary>
        /// Handles logging.
        /// </summary>
        /// <param name="c_strMessage"></param>
        /// <param name="c_exException"></param>
        private static void HandleLogging(String c_strMessage, Exception c_exException = null)
        {
            if (null != c_exException)
            {
                Logger.Error("VelveVio : " + c_strMessage + Environment.NewLine + LoggerDetailedError.GetDetailedErrorMessage(c_exException));
            }
            else
            {
                Logger.Info("VelveVio : " + c_strMessage);
            }
        }
    }
}
