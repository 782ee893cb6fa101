// Stand-in of the company's API servers: Authenticate (password and NFC badge login), version code, language, NFC badge link.
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

internal static class AuthEndpoints
{
    public static void Map()
    {
        var r = ApiServer.Routes;
        r["Authenticate"] = (db, b) => Login(db, b.S("Username"), b.S("Password"));
        r["Authenticate/Nfc"] = (db, b) => NfcLogin(db, b.S("SerialNumber"));
        r["Data/API/TRO/Endpoints/DorraTraVersionCode/GetVersionCode"] = (db, b) => J.Json(db.Setting("VersionCode"));
        r["Data/API/Language/SetLanguage"] = (db, b) =>
        {
            var user = User(db, b.S("Username"));
            if (user == null) return Results.NotFound();
            user["Language"] = b.S("Language");
            return Results.Ok();
        };
        // Links a badge to the user (and to no one else), so that NFC login finds them.
        r["Data/API/Nfc/SetNfc"] = (db, b) =>
        {
            var user = User(db, b.S("Username"));
            if (user == null || string.IsNullOrEmpty(b.S("SerialNumber"))) return Results.BadRequest();
            foreach (var u in db.Rows("Users")) u["Badges"] = J.Array(u.Strings("Badges").Where(s => !s.Equals(b.S("SerialNumber"), System.StringComparison.OrdinalIgnoreCase)).Select(s => (JsonNode)s));
            user["Badges"].AsArray().Add(b.S("SerialNumber"));
            return Results.Ok();
        };
    }

    static JsonObject User(Db db, string username) => db.Rows("Users").FirstOrDefault(u => u.Is("Username", username));

    static IResult Login(Db db, string username, string password)
    {
        if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password)) return Results.BadRequest();
        var user = User(db, username);
        return Answer(user != null && user.S("Password") == password ? user : null, username);
    }

    static IResult NfcLogin(Db db, string serialNumber)
    {
        if (string.IsNullOrEmpty(serialNumber)) return Results.BadRequest();
        var user = db.Rows("Users").FirstOrDefault(u => u.Strings("Badges").Any(s => s.Equals(serialNumber, System.StringComparison.OrdinalIgnoreCase)));
        return Answer(user, null);
    }

    // The login answer: a container whose Data holds the one user's response (LoggedIn false when the check failed).
    static IResult Answer(JsonObject user, string username)
    {
        var response = user == null
            ? new JsonObject { ["Username"] = username, ["LoggedIn"] = false, ["SecurityGroups"] = new JsonArray() }
            : new JsonObject
            {
                ["Username"] = user.S("Username"), ["LoggedIn"] = true, ["Company"] = user.S("Company"), ["Language"] = user.S("Language"),
                ["LocationCodes"] = user["LocationCodes"]?.DeepClone(),
                ["SecurityGroups"] = J.Array(user.Strings("SecurityGroups").Select(g => (JsonNode)new JsonObject { ["Name"] = g })),
            };
        return J.Json(new JsonObject { ["Data"] = new JsonArray(response) });
    }
}
