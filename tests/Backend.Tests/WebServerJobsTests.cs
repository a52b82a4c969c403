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

        private async Task<XElement> PostWithToken(string operation, string xml, string token)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, operation) { Content = new StringContent(xml, Encoding.UTF8, "application/xml") };
            request.Headers.Add("Authtoken", token);
            return XElement.Parse(await (await host.Client.SendAsync(request)).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task CreateCollectionUnsPassesTheRequestOnAndAnswersTheNewCollection()
        {
            string name = "docs_" + Guid.NewGuid().ToString("N");
            string sent = $"<CloudCollectionReq owner=\"x\"><collectionName>{name}</collectionName><cloudId>1</cloudId><extra a=\"1\">kept</extra></CloudCollectionReq>";
            XElement resp = await host.PostXml("/CreateCollectionUns", sent);
            Assert.Equal("0", resp.Element("error").Element("errorCode").Value);
            Assert.Equal("kept", resp.Element("extra").Value);
            JToken created = (await StandInState())["collections"].Single(c => (string)c["collectionName"] == name);
            Assert.Equal(sent, (string)created["request"]);
            Assert.Equal((string)created["collectionId"], resp.Element("collectionId").Value);
        }

        [Fact]
        public async Task CreateBatchCollectionUnsCreatesEachAndNamesTheTakenOne()
        {
            string name = "docs_" + Guid.NewGuid().ToString("N");
            XElement resp = await host.PostXml("/CreateBatchCollectionUns", "<CloudCollectionBulkReq>" +
                $"<collections><collectionName>{name}</collectionName><cloudId>1</cloudId></collections>" +
                "<collections><collectionName>edge_11</collectionName><cloudId>1</cloudId></collections></CloudCollectionBulkReq>");
            var items = resp.Elements("collections").ToList();
            Assert.NotNull(items[0].Element("collectionId"));
            Assert.Equal("12601", items[1].Element("error").Element("errorCode").Value);
            Assert.Contains("edge_11", resp.Element("error").Element("errLogMessage").Value);
        }

        [Fact]
        public async Task GetEntityExtractorInfoAnswersTheEntitiesAsked()
        {
            XElement resp = await host.PostXml("/GetEntityExtractorInfo", "<EntityDetailsReq><entityIds>1</entityIds><entityIds>3</entityIds></EntityDetailsReq>");
            Assert.Equal(new[] { "Email", "Social security number" }, resp.Elements("entityDetails").Select(e => e.Element("entityName").Value));
        }

        [Fact]
        public async Task GetDataSourceRoutesAnswersTheCoresRoutesOnTheirNodes()
        {
            XElement resp = await host.PostXml("/GetDataSourceRoutes",
                "<SEGetDataSourceRoutesReq><coreNames><string>edge_11</string><string>edge_17</string></coreNames></SEGetDataSourceRoutesReq>");
            XElement fds = resp.Element("routes").Element("routes").Elements("SEDataSourceRoutesFDS").Single();
            Assert.Equal("205", fds.Element("federatedDataSourceId").Value);
            var ports = fds.Descendants("portNumber").Select(p => p.Value);
            Assert.Equal(host.IndexServerUrls.Select(u => new Uri(u).Port.ToString()), ports);
        }

        [Fact]
        public async Task DmClientSendsUserIdOnUnsecuredPostsAndTheIncomingTokenElseThePublicLogin()
        {
            string name = "docs_" + Guid.NewGuid().ToString("N");
            await host.PostXml("/CreateCollectionUns", $"<CloudCollectionReq><collectionName>{name}</collectionName><cloudId>1</cloudId></CloudCollectionReq>");
            JObject state = await StandInState();
            Assert.Equal("1", (string)state["collections"].Single(c => (string)c["collectionName"] == name)["userId"]);

            const string ask = "<EntityDetailsReq><entityIds>2</entityIds></EntityDetailsReq>";
            Assert.Single((await host.PostXml("/GetEntityExtractorInfo", ask)).Elements("entityDetails"));
            Assert.True((int)(await StandInState())["logins"] > (int)state["logins"]);

            XElement login = XElement.Parse(await (await host.Client.PostAsync(host.WebServerUrl + "/Login",
                new StringContent("<CheckCredentialReq><username>_+_PublicSharingUser_</username></CheckCredentialReq>"))).Content.ReadAsStringAsync());
            Assert.Single((await PostWithToken("/GetEntityExtractorInfo", ask, login.Element("token").Value)).Elements("entityDetails"));
            Assert.Empty((await PostWithToken("/GetEntityExtractorInfo", ask, "QSDK notissued")).Elements());
        }
    }
}
