// Stand-in for the management server's configuration database: the data file's content, the answers
// computed from it for each route, and what the service wrote (kept in memory). It is not the real server.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AppMsg;
using CvEntitiesMsg;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;
using XmlManagedMsg;

namespace WebServerStandIn
{
    /// <summary>
    /// A request the stand-in cannot take (answered 400).
    /// </summary>
    public class BadRequestException : Exception
    {
        public BadRequestException(string message) : base(message) { }
    }

    /// <summary>
    /// The data file's content and what the service wrote, in memory. Answers are computed under one lock.
    /// </summary>
    public class State
    {
        public readonly JObject Data;
        /// <summary>
        /// What the service wrote: logins, uns collections, ExecuteDBHandler and ExecuteAppMgrSP writes,
        /// statistics syncs. The routes written live in Data["routes"].
        /// </summary>
        public readonly JObject Written = new JObject
        {
            ["logins"] = 0, ["collections"] = new JArray(), ["scalingResults"] = new JArray(),
            ["appMgrWrites"] = new JArray(), ["statsSyncs"] = new JArray(),
        };
        private readonly ConcurrentDictionary<string, string> tokens = new ConcurrentDictionary<string, string>();
        private readonly object sync = new object();

        public State(string dataFile, string[] indexServerUrls)
        {
            string text = File.ReadAllText(dataFile);
            var original = JObject.Parse(text).SelectTokens("$..cIServerURL").Select(t => (string)t).Distinct().ToList();
            for (int i = 0; i < indexServerUrls.Length && i < original.Count; i++)
            {
                text = text.Replace(original[i], indexServerUrls[i]);
            }
            Data = JObject.Parse(text);
            foreach (JToken server in Data["indexServers"])
            {
                var url = new Uri((string)server["cIServerURL"]);
                server["hostName"] = url.Host;
                server["basePort"] = url.Port;
            }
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
            lock (sync) Written["logins"] = (int)Written["logins"] + 1;
            return token;
        }

        public bool IsValidToken(string token)
        {
            return token != null && tokens.ContainsKey(token);
        }

        public string Snapshot()
        {
            lock (sync) return new JObject(Written.Properties()) { ["routes"] = Data["routes"] }.ToString();
        }

        private JToken Subclient(string subclientId)
        {
            return Data["subclients"].FirstOrDefault(s => (string)s["subclientId"] == subclientId);
        }

        private JToken Node(int clientId)
        {
            return Data["indexServers"].FirstOrDefault(s => (int)s["clientId"] == clientId)
                ?? throw new BadRequestException($"No index server with client id [{clientId}]");
        }

        // ---- dblayer and IndexingGateway lookups ----

        /// <summary>
        /// The subclient's field as text, or "" for an unknown subclient (the caller then keeps its default).
        /// </summary>
        public string SubclientText(string subclientId, string field)
        {
            JToken value = Subclient(subclientId)?[field];
            return value == null ? "" : value.Type == JTokenType.Boolean ? ((bool)value ? "true" : "false") : (string)value;
        }

        public object SubclientDetails(string subclientId)
        {
            return (object)Subclient(subclientId)?.ToObject<SubClientDetails>() ?? "";
        }

        /// <summary>
        /// The index servers holding the subclient's collections, each naming its collection. Role and core
        /// type are taken as sent: each subclient has one collection per node.
        /// </summary>
        public CIServers GetCIServer(CIServerReq req)
        {
            JToken subclient = Subclient(req.subclientId.ToString());
            return new CIServers
            {
                listOfCIServer = subclient?["collections"].Select(c =>
                {
                    CIServer server = Node((int)c["node"]).ToObject<CIServer>();
                    server.collectionName = (string)c["collectionName"];
                    return server;
                }).ToList() ?? new List<CIServer>()
            };
        }

        public CIServers GetAllCIServers()
        {
            return new CIServers { listOfCIServer = Data["indexServers"].Select(s => s.ToObject<CIServer>()).ToList() };
        }

        public string GetGlobalParam(string name)
        {
            return (string)Data["globalParams"]?[name ?? ""] ?? "";
        }
    }
}
