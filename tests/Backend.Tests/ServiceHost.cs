/*
 * Starts every server the tests talk to inside this process on loopback ports. These are two
 * index-server nodes with their own data folders, the web server loaded from
 * stubs/WebServerStandIn/data.json, a content extractor, and the service, whose registry settings
 * point at the others. Client is aimed at the service, and Post and PostXml send XML bodies
 * through it. Dispose stops the servers in reverse start order and removes the work folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// The stand-ins (two index-server nodes, the web server) and the service, started in-process on
    /// free loopback ports once for all tests.
    /// </summary>
    public class ServiceHost : IDisposable
    {
        public readonly string RepoRoot;
        public readonly string WorkFolder;
        public readonly string[] IndexServerUrls;
        public readonly string WebServerUrl;
        public readonly HttpClient Client;
        private readonly WebApplication[] apps;

        public ServiceHost()
        {
            // Walks up from the folder of the test binaries until it reaches one that contains
            // "stubs", and takes that folder as the repository root.
            RepoRoot = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(RepoRoot, "stubs")))
            {
                RepoRoot = Path.GetDirectoryName(RepoRoot.TrimEnd(Path.DirectorySeparatorChar));
            }
            // A fresh folder per run holds the node data (node1, node2) and the restore output.
            WorkFolder = Path.Combine(Path.GetTempPath(), "backend-tests-" + Guid.NewGuid().ToString("N"));
            // Port roles: 0 and 1 are the index nodes, 2 the web server, 3 the service and 4 the
            // content extractor.
            int[] ports = FreePorts(5);
            IndexServerUrls = new[] { "http://127.0.0.1:" + ports[0], "http://127.0.0.1:" + ports[1] };
            // WebServerUrl carries the web server's base path, so callers append paths such as
            // /standin/state.
            WebServerUrl = "http://127.0.0.1:" + ports[2] + WebServerStandIn.Server.BasePath;
            // The web server receives both node URLs. The service is given the web server URL, a
            // restore folder and the preview URL on port 4.
            apps = new[]
            {
                SolrStandIn.Server.Start(ports[0], Path.Combine(WorkFolder, "node1")),
                SolrStandIn.Server.Start(ports[1], Path.Combine(WorkFolder, "node2")),
                WebServerStandIn.Server.Start(ports[2], Path.Combine(RepoRoot, "stubs", "WebServerStandIn", "data.json"), IndexServerUrls),
                ContentExtractorStandIn.Server.Start(ports[4]),
                Program.Start(new[]
                {
                    "--urls", "http://127.0.0.1:" + ports[3],
                    "--Registry:Indexgateway:sWebServerURL=" + WebServerUrl,
                    "--Registry:Indexgateway:sRestoreFolder=" + Path.Combine(WorkFolder, "restore"),
                    "--Registry:Indexgateway:sContentPreviewServiceURL=http://127.0.0.1:" + ports[4] + "/genPreview/",
                }),
            };
            // Relative paths such as "/Search" resolve against the service's address.
            Client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + ports[3]) };
        }

        // The listeners stay open until all are bound, so the ports differ.
        private static int[] FreePorts(int count)
        {
            TcpListener[] listeners = Enumerable.Range(0, count).Select(_ => new TcpListener(IPAddress.Loopback, 0)).ToArray();
            foreach (TcpListener listener in listeners) listener.Start();
            int[] ports = listeners.Select(l => ((IPEndPoint)l.LocalEndpoint).Port).ToArray();
            foreach (TcpListener listener in listeners) listener.Stop();
            return ports;
        }

        /// <summary>
        /// Posts the XML body to /{operation}{query} and returns the status and the reply.
        /// </summary>
        public async Task<(int status, string body)> Post(string operationAndQuery, string xml = "")
        {
            // Does not check the status, so tests can assert refusals such as 400.
            HttpResponseMessage resp = await Client.PostAsync(operationAndQuery, new StringContent(xml, Encoding.UTF8, "application/xml"));
            return ((int)resp.StatusCode, await resp.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Posts and returns the root of the XML reply, which must come with status 200.
        /// </summary>
        public async Task<XElement> PostXml(string operationAndQuery, string xml = "")
        {
            var (status, body) = await Post(operationAndQuery, xml);
            Assert.True(status == 200, body);
            return XElement.Parse(body);
        }

        public void Dispose()
        {
            Client.Dispose();
            // Reverse order stops the service before the servers it calls.
            foreach (WebApplication app in apps.Reverse())
            {
                app.StopAsync().Wait();
                app.DisposeAsync().AsTask().Wait();
            }
            // An IOException while deleting the work folder is ignored so that disposal still
            // completes.
            try
            {
                Directory.Delete(WorkFolder, true);
            }
            catch (IOException)
            {
            }
        }
    }

    /// <summary>
    /// xUnit creates one ServiceHost for all classes marked [Collection("service")] and disposes it
    /// after the last of them has run.
    /// </summary>
    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceHost>
    {
    }
}
