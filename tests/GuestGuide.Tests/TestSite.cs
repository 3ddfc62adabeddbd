// Test helper: the stand-in host in-process on its test server, with its own SQLite file and
// lodging data file, and a client that keeps cookies and does not follow redirects.
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using NorreRo.Host;
using NorreRo.Plugin.GuestGuide;

// The wrong-key count is one per process (GuideAccess), so the sites of the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GuestGuide.Tests;

public sealed class TestSite : IAsyncDisposable
{
    public const string Token = "test-webhook-token";
    public const string Password = "test-admin";
    readonly string _dir;
    public WebApplication App { get; private set; } = null!;
    public HttpClient Client { get; private set; } = null!;
    readonly CookieContainer _cookies = new();

    TestSite(string dir) => _dir = dir;

    /// <summary>Today in the guide's own reckoning, shifted by days, as yyyy-MM-dd.</summary>
    public static string Day(int days) => GuideGuests.DayText(GuideGuests.Plus(GuideGuests.Today, days));

    public static async Task<TestSite> StartAsync(JsonObject? lodging = null, string? dir = null)
    {
        var site = new TestSite(dir ?? Directory.CreateTempSubdirectory("gg-").FullName);
        await File.WriteAllTextAsync(Path.Combine(site._dir, "lodging.json"), (lodging ?? Lodging()).ToJsonString());
        await site.BootAsync();
        return site;
    }

    /// <summary>Stops and starts the host on the same files, as a restart does.</summary>
    public async Task RestartAsync()
    {
        await App.DisposeAsync();
        await BootAsync();
    }

    async Task BootAsync()
    {
        GuideAccess.Reset();
        App = await HostApp.CreateAsync([], new Dictionary<string, string?>
        {
            ["Database"] = Path.Combine(_dir, "guide.db"),
            ["LodgingData"] = Path.Combine(_dir, "lodging.json"),
            ["WebhookToken"] = Token,
            ["AdminPassword"] = Password,
            ["Site:Origin"] = "https://villa.test",
            ["Logging:LogLevel:Default"] = "Warning",
        }, b => b.WebHost.UseTestServer());
        await App.StartAsync();
        Client = new HttpClient(new Jar(_cookies) { InnerHandler = App.GetTestServer().CreateHandler() })
            { BaseAddress = new Uri("http://localhost") };
    }

    /// <summary>A lodging data file with one unit and bookings around today.</summary>
    public static JsonObject Lodging() => new()
    {
        ["source"] = "booking", ["house"] = "Villa Test", ["address"] = "Obala 1\n21000 Split",
        ["units"] = new JsonArray(
            new JsonObject { ["key"] = "lavanda", ["name"] = "Apartment Lavanda", ["check_in"] = "15:00", ["check_out"] = "10:00",
                ["wifi"] = "SSID: Lavanda\nPassword: sunce2026", ["access"] = "Key box 4711" },
            new JsonObject { ["key"] = "ruzmarin", ["name"] = "Studio Ruzmarin", ["wifi"] = "Ruzmarin / more2026" }),
        ["bookings"] = new JsonArray(
            new JsonObject { ["ref"] = "BK-1", ["unit"] = "lavanda", ["name"] = "Dr. Anna Muster", ["arrival"] = Day(0), ["departure"] = Day(5),
                ["status"] = "confirmed", ["checkin"] = "open" },
            new JsonObject { ["ref"] = "BK-2", ["unit"] = "lavanda", ["name"] = "Marko", ["arrival"] = Day(0), ["departure"] = Day(3),
                ["status"] = "cancelled", ["checkin"] = "none" }),
    };

    public async Task SignInAsync()
    {
        var r = await Client.PostAsync("/admin/login", new FormUrlEncodedContent(new Dictionary<string, string> { ["password"] = Password }));
        Assert.Equal(HttpStatusCode.Redirect, r.StatusCode);
    }

    /// <summary>Runs a webhook operation with the token (not an admin) and reads its answer.</summary>
    public async Task<JsonObject> OpAsync(string name, JsonObject? args = null, bool admin = false)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, "/api/webhook/" + name)
            { Content = new StringContent((args ?? new JsonObject()).ToJsonString(), Encoding.UTF8, "application/json") };
        if (!admin) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
        var r = await Client.SendAsync(request);
        return (JsonObject)JsonNode.Parse(await r.Content.ReadAsStringAsync())!;
    }

    public async Task<JsonArray> EventAsync(string name, JsonObject payload)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, "/api/events/" + name)
            { Content = new StringContent(payload.ToJsonString(), Encoding.UTF8, "application/json") };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
        var r = await Client.SendAsync(request);
        return (JsonArray)JsonNode.Parse(await r.Content.ReadAsStringAsync())!;
    }

    public async Task<(HttpStatusCode Status, string Body, HttpResponseMessage Response)> GetAsync(string path)
    {
        var r = await Client.GetAsync(path);
        return (r.StatusCode, await r.Content.ReadAsStringAsync(), r);
    }

    public async Task<HttpResponseMessage> PostAsync(string path, Dictionary<string, string> form) =>
        await Client.PostAsync(path, new FormUrlEncodedContent(form));

    /// <summary>Imports the lodging plug-in's units: lavanda (id 1, with Wi-Fi and access) and ruzmarin (id 2).</summary>
    public async Task ImportAsync() => Assert.Equal("applied", (string?)(await OpAsync("unit.import"))["status"]);

    /// <summary>A unit's card address with its QR key, as an admin reads it.</summary>
    public async Task<string> CardUrlAsync(string slug)
    {
        await SignInAsync();
        var url = (string)(await OpAsync("unit.secrets", new JsonObject { ["slug"] = slug }, admin: true))["data"]!["card_url"]!;
        return new Uri(url).PathAndQuery;
    }

    /// <summary>Asks for a guest link the way a booking does and returns its local path.</summary>
    public async Task<string> GuestPathAsync(string reference, string unit = "lavanda", int arrival = 0, int departure = 5) =>
        (string)(await EventAsync("lodging.guide_link", new JsonObject
        {
            ["source"] = "booking", ["unit"] = unit, ["ref"] = reference, ["name"] = "Dr. Anna Muster", ["arrival"] = Day(arrival),
            ["departure"] = Day(departure), ["mint"] = true, ["checkin"] = true,
        }))[0]!["path"]!;

    public static string? Location(HttpResponseMessage r) => r.Headers.Location?.OriginalString;

    public string? Cookie(string name) => _cookies.GetCookies(new Uri("http://localhost"))[name]?.Value;
    public void ClearCookies() { foreach (Cookie c in _cookies.GetAllCookies()) c.Expired = true; }

    public async ValueTask DisposeAsync()
    {
        await App.DisposeAsync();
        try { Directory.Delete(_dir, true); } catch (IOException) { }
    }

    /// <summary>Keeps the cookies the host sets and sends them back.</summary>
    sealed class Jar(CookieContainer cookies) : DelegatingHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            var uri = new Uri("http://localhost" + request.RequestUri!.PathAndQuery);
            if (cookies.GetCookieHeader(uri) is { Length: > 0 } header) request.Headers.Add("Cookie", header);
            var response = await base.SendAsync(request, ct);
            if (response.Headers.TryGetValues("Set-Cookie", out var set))
                foreach (var c in set) cookies.SetCookies(uri, c);
            return response;
        }
    }
}
