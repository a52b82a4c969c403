/*
 * Checks the preview-retention prune on subclient 13. Mail items are indexed with preview files
 * written to disk, the prune is started for the given mailbox GUIDs and polled until it stops
 * running. Afterwards both the files and the indexed documents are inspected. Each test writes its
 * files under a fresh run folder and removes whatever the prune is expected to leave.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AppMsg;
using CvEntitiesMsg;
using DM2WebLib;
using Newtonsoft.Json.Linq;
using XmlManagedMsg;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// The mailboxes and preview folders are those of data.json "previewPaths" (subclient 13): alice and
    /// carol have an inactive preview status, bob an active one.
    /// </summary>
    [Collection("service")]
    public class PreviewRetentionTests
    {
        /// <summary>
        /// Used both as the OWNER of indexed mail and in the mailbox list of a prune.
        /// </summary>
        private const string Alice = "5f0b7c1e-3a41-4c55-9d1e-13a11ce00001", Bob = "5f0b7c1e-3a41-4c55-9d1e-13a11ce00002", Carol = "5f0b7c1e-3a41-4c55-9d1e-13a11ce00003";
        private readonly ServiceHost host;

        public PreviewRetentionTests(ServiceHost host)
        {
            this.host = host;
        }

        /// <summary>
        /// The tests expect the service to use this same folder for a mailbox; for example, alice's
        /// previews are created and later checked under Folder("alice").
        /// </summary>
        private static string Folder(string name) => Path.Combine(Path.GetTempPath(), "backend-previews", "mbx13", name);

        /// <summary>
        /// Creates the preview file under the custodian's folder and indexes a mail item pointing at it.
        /// </summary>
        private async Task<string> IndexMail(string owner, string custodian, string folder, string previewPath)
        {
            // Creating the parent folder first lets previewPath contain subfolders, such as run +
            // "/sub/a2.htm".
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Folder(folder), previewPath)));
            File.WriteAllText(Path.Combine(Folder(folder), previewPath), "preview");
            var props = new NameValueMaps();
            props.AddValue("DATA_TYPE", 2);
            props.AddValue("OWNER", owner);
            props.AddValue("CUSTODIAN", custodian);
            // PREVIEW_PATH is stored relative to the mailbox folder, exactly as passed in.
            props.AddValue("PREVIEW_PATH", previewPath);
            string guid = Guid.NewGuid().ToString();
            await host.PostXml("/InsertNewItems", XMLEncoder.encode(new CVCentralIndexItemReq
            {
                appId = new GenericEntity { subclientId = 13 },
                indexItems = new List<CVCentralIndexItem> { new CVCentralIndexItem { itemPath = "\\" + folder + "\\" + guid, guid = guid, customProperties = props } }
            }));
            // The returned guid is also the CONTENTID that Doc uses to read the document back.
            return guid;
        }

        private async Task<GenericAsyncResp> Prune(bool reportMode, params string[] mailboxes)
        {
            var rules = new NameValueMaps();
            rules.AddValue("CI_PRUNE_REPORT_MODE", reportMode);
            rules.AddValues("EX_IDX_MAILBOX_GUID", mailboxes);
            // With no mailboxes the subclient is 0, which SubclientZeroAnswersBadParameters relies
            // on; otherwise it is 13. The rules travel as the custom properties of one otherwise
            // empty index item.
            var req = new CVCentralIndexItemReq { appId = new GenericEntity { subclientId = mailboxes.Length == 0 ? 0 : 13 }, indexItems = new List<CVCentralIndexItem> { new CVCentralIndexItem { customProperties = rules } } };
            GenericAsyncResp resp = XMLDecoder.ReadXml((await host.PostXml("/ProcessCIPreviewRetention", XMLEncoder.encode(req))).ToString(), new GenericAsyncResp());
            // Polls every 200 ms while the status is RUNNING, at most 100 times (about 20
            // seconds). If the operation is still running after that, the RUNNING response is
            // returned and the caller's status assert fails.
            for (int i = 0; i < 100 && resp.status == ProcessingStatus.RUNNING; i++)
            {
                // A running operation must hand back a token, since the token is the only way to
                // ask for its status.
                Assert.NotNull(resp.token);
                await Task.Delay(200);
                resp = XMLDecoder.ReadXml((await host.PostXml("/GetIndexOperationStatus?token=" + resp.token)).ToString(), new GenericAsyncResp());
            }
            return resp;
        }

        private async Task<JToken> Doc(string guid)
        {
            // Reads the document straight from core usermbx_13 on the first index node, not
            // through the service. Single throws unless exactly one document has that CONTENTID.
            JObject reply = JObject.Parse(await host.Client.GetStringAsync($"{host.IndexServerUrls[0]}/solr/usermbx_13/select?q=CONTENTID:{guid}&wt=json"));
            return reply["response"]["docs"].Single();
        }

        [Fact]
        public async Task PruneDeletesInactiveMailboxPreviewsAndKeepsActiveOnes()
        {
            // A fresh run folder keeps the files of different runs and tests apart.
            string run = Guid.NewGuid().ToString("N");
            // Two display names of one custodian are both reduced to its smtp.
            string a1 = await IndexMail(Alice, "Alice Prune (alice.prune@mbx13.test)", "alice", run + "/a1.htm");
            string a2 = await IndexMail(Alice, "A. Prune (alice.prune@mbx13.test)", "alice", run + "/sub/a2.htm");
            string b1 = await IndexMail(Bob, "Bob Active (bob.active@mbx13.test)", "bob", run + "/b1.htm");

            Assert.Equal(ProcessingStatus.SUCCESS, (await Prune(false, Alice, Bob)).status);
            // Deleting both of Alice's previews removes the whole run folder, including the sub
            // folder that held a2.htm.
            Assert.False(Directory.Exists(Path.Combine(Folder("alice"), run)));
            // The preview path is cleared; the rest of the mail document stays.
            Assert.Equal(new string[] { null, null, Alice, Alice }, new[] { (await Doc(a1))["PREVIEW_PATH"], (await Doc(a2))["PREVIEW_PATH"], (await Doc(a1))["OWNER"], (await Doc(a2))["OWNER"] }.Select(v => (string)v));
            // Bob's mailbox is the active one, so his file and PREVIEW_PATH must stay.
            Assert.True(File.Exists(Path.Combine(Folder("bob"), run, "b1.htm")));
            Assert.Equal(run + "/b1.htm", (string)(await Doc(b1))["PREVIEW_PATH"]);
            // The prune leaves Bob's run folder, so the test deletes it itself.
            Directory.Delete(Path.Combine(Folder("bob"), run), true);
        }

        [Fact]
        public async Task ReportModeDeletesNothing()
        {
            string run = Guid.NewGuid().ToString("N");
            string c1 = await IndexMail(Carol, "Carol (carol.report@mbx13.test)", "carol", run + "/c1.htm");

            // Report mode is expected to end as FAILED, yet the file and PREVIEW_PATH must stay
            // untouched.
            Assert.Equal(ProcessingStatus.FAILED, (await Prune(true, Carol)).status);
            Assert.True(File.Exists(Path.Combine(Folder("carol"), run, "c1.htm")));
            Assert.Equal(run + "/c1.htm", (string)(await Doc(c1))["PREVIEW_PATH"]);
            Directory.Delete(Path.Combine(Folder("carol"), run), true);
        }

        [Fact]
        public async Task SubclientZeroAnswersBadParameters()
        {
            // With no mailboxes Prune sends subclient 0, so the request is rejected with
            // BadParameters rather than run.
            GenericAsyncResp resp = await Prune(false);
            Assert.Equal(ProcessingStatus.FAILED, resp.status);
            Assert.Equal(CVResponse.BadParameters, resp.errorCode);
        }
    }
}
