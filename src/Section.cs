/*
 * Section kinds come with default icons and a rule for which kinds hold entry lists. The section
 * record reads string fields from its JSON data, decides whether it shows for a unit, and picks
 * the icon to display. Kinds are compared by exact, case-sensitive string match.
 */
using System.Text.Json.Nodes;

namespace NorreRo.Plugin.GuestGuide;

/// <summary>
/// Виды разделов гайда. Специфика раздела живёт в <see cref="Section.Data"/>.
/// </summary>
public static class SectionKind
{
    public const string Arrival = "arrival";
    public const string Apartment = "apartment";
    public const string Rules = "rules";
    public const string Help = "help";
    public const string Places = "places";
    public const string Closing = "closing";
    public const string Text = "text";

    /// <summary>
    /// IsKnown checks against this list, so a new kind must be added here as well as declared as a
    /// constant.
    /// </summary>
    public static readonly string[] All =
        [Arrival, Apartment, Rules, Help, Places, Closing, Text];

    /// <summary>
    /// A null kind gives false, and "Rules" is not known.
    /// </summary>
    public static bool IsKnown(string kind) => kind is not null && All.Contains(kind);

    /// <summary>Иконка по виду, когда она не задана в Icon раздела.</summary>
    public static string DefaultIcon(string kind) => kind switch
    {
        Arrival => "ti-map-pin",
        Apartment => "ti-home",
        Rules => "ti-list-check",
        Help => "ti-lifebuoy",
        Places => "ti-map-2",
        Closing => "ti-heart",
        _ => "ti-info-circle",
    };

    /// <summary>Виды разделов со списком записей.</summary>
    public static bool HasEntries(string kind) =>
        kind == Rules || kind == Help || kind == Places || kind == Closing || kind == Arrival;
}

/// <summary>
/// Раздел гайда. Юниты — в <see cref="Units"/>, пустой список значит «все».
/// </summary>
public sealed record Section(
    long Id,
    string Kind,
    string Slug,
    string Title,
    string Intro,
    string Body,
    string Icon,
    JsonObject Data,
    IReadOnlyList<long> Units,
    long Sort,
    bool Active
)
{
    /// <summary>Скалярное поле Data по имени; пусто, если нет или не строка.</summary>
    public string Get(string key) => Data[key] is JsonValue jv && jv.TryGetValue<string>(out var s) ? s : "";

    /// <summary>
    /// With Units [3,5], unitId 4 gives false, while unitId 0 gives true.
    /// </summary>
    public bool AppliesTo(long unitId) => Units.Count == 0 || unitId == 0 || Units.Contains(unitId);
    /// <summary>
    /// An empty Icon falls back to the kind default, so Text or an unknown kind gets
    /// "ti-info-circle".
    /// </summary>
    public string ShownIcon => Icon.Length > 0 ? Icon : SectionKind.DefaultIcon(Kind);
}
