/*
 * CI holds the shared helpers. They build CVCentralIndexItemReq XML as strings, read guids and
 * error codes out of replies, and query the index server's Solr select endpoint directly for
 * documents; both central index test classes use them. CentralIndexTests covers FetchGUID path
 * handling and folder creation, inserting items and extents, property and metadata updates, parent
 * chains, path case rules and permission inheritance. Each test makes its paths or guids unique
 * with CI.Unique, so repeated runs against the same collections do not collide. Results are
 * checked by reading documents back by CONTENTID or CI_URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using DM2WebLib;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Requests and index reads of the central index tests.
    /// </summary>
    internal static class CI
    {
        /// <summary>
        /// A single HttpClient is reused for every index read made by the helpers.
        /// </summary>
        private static readonly HttpClient Solr = new HttpClient();

        public static string Req(int subclientId, string body)
        {
            // The body is inserted as raw text, so callers pass ready-formed XML. No escaping is
            // done here, nor in Items or Item.
            return $"<CVCentralIndexItemReq><appId><subclientId>{subclientId}</subclientId></appId>{body}</CVCentralIndexItemReq>";
        }

        public static string Items(params string[] items)
        {
            return "<indexItems>" + string.Concat(items) + "</indexItems>";
        }

        /// <summary>
        /// An item: a path (datatype 1 file, 4 folder) or a guid, and its name=value properties.
        /// </summary>
        public static string Item(string path = null, int datatype = 1, string guid = null, string extra = "", params string[] props)
        {
            // Each property is split at '=': "COLOR=" gives an empty value, "A=b=c" keeps only b,
            // and a property without '=' throws IndexOutOfRangeException. With no props, no
            // customProperties element is written.
            string properties = props.Length == 0 ? "" : "<customProperties><nameValues>" + string.Concat(props.Select(p =>
                $"<NameValueMap><name>{p.Split('=')[0]}</name><value>{p.Split('=')[1]}</value></NameValueMap>")) + "</nameValues></customProperties>";
            // guid and itemPath are written only when given. An item can therefore be addressed by
            // path or by guid, or serve only to carry extra and properties, as in the UpdateItems
            // test.
            return $"<CVCentralIndexItem>{(guid == null ? "" : $"<guid>{guid}</guid>")}{(path == null ? "" : $"<itemPath>{path}</itemPath>")}" +
                   $"<datatype>{datatype}</datatype>{extra}{properties}</CVCentralIndexItem>";
        }

        /// <summary>
        /// The guids of the reply's items by path.
        /// </summary>
        public static Dictionary<string, string> Guids(XElement reply)
        {
            // Keys are itemPath. Two reply items with the same path make ToDictionary throw.
            return reply.Descendants("CVCentralIndexItem").ToDictionary(i => (string)i.Element("itemPath"), i => (string)i.Element("guid"));
        }

        public static string Error(XElement reply)
        {
            // Takes the first errorCode anywhere in the reply. A reply without one counts as "0",
            // so tests compare success and failure alike as strings.
            return (string)reply.Descendants("errorCode").FirstOrDefault() ?? "0";
        }

        /// <summary>
        /// The documents of the collection on the node that match the query.
        /// </summary>
        public static async Task<List<JObject>> Select(ServiceHost host, string collection, string query, int node = 0)
        {
            // The query is URL-escaped and rows is 100, so callers see at most the first 100
            // matches.
            string url = $"{host.IndexServerUrls[node]}/solr/{collection}/select?wt=json&rows=100&q={Uri.EscapeDataString(query)}";
            return JObject.Parse(await Solr.GetStringAsync(url))["response"]["docs"].Cast<JObject>().ToList();
        }

        public static async Task<JObject> Doc(ServiceHost host, string collection, string guid, int node = 0)
        {
            // SingleOrDefault gives null when no document has that CONTENTID and throws if more
            // than one does.
            return (await Select(host, collection, "CONTENTID:" + guid, node)).SingleOrDefault();
        }

        public static string Unique()
        {
            // Ten hex characters of a new GUID keep the paths and guids of different tests and
            // runs apart.
            return Guid.NewGuid().ToString("N").Substring(0, 10);
        }
    }

    [Collection("service")]
    public class CentralIndexTests
    {
        private readonly ServiceHost host;

        public CentralIndexTests(ServiceHost host)
        {
            this.host = host;
        }

        [Fact]
        public async Task FetchGuidCreatesFoldersAndReturnsTheSameGuidsAgain()
        {
            string root = @"C:\f" + CI.Unique();
            // Two files sit in a folder root\s that does not exist yet; a.txt carries SIZEINKB 3.
            string req = CI.Req(11, CI.Items(CI.Item(root + @"\s\a.txt", props: "SIZEINKB=3"), CI.Item(root + @"\s\b.txt")));
            Dictionary<string, string> first = CI.Guids(await host.PostXml("/FetchGUID", req));
            Assert.Equal(2, first.Count);
            // Looking the folder up by CI_URL needs the backslashes and the colon escaped for the
            // query syntax. Single also asserts the folder exists exactly once.
            JObject folder = (await CI.Select(host, "edge_11", "CI_URL:" + (root + @"\s").Replace(@"\", @"\\").Replace(":", @"\:"))).Single();
            JObject file = await CI.Doc(host, "edge_11", first[root + @"\s\a.txt"]);
            Assert.Equal((string)folder["CONTENTID"], (string)file["PARENT_GUID"]);
            Assert.Equal("3", (string)file["SIZEINKB"]);

            // Repeating the identical request returns the same guids and also reports
            // CI_ERROR_ITEM_ALREADY_EXISTS.
            XElement again = await host.PostXml("/FetchGUID", req);
            Assert.Equal(first, CI.Guids(again));
            Assert.Equal(CVResponse.CI_ERROR_ITEM_ALREADY_EXISTS.ToString(), CI.Error(again));
        }

        [Fact]
        public async Task FetchGuidRefusesDoubledSeparatorAndAPathOfAnotherType()
        {
            string root = @"C:\e" + CI.Unique();
            // The verbatim string gives root\\a.txt, with an empty part between two separators,
            // which is refused as an invalid item path.
            XElement doubled = await host.PostXml("/FetchGUID", CI.Req(11, CI.Items(CI.Item(root + @"\\a.txt"))));
            Assert.Equal(CVResponse.CI_ERROR_INVALID_ITEM_PATH.ToString(), CI.Error(doubled));

            // root\x is first created as a folder (datatype 4), so asking for the same path as a
            // file is refused as already existing.
            await host.PostXml("/FetchGUID", CI.Req(11, CI.Items(CI.Item(root + @"\x", 4))));
            XElement asFile = await host.PostXml("/FetchGUID", CI.Req(11, CI.Items(CI.Item(root + @"\x"))));
            Assert.Equal(CVResponse.CI_ERROR_ITEM_ALREADY_EXISTS.ToString(), CI.Error(asFile));
        }

        [Fact]
        public async Task InsertNewItemsIsSeenAfterTheCommit()
        {
            string guid = "n" + CI.Unique();
            string item = CI.Item(@"C:\n\" + guid + ".txt", guid: guid, props: "COLOR=red");
            // With noCommit the item is accepted but cannot yet be read from the index. After the
            // next InsertNewItems, sent with no items, it can be read, with FILE_FOLDER taken from
            // its path as C:\n.
            XElement reply = await host.PostXml("/InsertNewItems", CI.Req(11, "<noCommit>true</noCommit>" + CI.Items(item)));
            Assert.Equal("0", CI.Error(reply));
            Assert.Null(await CI.Doc(host, "edge_11", guid));

            await host.PostXml("/InsertNewItems", CI.Req(11, ""));
            JObject doc = await CI.Doc(host, "edge_11", guid);
            Assert.Equal("red", (string)doc["COLOR"]);
            Assert.Equal(@"C:\n", (string)doc["FILE_FOLDER"]);
        }

        [Fact]
        public async Task InsertExtentsPutsTheDocuments()
        {
            string guid = "x" + CI.Unique();
            // InsertExtents items are addressed by guid only, with no path.
            XElement reply = await host.PostXml("/InsertExtents", CI.Req(11, CI.Items(CI.Item(guid: guid, props: "EXTENT_NO=2"))));
            Assert.Equal("0", CI.Error(reply));
            Assert.Equal("2", (string)(await CI.Doc(host, "edge_11", guid))["EXTENT_NO"]);
        }

        [Fact]
        public async Task UpdateItemsChangesOnlyTheItemsItsOldPropertiesMatch()
        {
            string tag = CI.Unique();
            Dictionary<string, string> guids = CI.Guids(await host.PostXml("/FetchGUID", CI.Req(11, CI.Items(
                CI.Item(@"C:\u\" + tag + "1", props: new[] { "TAG=" + tag, "COLOR=red" }), CI.Item(@"C:\u\" + tag + "2", props: new[] { "TAG=" + tag, "COLOR=green" })))));
            // The update item has no path or guid. Its oldProperties COLOR=red and TAG=tag select
            // which items change, so only the red item turns blue and the green one is left alone.
            string update = CI.Item(extra: "<oldProperties><nameValues><NameValueMap><name>COLOR</name><value>red</value></NameValueMap>" +
                $"<NameValueMap><name>TAG</name><value>{tag}</value></NameValueMap></nameValues></oldProperties>", props: "COLOR=blue");
            Assert.Equal("0", CI.Error(await host.PostXml("/UpdateItems", CI.Req(11, CI.Items(update)))));
            Assert.Equal("blue", (string)(await CI.Doc(host, "edge_11", guids[@"C:\u\" + tag + "1"]))["COLOR"]);
            Assert.Equal("green", (string)(await CI.Doc(host, "edge_11", guids[@"C:\u\" + tag + "2"]))["COLOR"]);
        }

        [Fact]
        public async Task UpdateMetadataSetsAndRemovesFields()
        {
            string guid = CI.Guids(await host.PostXml("/FetchGUID", CI.Req(11, CI.Items(CI.Item(@"C:\m\" + CI.Unique(), props: "COLOR=red"))))).Values.Single();
            // SIZEINKB=9 sets a field, while COLOR= with an empty value removes COLOR from the
            // document.
            XElement reply = await host.PostXml("/UpdateMetadata", CI.Req(11, CI.Items(CI.Item(guid: guid, props: new[] { "SIZEINKB=9", "COLOR=" }))));
            Assert.Equal("0", CI.Error(reply));
            JObject doc = await CI.Doc(host, "edge_11", guid);
            Assert.Equal("9", (string)doc["SIZEINKB"]);
            Assert.Null(doc["COLOR"]);
        }

        [Fact]
        public async Task DeletePropertiesRemovesTheNamedFields()
        {
            string guid = CI.Guids(await host.PostXml("/FetchGUID", CI.Req(11, CI.Items(CI.Item(@"C:\d\" + CI.Unique(), props: new[] { "COLOR=red", "SIZEINKB=1" }))))).Values.Single();
            // Only the property name counts: COLOR=x removes COLOR even though the stored value is
            // red, and SIZEINKB is left as it was.
            await host.PostXml("/DeleteProperties", CI.Req(11, CI.Items(CI.Item(guid: guid, props: "COLOR=x"))));
            JObject doc = await CI.Doc(host, "edge_11", guid);
            Assert.Null(doc["COLOR"]);
            Assert.Equal("1", (string)doc["SIZEINKB"]);
        }

        [Fact]
        public async Task GetAllParentsReturnsTheChainAsAsked()
        {
            string root = @"C:\p" + CI.Unique();
            Dictionary<string, string> all = CI.Guids(await host.PostXml("/FetchGUID", CI.Req(11, "<includeAllParents>true</includeAllParents>" +
                CI.Items(CI.Item(root + @"\a\b.txt")))));
            string req = CI.Req(11, CI.Items(CI.Item(guid: all[root + @"\a\b.txt"])));
            // By default the reply lists the ancestors from the nearest upward to the drive C:,
            // without the item itself.
            List<string> upwards = CI.Guids(await host.PostXml("/GetAllParents", req)).Keys.ToList();
            Assert.Equal(new[] { root + @"\a", root, "C:" }, upwards);

            // Once folder a is deleted, the default call leaves it out. The query options add the
            // item itself, reverse the order to top-down, and keep deleted ancestors.
            await host.PostXml("/DeleteItems", CI.Req(11, CI.Items(CI.Item(guid: all[root + @"\a"]))));
            List<string> withoutDeleted = CI.Guids(await host.PostXml("/GetAllParents", req)).Keys.ToList();
            Assert.Equal(new[] { root, "C:" }, withoutDeleted);
            List<string> downwards = CI.Guids(await host.PostXml("/GetAllParents?INCLUDE_CURRENT_ITEM=true&RETURN_FROM_TOP_TO_BOTTOM=true&INCLUDE_DELETED_ITEMS=true", req)).Keys.ToList();
            Assert.Equal(new[] { "C:", root, root + @"\a", root + @"\a\b.txt" }, downwards);
        }

        [Fact]
        public async Task PathsSplitIntoParentFoldersAndTheSeparatorPicksTheCaseRule()
        {
            string name = "Case" + CI.Unique();
            // With backslash paths on subclient 11, the lower-case c: and folder name of the
            // second file resolve to the same drive and folder as the first, so four items come
            // back.
            Dictionary<string, string> back = CI.Guids(await host.PostXml("/FetchGUID", CI.Req(11, "<includeAllParents>true</includeAllParents>" +
                CI.Items(CI.Item(@"C:\" + name + @"\a.txt"), CI.Item(@"c:\" + name.ToLower() + @"\b.txt")))));
            Assert.Equal(4, back.Count); // C:, the folder once, two files

            // With forward slashes on subclient 15, /Name and /name become separate folders,
            // giving five paths and no entry for / itself.
            Dictionary<string, string> slash = CI.Guids(await host.PostXml("/FetchGUID", CI.Req(15, "<includeAllParents>true</includeAllParents>" +
                CI.Items(CI.Item("/" + name + "/y/a.txt"), CI.Item("/" + name.ToLower() + "/b.txt")))));
            Assert.Equal(new[] { "/" + name, "/" + name + "/y", "/" + name.ToLower(), "/" + name + "/y/a.txt", "/" + name.ToLower() + "/b.txt" }.OrderBy(p => p),
                slash.Keys.OrderBy(p => p));
        }

        [Fact]
        public async Task OperationsOnOneSubclientRunOneAfterTheOther()
        {
            string req = CI.Req(11, CI.Items(CI.Item(@"C:\s" + CI.Unique() + @"\a.txt")));
            // Two identical FetchGUID requests sent at once must end with the same guids, so the
            // second must find the item the first created instead of creating its own.
            XElement[] replies = await Task.WhenAll(host.PostXml("/FetchGUID", req), host.PostXml("/FetchGUID", req));
            Assert.Equal(CI.Guids(replies[0]), CI.Guids(replies[1]));
        }

        [Fact]
        public async Task InheritingItemTakesItsFolderPermissionsAndIsResetWhenAsked()
        {
            string folder = "/i" + CI.Unique();
            // On subclient 12 (collection fsindex_12) the folder gets its own ALLOW_VIEW_USERS u1
            // with INHERIT_FROM_PARENT false, and a file created under it afterwards picks up u1.
            await host.PostXml("/FetchGUID", CI.Req(12, CI.Items(CI.Item(folder, 4, props: new[] { "ALLOW_VIEW_USERS=u1", "INHERIT_FROM_PARENT=false" }))));
            string guid = CI.Guids(await host.PostXml("/FetchGUID", CI.Req(12, CI.Items(CI.Item(folder + "/f.txt"))))).Values.Single();
            Assert.Equal("u1", (string)(await CI.Doc(host, "fsindex_12", guid))["ALLOW_VIEW_USERS"]);

            // While INHERIT_FROM_PARENT is false, the file keeps its own u2. Setting it back to
            // true restores the folder's u1 and drops the file's DENY_VIEW_USERS.
            await host.PostXml("/UpdateMetadata", CI.Req(12, CI.Items(CI.Item(guid: guid, props: new[] { "INHERIT_FROM_PARENT=false", "ALLOW_VIEW_USERS=u2", "DENY_VIEW_USERS=u3" }))));
            Assert.Equal("u2", (string)(await CI.Doc(host, "fsindex_12", guid))["ALLOW_VIEW_USERS"]);

            await host.PostXml("/UpdateMetadata", CI.Req(12, CI.Items(CI.Item(guid: guid, props: "INHERIT_FROM_PARENT=true"))));
            JObject reset = await CI.Doc(host, "fsindex_12", guid);
            Assert.Equal("u1", (string)reset["ALLOW_VIEW_USERS"]);
            Assert.Null(reset["DENY_VIEW_USERS"]);
        }
    }
}
