/*
 * Integration tests post XML to the web server through the shared ServiceHost fixture, then check
 * both the XML replies and what the backing service recorded, read as JSON from /standin/state.
 * StandInState and PostWithToken wrap those two calls, and the tests otherwise use host.PostXml.
 * The tests cover single and batch collection creation, entity lookup, data source routes, and
 * which token an outgoing call carries.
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
    /// The "service" collection shares one ServiceHost across test classes, so /standin/state can
    /// hold entries from other tests. For that reason the collection test picks its rows by unique
    /// name.
    /// </summary>
    [Collection("service")]
    public class WebServerJobsTests
    {
        private readonly ServiceHost host;

        public WebServerJobsTests(ServiceHost host)
        {
            this.host = host;
        }

        private async Task<JObject> StandInState()
        {
            return JObject.Parse(await host.Client.GetStringAsync(host.WebServerUrl + "/standin/state"));
        }

        /// <summary>
        /// Sends the token in the Authtoken header and parses the body as XML. The status code
        /// isn't checked, so a refused call shows up only as a reply lacking the expected children.
        /// </summary>
        private async Task<XElement> PostWithToken(string operation, string xml, string token)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, operation) { Content = new StringContent(xml, Encoding.UTF8, "application/xml") };
            request.Headers.Add("Authtoken", token);
            return XElement.Parse(await (await host.Client.SendAsync(request)).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task CreateCollectionUnsAndTheBatchPassTheRequestOnAndAnswerTheReply()
        {
            // GUIDs in "N" form (32 hex digits, no hyphens) keep each run's collection names
            // distinct in the shared state.
            string[] names = Enumerable.Range(0, 3).Select(_ => "docs_" + Guid.NewGuid().ToString("N")).ToArray();
            string Fields(string name) => $"<collectionName>{name}</collectionName><cloudId>1</cloudId><extra a=\"1\">kept</extra>";
            // Index 0 becomes a single request with an owner attribute, while indices 1 and 2
            // become <collections> entries for the batch, so sent[i] lines up with names[i].
            string[] sent = names.Select((n, i) => i == 0 ? $"<CloudCollectionReq owner=\"x\">{Fields(n)}</CloudCollectionReq>" : $"<collections>{Fields(n)}</collections>").ToArray();
            XElement resp = await host.PostXml("/CreateCollectionUns", sent[0]);
            XElement bulk = await host.PostXml("/CreateBatchCollectionUns", $"<CloudCollectionBulkReq>{sent[1]}{sent[2]}</CloudCollectionBulkReq>");
            Assert.Equal(new[] { "0", "0" }, new[] { resp, bulk }.Select(r => r.Element("error").Element("errorCode").Value));
            // Prepending the single reply aligns answers with sent: answers[0] is resp, and
            // answers[1] and answers[2] are the bulk entries in order.
            XElement[] answers = bulk.Elements("collections").Prepend(resp).ToArray();
            JToken collections = (await StandInState())["collections"];
            for (int i = 0; i < names.Length; i++)
            {
                // The stand-in received the request as sent, with the service's user id, and replied its elements with the new collectionId.
                JToken created = collections.Single(c => (string)c["collectionName"] == names[i]);
                Assert.Equal(sent[i], (string)created["request"]);
                Assert.Equal("1", (string)created["userId"]);
                // The expected reply is every sent child, including <extra> with its attribute,
                // followed by collectionId. The actual reply's error element is filtered out
                // before comparing.
                var reply = XElement.Parse(sent[i]).Elements().Append(new XElement("collectionId", (string)created["collectionId"]));
                Assert.Equal(reply.Select(e => e.ToString()), answers[i].Elements().Where(e => e.Name != "error").Select(e => e.ToString()));
            }
        }

        [Fact]
        public async Task GetEntityExtractorInfoAnswersTheEntitiesAsked()
        {
            XElement resp = await host.PostXml("/GetEntityExtractorInfo", "<EntityDetailsReq><entityIds>1</entityIds><entityIds>3</entityIds></EntityDetailsReq>");
            // Order counts: asking for ids 1 then 3 must answer in that same order.
            Assert.Equal(new[] { "Email", "Social security number" }, resp.Elements("entityDetails").Select(e => e.Element("entityName").Value));
        }

        [Fact]
        public async Task GetDataSourceRoutesAnswersTheCoresRoutesOnTheirNodes()
        {
            XElement resp = await host.PostXml("/GetDataSourceRoutes",
                "<SEGetDataSourceRoutesReq><coreNames><string>edge_11</string><string>edge_17</string></coreNames></SEGetDataSourceRoutesReq>");
            // Single() fails if the routes come back under more than one SEDataSourceRoutesFDS
            // element.
            XElement fds = resp.Element("routes").Element("routes").Elements("SEDataSourceRoutesFDS").Single();
            Assert.Equal("205", fds.Element("federatedDataSourceId").Value);
            var ports = fds.Descendants("portNumber").Select(p => p.Value);
            // The ports must equal those of host.IndexServerUrls in the same order, so URLs on
            // 9001 and 9002 must give "9001" then "9002".
            Assert.Equal(host.IndexServerUrls.Select(u => new Uri(u).Port.ToString()), ports);
        }

        [Fact]
        public async Task DmClientSendsTheIncomingTokenElseThePublicLogin()
        {
            JObject state = await StandInState();
            const string ask = "<EntityDetailsReq><entityIds>2</entityIds></EntityDetailsReq>";
            Assert.Single((await host.PostXml("/GetEntityExtractorInfo", ask)).Elements("entityDetails"));
            // With no Authtoken header sent, the logins counter must rise, showing the web server
            // logged in on its own.
            Assert.True((int)(await StandInState())["logins"] > (int)state["logins"]);

            XElement login = XElement.Parse(await (await host.Client.PostAsync(host.WebServerUrl + "/Login",
                new StringContent("<CheckCredentialReq><username>_+_PublicSharingUser_</username></CheckCredentialReq>"))).Content.ReadAsStringAsync());
            Assert.Single((await PostWithToken("/GetEntityExtractorInfo", ask, login.Element("token").Value)).Elements("entityDetails"));
            // A token that was never issued yields a reply with no child elements at all.
            Assert.Empty((await PostWithToken("/GetEntityExtractorInfo", ask, "QSDK notissued")).Elements());
        }
    }
}
