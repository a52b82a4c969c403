using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// The service started in-process on a free loopback port, shared by the tests of a collection.
    /// </summary>
    public class ServiceHost : IDisposable
    {
        public readonly WebApplication App;
        public readonly HttpClient Client;

        public ServiceHost()
        {
            App = Program.Start(new[] { "--urls", "http://127.0.0.1:0" });
            string address = App.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            Client = new HttpClient { BaseAddress = new Uri(address) };
        }

        /// <summary>
        /// Posts the XML body to /{operation}{query} and returns the status and the reply's XML root.
        /// </summary>
        public async Task<(int status, string body)> Post(string operationAndQuery, string xml = "")
        {
            HttpResponseMessage resp = await Client.PostAsync(operationAndQuery, new StringContent(xml, Encoding.UTF8, "application/xml"));
            return ((int)resp.StatusCode, await resp.Content.ReadAsStringAsync());
        }

        public async Task<XElement> PostXml(string operationAndQuery, string xml = "")
        {
            var (status, body) = await Post(operationAndQuery, xml);
            Assert.Equal(200, status);
            return XElement.Parse(body);
        }

        public void Dispose()
        {
            Client.Dispose();
            App.StopAsync().Wait();
            App.DisposeAsync().AsTask().Wait();
        }
    }

    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceHost>
    {
    }
}
