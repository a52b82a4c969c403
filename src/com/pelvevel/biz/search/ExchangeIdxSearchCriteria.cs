using System;
using System.Collections.Generic;
using System.Linq;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;
using Pelvevel.InfoRetrieval;
using com.pelvevel.biz.common;
using static DM2ContentIndexingMsg.CVSearchConstants;
using com.pelvevel.biz.com.pelvevel.biz.ExchangeIndex.Retention;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Criteria over an Exchange index (mailbox documents), searched through the Exchange query layer.
    /// Mails, folders and mailboxes are told apart by DATA_TYPE (DocumentType); OWNER holds the
    /// mailbox GUID and a mail's PARENT_GUID its folder's CONTENTID.
    /// </summary>
    public class ExchangeIdxSearchCriteria : CentralIndexSearchCriteria
    {
        /// <summary>
        /// Set to true on the mails retention has aged.
        /// </summary>
        public const string AGED_KEY = "AGED";
        public const string OWNER_KEY = "OWNER";

        public ExchangeIdxSearchCriteria(int subclientId, List<CIServer> servers, bool isV2Schema)
            : base(subclientId, servers)
        {
            IsCloudMode = AnalyticsEngineImpl.IsCloudMode(servers[0].cloudID);
            QueryLayer = QueryLayerFactory.GetQueryLayer(SearchProvider.SOLR, QueryLayerType.ExchangeIndex, IsCloudMode, isV2Schema);
            InitSearchEngine(servers);
        }

        /// <summary>
        /// The documents of the given type, of one mailbox when mailboxGUID is given.
        /// </summary>
        private string DocsQuery(DocumentType documentType, string mailboxGUID, params string[] clauses)
        {
            List<string> query = new List<string>
            {
                AppIdClause(),
                QueryLayer.BuildQuery(Constants.DATA_TYPE_KEY, ((int)documentType).ToString(), QueryOperator.AND),
            };
            if (string.IsNullOrEmpty(mailboxGUID) == false)
            {
                query.Add(QueryLayer.BuildQuery(OWNER_KEY, mailboxGUID, QueryOperator.AND));
            }
            query.AddRange(clauses);
            return QueryLayer.BuildQuery(query, QueryOperator.AND);
        }

        /// <summary>
        /// The GUIDs of the mailboxes that have mails in the index.
        /// </summary>
        public IEnumerable<string> GetMailboxGUIDs()
        {
            return GetFacetTerms(DocsQuery(DocumentType.EMAIL, null), OWNER_KEY);
        }

        /// <summary>
        /// Fills the mail counts and size of each mailbox in the map, keyed by mailbox GUID.
        /// </summary>
        public void ProcessMailboxIdxStatsReq(Dictionary<string, IdxStats> mailboxStats)
        {
            foreach (KeyValuePair<string, IdxStats> mailbox in mailboxStats)
            {
                FillIdxStats(DocsQuery(DocumentType.EMAIL, mailbox.Key), mailbox.Value);
            }
        }

        /// <summary>
        /// Marks aged the mails (of the mailbox, or all when mailboxGUID is empty) whose MODIFIEDTIME
        /// is before cutOffTime (Unix seconds), and returns the valid and aged counts before and after.
        /// </summary>
        public MbxValidAndAgedCnt AgeMails(string mailboxGUID, int cutOffTime)
        {
            string agedQuery = DocsQuery(DocumentType.EMAIL, mailboxGUID, AGED_KEY + ":true");
            MbxValidAndAgedCnt counts = new MbxValidAndAgedCnt() { agedCountBefore = CountDocs(agedQuery) };

            string toAgeQuery = DocsQuery(DocumentType.EMAIL, mailboxGUID, "NOT " + AGED_KEY + ":true",
                Constants.MODIFIED_TIME_KEY + ":[* TO " + cutOffTime + "}");
            QueryLayer.Fields = new List<string> { Constants.CONTENT_ID_KEY };
            foreach (JObject[] mails in SolrLayer.ExecuteAll(toAgeQuery, ScanPageSize).ToList().Chunk(1000))
            {
                SolrLayer.Update(new JArray(mails.Select(mail => new JObject
                {
                    [Constants.CONTENT_ID_KEY] = mail[Constants.CONTENT_ID_KEY],
                    [AGED_KEY] = new JObject { ["set"] = true },
                })), true);
            }

            counts.agedCountAfter = CountDocs(agedQuery);
            counts.validCount = CountDocs(DocsQuery(DocumentType.EMAIL, mailboxGUID, "NOT " + AGED_KEY + ":true"));
            return counts;
        }

        /// <summary>
        /// Recreates the mailbox's missing mailbox document and the missing folder documents its
        /// mails point to (PARENT_GUID), from the fields of their mails. Returns how many it created.
        /// </summary>
        public int RecreateMissingObjects(string mailboxGUID)
        {
            QueryLayer.Fields = new List<string> { "APPID", OWNER_KEY, "CUSTODIAN", Constants.CISTATE_KEY, "CLIENT_ID", "FILE_FOLDER" };
            JArray docs = new JArray();

            if (CountDocs(DocsQuery(DocumentType.MAILBOX, mailboxGUID)) == 0)
            {
                foreach (JObject mail in SolrLayer.ExecuteAll(DocsQuery(DocumentType.EMAIL, mailboxGUID), 1).Take(1))
                {
                    mail.Remove("FILE_FOLDER");
                    mail[Constants.CONTENT_ID_KEY] = mailboxGUID;
                    mail[Constants.DATA_TYPE_KEY] = (int)DocumentType.MAILBOX;
                    docs.Add(mail);
                }
            }

            List<string> folderGUIDs = GetFacetTerms(DocsQuery(DocumentType.EMAIL, mailboxGUID), Constants.PARENT_GUID_KEY);
            HashSet<string> existing = new HashSet<string>(GetFacetTerms(DocsQuery(DocumentType.FOLDER, mailboxGUID), Constants.CONTENT_ID_KEY));
            foreach (string folderGUID in folderGUIDs.Where(guid => existing.Contains(guid) == false))
            {
                foreach (JObject mail in SolrLayer.ExecuteAll(DocsQuery(DocumentType.EMAIL, mailboxGUID,
                    QueryLayer.BuildQuery(Constants.PARENT_GUID_KEY, folderGUID, QueryOperator.AND)), 1).Take(1))
                {
                    mail["CI_URL"] = mail["FILE_FOLDER"];
                    mail.Remove("FILE_FOLDER");
                    mail[Constants.CONTENT_ID_KEY] = folderGUID;
                    mail[Constants.DATA_TYPE_KEY] = (int)DocumentType.FOLDER;
                    docs.Add(mail);
                }
            }

            if (docs.Count > 0)
            {
                SolrLayer.Update(docs, true);
            }
            return docs.Count;
        }
    }
}
