using System.Linq;

namespace com.pelvevel.biz.queue
{
    /// <summary>
    /// This value is stored in the Status field of the ActiveMQMessageStatus Table
    /// </summary>
    public enum ActiveMQMessageStatus
    {
        /// <summary>
        /// Stored numerically, so existing values must keep their numbers.
        /// </summary>
        INDEXING = 0, // this is default status when message is consumed from ActiveMQQueue 
        INPREVIEW = 1, // if the status of message = inpreview , then restart Preview task as well
        PREVIEWDONE = 2 //preview task will set this flag when it completes preview! 
    };
}
