/*
 * Exercises the central index operations that move, delete, restore, erase and prune items, submit
 * transactions, apply retention rules and drop a subclient's items. Each test builds its own small
 * tree under a fresh root path through FetchGUID with includeAllParents and posts XML requests
 * built by CI to the service host. It then reads the documents straight from the index collection
 * to check CISTATE, paths and deletion fields. Folder operations are checked for their effect on
 * the items underneath. Rename and restore are also checked to refuse a path that is already live.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using DM2WebLib;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    [Collection("service")]
    public class CentralIndexPart2Tests
    {
        private readonly ServiceHost host;

        public CentralIndexPart2Tests(ServiceHost host)
        {
            this.host = host;
        }

        /// <summary>
        /// root\m\a.txt and root\m\s\b.txt and root\c.txt on the subclient, by path.
        /// </summary>
        private async Task<Dictionary<string, string>> Tree(string root, int subclientId = 11)
        {
            // Because includeAllParents is set, FetchGUID also creates and returns the folders,
            // such as root and root\m, so the dictionary also holds the folder guids the tests
            // need. Only c.txt is given MODIFIEDTIME, and the retention test relies on that to
            // tell it apart from the folders.
            return CI.Guids(await host.PostXml("/FetchGUID", CI.Req(subclientId, "<includeAllParents>true</includeAllParents>" + CI.Items(
                CI.Item(root + @"\m\a.txt"), CI.Item(root + @"\m\s\b.txt"), CI.Item(root + @"\c.txt", props: "MODIFIEDTIME=1000000000")))));
        }

        private async Task<string> State(string guid, string collection = "edge_11")
        {
            // Returns null when no document has that guid, since the ?. turns a missing document
            // into null. Otherwise returns the CISTATE field as text.
            return (string)(await CI.Doc(host, collection, guid))?["CISTATE"];
        }

        [Fact]
        public async Task UpdatePathMovesTheFolderWithWhatIsUnderItButNotOntoALivePath()
        {
            string root = @"C:\r" + CI.Unique();
            Dictionary<string, string> tree = await Tree(root);
            // Datatype 4 with the folder's guid renames root\m to root\m2. The b.txt two levels
            // below must follow, with its CI_URL and FILE_FOLDER rewritten.
            string rename = CI.Req(11, CI.Items(CI.Item(root + @"\m2", 4, tree[root + @"\m"])));
            Assert.Equal("0", CI.Error(await host.PostXml("/UpdatePath", rename)));
            JObject b = await CI.Doc(host, "edge_11", tree[root + @"\m\s\b.txt"]);
            Assert.Equal(root + @"\m2\s\b.txt", (string)b["CI_URL"]);
            Assert.Equal(root + @"\m2\s", (string)b["FILE_FOLDER"]);
            // Fetching the new path must return the original guid, which shows the moved document
            // was rewritten rather than recreated.
            Assert.Equal(CI.Guids(await host.PostXml("/FetchGUID", CI.Req(11, CI.Items(CI.Item(root + @"\m2\s\b.txt")))))[root + @"\m2\s\b.txt"],
                tree[root + @"\m\s\b.txt"]);

            // Moving the same folder onto root\c.txt, a live file path, is refused with
            // CI_ERROR_ITEM_ALREADY_EXISTS.
            string onto = CI.Req(11, CI.Items(CI.Item(root + @"\c.txt", 4, tree[root + @"\m"])));
            Assert.Equal(CVResponse.CI_ERROR_ITEM_ALREADY_EXISTS.ToString(), CI.Error(await host.PostXml("/UpdatePath", onto)));
        }

        [Fact]
        public async Task DeleteItemsSoftDeletesTheItemsAndWhatIsUnderAFolder()
        {
            string root = @"C:\d" + CI.Unique();
            Dictionary<string, string> tree = await Tree(root);
            // Folder m and file c.txt are named by guid only; nothing under m appears in the
            // request.
            await host.PostXml("/DeleteItems", CI.Req(11, CI.Items(CI.Item(guid: tree[root + @"\m"]), CI.Item(guid: tree[root + @"\c.txt"]))));
            // The two items named in the request expect CISTATE 3334, while b.txt, reached only
            // through folder m, expects 3335. a.txt under m must get DATE_DELETED, and the
            // untouched root stays at 1.
            Assert.Equal("3334", await State(tree[root + @"\c.txt"]));
            Assert.Equal("3334", await State(tree[root + @"\m"]));
            Assert.Equal("3335", await State(tree[root + @"\m\s\b.txt"]));
            Assert.NotNull((await CI.Doc(host, "edge_11", tree[root + @"\m\a.txt"]))["DATE_DELETED"]);
            Assert.Equal("1", await State(tree[root]));
        }

        [Fact]
        public async Task RestoreDeletedItemsBringsBackWhatWasDeletedButNotOverALivePath()
        {
            string root = @"C:\u" + CI.Unique();
            Dictionary<string, string> tree = await Tree(root);
            await host.PostXml("/DeleteItems", CI.Req(11, CI.Items(CI.Item(guid: tree[root + @"\m"]), CI.Item(guid: tree[root + @"\c.txt"]))));
            // Restoring folder m alone also restores what was deleted with it: b.txt, two levels
            // down, returns to state 1 and m loses DATE_DELETED.
            Assert.Equal("0", CI.Error(await host.PostXml("/RestoreDeletedItems", CI.Req(11, CI.Items(CI.Item(guid: tree[root + @"\m"]))))));
            Assert.Equal("1", await State(tree[root + @"\m\s\b.txt"]));
            Assert.Null((await CI.Doc(host, "edge_11", tree[root + @"\m"]))["DATE_DELETED"]);

            // Fetching root\c.txt again puts a live item back at the deleted file's path.
            // Restoring the old c.txt is therefore refused, and it keeps state 3334.
            await host.PostXml("/FetchGUID", CI.Req(11, CI.Items(CI.Item(root + @"\c.txt"))));
            XElement refused = await host.PostXml("/RestoreDeletedItems", CI.Req(11, CI.Items(CI.Item(guid: tree[root + @"\c.txt"]))));
            Assert.Equal(CVResponse.CI_ERROR_ITEM_ALREADY_EXISTS.ToString(), CI.Error(refused));
            Assert.Equal("3334", await State(tree[root + @"\c.txt"]));
        }

        [Fact]
        public async Task EraseItemsHidesTheItemsFromLiveReads()
        {
            string root = @"C:\h" + CI.Unique();
            Dictionary<string, string> tree = await Tree(root);
            // Erasing folder m gives a.txt under it state 3333. A later FetchGUID for a.txt's path
            // hands out a different guid, so the erased item is no longer found by its path.
            await host.PostXml("/EraseItems", CI.Req(11, CI.Items(CI.Item(guid: tree[root + @"\m"]))));
            Assert.Equal("3333", await State(tree[root + @"\m\a.txt"]));
            Assert.NotEqual(tree[root + @"\m\a.txt"], CI.Guids(await host.PostXml("/FetchGUID", CI.Req(11, CI.Items(CI.Item(root + @"\m\a.txt")))))[root + @"\m\a.txt"]);
        }

        [Fact]
        public async Task PruneDeletedItemsRemovesDeletedItemsAndLeavesLiveOnes()
        {
            string root = @"C:\q" + CI.Unique();
            Dictionary<string, string> tree = await Tree(root);
            await host.PostXml("/DeleteItems", CI.Req(11, CI.Items(CI.Item(guid: tree[root + @"\m"]))));
            // The prune request names only the subclient, with no items. Deleted folder m and
            // everything under it leave the collection, while the live c.txt keeps state 1.
            Assert.Equal("0", CI.Error(await host.PostXml("/PruneDeletedItems", CI.Req(11, ""))));
            Assert.Null(await CI.Doc(host, "edge_11", tree[root + @"\m\s\b.txt"]));
            Assert.Null(await CI.Doc(host, "edge_11", tree[root + @"\m"]));
            Assert.Equal("1", await State(tree[root + @"\c.txt"]));
        }

        [Fact]
        public async Task SubmitTransactionInsertsItsItemsAndASyntheticFullDropsTheRest()
        {
            string[] ids = { "t1" + CI.Unique(), "t2" + CI.Unique() };
            // Each transaction on subclient 18 carries two items under C:\t: one whose guid is the
            // id itself and one whose guid is x plus the id.
            string Tx(string id, string extra) => CI.Req(18, $"<transactionID>{id}</transactionID>{extra}" + CI.Items(CI.Item(@"C:\t\" + id, guid: id), CI.Item(@"C:\t\x" + id, guid: "x" + id)));
            Assert.Equal("0", CI.Error(await host.PostXml("/SubmitTransaction", Tx(ids[0], ""))));
            Assert.Equal(@"C:\t\x" + ids[0], (string)(await CI.Doc(host, "edge_18", "x" + ids[0]))["CI_URL"]);

            // The second transaction carries opType BFSDIAG_APPLY_IDX_COMPACTION. Afterwards the
            // first transaction's item is gone and the second's are present, so this op drops what
            // the transaction does not contain.
            await host.PostXml("/SubmitTransaction", Tx(ids[1], "<opType>BFSDIAG_APPLY_IDX_COMPACTION</opType>"));
            Assert.Null(await CI.Doc(host, "edge_18", ids[0]));
            Assert.NotNull(await CI.Doc(host, "edge_18", "x" + ids[1]));
        }

        [Fact]
        public async Task ProcessRetentionRulesHidesOrRemovesItemsPastRetention()
        {
            // Subclient 0 is answered with error 3022.
            Assert.Equal("3022", CI.Error(await host.PostXml("/ProcessRetentionRules", CI.Req(0, ""))));
            string root = @"C:\k" + CI.Unique();
            Dictionary<string, string> tree = await Tree(root, 18);
            // The rule is a single item carrying MODIFIEDTIME=30. In the tree only c.txt has
            // MODIFIEDTIME set, and it is the item whose state changes, while folder m stays at 1.
            string rule = CI.Items(CI.Item(props: "MODIFIEDTIME=30"));
            await host.PostXml("/ProcessRetentionRules", CI.Req(18, rule));
            Assert.Equal("3333", await State(tree[root + @"\c.txt"], "edge_18"));
            Assert.Equal("1", await State(tree[root + @"\m"], "edge_18"));

            // With versionFlag NONE, the same rule removes c.txt's document outright instead of
            // changing its state.
            await host.PostXml("/ProcessRetentionRules", CI.Req(18, "<indexingOptions><versionFlag>NONE</versionFlag></indexingOptions>" + rule));
            Assert.Null(await CI.Doc(host, "edge_18", tree[root + @"\c.txt"]));
        }

        [Fact]
        public async Task DropSubclientItemsRemovesAGoneSubclientsItemsOnly()
        {
            // The drop request names the edge_16 collection on the first index server explicitly.
            string servers = $"<indexServers><listOfCIServer><CIServer><cIServerURL>{host.IndexServerUrls[0]}</cIServerURL><collectionName>edge_16</collectionName></CIServer></listOfCIServer></indexServers>";
            string Drop(int subclientId) => $"<SubClientIdxServerInfo><appId><subclientId>{subclientId}</subclientId></appId>{servers}</SubClientIdxServerInfo>";
            string guid = "g" + CI.Unique();
            await host.PostXml("/InsertNewItems", CI.Req(16, CI.Items(CI.Item(guid: guid), CI.Item(guid: "x" + guid))));
            // Requests for subclients 11 and 0 both return 3022 and leave the edge_16 items in
            // place. Only the request for subclient 16 clears every APPID:16 document.
            Assert.Equal("3022", CI.Error(await host.PostXml("/DropSubclientItems", Drop(11))));
            Assert.Equal("3022", CI.Error(await host.PostXml("/DropSubclientItems", Drop(0))));
            Assert.NotNull(await CI.Doc(host, "edge_16", guid));

            Assert.Equal("0", CI.Error(await host.PostXml("/DropSubclientItems", Drop(16))));
            Assert.Empty(await CI.Select(host, "edge_16", "APPID:16"));
        }
    }
}
