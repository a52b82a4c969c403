/*
 * Drives /ScaleIndex, which moves index cores from the first index node to the second in two
 * steps. pre_configure marks the cores in the web server's routes and on the nodes.
 * post_configure, run after the core files have been copied to the destination, makes the
 * destination hold them. Tests load documents straight into the source node, call the operation
 * with hand-built XML, then check the reply, per-node document counts, route attributes and
 * results recorded by the web server. Between the two steps the tests copy the core folders
 * themselves with CopyCore.
 */
using System.IO;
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
    /// Moves cores of node 101 (IndexServerUrls[0]) to node 102 (IndexServerUrls[1]); each test has its own
    /// cores in the web-server stand-in's routes.
    /// </summary>
    [Collection("service")]
    public class ScaleIndexTests
    {
        private readonly ServiceHost host;

        public ScaleIndexTests(ServiceHost host)
        {
            this.host = host;
        }

        private async Task Index(string core, params string[] ids)
        {
            // Builds a JSON array with one document per id, each with that CONTENTID and APPID 12;
            // ids a1 and a2 give two objects.
            string docs = "[" + string.Join(",", ids.Select(id => $"{{\"CONTENTID\":\"{id}\",\"APPID\":\"12\"}}")) + "]";
            // commit=true makes the documents countable at once. Documents always go to node 0,
            // the source.
            var resp = await host.Client.PostAsync($"{host.IndexServerUrls[0]}/solr/{core}/update?commit=true", new StringContent(docs, Encoding.UTF8, "application/json"));
            resp.EnsureSuccessStatusCode();
        }

        private async Task<long> Count(int node, string core)
        {
            // rows=0 asks only for numFound, the number of documents in the core on that node.
            return (long)JObject.Parse(await host.Client.GetStringAsync($"{host.IndexServerUrls[node]}/solr/{core}/select?q=*:*&rows=0&wt=json"))["response"]["numFound"];
        }

        private Task<XElement> Scale(string operation, params string[] cores)
        {
            // Fixed request: job 7, index server client 100, source client 101 (indexnode1) and
            // destination 102, with one ScaleIndexCoreInfo per core name in the order given.
            return host.PostXml("/ScaleIndex", $"<ScaleIndexReq><jobId>7</jobId><operationType>{operation}</operationType>" +
                "<indexServerClient><clientId>100</clientId></indexServerClient><sourceClient><clientId>101</clientId><clientName>indexnode1</clientName></sourceClient>" +
                "<destinationClient><clientId>102</clientId></destinationClient><coresInfo>" +
                string.Concat(cores.Select(c => $"<ScaleIndexCoreInfo><coreName>{c}</coreName></ScaleIndexCoreInfo>")) + "</coresInfo></ScaleIndexReq>");
        }

        private void CopyCore(string core)
        {
            // Copies only the files directly inside the core folder from node1 to node2, the step
            // that post_configure expects to have been done. File.Copy throws if a file already
            // exists at the destination.
            string from = Path.Combine(host.WorkFolder, "node1", core), to = Path.Combine(host.WorkFolder, "node2", core);
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            }
        }

        private async Task<int[]> Attributes(params string[] cores)
        {
            JObject state = JObject.Parse(await host.Client.GetStringAsync(host.WebServerUrl + "/standin/state"));
            // Finds each core's route entry by coreName anywhere under routes and reads its
            // attribute. The cast throws if no entry matches.
            return cores.Select(c => (int)state.SelectToken($"$.routes..entries[?(@.coreName == '{c}')].attribute")).ToArray();
        }

        private async Task<string> NodeRoutes(int node)
        {
            // Returns the route list of one node as raw text, which the tests check with substring
            // matches on coreName and attribute.
            return await host.Client.GetStringAsync($"{host.IndexServerUrls[node]}/solr/api/admin/cvroutes");
        }

        [Fact]
        public async Task PreConfigureMarksTheCoresMovingInTheDatabaseAndOnTheNodes()
        {
            await Index("scale_pre_a", "a1");
            await Index("scale_pre_b", "b1");
            XElement resp = await Scale("pre_configure", "scale_pre_a", "scale_pre_b");
            // errorCode 0 in the err element means the whole request succeeded.
            Assert.Equal("0", resp.Element("err").Element("errorCode").Value);
            Assert.All(resp.Element("coresInfo").Elements(), c => Assert.Equal("success", c.Element("coreStatus").Value));
            // After pre_configure both cores carry attribute 1 in the web server's routes, and the
            // destination node (index 1) lists the same.
            Assert.Equal(new[] { 1, 1 }, await Attributes("scale_pre_a", "scale_pre_b"));
            Assert.Contains("<coreName>scale_pre_b</coreName><attribute>1</attribute>", await NodeRoutes(1));
        }

        [Fact]
        public async Task PostConfigureMovesTheCopiedCoresToTheDestination()
        {
            await Index("scale_post_a", "a1", "a2");
            await Index("scale_post_b", "b1");
            await Scale("pre_configure", "scale_post_a", "scale_post_b");
            CopyCore("scale_post_a");
            CopyCore("scale_post_b");

            XElement resp = await Scale("post_configure", "scale_post_a", "scale_post_b");
            Assert.Equal("0", resp.Element("err").Element("errorCode").Value);
            // Counts are read on node 1, the destination: 2 documents for scale_post_a and 1 for
            // scale_post_b, as indexed on the source.
            Assert.Equal(new long[] { 2, 1 }, new[] { await Count(1, "scale_post_a"), await Count(1, "scale_post_b") });
            // The source folder of a moved core is removed.
            Assert.False(Directory.Exists(Path.Combine(host.WorkFolder, "node1", "scale_post_a")));
            Assert.Equal(new[] { 3, 3 }, await Attributes("scale_post_a", "scale_post_b"));
            JObject state = JObject.Parse(await host.Client.GetStringAsync(host.WebServerUrl + "/standin/state"));
            // One recorded scaling result must list both cores, each with success.
            Assert.Contains(state["scalingResults"], r => r["coresInfo"].All(c => (string)c["coreStatus"] == "success") && (int)r["coresInfo"].Count() == 2);
            // A stats sync is expected for client 100, the index server client named in the
            // request.
            Assert.Contains("100", state["statsSyncs"].Select(s => (string)s));
        }

        [Fact]
        public async Task AFailedCommitPointRollsTheRoutesBack()
        {
            await Index("scale_hold_a", "h1");
            // scale_hold_b is never indexed in this test. Pre-configuring both cores is expected
            // to fail with 15805 and leave both attributes at 0, including scale_hold_a, which has
            // a document.
            XElement resp = await Scale("pre_configure", "scale_hold_a", "scale_hold_b");
            Assert.Equal("15805", resp.Element("err").Element("errorCode").Value);
            Assert.Equal(new[] { 0, 0 }, await Attributes("scale_hold_a", "scale_hold_b"));
            // Node 0, the source, still lists scale_hold_b with attribute 0.
            Assert.Contains("<coreName>scale_hold_b</coreName><attribute>0</attribute>", await NodeRoutes(0));
        }

        [Fact]
        public async Task OperationAllAndACoreWithoutARouteAreRefused()
        {
            // The operation "all" gives 15801, and a core with no route entry gives 15803.
            Assert.Equal("15801", (await Scale("all", "scale_pre_a")).Element("err").Element("errorCode").Value);
            Assert.Equal("15803", (await Scale("pre_configure", "scale_no_route")).Element("err").Element("errorCode").Value);
        }

        [Fact]
        public async Task ACountMismatchLeavesTheCoreOnTheSource()
        {
            await Index("scale_count_a", "c1");
            await Scale("pre_configure", "scale_count_a");
            CopyCore("scale_count_a");
            // A second document goes into the source after the copy, so the source holds 2
            // documents and the copy 1.
            await Index("scale_count_a", "c2");

            // The mismatch is reported in the core's own err element, and the core stays on the
            // source with both documents.
            XElement core = (await Scale("post_configure", "scale_count_a")).Element("coresInfo").Elements().Single();
            Assert.Equal("15809", core.Element("err").Element("errorCode").Value);
            Assert.Equal(2, await Count(0, "scale_count_a"));
        }
    }
}
