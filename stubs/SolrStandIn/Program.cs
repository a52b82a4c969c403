// Stand-in for the Solr index server (and its admin plug-ins) used in development/tests.
// HTTP side: the standard select/update API, the collection servlet, routes and commit points.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Linq;
using Lucene.Net.QueryParsers.Classic;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolrStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 8983;
            string data = Path.Combine(Path.GetTempPath(), "solr-standin");
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
                else if (args[i] == "--data") data = args[++i];
            }
            WebApplication app = Server.Start(port, data);
            Console.WriteLine($"Solr stand-in on http://127.0.0.1:{port}/solr, data in {Path.GetFullPath(data)}");
            app.WaitForShutdown();
        }
    }

    public static class Server
    {
        public static WebApplication Start(int port, string dataDir)
        {
            var node = new Node(dataDir, new[] { "BODY" });
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(o => { o.Listen(IPAddress.Loopback, port); o.Limits.MaxRequestBodySize = null; });
            builder.Services.AddSingleton(sp => node); // disposed with the app
            WebApplication app = builder.Build();
            app.Services.GetRequiredService<Node>();
            app.Lifetime.ApplicationStopping.Register(node.Dispose);

            app.MapGet("/solr/rest/ping", () => Json(new JObject { ["status"] = "OK" }));
            app.MapPost("/solr/api/admin/cvroutes/update", async (HttpContext ctx) =>
            {
                node.Routes = await Body(ctx);
                return Json(new JObject { ["errorCode"] = 0, ["errorMsg"] = "", ["response"] = "true" });
            });
            app.MapGet("/solr/api/admin/cvroutes", () => Results.Text(node.Routes, "application/xml"));
            app.MapGet("/solr/servlets/collection", (HttpContext ctx) => Collection(node, ctx.Request.Query));
            app.MapPost("/solr/api/admin/backup/startcommit", (HttpRequest req) => Backup(node, req, true));
            app.MapPost("/solr/api/admin/backup/complete", (HttpRequest req) => Backup(node, req, false));
            app.MapGet("/solr/{core}/select", (HttpContext ctx, string core) => Handle(ctx, false, p => node.Get(core).Select(p)));
            app.MapPost("/solr/{core}/update", async (HttpContext ctx, string core) =>
            {
                string body = await Body(ctx);
                return Handle(ctx, true, p =>
                {
                    // Only a commit parameter of exactly "true" triggers a commit in this stub;
                    // other update parameters such as softCommit or commitWithin are ignored,
                    // unlike Solr's update handler, which honours them.
                    node.Get(core).Update(Core.ReadBody(body), p.Any(kv => kv.Key == "commit" && kv.Value == "true"));
                    return new JObject();
                });
            });
            app.Start();
            return app;
        }

        static IResult Json(JToken o, int status = 200) => Results.Text(o.ToString(Formatting.None), "application/json; charset=utf-8", null, status);

        static async Task<string> Body(HttpContext ctx)
        {
            using var r = new StreamReader(ctx.Request.Body);
            return await r.ReadToEndAsync();
        }

        // Runs a select/update; wraps the result with Solr's responseHeader or error shape.
        static IResult Handle(HttpContext ctx, bool update, Func<List<KeyValuePair<string, string>>, JObject> run)
        {
            var sw = Stopwatch.StartNew();
            var p = ctx.Request.Query.SelectMany(kv => kv.Value.Select(v => new KeyValuePair<string, string>(kv.Key, v))).ToList();
            int status = 0;
            string msg = null;
            JObject result = null;
            try { result = run(p); }
            catch (Exception e) when (e is ParseException || e is BadRequestException || e is JsonException || e is FormatException || e is ArgumentException)
            { status = 400; msg = e.Message; }
            catch (Exception e) { status = 500; msg = e.Message; }
            var header = new JObject { ["status"] = status, ["QTime"] = (int)sw.ElapsedMilliseconds };
            if (status != 0)
                return Json(new JObject { ["responseHeader"] = header, ["error"] = new JObject { ["msg"] = msg, ["code"] = status } }, status);
            if (!update)
                header["params"] = new JObject(p.GroupBy(kv => kv.Key).Select(g => new JProperty(g.Key,
                    g.Count() == 1 ? (JToken)g.First().Value : new JArray(g.Select(kv => kv.Value)))));
            var reply = new JObject { ["responseHeader"] = header };
            reply.Merge(result);
            // Replies are always JSON in this stub, whatever the request asks; Solr picks the
            // response format from the wt parameter, so wt=xml there gives an XML reply.
            return Json(reply);
        }

        static IResult Collection(Node node, IQueryCollection q)
        {
            string type = q["type"], name = q["corename"], error = "";
            try
            {
                if (string.IsNullOrEmpty(name)) error = "corename is missing";
                else if ("CREATECORE".Equals(type, StringComparison.OrdinalIgnoreCase)) node.Get(name);
                else if ("DELETECORE".Equals(type, StringComparison.OrdinalIgnoreCase))
                {
                    if (!node.Delete(name, !"false".Equals(q["deleteDataDir"], StringComparison.OrdinalIgnoreCase)))
                        error = $"Core [{name}] does not exist";
                }
                else error = $"Unknown request type [{type}]";
            }
            catch (Exception e) { error = e.Message; }
            return Json(new JObject { ["errorObj"] = new JObject { ["errorCode"] = error.Length == 0 ? 0 : 1, ["errorMessage"] = error } });
        }

        static XElement Err(string name, int code, string msg) => new XElement(name, new XElement("errorCode", code), new XElement("errorMessage", msg));

        // startcommit holds the current commit of each core named in the body; complete releases them.
        static async Task<IResult> Backup(Node node, HttpRequest req, bool start)
        {
            string body = await Body(req.HttpContext);
            List<string> names;
            try
            {
                names = XDocument.Parse(body).Descendants().Where(e => e.Name.LocalName == "coreName")
                    .Select(e => e.Value.Trim()).Where(n => n.Length > 0).Distinct().ToList();
            }
            catch (Exception) { names = new List<string>(); }
            var files = names.Select(n =>
            {
                string err = null;
                try
                {
                    if (!node.Exists(n)) err = $"Core [{n}] does not exist on this node";
                    else if (start) node.Get(n).TakeCommitPoint();
                    else node.Get(n).ReleaseCommitPoints();
                }
                catch (Exception e) { err = e.Message; }
                return new XElement("SolrIndexFileInfo", new XElement("coreName", n), Err("status", err == null ? 0 : 1, err ?? ""));
            }).ToList();
            var reply = new XElement("SolrIndexBackup",
                names.Count == 0 ? Err("error", -1, "No core given in the request") : Err("error", 0, ""),
                new XElement("indexFileList", files.Count == 0 ? "" : files));
            return Results.Text(reply.ToString(SaveOptions.DisableFormatting), "application/xml");
        }
    }
}
