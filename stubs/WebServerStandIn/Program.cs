// Stand-in for the management server's web service and its gateway to the configuration database,
// for development and tests. It answers the routes the service calls from one data file and keeps in
// memory what the service writes to it. It is not the real server.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DM2ContentIndexingMsg;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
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
            WebApplication app = Server.Start(port, dataFile, urls.ToArray());
            Console.WriteLine($"Web-server stand-in on http://127.0.0.1:{port}{Server.BasePath}, data {Path.GetFullPath(dataFile)}");
            app.WaitForShutdown();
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
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            var state = new State(dataFile, indexServerUrls);
            RouteGroupBuilder api = app.MapGroup(BasePath);
            api.MapGet("/", () => "OK");
            api.MapGet("/standin/state", () => Results.Text(state.Snapshot(), "application/json"));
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

            // Unsecured routes (no token needed).
            Map(api, state, "GET", "/dblayer/GetDelimiter", false, (c, b) => state.SubclientText(Query(c, "subclientId"), "delimiter"));
            Map(api, state, "GET", "/dblayer/GetIndexingClientType", false, (c, b) => state.SubclientText(Query(c, "subclientId"), "indexingClientType"));
            Map(api, state, "GET", "/dblayer/GetEnablePermissionCheck", false, (c, b) => state.SubclientText(Query(c, "subclientId"), "enablePermissionCheck"));
            Map(api, state, "POST", "/dblayer/GetCIServer", false, (c, b) => state.GetCIServer(XMLDecoder.ReadXml(b, new CIServerReq())));
            // The uns collection posts name their user in the UserId header.
            Map(api, state, "POST", "/indexing/uns/collection", false, (c, b) => state.CreateCollection(b, UserId(c)));
            Map(api, state, "POST", "/indexing/uns/collection/batch", false, (c, b) => state.CreateCollections(b, UserId(c)));

            // Secured routes (a token the stand-in issued, in Authtoken or Cookie2).
            Map(api, state, "GET", "/IndexingGateway/IsSubclientValid", true, (c, b) => state.SubclientText(Query(c, "subclientId"), "valid"));
            Map(api, state, "GET", "/IndexingGateway/GetSubclientDetails", true, (c, b) => state.SubclientDetails(Query(c, "subclientId")));
            Map(api, state, "GET", "/IndexingGateway/GetGlobalParam", true, (c, b) => state.GetGlobalParam(Query(c, "paramName")));
            Map(api, state, "GET", "/IndexingGateway/GetAllCIServers", true, (c, b) => state.GetAllCIServers());
            Map(api, state, "GET", "/IndexingGateway/SubClient/0/OperationType/3", true, (c, b) => state.GetDataSources());
            Map(api, state, "GET", "/IndexingGateway/GetPlanBasedEnableExactSearch", true, (c, b) => state.GetPlanExactSearch(Query(c, "planId")));
            Map(api, state, "POST", "/IndexingGateway/ExecuteDBHandler", true, (c, b) => state.ExecuteDBHandler(Query(c, "messageId"), XMLDecoder.ReadXml(b, new AppMsg.NameValueMaps())));
            Map(api, state, "POST", "/IndexingGateway/ExecuteAppMgrSP", true, (c, b) => state.ExecuteAppMgrSP(Query(c, "messageId"), b));
            Map(api, state, "POST", "/indexing/getdsroutes", true, (c, b) => state.GetDataSourceRoutes(XMLDecoder.ReadXml(b, new SEGetDataSourceRoutesReq())));
            Map(api, state, "POST", "/indexing/CreateDataSourceRoutes", true, (c, b) => state.CreateDataSourceRoutes(XMLDecoder.ReadXml(b, new SEDataSourceRoutes())));
            Map(api, state, "POST", "/Entities/Action/Fetch", true, (c, b) => state.GetEntityDetails(b));
            Map(api, state, "POST", "/dcube/SyncIndexServerStats/{id}", true, (c, b) => state.SyncIndexServerStats((string)c.Request.RouteValues["id"]));
            app.Start();
            return app;
        }

        /// <summary>
        /// Maps a route whose answer is computed from the request and its body: a string is sent as text,
        /// any other object as its XML. A secured route answers 401 without a token the stand-in issued; a
        /// request the stand-in cannot take answers 400.
        /// </summary>
        private static void Map(RouteGroupBuilder api, State state, string verb, string pattern, bool secured, Func<HttpContext, string, object> answer)
        {
            api.MapMethods(pattern, new[] { verb }, async (HttpContext context) =>
            {
                string token = context.Request.Headers["Authtoken"].FirstOrDefault() ?? context.Request.Headers["Cookie2"].FirstOrDefault();
                if (secured && !state.IsValidToken(token))
                {
                    return Results.Unauthorized();
                }
                try
                {
                    object reply = answer(context, await Body(context));
                    return reply is string text ? Results.Text(text, "text/plain") : Results.Text(XMLEncoder.encode(reply), "application/xml");
                }
                catch (UnauthorizedAccessException)
                {
                    return Results.Unauthorized();
                }
                catch (Exception e) when (e is BadRequestException || e is InvalidOperationException || e is System.Xml.XmlException || e is FormatException)
                {
                    return Results.BadRequest(e.Message);
                }
            });
        }

        private static string UserId(HttpContext context)
        {
            return context.Request.Headers["UserId"].FirstOrDefault() ?? throw new UnauthorizedAccessException("UserId header is missing");
        }

        private static string Query(HttpContext context, string name)
        {
            return context.Request.Query[name].FirstOrDefault();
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
}
