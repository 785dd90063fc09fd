// Stand-in for the DranoZo driver backend (the API, events, tracking and driver-service hosts that
// 001_DranoZo/src/Services/RestService.cs calls), plus Stripe's token endpoint and the map directions
// endpoint. A small ASP.NET Core app on 127.0.0.1 that works on in-memory data loaded from a seed file.
//   dotnet run --project stubs/DranoZoServer -- --urls http://127.0.0.1:5080 [--seed path]
// In-process: using var server = DranoZoServer.Program.Start("http://127.0.0.1:5080", seedPath);
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace DranoZoServer;

/// <summary>A running server: its address and data; Dispose stops it.</summary>
public sealed class ServerHandle : IDisposable, IAsyncDisposable
{
    internal WebApplication App = null!;
    public string Url { get; internal set; } = "";
    public DataStore Data { get; internal set; } = null!;
    /// <summary>The newest OTP sent to a driver (id, e-mail or mobile number), or null.</summary>
    public string? LastOtp(string driver) => Data.LastOtp(driver)?.Code;
    public void Stop() => App.StopAsync().GetAwaiter().GetResult();
    public void Dispose() { Stop(); ((IDisposable)App).Dispose(); }
    public async ValueTask DisposeAsync() { await App.StopAsync(); await App.DisposeAsync(); }
}

public static partial class Program
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly JsonSerializerOptions Out = new() { PropertyNamingPolicy = null, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static void Main(string[] args)
    {
        string? seed = null;
        var rest = new List<string>();
        for (int i = 0; i < args.Length; i++)
        {
            if ((args[i] == "--seed" || args[i] == "--data") && i + 1 < args.Length) seed = args[++i];
            else rest.Add(args[i]);
        }
        var urls = Environment.GetEnvironmentVariable("ASPNETCORE_URLS");
        var ui = rest.IndexOf("--urls");
        if (ui >= 0 && ui + 1 < rest.Count) { urls = rest[ui + 1]; rest.RemoveRange(ui, 2); }
        var app = Build(urls ?? "http://127.0.0.1:5080", seed ?? DefaultSeed(), rest.ToArray(), out _);
        app.Run();
    }

    /// <summary>Starts the server on <paramref name="url"/> (e.g. http://127.0.0.1:5080) with a seed file
    /// (null: the seed.json shipped beside the assembly) and returns once it listens.</summary>
    public static ServerHandle Start(string url, string? seedPath = null)
    {
        var app = Build(url, seedPath ?? DefaultSeed(), Array.Empty<string>(), out var data);
        app.StartAsync().GetAwaiter().GetResult();
        return new ServerHandle { App = app, Url = url.TrimEnd('/') + "/", Data = data };
    }

    static string DefaultSeed()
    {
        var beside = Path.Combine(AppContext.BaseDirectory, "seed.json");
        return File.Exists(beside) ? beside : Path.Combine(Directory.GetCurrentDirectory(), "seed.json");
    }

    static WebApplication Build(string url, string seedPath, string[] args, out DataStore data)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        builder.WebHost.UseUrls(url);
        builder.Logging.ClearProviders();
        builder.Logging.AddSimpleConsole(o => o.SingleLine = true);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Logging.AddFilter("DranoZoServer", LogLevel.Information);
        var app = builder.Build();
        var log = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("DranoZoServer");
        var db = DataStore.Load(seedPath);
        db.Log = m => log.LogInformation("{Line}", m);
        db.Log($"seed loaded from {seedPath}: {db.Drivers.Count} drivers, {db.Stores.Count} stores, {db.Jobs.Count} jobs, {db.Slots.Count} slots");
        data = db;
        MapAccount(app, db);
        MapReference(app, db);
        MapJobs(app, db);
        MapSlots(app, db);
        MapMoney(app, db);
        MapOutside(app, db);
        MapTest(app, db);
        return app;
    }

    // ---------------------------------------------------------------- envelope and request helpers

    static object[] Msg(string code, string message) => new object[] { new { Code = code, Message = message, Parameter = "" } };

    static IResult Ok(object? result, string message = "", string? code = null) => Results.Json(new
    {
        Status = true, Message = message, Result = result, StatusCode = 200,
        Errors = Array.Empty<object>(), KeyMessage = code == null ? Array.Empty<object>() : Msg(code, message),
    }, Out);

    static IResult Fail(string code, string message, object? result = null, int statusCode = 400) => Results.Json(new
    {
        Status = false, Message = message, Result = result, StatusCode = statusCode,
        Errors = new object[] { new { Key = code, Message = message } }, KeyMessage = Msg(code, message),
    }, Out);

    static async Task<JsonObject> Body(HttpRequest r)
    {
        using var reader = new StreamReader(r.Body);
        var text = await reader.ReadToEndAsync();
        var opts = new JsonNodeOptions { PropertyNameCaseInsensitive = true };
        if (string.IsNullOrWhiteSpace(text)) return new JsonObject(opts);
        try { return JsonNode.Parse(text, opts) as JsonObject ?? new JsonObject(opts); }
        catch (JsonException) { return new JsonObject(opts); }
    }

    static string S(JsonNode? o, string key)
    {
        var n = o is JsonObject obj ? obj[key] : null;
        if (n == null) return "";
        if (n is JsonValue v && v.TryGetValue<string>(out var s)) return s;
        return n.ToJsonString();
    }

    static double Num(string s) => double.TryParse((s ?? "").Trim().Replace(',', '.'), NumberStyles.Float, Inv, out var d) ? d : 0;
    static int I(JsonNode? o, string key) => (int)Num(S(o, key));
    static long L(JsonNode? o, string key) => (long)Num(S(o, key));
    static string F(double d) => d.ToString(Inv);
    static string Money(double d) => "$" + d.ToString("0.00", Inv);
    static string Utc(DateTime d) => DateTime.SpecifyKind(d.Kind == DateTimeKind.Local ? d.ToUniversalTime() : d, DateTimeKind.Utc).ToString("yyyy-MM-ddTHH:mm:ssZ", Inv);

    static DateTime? ParseDate(string s)
    {
        s = Uri.UnescapeDataString(s ?? "").Trim();
        if (s.Length >= 10 && DateTime.TryParseExact(s.Substring(0, 10), "yyyy-MM-dd", Inv, DateTimeStyles.None, out var d)) return d;
        foreach (var c in new[] { Inv, CultureInfo.CurrentCulture })
            if (DateTime.TryParse(s, c, DateTimeStyles.None, out d)) return d.Date;
        return null;
    }

    static bool AppOk(HttpRequest r, DataStore db) => r.Headers["AppToken"].ToString() == db.Seed.AppToken;

    static IResult? VersionCheck(HttpRequest r, DataStore db)
    {
        var v = r.Headers["Version"].ToString();
        if (db.Seed.MinBuildNumber <= 0 || string.IsNullOrEmpty(v)) return null;
        var parts = v.Split(',');
        return parts.Length == 2 && int.TryParse(parts[1], out var b) && b < db.Seed.MinBuildNumber
            ? Fail("appupdaterequired", "A newer version of the app is required. Please update.", null, 406) : null;
    }

    /// <summary>Runs <paramref name="f"/> under the data lock after the AppToken check (no UserToken needed).</summary>
    static IResult Open(HttpRequest r, DataStore db, Func<IResult> f)
    {
        if (!AppOk(r, db)) return Fail("invalidapptoken", "The app token is missing or wrong.", null, 401);
        var vr = VersionCheck(r, db);
        if (vr != null) return vr;
        lock (db.Gate) return f();
    }

    /// <summary>As Open, and the UserToken must belong to a signed-in driver (else 401 in the body).</summary>
    static IResult Authed(HttpRequest r, DataStore db, Func<DriverData, IResult> f, int? pathDriverId = null) => Open(r, db, () =>
    {
        var token = r.Headers["UserToken"].ToString();
        if (string.IsNullOrEmpty(token) || !db.Tokens.TryGetValue(token, out var id) || db.Driver(id) is not { } d)
            return Fail("tokenexpired", "Your session has expired. Please sign in again.", null, 401);
        if (pathDriverId.HasValue && pathDriverId.Value != d.Driverid)
            return Fail("notallowed", "This driver cannot be read with the given token.", null, 403);
        return f(d);
    });

    static double Km(double lat1, double lon1, double lat2, double lon2)
    {
        double R = 6371.0, dLat = (lat2 - lat1) * Math.PI / 180, dLon = (lon2 - lon1) * Math.PI / 180;
        double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1 * Math.PI / 180) * Math.Cos(lat2 * Math.PI / 180) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
        return 2 * R * Math.Asin(Math.Min(1, Math.Sqrt(a)));
    }

    /// <summary>Straight-line travel time at the configured average speed (km/h, default 40).</summary>
    static int Seconds(DataStore db, double km) => (int)Math.Round(km / Math.Max(1, Num(db.Config("AverageSpeedKmh", "40"))) * 3600);
}
