// Stand-in for the app's server (the real one is not known). It serves what
// Cydanor.Helpers.WebApiHttpClient and the models' URLs call, with a plain protocol:
//   POST /api/register  form nome, email, password  -> "1" registered, "2" duplicate email, "0" missing field
//   POST /api/login     form email, password        -> 200 token (text), 401
//   POST /api/recover   form email                  -> 200 known email, 404 unknown
//   GET  /api/tracks?token=T                        -> 200 data/tracks.json, 401
//   POST /api/location  form token, latitude, longitude -> 200 (logged, kept in Locations), 400, 401
//   GET  /imagegen/client/files/NAME/WxH/2/WxH      -> data/images/placeholder.png for any NAME
//   GET  /client/files/NAME                         -> data/files/NAME, 404 when absent
//   GET  /alugueres, /tours, /oficina, /loja, /client/skins/app/termos-condicoes.php -> data/pages/*.html
// It listens on http://127.0.0.1:5080 unless the "urls" setting (--urls or ASPNETCORE_URLS) says otherwise.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace WebApi;

public record Location(string Email, double Latitude, double Longitude);

public static class Server
{
    public const string DefaultUrl = "http://127.0.0.1:5080";
    public const string SeedEmail = "demo@cydanor.pt", SeedPassword = "demo";

    /// <summary>Users by lower-case email (name, password); a new Build starts with the seeded user only.</summary>
    public static ConcurrentDictionary<string, (string Nome, string Password)> Users = new();
    /// <summary>Email of the user of each token issued by login.</summary>
    public static ConcurrentDictionary<string, string> Tokens = new();
    /// <summary>Every location received, in order. Lock it to read while the server runs.</summary>
    public static List<Location> Locations = new();

    static string Data => Path.Combine(AppContext.BaseDirectory, "data");

    public static void Main(string[] args)
    {
        var url = new ConfigurationBuilder().AddEnvironmentVariables("ASPNETCORE_").AddCommandLine(args)
            .Build()["urls"];
        url = string.IsNullOrEmpty(url) ? DefaultUrl : url;
        var app = Build(url);
        Console.WriteLine($"WebApi stand-in listening on {url} (user {SeedEmail} / {SeedPassword})");
        app.Run();
    }

    /// <summary>
    /// Builds the server on url (a loopback URL such as http://127.0.0.1:PORT/) with fresh users,
    /// tokens and locations. The caller starts it: Run, or StartAsync and StopAsync in tests.
    /// </summary>
    public static WebApplication Build(string url)
    {
        Users = new();
        Users[SeedEmail] = ("Demo", SeedPassword);
        Tokens = new();
        Locations = new();

        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls(url);
        var app = builder.Build();

        app.MapPost("/api/register", async (HttpRequest r) =>
        {
            var f = await Form(r);
            string nome = f["nome"], email = Key(f["email"]), password = f["password"];
            if (string.IsNullOrWhiteSpace(nome) || string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
                return "0";
            if (!Users.TryAdd(email, (nome, password)))
                return "2";
            Console.WriteLine($"registered {email}");
            return "1";
        });

        app.MapPost("/api/login", async (HttpRequest r) =>
        {
            var f = await Form(r);
            string email = Key(f["email"]);
            if (email == null || !Users.TryGetValue(email, out var u) || u.Password != f["password"])
                return Results.Unauthorized();
            var token = Guid.NewGuid().ToString("N");
            Tokens[token] = email;
            Console.WriteLine($"login {email}");
            return Results.Text(token);
        });

        app.MapPost("/api/recover", async (HttpRequest r) =>
        {
            string email = Key((await Form(r))["email"]);
            if (email == null || !Users.ContainsKey(email))
                return Results.NotFound();
            Console.WriteLine($"recover {email}");
            return Results.Text("1");
        });

        app.MapGet("/api/tracks", (string token) =>
            token != null && Tokens.ContainsKey(token)
                ? Results.File(Path.Combine(Data, "tracks.json"), "application/json; charset=utf-8")
                : Results.Unauthorized());

        app.MapPost("/api/location", async (HttpRequest r) =>
        {
            var f = await Form(r);
            string token = f["token"];
            if (token == null || !Tokens.TryGetValue(token, out var email))
                return Results.Unauthorized();
            var inv = CultureInfo.InvariantCulture;
            if (!double.TryParse(f["latitude"], NumberStyles.Float, inv, out var lat)
                || !double.TryParse(f["longitude"], NumberStyles.Float, inv, out var lon))
                return Results.BadRequest();
            lock (Locations) Locations.Add(new Location(email, lat, lon));
            Console.WriteLine(string.Format(inv, "location from {0}: {1}, {2}", email, lat, lon));
            return Results.Ok();
        });

        app.MapGet("/imagegen/client/files/{name}/{size}/2/{size2}", (string name) =>
            Results.File(Path.Combine(Data, "images", "placeholder.png"), "image/png"));

        app.MapGet("/client/files/{name}", (string name) =>
        {
            var file = Path.Combine(Data, "files", Path.GetFileName(name));
            return File.Exists(file)
                ? Results.File(file, "application/vnd.google-earth.kml+xml")
                : Results.NotFound();
        });

        foreach (var page in new[] { "alugueres", "tours", "oficina", "loja" })
            app.MapGet("/" + page, () => Page(page));
        app.MapGet("/client/skins/app/termos-condicoes.php", () => Page("termos-condicoes"));

        return app;
    }

    static string Key(string email) => email?.Trim().ToLowerInvariant();

    static async Task<IFormCollection> Form(HttpRequest r) =>
        r.HasFormContentType ? await r.ReadFormAsync() : FormCollection.Empty;

    static IResult Page(string name) =>
        Results.File(Path.Combine(Data, "pages", name + ".html"), "text/html; charset=utf-8");
}
