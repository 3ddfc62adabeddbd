// Stand-in for the NorreRo site host: creates Guest Guide, keeps its data in SQLite, serves its
// public routes under an optional locale prefix, its admin section behind a password sign-in, its
// webhook operations and events, and runs its start and daily work. Plain HTML, no styling.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http.Features;
using NorreRo.Plugin;
using NorreRo.Plugin.GuestGuide;

namespace NorreRo.Host;

public sealed class HostApp
{
    public const string AdminCookie = "norrero_admin", FlashCookie = "norrero_flash";
    public const string AntiforgeryCookie = "norrero_af", AntiforgeryField = "__af";
    const string AdminBase = "/admin/p/guestguide";

    public required SqliteData Data { get; init; }
    public required Registry Registry { get; init; }
    public required HostSettings Settings { get; init; }
    public required SiteInfo Site { get; init; }
    public required Lodging Lodging { get; init; }
    public required string AdminPassword { get; init; }
    public required string WebhookToken { get; init; }
    readonly ConcurrentDictionary<string, Queue<DateTime>> _posts = new();

    /// <summary>
    /// Builds the host from hostsettings.json beside the program (overrides win), creates the
    /// plug-in, its tables and the host's settings table, and runs the start and daily work.
    /// </summary>
    public static async Task<WebApplication> CreateAsync(string[] args, IDictionary<string, string?>? overrides = null,
        Action<WebApplicationBuilder>? configure = null)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Configuration.AddJsonFile(Path.Combine(AppContext.BaseDirectory, "hostsettings.json"), optional: false);
        if (overrides is not null) builder.Configuration.AddInMemoryCollection(overrides);
        configure?.Invoke(builder);
        var app = builder.Build();
        var cfg = app.Configuration;
        string PathOf(string key) => Path.GetFullPath(cfg[key]!, AppContext.BaseDirectory);

        var data = new SqliteData("Data Source=" + PathOf("Database"));
        var registry = new Registry(data);
        new GuestGuidePlugin().Build(registry);
        data.Create();
        var host = new HostApp
        {
            Data = data, Registry = registry, Settings = new HostSettings(data, registry),
            Site = new SiteInfo(cfg["Site:Name"] ?? "", cfg["Site:Origin"] ?? "",
                cfg.GetSection("Site:Locales").Get<string[]>() ?? ["en"], cfg["Site:DefaultCulture"] ?? "en", cfg["Site:LogoUrl"] ?? ""),
            Lodging = new Lodging(PathOf("LodgingData")),
            AdminPassword = cfg["AdminPassword"] ?? "", WebhookToken = cfg["WebhookToken"] ?? "",
        };
        host.Settings.Create();

        var jobs = new PluginContext(host, host.Site.DefaultCulture, PluginRequest.None, admin: true);
        foreach (var job in registry.StartJobs.Concat(registry.DailyJobs)) await job(jobs, CancellationToken.None);
        app.Lifetime.ApplicationStarted.Register(() => _ = host.DailyAsync(jobs, app.Lifetime.ApplicationStopping));

        // The site's uploads (the logo among them) from the uploads folder beside the program,
        // ahead of the routing that would hand every path to the plug-in.
        app.UseStaticFiles(new StaticFileOptions { RequestPath = "/uploads",
            FileProvider = new Microsoft.Extensions.FileProviders.PhysicalFileProvider(Path.Combine(AppContext.BaseDirectory, "uploads")) });
        app.UseRouting();
        app.Map("/{**path}", host.HandleAsync);
        return app;
    }

    /// <summary>The daily work, every 24 hours after the run at start.</summary>
    async Task DailyAsync(PluginContext ctx, CancellationToken stop)
    {
        using var timer = new PeriodicTimer(TimeSpan.FromHours(24));
        try
        {
            while (await timer.WaitForNextTickAsync(stop))
                foreach (var job in Registry.DailyJobs) await job(ctx, stop);
        }
        catch (OperationCanceledException) { }
    }

    static string H(string? s) => WebUtility.HtmlEncode(s ?? "");
    bool IsAdmin(HttpContext http) => http.Request.Cookies[AdminCookie] == Hash(AdminPassword);
    static string Hash(string s) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("norrero:" + s)));

    async Task HandleAsync(HttpContext http)
    {
        var path = http.Request.Path.Value ?? "/";
        var ct = http.RequestAborted;
        // An optional locale prefix: /en/guide is locale en, /guide the default.
        var locale = Site.DefaultCulture;
        var first = path.Trim('/').Split('/')[0];
        if (Site.Locales.Contains(first))
        {
            locale = first;
            path = "/" + string.Join('/', path.Trim('/').Split('/').Skip(1));
        }
        // Every visitor carries an antiforgery value that a form can repeat.
        if (string.IsNullOrEmpty(http.Request.Cookies[AntiforgeryCookie]))
        {
            var value = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            http.Response.Cookies.Append(AntiforgeryCookie, value, new CookieOptions { HttpOnly = true, SameSite = SameSiteMode.Lax, Path = "/" });
            http.Items[AntiforgeryCookie] = value;
        }

        if (path.StartsWith("/api/webhook/", StringComparison.Ordinal) && HttpMethods.IsPost(http.Request.Method))
            await WebhookAsync(http, path["/api/webhook/".Length..], ct);
        else if (path.StartsWith("/api/events/", StringComparison.Ordinal) && HttpMethods.IsPost(http.Request.Method))
            await EventAsync(http, path["/api/events/".Length..], ct);
        else if (path.StartsWith(Lodging.CheckinPath, StringComparison.Ordinal) && Lodging.Page(Uri.UnescapeDataString(path[Lodging.CheckinPath.Length..])) is { } page)
            await WriteHtml(http, 200, page);
        else if (path == "/admin" || path.StartsWith("/admin/", StringComparison.Ordinal))
            await AdminAsync(http, path, locale, ct);
        else
            await PublicAsync(http, path, locale, ct);
    }

    async Task<PluginRequest> RequestOf(HttpContext http, IReadOnlyDictionary<string, string> route)
    {
        var form = new Dictionary<string, string>(StringComparer.Ordinal);
        if (http.Request.HasFormContentType)
            foreach (var (k, v) in await http.Request.ReadFormAsync(http.RequestAborted)) form[k] = v.ToString();
        return new PluginRequest
        {
            IsPost = HttpMethods.IsPost(http.Request.Method),
            ClientIp = http.Connection.RemoteIpAddress?.ToString() ?? "local",
            Query = http.Request.Query.ToDictionary(q => q.Key, q => q.Value.ToString()),
            Form = form, Route = route,
            Cookies = http.Request.Cookies.Where(c => c.Key != AntiforgeryCookie)
                .Append(new(AntiforgeryCookie, http.Items[AntiforgeryCookie] as string ?? http.Request.Cookies[AntiforgeryCookie] ?? ""))
                .ToDictionary(c => c.Key, c => c.Value),
        };
    }

    // ------------------------------------------------------------------ public routes

    async Task PublicAsync(HttpContext http, string path, string locale, CancellationToken ct)
    {
        if (Registry.Match(Registry.Routes, path) is not var (route, values))
        {
            await WriteHtml(http, 404, Layout(locale, "404", "<h1>404</h1>", path, []));
            return;
        }
        var post = HttpMethods.IsPost(http.Request.Method);
        var method = post ? PluginMethod.Post : HttpMethods.IsGet(http.Request.Method) || HttpMethods.IsHead(http.Request.Method) ? PluginMethod.Get : 0;
        if (method == 0 || !route.Options.Methods.HasFlag(method))
        {
            http.Response.StatusCode = 405;
            return;
        }
        var request = await RequestOf(http, values);
        if (post && route.Options.PostsPerMinute > 0 && !Allowed(request.ClientIp + " " + route.Template, route.Options.PostsPerMinute))
        {
            http.Response.StatusCode = 429;
            return;
        }
        if (post && route.Options.Antiforgery
            && (request.F(AntiforgeryField).Length == 0 || request.F(AntiforgeryField) != request.Cookie(AntiforgeryCookie)))
        {
            await WriteHtml(http, 400, Layout(locale, "400", "<h1>400</h1><p>The form has expired. Please reload the page.</p>", path, []));
            return;
        }
        var ctx = new PluginContext(this, locale, request, IsAdmin(http));
        await SendAsync(http, await route.Handler(ctx, ct), locale, path, admin: false);
    }

    /// <summary>Counts a client's posts to a route in the last minute against its limit.</summary>
    bool Allowed(string key, int perMinute)
    {
        var q = _posts.GetOrAdd(key, _ => new Queue<DateTime>());
        lock (q)
        {
            var now = DateTime.UtcNow;
            while (q.Count > 0 && q.Peek() < now.AddMinutes(-1)) q.Dequeue();
            if (q.Count >= perMinute) return false;
            q.Enqueue(now);
            return true;
        }
    }

    /// <summary>Turns a plug-in's result into the response.</summary>
    async Task SendAsync(HttpContext http, PluginResult result, string locale, string path, bool admin)
    {
        foreach (var (name, value) in result.Headers) http.Response.Headers[name] = value;
        foreach (var c in result.Cookies)
            http.Response.Cookies.Append(c.Name, c.Value, new CookieOptions
                { Path = "/", HttpOnly = true, SameSite = SameSiteMode.Lax, MaxAge = c.MaxAge });
        if (result.RedirectUrl is { } url)
        {
            if (result.Message is { Length: > 0 } m)
                http.Response.Cookies.Append(FlashCookie, (result.MessageIsError ? "!" : "") + m, new CookieOptions { Path = "/" });
            http.Response.StatusCode = result.Status is >= 300 and < 400 ? result.Status : 302;
            http.Response.Headers.Location = url;
            return;
        }
        if (result.Body is { } body)
        {
            http.Response.StatusCode = result.Status;
            http.Response.ContentType = result.ContentType ?? "application/octet-stream";
            await http.Response.Body.WriteAsync(body, http.RequestAborted);
            return;
        }
        string html;
        if (result.Ui is { } ui) html = AdminLayout(http, result.Title, AdminUi.Render(ui, http.Request.Path + http.Request.QueryString));
        else if (result.Html is null) html = admin ? AdminLayout(http, "404", "<p>Not found.</p>") : Layout(locale, "404", "<h1>404</h1>", path, []);
        else if (!result.Layout) html = Document(locale, result.Title, Head(result), result.Html);
        else html = Layout(locale, result.Title, result.Html, path, result.Alternates, Head(result));
        await WriteHtml(http, result.Status, html);
    }

    static async Task WriteHtml(HttpContext http, int status, string html)
    {
        http.Response.StatusCode = status;
        http.Response.ContentType = "text/html; charset=utf-8";
        await http.Response.WriteAsync(html);
    }

    static string Head(PluginResult r) =>
        (r.Description is { Length: > 0 } d ? $"<meta name=\"description\" content=\"{H(d)}\">" : "")
        + string.Concat(r.Meta.Select(m => $"<meta name=\"{H(m.Key)}\" content=\"{H(m.Value)}\">"))
        + string.Concat(r.Alternates.Select(a => $"<link rel=\"alternate\" hreflang=\"{H(a.Key)}\" href=\"{H(a.Value)}\">"));

    static string Document(string locale, string title, string head, string body) =>
        $"<!doctype html><html lang=\"{H(locale)}\"><head><meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">"
        + $"<title>{H(title)}</title>{head}</head><body>{body}</body></html>";

    /// <summary>The minimal site layout: the site's name, its language links and the page.</summary>
    string Layout(string locale, string title, string body, string path, IReadOnlyList<KeyValuePair<string, string>> alternates, string head = "")
    {
        var langs = string.Join(" ", Site.Locales.Select(l =>
            $"<a href=\"{H(alternates.FirstOrDefault(a => a.Key == l).Value ?? Site.LocalePrefix(l) + path)}\" hreflang=\"{H(l)}\">{H(l.ToUpperInvariant())}</a>"));
        return Document(locale, title + " · " + Site.Name, head,
            $"<header><a href=\"{H(Site.LocalePrefix(locale))}/\">{H(Site.Name)}</a> <nav class=\"site-langs\">{langs}</nav></header><main>{body}</main>");
    }

    // ------------------------------------------------------------------ admin

    async Task AdminAsync(HttpContext http, string path, string locale, CancellationToken ct)
    {
        var post = HttpMethods.IsPost(http.Request.Method);
        if (path == "/admin/login" && post)
        {
            var form = await http.Request.ReadFormAsync(ct);
            if (form["password"].ToString() is { Length: > 0 } p && p == AdminPassword)
                http.Response.Cookies.Append(AdminCookie, Hash(AdminPassword), new CookieOptions { Path = "/", HttpOnly = true, SameSite = SameSiteMode.Lax });
            else
                http.Response.Cookies.Append(FlashCookie, "!Wrong password.", new CookieOptions { Path = "/" });
            http.Response.Redirect("/admin");
            return;
        }
        if (!IsAdmin(http))
        {
            if (path != "/admin") { http.Response.Redirect("/admin"); return; }
            await WriteHtml(http, 200, AdminLayout(http, "Sign in",
                "<form method=\"post\" action=\"/admin/login\"><label>Password <input type=\"password\" name=\"password\" required></label> <button type=\"submit\">Sign in</button></form>", menu: false));
            return;
        }
        var rest = path.StartsWith(AdminBase + "/", StringComparison.Ordinal) ? path[(AdminBase.Length + 1)..] : "";
        var match = Registry.Match(Registry.AdminPages, rest);
        var ctx = new PluginContext(this, Site.DefaultCulture, await RequestOf(http, match?.Values ?? new Dictionary<string, string>()), admin: true);
        if (path == "/admin")
        {
            var tiles = new StringBuilder();
            foreach (var tile in Registry.Tiles)
            {
                var s = await tile(ctx, ct);
                tiles.Append($"<div class=\"tile\"><a href=\"{H(s.Url)}\"><b>{H(s.Value)}</b> {H(s.Label)}</a><div>{H(s.Sub)}</div></div>");
            }
            await WriteHtml(http, 200, AdminLayout(http, "Dashboard", tiles.ToString()));
            return;
        }
        if (rest == "_settings")
        {
            await SettingsPageAsync(http, ctx, ct);
            return;
        }
        if (match is not var (page, _))
        {
            await WriteHtml(http, 404, AdminLayout(http, "404", "<p>Not found.</p>"));
            return;
        }
        await SendAsync(http, await page.Handler(ctx, ct), locale, path, admin: true);
    }

    /// <summary>The host's page for the settings the plug-in declared.</summary>
    async Task SettingsPageAsync(HttpContext http, PluginContext ctx, CancellationToken ct)
    {
        if (ctx.Request.IsPost)
        {
            foreach (var s in Registry.Settings)
                if (ctx.Request.Form.ContainsKey(s.Key)) Settings.Set(s.Key, ctx.Request.F(s.Key).Trim());
            await SendAsync(http, PluginResult.Redirect(AdminBase + "/_settings", "Saved."), ctx.Locale, "", admin: true);
            return;
        }
        var form = new StringBuilder("<form method=\"post\">");
        foreach (var group in Registry.Settings.GroupBy(s => s.GroupKey))
        {
            form.Append($"<fieldset><legend>{H(ctx.T(group.Key))}</legend>");
            foreach (var s in group)
            {
                var value = Settings.Get(s.Key) ?? "";
                form.Append($"<p><label for=\"set-{H(s.Key)}\">{H(ctx.T(s.LabelKey))}</label><br>");
                form.Append(s.Options.Count == 0
                    ? $"<input id=\"set-{H(s.Key)}\" name=\"{H(s.Key)}\" value=\"{H(value)}\">"
                    : $"<select id=\"set-{H(s.Key)}\" name=\"{H(s.Key)}\">" + string.Concat(s.Options.Select(o =>
                        $"<option value=\"{H(o.Value)}\"{(o.Value == value ? " selected" : "")}>{H(ctx.T(o.Label))}</option>")) + "</select>");
                form.Append($"<br><small>{H(ctx.T(s.HelpKey))}</small></p>");
            }
            form.Append("</fieldset>");
        }
        form.Append("<button type=\"submit\">Save</button></form>");
        await WriteHtml(http, 200, AdminLayout(http, "Settings", form.ToString()));
    }

    /// <summary>The admin layout: the menu of the plug-in's section, the message of the last redirect, the page.</summary>
    string AdminLayout(HttpContext http, string title, string body, bool menu = true)
    {
        var flash = http.Request.Cookies[FlashCookie];
        if (flash is not null) http.Response.Cookies.Delete(FlashCookie, new CookieOptions { Path = "/" });
        var message = flash is { Length: > 0 }
            ? $"<p class=\"flash{(flash.StartsWith('!') ? " error" : "")}\" role=\"status\">{H(flash.TrimStart('!'))}</p>" : "";
        var nav = menu ? "<nav class=\"admin-menu\"><a href=\"/admin\">Dashboard</a> | <b>" + H(Registry.Text(Site.DefaultCulture, Registry.AdminTitleKey)) + "</b>: "
            + string.Join(" | ", Registry.AdminLinks.Select(l => $"<a href=\"{AdminBase}/{H(l.Route)}\">{H(Registry.Text(Site.DefaultCulture, l.LabelKey))}</a>"))
            + "</nav>" : "";
        return Document(Site.DefaultCulture, title + " · Admin · " + Site.Name, "", $"<header>{H(Site.Name)} – Admin</header>{nav}{message}<main><h1>{H(title)}</h1>{body}</main>");
    }

    // ------------------------------------------------------------------ webhook and events

    /// <summary>Bearer webhook token: a caller who is not an admin. The admin cookie: an admin. Null: neither.</summary>
    bool? Caller(HttpContext http) =>
        IsAdmin(http) ? true
        : WebhookToken.Length > 0 && http.Request.Headers.Authorization.ToString() == "Bearer " + WebhookToken ? false : null;

    static async Task WriteJson(HttpContext http, int status, JsonNode? json)
    {
        http.Response.StatusCode = status;
        http.Response.ContentType = "application/json; charset=utf-8";
        await http.Response.WriteAsync(json?.ToJsonString(new JsonSerializerOptions
            { WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }) ?? "null");
    }

    static async Task<(bool Ok, JsonNode? Body)> BodyAsync(HttpContext http)
    {
        var text = await new StreamReader(http.Request.Body).ReadToEndAsync();
        try { return (true, text.Trim().Length == 0 ? new JsonObject() : JsonNode.Parse(text)); }
        catch (JsonException) { return (false, null); }
    }

    static JsonObject Failed(string message) => new() { ["status"] = "failed", ["message"] = message };

    async Task WebhookAsync(HttpContext http, string name, CancellationToken ct)
    {
        if (Caller(http) is not { } admin) { await WriteJson(http, 401, Failed("Sign in or send the webhook token.")); return; }
        if (!Registry.Operations.TryGetValue(name, out var op)) { await WriteJson(http, 404, Failed("No operation " + name + ".")); return; }
        if (op.Spec.NeedsAdmin && !admin) { await WriteJson(http, 403, Failed("Only an admin may run " + name + ".")); return; }
        var (ok, body) = await BodyAsync(http);
        if (!ok) { await WriteJson(http, 400, Failed("The body is not JSON.")); return; }
        var ctx = new PluginContext(this, Site.DefaultCulture, await RequestOf(http, new Dictionary<string, string>()), admin);
        await WriteJson(http, 200, await op.Handler(ctx, body, ct));
    }

    async Task EventAsync(HttpContext http, string name, CancellationToken ct)
    {
        if (Caller(http) is not { } admin) { await WriteJson(http, 401, Failed("Sign in or send the webhook token.")); return; }
        var (ok, body) = await BodyAsync(http);
        if (!ok) { await WriteJson(http, 400, Failed("The body is not JSON.")); return; }
        var ctx = new PluginContext(this, Site.DefaultCulture, PluginRequest.None, admin);
        await WriteJson(http, 200, new JsonArray([.. (await ctx.CollectAsync(name, body, ct)).Select(a => a.DeepClone())]));
    }
}
