using System;
using System.Collections.Generic;
using AppMsg;
using DM2ContentIndexingMsg;
using com.pelvevel.biz.search;

namespace com.pelvevel.biz.exchange.vsa
{
    /// <summary>
    /// What an Exchange index reparation repairs; the request carries it as a number.
    /// </summary>
    public enum ExchangeIdxReparationType
    {
        /// <summary>
        /// Recreate the missing mailbox and folder documents of the users' mails.
        /// </summary>
        MISSING_OBJECTS = 0
    }

    /// <summary>
    /// Repairs the index objects of one subclient (entry of ExchangeIdxReparationReq.scInfo) on the
    /// given index servers.
    /// </summary>
    public class ExchangeIdxObjectReparation
    {
        private ExchangeIdxSubclientInfo subclientInfo;
        private List<CIServer> servers;
        private long jobId;

        protected ExchangeIdxObjectReparation(ExchangeIdxSubclientInfo subclientInfo, List<CIServer> servers, long jobId)
        {
            this.subclientInfo = subclientInfo;
            this.servers = servers;
            this.jobId = jobId;
        }

        public static ExchangeIdxObjectReparation Create(ExchangeIdxReparationType reparationType, ExchangeIdxSubclientInfo subclientInfo, List<CIServer> servers, long jobId)
        {
            switch (reparationType)
            {
                case ExchangeIdxReparationType.MISSING_OBJECTS:
                    return new ExchangeIdxObjectReparation(subclientInfo, servers, jobId);
                default:
                    throw new ArgumentException(string.Format("Unsupported reparation type [{0}]", reparationType));
            }
        }

        /// <summary>
        /// Recreates, for each listed user, the missing mailbox and folder documents from the fields
        /// of the user's mails.
        /// </summary>
        public virtual void reparate()
        {
            string method = "ExchangeIdxObjectReparation:reparate";

            using (MethodDiag diag = MethodDiagFactory.CreateMethodDiag(method, EdgeOperationType.Update,
                subclientInfo.subclientId, subclientInfo, null, Constants.CentralIndexLockPrefix, ServerConstants.MutextTimeOut))
            {
                ExchangeIdxSearchCriteria criteria = new ExchangeIdxSearchCriteria(subclientInfo.subclientId, servers, false);
                foreach (CvEntitiesMsg.UserEntity user in subclientInfo.users ?? new List<CvEntitiesMsg.UserEntity>())
                {
                    int created = criteria.RecreateMissingObjects(user.userGUID);
                    ExchangeIndexLogger.Logger.DebugLvl(method, 2, (ulong)jobId, "Subclient [{0}] mailbox [{1}]: recreated [{2}] documents.",
                        subclientInfo.subclientId, user.userGUID, created);
                }
            }
        }
    }
}
