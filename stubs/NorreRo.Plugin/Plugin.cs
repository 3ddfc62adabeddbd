// Stand-in for the NorreRo host's plug-in SDK: the builder, context and request contracts that
// Guest Guide calls, in the forms in which it calls them. The host stand-in implements them.
using System.Text.Json.Nodes;

namespace NorreRo.Plugin;

public delegate Task<PluginResult> PluginHandler(IPluginContext ctx, CancellationToken ct);
public delegate Task<JsonNode?> PluginOperationHandler(IPluginContext ctx, JsonNode? args, CancellationToken ct);
public delegate Task<JsonNode?> PluginEventHandler(IPluginContext ctx, JsonNode? payload, CancellationToken ct);
public delegate Task PluginJob(IPluginContext ctx, CancellationToken ct);

/// <summary>What a plug-in registers while it is built.</summary>
public interface IPluginBuilder
{
    IPluginAdmin Admin { get; }
    IDataBuilder Data { get; }
    void Route(string template, PluginHandler handler, PublicRouteOptions? options = null);
    void TemplatePart(TemplatePartSpec spec);
    void Operation(PluginOperationSpec spec, PluginOperationHandler handler);
    void Strings(string locale, IReadOnlyDictionary<string, string> texts);
    void Setting(PluginSetting setting);
    void On(string eventName, PluginEventHandler handler);
    void AtStart(PluginJob job);
    void Daily(PluginJob job);
}

public interface IPluginAdmin
{
    IAdminSection Section(string titleKey, string icon, AdminGroup group, int order);
    void Tile(Func<IPluginContext, CancellationToken, Task<UiStat>> tile);
}

public interface IAdminSection
{
    void Page(string route, string? titleKey, PluginHandler handler);
    void Link(string labelKey, string route, string icon, string[]? children = null);
}

public enum AdminGroup { Content, Bookings, Settings }

[Flags]
public enum PluginMethod { Get = 1, Post = 2 }

public sealed class PublicRouteOptions
{
    public PluginMethod Methods { get; init; } = PluginMethod.Get;
    public bool Antiforgery { get; init; }
    /// <summary>Posts a client may send per minute; 0 = no limit.</summary>
    public int PostsPerMinute { get; init; }
}

public sealed record TemplatePlaceholder(string Name, string LabelKey, bool Html);

public sealed record TemplatePartSpec(string Name, string TitleKey, string Default)
{
    public string? Help { get; init; }
    public IReadOnlyList<TemplatePlaceholder> Placeholders { get; init; } = [];
}

public sealed class PluginOperationSpec(string name, string description, string example = "{}",
    bool mutates = false, bool needsAdmin = false, bool undoOfRevert = false)
{
    public string Name => name;
    public string Description => description;
    public string Example => example;
    public bool Mutates => mutates;
    public bool NeedsAdmin => needsAdmin;
    public bool UndoOfRevert => undoOfRevert;
}

/// <summary>A setting the host stores and shows on the plug-in's settings page.</summary>
public sealed record PluginSetting(string Key, string LabelKey, string HelpKey, string Default = "")
{
    public string GroupKey { get; init; } = "";
    public IReadOnlyList<UiOption> Options { get; init; } = [];
}

public interface IPluginContext
{
    string Locale { get; }
    IPluginData Data { get; }
    IPluginRequest Request { get; }
    IPluginSite Site { get; }
    IPluginSettings Settings { get; }
    IPluginEvents Events { get; }
    IPluginUser User { get; }
    /// <summary>The hidden form field that a post to an antiforgery route must carry.</summary>
    string Antiforgery { get; }
    string T(string key, params object?[] args);
    string RenderPart(string name, IReadOnlyDictionary<string, string> values);
    void Log(string message);
}

public interface IPluginRequest
{
    bool IsPost { get; }
    /// <summary>The posted "action" field, or "".</summary>
    string Action { get; }
    string ClientIp { get; }
    IReadOnlyDictionary<string, string> Query { get; }
    IReadOnlyDictionary<string, string> Form { get; }
    string Q(string name);
    string R(string name);
    string F(string name);
    string Cookie(string name);
}

public interface IPluginSite
{
    string Name { get; }
    string Origin { get; }
    IReadOnlyList<string> Locales { get; }
    string DefaultCulture { get; }
    string LogoUrl { get; }
    string LocalePrefix(string locale);
    string ImageUrl(string url, int width);
    string? ImageFocus(string url);
}

public interface IPluginSettings { string? Get(string key); }

public interface IPluginUser { bool IsAdmin { get; } }

public interface IPluginEvents
{
    /// <summary>Asks every answerer of the event and returns their non-null answers.</summary>
    Task<IReadOnlyList<JsonNode>> CollectAsync(string name, JsonNode? payload, CancellationToken ct = default);
}

public sealed record PluginCookie(string Name, string Value, TimeSpan MaxAge);

/// <summary>What a route, page or handler answers; the host turns it into the response.</summary>
public sealed record PluginResult
{
    public int Status { get; init; } = 200;
    public string? RedirectUrl { get; init; }
    public string? Message { get; init; }
    public bool MessageIsError { get; init; }
    public string? Html { get; init; }
    public UiNode? Ui { get; init; }
    public string Title { get; init; } = "";
    public string? Description { get; init; }
    public IReadOnlyList<KeyValuePair<string, string>> Meta { get; init; } = [];
    public byte[]? Body { get; init; }
    public string? ContentType { get; init; }
    public bool Layout { get; init; } = true;
    public IReadOnlyList<KeyValuePair<string, string>> Headers { get; init; } = [];
    public IReadOnlyList<PluginCookie> Cookies { get; init; } = [];
    public IReadOnlyList<KeyValuePair<string, string>> Alternates { get; init; } = [];

    public static PluginResult Redirect(string url, string? message = null, bool error = false) =>
        new() { Status = 302, RedirectUrl = url, Message = message, MessageIsError = error };

    public static PluginResult Page(string html, string title, string? description = null,
        IEnumerable<KeyValuePair<string, string>>? meta = null) =>
        new() { Html = html, Title = title, Description = description, Meta = meta?.ToList() ?? [] };

    public static PluginResult Page(UiNode ui, string title) => new() { Ui = ui, Title = title };
    public static PluginResult NotFound() => new() { Status = 404 };
    public static PluginResult File(byte[] body, string contentType) => new() { Body = body, ContentType = contentType };

    public PluginResult WithHeader(string name, string value) => this with { Headers = [.. Headers, new(name, value)] };
    public PluginResult WithCookie(string name, string value, TimeSpan maxAge) =>
        this with { Cookies = [.. Cookies, new PluginCookie(name, value, maxAge)] };
    public PluginResult WithStatus(int status) => this with { Status = status };
    public PluginResult WithoutLayout() => this with { Layout = false };
    public PluginResult WithAlternates(IEnumerable<KeyValuePair<string, string>> alternates) =>
        this with { Alternates = alternates.ToList() };
}
