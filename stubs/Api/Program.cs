// Stand-in of the company's API servers: start-up (ApiServer.Start) and request routing to the endpoints.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

var i = Array.IndexOf(args, "--urls");
var app = ApiServer.Start(i >= 0 && i + 1 < args.Length ? args[i + 1] : "http://127.0.0.1:5080");
Console.WriteLine("API stand-in listening on " + ApiServer.Address(app));
app.WaitForShutdownAsync().GetAwaiter().GetResult();

public static class ApiServer
{
    // route (request namespace less "DorraTra.Models.", dots as slashes) -> handler answering from a database
    internal static readonly Dictionary<string, Func<Db, JsonObject, IResult>> Routes = new(StringComparer.OrdinalIgnoreCase);

    static readonly Dictionary<WebApplication, Dictionary<string, Db>> started = new();

    static ApiServer()
    {
        AuthEndpoints.Map();
        WarehouseEndpoints.Map();
        ShippingEndpoints.Map();
    }

    // Starts the server on url ("http://127.0.0.1:0" picks a free port) with databases "live" and "test" loaded from seedPath.
    public static WebApplication Start(string url, string seedPath = null)
    {
        seedPath ??= Path.Combine(AppContext.BaseDirectory, "seed.json");
        var dbs = new Dictionary<string, Db>(StringComparer.OrdinalIgnoreCase) { ["live"] = Db.Load(seedPath, "live"), ["test"] = Db.Load(seedPath, "test") };
        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls(url);
        var app = builder.Build();
        app.MapPost("/{db}/{**route}", async (string db, string route, HttpRequest request) =>
        {
            if (!dbs.TryGetValue(db, out var d) || !Routes.TryGetValue(route.TrimEnd('/'), out var handler)) return Results.NotFound();
            var text = await new StreamReader(request.Body).ReadToEndAsync();
            var body = (string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text, Db.Options)) as JsonObject ?? new JsonObject(Db.Options);
            lock (d) return handler(d, body);
        });
        // Stored files (item images, the app's update) are served back at {base}/Files/{name}.
        app.MapGet("/{db}/Files/{name}", (string db, string name) =>
        {
            byte[] bytes = null;
            if (dbs.TryGetValue(db, out var d)) lock (d) d.Files.TryGetValue(name, out bytes);
            return bytes == null ? Results.NotFound() : Results.Bytes(bytes, name.EndsWith(".jpg") ? "image/jpeg" : "application/octet-stream");
        });
        app.StartAsync().GetAwaiter().GetResult();
        foreach (var d in dbs.Values) d.BaseUrl = Address(app) + "/" + d.Name;
        lock (started) started[app] = dbs;
        return app;
    }

    // The tables of a started server's database ("live" or "test") as they are now, e.g. Data(app, "live")["Prints"] (read it while no request runs).
    public static JsonObject Data(WebApplication app, string db) { lock (started) return started[app][db].Data; }

    // The address the server listens on, e.g. "http://127.0.0.1:5080" (the actual port when started on port 0).
    public static string Address(WebApplication app) => app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
}
