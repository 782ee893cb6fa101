// Stand-in of the company's API servers: Authenticate (password and NFC badge login), version code, language, NFC badge link.
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

internal static class AuthEndpoints
{
    public static void Map()
    {
        var r = ApiServer.Routes;
        r["Authenticate"] = (db, b) => Login(db, b.Text("Username"), b.Text("Password"));
        r["Authenticate/Nfc"] = (db, b) => NfcLogin(db, b.Text("SerialNumber"));
        r["Data/API/TRO/Endpoints/DorraTraVersionCode/GetVersionCode"] = (db, b) => JsonHelpers.Json(db.Setting("VersionCode"));
        r["Data/API/Language/SetLanguage"] = (db, b) =>
        {
            var user = User(db, b.Text("Username"));
            if (user == null) return Results.NotFound();
            user["Language"] = b.Text("Language");
            return Results.Ok();
        };
        // Links a badge to the user (and to no one else), so that NFC login finds them.
        r["Data/API/Nfc/SetNfc"] = (db, b) =>
        {
            var user = User(db, b.Text("Username"));
            if (user == null || string.IsNullOrEmpty(b.Text("SerialNumber"))) return Results.BadRequest();
            foreach (var u in db.Rows("Users")) u["Badges"] = JsonHelpers.Array(u.Strings("Badges").Where(s => !s.Equals(b.Text("SerialNumber"), System.StringComparison.OrdinalIgnoreCase)).Select(s => (JsonNode)s));
            user["Badges"].AsArray().Add(b.Text("SerialNumber"));
            return Results.Ok();
        };
    }

    static JsonObject User(Db db, string username) => db.Rows("Users").FirstOrDefault(u => u.Is("Username", username));

    static IResult Login(Db db, string username, string password)
    {
        if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password)) return Results.BadRequest();
        var user = User(db, username);
        return Answer(user != null && user.Text("Password") == password ? user : null, username);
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
                ["Username"] = user.Text("Username"), ["LoggedIn"] = true, ["Company"] = user.Text("Company"), ["Language"] = user.Text("Language"),
                ["LocationCodes"] = user["LocationCodes"]?.DeepClone(),
                ["SecurityGroups"] = JsonHelpers.Array(user.Strings("SecurityGroups").Select(g => new JsonObject { ["Name"] = g })),
            };
        return JsonHelpers.Json(new JsonObject { ["Data"] = new JsonArray(response) });
    }
}
