// Stand-in for the cluster's web admin backend (another server): an HTTP server on 127.0.0.1
// that takes POST /api/<action> with the action's arguments as a JSON object and answers
// {"code": 0[, "data"]} or {"code", "detail"}. It keeps, in memory, the dist settings, horns and
// horn tasks, mails, role names and fake money, white/black lists and role-analysis exports it
// is sent, and answers from them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Stubs
{
    public sealed class WebAdminService : IDisposable
    {
        public const int BadArgs = 4006;
        public const int NotFound = 2101;
        public const int NameMismatch = 2102;
        public const int Failed = 1008;

        private sealed class Error : Exception
        {
            public readonly int Code;
            public readonly JsonNode Detail;

            public Error(int code, JsonNode detail) : base(detail?.ToJsonString())
            {
                this.Code = code;
                this.Detail = detail;
            }
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Func<JsonObject, JsonNode>> actions;

        private readonly Dictionary<int, JsonObject> dists = new Dictionary<int, JsonObject>();
        private readonly JsonObject battlePriority = new JsonObject();
        private readonly List<JsonObject> horns = new List<JsonObject>();
        private readonly Dictionary<long, JsonObject> hornTasks = new Dictionary<long, JsonObject>();
        private readonly List<JsonObject> mails = new List<JsonObject>();
        private readonly Dictionary<string, JsonObject> roles = new Dictionary<string, JsonObject>();
        private readonly Dictionary<string, string> names = new Dictionary<string, string>();
        private readonly List<JsonObject> orders = new List<JsonObject>();
        private readonly Dictionary<string, Dictionary<string, JsonObject>> lists = new Dictionary<string, Dictionary<string, JsonObject>>();
        private readonly Dictionary<string, JsonObject> exports = new Dictionary<string, JsonObject>();
        private int battlePriorityAging;
        private long nextId;

        public WebAdminService(int port)
        {
            this.Port = port;
            this.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            this.actions = new Dictionary<string, Func<JsonObject, JsonNode>>
            {
                ["SetEnableDist"] = a => this.SetDist(One(a, "dist"), "active", a["active"]),
                ["SetEnableDistBatch"] = a => this.SetDist(Many(a, "list"), "active", a["active"]),
                ["SetMaxRegister"] = a => this.SetDist(One(a, "dist"), "maxRegister", a["num"]),
                ["SetMaxRegisterBatch"] = a => this.SetDist(Many(a, "list"), "maxRegister", a["num"]),
                ["SetDistPriority"] = a => this.SetDist(One(a, "dist"), "priority", a["value"]),
                ["SetDistPriorityBatch"] = a => this.SetDist(Many(a, "list"), "priority", a["value"]),
                ["SetBattlePriority"] = a =>
                {
                    this.battlePriority[Int(a, "type").ToString()] = Int(a, "priority");
                    return this.battlePriority.DeepClone();
                },
                ["SetBattlePriorityAging"] = a =>
                {
                    this.battlePriorityAging = Int(a, "second");
                    return this.battlePriorityAging;
                },
                ["SendHornDistBatch"] = a => this.Add(this.horns, a, "content"),
                ["AddHornTask"] = a =>
                {
                    if (Int(a, "interval") <= 0 || Int(a, "limit") <= 0)
                    {
                        throw new Error(BadArgs, "interval and limit must be positive");
                    }
                    JsonObject task = Record(a, ++this.nextId, "content");
                    this.hornTasks.Add(this.nextId, task);
                    return task.DeepClone();
                },
                ["DelHornTask"] = a => this.hornTasks.Remove((long)a["id"], out JsonObject task) ? task : throw new Error(NotFound, "horn task " + a["id"]),
                ["SendMailRoleConfig"] = a => this.RoleMail(a, One(a, "role"), "id"),
                ["SendMailRoleConfigBatch"] = a => this.RoleMail(a, Many(a, "list"), "id"),
                ["SendMailRoleMessage"] = a => this.RoleMail(a, One(a, "role"), "title"),
                ["SendMailRoleMessageBatch"] = a => this.RoleMail(a, Many(a, "list"), "title"),
                ["SendMailRoleAttach"] = a => this.RoleMail(a, One(a, "role"), "title", "attach"),
                ["SendMailRoleAttachBatch"] = a => this.RoleMail(a, Many(a, "list"), "title", "attach"),
                ["SendMailDistConfig"] = a => this.Add(this.mails, a, "dist", "id"),
                ["SendMailDistConfigBatch"] = a => this.Add(this.mails, a, "list", "id"),
                ["SendMailDistMessage"] = a => this.Add(this.mails, a, "dist", "title"),
                ["SendMailDistMessageBatch"] = a => this.Add(this.mails, a, "title"),
                ["SendMailDistAttach"] = a => this.Add(this.mails, a, "dist", "title", "attach"),
                ["SendMailDistAttachBatch"] = a => this.Add(this.mails, a, "title", "attach"),
                ["SetRoleName"] = a =>
                {
                    string role = Text(a, "role");
                    JsonObject record = this.Role(role, true);
                    if (record["name"] != null)
                    {
                        this.names.Remove((string)record["name"]);
                    }
                    record["name"] = Text(a, "name");
                    record["dist"] = Int(a, "dist");
                    this.names[Text(a, "name")] = role;
                    return record.DeepClone();
                },
                ["GetRoleName"] = a => this.Role(Text(a, "role"), false)["name"]?.DeepClone(),
                ["GetRoleNameBatch"] = a =>
                {
                    var result = new JsonObject();
                    foreach (string role in Many(a, "list").Where(r => this.roles.ContainsKey(r)))
                    {
                        result[role] = this.roles[role]["name"]?.DeepClone();
                    }
                    return result;
                },
                ["GetRoleGuid"] = a => this.GuidOf(a),
                ["GetRoleFile"] = a => this.RoleFile(Text(a, "role")),
                ["GetRoleFileByName"] = a => this.RoleFile(this.GuidOf(a)),
                ["SendFakeMoney"] = a => this.FakeMoney(a),
                ["SendFakeMoneyBatch"] = a =>
                {
                    var failed = new JsonObject();
                    foreach (JsonObject item in (a["list"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                    {
                        try
                        {
                            this.FakeMoney(item);
                        }
                        catch (Error e)
                        {
                            failed[(string)item["role"] ?? ""] = new JsonObject { ["code"] = e.Code, ["detail"] = e.Detail?.DeepClone() };
                        }
                    }
                    return failed.Count > 0 ? throw new Error(Failed, failed) : null;
                },
                ["GetWhiteUserList"] = a => new JsonArray(this.List("WhiteUser").Values.Select(v => (JsonNode)v.DeepClone()).ToArray()),
                ["StartRoleAnalysisExport"] = a =>
                {
                    string id = Text(a, "requestId");
                    if (this.exports.ContainsKey(id))
                    {
                        throw new Error(BadArgs, "request " + id + " exists");
                    }
                    JsonObject export = Record(a, 0, "roles");
                    export.Remove("id");
                    export["state"] = "running";
                    export["files"] = new JsonObject();
                    this.exports.Add(id, export);
                    return Status(export);
                },
                ["GetRoleAnalysisExportStatus"] = a => this.Export(a, null, e => this.Step(e)),
                ["CancelRoleAnalysisExport"] = a => this.Export(a, "running", e => e["state"] = "cancelled"),
                ["ResumeRoleAnalysisExport"] = a => this.Export(a, "cancelled", e => e["state"] = "running"),
                ["GetRoleAnalysisCapabilities"] = a => new JsonObject
                {
                    ["actions"] = new JsonArray(this.actions.Keys.OrderBy(k => k, StringComparer.Ordinal).Select(k => (JsonNode)k).ToArray()),
                    ["maxWorkers"] = 8,
                },
                ["GetRoleAnalysisOrderPage"] = a => this.OrderPage(a),
                ["GetRoleAnalysisRankTop"] = a => this.RankTop(a),
            };
            foreach (string list in new[] { "WhiteUser", "BlackUser", "BlackChat", "BlackUserByRole" })
            {
                string key = list == "BlackUserByRole" ? "role" : "account";
                this.actions["Add" + list] = a => this.AddTo(list, key, Text(a, key), a);
                // ToList first: Last() of a Select over an array would add only the last entry.
                this.actions["Add" + list + "Batch"] = a => Many(a, "list").Select(k => this.AddTo(list, key, k, a)).ToList().Last();
                this.actions["Del" + list] = a => this.List(list).Remove(Text(a, key), out JsonObject entry) ? entry : throw new Error(NotFound, list + " " + a[key]);
                this.actions["Del" + list + "Batch"] = a => new JsonArray(Many(a, "list").Where(k => this.List(list).Remove(k)).Select(k => (JsonNode)k).ToArray());
            }
        }

        public int Port { get; }

        public void Start()
        {
            this.listener.Start();
            Task.Run(this.AcceptLoop);
        }

        public void Dispose()
        {
            this.listener.Close();
        }

        private async Task AcceptLoop()
        {
            while (this.listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await this.listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return;
                }
                this.Handle(context);
            }
        }

        private void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            string action = path.StartsWith("/api/") ? path.Substring(5) : null;
            JsonObject reply;
            try
            {
                if (action == null || !this.actions.TryGetValue(action, out Func<JsonObject, JsonNode> handler))
                {
                    throw new Error(BadArgs, "unknown action " + path);
                }
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                JsonObject args = JsonNode.Parse(body.Length == 0 ? "{}" : body) as JsonObject ?? throw new Error(BadArgs, "arguments must be an object");
                JsonNode data = handler(args);
                reply = new JsonObject { ["code"] = 0 };
                if (data != null)
                {
                    reply["data"] = data.Parent == null ? data : data.DeepClone();
                }
            }
            catch (Error e)
            {
                reply = new JsonObject { ["code"] = e.Code, ["detail"] = e.Detail?.DeepClone() };
            }
            catch (Exception e) when (e is InvalidOperationException || e is FormatException || e is System.Text.Json.JsonException || e is NullReferenceException)
            {
                reply = new JsonObject { ["code"] = BadArgs, ["detail"] = e.Message };
            }
            byte[] bytes = Encoding.UTF8.GetBytes(reply.ToJsonString());
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static string Text(JsonObject args, string key)
        {
            string text = (string)args[key];
            return string.IsNullOrEmpty(text) ? throw new Error(BadArgs, key + " is empty") : text;
        }

        private static int Int(JsonObject args, string key)
        {
            return args[key] == null ? throw new Error(BadArgs, key + " is missing") : (int)args[key];
        }

        private static string[] One(JsonObject args, string key)
        {
            return new[] { args[key]?.ToString() ?? throw new Error(BadArgs, key + " is missing") };
        }

        /// <summary>
        /// The targets of a batch; an empty list is refused.
        /// </summary>
        private static string[] Many(JsonObject args, string key)
        {
            string[] list = (args[key] as JsonArray)?.Select(v => v.ToString()).ToArray();
            return list == null || list.Length == 0 ? throw new Error(BadArgs, key + " is empty") : list;
        }

        /// <summary>
        /// A copy of the arguments with an id and the time they came; each required one must be
        /// there, not empty.
        /// </summary>
        private static JsonObject Record(JsonObject args, long id, params string[] required)
        {
            foreach (string key in required)
            {
                JsonNode value = args[key];
                if (value == null || (value is JsonArray array && array.Count == 0) || (value is JsonValue && value.ToString().Length == 0))
                {
                    throw new Error(BadArgs, key + " is empty");
                }
            }
            var record = (JsonObject)args.DeepClone();
            record["id"] = id;
            record["at"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            return record;
        }

        private JsonNode Add(List<JsonObject> list, JsonObject args, params string[] required)
        {
            JsonObject record = Record(args, ++this.nextId, required);
            list.Add(record);
            return new JsonObject { ["id"] = this.nextId };
        }

        private JsonNode SetDist(string[] dists, string key, JsonNode value)
        {
            var result = new JsonObject();
            foreach (string dist in dists)
            {
                int id = int.Parse(dist);
                if (!this.dists.TryGetValue(id, out JsonObject settings))
                {
                    this.dists[id] = settings = new JsonObject();
                }
                settings[key] = value?.DeepClone() ?? throw new Error(BadArgs, key + " is missing");
                result[dist] = settings.DeepClone();
            }
            return result;
        }

        private JsonObject Role(string role, bool add)
        {
            if (!this.roles.TryGetValue(role, out JsonObject record))
            {
                if (!add)
                {
                    throw new Error(NotFound, "role " + role);
                }
                this.roles[role] = record = new JsonObject { ["role"] = role, ["fakeMoney"] = 0 };
            }
            return record;
        }

        private JsonNode RoleMail(JsonObject args, string[] targets, params string[] required)
        {
            JsonNode result = this.Add(this.mails, args, required);
            foreach (string role in targets)
            {
                this.Role(role, true)["mails"] ??= new JsonArray();
                ((JsonArray)this.roles[role]["mails"]).Add(result["id"].DeepClone());
            }
            return result;
        }

        private JsonNode RoleFile(string role)
        {
            var file = (JsonObject)this.Role(role, false).DeepClone();
            file["mails"] = new JsonArray(this.mails.Where(m => ((JsonArray)file["mails"])?.Any(id => (long)id == (long)m["id"]) == true).Select(m => (JsonNode)m.DeepClone()).ToArray());
            file["black"] = this.List("BlackUserByRole").TryGetValue(role, out JsonObject black) ? black.DeepClone() : null;
            return file;
        }

        private JsonNode FakeMoney(JsonObject args)
        {
            JsonObject record = this.Role(Text(args, "role"), false);
            string name = (string)args["name"];
            if (!string.IsNullOrEmpty(name) && name != (string)record["name"])
            {
                throw new Error(NameMismatch, $"{args["role"]} is {record["name"]}, not {name}");
            }
            int num = Int(args, "num");
            if (num <= 0)
            {
                throw new Error(BadArgs, "num must be positive");
            }
            record["fakeMoney"] = (int)record["fakeMoney"] + num;
            this.orders.Add(new JsonObject { ["id"] = ++this.nextId, ["role"] = record["role"].DeepClone(), ["num"] = num, ["at"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() });
            return record.DeepClone();
        }

        private Dictionary<string, JsonObject> List(string list)
        {
            if (!this.lists.TryGetValue(list, out Dictionary<string, JsonObject> entries))
            {
                this.lists[list] = entries = new Dictionary<string, JsonObject>();
            }
            return entries;
        }

        /// <summary>
        /// The guid of the role named in the request's "role".
        /// </summary>
        private string GuidOf(JsonObject args)
        {
            return this.names.TryGetValue(Text(args, "role"), out string guid) ? guid : throw new Error(NotFound, "name " + args["role"]);
        }

        private JsonNode AddTo(string list, string field, string key, JsonObject args)
        {
            JsonObject entry = (JsonObject)args.DeepClone();
            entry.Remove("list");
            entry[field] = key;
            this.List(list)[key] = entry;
            return entry.DeepClone();
        }

        private static JsonObject Status(JsonObject export)
        {
            return new JsonObject
            {
                ["requestId"] = export["requestId"].DeepClone(),
                ["state"] = export["state"].DeepClone(),
                ["total"] = export["roles"].AsArray().Count,
                ["done"] = export["files"].AsObject().Count,
                ["files"] = export["files"].DeepClone(),
            };
        }

        private JsonNode Export(JsonObject args, string from, Action<JsonObject> change)
        {
            if (!this.exports.TryGetValue(Text(args, "requestId"), out JsonObject export))
            {
                throw new Error(NotFound, "request " + args["requestId"]);
            }
            if (from != null && (string)export["state"] != from)
            {
                throw new Error(BadArgs, "request is " + export["state"]);
            }
            change(export);
            return Status(export);
        }

        /// <summary>
        /// A running export writes the files of its next roles, as many as its workers, each time
        /// it is asked about.
        /// </summary>
        private void Step(JsonObject export)
        {
            if ((string)export["state"] != "running")
            {
                return;
            }
            JsonObject files = export["files"].AsObject();
            int workers = Math.Max(1, (int?)export["workers"] ?? 1);
            foreach (string role in export["roles"].AsArray().Select(r => (string)r).Where(r => !files.ContainsKey(r)).Take(workers).ToList())
            {
                if (!this.roles.ContainsKey(role))
                {
                    files[role] = new JsonObject { ["code"] = NotFound };
                    continue;
                }
                JsonNode file = this.RoleFile(role);
                if ((bool?)export["includeOrders"] == true)
                {
                    file["orders"] = new JsonArray(this.orders.Where(o => (string)o["role"] == role).Select(o => (JsonNode)o.DeepClone()).ToArray());
                }
                files[role] = file;
            }
            if (files.Count == export["roles"].AsArray().Count)
            {
                export["state"] = "done";
            }
        }

        /// <summary>
        /// A role's orders (its fake money), newest first: below beforeId and above upperId when
        /// given, at most limit; with events, the role's mails too.
        /// </summary>
        private JsonNode OrderPage(JsonObject args)
        {
            string role = Text(args, "role");
            long before = long.TryParse((string)args["beforeId"], out long b) ? b : long.MaxValue;
            long upper = long.TryParse((string)args["upperId"], out long u) ? u : 0;
            int limit = Int(args, "limit");
            var page = this.orders.Where(o => (string)o["role"] == role && (long)o["id"] < before && (long)o["id"] > upper)
                .OrderByDescending(o => (long)o["id"]).ToList();
            var result = new JsonObject
            {
                ["orders"] = new JsonArray(page.Take(limit).Select(o => (JsonNode)o.DeepClone()).ToArray()),
                ["more"] = page.Count > limit,
            };
            if ((bool?)args["events"] == true)
            {
                result["events"] = ((JsonObject)this.RoleFile(role))["mails"].DeepClone();
            }
            return result;
        }

        /// <summary>
        /// The roles of the dist with the most fake money (rank type 1, the charge rank).
        /// </summary>
        private JsonNode RankTop(JsonObject args)
        {
            if (Int(args, "type") != 1)
            {
                throw new Error(BadArgs, "unknown rank type " + args["type"]);
            }
            int dist = Int(args, "dist");
            return new JsonArray(this.roles.Values.Where(r => (int?)r["dist"] == dist && (int)r["fakeMoney"] > 0)
                .OrderByDescending(r => (int)r["fakeMoney"]).Take(Int(args, "count"))
                .Select((r, i) => (JsonNode)new JsonObject { ["rank"] = i + 1, ["role"] = r["role"].DeepClone(), ["name"] = r["name"]?.DeepClone(), ["score"] = r["fakeMoney"].DeepClone() })
                .ToArray());
        }
    }
}
