// Stand-in for the management server's configuration database: the data file's content, the answers
// computed from it for each route, and what the service wrote (kept in memory). It is not the real server.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using AppMsg;
using CvEntitiesMsg;
using DM2ContentIndexingMsg;
using IdaMsg;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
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
   
        public DataSourceDetailsInfoList GetDataSources()
        {
            return new DataSourceDetailsInfoList
            {
                islistofDataSourceDetailsInfoSet = true,
                listofDataSourceDetailsInfo = Data["dataSources"].Select(d =>
                {
                    JObject info = (JObject)Node((int)Subclient((string)d["AppId"])["collections"][0]["node"]).DeepClone();
                    info.Merge(d);
                    return info.ToObject<DataSourceDetailsInfo>();
                }).ToList()
            };
        }

        /// <summary>
        /// 1 when the plan enables exact search, 0 when not, "" for an unknown plan.
        /// </summary>
        public string GetPlanExactSearch(string planId)
        {
            JToken plan = Data["plans"].FirstOrDefault(p => (string)p["planId"] == planId);
            return plan == null ? "" : (bool)plan["enableExactSearch"] ? "1" : "0";
        }

        // ---- uns collections and entities (the messages are passed on by the service as they are) ----

        /// <summary>
        /// Records the collection the request element names (collectionName, cloudId, and whatever else it
        /// holds) and answers the request's elements with the new collectionId, or an error when the name is
        /// missing or taken or the cloud is unknown.
        /// </summary>
        private List<XElement> CreateCollection(XElement req, string userId, out Error error)
        {
            string name = (string)req.Element("collectionName");
            string cloudId = (string)req.Element("cloudId");
            var reply = req.Elements().Select(e => new XElement(e)).ToList();
            error = new Error();
            bool taken = Data.SelectTokens("$..collectionName").Concat(Data.SelectTokens("$.cores..coreName"))
                .Concat(Written["collections"].Select(c => c["collectionName"])).Any(n => string.Equals((string)n, name, StringComparison.OrdinalIgnoreCase));
            if (string.IsNullOrWhiteSpace(name) || taken || !Data["indexServers"].Any(s => (string)s["cloudID"] == cloudId))
            {
                error.errorCode = 12601;
                error.errLogMessage = string.IsNullOrWhiteSpace(name) ? "Collection name is missing" : taken ? $"Collection [{name}] already exists" : $"Cloud [{cloudId}] does not exist";
                return reply;
            }
            int id = ((JArray)Written["collections"]).Count + 1;
            ((JArray)Written["collections"]).Add(new JObject { ["collectionId"] = id, ["collectionName"] = name, ["cloudId"] = cloudId, ["userId"] = userId, ["request"] = req.ToString(SaveOptions.DisableFormatting) });
            reply.Add(new XElement("collectionId", id));
            return reply;
        }

        public CloudCollectionResp CreateCollection(string body, string userId)
        {
            lock (sync)
            {
                var resp = new CloudCollectionResp();
                resp.anyElements = Xml(CreateCollection(XElement.Parse(body), userId, out resp.error));
                return resp;
            }
        }

        /// <summary>
        /// Each "collections" element of the request is created as CreateCollection does; the reply lists them
        /// in the same order, and its error is the first failure.
        /// </summary>
        public CloudCollectionBulkResp CreateCollections(string body, string userId)
        {
            List<XElement> collections = XElement.Parse(body).Elements("collections").ToList();
            if (collections.Count == 0)
            {
                throw new BadRequestException("No collections given");
            }
            lock (sync)
            {
                var resp = new CloudCollectionBulkResp { error = new Error() };
                resp.anyElements = Xml(collections.Select(c =>
                {
                    var reply = new XElement("collections", CreateCollection(c, userId, out Error error));
                    if (error.errorCode != 0)
                    {
                        reply.Add(new XElement("error", XElement.Parse(XMLEncoder.encode(error)).Elements()));
                        resp.error = resp.error.errorCode == 0 ? error : resp.error;
                    }
                    return reply;
                }).ToList());
                return resp;
            }
        }

        /// <summary>
        /// The entities the request lists by entityIds (all when none is listed), each with the fields of the
        /// data file; an unknown id is named in the reply's error.
        /// </summary>
        public EntityDetailsResp GetEntityDetails(string body)
        {
            var ids = XElement.Parse(body).Elements("entityIds").Select(e => e.Value.Trim()).ToList();
            var reply = Data["entities"].Where(e => ids.Count == 0 || ids.Contains((string)e["entityId"]))
                .Select(e => new XElement("entityDetails", ((JObject)e).Properties().Select(p => new XElement(p.Name, (string)p.Value)))).ToList();
            var unknown = ids.Where(id => !Data["entities"].Any(e => (string)e["entityId"] == id)).ToList();
            if (unknown.Count > 0)
            {
                reply.Add(new XElement("error", new XElement("errorCode", 1001), new XElement("errLogMessage", $"Entities [{string.Join(",", unknown)}] do not exist")));
            }
            return new EntityDetailsResp { anyElements = Xml(reply) };
        }

        private static XmlElement[] Xml(IEnumerable<XElement> elements)
        {
            var document = new XmlDocument();
            return elements.Select(e => (XmlElement)document.ReadNode(e.CreateReader())).ToArray();
        }

        // ---- data-source routes ----

        private SEDataSourceRouteEntry RouteEntry(JToken entry)
        {
            JToken node = Node((int)entry["node"]);
            return new SEDataSourceRouteEntry
            {
                coreName = (string)entry["coreName"],
                attribute = (int?)entry["attribute"] ?? 0,
                routeNode = new SEDataSourceRouteNode { clientEntity = node.ToObject<ClientEntity>(), portNumber = (int)node["basePort"] }
            };
        }

        /// <summary>
        /// The routes of the requested cores (on the named client, when one is named) or of the requested
        /// federated data sources, grouped by federated data source; what is not found is left out.
        /// </summary>
        public SEGetDataSourceRoutesResp GetDataSourceRoutes(SEGetDataSourceRoutesReq req)
        {
            if (!(req.coreNames?.Count > 0) && !(req.federatedDataSourceIds?.Count > 0))
            {
                return new SEGetDataSourceRoutesResp { error = new Error { errorCode = 1001, errLogMessage = "No core names or federated data source ids given" } };
            }
            string clientName = req.clientEntity?.clientName;
            lock (sync)
            {
                return new SEGetDataSourceRoutesResp
                {
                    routes = new SEDataSourceRoutes
                    {
                        routes = Data["routes"].Select(fds => new SEDataSourceRoutesFDS
                        {
                            federatedDataSourceId = (int)fds["federatedDataSourceId"],
                            entries = fds["entries"].Where(e => req.coreNames?.Count > 0
                                ? req.coreNames.Contains((string)e["coreName"]) && (string.IsNullOrEmpty(clientName) || (string)Node((int)e["node"])["clientName"] == clientName)
                                : req.federatedDataSourceIds.Contains((int)fds["federatedDataSourceId"])).Select(RouteEntry).ToList()
                        }).Where(fds => fds.entries.Count > 0).ToList()
                    }
                };
            }
        }

        /// <summary>
        /// Stores each route entry (attribute and node) under its federated data source, adding what is new;
        /// answers one name/value per federated data source written (none when the request holds none).
        /// </summary>
        public NameValueMaps CreateDataSourceRoutes(SEDataSourceRoutes routes)
        {
            var written = new NameValueMaps { nameValues = new List<NameValueMap>() };
            lock (sync)
            {
                foreach (SEDataSourceRoutesFDS fds in routes.routes ?? new List<SEDataSourceRoutesFDS>())
                {
                    JToken stored = Data["routes"].FirstOrDefault(r => (int)r["federatedDataSourceId"] == fds.federatedDataSourceId);
                    if (stored == null)
                    {
                        ((JArray)Data["routes"]).Add(stored = new JObject { ["federatedDataSourceId"] = fds.federatedDataSourceId, ["entries"] = new JArray() });
                    }
                    foreach (SEDataSourceRouteEntry entry in fds.entries ?? new List<SEDataSourceRouteEntry>())
                    {
                        JToken node = Data["indexServers"].FirstOrDefault(s => (int)s["clientId"] == entry.routeNode?.clientEntity?.clientId
                            || ((string)s["hostName"] == entry.routeNode?.clientEntity?.hostName && (int)s["basePort"] == entry.routeNode?.portNumber))
                            ?? throw new BadRequestException($"No index server for the route of core [{entry.coreName}]");
                        JToken e = stored["entries"].FirstOrDefault(x => (string)x["coreName"] == entry.coreName);
                        if (e == null)
                        {
                            ((JArray)stored["entries"]).Add(e = new JObject { ["coreName"] = entry.coreName });
                        }
                        e["attribute"] = entry.attribute;
                        e["node"] = node["clientId"];
                    }
                    written.AddValue("federatedDataSourceId", fds.federatedDataSourceId);
                }
            }
            return written;
        }

        // ---- IndexingGateway/ExecuteDBHandler, ExecuteAppMgrSP, dcube ----

        private static List<string> Values(NameValueMaps input, string name)
        {
            return input.nameValues?.Where(nv => string.Equals(nv.name, name, StringComparison.OrdinalIgnoreCase)).Select(nv => nv.value).ToList() ?? new List<string>();
        }

        private static NameValueMaps Row(params (string name, object value)[] values)
        {
            var row = new NameValueMaps();
            foreach (var (name, value) in values)
            {
                row.AddValue(name, value);
            }
            return row;
        }

        /// <summary>
        /// Messages (DbHelper.DbMessageId): 1 the last active preview path of each SMTP of the subclient,
        /// 2 the preview paths of the mailboxes (MailboxGuids) with the preview status asked, 4 the information
        /// of the cores named in the cloud, 5 the scaling job result (recorded).
        /// </summary>
        public NameValueMapsList ExecuteDBHandler(string messageId, NameValueMaps input)
        {
            var rows = new List<NameValueMaps>();
            string subclientId = input.GetValue<string>("SubclientId");
            Func<JToken, NameValueMaps> previewRow = p => Row(("SMTP", (string)p["smtp"]), ("USER_GUID", (string)p["userGuid"]),
                ("PreviewStatus", (string)p["status"] ?? "active"), ("previewPath", XMLEncoder.encode(new FilePath { path = Path.Combine(Path.GetTempPath(), (string)p["path"]) })));
            var previews = Data["previewPaths"].Where(p => subclientId == null || (string)p["subclientId"] == subclientId);
            switch (messageId)
            {
                case "1":
                    var smtps = Values(input, "SMTPs");
                    rows.AddRange(previews.Where(p => ((string)p["status"] ?? "active") == "active" && smtps.Contains((string)p["smtp"], StringComparer.OrdinalIgnoreCase))
                        .GroupBy(p => ((string)p["smtp"]).ToLowerInvariant()).Select(g => previewRow(g.Last())));
                    break;
                case "2":
                    var guids = Values(input, "MailboxGuids");
                    string status = input.GetValue<string>("PreviewStatus");
                    rows.AddRange(previews.Where(p => (guids.Count == 0 || guids.Contains((string)p["userGuid"], StringComparer.OrdinalIgnoreCase))
                        && (status == null || ((string)p["status"] ?? "active") == status)).Select(previewRow));
                    break;
                case "4":
                    var names = Values(input, "CoreNames");
                    string cloudId = input.GetValue<string>("CloudId");
                    var cores = new GetCollectionsResp
                    {
                        error = names.Count == 0 ? new Error { errorCode = 1001, errLogMessage = "No core names given" } : null,
                        collections = Data["cores"].Where(c => names.Contains((string)c["coreName"]) && (string)c["cloudId"] == cloudId).Select(c => c.ToObject<SECollectionInfo>()).ToList()
                    };
                    rows.Add(Row(("CoresInfo", XMLEncoder.encode(cores))));
                    break;
                case "5":
                    ScaleIndexReq result = XMLDecoder.ReadXml(input.GetValue<string>("IndexScalingJobResult"), new ScaleIndexReq());
                    lock (sync) ((JArray)Written["scalingResults"]).Add(JObject.FromObject(result, JsonSerializer.Create(new JsonSerializerSettings { Converters = { new StringEnumConverter() } })));
                    rows.Add(Row(("IndexScalingJobUpdateOutput", XMLEncoder.encode(new Error()))));
                    break;
                default:
                    throw new BadRequestException($"Unknown message id [{messageId}]");
            }
            return new NameValueMapsList { nameValueMaps = rows };
        }

        /// <summary>
        /// Records what was written (e.g. index statistics) under its message id.
        /// </summary>
        public GenericResp ExecuteAppMgrSP(string messageId, string body)
        {
            string request = XElement.Parse(body).ToString(SaveOptions.DisableFormatting);
            lock (sync) ((JArray)Written["appMgrWrites"]).Add(new JObject { ["messageId"] = messageId, ["request"] = request });
            return new GenericResp();
        }

        public Error SyncIndexServerStats(string indexServerClientId)
        {
            lock (sync) ((JArray)Written["statsSyncs"]).Add(indexServerClientId);
            return new Error();
        }
    }
}
