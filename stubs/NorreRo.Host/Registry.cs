// Stand-in host: what the plug-in registers while it is built (IPluginBuilder), kept for serving.
using System.Text.Json.Nodes;
using NorreRo.Plugin;

namespace NorreRo.Host;

public sealed record Route(string Template, PluginHandler Handler, PublicRouteOptions Options);
public sealed record AdminLink(string LabelKey, string Route, string Icon, string[] Children);

public sealed class Registry(SqliteData data) : IPluginBuilder, IPluginAdmin, IAdminSection
{
    public List<Route> Routes { get; } = [];
    public List<Route> AdminPages { get; } = [];
    public List<AdminLink> AdminLinks { get; } = [];
    public string AdminTitleKey { get; private set; } = "";
    public string AdminIcon { get; private set; } = "";
    public List<Func<IPluginContext, CancellationToken, Task<UiStat>>> Tiles { get; } = [];
    public Dictionary<string, TemplatePartSpec> Parts { get; } = new(StringComparer.Ordinal);
    public Dictionary<string, (PluginOperationSpec Spec, PluginOperationHandler Handler)> Operations { get; } = new(StringComparer.Ordinal);
    public Dictionary<string, IReadOnlyDictionary<string, string>> Texts { get; } = new(StringComparer.Ordinal);
    public List<PluginSetting> Settings { get; } = [];
    public List<(string Name, PluginEventHandler Handler)> Events { get; } = [];
    public List<PluginJob> StartJobs { get; } = [];
    public List<PluginJob> DailyJobs { get; } = [];

    public IPluginAdmin Admin => this;
    public IDataBuilder Data => data;

    public void Route(string template, PluginHandler handler, PublicRouteOptions? options = null) =>
        Routes.Add(new Route(template, handler, options ?? new PublicRouteOptions()));
    public void TemplatePart(TemplatePartSpec spec) => Parts[spec.Name] = spec;
    public void Operation(PluginOperationSpec spec, PluginOperationHandler handler) => Operations[spec.Name] = (spec, handler);
    public void Strings(string locale, IReadOnlyDictionary<string, string> texts) => Texts[locale] = texts;
    public void Setting(PluginSetting setting) => Settings.Add(setting);
    public void On(string eventName, PluginEventHandler handler) => Events.Add((eventName, handler));
    public void AtStart(PluginJob job) => StartJobs.Add(job);
    public void Daily(PluginJob job) => DailyJobs.Add(job);

    public IAdminSection Section(string titleKey, string icon, AdminGroup group, int order)
    {
        AdminTitleKey = titleKey;
        AdminIcon = icon;
        return this;
    }

    public void Tile(Func<IPluginContext, CancellationToken, Task<UiStat>> tile) => Tiles.Add(tile);
    public void Page(string route, string? titleKey, PluginHandler handler) =>
        AdminPages.Add(new Route(route, handler, new PublicRouteOptions { Methods = PluginMethod.Get | PluginMethod.Post }));
    public void Link(string labelKey, string route, string icon, string[]? children = null) =>
        AdminLinks.Add(new AdminLink(labelKey, route, icon, children ?? []));

    /// <summary>The text of a key in a locale, else in English, else the key itself.</summary>
    public string Text(string locale, string key) =>
        Texts.TryGetValue(locale, out var t) && t.TryGetValue(key, out var s) ? s
        : Texts.TryGetValue("en", out var en) && en.TryGetValue(key, out var e) ? e : key;

    /// <summary>
    /// The route whose template fits the path, the one with most literal segments first; its
    /// {name} segments are handed back as route values.
    /// </summary>
    public static (Route Route, Dictionary<string, string> Values)? Match(IEnumerable<Route> routes, string path)
    {
        var parts = path.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries);
        (Route, Dictionary<string, string>)? best = null;
        var bestScore = -1;
        foreach (var r in routes)
        {
            var t = r.Template.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (t.Length != parts.Length) continue;
            var values = new Dictionary<string, string>(StringComparer.Ordinal);
            var score = 0;
            for (var i = 0; i < t.Length && score >= 0; i++)
                if (t[i].StartsWith('{') && t[i].EndsWith('}')) values[t[i][1..^1]] = Uri.UnescapeDataString(parts[i]);
                else if (t[i] == parts[i]) score++;
                else score = -1;
            if (score > bestScore) (best, bestScore) = ((r, values), score);
        }
        return best;
    }

    /// <summary>Runs every answerer of the event and keeps the answers that are not null.</summary>
    public async Task<IReadOnlyList<JsonNode>> CollectAsync(IPluginContext ctx, string name, JsonNode? payload,
        IEnumerable<(string Name, PluginEventHandler Handler)> others, CancellationToken ct)
    {
        var answers = new List<JsonNode>();
        foreach (var (n, handler) in Events.Concat(others))
            if (n == name && await handler(ctx, payload?.DeepClone(), ct) is { } answer) answers.Add(answer);
        return answers;
    }
}
