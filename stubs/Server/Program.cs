// Stand-in for the app's two servers, auth.medref.example (login, logout) and
// drugs.medref.example (everything else): a small working replacement that serves the app from
// its own data file (data.json, or --data PATH) on 127.0.0.1. A login's token is signed with the
// data file's secret, so it outlasts a restart; logouts, favourites and ratings are kept while it runs, or, with
// --state PATH, in that file, so that they outlast a restart too. Replies are the JSON the app reads; an error is {"error": code, "message": text}.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using DorviDor.Util;

var builder = WebApplication.CreateBuilder(args);
if (builder.Configuration["urls"] == null)
    builder.WebHost.UseUrls("http://127.0.0.1:5080");
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();

JsonNode data = JsonNode.Parse(File.ReadAllText(builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data.json")));
JsonArray drugs = data["drugs"].AsArray();
JsonArray categories = data["categories"].AsArray();
Security security = new Security((string)data["masterPassword"]);
string statePath = builder.Configuration["state"];
State state = statePath != null && File.Exists(statePath) ? JsonSerializer.Deserialize<State>(File.ReadAllText(statePath)) : new State();
var revoked = state.Revoked;
var favourites = state.Favourites;
var ratings = state.Ratings;

void Save()
{
    if (statePath != null)
        File.WriteAllText(statePath, JsonSerializer.Serialize(state));
}

string Sign(string text) => Convert.ToHexString(HMACSHA256.HashData(Encoding.UTF8.GetBytes((string)data["secret"]), Encoding.UTF8.GetBytes(text)));

// A token is "name.ticks.signature".
JsonNode User(Dictionary<string, string> p)
{
    string token = p.GetValueOrDefault("token", "");
    string[] parts = token.Split('.');
    if (parts.Length != 3 || Sign(parts[0] + "." + parts[1]) != parts[2] || revoked.Contains(token))
        throw new ApiError(102, "登录已失效");
    return data["users"].AsArray().First(u => (string)u["name"] == parts[0]);
}

int IdOf(JsonNode drug) => drugs.IndexOf(drug) + 1;

JsonNode Drug(string id) =>
    int.TryParse(id, out int i) && i >= 1 && i <= drugs.Count ? drugs[i - 1] : throw new ApiError(103, "药品不存在");

JsonObject Item(JsonNode d) => new JsonObject
{
    ["drugId"] = IdOf(d),
    ["cnName"] = (string)d["cn"],
    ["engName"] = (string)d["en"],
    ["commonName"] = (string)(d["common"] ?? d["cn"]),
    ["showName"] = (string)d["cn"]
};

// A drug's sections: [cnName, engName, text or nested sections]; a drug with none of its own
// shows its English name and indications.
JsonArray Sections(JsonNode sections, JsonNode d, bool encrypt) =>
    new JsonArray((sections ?? new JsonArray(new JsonArray("英文名", "English name", (string)d["en"]), new JsonArray("适应症", "Indications", (string)d["ind"])))
        .AsArray().Select(s => (JsonNode)new JsonObject
        {
            ["cnName"] = (string)s[0],
            ["engName"] = (string)s[1],
            ["value"] = s[2] is JsonArray nested ? Sections(nested, d, encrypt) : (JsonNode)(encrypt ? security.Encrypt((string)s[2]) : (string)s[2])
        }).ToArray());

JsonObject Category(JsonNode c, bool withChildren)
{
    var children = categories.Where(k => (int)k["sup"] == (int)c["id"]).ToList();
    JsonObject o = new JsonObject
    {
        ["id"] = (int)c["id"],
        ["cnName"] = (string)c["cn"],
        ["engName"] = (string)c["en"],
        ["position"] = categories.IndexOf(c),
        ["supId"] = (int)c["sup"],
        ["containChild"] = children.Count > 0
    };
    if (withChildren)
        o["child"] = new JsonArray(children.Select(k => (JsonNode)Category(k, false)).ToArray());
    return o;
}

object Rate(JsonNode d, string name)
{
    var r = ratings.GetValueOrDefault(IdOf(d)) ?? new Dictionary<string, int>();
    return new { id = IdOf(d), rate = r.Count == 0 ? 0 : Math.Round(r.Values.Average(), 1), mark = r.ContainsKey(name) };
}

void Api(string path, Func<Dictionary<string, string>, object> handle) =>
    app.MapMethods(path, new[] { "GET", "POST" }, async (HttpRequest request) =>
    {
        var p = request.Query.ToDictionary(q => q.Key, q => q.Value.ToString());
        if (request.HasFormContentType)
            foreach (var f in await request.ReadFormAsync())
                p[f.Key] = f.Value.ToString();
        try
        {
            lock (revoked)
                return Results.Json(handle(p));
        }
        catch (ApiError e)
        {
            return Results.Json(new { error = e.Code, message = e.Message });
        }
    });

Api("/api/login", p =>
{
    JsonNode user = data["users"].AsArray().FirstOrDefault(u => (string)u["name"] == p.GetValueOrDefault("u") && (string)u["password"] == p.GetValueOrDefault("p"))
        ?? throw new ApiError(101, "账号或密码错误");
    string issued = user["name"] + "." + DateTime.UtcNow.Ticks;
    return new { username = (string)user["name"], token = issued + "." + Sign(issued) };
});

Api("/api/login/logout", p =>
{
    User(p);
    revoked.Add(p["token"]);
    Save();
    return new { success = true };
});

Api("/api/init", p => new { identify = (bool)User(p)["identify"] });

Api("/api/check-version", p =>
{
    User(p);
    JsonNode latest = data["versions"][p["package"]];
    if (Version.Parse(p["v"]) >= Version.Parse((string)latest["version"]))
        return new { have_update = false };
    return new { have_update = true, version = (string)latest["version"], message = (string)latest["message"], url = (string)latest["url"] };
});

Api("/api/search-drugs", p =>
{
    User(p);
    string key = p.GetValueOrDefault("key", ""), indication = p.GetValueOrDefault("indication", "");
    int category = int.Parse(p.GetValueOrDefault("category", "0")), page = int.Parse(p.GetValueOrDefault("page", "1"));
    var found = drugs.Where(d =>
        (key == "" || ((string)d["cn"]).Contains(key) || ((string)d["abbr"]).StartsWith(key, StringComparison.OrdinalIgnoreCase)) &&
        (indication == "" || ((string)d["ind"]).Contains(indication)) &&
        (category == 0 || (int)d["cat"] == category)).ToList();
    return new { count = found.Count, data = new JsonArray(found.Skip((page - 1) * 20).Take(20).Select(d => (JsonNode)Item(d)).ToArray()) };
});

Api("/api/get-category", p =>
{
    User(p);
    JsonNode c = categories.FirstOrDefault(k => ((int)k["id"]).ToString() == p.GetValueOrDefault("categoryId")) ?? throw new ApiError(104, "分类不存在");
    return new { data = new[] { Category(c, true) } };
});

Api("/api/get-drug-info", p =>
{
    User(p);
    JsonNode d = Drug(p.GetValueOrDefault("id"));
    JsonObject o = Item(d);
    o["data"] = Sections(d["brief"], d, false);
    return o;
});

Api("/api/get-drug-detail", p =>
{
    User(p);
    JsonNode d = Drug(p.GetValueOrDefault("id"));
    return new { data = Sections(d["detail"], d, true) };
});

Api("/api/collect-drug", p =>
{
    string name = (string)User(p)["name"];
    if (p.TryGetValue("ids", out string ids))
    {
        favourites[name] = ids;
        Save();
        return new { success = true };
    }
    return new { data = favourites.GetValueOrDefault(name, "").Split(',', StringSplitOptions.RemoveEmptyEntries) };
});

Api("/api/batch-get-drugs", p =>
{
    User(p);
    return new { data = new JsonArray(p.GetValueOrDefault("ids", "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(id => (JsonNode)Item(Drug(id))).ToArray()) };
});

Api("/api/get-rate", p =>
{
    string name = (string)User(p)["name"];
    return new { data = Rate(Drug(p.GetValueOrDefault("id")), name) };
});

Api("/api/set-rate", p =>
{
    JsonNode user = User(p), d = Drug(p.GetValueOrDefault("id"));
    string name = (string)user["name"];
    if (!(bool)user["identify"])
        throw new ApiError(106, "需要通过医师认证");
    if (!int.TryParse(p.GetValueOrDefault("rate"), out int rate) || rate < 1 || rate > 5)
        throw new ApiError(105, "评分须为1到5分");
    if (!ratings.TryGetValue(IdOf(d), out var r))
        ratings[IdOf(d)] = r = new Dictionary<string, int>();
    if (r.ContainsKey(name))
        throw new ApiError(107, "已评过分");
    r[name] = rate;
    Save();
    return new { success = true, data = Rate(d, name) };
});

app.Run();

/// <summary>What the server keeps of its users: revoked tokens, favourites by user, ratings by drug and user.</summary>
class State
{
    public HashSet<string> Revoked { get; set; } = new HashSet<string>();
    public Dictionary<string, string> Favourites { get; set; } = new Dictionary<string, string>();
    public Dictionary<int, Dictionary<string, int>> Ratings { get; set; } = new Dictionary<int, Dictionary<string, int>>();
}

class ApiError(int code, string message) : Exception(message)
{
    public int Code => code;
}
