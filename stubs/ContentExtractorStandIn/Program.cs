// Stand-in for the content extractor service, for development and tests. GET
// /messagequeue/DoAnalysis?CEConfigParams=<json> extracts the text of the local file localFilePath
// into outputFilePath/<name>_searchText.txt when previewGenType asks for text (bit 1) and answers
// as the extractor does: a JSON array of objects whose members each hold a "set" value. Only text
// files are read; a file that is missing or not text answers an error code. It is not the real
// service: it makes no previews and extracts no entities.
using System;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json.Linq;

namespace ContentExtractorStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 1 && args[0] == "--port" ? int.Parse(args[1]) : 8091;
            Server.Start(port).WaitForShutdown();
        }
    }

    public static class Server
    {
        private const string SUCCESS = "10000";
        private const string FILE_NOT_FOUND = "10002";
        private const string NOT_TEXT = "10015";

        /// <summary>
        /// Starts the stand-in on 127.0.0.1:port.
        /// </summary>
        public static WebApplication Start(int port)
        {
            var builder = WebApplication.CreateBuilder(new[] { "--urls", "http://127.0.0.1:" + port });
            var app = builder.Build();
            app.MapGet("/messagequeue/DoAnalysis", (HttpContext context) => DoAnalysis(JObject.Parse(context.Request.Query["CEConfigParams"])).ToString());
            app.Start();
            return app;
        }

        private static JArray DoAnalysis(JObject config)
        {
            string input = (string)config["localFilePath"];
            JObject reply = new JObject();
            if (!File.Exists(input))
            {
                return Error(reply, FILE_NOT_FOUND, "File not found: " + input);
            }
            if ((((ulong?)config["previewGenType"] ?? 0) & 1) != 0)
            {
                byte[] content = File.ReadAllBytes(input);
                if (content.Contains((byte)0))
                {
                    return Error(reply, NOT_TEXT, "Not a text file: " + input);
                }
                string output = (string)config["outputFilePath"];
                Directory.CreateDirectory(output);
                output = Path.Combine(output, Path.GetFileNameWithoutExtension(input) + "_searchText.txt");
                File.WriteAllText(output, new UTF8Encoding(false).GetString(content).TrimStart('\uFEFF'));
                reply["SearchTextFilePath"] = Set(output);
            }
            reply["ErrorCode"] = Set(SUCCESS);
            return new JArray(reply);
        }

        private static JArray Error(JObject reply, string code, string message)
        {
            reply["ErrorCode"] = Set(code);
            reply["ErrorMessage"] = Set(message);
            return new JArray(reply);
        }

        private static JObject Set(string value)
        {
            return new JObject { ["set"] = new JArray(value) };
        }
    }
}
