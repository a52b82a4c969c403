/*
 * Exercises the collect endpoints over HTTP through the shared ServiceHost. A batch of
 * IdxActionLogCmd elements is written to an XML file in the work folder, and that file's path is
 * posted to /ProcessCollect. /PollCollectStatus is then polled until the status leaves RUNNING.
 * Req builds every request body, Cmd and D365 build the commands, and Collect and Poll chain them,
 * so each test posts a batch and then checks the final status, the output file or the index
 * documents. Fresh GUIDs for items and transactions keep tests apart, because they share one
 * service and one index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using com.pelvevel.biz.search;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Classes in the service collection run one after another, not in parallel, and receive the
    /// same ServiceHost in their constructors.
    /// </summary>
    [Collection("service")]
    public class CollectTests
    {
        private readonly ServiceHost host;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own archive file id in
        /// [1000, long.MaxValue). Cmd uses it whenever afile is 0, and the success test queries
        /// ARCHIVE_FILE_ID with it to get exactly its own three documents.
        /// </summary>
        private readonly long afileId = new Random().NextInt64(1000, long.MaxValue);

        public CollectTests(ServiceHost host)
        {
            this.host = host;
        }

        /// <summary>
        /// tranClientId is always 2 and must match the "2" folder level used in the pending-batch
        /// test. A null collectPath interpolates as an empty element, which is the form polls and
        /// deletes use.
        /// </summary>
        private static string Req(int subclient, string transaction, string collectPath = null) =>
            $"<CVCentralIndexItemReq><appId><subclientId>{subclient}</subclientId></appId><tranClientId>2</tranClientId>" +
            $"<transactionID>{transaction}</transactionID><collectPath>{collectPath}</collectPath></CVCentralIndexItemReq>";

        /// <summary>
        /// versionGuid is always "v" plus objectGuid, which the Dynamics test relies on when it
        /// checks CONTENTID. An afile of 0 falls back to the instance afileId, while any other
        /// value, such as -1, is written as given. d365 text goes into metaData.
        /// </summary>
        private string Cmd(string cmdType, string objectGuid, string path = "", string parent = "", uint flags = 0, long afile = 0, string d365 = "") =>
            $"<IdxActionLogCmd><cmdType>{cmdType}</cmdType><item><fsItem><objectGuid>{objectGuid}</objectGuid><versionGuid>v{objectGuid}</versionGuid>" +
            $"<parentGuid>{parent}</parentGuid><flags>{flags}</flags><size>3</size><backupTime>1700000000</backupTime><path>{path}</path>" +
            $"<afileId>{(afile == 0 ? afileId : afile)}</afileId><afileOffset>0</afileOffset></fsItem><metaData>{d365}</metaData></item></IdxActionLogCmd>";

        /// <summary>
        /// A nonzero deletedTime is expected back as the document's DATE_DELETED, together with
        /// CISTATE 3333.
        /// </summary>
        private static string D365(string type, int deletedTime = 0) =>
            $"<d365Data><type>{type}</type><name>n</name><deletedTime>{deletedTime}</deletedTime></d365Data>";

        private async Task<XElement> Collect(int subclient, string transaction, params string[] cmds)
        {
            // A new GUID file name per batch keeps concurrent or repeated batches from overwriting
            // each other's input.
            string file = Path.Combine(host.WorkFolder, Guid.NewGuid() + ".xml");
            File.WriteAllText(file, "<IdxActionLog><cmds>" + string.Concat(cmds) + "</cmds></IdxActionLog>");
            // Returns the immediate answer to the queue request, not the final result; use Poll
            // for that.
            return await host.PostXml("/ProcessCollect", Req(subclient, transaction, file));
        }

        private async Task<XElement> Poll(int subclient, string transaction)
        {
            // Polls every 100 ms and stops after 301 requests, about 30 s plus request time. It
            // returns the last response even if it still says RUNNING, so a timeout shows up as a
            // failed status assertion.
            for (int i = 0; ; i++)
            {
                XElement resp = await host.PostXml("/PollCollectStatus", Req(subclient, transaction));
                if (resp.Element("progressStatus").Element("status").Value != "RUNNING" || i == 300)
                {
                    return resp;
                }
                await Task.Delay(100);
            }
        }

        [Fact]
        public async Task ProcessCollectQueuesTheBatchOrAnswersTheMissingFile()
        {
            // A path that does not exist is answered at once with FAILED and error code 3001,
            // without queuing anything.
            XElement missing = await host.PostXml("/ProcessCollect", Req(11, "", Path.Combine(host.WorkFolder, "nosuch.xml")));
            Assert.Equal("FAILED", missing.Element("progressStatus").Element("status").Value);
            Assert.Equal("3001", missing.Element("error").Element("errorCode").Value);

            // The transaction is left empty, and the response carries a transactionID that parses
            // as a GUID.
            XElement queued = await Collect(11, "", Cmd("ADD_ITEM", Guid.NewGuid().ToString(), @"\c\" + Guid.NewGuid()));
            Assert.Equal("RUNNING", queued.Element("progressStatus").Element("status").Value);
            Assert.True(Guid.TryParse(queued.Element("transactionID").Value, out _));
        }

        [Fact]
        public async Task PollCollectStatusReachesSuccessAndTheIndexHoldsTheItems()
        {
            // dir is a folder item (flags 1) at folder, with file and gone as its children through
            // parentGuid. gone is added and then removed by DEL_ITEM, and the last command sets
            // jobId 77 for this test's afileId.
            string folder = @"\c\" + Guid.NewGuid(), dir = Guid.NewGuid().ToString(), file = Guid.NewGuid().ToString(), gone = Guid.NewGuid().ToString();
            string transaction = Guid.NewGuid().ToString();
            await Collect(11, transaction,
                Cmd("ADD_ITEM", dir, folder, flags: 1), Cmd("ADD_ITEM", file, folder + @"\a.txt", dir), Cmd("ADD_ITEM", gone, folder + @"\b.txt", dir),
                Cmd("DEL_ITEM", gone, folder + @"\b.txt"),
                $"<IdxActionLogCmd><cmdType>UPDATE_AFILE_INFO</cmdType><afileInfo><afileId>{afileId}</afileId><jobId>77</jobId></afileInfo></IdxActionLogCmd>");

            XElement done = await Poll(11, transaction);
            Assert.Equal("SUCCESS", done.Element("progressStatus").Element("status").Value);
            // modifiedCollectPath names the output file, which must list all three GUIDs,
            // including the deleted one.
            string output = File.ReadAllText(done.Element("modifiedCollectPath").Value);
            Assert.All(new[] { dir, file, gone }, g => Assert.Contains($"<guid>{g}</guid>", output));

            // All three items share this test's afileId, so the count is exactly 3 and every one
            // carries JOBID 77 from UPDATE_AFILE_INFO. The live file has CISTATE 1, and the
            // deleted one must have some other state.
            List<JObject> docs = await CI.Select(host, "edge_11", $"ARCHIVE_FILE_ID:{afileId}");
            Assert.Equal(3, docs.Count);
            Assert.All(docs, d => Assert.Equal("77", d["JOBID"].ToString()));
            Assert.Equal("1", docs.Single(d => d["CONTENTID"].ToString() == file)["CISTATE"].ToString());
            Assert.NotEqual("1", docs.Single(d => d["CONTENTID"].ToString() == gone)["CISTATE"].ToString());
        }

        [Fact]
        public async Task DeleteCollectResponseRemovesTheTransactionFolder()
        {
            string transaction = Guid.NewGuid().ToString();
            await Collect(11, transaction, Cmd("ADD_ITEM", Guid.NewGuid().ToString(), @"\c\" + Guid.NewGuid()));
            // Polling to completion first makes sure the output file, and with it the transaction
            // folder, exists before the delete.
            string output = (await Poll(11, transaction)).Element("modifiedCollectPath").Value;

            XElement deleted = await host.PostXml("/DeleteCollectResponse", Req(11, transaction));
            Assert.Null(deleted.Element("error"));
            // The output file's directory is the transaction folder that DeleteCollectResponse
            // must remove.
            Assert.False(Directory.Exists(Path.GetDirectoryName(output)));
        }

        [Fact]
        public async Task Dynamics365ParserSkipsInvalidItemsMarksDeletesAndRefusesDeleteWithoutObjectGuid()
        {
            string parent = Guid.NewGuid().ToString(), live = Guid.NewGuid().ToString(), recycled = Guid.NewGuid().ToString();
            string deleted = Guid.NewGuid().ToString(), invalid = Guid.NewGuid().ToString(), transaction = Guid.NewGuid().ToString();
            // Subclient 14 writes to the dynamic365_14 collection, with every item under one
            // parent. recycled carries a deletedTime, deleted is later removed by DEL_ITEM, and
            // invalid has afile -1, so only three documents are expected.
            await Collect(14, transaction,
                Cmd("ADD_ITEM", live, parent: parent, d365: D365("ATTACHMENT")),
                Cmd("ADD_ITEM", recycled, parent: parent, d365: D365("ATTACHMENT", 1700000500)),
                Cmd("ADD_ITEM", deleted, parent: parent, d365: D365("ATTACHMENT")),
                Cmd("ADD_ITEM", invalid, parent: parent, afile: -1, d365: D365("ATTACHMENT")),
                Cmd("DEL_ITEM", deleted, d365: D365("ATTACHMENT")));
            Assert.Equal("SUCCESS", (await Poll(14, transaction)).Element("progressStatus").Element("status").Value);

            List<JObject> docs = await CI.Select(host, "dynamic365_14", $"PARENT_GUID:{parent}");
            Assert.Equal(3, docs.Count);
            // Documents are looked up by CV_OBJECT_GUID because CONTENTID is built as
            // parent!versionGuid. For example, parent P and live L give "P!vL".
            JToken Doc(string g) => docs.Single(d => d["CV_OBJECT_GUID"].ToString() == g);
            Assert.Equal($"{parent}!v{live}", Doc(live)["CONTENTID"].ToString());
            Assert.Equal("1", Doc(live)["CISTATE"].ToString());
            // The recycled item's DATE_DELETED is exactly the 1700000500 passed to D365.
            Assert.Equal(("3333", "1700000500"), (Doc(recycled)["CISTATE"].ToString(), Doc(recycled)["DATE_DELETED"].ToString()));
            Assert.Equal("3333", Doc(deleted)["CISTATE"].ToString());
            // An item removed by DEL_ITEM gets the same state, and DATE_DELETED only has to be
            // present.
            Assert.NotNull(Doc(deleted)["DATE_DELETED"]);

            string refused = Guid.NewGuid().ToString();
            // This runs as a separate transaction, so the refused DEL_ITEM with an empty
            // objectGuid fails only this batch, not the earlier one.
            await Collect(14, refused, Cmd("DEL_ITEM", "", d365: D365("ATTACHMENT")));
            Assert.Equal("FAILED", (await Poll(14, refused)).Element("progressStatus").Element("status").Value);
        }

        [Fact]
        public async Task BatchLeftRunningByAStoppedServiceIsReportedFailedAtStart()
        {
            string transaction = Guid.NewGuid().ToString();
            // Builds the folder a batch of subclient 11, tranClientId 2 and this transaction would
            // use, then leaves a RUNNING status.xml in it, as if the service had stopped
            // mid-batch.
            string folder = Path.Combine(EdgeProcessor.GetProcessingRoot(Path.Combine(host.WorkFolder, "restore")), "11", "2", transaction);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "status.xml"), "<ProgressStatus><status>RUNNING</status></ProgressStatus>");

            // Runs the start-up scan directly in this process, after which polling must report the
            // batch as FAILED.
            SearchImpl.ProcessPendingCollects();

            Assert.Equal("FAILED", (await Poll(11, transaction)).Element("progressStatus").Element("status").Value);
        }
    }
}
