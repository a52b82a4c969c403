using System;
using System.Collections.Generic;
using System.Linq;
using AppMsg;
using DM2ContentIndexingMsg;
using DM2WebDB;
using static DM2WebDB.DbHelper;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Prunes the previews of the mailboxes whose preview status in the database is no longer
    /// active. Mailboxes still active, or with no status, keep their previews.
    /// </summary>
    public class InactiveMailboxCIPreviewRetention : CIPreviewRetention
    {
        /// <summary>
        /// Preview status of a mailbox whose previews are no longer in use.
        /// </summary>
        const string INACTIVE_PREVIEW_STATUS = "inactive";

        public InactiveMailboxCIPreviewRetention(int subclientId, List<CIServer> ciServers) : base(subclientId, ciServers)
        {
        }

        /// <summary>
        /// Items that still hold a preview: an item whose PREVIEW_PATH was cleared drops out, so
        /// each round of a custodian makes progress.
        /// </summary>
        protected override string PruningCriteriaQuery
        {
            get { return "PREVIEW_PATH:[* TO *]"; }
        }

        /// <summary>
        /// Keeps only the input mailboxes the database reports with an inactive preview status;
        /// the others, still active, keep their previews.
        /// </summary>
        protected override void FilterItems()
        {
            NameValueMaps request = new NameValueMaps();
            request.AddValue(DbInOutParam.SubclientId, apid);
            request.AddValues(DbInOutParam.MailboxGuids, mailboxGUIDs);
            request.AddValue(DbInOutParam.PreviewStatus, INACTIVE_PREVIEW_STATUS);

            NameValueMapsList rows = dmClient.GetMailboxesByPreviewStatus(request);
            HashSet<string> inactiveMailboxes = new HashSet<string>(
                rows?.nameValueMaps?.Select(row => row.GetValue<string>(DbInOutParam.UserGuid)) ?? Enumerable.Empty<string>(),
                StringComparer.InvariantCultureIgnoreCase);
            int kept = mailboxGUIDs.RemoveAll(guid => inactiveMailboxes.Contains(guid) == false);
            ExchangeIndexLogger.Logger.DebugLvl(LogFunction, 4, $"[{LogPrefix}] [{kept}] mailboxes have an active preview and are kept, [{mailboxGUIDs.Count}] left to prune");
        }
    }
}
