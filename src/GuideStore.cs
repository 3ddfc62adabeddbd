/*
 * Reads and writes the guest guide's four tables: units, information sections, the places listed
 * under sections, and per-locale translations of the text fields guests read. Rows become
 * immutable records through UnitOf, SectionOf and EntryOf, which fill in defaults for missing or
 * unknown values, and every list read is ordered by sort and then by id. TextsAsync loads
 * translation rows into a GuideTexts lookup, and GuideTexts.For overlays them on a record, keeping
 * the base text wherever no translation exists. SetTextsAsync and DeleteTextsAsync maintain the
 * translation rows, while FreeSlugAsync and NextSortAsync supply a slug and a sort value when a
 * new row is written.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json.Nodes;
using NorreRo.Plugin;

namespace NorreRo.Plugin.GuestGuide;

/// <summary>
/// Access to the guide's three real tables and to its translation table.
///
/// Every machine value lives in one language, the base. The translation table
/// holds text only where a guest is meant to read it.
/// </summary>
public sealed class GuideStore(IPluginData data)
{
    /// <summary>
    /// The only state the store holds; each table property below asks it for the table by name on
    /// every access.
    /// </summary>
    private readonly IPluginData _data = data;

    /// <summary>
    /// Units, Sections and Entries hold base-language rows; the record builders below turn those
    /// rows into Unit, Section and Entry.
    /// </summary>
    public IDataTable Units => _data.Table(TUnits);
    public IDataTable Sections => _data.Table(TSections);
    public IDataTable Entries => _data.Table(TEntries);

    /// <summary>Translations of the guide's text fields.</summary>
    public IDataTable Texts => _data.Table(TTexts);

    /// <summary>
    /// The text columns that may be translated, keyed by the kind that owns them.
    /// </summary>
    /// <remarks>
    /// Whitelisting matters: a section's `data` JSON is not text.
    /// </remarks>
    public static readonly IReadOnlyDictionary<string, string[]> Translatable =
        new Dictionary<string, string[]>
        {
            ["unit"] = ["name", "summary", "access", "checkout_notes", "appliances", "ob_travel", "ob_checkin", "ob_keys"],
            ["section"] = ["title", "intro", "body"],
            ["entry"] = ["name", "text", "category", "hours", "distance", "discount"],
        };

    // ---- schema ----

    public const string TUnits = "units";
    public const string TSections = "sections";
    public const string TEntries = "entries";
    public const string TTexts = "texts";

    /// <summary>
    /// Slugs a unit may not take.
    /// </summary>
    public static readonly string[] ReservedUnitSlugs = ["info", "qr", "assets", "print", "g"];

    /// <summary>Declare the tables.</summary>
    public static void Declare(IDataBuilder b)
    {
        // The unique index on slug is what UnitBySlugAsync relies on to return a single row, and
        // FreeSlugAsync looks up this same column before handing out a slug.
        b.Table(TUnits, t => t
            .Text("slug", true, false, "")
            .Text("name", true, false, "")
            .Text("summary")
            .Text("image")
            .Text("wifi_name")
            .Text("wifi_pass")
            .Text("access")
            .Text("check_in")
            .Text("check_out")
            .Text("checkout_notes")
            .Text("appliances")
            // "key" or "open"; anything unknown is treated as "key", the safe side.
            .Text("secret_mode")
            .Text("qr_key")
            .Bool("wifi_qr", false, "1")
            .Text("source")
            .Int("sort", false, "0")
            .Bool("active", false, "1")
            .Text("ob_travel")
            .Text("ob_checkin")
            .Text("ob_keys")
            .UniqueIndex("slug"));

        // Sections have their own unique slug index, so section slugs and unit slugs are checked
        // separately and never against each other.
        b.Table(TSections, t => t
            .Text("kind", true, false, "text")
            .Text("slug", true, false, "")
            .Text("title")
            .Text("intro")
            .Text("body")
            .Text("icon")
            .Json("data")
            // Ids of units, comma separated.
            .Text("units")
            .Int("sort", false, "0")
            .Bool("active", false, "1")
            .UniqueIndex("slug"));

        // The section_id index serves EntriesAsync, which filters on that column for every
        // section.
        b.Table(TEntries, t => t
            .Int("section_id", true, "0")
            .Text("name")
            .Text("text")
            .Text("category")
            .Text("icon")
            .Text("image")
            .Text("address")
            .Text("map_url")
            .Text("phone")
            .Text("whatsapp")
            .Text("web_url")
            .Text("hours")
            .Text("distance")
            .Text("discount")
            .Text("units")
            .Int("sort", false, "0")
            .Bool("active", false, "1")
            .Index("section_id"));

        // The translation table holds text only. Every machine value is stored once,
        // in the base language.
        b.Table(TTexts, t => t
            .Text("kind", true, false, "")
            .Int("item_id", true, "0")
            .Text("locale", true, false, "")
            .Text("field", true, false, "")
            .Text("value")
            .UniqueIndex("kind", "item_id", "locale", "field")
            .Index("locale"));
    }

    // ---- rows <-> records ----

    /// <summary>A unit read out of its row.</summary>
    public static Unit UnitOf(DataRow r) => new(
        Id: r.Id,
        Slug: r.Text("slug"),
        Name: r.Text("name"),
        Summary: r.Text("summary"),
        Image: r.Text("image"),
        WifiName: r.Text("wifi_name"),
        WifiPass: r.Text("wifi_pass"),
        Access: r.Text("access"),
        CheckIn: r.Text("check_in"),
        CheckOut: r.Text("check_out"),
        CheckoutNotes: r.Text("checkout_notes"),
        Appliances: r.Text("appliances"),
        SecretMode: string.Equals(r.Text("secret_mode"), "open", StringComparison.Ordinal) ? "open" : "key",
        QrKey: r.Text("qr_key"),
        WifiQr: r.IsNull("wifi_qr") || r.Bool("wifi_qr"),
        Source: r.Text("source"),
        Sort: r.Int("sort"),
        Active: r.IsNull("active") || r.Bool("active"),
        ObTravel: r.Text("ob_travel"),
        ObCheckin: r.Text("ob_checkin"),
        ObKeys: r.Text("ob_keys"));

    /// <summary>A section read out of its row.</summary>
    public static Section SectionOf(DataRow r) => new(
        Id: r.Id,
        Kind: SectionKind.IsKnown(r.Text("kind")) ? r.Text("kind") : "text",
        Slug: r.Text("slug"),
        Title: r.Text("title"),
        Intro: r.Text("intro"),
        Body: r.Text("body"),
        Icon: r.Text("icon"),
        Data: r.Json("data") as JsonObject ?? new JsonObject(),
        Units: Ids(r.Text("units")),
        Sort: r.Int("sort"),
        Active: r.IsNull("active") || r.Bool("active"));

    /// <summary>A place read out of its row.</summary>
    public static Entry EntryOf(DataRow r) => new(
        Id: r.Id,
        SectionId: r.Int("section_id"),
        Name: r.Text("name"),
        Text: r.Text("text"),
        Category: r.Text("category"),
        Icon: r.Text("icon"),
        Image: r.Text("image"),
        Address: r.Text("address"),
        MapUrl: r.Text("map_url"),
        Phone: r.Text("phone"),
        Whatsapp: r.Text("whatsapp"),
        WebUrl: r.Text("web_url"),
        Hours: r.Text("hours"),
        Distance: r.Text("distance"),
        Discount: r.Text("discount"),
        Units: Ids(r.Text("units")),
        Sort: r.Int("sort"),
        Active: r.IsNull("active") || r.Bool("active"));

    /// <summary>"3,1,2" into [3, 1, 2]; invalid and repeated ids dropped.</summary>
    public static IReadOnlyList<long> Ids(string text) => text
        .Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
        .Select(x => long.TryParse(x, NumberStyles.None, CultureInfo.InvariantCulture, out var id) ? id : 0L)
        .Where(x => x > 0)
        .Distinct()
        .ToList();

    /// <summary>[3, 1, 2] into "1,2,3"; sorted, invalid and repeated ids dropped.</summary>
    public static string IdList(IEnumerable<long> ids) => string.Join(",",
        ids.Where(x => x > 0).Distinct().OrderBy(x => x)
            .Select(x => x.ToString(CultureInfo.InvariantCulture)));

    // ---- reads ----

    public async Task<IReadOnlyList<Unit>> UnitsAsync(CancellationToken ct = default) =>
        (await Units.QueryAsync(DataQuery.Everything, ct)).Select(UnitOf).OrderBy(u => u.Sort).ThenBy(u => u.Id).ToList();

    public async Task<Unit?> UnitAsync(long id, CancellationToken ct = default) =>
        id > 0 && await Units.GetAsync(id, ct) is { } row ? UnitOf(row) : null;

    public async Task<Unit?> UnitBySlugAsync(string slug, CancellationToken ct = default) =>
        slug.Length > 0 && await Units.FindAsync(DataQuery.Everything.Eq("slug", slug), ct) is { } row
            ? UnitOf(row) : null;

    public async Task<IReadOnlyList<Section>> SectionsAsync(CancellationToken ct = default) =>
        (await Sections.QueryAsync(DataQuery.Everything, ct)).Select(SectionOf).OrderBy(s => s.Sort).ThenBy(s => s.Id).ToList();

    public async Task<Section?> SectionAsync(long id, CancellationToken ct = default) =>
        id > 0 && await Sections.GetAsync(id, ct) is { } row ? SectionOf(row) : null;

    public async Task<Section?> SectionBySlugAsync(string slug, CancellationToken ct = default) =>
        slug.Length > 0 && await Sections.FindAsync(DataQuery.Everything.Eq("slug", slug), ct) is { } row
            ? SectionOf(row) : null;

    public async Task<IReadOnlyList<Entry>> EntriesAsync(long sectionId, CancellationToken ct = default) =>
        (await Entries.QueryAsync(DataQuery.Everything.Eq("section_id", sectionId), ct))
        .Select(EntryOf).OrderBy(e => e.Sort).ThenBy(e => e.Id).ToList();

    /// <summary>Every place, whatever section owns it.</summary>
    public async Task<IReadOnlyList<Entry>> AllEntriesAsync(CancellationToken ct = default) =>
        (await Entries.QueryAsync(DataQuery.Everything, ct)).Select(EntryOf).OrderBy(e => e.Sort).ThenBy(e => e.Id).ToList();

    public async Task<Entry?> EntryAsync(long id, CancellationToken ct = default) =>
        id > 0 && await Entries.GetAsync(id, ct) is { } row ? EntryOf(row) : null;

    /// <summary>One locale's text set.</summary>
    /// <remarks>`locale: null` yields every language at once, one pass over the table.</remarks>
    public async Task<GuideTexts> TextsAsync(string? locale, CancellationToken ct = default)
    {
        // A null locale leaves out the locale filter, so the lookup holds every language; the
        // locale is part of each key, so one GuideTexts can answer for any of them.
        var query = locale is null ? DataQuery.Everything : DataQuery.Everything.Eq("locale", locale);
        var rows = (await Texts.QueryAsync(query, ct))
            .Select(r => (Kind: r.Text("kind"), ItemId: r.Int("item_id"),
                          Locale: r.Text("locale"), Field: r.Text("field"), Value: r.Text("value")));
        return new GuideTexts(rows);
    }

    /// <summary>Every translation of one node: <c>locale -> field -> text</c>.</summary>
    public async Task<Dictionary<string, Dictionary<string, string>>> TextsOfAsync(
        string kind, long id, CancellationToken ct = default)
    {
        // Groups the node's rows by locale, then by field; the unique index on kind, item_id,
        // locale and field keeps each field to one row per locale.
        var result = new Dictionary<string, Dictionary<string, string>>(StringComparer.Ordinal);
        foreach (var row in await Texts.QueryAsync(
                     DataQuery.Everything.Eq("kind", kind).Eq("item_id", id), ct))
        {
            if (!result.TryGetValue(row.Text("locale"), out var fields))
                result[row.Text("locale")] = fields = new Dictionary<string, string>(StringComparer.Ordinal);
            fields[row.Text("field")] = row.Text("value");
        }
        return result;
    }

    /// <summary>Write one locale's text set for one node. An empty value removes the row.</summary>
    public async Task SetTextsAsync(string kind, long id, string locale,
        IReadOnlyDictionary<string, string> values, CancellationToken ct = default)
    {
        // A kind with no entry in Translatable writes nothing and raises no error, so a mistyped
        // kind is simply ignored.
        if (!Translatable.TryGetValue(kind, out var fields)) return;

        foreach (var (field, value) in values)
        {
            // Fields outside the whitelist are skipped one by one, which keeps non-text columns
            // such as a section's data JSON out of the table even if the caller sends them.
            if (!fields.Contains(field)) continue;

            // The four-part key matches the unique index, so FindAsync returns at most one row per
            // field; each field costs one lookup plus at most one write.
            var key = DataQuery.Everything.Eq("kind", kind).Eq("item_id", id)
                .Eq("locale", locale).Eq("field", field);
            var row = await Texts.FindAsync(key, ct);

            // Blank here means only whitespace, for example "  ". The value is judged after
            // trimming but stored as given, so surrounding spaces on real text are kept.
            if (value.Trim().Length == 0)
            {
                if (row is not null) await Texts.DeleteAsync(row.Id, ct);
            }
            else if (row is null)
            {
                await Texts.InsertAsync(new Dictionary<string, object?>
                {
                    ["kind"] = kind, ["item_id"] = id, ["locale"] = locale,
                    ["field"] = field, ["value"] = value,
                }, ct);
            }
            else if (row.Text("value") != value)
            {
                // An update happens only when the text differs, so sending an unchanged form
                // produces no writes.
                await Texts.UpdateAsync(row.Id, new Dictionary<string, object?> { ["value"] = value }, ct);
            }
        }
    }

    /// <summary>Drop every translation of a node. Deleting a
    /// node has to sweep up the rows it left behind.</summary>
    public Task DeleteTextsAsync(string kind, long id, CancellationToken ct = default) =>
        Texts.DeleteWhereAsync(DataQuery.Everything.Eq("kind", kind).Eq("item_id", id), ct);

    // ---- write helpers ----

    /// <summary>A slug for a row, unused and unreserved; taken ones take a suffix.</summary>
    /// <param name="wanted">The text the author gave, or nothing.</param>
    /// <param name="table">Where the slug has to be unused.</param>
    /// <param name="exceptId">The row being edited itself, which may keep its own slug.</param>
    /// <param name="unit">True for the units table; a unit may not take a reserved slug.</param>
    public async Task<string> FreeSlugAsync(IDataTable table, string wanted, long exceptId, bool unit,
        CancellationToken ct = default)
    {
        // With no usable text, units fall back to "unit" and every other table to "info"; "info"
        // is reserved only for units, so it is never skipped for sections.
        var baseSlug = GuideText.Slug(wanted);
        if (baseSlug.Length == 0) baseSlug = unit ? "unit" : "info";

        // Tries up to 499 names. With a base of "loft", the candidates are "loft", then "loft-2",
        // "loft-3" and so on.
        for (var n = 1; n < 500; n++)
        {
            // n starts at 1, so the first candidate is the bare base slug and suffixes begin at
            // "-2" instead of "-1".
            var candidate = n == 1 ? baseSlug : $"{baseSlug}-{n.ToString(CultureInfo.InvariantCulture)}";
            // A reserved candidate is passed over without a lookup. For a unit asking for "print",
            // the bare name is skipped and "print-2" is tried next.
            if (unit && ReservedUnitSlugs.Contains(candidate)) continue;

            var taken = await table.FindAsync(DataQuery.Everything.Eq("slug", candidate), ct);
            // A slug held by the row being edited counts as free. If row 7 owns "loft" and row 7
            // is saved again, it keeps "loft"; a new row with exceptId 0 would get "loft-2".
            if (taken is null || taken.Id == exceptId) return candidate;
        }
        // All 499 taken; a random tail is still better than a clash.
        return $"{baseSlug}-{Guid.NewGuid().ToString("N")[..6]}";
    }

    /// <summary>The next <c>sort</c> value for a new row: ten past the largest, or 10 for none.</summary>
    public static async Task<long> NextSortAsync(IDataTable table, DataQuery where, CancellationToken ct = default)
    {
        var rows = await table.QueryAsync(where, ct);
        // Existing sort values 10 and 30 give 40. Values are not compacted, so gaps left by
        // deleted rows remain.
        return rows.Count == 0 ? 10 : rows.Max(r => r.Int("sort")) + 10;
    }
}

/// <summary>Translation lookups, loaded once per request.</summary>
/// <remarks>
/// Keyed by node; an absent pair falls through to the base language. Blank
/// translations are ignored.
/// </remarks>
public sealed class GuideTexts
{
    /// <summary>
    /// Keyed by kind, item id, locale and field together. String parts compare with ordinary string
    /// equality, so "de" and "DE" are different locales.
    /// </summary>
    private readonly Dictionary<(string, long, string, string), string> _map = new();

    /// <summary>
    /// Rows that are blank after trimming never enter the map, so Get falls back to the base text
    /// and Has reports false for them, just as if no row existed.
    /// </summary>
    public GuideTexts(IEnumerable<(string Kind, long ItemId, string Locale, string Field, string Value)> rows)
    {
        foreach (var row in rows)
        {
            if (row.Value.Trim().Length > 0)
                _map[(row.Kind, row.ItemId, row.Locale, row.Field)] = row.Value;
        }
    }

    /// <summary>
    /// fallback is usually the base-language value taken from the record itself, as the For methods
    /// pass it.
    /// </summary>
    public string Get(string kind, long id, string locale, string field, string fallback) =>
        _map.TryGetValue((kind, id, locale, field), out var value) ? value : fallback;

    /// <summary>
    /// True only for a non-blank stored translation, so callers can tell whether a field is
    /// translated or only showing base text.
    /// </summary>
    public bool Has(string kind, long id, string locale, string field) =>
        _map.ContainsKey((kind, id, locale, field));

    /// <summary>
    /// The with expression copies the unit and replaces only the eight fields listed under "unit"
    /// in Translatable; wifi details, slug, sort and the other machine values are always those from
    /// the base row.
    /// </summary>
    public Unit For(Unit u, string locale) => u with
    {
        Name = Get("unit", u.Id, locale, "name", u.Name),
        Summary = Get("unit", u.Id, locale, "summary", u.Summary),
        Access = Get("unit", u.Id, locale, "access", u.Access),
        CheckoutNotes = Get("unit", u.Id, locale, "checkout_notes", u.CheckoutNotes),
        Appliances = Get("unit", u.Id, locale, "appliances", u.Appliances),
        ObTravel = Get("unit", u.Id, locale, "ob_travel", u.ObTravel),
        ObCheckin = Get("unit", u.Id, locale, "ob_checkin", u.ObCheckin),
        ObKeys = Get("unit", u.Id, locale, "ob_keys", u.ObKeys),
    };

    /// <summary>
    /// Only title, intro and body change; kind, icon, data and the unit list come from the base
    /// section.
    /// </summary>
    public Section For(Section s, string locale) => s with
    {
        Title = Get("section", s.Id, locale, "title", s.Title),
        Intro = Get("section", s.Id, locale, "intro", s.Intro),
        Body = Get("section", s.Id, locale, "body", s.Body),
    };

    /// <summary>
    /// Address, phone, links, icon and image are never translated; only the six entry fields listed
    /// in Translatable are looked up.
    /// </summary>
    public Entry For(Entry e, string locale) => e with
    {
        Name = Get("entry", e.Id, locale, "name", e.Name),
        Text = Get("entry", e.Id, locale, "text", e.Text),
        Category = Get("entry", e.Id, locale, "category", e.Category),
        Hours = Get("entry", e.Id, locale, "hours", e.Hours),
        Distance = Get("entry", e.Id, locale, "distance", e.Distance),
        Discount = Get("entry", e.Id, locale, "discount", e.Discount),
    };

    /// <summary>A lookup over nothing, for the base language, which needs none.</summary>
    public static readonly GuideTexts None = new([]);
}
