using System;
using System.Collections.Generic;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.exchange.vsa
{
    /// <summary>
    /// What an Exchange index reparation repairs; the request carries it as a number.
    /// </summary>
    public enum ExchangeIdxReparationType
    {
    }

    /// <summary>
    /// Repairs the index objects of one subclient (entry of ExchangeIdxReparationReq.scInfo) on the
    /// given index servers.
    /// </summary>
    public abstract class ExchangeIdxObjectReparation
    {
        public static ExchangeIdxObjectReparation Create(ExchangeIdxReparationType reparationType, object subclientInfo, List<CIServer> servers, long jobId)
        {
            throw new NotImplementedException();
        }

        public virtual void reparate()
        {
            throw new NotImplementedException();
        }
    }
}
