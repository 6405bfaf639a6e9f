using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using MelneRia;

namespace CyveDor
{
    /// <summary>
    /// Subscription contract: a client subscribes to a topic and receives its payloads on ISubscriptionCallback
    /// </summary>
    [ServiceContract(CallbackContract = typeof(ISubscriptionCallback))]
    public interface ISubscription
    {
        /// <summary>
        /// Registers the caller's callback channel for the topic
        /// </summary>
        /// <param name="topic">Client Subscription Key</param>
        [OperationContract]
        void Subscribe(string topic);
    }

    /// <summary>
    /// Publishing contract: hosted by SubscriptionCallbackService and implemented by every subscriber
    /// </summary>
    [ServiceContract]
    public interface ISubscriptionCallback
    {
        /// <summary>
        /// Publishes task progress under the topic
        /// </summary>
        /// <param name="topic">Client Subscription Key</param>
        /// <param name="payload">Data published by dataSource(Publisher).</param>
        [OperationContract(IsOneWay = true)]
        void PublishTaskProgress(string topic, Payload<TaskData> payload);
    }

    /// <summary>
    /// Items published at one time
    /// </summary>
    [DataContract]
    public class Payload<T>
    {
        [DataMember]
        public List<T> Items { get; set; } = new List<T>();

        [DataMember]
        public DateTime SentDateTime { get; set; } = DateTime.Now;
    }

    /// <summary>
    /// Progress of one task
    /// </summary>
    [DataContract]
    public class TaskData
    {
        public TaskData(FileCopyArg fileCopyArg)
        {
            FileCopyArg = fileCopyArg;
        }

        [DataMember]
        public FileCopyArg FileCopyArg { get; set; }
    }
}
