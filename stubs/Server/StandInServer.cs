// Stand-in for the app's backend API server (the real one is not available): an ASP.NET Core minimal API
// with in-memory state that implements every endpoint the client calls.
// Every request is a POST of the client object's JSON; every logical answer is HTTP 200 with OK true/false.

using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace WelsaZa.Server
{
    /// <summary>
    /// An ASP.NET Core minimal API that keeps accounts, items, shares and two-factor codes in
    /// memory in a single ServerState. Build maps each entry of Handlers to a POST route. Handle
    /// parses the body, or failing that a form field, as a JSON object, runs the handler under a
    /// lock on the state, and writes JSON whose OK field tells success or carries an ApiError code
    /// and text. Request values are read leniently, with numbers and strings interchangeable.
    /// Two-factor accounts come from the TwoFactorAccounts setting and from the Build argument, and
    /// a code sent by tf/tf_send stays valid until tf/tf_check accepts it.
    /// </summary>
    public class ApiError : Exception
    {
        public int Code { get; }
        public ApiError(int code, string text) : base(text) { Code = code; }
    }

    public static class StandInServer
    {
        public const string DefaultUrl = "http://127.0.0.1:5080/";
        public const string TwoFactorSetting = "TwoFactorAccounts";
        public const int OtherError = -1, WrongKey = -4, UnknownUser = -16, TwoFactorRequired = -41;

        /// <summary>Builds the server for <paramref name="url"/> (a path in it becomes the path base); start it with StartAsync().
        /// Two-factor is on for the e-mails in <paramref name="twoFactorAccounts"/> and in the "TwoFactorAccounts" setting.</summary>
        public static WebApplication Build(string url = null, IEnumerable<string> twoFactorAccounts = null, string[] args = null, ServerState state = null)
        {
            var uri = new Uri(url ?? DefaultUrl);
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args ?? Array.Empty<string>() });
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(uri.GetLeftPart(UriPartial.Authority));
            state ??= new ServerState();
            var listed = (builder.Configuration[TwoFactorSetting] ?? "").Split(',', ';').Concat(twoFactorAccounts ?? Array.Empty<string>());
            foreach (var account in listed.Select(a => a.Trim()).Where(a => a.Length > 0))
                state.TwoFactorAccounts.Add(account);
            builder.Services.AddSingleton(state);

            var app = builder.Build();
            var pathBase = uri.AbsolutePath.TrimEnd('/');
            if (pathBase.Length > 0)
                app.UsePathBase(pathBase);
            app.UseRouting();
            foreach (var handler in Handlers)
                app.MapPost("/" + handler.Key, context => Handle(context, state, handler.Value));
            return app;
        }

        public static ServerState StateOf(WebApplication app) => app.Services.GetRequiredService<ServerState>();

        static readonly JsonSerializerOptions JsonOut = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        static async Task Handle(HttpContext context, ServerState state, Action<ServerState, JsonObject, JsonObject> handler)
        {
            var reply = new JsonObject { ["OK"] = true, ["SERVER_TIMESTAMP"] = Now };
            try
            {
                var request = await ReadRequest(context.Request) ?? throw new ApiError(OtherError, "The request is not a JSON object");
                lock (state)
                    handler(state, request, reply);
            }
            catch (Exception e)
            {
                reply = new JsonObject { ["OK"] = false, ["ERROR_CODE"] = (e as ApiError)?.Code ?? OtherError, ["ERROR_TEXT"] = e.Message };
            }
            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync(reply.ToJsonString(JsonOut));
        }

        // The JSON is the raw body; failing that, the first form field that holds a JSON object.
        static async Task<JsonObject> ReadRequest(HttpRequest request)
        {
            request.EnableBuffering();
            var body = await new StreamReader(request.Body).ReadToEndAsync();
            var json = Parse(body);
            if (json != null || !request.HasFormContentType)
                return json;
            request.Body.Position = 0;
            var form = await request.ReadFormAsync();
            return form.SelectMany(f => f.Value.Prepend(f.Key)).Select(Parse).FirstOrDefault(o => o != null);
        }

        static JsonObject Parse(string text)
        {
            try { return JsonNode.Parse(text, new JsonNodeOptions { PropertyNameCaseInsensitive = true }) as JsonObject; }
            catch (JsonException) { return null; }
        }

        // ---- reading request values leniently (a number may come as a string and the other way round)
        static string Text(JsonNode n) => n == null ? null : n.GetValueKind() == JsonValueKind.String ? n.GetValue<string>() : n.ToJsonString();
        static string Str(JsonObject o, string key) => Text(o[key]);
        static long Long(string s) => long.TryParse(s, out var v) ? v : (long)(double.TryParse(s, out var d) ? d : 0);
        static long Long(JsonObject o, string key) => Long(Str(o, key));
        static IEnumerable<JsonNode> List(JsonObject o, string key) =>
            o[key] as JsonArray ?? throw new ApiError(OtherError, $"'{key}' must be a list");
        static IEnumerable<JsonObject> Objects(JsonObject o, string key) =>
            List(o, key).Select(n => n as JsonObject ?? throw new ApiError(OtherError, $"'{key}' must hold objects"));
        static string Guid(string s) =>
            System.Guid.TryParse(s, out var g) ? g.ToString("D") : throw new ApiError(OtherError, $"'{s}' is not a guid");
        static bool IsHex(string s) => !string.IsNullOrEmpty(s) && s.Length % 2 == 0 && s.All(Uri.IsHexDigit);
        static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        static Account Find(ServerState s, string user) =>
            user != null && s.Accounts.TryGetValue(user, out var a) ? a : throw new ApiError(UnknownUser, $"User {user} doesn't exist");

        static Account Auth(ServerState s, JsonObject r)
        {
            var account = Find(s, Str(r, "user"));
            return Same(Str(r, "key"), account.Key) ? account : throw new ApiError(WrongKey, "Wrong password");
        }

        static Share ShareTo(ServerState s, string recipient, string guid) =>
            s.Shares.LastOrDefault(x => x.Guid == guid && Same(x.Recipient, recipient) && x.State == ShareState.Pending)
            ?? s.Shares.LastOrDefault(x => x.Guid == guid && Same(x.Recipient, recipient));

        static readonly (int id, string title, string host)[] PopularSites =
        {
            (1, "Example Mail", "mail.example.com"), (2, "Example Shop", "shop.example.com"),
            (3, "Example Bank", "bank.example.org"), (4, "Example News", "news.example.net"),
        };

        static readonly Dictionary<string, Action<ServerState, JsonObject, JsonObject>> Handlers = new()
        {
            ["get_salt"] = (s, r, o) => o["salt"] = Find(s, Str(r, "user")).Salt,

            ["signup"] = (s, r, o) =>
            {
                string user = Str(r, "user"), key = Str(r, "key"), salt = Str(r, "salt");
                if (string.IsNullOrWhiteSpace(user) || !user.Contains('%') || string.IsNullOrEmpty(key) || !IsHex(salt))
                    throw new ApiError(OtherError, "Signup needs a user, a key and a hex salt");
                if (s.Accounts.ContainsKey(user))
                    throw new ApiError(OtherError, $"User {user} is already registered");
                s.Accounts[user] = new Account { User = user, Key = key, Salt = salt };
            },

            ["data_timestamp"] = (s, r, o) =>
            {
                var a = Auth(s, r);
                if (s.HasTwoFactor(a.User) && !a.TrustedDevices.Contains(Str(r, "did") ?? ""))
                    throw new ApiError(TwoFactorRequired, "Two-factor authentication is required");
                o["timestamp"] = s.ItemsOf(a.User).Values.Select(i => i.Timestamp).DefaultIfEmpty(0).Max();
            },

            ["data_get"] = (s, r, o) =>
            {
                var a = Auth(s, r);
                var since = Long(r, "timestamp");
                o["data"] = new JsonArray(s.ItemsOf(a.User).Values.Where(i => i.Timestamp >= since).Select(i => (JsonNode)new JsonObject
                {
                    ["guid"] = i.Guid, ["data"] = i.Data, ["iv"] = i.Iv, ["csp"] = i.Csp, ["update_date"] = i.Timestamp,
                }).ToArray());
            },

            ["data_update"] = (s, r, o) =>
            {
                var a = Auth(s, r);
                var list = Objects(r, "data_list").Select(i => new Item
                {
                    Guid = Guid(Str(i, "guid")), Timestamp = Long(i, "timestamp"), Data = Str(i, "data"), Iv = Str(i, "iv"),
                }).ToList();
                var items = s.ItemsOf(a.User);
                foreach (var item in list)
                {
                    if (item.Guid == ServerState.PublicKeyGuid && item.Iv == "0")
                        a.PublicKey = item.Data;   // kept for sharing/get_pub, never returned by data_get
                    else
                        items[item.Guid] = item;   // one item per (user, guid): the latest write wins
                }
                var newKey = Str(r, "new_key");
                if (!string.IsNullOrEmpty(newKey))
                    a.Key = newKey;
            },

            ["get_customizations"] = (s, r, o) => o["version"] = 1,

            ["get_popular_sites"] = (s, r, o) =>
            {
                o["DATA"] = new JsonArray(PopularSites.Select(p => (JsonNode)new JsonObject
                {
                    ["id"] = p.id, ["title"] = p.title, ["username"] = "", ["link"] = $"https://{p.host}/",
                    ["mobile_link"] = $"https://m.{p.host}/", ["image_link"] = $"http://images.vault.example/images/{p.host}.png",
                }).ToArray());
                o["version"] = 1;
            },

            ["send_extension_links"] = (s, r, o) =>
            {
                var a = Auth(s, r);
                s.ExtensionLinkRequests.Add(a.User);
                Console.WriteLine($"e-mail to {a.User.Substring(a.User.IndexOf('%') + 1)}: links to the browser extensions");
            },

            ["tf/tf_send"] = (s, r, o) =>
            {
                var a = Auth(s, r);
                var code = RandomNumberGenerator.GetInt32(1000000).ToString("D6");
                s.TwoFactorCodes[a.User] = code;
                Console.WriteLine($"two-factor code for {a.User}: {code}");
                o["SENT"] = "1";   // e-mail, for the normal and the alternate route
                o["TF_TYPE"] = "email";
            },

            ["tf/tf_check"] = (s, r, o) =>
            {
                var a = Auth(s, r);
                if (!s.TwoFactorCodes.TryGetValue(a.User, out var code) || Str(r, "code")?.Trim() != code)
                    throw new ApiError(OtherError, "Wrong two-factor code");
                s.TwoFactorCodes.Remove(a.User);
                var did = Str(r, "did");
                if (!string.IsNullOrEmpty(did) && (r["trustedTitle"] != null || r["platform"] != null))
                    a.TrustedDevices.Add(did);
            },

            ["sharing/get_pub"] = (s, r, o) =>
            {
                Auth(s, r);
                var keys = new JsonObject();
                foreach (var target in List(r, "target_users_list").Select(Text))
                    keys[target] = s.Accounts.TryGetValue(target ?? "", out var b) && b.PublicKey != null
                        ? b.PublicKey : throw new ApiError(UnknownUser, $"User {target} is not registered");
                o["DATA"] = keys;
            },

            ["sharing/share"] = (s, r, o) =>
            {
                var a = Auth(s, r);
                var csp = (int)Long(r, "csp");
                var list = Objects(r, "data").Select(i => (guid: Guid(Str(i, "guid")), data: Str(i, "data"), to: Find(s, Str(i, "recipient")))).ToList();
                if (list.Any(i => i.to == a))
                    throw new ApiError(OtherError, "A password cannot be shared with its owner");
                foreach (var (guid, data, to) in list)
                {
                    var share = s.Shares.LastOrDefault(x => x.Sender == a.User && x.Guid == guid && x.Recipient == to.User);
                    if (share == null)
                        s.Shares.Add(share = new Share { Sender = a.User, Guid = guid, Recipient = to.User });
                    share.State = ShareState.Pending;
                    share.Csp = csp;
                    // The recipient sees it as an item whose iv is the sender's user string exactly as sent.
                    s.ItemsOf(to.User)[guid] = new Item { Guid = guid, Data = data, Iv = Str(r, "user"), Csp = csp, Timestamp = Now, SharedBy = a.User };
                }
            },

            ["sharing/update_status"] = (s, r, o) =>
            {
                var b = Auth(s, r);
                var changes = (r["data"] as JsonObject ?? throw new ApiError(OtherError, "'data' must map guids to states"))
                    .Select(kv => (guid: Guid(kv.Key), state: (int)Long(Text(kv.Value)))).ToList();
                foreach (var (guid, state) in changes)
                {
                    if (state != ShareState.Accepted && state != ShareState.Rejected)
                        throw new ApiError(OtherError, $"State {state} cannot be set by the recipient");
                    if (ShareTo(s, b.User, guid) == null)
                        throw new ApiError(OtherError, $"Nothing is shared with you under {guid}");
                }
                var items = s.ItemsOf(b.User);
                foreach (var (guid, state) in changes)
                {
                    ShareTo(s, b.User, guid).State = state;
                    if (items.TryGetValue(guid, out var item) && item.SharedBy != null)
                        items.Remove(guid);   // the recipient writes its own copy (or a tombstone) under the same guid
                }
            },

            ["sharing/cancel_share"] = (s, r, o) =>
            {
                var a = Auth(s, r);
                var shares = Objects(r, "data").Select(i => (guid: Guid(Str(i, "guid")), to: Str(i, "recipient")))
                    .Select(i => s.Shares.LastOrDefault(x => x.Sender == a.User && x.Guid == i.guid && Same(x.Recipient, i.to))
                        ?? throw new ApiError(OtherError, $"{i.guid} is not shared with {i.to}")).ToList();
                foreach (var share in shares)
                {
                    var items = s.ItemsOf(share.Recipient);
                    if (items.TryGetValue(share.Guid, out var item) && item.SharedBy == share.Sender)
                        items.Remove(share.Guid);
                    share.State = ShareState.Unshared;
                }
            },

            ["sharing/get_status"] = (s, r, o) =>
            {
                var a = Auth(s, r);
                var guids = List(r, "data").Select(n => Guid(Text(n))).ToList();
                var emails = List(r, "emails").Select(Text).ToList();
                if (guids.Count == 0)
                    throw new ApiError(OtherError, "No guid given");
                o["DATA"] = new JsonArray(emails.Select((e, n) => (JsonNode)(s.Shares.LastOrDefault(x =>
                    x.Sender == a.User && x.Guid == guids[guids.Count == emails.Count ? n : 0] && Same(x.Recipient, e))?.State ?? ShareState.Unshared)).ToArray());
            },
        };
    }
}
