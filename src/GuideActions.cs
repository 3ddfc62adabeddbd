/*
 * Turns administration form values into cleaned rows of units, sections and entries, checking each
 * key against a per-table field map of kind and length limit before anything is written. Every
 * save follows one pattern: load the existing row, pick the locale, and for an existing row on a
 * non-default locale send translatable fields to GuideStore texts instead of the columns. New rows
 * get a free slug, defaults and the next sort value. Deletions cascade to texts, and deleting a
 * unit also strips its id from every section and entry. StateAsync and RestoreAsync turn a row and
 * its texts into JSON and write it back for undo, while OfferedAsync and ImportAsync collect units
 * from the lodging.units event and create or top up linked units through SaveUnitAsync.
 */
using System.Text.Json.Nodes;
using NorreRo.Plugin;
using static NorreRo.Plugin.GuestGuide.GuideText;

namespace NorreRo.Plugin.GuestGuide;

/// <summary>
/// All data work of the guide: cleaning the administration's values down to the
/// rows' columns, cascading deletions to the translations, reordering, the
/// receiving of units from the lodging plugins and the export/import of the
/// drafts the undo offers.
/// </summary>
public static class GuideActions
{
    /// <summary>
    /// Result of a save: the row id with a null Error on success, or id 0 with a translated error
    /// message.
    /// </summary>
    public sealed record Saved(long Id, string? Error);

    /// <summary>A unit as its lodging plugin announces it (keys as in the <see cref="UnitsEvent"/> event, minus source).</summary>
    public sealed record Offered(
        string Key, string Name, string House, string Summary, string Image,
        string CheckIn, string CheckOut, string Wifi, string Access, string Address,
        string Origin);

    /// <summary>
    /// Event collected by OfferedAsync; each reply is read for a source string and a units array.
    /// </summary>
    public const string UnitsEvent = "lodging.units";

    public static IEnumerable<string> UnitFieldNames => UnitFields.Keys;

    /// <summary>
    /// Section form fields are the column fields plus the data fields of every kind, whatever kind
    /// a given section has.
    /// </summary>
    public static IEnumerable<string> SectionFieldNames => SectionFields.Keys.Concat(SectionData.Keys);

    public static IEnumerable<string> EntryFieldNames => EntryFields.Keys;

    /// <summary>Unit columns an administration save may set, with kind and limit. "active" and "wifi_qr" are checkboxes read from their value alone. The qr_key is never set by a form.</summary>
    private static readonly Dictionary<string, (FieldKind Kind, int Max)> UnitFields = new()
    {
        ["name"] = (FieldKind.Line, 120), ["slug"] = (FieldKind.Slug, 60), ["summary"] = (FieldKind.Line, 300),
        ["image"] = (FieldKind.Image, 500), ["wifi_name"] = (FieldKind.Line, 100), ["wifi_pass"] = (FieldKind.Line, 100),
        ["access"] = (FieldKind.Text, 2000), ["check_in"] = (FieldKind.Line, 40), ["check_out"] = (FieldKind.Line, 40),
        ["checkout_notes"] = (FieldKind.Text, 3000), ["appliances"] = (FieldKind.Text, 6000),
        ["secret_mode"] = (FieldKind.Line, 10),  // "key" or "open", validated in SaveUnitAsync
        ["wifi_qr"] = (FieldKind.Bool, 0), ["active"] = (FieldKind.Bool, 0),
        ["ob_travel"] = (FieldKind.Text, 3000), ["ob_checkin"] = (FieldKind.Text, 2000), ["ob_keys"] = (FieldKind.Text, 2000),
    };

    /// <summary>The unit columns that are secrets: left out of a saved state unless secrets are asked for (StateAsync).</summary>
    public static readonly string[] SecretFields =
        ["wifi_pass", "access"];

    /// <summary>
    /// Section columns a save may set. Slug is skipped in the save loop and resolved separately,
    /// and units is stored as an id list cleaned through GuideStore.Ids and IdList.
    /// </summary>
    private static readonly Dictionary<string, (FieldKind Kind, int Max)> SectionFields = new()
    {
        ["title"] = (FieldKind.Line, 120), ["slug"] = (FieldKind.Slug, 60), ["intro"] = (FieldKind.Text, 1000),
        ["body"] = (FieldKind.Text, 8000), ["icon"] = (FieldKind.Icon, 50), ["units"] = (FieldKind.Ids, 0),
        ["active"] = (FieldKind.Bool, 0),
    };

    /// <summary>Per-kind data fields: json key, kind, limit and whether the value is a URL.</summary>
    public static readonly Dictionary<string, (string Kind, int Max, bool Url)> SectionData = new()
    {
        ["address"] = ("arrival", 300, false), ["map_url"] = ("arrival", 1000, true),
        ["host_name"] = ("help", 60, false), ["host_phone"] = ("help", 40, false),
        ["host_whatsapp"] = ("help", 40, false), ["emergency"] = ("help", 20, false),
        ["book_url"] = ("closing", 1000, true), ["code"] = ("closing", 40, false),
    };

    /// <summary>
    /// Entry columns a save may set. section_id is not listed because SaveEntryAsync reads it
    /// separately to move an entry, and no slug is set for entries.
    /// </summary>
    private static readonly Dictionary<string, (FieldKind Kind, int Max)> EntryFields = new()
    {
        ["name"] = (FieldKind.Line, 160), ["text"] = (FieldKind.Text, 3000), ["category"] = (FieldKind.Line, 60),
        ["icon"] = (FieldKind.Icon, 50), ["image"] = (FieldKind.Image, 500), ["address"] = (FieldKind.Text, 300),
        ["map_url"] = (FieldKind.Url, 1000), ["phone"] = (FieldKind.Line, 40), ["whatsapp"] = (FieldKind.Line, 40),
        ["web_url"] = (FieldKind.Url, 1000), ["hours"] = (FieldKind.Text, 500), ["distance"] = (FieldKind.Line, 80),
        ["discount"] = (FieldKind.Line, 120), ["units"] = (FieldKind.Ids, 0), ["active"] = (FieldKind.Bool, 0),
    };

    /// <summary>
    /// Cleaning rule per column, switched on in Clean; Image, Icon, Bool and Ids ignore the Max
    /// limit.
    /// </summary>
    private enum FieldKind { Line, Text, Url, Image, Icon, Bool, Ids, Slug }

    /// <summary>
    /// A form checkbox, nothing more. Every save action reads the value the form sends
    /// and never a companion flag. The usual truthy values count as checked.
    /// </summary>
    public static bool On(string? v) => v is "on" or "true" or "1" or "yes" or "True";

    /// <summary>Cleans one raw value down to what the column holds.</summary>
    private static object Clean(FieldKind kind, int max, string? raw) => kind switch
    {
        FieldKind.Line => GuideText.Line(raw, max),
        FieldKind.Text => GuideText.Clip(raw, max),
        FieldKind.Url => GuideText.Clip(raw, max) is { Length: > 0 } u ? GuideText.SafeUrl(u) : "",
        FieldKind.Image => GuideText.SafeImage(raw),
        FieldKind.Icon => CleanIcon(raw),
        FieldKind.Bool => On(raw!.Trim()) ? 1L : 0L,
        FieldKind.Ids => GuideStore.IdList(GuideStore.Ids(raw)),
        _ => GuideText.Line(raw, max),
    };

    /// <summary>An icon as the renderer puts it into a class attribute: ti-&lt;ascii&gt;.</summary>
    public static string CleanIcon(string? raw)
    {
        // Example: " TI TI-Beach " is trimmed and lowered to "ti ti-beach", the next step drops
        // the "ti " token to give "ti-beach", and the final check passes.
        var s = (raw ?? "").Trim().ToLowerInvariant();
        // Drops a leading "ti " class token, so both "ti ti-x" and "ti-x" end up as a single class
        // name.
        if (s.StartsWith("ti ")) s = s[3..].Trim();
        // A bare name such as "wifi" gets the prefix and becomes "ti-wifi"; an empty value stays
        // empty and fails the length test below.
        if (s.Length > 0 && !s.StartsWith("ti-")) s = "ti-" + s;
        // Only lower-case ASCII letters, digits and hyphens may follow the prefix, and the whole
        // name may hold at most 50 characters. Anything else, including a lone "ti-", yields an
        // empty string.
        return s.Length > 3 && s.Length <= 50 && s[3..].All(c => c is (>= 'a' and <= 'z') or (>= '0' and <= '9') or '-') ? s : "";
    }

    /// <summary>Whether a field may carry its own translation on the current locale.</summary>
    private static bool Translates(string kind, string field) => GuideStore.Translatable[kind].Contains(field);

    /// <summary>
    /// Saves a unit. id 0 creates one; on the default locale every column is set, on
    /// another locale the translatable columns go to the texts. wifi_qr and active are
    /// real checkbox fields like their siblings and need no special treatment here.
    /// </summary>
    public static async Task<Saved> SaveUnitAsync(
        IPluginContext ctx, long id, IReadOnlyDictionary<string, string> values, string? locale, CancellationToken ct)
    {
        var store = new GuideStore(ctx.Data);
        var existing = id > 0 ? await store.UnitAsync(id, ct) : null;
        // An id that names no unit is an error rather than a silent create; only an id of 0 or
        // below creates.
        if (id > 0 && existing == null)
            return new Saved(0, ctx.T("guestguide.err.noUnit"));
        var def = GuideView.DefaultLocale(ctx);
        var lang = string.IsNullOrWhiteSpace(locale) ? def : locale.Trim();
        // Texts are used only when editing an existing unit on a locale other than the default. A
        // new unit is always written to the columns, whatever locale was asked for.
        var tx = lang != def && existing != null;
        var row = new Dictionary<string, object?>();
        var texts = new Dictionary<string, string>();

        foreach (var (k, raw) in values)
        {
            // Unknown keys are dropped, so a form cannot set qr_key, sort or source. Slug is
            // skipped here and resolved after the loop because it needs a free-slug lookup.
            if (!UnitFields.TryGetValue(k, out var f) || k == "slug") continue;
            var v = Clean(f.Kind, f.Max, raw ?? "");
            // secret_mode accepts only "open"; any other value, empty included, is stored as
            // "key", overwriting what Clean produced.
            if (k == "secret_mode") v = GuideText.Line(raw, 10) == "open" ? "open" : "key";
            // A translatable field on a foreign locale goes to the texts and leaves the column
            // untouched, so the default-locale value survives. Every other field, checkboxes
            // included, goes to the row.
            if (tx && Translates("unit", k)) texts[k] = (string)v; else row[k] = v;
        }

        if (existing == null)
        {
            // A new unit needs a non-empty cleaned name; a name that cleans down to nothing is
            // refused just like a missing one.
            var name = row.TryGetValue("name", out var n) ? (string)n! : "";
            if (name.Length == 0) return new Saved(0, ctx.T("guestguide.err.nameMissing"));
            // The slug is based on the submitted slug if it survives GuideText.Slug, otherwise on
            // the name. Id 0 is passed because the row does not exist yet.
            row["slug"] = await store.FreeSlugAsync(store.Units,
                values.TryGetValue("slug", out var s1) && GuideText.Slug(s1).Length > 0 ? s1 : name, 0, true, ct);
            // Every new unit gets a fresh QR key; forms cannot supply one because qr_key is not in
            // UnitFields.
            row["qr_key"] = GuideText.NewKey();
            // TryAdd keeps a submitted checkbox or mode and only fills the gaps, so a form that
            // omits these fields creates the unit active, with the Wi-Fi QR on and secret_mode
            // "key".
            row.TryAdd("active", 1L);
            row.TryAdd("wifi_qr", 1L);
            row.TryAdd("secret_mode", "key");
            // New units go after all existing ones in the shared sort order.
            row["sort"] = await GuideStore.NextSortAsync(store.Units, DataQuery.Everything, ct);
            return new Saved(await store.Units.InsertAsync(row, ct), null);
        }

        // On an update the name is checked only when it reached the row. Leaving it out keeps the
        // stored name, sending it empty is refused, and a name routed to the texts is not checked
        // here.
        if (row.TryGetValue("name", out var n2) && (string)n2! == "") return new Saved(0, ctx.T("guestguide.err.nameMissing"));
        if (values.TryGetValue("slug", out var s2))
        {
            var slug = GuideText.Slug(s2);
            // The slug changes only when the cleaned value is non-empty and differs from the
            // stored one; FreeSlugAsync receives the unit's own id.
            if (slug.Length > 0 && slug != existing.Slug)
                row["slug"] = await store.FreeSlugAsync(store.Units, slug, existing.Id, true, ct);
        }
        // An empty row or empty texts mean no write, so a save that only touched translations
        // leaves the columns alone.
        if (row.Count > 0) await store.Units.UpdateAsync(existing.Id, row, ct);
        if (texts.Count > 0) await store.SetTextsAsync("unit", existing.Id, lang, texts, ct);
        return new Saved(existing.Id, null);
    }

    /// <summary>Issues a new QR key; codes printed with the old key stop working. Nothing else changes.</summary>
    public static async Task<string> NewQrKeyAsync(IPluginContext ctx, long unitId, CancellationToken ct)
    {
        // Only qr_key is written, and the new key is returned so the caller can show or print it.
        var key = GuideText.NewKey();
        await new GuideStore(ctx.Data).Units.UpdateAsync(unitId,
            new Dictionary<string, object?> { ["qr_key"] = key }, ct);
        return key;
    }

    /// <summary>
    /// Deletes a unit: its references leave every section and entry, its texts go
    /// with it. A section or entry left without any unit cannot be addressed by any
    /// key and is switched off instead of vanishing with its texts.
    /// </summary>
    public static async Task DeleteUnitAsync(IPluginContext ctx, long id, CancellationToken ct)
    {
        var store = new GuideStore(ctx.Data);
        // Both tables are read in full up front, then walked by one loop over pairs of table and
        // rows, because unit references sit in each row's units list.
        foreach (var (table, items) in new[] { (store.Sections, await store.Sections.QueryAsync(DataQuery.Everything, ct)),
                                               (store.Entries, await store.Entries.QueryAsync(DataQuery.Everything, ct)) })
            foreach (var row in items)
            {
                var refs = GuideStore.Ids(row.Text("units"));
                // Rows that do not name the unit stay untouched.
                if (!refs.Contains(id)) continue;
                var rest = refs.Where(x => x != id).ToList();
                var set = new Dictionary<string, object?> { ["units"] = GuideStore.IdList(rest) };
                // Example: a row referring to units 3 and 7 keeps 3 and its active flag when 7 is
                // deleted; a row referring to 7 alone ends with an empty list and active 0.
                if (rest.Count == 0) set["active"] = 0L;
                await table.UpdateAsync(row.Id, set, ct);
            }
        // References and texts are cleared first and the unit row goes last.
        await store.DeleteTextsAsync("unit", id, ct);
        await store.Units.DeleteAsync(id, ct);
    }

    /// <summary>
    /// Saves a section. id 0 creates one of the given kind, otherwise the stored kind
    /// counts. The data fields belong to the kind; the preset is stored as a slug.
    /// </summary>
    public static async Task<Saved> SaveSectionAsync(
        IPluginContext ctx, long id, string? kind, IReadOnlyDictionary<string, string> values, string? locale, CancellationToken ct)
    {
        var store = new GuideStore(ctx.Data);
        var existing = id > 0 ? await store.SectionAsync(id, ct) : null;
        if (id > 0 && existing == null) return new Saved(0, ctx.T("guestguide.err.noSection"));
        // An existing section keeps its stored kind and the kind argument is ignored. A new one
        // needs a kind that SectionKind.IsKnown accepts, otherwise the kind error is returned.
        var k = existing?.Kind ?? (SectionKind.IsKnown(kind) ? kind! : "");
        if (k.Length == 0) return new Saved(0, ctx.T("guestguide.err.kind"));
        var def = GuideView.DefaultLocale(ctx);
        var lang = string.IsNullOrWhiteSpace(locale) ? def : locale.Trim();
        var tx = lang != def && existing != null;
        var row = new Dictionary<string, object?>();
        var texts = new Dictionary<string, string>();
        // The data JSON is deep-cloned and edited so unsubmitted keys survive and the loaded row's
        // object stays unchanged.
        var data = existing?.Data.DeepClone() as JsonObject ?? new JsonObject();
        var changedData = false;

        foreach (var (key, raw) in values)
        {
            if (SectionData.TryGetValue(key, out var d))
            {
                // A data field of another kind is ignored, so a help section cannot gain map_url,
                // for example.
                if (d.Kind != k) continue;
                // URL data fields are clipped and then passed through SafeUrl, which leaves an
                // empty value empty. address is clipped like text, and the other fields go through
                // Line.
                var v = d.Url ? (GuideText.Clip(raw, d.Max) is { Length: > 0 } u ? GuideText.SafeUrl(u) : "")
                    : key == "address" ? GuideText.Clip(raw, d.Max) : GuideText.Line(raw, d.Max);
                data[key] = v; changedData = true;
            }
            else if (key == "preset")
            {
                // The preset is stored in the data JSON as a slug, whatever the section kind.
                data["preset"] = GuideText.Slug(raw);
                changedData = true;
            }
            else if (SectionFields.TryGetValue(key, out var f) && key != "slug")
            {
                var v = Clean(f.Kind, f.Max, raw ?? "");
                if (tx && Translates("section", key)) texts[key] = (string)v; else row[key] = v;
            }
        }
        // Data is rewritten only when a data key or preset arrived, or for a new row, which always
        // gets at least an empty object.
        if (changedData || existing == null) row["data"] = data.ToJsonString();

        if (existing == null)
        {
            row["kind"] = k;
            // The slug basis is tried in order: a submitted slug that survives cleaning, the
            // title, the preset, then the kind. Example: a new places section with no slug or
            // title and preset "food" is slugged from "food".
            var basis = values.TryGetValue("slug", out var s1) && GuideText.Slug(s1).Length > 0 ? s1
                : row.TryGetValue("title", out var t) && (string)t! is { Length: > 0 } ? (string)t!
                : (data["preset"]?.ToString() is { Length: > 0 } p ? p : k);
            row["slug"] = await store.FreeSlugAsync(store.Sections, basis, 0, false, ct);
            // New sections are active unless the form sent the checkbox.
            row.TryAdd("active", 1L);
            // Sort runs over all sections, so a new one lands at the end of the whole guide.
            row["sort"] = await GuideStore.NextSortAsync(store.Sections, DataQuery.Everything, ct);
            return new Saved(await store.Sections.InsertAsync(row, ct), null);
        }

        if (values.TryGetValue("slug", out var s2))
        {
            var slug = GuideText.Slug(s2);
            if (slug.Length > 0 && slug != existing.Slug)
                row["slug"] = await store.FreeSlugAsync(store.Sections, slug, existing.Id, false, ct);
        }
        if (row.Count > 0) await store.Sections.UpdateAsync(existing.Id, row, ct);
        if (texts.Count > 0) await store.SetTextsAsync("section", existing.Id, lang, texts, ct);
        return new Saved(existing.Id, null);
    }

    /// <summary>Deletes a section with its entries and texts.</summary>
    public static async Task DeleteSectionAsync(IPluginContext ctx, long id, CancellationToken ct)
    {
        var store = new GuideStore(ctx.Data);
        // Entry texts are removed item by item while the entry ids are still readable; the entries
        // themselves then go in one DeleteWhereAsync call.
        foreach (var e in await store.EntriesAsync(id, ct))
            await store.DeleteTextsAsync("entry", e.Id, ct);
        await store.Entries.DeleteWhereAsync(DataQuery.Everything.Eq("section_id", id), ct);
        // The section's own texts go before the row itself.
        await store.DeleteTextsAsync("section", id, ct);
        await store.Sections.DeleteAsync(id, ct);
    }

    /// <summary>Reorders rows within a sibling set (10 steps renormalised on every move).</summary>
    public static async Task MoveAsync(IDataTable table, DataQuery siblings, long id, int by, CancellationToken ct)
    {
        // Siblings are ordered by sort and then by id, so equal sort values still give a stable
        // order.
        var rows = (await table.QueryAsync(siblings, ct)).OrderBy(r => r.Int("sort")).ThenBy(r => r.Id).ToList();
        // by is a signed step: -1 moves the row up one place, 1 moves it down one place.
        var i = rows.FindIndex(r => r.Id == id); var j = i + by;
        // A missing id or a step past either end does nothing.
        if (i < 0 || j < 0 || j >= rows.Count) return;
        (rows[i], rows[j]) = (rows[j], rows[i]);
        // After the swap every row is renumbered 10, 20, 30 and so on, and only changed rows are
        // written. Example: sorts 10, 20, 35 with the third moved up become first 10, former third
        // 20, former second 30, so two writes happen.
        for (var p = 0; p < rows.Count; p++)
            if (rows[p].Int("sort") != (p + 1) * 10)
                await table.UpdateAsync(rows[p].Id, new Dictionary<string, object?> { ["sort"] = (long)(p + 1) * 10 }, ct);
    }

    /// <summary>Saves an entry inside a section that allows entries; an existing entry may move to another such section.</summary>
    public static async Task<Saved> SaveEntryAsync(
        IPluginContext ctx, long id, long sectionId, IReadOnlyDictionary<string, string> values, string? locale, CancellationToken ct)
    {
        var store = new GuideStore(ctx.Data);
        var existing = id > 0 ? await store.EntryAsync(id, ct) : null;
        if (id > 0 && existing == null) return new Saved(0, ctx.T("guestguide.err.noEntry"));
        // An existing entry is checked against its current section and the sectionId argument is
        // ignored; a new entry uses sectionId. Either way the section must exist and HasEntries
        // must accept its kind.
        var sec = await store.SectionAsync(existing?.SectionId ?? sectionId, ct);
        if (sec == null) return new Saved(0, ctx.T("guestguide.err.noSection"));
        if (!SectionKind.HasEntries(sec.Kind)) return new Saved(0, ctx.T("guestguide.err.noEntries"));
        var def = GuideView.DefaultLocale(ctx);
        var lang = string.IsNullOrWhiteSpace(locale) ? def : locale.Trim();
        // Same locale rule as units and sections: texts only for an existing entry on a
        // non-default locale.
        var tx = lang != def && existing != null;
        var row = new Dictionary<string, object?>();
        var texts = new Dictionary<string, string>();

        foreach (var (key, raw) in values)
        {
            // section_id is not in EntryFields; it is read further down and used only for moves.
            if (!EntryFields.TryGetValue(key, out var f)) continue;
            var v = Clean(f.Kind, f.Max, raw ?? "");
            if (tx && Translates("entry", key)) texts[key] = (string)v; else row[key] = v;
        }

        if (existing == null)
        {
            // A new entry needs a non-empty cleaned name.
            if ((row.TryGetValue("name", out var n0) ? (string)n0! : "").Length == 0)
                return new Saved(0, ctx.T("guestguide.err.nameMissing"));
            // Set after the loop, so the section comes from the checked row and not from the form.
            row["section_id"] = sec.Id;
            row.TryAdd("active", 1L);
            // Sort counts only entries of the same section, so each section numbers its entries on
            // its own.
            row["sort"] = await GuideStore.NextSortAsync(store.Entries, DataQuery.Everything.Eq("section_id", sec.Id), ct);
            return new Saved(await store.Entries.InsertAsync(row, ct), null);
        }

        // As with units, the name is checked only when it reached the row.
        if (row.TryGetValue("name", out var n1) && (string)n1! == "") return new Saved(0, ctx.T("guestguide.err.nameMissing"));
        // Moving an entry between sections: the target must exist and allow entries.
        long toId = 0;
        // A move is attempted only when section_id parses as a number different from the current
        // section; an unparsable or unchanged value means no move.
        var moveTo = values.TryGetValue("section_id", out var target) && long.TryParse(target, out toId)
            && toId != existing.SectionId;
        var destSec = moveTo ? await store.SectionAsync(toId, ct) : null;
        // A target that is missing or does not allow entries is passed over, and the rest of the
        // save still goes through.
        if (moveTo && destSec != null && SectionKind.HasEntries(destSec.Kind))
        {
            row["section_id"] = destSec.Id;
            // A moved entry goes to the end of its new section; the gap in the old section stays
            // until MoveAsync renumbers it.
            row["sort"] = await GuideStore.NextSortAsync(store.Entries, DataQuery.Everything.Eq("section_id", destSec.Id), ct);
        }
        if (row.Count > 0) await store.Entries.UpdateAsync(existing.Id, row, ct);
        if (texts.Count > 0) await store.SetTextsAsync("entry", existing.Id, lang, texts, ct);
        return new Saved(existing.Id, null);
    }

    /// <summary>Deletes an entry with its texts.</summary>
    public static async Task DeleteEntryAsync(IPluginContext ctx, long id, CancellationToken ct)
    {
        var store = new GuideStore(ctx.Data);
        // Texts first, then the row.
        await store.DeleteTextsAsync("entry", id, ct);
        await store.Entries.DeleteAsync(id, ct);
    }

    // ---- undo drafts ---------------------------------------------------

    /// <summary>A row's whole state: every column and every text, a unit's secrets only when asked for.</summary>
    public static async Task<JsonObject?> StateAsync(IPluginContext ctx, string kind, long id, bool secrets, CancellationToken ct)
    {
        var store = new GuideStore(ctx.Data);
        // TableOf maps any kind other than unit and section to the entries table.
        var row = await TableOf(store, kind).GetAsync(id, ct);
        if (row == null) return null;
        var r = new JsonObject();
        // Every column except id is copied; for a unit, wifi_pass and access are left out unless
        // secrets is true.
        foreach (var (k, v) in row)
            if (k != "id" && (kind != "unit" || secrets || !SecretFields.Contains(k)))
                r[k] = v switch { null => null, long n => n, int n => n, double n => n, bool b => b ? 1L : 0L, DateTime d => d.ToString("O", System.Globalization.CultureInfo.InvariantCulture), _ => v.ToString() };
        var texts = new JsonObject();
        // Each inner object maps field names to strings under the same secret filter; RestoreAsync
        // reads the outer keys as locales.
        foreach (var (locale, fields) in await store.TextsOfAsync(kind, id, ct))
        {
            var o = new JsonObject();
            foreach (var (k, s) in fields)
                if (kind != "unit" || secrets || !SecretFields.Contains(k)) o[k] = s;
            texts[locale] = o;
        }
        // The draft carries its kind and id, so RestoreAsync can find the row from the draft
        // alone.
        return new JsonObject { ["kind"] = kind, ["id"] = id, ["row"] = r, ["texts"] = texts };
    }

    /// <summary>Writes a draft back over its row: the columns it carries are overwritten, the texts are replaced (a unit's secret texts stay when the draft carries none).</summary>
    public static async Task<bool> RestoreAsync(IPluginContext ctx, JsonObject state, CancellationToken ct)
    {
        var kind = state["kind"]?.GetValue<string>() ?? "";
        var id = state["id"] is JsonValue idValue && idValue.TryGetValue<long>(out var n) ? n : 0;
        // A kind that GuideStore.Translatable does not list, or an id that is missing, non-numeric
        // or not positive, returns false before any write.
        if (!GuideStore.Translatable.ContainsKey(kind) || id <= 0) return false;
        var store = new GuideStore(ctx.Data);
        var table = TableOf(store, kind);
        // A draft whose row no longer exists is not reinserted; restore only overwrites existing
        // rows.
        if (await table.GetAsync(id, ct) == null) return false;
        // Restorable columns are the form fields plus those forms never set: qr_key, sort and
        // source for units, data and sort for sections, section_id and sort for entries. Any other
        // draft key is ignored.
        var allowed = (kind switch { "unit" => UnitFields.Keys.Append("qr_key").Append("sort").Append("source"),
                                     "section" => SectionFields.Keys.Append("data").Append("sort"),
                                     _ => EntryFields.Keys.Append("section_id").Append("sort") }).ToHashSet();
        var set = new Dictionary<string, object?>();
        if (state["row"] is JsonObject r)
            foreach (var (k, vn) in r)
            {
                if (!allowed.Contains(k)) continue;
                // Integers stay long, booleans become 1 or 0, strings stay strings, and other
                // values such as fractions are stored as their text. Nested objects or arrays are
                // written as their JSON text.
                set[k] = vn is JsonValue v
                    ? (v.TryGetValue<long>(out var l) ? l : v.TryGetValue<bool>(out var b) ? (object?)(b ? 1L : 0L) : v.TryGetValue<string>(out var s) ? s : (object?)v.ToString())
                    : vn?.ToJsonString();
            }
        if (set.Count > 0) await table.UpdateAsync(id, set, ct);
        if (state["texts"] is JsonObject texts)
        {
            // If a unit draft carries no secret field in any locale, the stored wifi_pass and
            // access texts are kept while all other texts are deleted; otherwise every text of the
            // row is deleted.
            var secretsKept = kind == "unit" && !texts.Any(t => t.Value is JsonObject o && SecretFields.Any(o.ContainsKey));
            // Old texts are removed before the draft's texts are written, so a locale or field
            // missing from the draft ends with no text.
            foreach (var old in await store.Texts.QueryAsync(DataQuery.Everything.Eq("kind", kind).Eq("item_id", id), ct))
                if (!secretsKept || !SecretFields.Contains(old.Text("field")))
                    await store.Texts.DeleteAsync(old.Id, ct);
            foreach (var (locale, vn) in texts)
                if (vn is JsonObject o)
                    await store.SetTextsAsync(kind, id, locale, o.ToDictionary(p => p.Key, p => p.Value?.ToString() ?? ""), ct);
        }
        return true;
    }

    private static IDataTable TableOf(GuideStore store, string kind) => kind switch
    {
        "unit" => store.Units, "section" => store.Sections, _ => store.Entries };

    // ---- demo seeding, key cleanup ------------------------------------

    /// <summary>First-installation demo content: the starting set of sections. Runs once, when the section table is empty.</summary>
    public static async Task SeedAsync(IPluginContext ctx, CancellationToken ct)
    {
        var store = new GuideStore(ctx.Data);
        // Seeding stops once any section exists, so it runs again only if the section table is
        // empty.
        if (await store.Sections.CountAsync(null, ct) > 0) return;
        // Sort values 10 to 90 follow the list order, on the same ten-step grid MoveAsync
        // renumbers to.
        long sort = 10;
        foreach (var (kind, slug, preset, icon) in new[]
        {
            ("arrival", "arrival", "", ""), ("apartment", "apartment", "", ""),
            ("rules", "house-rules", "", ""), ("help", "help", "", ""),
            ("places", "beaches", "beaches", "ti-beach"), ("places", "shopping", "shopping", "ti-shopping-cart"),
            ("places", "food", "food", "ti-tools-kitchen-2"), ("places", "trips", "trips", "ti-route"),
            ("closing", "goodbye", "", ""),
        })
        {
            // Titles stay empty; only the places sections get a preset and an icon.
            var data = new JsonObject();
            if (preset.Length > 0) data["preset"] = preset;
            // The help section starts with an emergency number in its data.
            if (kind == "help") data["emergency"] = "112";
            // Inserted directly rather than through SaveSectionAsync, so slugs are used as written
            // and every section starts linked to no unit.
            await store.Sections.InsertAsync(new Dictionary<string, object?>
            {
                ["kind"] = kind, ["slug"] = slug, ["title"] = "", ["icon"] = icon,
                ["data"] = data.ToJsonString(), ["units"] = "", ["sort"] = sort, ["active"] = 1L,
            }, ct);
            sort += 10;
        }
    }

    /// <summary>Issues a QR key to every unit missing one.</summary>
    public static async Task EnsureKeysAsync(IPluginContext ctx, CancellationToken ct)
    {
        var store = new GuideStore(ctx.Data);
        // Each unit with an empty qr_key gets its own new key; units that already have one keep
        // it.
        foreach (var u in await store.Units.QueryAsync(DataQuery.Everything, ct))
            if (u.Text("qr_key").Length == 0)
                await store.Units.UpdateAsync(u.Id, new Dictionary<string, object?> { ["qr_key"] = GuideText.NewKey() }, ct);
    }

    // ---- receiving from the lodging plugins ---------------------------

    /// <summary>
    /// The accommodations every installed lodging plugin announces, each field cut
    /// to its limit, labelled with their origin (source:key).
    /// </summary>
    public static async Task<IReadOnlyList<Offered>> OfferedAsync(IPluginContext ctx, CancellationToken ct)
    {
        var list = new List<Offered>();
        // Each reply is one object; replies without a usable source or without a units array are
        // skipped.
        foreach (var p in await ctx.Events.CollectAsync(UnitsEvent, new JsonObject(), ct))
        {
            // The source is reduced to a slug and becomes the first half of Origin.
            var origin = GuideText.Slug(p["source"]?.ToString() ?? "");
            if (origin.Length == 0) continue;
            if (p["units"] is not JsonArray arr) continue;
            // At most 500 units are read per reply, and items that are not objects are ignored.
            foreach (var n in arr.OfType<JsonObject>().Take(500))
            {
                var key = GuideText.Slug(Line(n["key"], 60));
                // A unit needs a key that survives slugging and a non-empty name. Origin joins the
                // two slugs, so source booking and key flat-2 give booking:flat-2.
                if (key.Length == 0 || Line(n["name"], 120).Length == 0) continue;
                // Single-line fields go through Line, and wifi, access and address through Clip;
                // the image also passes SafeImage.
                list.Add(new Offered(key, Line(n["name"], 120), Line(n["house"], 120), Line(n["summary"], 300),
                    GuideText.SafeImage(Line(n["image"], 500)), Line(n["check_in"], 40), Line(n["check_out"], 40),
                    Clip(n["wifi"], 300), Clip(n["access"], 2000), Clip(n["address"], 300), origin + ":" + key));
            }
        }
        return list;
    }

    /// <summary>
    /// Takes over accommodations: units not linked yet land as new units; linked ones
    /// get their name and times plus their missing fields only. Returns the count of
    /// created and of updated ones.
    /// </summary>
    public static async Task<(int Created, int Updated)> ImportAsync(IPluginContext ctx, IReadOnlyCollection<string>? only, CancellationToken ct)
    {
        var store = new GuideStore(ctx.Data);
        // Units are loaded once before the loop, so a unit created in this run is not matched by a
        // later offer with the same Origin.
        var known = await store.UnitsAsync(ct);
        var created = 0; var updated = 0;
        var offered = await OfferedAsync(ctx, ct);
        foreach (var o in offered)
            {
                // When only is given, the run is limited to the listed Origin values; null takes
                // every offer.
                if (only != null && !only.Contains(o.Origin)) continue;
                // The Wi-Fi text is split up front because both branches may use it.
                var (wifiName, wifiPass) = SplitWifi(o.Wifi);
                var existing = known.FirstOrDefault(u => u.Source == o.Origin);
                if (existing == null)
                {
                    // New units go through SaveUnitAsync on the default locale, so they are
                    // cleaned, slugged from the offer's key, and get a QR key and the usual
                    // defaults.
                    var saved = await SaveUnitAsync(ctx, 0, new Dictionary<string, string>
                    {
                        ["name"] = o.Name, ["slug"] = o.Key, ["summary"] = o.Summary, ["image"] = o.Image,
                        ["check_in"] = o.CheckIn, ["check_out"] = o.CheckOut,
                        ["wifi_name"] = wifiName, ["wifi_pass"] = wifiPass, ["access"] = o.Access,
                    }, null, ct);
                    if (saved.Error == null)
                    {
                        // source is not a form field, so the link to the offer is written in a
                        // second update. A refused save, such as a name that cleans to nothing, is
                        // neither linked nor counted.
                        await store.Units.UpdateAsync(saved.Id, new Dictionary<string, object?> { ["source"] = o.Origin }, ct);
                        created++;
                    }
                }
                else
                {
                    // The name is always refreshed and the times only when offered. Wi-Fi, access
                    // and image are filled only when the unit has none, so values edited in the
                    // guide are kept.
                    var set = new Dictionary<string, string> { ["name"] = o.Name };
                    if (o.CheckIn.Length > 0) set["check_in"] = o.CheckIn;
                    if (o.CheckOut.Length > 0) set["check_out"] = o.CheckOut;
                    // Both Wi-Fi fields must be empty for the pair to be filled, so a unit that
                    // has only a network name keeps it.
                    if (existing.WifiName.Length == 0 && existing.WifiPass.Length == 0 && o.Wifi.Length > 0)
                    { set["wifi_name"] = wifiName; set["wifi_pass"] = wifiPass; }
                    if (existing.Access.Length == 0 && o.Access.Length > 0) set["access"] = o.Access;
                    if (existing.Image.Length == 0 && o.Image.Length > 0) set["image"] = o.Image;
                    await SaveUnitAsync(ctx, existing.Id, set, null, ct);
                    // Counted as updated for every linked offer, whether or not a value changed.
                    updated++;
                }
            }

        // Arrival address from the houses when the section is still empty.
        var address = offered.FirstOrDefault(o => o.Address.Length > 0 && (only == null || only.Contains(o.Origin)))?.Address;
        // Applies only after at least one unit was created or updated, and only to the first
        // arrival section with an empty address, through SaveSectionAsync so the address is
        // clipped like a form value.
        if (created + updated > 0 && address != null)
            foreach (var s in (await store.SectionsAsync(ct)).Where(s => s.Kind == "arrival" && s.Get("address").Length == 0).Take(1))
                await SaveSectionAsync(ctx, s.Id, null, new Dictionary<string, string> { ["address"] = address }, null, ct);
        return (created, updated);
    }

    /// <summary>
    /// Splits an announced Wi-Fi block into name and password: two lines, or two parts
    /// around a separator, each with its label stripped; anything else lands in the password.
    /// </summary>
    public static (string Name, string Pass) SplitWifi(string? text)
    {
        static string Strip(string s)
        {
            // Surrounding commas, semicolons and bars are dropped before looking for a label.
            s = s.Trim().Trim(',', ';', '|').Trim();
            // A label counts only when followed by a space or a colon, so "Password: abc", "pw
            // abc" and "WLAN : Home" lose their labels, while "passabc" stays whole. The first
            // matching label in list order wins.
            foreach (var label in new[] { "wlan", "wifi", "wi-fi", "ssid", "netz", "network", "name", "passwort", "password", "pass", "pw", "key", "lozinka", "heslo", "contraseña" })
                if (s.StartsWith(label, StringComparison.OrdinalIgnoreCase) && s.Length > label.Length && (s[label.Length] is ' ' or ':'))
                    return s[(label.Length + 1)..].Trim().TrimStart(':').Trim();
            return s;
        }
        // Carriage returns are removed so CRLF text splits like plain line breaks.
        var t = (text ?? "").Replace("\r", "").Trim();
        if (t.Length == 0) return ("", "");
        var two = t.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // Exactly two non-empty lines give name and password. Example: "SSID: Home" and "Password:
        // abc123" on two lines give ("Home", "abc123").
        if (two.Length == 2) return (GuideText.Line(Strip(two[0]), 100), GuideText.Line(Strip(two[1]), 100));
        // Otherwise the first separator that splits the text into two non-empty parts is used, in
        // this order. Only its first occurrence splits, so a password containing the same
        // separator stays whole.
        foreach (var sep in new[] { " / ", " | ", ", ", "; " })
        {
            var p = t.Split(sep, 2, StringSplitOptions.TrimEntries);
            if (p.Length == 2 && p[0].Length > 0 && p[1].Length > 0)
                return (GuideText.Line(Strip(p[0]), 100), GuideText.Line(Strip(p[1]), 100));
        }
        // Text that neither rule splits is kept whole, labels included, as the password with an
        // empty name.
        return ("", GuideText.Line(t, 100));
    }

    /// <summary>
    /// These read a JSON node as a string for OfferedAsync; numbers, objects and missing keys count
    /// as empty before Line or Clip cuts to the limit.
    /// </summary>
    private static string Line(JsonNode? n, int max) => GuideText.Line(n is JsonValue v && v.TryGetValue<string>(out var s) ? s : "", max);
    private static string Clip(JsonNode? n, int max) => GuideText.Clip(n is JsonValue v && v.TryGetValue<string>(out var s) ? s : "", max);
}
