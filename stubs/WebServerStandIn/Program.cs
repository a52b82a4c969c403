// Stand-in for the management server's web service and its gateway to the configuration database,
// for development and tests. It answers the routes the service calls from one data file and keeps in
// memory what the service writes to it. It is not the real server.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DM2ContentIndexingMsg;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json.Linq;
using XmlManagedMsg;

namespace WebServerStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 8090;
            string dataFile = Path.Combine(AppContext.BaseDirectory, "data.json");
            var urls = new System.Collections.Generic.List<string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--data") dataFile = args[i + 1];
                else if (args[i] == "--index-server") urls.Add(args[i + 1]);
            }
            Server.Start(port, dataFile, urls.ToArray()).WaitForShutdown();
        }
    }

    public static class Server
    {
        public const string BasePath = "/SearchSvc/CVWebService.svc";

        /// <summary>
        /// Starts the stand-in on 127.0.0.1:port with the data file. When index server URLs are given,
        /// the i-th distinct cIServerURL of the data file is replaced by the i-th URL given.
        /// </summary>
        public static WebApplication Start(int port, string dataFile, params string[] indexServerUrls)
        {
            var builder = WebApplication.CreateBuilder(new[] { "--urls", "http://127.0.0.1:" + port });
            var app = builder.Build();
            var state = new State(dataFile, indexServerUrls);
            RouteGroupBuilder api = app.MapGroup(BasePath);
            api.MapGet("/", () => "OK");
            api.MapPost("/Login", async context =>
            {
                CheckCredentialReq req = XMLDecoder.ReadXml(await Body(context), new CheckCredentialReq());
                string token = state.Login(req.username);
                if (token == null)
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return;
                }
                await Reply(context, new CheckCredentialResp { token = token });
            });
            app.Start();
            return app;
        }

        internal static async Task<string> Body(HttpContext context)
        {
            return await new StreamReader(context.Request.Body, Encoding.UTF8).ReadToEndAsync();
        }

        internal static Task Reply(HttpContext context, object message)
        {
            context.Response.ContentType = "application/xml";
            return context.Response.WriteAsync(XMLEncoder.encode(message));
        }
    }

    /// <summary>
    /// The data file's content and what the service wrote, in memory.
    /// </summary>
    public class State
    {
        public readonly JObject Data;
        private readonly ConcurrentDictionary<string, string> tokens = new ConcurrentDictionary<string, string>();

        public State(string dataFile, string[] indexServerUrls)
        {
            string text = File.ReadAllText(dataFile);
            var original = JObject.Parse(text).SelectTokens("$..cIServerURL").Select(t => (string)t).Distinct().ToList();
            for (int i = 0; i < indexServerUrls.Length && i < original.Count; i++)
            {
                text = text.Replace(original[i], indexServerUrls[i]);
            }
            Data = JObject.Parse(text);
        }

        /// <summary>
        /// A new token for a user the data file knows, or null.
        /// </summary>
        public string Login(string username)
        {
            if (Data["users"]?.Any(u => (string)u == username) != true)
            {
                return null;
            }
            string token = "QSDK " + Guid.NewGuid().ToString("N");
            tokens[token] = username;
            return token;
        }

        public bool IsValidToken(string token)
        {
            return token != null && tokens.ContainsKey(token);
        }
    }
}
