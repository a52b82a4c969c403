using System;
using System.Collections.Generic;
using AppMsg;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.com.pelvevel.biz.ExchangeIndex.Retention
{
    /// <summary>
    /// Applies the retention rules of an Exchange index, for a mailbox or for one recovery point.
    /// </summary>
    public abstract class BaseExchangeRetention
    {
        /// <summary>
        /// Set only when retention runs for one recovery point (with recoveryTime).
        /// </summary>
        public int recoveryPoint { get; set; }
        public DateTime recoveryTime { get; set; }

        public static BaseExchangeRetention Create(CVExchangeIndexItemReq req, List<CIServer> servers)
        {
            throw new NotImplementedException();
        }

        public virtual void ApplyRetention(CVExchangeIndexItemReq req)
        {
            throw new NotImplementedException();
        }
    }
}
