// Stand-in of the company's API servers: one in-memory database (live or test) loaded from seed.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

internal class Db
{
    public static readonly JsonNodeOptions Options = new() { PropertyNameCaseInsensitive = true };
    public string Name, BaseUrl;
    public JsonObject Data;
    public Dictionary<string, byte[]> Files = new(StringComparer.OrdinalIgnoreCase);

    // The seed's tables, with those under "live" or "test" taking the place of the common ones for that database.
    public static Db Load(string seedPath, string name)
    {
        var seed = JsonNode.Parse(File.ReadAllText(seedPath), Options).AsObject();
        var db = new Db { Name = name, Data = new JsonObject(Options) };
        foreach (var (k, v) in seed) if (k != "live" && k != "test") db.Data[k] = v.DeepClone();
        foreach (var (k, v) in seed[name]?.AsObject() ?? new JsonObject()) db.Data[k] = v.DeepClone();
        // a file's text, or its bytes written "base64:..."
        foreach (var (k, v) in db.Data["Files"]?.AsObject() ?? new JsonObject()) db.Files[k] = v.ToString().StartsWith("base64:") ? Convert.FromBase64String(v.ToString().Substring(7)) : System.Text.Encoding.UTF8.GetBytes(v.ToString());
        return db;
    }

    public JsonArray Table(string name) => (Data[name] ??= new JsonArray()).AsArray();
    public List<JsonObject> Rows(string name) => Table(name).Select(r => r.AsObject()).ToList();
    public JsonNode Setting(string name) => Data[name];
}

internal static class JsonHelpers
{
    public static string Text(this JsonNode n, string p) => n?[p] is JsonValue v ? v.ToString() : null;
    public static decimal Decimal(this JsonNode n, string p) => n?[p] is JsonValue v && decimal.TryParse(v.ToString(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : 0;
    public static int Int(this JsonNode n, string p) => (int)n.Decimal(p);
    public static bool Bool(this JsonNode n, string p) => n?[p] is JsonValue v && v.TryGetValue(out bool b) && b;
    public static bool Is(this JsonNode n, string p, string value) => string.Equals(n.Text(p) ?? "", value ?? "", StringComparison.OrdinalIgnoreCase);
    public static JsonObject Obj(this JsonNode n, string p) => n?[p] as JsonObject;
    public static List<string> Strings(this JsonNode n, string p) => (n?[p] as JsonArray)?.Select(x => x?.ToString()).ToList() ?? new List<string>();
    public static JsonObject Copy(this JsonNode n) => (JsonObject)n.DeepClone();
    public static JsonArray Array(IEnumerable<JsonNode> rows) => new JsonArray(rows.Select(r => r?.DeepClone()).ToArray());
    public static IResult Json(JsonNode n) => Results.Text(n?.ToJsonString() ?? "null", "application/json");
    public static string Now => DateTime.Now.ToString("s");
}
