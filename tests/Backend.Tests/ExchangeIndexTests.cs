/*
 * Documents are posted straight into index collections through the index server's update URL. The
 * tests then call the statistics, retention and reparation endpoints and check the result in one
 * of two ways. WrittenStats reads the MailboxStats rows the web server recorded, while Docs reads
 * the documents back with a select. Mail builds an Exchange document aged a given number of days.
 * Fresh GUIDs for mailboxes, sites and folders keep each test's rows and queries apart from other
 * data in the same collections.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Exchange index (subclient 13, usermbx_13) and SharePoint statistics (subclient 15,
    /// sharepointindex_15); documents are put into the index stand-in directly.
    /// </summary>
    [Collection("service")]
    public class ExchangeIndexTests
    {
        private readonly ServiceHost host;

        public ExchangeIndexTests(ServiceHost host)
        {
            this.host = host;
        }

        private async Task Index(string collection, JArray docs)
        {
            // commit=true makes the posted JSON array visible to the next select without waiting.
            var resp = await host.Client.PostAsync(host.IndexServerUrls[0] + "/solr/" + collection + "/update?commit=true",
                new StringContent(docs.ToString(), Encoding.UTF8, "application/json"));
            resp.EnsureSuccessStatusCode();
        }

        private async Task<JArray> Docs(string collection, string q)
        {
            // The query is URL-escaped and at most 100 documents come back from response.docs.
            string url = host.IndexServerUrls[0] + "/solr/" + collection + "/select?wt=json&rows=100&q=" + Uri.EscapeDataString(q);
            return (JArray)JObject.Parse(await host.Client.GetStringAsync(url))["response"]["docs"];
        }

        /// <summary>
        /// MODIFIEDTIME is now minus ageDays, in Unix seconds. folder is optional so the reparation
        /// test can give two mails one PARENT_GUID. FILE_FOLDER is what the rebuilt folder document
        /// must carry as CI_URL.
        /// </summary>
        private static JObject Mail(string id, string owner, long ageDays, int sizeKb, int ciStatus, string folder = null) => new JObject
        {
            ["CONTENTID"] = id, ["APPID"] = 13, ["DATA_TYPE"] = 2, ["OWNER"] = owner, ["CUSTODIAN"] = "user@example.com",
            ["MODIFIEDTIME"] = DateTimeOffset.UtcNow.AddDays(-ageDays).ToUnixTimeSeconds(), ["SIZEINKB"] = sizeKb,
            ["CI_STATUS"] = ciStatus, ["PARENT_GUID"] = folder ?? Guid.NewGuid().ToString(), ["FILE_FOLDER"] = "\\Inbox",
        };

        private async Task<int> ErrorCode(string operation, string xml)
        {
            XElement resp = await host.PostXml("/" + operation, xml);
            // The nullable cast turns a missing errorCode element into 0, which counts as success.
            return (int?)resp.Element("errorCode") ?? 0;
        }

        /// <summary>
        /// The MailboxStats rows written through ExecuteAppMgrSP for the subclient, latest first.
        /// </summary>
        private async Task<XElement[]> WrittenStats(int subclientId)
        {
            // Keeps only writes with messageId 821376578 and reverses them so First picks the
            // newest. It then parses each recorded request, keeps this subclient's, and flattens
            // their MailboxStats rows.
            JObject state = JObject.Parse(await host.Client.GetStringAsync(host.WebServerUrl + "/standin/state"));
            return state["appMgrWrites"].Where(w => (string)w["messageId"] == "821376578").Reverse()
                .Select(w => XElement.Parse((string)w["request"])).Where(r => (int)r.Element("subclientId") == subclientId)
                .SelectMany(r => r.Element("stats").Elements("MailboxStats")).ToArray();
        }

        /// <summary>
        /// The tuple order is size, itemsIndexed, itemsContentIndexed.
        /// </summary>
        private static (long, long, long) Counts(XElement row) =>
            ((long)row.Element("size"), (long)row.Element("itemsIndexed"), (long)row.Element("itemsContentIndexed"));

        [Fact]
        public async Task PopulateIdxStatsWritesSubclientAndPerSiteCounts()
        {
            string siteA = Guid.NewGuid().ToString(), siteB = Guid.NewGuid().ToString();
            // Site A holds 10 KB and 5 KB, only one item with CI_STATUS 1, so it should give (15,
            // 2, 1). Site B holds one 7 KB item with CI_STATUS 1, so it should give (7, 1, 1).
            await Index("sharepointindex_15", new JArray(
                new JObject { ["CONTENTID"] = Guid.NewGuid().ToString(), ["APPID"] = 15, ["SITE_GUID"] = siteA, ["SIZEINKB"] = 10, ["CI_STATUS"] = 1 },
                new JObject { ["CONTENTID"] = Guid.NewGuid().ToString(), ["APPID"] = 15, ["SITE_GUID"] = siteA, ["SIZEINKB"] = 5, ["CI_STATUS"] = 0 },
                new JObject { ["CONTENTID"] = Guid.NewGuid().ToString(), ["APPID"] = 15, ["SITE_GUID"] = siteB, ["SIZEINKB"] = 7, ["CI_STATUS"] = 1 }));

            Assert.Equal(0, await ErrorCode("populateIdxStatsReq", "<PopulateIdxStatsReq><appType>78</appType><sharePointIdxStatsReq>" +
                "<SharePointIdxStatsReq><subclientId>15</subclientId><type>SITE_STATS</type></SharePointIdxStatsReq>" +
                "<SharePointIdxStatsReq><subclientId>15</subclientId><type>SUBCLIENT_STATS</type></SharePointIdxStatsReq>" +
                "</sharePointIdxStatsReq></PopulateIdxStatsReq>"));

            XElement[] rows = await WrittenStats(15);
            Assert.Equal((15L, 2L, 1L), Counts(rows.First(r => (string)r.Element("mbxGUID") == siteA)));
            Assert.Equal((7L, 1L, 1L), Counts(rows.First(r => (string)r.Element("mbxGUID") == siteB)));
            // The subclient row has no mbxGUID. Its item count must equal every APPID:15 document
            // in the collection, other tests' included.
            Assert.Equal((await Docs("sharepointindex_15", "APPID:15")).Count, Counts(rows.First(r => r.Element("mbxGUID") == null)).Item2);
        }

        [Fact]
        public async Task ExchangeIdxStatsWritesPerMailboxCounts()
        {
            string mailbox = Guid.NewGuid().ToString();
            // 3 KB + 4 KB gives size 7 and two items, but only the CI_STATUS 1 mail counts as
            // content indexed, so the result is (7, 2, 1).
            await Index("usermbx_13", new JArray(Mail(Guid.NewGuid().ToString(), mailbox, 1, 3, 1), Mail(Guid.NewGuid().ToString(), mailbox, 2, 4, 2)));

            Assert.Equal(0, await ErrorCode("processExchangeIdxStatsReq", "<ExchangeIdxStatsReq><subclientId>13</subclientId></ExchangeIdxStatsReq>"));

            Assert.Equal((7L, 2L, 1L), Counts((await WrittenStats(13)).First(r => (string)r.Element("mbxGUID") == mailbox)));
        }

        [Fact]
        public async Task RetentionAgesTheMailboxsMailsPastTheRetention()
        {
            string mailbox = Guid.NewGuid().ToString(), other = Guid.NewGuid().ToString();
            // Retention is 30 days, so the 31-day mail of the requested mailbox must age and its
            // 29-day mail must not. The other owner's 31-day mail must stay unaged, because only
            // mailbox is named in the request.
            await Index("usermbx_13", new JArray(Mail("old-" + mailbox, mailbox, 31, 1, 1), Mail("new-" + mailbox, mailbox, 29, 1, 1), Mail("old-" + other, other, 31, 1, 1)));

            Assert.Equal(0, await ErrorCode("ProcessExchangeIdxRetentionRules", "<CVExchangeIndexItemReq><appId><subclientId>13</subclientId></appId>" +
                "<user><userGUID>" + mailbox + "</userGUID></user><retentionDays>30</retentionDays></CVExchangeIndexItemReq>"));

            // The query covers both owners, so any wrongly aged mail of other would appear in the
            // list.
            Assert.Equal(new[] { "old-" + mailbox }, (await Docs("usermbx_13", "AGED:true AND OWNER:(" + mailbox + " OR " + other + ")")).Select(d => (string)d["CONTENTID"]));
        }

        [Fact]
        public async Task RetentionOfARecoveryPointCountsBackFromItsTime()
        {
            string mailbox = Guid.NewGuid().ToString();
            await Index("usermbx_13", new JArray(Mail("a-" + mailbox, mailbox, 15, 1, 1), Mail("b-" + mailbox, mailbox, 5, 1, 1)));
            // Cutoff is the point time minus 10 days, about 11 days ago: mail a (15 days old) is
            // older and ages, mail b (5 days) is newer and does not.
            long pointTime = DateTimeOffset.UtcNow.AddDays(-1).ToUnixTimeSeconds();

            Assert.Equal(0, await ErrorCode("ProcessExchangeIdxRetentionRules", "<CVExchangeIndexItemReq><appId><subclientId>13</subclientId></appId>" +
                "<user><userGUID>" + mailbox + "</userGUID></user><recoveryPoint><recoveryPointId>7</recoveryPointId><recoveryPointTime>" + pointTime +
                "</recoveryPointTime></recoveryPoint><retentionDays>10</retentionDays></CVExchangeIndexItemReq>"));

            Assert.Equal(new[] { "a-" + mailbox }, (await Docs("usermbx_13", "AGED:true AND OWNER:" + mailbox)).Select(d => (string)d["CONTENTID"]));
        }

        [Fact]
        public async Task ReparationRecreatesMissingMailboxAndFolderDocuments()
        {
            string mailbox = Guid.NewGuid().ToString(), folder = Guid.NewGuid().ToString();
            // Only two mail documents sharing one folder exist, with no mailbox or folder
            // document. Reparation type 0 must create exactly one of each.
            await Index("usermbx_13", new JArray(Mail(Guid.NewGuid().ToString(), mailbox, 1, 1, 1, folder), Mail(Guid.NewGuid().ToString(), mailbox, 1, 1, 1, folder)));

            Assert.Equal(0, await ErrorCode("ProcessExchangeIdxReparation", "<ExchangeIdxReparationReq><scInfo><ExchangeIdxSubclientInfo><subclientId>13</subclientId>" +
                "<users><UserEntity><userGUID>" + mailbox + "</userGUID></UserEntity></users></ExchangeIdxSubclientInfo></scInfo>" +
                "<reparationType>0</reparationType></ExchangeIdxReparationReq>"));

            JObject mailboxDoc = (JObject)Assert.Single(await Docs("usermbx_13", "DATA_TYPE:5 AND OWNER:" + mailbox));
            Assert.Equal(mailbox, (string)mailboxDoc["CONTENTID"]);
            // There is one folder document even though two mails point at the folder. Its
            // CONTENTID is the PARENT_GUID and its CI_URL is the mails' FILE_FOLDER.
            JObject folderDoc = (JObject)Assert.Single(await Docs("usermbx_13", "DATA_TYPE:4 AND OWNER:" + mailbox));
            Assert.Equal(folder, (string)folderDoc["CONTENTID"]);
            Assert.Equal("\\Inbox", (string)folderDoc["CI_URL"]);
        }

        [Fact]
        public async Task RequestsMissingTheAppTypeOrTheSubclientAnswer3022()
        {
            // Each request lacks a subclientId, and the first also lacks appType; all four must be
            // answered with 3022.
            Assert.Equal(3022, await ErrorCode("populateIdxStatsReq", "<PopulateIdxStatsReq><sharePointIdxStatsReq /></PopulateIdxStatsReq>"));
            Assert.Equal(3022, await ErrorCode("processExchangeIdxStatsReq", "<ExchangeIdxStatsReq />"));
            Assert.Equal(3022, await ErrorCode("ProcessExchangeIdxRetentionRules", "<CVExchangeIndexItemReq><retentionDays>30</retentionDays></CVExchangeIndexItemReq>"));
            Assert.Equal(3022, await ErrorCode("ProcessExchangeIdxReparation", "<ExchangeIdxReparationReq><reparationType>0</reparationType></ExchangeIdxReparationReq>"));
        }
    }
}
