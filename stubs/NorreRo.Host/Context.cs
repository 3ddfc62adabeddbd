// Stand-in host: the context a plug-in handler runs in (IPluginContext) - the request, the site
// from the settings file, the stored settings, events, strings and template parts.
using System.Globalization;
using System.Net;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using NorreRo.Plugin;

namespace NorreRo.Host;

public sealed record SiteInfo(string Name, string Origin, IReadOnlyList<string> Locales, string DefaultCulture, string LogoUrl)
    : IPluginSite
{
    public string LocalePrefix(string locale) => locale == DefaultCulture ? "" : "/" + locale;
    public string ImageUrl(string url, int width) => url;
    public string? ImageFocus(string url) => null;
}

public sealed class PluginRequest : IPluginRequest
{
    public static readonly PluginRequest None = new();
    public bool IsPost { get; init; }
    public string ClientIp { get; init; } = "local";
    public IReadOnlyDictionary<string, string> Query { get; init; } = new Dictionary<string, string>();
    public IReadOnlyDictionary<string, string> Form { get; init; } = new Dictionary<string, string>();
    public IReadOnlyDictionary<string, string> Route { get; init; } = new Dictionary<string, string>();
    public IReadOnlyDictionary<string, string> Cookies { get; init; } = new Dictionary<string, string>();
    public string Action => F("action");
    public string Q(string name) => Query.GetValueOrDefault(name) ?? "";
    public string R(string name) => Route.GetValueOrDefault(name) ?? "";
    public string F(string name) => Form.GetValueOrDefault(name) ?? "";
    public string Cookie(string name) => Cookies.GetValueOrDefault(name) ?? "";
}

/// <summary>The host's own settings table, read back with the plug-in's declared defaults.</summary>
public sealed class HostSettings(SqliteData db, Registry registry) : IPluginSettings
{
    public string? Get(string key)
    {
        using var c = db.Open();
        using var cmd = c.CreateCommand();
        cmd.CommandText = "SELECT value FROM host_settings WHERE key = $k";
        cmd.Parameters.AddWithValue("$k", key);
        return cmd.ExecuteScalar() as string ?? registry.Settings.FirstOrDefault(s => s.Key == key)?.Default;
    }

    public void Set(string key, string value)
    {
        using var c = db.Open();
        using var cmd = c.CreateCommand();
        cmd.CommandText = "INSERT INTO host_settings (key, value) VALUES ($k, $v) ON CONFLICT(key) DO UPDATE SET value = $v";
        cmd.Parameters.AddWithValue("$k", key);
        cmd.Parameters.AddWithValue("$v", value);
        cmd.ExecuteNonQuery();
    }

    public void Create()
    {
        using var c = db.Open();
        using var cmd = c.CreateCommand();
        cmd.CommandText = "CREATE TABLE IF NOT EXISTS host_settings (key TEXT PRIMARY KEY, value TEXT NOT NULL)";
        cmd.ExecuteNonQuery();
    }
}

public sealed class PluginContext(HostApp host, string locale, PluginRequest request, bool admin) : IPluginContext, IPluginEvents, IPluginUser
{
    public string Locale => locale;
    public IPluginData Data => host.Data;
    public IPluginRequest Request => request;
    public IPluginSite Site => host.Site;
    public IPluginSettings Settings => host.Settings;
    public IPluginEvents Events => this;
    public IPluginUser User => this;
    public bool IsAdmin => admin;
    public string Antiforgery => $"<input type=\"hidden\" name=\"{HostApp.AntiforgeryField}\" value=\"{WebUtility.HtmlEncode(request.Cookie(HostApp.AntiforgeryCookie))}\">";

    public string T(string key, params object?[] args)
    {
        var text = host.Registry.Text(locale, key);
        return args.Length == 0 ? text : string.Format(CultureInfo.InvariantCulture, text, args);
    }

    /// <summary>
    /// The part's default markup: {{#if x}}...{{/if}} kept only when x has a value, {{name}} filled
    /// from values, HTML-escaped unless the part marks the placeholder as HTML.
    /// </summary>
    public string RenderPart(string name, IReadOnlyDictionary<string, string> values)
    {
        if (!host.Registry.Parts.TryGetValue(name, out var part)) return "";
        string V(string key) => values.GetValueOrDefault(key) ?? "";
        var html = Regex.Replace(part.Default, @"\{\{#if (\w+)\}\}(.*?)\{\{/if\}\}",
            m => V(m.Groups[1].Value).Length > 0 ? m.Groups[2].Value : "", RegexOptions.Singleline);
        return Regex.Replace(html, @"\{\{(\w+)\}\}", m =>
            part.Placeholders.Any(p => p.Name == m.Groups[1].Value && p.Html) ? V(m.Groups[1].Value) : WebUtility.HtmlEncode(V(m.Groups[1].Value)));
    }

    public void Log(string message) => Console.WriteLine("[guestguide] " + message);

    public Task<IReadOnlyList<JsonNode>> CollectAsync(string name, JsonNode? payload, CancellationToken ct = default) =>
        host.Registry.CollectAsync(this, name, payload, host.Lodging.Answerers, ct);
}
