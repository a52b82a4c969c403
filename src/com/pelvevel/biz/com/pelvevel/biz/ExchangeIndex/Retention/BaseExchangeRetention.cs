using System;
using System.Collections.Generic;
using AppMsg;
using DM2ContentIndexingMsg;
using com.pelvevel.biz.search;

namespace com.pelvevel.biz.com.pelvevel.biz.ExchangeIndex.Retention
{
    /// <summary>
    /// Applies the retention rules of an Exchange index, for a mailbox or for one recovery point:
    /// the mails older than the request's retentionDays are marked aged.
    /// </summary>
    public class BaseExchangeRetention
    {
        private List<CIServer> servers;

        /// <summary>
        /// Set only when retention runs for one recovery point (with recoveryTime).
        /// </summary>
        public int recoveryPoint { get; set; }
        public DateTime recoveryTime { get; set; }

        protected BaseExchangeRetention(List<CIServer> servers)
        {
            this.servers = servers;
        }

        public static BaseExchangeRetention Create(CVExchangeIndexItemReq req, List<CIServer> servers)
        {
            if (req.retentionDays <= 0)
            {
                throw new ArgumentException("Retention days are not set.");
            }
            return new BaseExchangeRetention(servers);
        }

        /// <summary>
        /// The cut-off is retentionDays before now, or before the recovery point's time; mails of
        /// the request's user (all of the subclient's mails when a recovery point is given without a user)
        /// modified before it are aged.
        /// </summary>
        public virtual void ApplyRetention(CVExchangeIndexItemReq req)
        {
            string taskName = "BaseExchangeRetention:ApplyRetention";
            int subclientId = req.appId.subclientId;

            using (MethodDiag diag = MethodDiagFactory.CreateMethodDiag(taskName, EdgeOperationType.RetentionRules,
                subclientId, req, null, Constants.CentralIndexLockPrefix, ServerConstants.MutextTimeOut))
            {
                DateTime cutOff = (recoveryPoint > 0 ? recoveryTime : DateTime.UtcNow).AddDays(-req.retentionDays);
                string mailboxGUID = req.user?.userGUID;

                // Each server ages the mails it holds.
                MbxValidAndAgedCnt counts = new MbxValidAndAgedCnt();
                foreach (CIServer server in servers)
                {
                    MbxValidAndAgedCnt serverCounts = new ExchangeIdxSearchCriteria(subclientId, new List<CIServer> { server }, false)
                        .AgeMails(mailboxGUID, Pelvevel.Utils.Helpers.DateTimeToUnixTime(cutOff));
                    counts.validCount += serverCounts.validCount;
                    counts.agedCountBefore += serverCounts.agedCountBefore;
                    counts.agedCountAfter += serverCounts.agedCountAfter;
                }
                ExchangeIndexLogger.Logger.DebugLvl(taskName, 2, "Subclient [{0}] mailbox [{1}] recovery point [{2}]: cut-off [{3}], aged before [{4}], aged after [{5}], valid [{6}]",
                    subclientId, mailboxGUID, recoveryPoint, cutOff, counts.agedCountBefore, counts.agedCountAfter, counts.validCount);
            }
        }
    }
}
