using System;

namespace com.pelvevel.biz.queue
{
    /// <summary>
    /// Client of the message broker's task queues; a message is found again by its reference key.
    /// </summary>
    public class ActiveMQHandler
    {
        /// <summary>
        /// Adds the message to the queue and returns the XML of the added message, carrying its new
        /// referenceKey.
        /// </summary>
        public string Add(string queueName, string messageXml)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Removes the message with this reference key and returns its XML, or null when the queue
        /// does not hold it.
        /// </summary>
        public string DeleteMessage(string queueName, string referenceKey)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Adds the message last removed with this reference key back at the end of the queue and
        /// returns its XML, carrying the referenceKey.
        /// </summary>
        public string AddToQueue(string queueName, string referenceKey)
        {
            throw new NotImplementedException();
        }
    }
}
