/*
 * Exposes the guest guide's back-office operations through a plugin builder. Register pairs each
 * PluginOperationSpec with a handler, and every handler receives its arguments as a JsonObject. A
 * handler looks up units, sections, entries or guest links in GuideStore or GuideGuests, passes
 * writes to GuideActions or GuideGuests, and wraps the outcome with Answer. Each handler that
 * changes data first captures a state snapshot and returns it as the arguments of a matching undo
 * operation: create pairs with remove, update and switch-off with restore, and move with order.
 * Read handlers take an optional locale and show translated texts through GuideTexts, while secret
 * unit values appear only in the admin-only secret operations.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace NorreRo.Plugin.GuestGuide;

/// <summary>
/// Die Objekte der Gästemappe über den Webhook – Unterkünfte, Abschnitte und ihre Einträge.
/// </summary>
public static class GuideOps
{
    /// <summary>
    /// Shared tail for the list and read descriptions, appended to each spec text so every
    /// locale-aware operation explains the argument in the same words.
    /// </summary>
    private const string LocaleArg = "locale (optional: Sprache der Texte, z. B. \"en\"; ohne = Standardsprache der Website; " +
        "Adressen, Telefonnummern und Links gelten für alle Sprachen)";

    /// <summary>
    /// Each spec is bound to its handler here. Switch-off and remove handlers are shared across
    /// kinds through lambdas that pass "unit", "section" or "entry". Every restore spec, the secret
    /// one included, reuses RestoreAsync, because the snapshot it receives already says what to
    /// write back.
    /// </summary>
    public static void Register(IPluginBuilder b)
    {
        // Adapts a typed handler to PluginOperationHandler: arguments that are missing or are not
        // a JSON object become an empty object, so no handler needs a null check on its argument
        // bag.
        static PluginOperationHandler H(Func<IPluginContext, JsonObject, CancellationToken, Task<JsonObject>> run) =>
            async (ctx, a, ct) => await run(ctx, a as JsonObject ?? new JsonObject(), ct);

        // ---------------------------------------------------- Unterkünfte ---
        b.Operation(UnitList, H(UnitListAsync));
        b.Operation(UnitRead, H(UnitReadAsync));
        b.Operation(UnitCreate, H(UnitCreateAsync));
        b.Operation(UnitUpdate, H(UnitUpdateAsync));
        // Delete only switches the row off; actual removal happens only through the undo-only
        // remove operations registered below.
        b.Operation(UnitDelete, H((c, a, t) => SwitchOffAsync(c, "unit", a, t)));
        b.Operation(UnitSecrets, H(UnitSecretsAsync));
        b.Operation(UnitSetSecrets, H(UnitSetSecretsAsync));
        b.Operation(UnitImport, H(UnitImportAsync));

        // ----------------------------------------------------- Abschnitte ---
        b.Operation(SectionList, H(SectionListAsync));
        b.Operation(SectionRead, H(SectionReadAsync));
        b.Operation(SectionCreate, H(SectionCreateAsync));
        b.Operation(SectionUpdate, H(SectionUpdateAsync));
        b.Operation(SectionMove, H(SectionMoveAsync));
        b.Operation(SectionDelete, H((c, a, t) => SwitchOffAsync(c, "section", a, t)));

        // -------------------------------------------- Einträge im Abschnitt ---
        b.Operation(EntryList, H(EntryListAsync));
        b.Operation(EntryRead, H(EntryReadAsync));
        b.Operation(EntryCreate, H(EntryCreateAsync));
        b.Operation(EntryUpdate, H(EntryUpdateAsync));
        b.Operation(EntryDelete, H((c, a, t) => SwitchOffAsync(c, "entry", a, t)));

        // ----------------------------------------------------- Rückgängig ---
        b.Operation(UnitRemove, H((c, a, t) => RemoveAsync(c, "unit", a, t)));
        b.Operation(UnitRestore, H(RestoreAsync));
        b.Operation(UnitRestoreSecrets, H(RestoreAsync));
        b.Operation(SectionOrder, H(SectionOrderAsync));
        b.Operation(SectionRemove, H((c, a, t) => RemoveAsync(c, "section", a, t)));
        b.Operation(SectionRestore, H(RestoreAsync));
        b.Operation(EntryRemove, H((c, a, t) => RemoveAsync(c, "entry", a, t)));
        b.Operation(EntryRestore, H(RestoreAsync));

        // Guest-link operations are registered by a separate method that has its own copy of the
        // adapter.
        RegisterGuests(b);
    }

    // -------------------------------------------------------------- Hilfen ---

    private static JsonObject Answer(string status, string message, JsonNode? data = null, string? undo = null, JsonObject? undoArgs = null)
    {
        // Every reply has this shape. An undo entry carries the operation name plus its arguments,
        // and an omitted undoArgs becomes an empty object rather than null.
        var answer = new JsonObject { ["status"] = status, ["message"] = message };
        if (data != null) answer["data"] = data;
        if (undo != null) answer["undo"] = new JsonObject { ["name"] = undo, ["args"] = undoArgs ?? new JsonObject() };
        return answer;
    }

    /// <summary>
    /// Failed replies carry neither data nor an undo.
    /// </summary>
    private static JsonObject Failed(string message) => Answer("failed", message);

    /// <summary>
    /// Flattens one argument to text so every field value can be handled as a string. A JSON string
    /// stays as is, true and false become "1" and "0", and any other value such as 12 or 2.5
    /// becomes its JSON text. An array is joined with commas, so [3, "a"] gives "3,a", and a
    /// missing key, JSON null or an object gives the empty string.
    /// </summary>
    private static string Str(JsonObject a, string key) => a[key] switch
    {
        JsonValue v when v.TryGetValue<string>(out var s) => s,
        JsonValue v when v.TryGetValue<bool>(out var yes) => yes ? "1" : "0",
        JsonValue v => v.ToJsonString(),
        JsonArray list => string.Join(",", list.Select(x => x?.ToString() ?? "")),
        _ => "",
    };

    /// <summary>
    /// Reads a whole number from a JSON number or a digit-only string. A JSON number keeps its
    /// sign, but NumberStyles.None rejects signs, spaces and separators in strings, so "-1" or " 7"
    /// give 0, as do missing keys and other types. Callers treat 0 or less as no id given.
    /// </summary>
    private static long Long(JsonObject a, string key) =>
        a[key] is JsonValue v && (v.TryGetValue<long>(out var n)
            || v.TryGetValue<string>(out var s) && long.TryParse(s, NumberStyles.None, CultureInfo.InvariantCulture, out n)) ? n : 0;

    /// <summary>
    /// Picks the permitted fields that the caller actually sent, skipping any named in except. A
    /// field absent from the arguments is left out, while one sent as null or "" is kept as an
    /// empty string, so the save step can tell the two cases apart.
    /// </summary>
    private static Dictionary<string, string> Values(JsonObject a, IEnumerable<string> allowed, params string[] except)
    {
        var values = new Dictionary<string, string>();
        foreach (var f in allowed)
            if (!except.Contains(f) && a.ContainsKey(f)) values[f] = Str(a, f);
        return values;
    }

    /// <summary>
    /// Validates the optional locale against the site's locales. Empty or missing input yields null
    /// with no problem, meaning the default texts. An unknown code also yields null but sets
    /// problem, so writers must check problem before treating null as the default, or a mistyped
    /// language would be handled as the default one.
    /// </summary>
    private static string? Locale(IPluginContext ctx, JsonObject a, out string? problem)
    {
        problem = null;
        var locale = Str(a, "locale").Trim();
        if (locale.Length == 0) return null;
        if (!ctx.Site.Locales.Contains(locale))
        {
            // The message lists the site's available locales so the caller can correct the code.
            problem = $"Die Website hat die Sprache „{locale}“ nicht (vorhanden: {string.Join(", ", ctx.Site.Locales)}).";
            return null;
        }
        return locale;
    }

    /// <summary>
    /// Resolves the locale for read operations and loads its translations. The problem from Locale
    /// is discarded here, so an unknown locale falls back to the default instead of failing the
    /// read. For the default language no translation lookup happens and GuideTexts.None is used;
    /// the returned locale is what texts.For is later given.
    /// </summary>
    private static async Task<(GuideTexts Texts, string Locale)> TextsAsync(IPluginContext ctx, JsonObject a, CancellationToken ct)
    {
        var def = GuideView.DefaultLocale(ctx);
        var locale = Locale(ctx, a, out _) ?? def;
        var texts = locale == def ? GuideTexts.None : await new GuideStore(ctx.Data).TextsAsync(locale, ct);
        return (texts, locale);
    }

    /// <summary>
    /// Lists, per language, which fields of one object have a translation, for example {"en":
    /// ["name", "summary"]}. Unit fields named in GuideActions.SecretFields are dropped unless
    /// secrets is true, so a translated secret never shows in a plain read. For sections and
    /// entries the filter never applies.
    /// </summary>
    private static async Task<JsonObject> TranslationsOfAsync(GuideStore store, string kind, long id, CancellationToken ct, bool secrets = false)
    {
        var result = new JsonObject();
        foreach (var (lang, fields) in await store.TextsOfAsync(kind, id, ct))
            result[lang] = new JsonArray([.. fields.Keys
                .Where(f => secrets || kind != "unit" || !GuideActions.SecretFields.Contains(f))
                .Select(f => (JsonNode)f)]);
        return result;
    }

    // --------------------------------------------------------- Unterkünfte ---

    public static readonly PluginOperationSpec UnitList = new("unit.list",
        "Alle Unterkünfte (Units) der Gästemappe: id, slug (Adresse /guide/{slug}), name, summary, check_in, check_out, wifi_name, " +
        "ob ein WLAN-Passwort und ein Zugang gesetzt sind (wifi_pass_set, access_set), secret_mode " +
        "(key = Geheimes nur über den QR-Link, open = für alle), active, source (übernommen aus einem anderen Plugin). " + LocaleArg + ".");

    public static readonly PluginOperationSpec UnitRead = new("unit.read",
        "Eine Unterkunft (id oder slug) mit allen Texten (summary, checkout_notes = vor der Abreise, " +
        "appliances = Hinweise zu Geräten, ob_travel/ob_checkin/ob_keys = Schritte der persönlichen Gästelinks: " +
        "Anfahrt, Check-in, Schlüsselübergabe), ohne WLAN-Passwort und Zugangscode (nur ob gesetzt). Dazu translations: " +
        "welche Sprachen welche Felder übersetzt haben. " + LocaleArg + ".",
        """{"slug":"lavanda"}""");

    public static readonly PluginOperationSpec UnitCreate = new("unit.create",
        "Legt eine Unterkunft an: name (Pflicht), slug (optional, sonst aus dem Namen), summary, image " +
        "(Bild aus der Mediathek /uploads/… oder https), check_in, check_out (Uhrzeit als Text, z. B. \"15:00\"), wifi_name, checkout_notes, " +
        "appliances (Text: Absätze, Listen mit \"- \", **fett**, [Link](https://…)), secret_mode (key|open), active; für die persönlichen Gästelinks: ob_travel (Anfahrt und Parken), ob_checkin (was zum Check-in mitzubringen ist), " +
        "ob_keys (wo und wann die Schlüssel übergeben werden – OHNE Code; der Code gehört in access). WLAN-Passwort und Zugang setzt unit.set_secrets. Eine neue Unterkunft bekommt ihren QR-Schlüssel selbst.",
        """{"name":"Apartment Lavanda","summary":"2 Schlafzimmer, Terrasse mit Meerblick","check_in":"15:00","check_out":"10:00","wifi_name":"LorbeRo-Guest"}""",
        mutates: true);

    public static readonly PluginOperationSpec UnitUpdate = new("unit.update",
        "Ändert eine Unterkunft (id): dieselben Felder wie unit.create, nur die genannten. Mit locale werden name, summary, " +
        "checkout_notes, appliances und die ob_-Texte als Übersetzung gespeichert (leerer Text = Übersetzung entfernen). " +
        "WLAN-Passwort und Zugang nicht hier, sondern mit unit.set_secrets.",
        """{"id":2,"locale":"en","summary":"2 bedrooms, terrace with sea view"}""",
        mutates: true);

    public static readonly PluginOperationSpec UnitDelete = new("unit.delete",
        "Schaltet eine Unterkunft (id) ab: ihre Seite antwortet nicht mehr, nichts wird gelöscht " +
        "(Rückgängig schaltet sie wieder an).",
        """{"id":2}""", mutates: true);

    /// <summary>
    /// needsAdmin marks the operations that reveal or set secrets; the plain unit operations do not
    /// carry it.
    /// </summary>
    public static readonly PluginOperationSpec UnitSecrets = new("unit.secrets",
        "WLAN-Name und -Passwort und den Zugang (Schlüsselbox-Code, Türcode …) einer Unterkunft (id) lesen, " +
        "mit dem QR-Link der Karte.",
        """{"id":2}""", needsAdmin: true);

    public static readonly PluginOperationSpec UnitSetSecrets = new("unit.set_secrets",
        "Setzt WLAN-Passwort (wifi_pass), WLAN-Name (wifi_name) und/oder den Zugang (access) einer Unterkunft (id); " +
        "mit locale den Zugangstext in dieser Sprache. new_key: true erzeugt einen neuen QR-Schlüssel (alte Karten gelten dann nicht mehr).",
        """{"id":2,"wifi_pass":"Sommer2026"}""", mutates: true, needsAdmin: true);

    public static readonly PluginOperationSpec UnitImport = new("unit.import",
        "Übernimmt Unterkünfte aus einem anderen Plugin, das sie führt (z. B. dem Buchungs-Plugin), als Kopie: neue werden angelegt, " +
        "schon übernommene bekommen Name und Zeiten neu. Ohne Argument alle; mit only eine Liste der Herkunft (\"booking:lavanda\").",
        "{}", mutates: true);

    /// <summary>
    /// Public view of a unit: wifi_name is shown, but the password and the access text appear only
    /// as the booleans wifi_pass_set and access_set. The guest page path is built from the slug, so
    /// slug lavanda gives /guide/lavanda.
    /// </summary>
    private static JsonObject UnitJson(Unit u) => new()
    {
        ["id"] = u.Id, ["slug"] = u.Slug, ["name"] = u.Name, ["summary"] = u.Summary, ["image"] = u.Image,
        ["check_in"] = u.CheckIn, ["check_out"] = u.CheckOut, ["wifi_name"] = u.WifiName,
        ["wifi_pass_set"] = u.WifiPass.Length > 0, ["access_set"] = u.Access.Length > 0,
        ["secret_mode"] = u.SecretMode, ["wifi_qr"] = u.WifiQr, ["active"] = u.Active, ["source"] = u.Source,
        ["url"] = GuidePublic.Root + "/" + u.Slug,
    };

    /// <summary>
    /// A positive id wins; only without one is slug used, normalised with GuideText.Slug before the
    /// lookup. With neither argument the result is null, and callers report that the unit does not
    /// exist.
    /// </summary>
    private static async Task<Unit?> FindUnitAsync(GuideStore store, JsonObject a, CancellationToken ct)
    {
        var id = Long(a, "id");
        if (id > 0) return await store.UnitAsync(id, ct);
        var slug = Str(a, "slug");
        return slug.Length > 0 ? await store.UnitBySlugAsync(GuideText.Slug(slug), ct) : null;
    }

    private static async Task<JsonObject> UnitListAsync(IPluginContext ctx, JsonObject a, CancellationToken ct)
    {
        var (texts, locale) = await TextsAsync(ctx, a, ct);
        var list = new JsonArray();
        // Each unit goes through texts.For, so the list shows the texts of the requested locale.
        foreach (var u in await new GuideStore(ctx.Data).UnitsAsync(ct)) list.Add(UnitJson(texts.For(u, locale)));
        return Answer("applied", $"{list.Count} Unterkünfte.", list);
    }

    private static async Task<JsonObject> UnitReadAsync(IPluginContext ctx, JsonObject a, CancellationToken ct)
    {
        var store = new GuideStore(ctx.Data);
        // The lookup comes first, so a missing unit fails before any translation work.
        if (await FindUnitAsync(store, a, ct) is not { } u) return Failed("Diese Unterkunft gibt es nicht.");
        var (texts, locale) = await TextsAsync(ctx, a, ct);
        var shown = texts.For(u, locale);
        var json = UnitJson(shown);
        // The long texts are added only in this read view, not in the list.
        json["checkout_notes"] = shown.CheckoutNotes;
        json["appliances"] = shown.Appliances;
        json["ob_travel"] = shown.ObTravel;
        json["ob_checkin"] = shown.ObCheckin;
        json["ob_keys"] = shown.ObKeys;
        // The secrets flag keeps its default of false, so translated secret fields are not listed.
        json["translations"] = await TranslationsOfAsync(store, "unit", u.Id, ct);
        return Answer("applied", u.Name, json);
    }

    private static async Task<JsonObject> UnitCreateAsync(IPluginContext ctx, JsonObject a, CancellationToken ct)
    {
        // Secret fields are stripped even when they are sent, so the Wi-Fi password and the access
        // text can only be set through unit.set_secrets.
        var values = Values(a, GuideActions.UnitFieldNames, GuideActions.SecretFields);
        // Id 0 asks SaveUnitAsync to create a row, and the null locale stores the values as base
        // texts rather than as a translation.
        var saved = await GuideActions.SaveUnitAsync(ctx, 0, values, null, ct);
        // An error from the save ends the call before anything is read back, so no undo is
        // offered.
        if (saved.Error != null) return Failed(saved.Error);
        // The unit is read back so the reply shows what was stored, including its final slug.
        var u = await new GuideStore(ctx.Data).UnitAsync(saved.Id, ct);
        // Undoing a creation is a hard removal by id through unit.remove.
        return Answer("applied", $"Unterkunft „{u.Name}“ angelegt (/guide/{u.Slug}).", UnitJson(u),
            undo: UnitRemove.Name, undoArgs: new JsonObject { ["id"] = u.Id });
    }

    private static async Task<JsonObject> UnitUpdateAsync(IPluginContext ctx, JsonObject a, CancellationToken ct)
    {
        var store = new GuideStore(ctx.Data);
        if (await FindUnitAsync(store, a, ct) is not { } u) return Failed("Diese Unterkunft gibt es nicht.");
        // The locale is checked before the snapshot and the save, so an unknown language fails
        // without touching data.
        var locale = Locale(ctx, a, out var problem);
        if (problem != null) return Failed(problem);
        // The snapshot is taken before saving and without secrets, then handed to unit.restore as
        // undo arguments. Taken after SaveUnitAsync, it would make undo bring back the new values.
        var before = await GuideActions.StateAsync(ctx, "unit", u.Id, false, ct);
        var values = Values(a, GuideActions.UnitFieldNames, GuideActions.SecretFields);
        // When no permitted field was sent (secret fields alone count as none), the reply is
        // skipped-exists with no write and no undo.
        if (values.Count == 0)
            return Answer("skipped-exists", "Nichts zu ändern (WLAN-Passwort und Zugang setzt unit.set_secrets).");
        // The values are passed together with the locale, so with a locale they are saved for that
        // language rather than as base texts.
        var saved = await GuideActions.SaveUnitAsync(ctx, u.Id, values, locale, ct);
        if (saved.Error != null) return Failed(saved.Error);
        var after = await store.UnitAsync(u.Id, ct);
        // The message uses the name read before the update.
        return Answer("applied", $"Unterkunft „{u.Name}“ geändert.", UnitJson(after),
            undo: UnitRestore.Name, undoArgs: before);
    }

    private static async Task<JsonObject> UnitSecretsAsync(IPluginContext ctx, JsonObject a, CancellationToken ct)
    {
        var store = new GuideStore(ctx.Data);
        if (await FindUnitAsync(store, a, ct) is not { } u) return Failed("Diese Unterkunft gibt es nicht.");
        // The access map starts with the base text under the default locale and then adds each
        // translated access text by language. With default de and an en translation, the result is
        // {"de": …, "en": …}; a translation stored under the default language itself would replace
        // the base entry.
        var def = GuideView.DefaultLocale(ctx);
        var access = new JsonObject { [def] = u.Access };
        foreach (var (lang, fields) in await store.TextsOfAsync("unit", u.Id, ct))
            if (fields.TryGetValue("access", out var text)) access[lang] = text;
        return Answer("applied", u.Name,
            new JsonObject
            {
                ["id"] = u.Id, ["wifi_name"] = u.WifiName, ["wifi_pass"] = u.WifiPass, ["access"] = access,
                ["card_url"] = GuidePrint.CardUrl(ctx, u, def),
            });
    }

    private static async Task<JsonObject> UnitSetSecretsAsync(IPluginContext ctx, JsonObject a, CancellationToken ct)
    {
        var u = await FindUnitAsync(new GuideStore(ctx.Data), a, ct);
        if (u == null) return Failed("Diese Unterkunft gibt es nicht.");
        var locale = Locale(ctx, a, out var problem);
        if (problem != null) return Failed(problem);
        // This snapshot includes the secrets (true), which is why its undo goes to
        // unit.restore_secrets, an admin-only operation like this one.
        var before = await GuideActions.StateAsync(ctx, "unit", u.Id, true, ct);
        // Only these three fields are read; any other unit field in the arguments is ignored here.
        var values = Values(a, ["wifi_name", "wifi_pass", "access"]);
        // Die Website-Sprache teilt das WLAN-Passwort mit der Standardsprache (es ist ein einziges Feld).
        if (locale != null && locale != GuideView.DefaultLocale(ctx)) values.Remove("wifi_pass");
        // With locale en on a site whose default is de, a request carrying only wifi_pass ends up
        // with no values, so nothing is saved.
        if (values.Count > 0)
        {
            var saved = await GuideActions.SaveUnitAsync(ctx, u.Id, values, locale, ct);
            if (saved.Error != null) return Failed(saved.Error);
        }
        // new_key counts only when it is the JSON value true; a string "true" or the number 1
        // leaves the key unchanged.
        var renewed = a["new_key"] is JsonValue v && v.TryGetValue<bool>(out var yes) && yes;
        // The key is renewed only after the secrets are saved, so a failed save returns before any
        // printed card is invalidated.
        if (renewed) await GuideActions.NewQrKeyAsync(ctx, u.Id, ct);
        // The reply is skipped only when neither secrets nor a new key were requested; the
        // snapshot taken above then goes unused.
        if (values.Count == 0 && !renewed) return Answer("skipped-exists", "Nichts zu ändern.");
        return Answer("applied", $"Geheimes von „{u.Name}“ gesetzt" +
            (renewed ? ", neuer QR-Schlüssel – die Karten neu drucken." : "."),
            undo: UnitRestoreSecrets.Name, undoArgs: before);
    }

    private static async Task<JsonObject> UnitImportAsync(IPluginContext ctx, JsonObject a, CancellationToken ct)
    {
        // only is optional: an array of origin strings with empty items dropped, or null when it
        // is absent or not an array. ImportAsync receives it as is.
        var only = (a["only"] as JsonArray)?.Select(x => x?.ToString() ?? "").Where(x => x.Length > 0).ToHashSet();
        var sources = await GuideActions.OfferedAsync(ctx, ct);
        // With no offering plugin, nothing is imported and no undo is offered.
        if (sources.Count == 0)
            return Answer("skipped-exists", "Kein Plugin bietet Unterkünfte an (z. B. das Buchungs-Plugin ist nicht an).");
        // Unit ids are captured before and after the import, and the difference is exactly the
        // units this call created: before {1, 2} and after {1, 2, 5} gives [5].
        var before = (await new GuideStore(ctx.Data).UnitsAsync(ct)).Select(u => u.Id).ToHashSet();
        var (created, updated) = await GuideActions.ImportAsync(ctx, only, ct);
        var added = (await new GuideStore(ctx.Data).UnitsAsync(ct)).Where(u => !before.Contains(u.Id)).ToList();
        // Undo removes only the added units, through unit.remove with an ids list. Units the
        // import merely updated are not reverted, and when nothing was added no undo is offered.
        return Answer("applied", $"{created} Unterkünfte angelegt, {updated} aktualisiert.",
            new JsonArray([.. added.Select(UnitJson)]),
            undo: added.Count > 0 ? UnitRemove.Name : null,
            undoArgs: added.Count > 0 ? new JsonObject { ["ids"] = new JsonArray([.. added.Select(u => (JsonNode)u.Id)]) } : null);
    }

    // ----------------------------------------------------------- Abschnitte ---

    public static readonly PluginOperationSpec SectionList = new("section.list",
        "Alle Abschnitte (Kacheln der Startseite) in ihrer Reihenfolge: id, kind (arrival = Ankommen, apartment = Dein Apartment, " +
        "rules = Hausregeln, help = Hilfe & Notfall, places = Orte/Tipps wie Strände, Essen, Einkaufen, Ausflüge, closing = " +
        "Abschluss mit Bewerten/Wieder buchen, text = freier Text), slug, title (leer = Standardtitel der Art in der Sprache des " +
        "Gastes), icon, units (leer = für alle Unterkünfte), entries (Zahl), active. " + LocaleArg + ".");

    public static readonly PluginOperationSpec SectionRead = new("section.read",
        "Ein Abschnitt (id oder slug) mit seinen Feldern und allen Einträgen. Feste Felder je Art: arrival address, map_url; " +
        "help host_name (Name des Gastgebers, z. B. „Marta“), host_phone, host_whatsapp, emergency (Standard 112); closing book_url, code (Stammgast-Code). " + LocaleArg + ".",
        """{"slug":"food"}""");

    public static readonly PluginOperationSpec SectionCreate = new("section.create",
        "Legt einen Abschnitt an: kind (Pflicht, siehe section.list), title, intro (kurzer Text oben), body (Text unten), " +
        "icon (Tabler-Name, z. B. ti-beach), units (Liste von Unterkunfts-ids, leer = alle), active, " +
        "und die festen Felder der Art (siehe section.read). Er erscheint erst, wenn er Inhalt hat.",
        """{"kind":"places","title":"Essen & Bars","icon":"ti-tools-kitchen-2"}""", mutates: true);

    public static readonly PluginOperationSpec SectionUpdate = new("section.update",
        "Ändert einen Abschnitt (id): dieselben Felder wie section.create außer kind, nur die genannten. Mit locale werden title, intro und body als Übersetzung gespeichert.",
        """{"id":5,"intro":"Unsere Lieblingsplätze in Biograd."}""", mutates: true);

    public static readonly PluginOperationSpec SectionMove = new("section.move",
        "Verschiebt einen Abschnitt (id) in der Reihenfolge: by -1 = einen Platz nach vorn, 1 = nach hinten.",
        """{"id":5,"by":-1}""", mutates: true);

    public static readonly PluginOperationSpec SectionDelete = new("section.delete",
        "Schaltet einen Abschnitt (id) ab (Gäste sehen ihn nicht mehr; Rückgängig schaltet ihn wieder an).",
        """{"id":5}""", mutates: true);

    /// <summary>
    /// Section view with both the stored title, which may be empty, and shown_title from
    /// GuidePublic.TitleOf, plus the entry count supplied by the caller. Data is deep-cloned
    /// because a System.Text.Json node can belong to only one parent; attaching s.Data directly
    /// would throw if it already had a parent.
    /// </summary>
    private static JsonObject SectionJson(IPluginContext ctx, Section s, int entries) => new()
    {
        ["id"] = s.Id, ["kind"] = s.Kind, ["slug"] = s.Slug, ["title"] = s.Title,
        ["shown_title"] = GuidePublic.TitleOf(ctx, s), ["intro"] = s.Intro, ["body"] = s.Body, ["icon"] = s.ShownIcon,
        ["units"] = new JsonArray([.. s.Units.Select(x => (JsonNode)x)]), ["entries"] = entries, ["active"] = s.Active,
        ["data"] = s.Data.DeepClone(),
    };

    /// <summary>
    /// key names the argument that carries the section. With "id", a missing id falls back to the
    /// separate slug argument; with any other key (entries use "section"), the same argument may
    /// hold either an id or a slug. A positive number or digit string is an id; any other text is a
    /// slug unless it parses as a number, so "food" goes to the slug lookup while "0" or "-3" give
    /// null.
    /// </summary>
    private static async Task<Section?> FindSectionAsync(GuideStore store, JsonObject a, string key, CancellationToken ct)
    {
        var id = Long(a, key);
        if (id > 0) return await store.SectionAsync(id, ct);
        var slug = Str(a, key == "id" ? "slug" : key);
        return slug.Length > 0 && !long.TryParse(slug, out _) ? await store.SectionBySlugAsync(GuideText.Slug(slug), ct) : null;
    }

    private static async Task<JsonObject> SectionListAsync(IPluginContext ctx, JsonObject a, CancellationToken ct)
    {
        var store = new GuideStore(ctx.Data);
        var (texts, locale) = await TextsAsync(ctx, a, ct);
        // All entries are loaded once and counted per section in memory rather than queried
        // section by section.
        var entries = await store.AllEntriesAsync(ct);
        var list = new JsonArray();
        foreach (var s in await store.SectionsAsync(ct))
            list.Add(SectionJson(ctx, texts.For(s, locale), entries.Count(e => e.SectionId == s.Id)));
        return Answer("applied", $"{list.Count} Abschnitte.", list);
    }

    private static async Task<JsonObject> SectionReadAsync(IPluginContext ctx, JsonObject a, CancellationToken ct)
    {
        var store = new GuideStore(ctx.Data);
        if (await FindSectionAsync(store, a, "id", ct) is not { } s) return Failed("Diesen Abschnitt gibt es nicht.");
        var (texts, locale) = await TextsAsync(ctx, a, ct);
        var entries = await store.EntriesAsync(s.Id, ct);
        var json = SectionJson(ctx, texts.For(s, locale), entries.Count);
        // Entries are localised with the same texts and locale as their section.
        json["items"] = new JsonArray([.. entries.Select(e => (JsonNode)EntryJson(texts.For(e, locale)))]);
        json["translations"] = await TranslationsOfAsync(store, "section", s.Id, ct);
        // The message uses the title of the unlocalised section.
        return Answer("applied", GuidePublic.TitleOf(ctx, s), json);
    }

    private static async Task<JsonObject> SectionCreateAsync(IPluginContext ctx, JsonObject a, CancellationToken ct)
    {
        var kind = Str(a, "kind").Trim();
        // kind is checked against SectionKind before anything is saved; an unknown kind fails with
        // the list of known kinds.
        if (!SectionKind.IsKnown(kind)) return Failed("kind muss eins sein von: " + string.Join(", ", SectionKind.All) + ".");
        // Besides the editable section fields, creation accepts preset, which updates do not read.
        var values = Values(a, GuideActions.SectionFieldNames.Append("preset").ToArray());
        // Id 0 creates the row, and kind travels separately from the values.
        var saved = await GuideActions.SaveSectionAsync(ctx, 0, kind, values, null, ct);
        if (saved.Error != null) return Failed(saved.Error);
        var s = await new GuideStore(ctx.Data).SectionAsync(saved.Id, ct);
        // A new section has no entries yet, so the count is 0 without a query.
        return Answer("applied", $"Abschnitt „{GuidePublic.TitleOf(ctx, s)}“ angelegt.", SectionJson(ctx, s, 0),
            undo: SectionRemove.Name, undoArgs: new JsonObject { ["id"] = s.Id });
    }

    private static async Task<JsonObject> SectionUpdateAsync(IPluginContext ctx, JsonObject a, CancellationToken ct)
    {
        var store = new GuideStore(ctx.Data);
        if (await FindSectionAsync(store, a, "id", ct) is not { } s) return Failed("Diesen Abschnitt gibt es nicht.");
        var locale = Locale(ctx, a, out var problem);
        if (problem != null) return Failed(problem);
        // The snapshot is taken before the save so that section.restore receives the previous
        // state.
        var before = await GuideActions.StateAsync(ctx, "section", s.Id, false, ct);
        var values = Values(a, GuideActions.SectionFieldNames);
        if (values.Count == 0) return Answer("skipped-exists", "Nichts zu ändern.");
        // kind is passed as null here; only creation supplies one.
        var saved = await GuideActions.SaveSectionAsync(ctx, s.Id, null, values, locale, ct);
        if (saved.Error != null) return Failed(saved.Error);
        var after = await store.SectionAsync(s.Id, ct);
        return Answer("applied", $"Abschnitt „{GuidePublic.TitleOf(ctx, after)}“ geändert.",
            SectionJson(ctx, after, (await store.EntriesAsync(s.Id, ct)).Count),
            undo: SectionRestore.Name, undoArgs: before);
    }

    private static async Task<JsonObject> SectionMoveAsync(IPluginContext ctx, JsonObject a, CancellationToken ct)
    {
        var store = new GuideStore(ctx.Data);
        if (await FindSectionAsync(store, a, "id", ct) is not { } s) return Failed("Diesen Abschnitt gibt es nicht.");
        // by is read through Long as a JSON number or digit string; when that gives 0, one more
        // attempt reads it as an int. Only its sign matters, so by 3 moves one place like 1, while
        // 0, a missing value or a string "-1" (which Long reads as 0) fails.
        var by = Long(a, "by") == 0 && a["by"] is JsonValue bv && bv.TryGetValue<int>(out var v) ? v : Long(a, "by");
        var direction = Math.Sign(by);
        if (direction == 0) return Failed("by muss -1 oder 1 sein.");
        var sections = await store.SectionsAsync(ct);
        // The id and sort of every section are captured before the move, so section.order can
        // write all of them back whatever MoveAsync changes.
        var order = new JsonArray([.. sections.Select(x => (JsonNode)new JsonObject { ["id"] = x.Id, ["sort"] = x.Sort })]);
        await GuideActions.MoveAsync(store.Sections, DataQuery.Everything, s.Id, direction, ct);
        return Answer("applied", $"Abschnitt „{GuidePublic.TitleOf(ctx, s)}“ verschoben.",
            undo: SectionOrder.Name, undoArgs: new JsonObject { ["order"] = order });
    }

    private static async Task<JsonObject> SectionOrderAsync(IPluginContext ctx, JsonObject a, CancellationToken ct)
    {
        var store = new GuideStore(ctx.Data);
        // This is the undo of a move: order must be the array that SectionMoveAsync put into its
        // undo arguments.
        if (a["order"] is not JsonArray order) return Failed("order fehlt.");
        // Non-object items are skipped, as are ids of sections that no longer exist, so an order
        // saved before a section was removed still restores the rest. A missing sort is written as
        // 0.
        foreach (var item in order.OfType<JsonObject>())
        {
            var id = Long(item, "id");
            if (id > 0 && await store.Sections.GetAsync(id, ct) != null)
                await store.Sections.UpdateAsync(id, new Dictionary<string, object?> { ["sort"] = Long(item, "sort") }, ct);
        }
        return Answer("applied", "Reihenfolge wiederhergestellt.");
    }

    /// <summary>
    /// Entry view; unlike units, entries expose all their fields.
    /// </summary>
    private static JsonObject EntryJson(Entry e) => new()
    {
        ["id"] = e.Id, ["section"] = e.SectionId, ["name"] = e.Name, ["category"] = e.Category,
        ["text"] = e.Text, ["icon"] = e.Icon, ["image"] = e.Image, ["address"] = e.Address,
        ["map_url"] = e.MapUrl, ["phone"] = e.Phone, ["whatsapp"] = e.Whatsapp, ["web_url"] = e.WebUrl,
        ["hours"] = e.Hours, ["distance"] = e.Distance, ["discount"] = e.Discount,
        ["units"] = new JsonArray([.. e.Units.Select(u => (JsonNode)u)]), ["active"] = e.Active,
    };

    private static async Task<JsonObject> EntryListAsync(IPluginContext ctx, JsonObject a, CancellationToken ct)
    {
        var store = new GuideStore(ctx.Data);
        if (await FindSectionAsync(store, a, "section", ct) is not { } s)
            return Failed("Diesen Abschnitt gibt es nicht (section: id oder slug).");
        var (texts, locale) = await TextsAsync(ctx, a, ct);
        // Entries are localised with the requested locale, as in section.read.
        var entries = new JsonArray([.. (await store.EntriesAsync(s.Id, ct)).Select(e => (JsonNode)EntryJson(texts.For(e, locale)))]);
        return Answer("applied", $"{entries.Count} Einträge in „{GuidePublic.TitleOf(ctx, s)}“.", entries);
    }

    private static async Task<JsonObject> EntryReadAsync(IPluginContext ctx, JsonObject a, CancellationToken ct)
    {
        var store = new GuideStore(ctx.Data);
        // Entries are found only by id, never by slug.
        if (await store.EntryAsync(Long(a, "id"), ct) is not { } e) return Failed("Diesen Eintrag gibt es nicht.");
        var (texts, locale) = await TextsAsync(ctx, a, ct);
        var json = EntryJson(texts.For(e, locale));
        json["translations"] = await TranslationsOfAsync(store, "entry", e.Id, ct);
        return Answer("applied", e.Name, json);
    }

    private static async Task<JsonObject> EntryCreateAsync(IPluginContext ctx, JsonObject a, CancellationToken ct)
    {
        var store = new GuideStore(ctx.Data);
        if (await FindSectionAsync(store, a, "section", ct) is not { } s)
            return Failed("Diesen Abschnitt gibt es nicht (section: id oder slug).");
        // The section is resolved first; its id goes to SaveEntryAsync with id 0 for a new entry
        // and no locale.
        var saved = await GuideActions.SaveEntryAsync(ctx, 0, s.Id, Values(a, GuideActions.EntryFieldNames), null, ct);
        if (saved.Error != null) return Failed(saved.Error);
        var e = await store.EntryAsync(saved.Id, ct);
        // Undoing a creation removes the entry through entry.remove.
        return Answer("applied", $"Eintrag „{e!.Name}“ in „{GuidePublic.TitleOf(ctx, s)}“ angelegt.", EntryJson(e),
            undo: EntryRemove.Name, undoArgs: new JsonObject { ["id"] = e.Id });
    }

    private static async Task<JsonObject> EntryUpdateAsync(IPluginContext ctx, JsonObject a, CancellationToken ct)
    {
        var store = new GuideStore(ctx.Data);
        if (await store.EntryAsync(Long(a, "id"), ct) is not { } e) return Failed("Diesen Eintrag gibt es nicht.");
        var locale = Locale(ctx, a, out var problem);
        if (problem != null) return Failed(problem);
        // The snapshot is taken before any change, for entry.restore.
        var before = await GuideActions.StateAsync(ctx, "entry", e.Id, false, ct);
        var values = Values(a, GuideActions.EntryFieldNames);
        // A section argument that resolves adds section_id, as an invariant-culture string, to
        // move the entry. One that does not resolve adds nothing, and the rest of the update goes
        // ahead.
        if (a.ContainsKey("section") && await FindSectionAsync(store, a, "section", ct) is { } to)
            values["section_id"] = to.Id.ToString(CultureInfo.InvariantCulture);
        // This check comes after the section step, so a move alone is enough to save.
        if (values.Count == 0) return Answer("skipped-exists", "Nichts zu ändern.");
        // The entry's current section id is passed as well, next to any section_id in the values.
        var saved = await GuideActions.SaveEntryAsync(ctx, e.Id, e.SectionId, values, locale, ct);
        if (saved.Error != null) return Failed(saved.Error);
        var after = await store.EntryAsync(e.Id, ct);
        return Answer("applied", $"Eintrag „{e.Name}“ geändert.", EntryJson(after!),
            undo: EntryRestore.Name, undoArgs: before);
    }

    public static readonly PluginOperationSpec EntryList = new("entry.list",
        "Die Einträge eines Abschnitts (section: id oder slug): id, name, category, text, address, map_url, phone, whatsapp, " +
        "web_url, hours, distance, discount, icon, image, units, active. " + LocaleArg + ".",
        """{"section":"food"}""");

    public static readonly PluginOperationSpec EntryRead = new("entry.read",
        "Ein Eintrag (id) mit allen Feldern und seinen Übersetzungen. " + LocaleArg + ".",
        """{"id":17}""");

    public static readonly PluginOperationSpec EntryCreate = new("entry.create",
        "Legt einen Eintrag in einem Abschnitt an (section: id oder slug; nicht in apartment/text). " +
        "name (Pflicht). Je nach Art: places/help: category (z. B. Restaurant, Bar, Sandstrand, Apotheke), " +
        "text, address, map_url (leer = Google-Maps-Suche nach der Adresse), phone, whatsapp, web_url, " +
        "hours (Öffnungszeiten als Text), distance (\"350 m · 5 min zu Fuß\"), discount (Rabatt-Hinweis, nur places), " +
        "image; rules: icon (ti-smoking-no, ti-paw-off, ti-volume-off, ti-confetti-off, ti-swimming, ti-recycle, …) und " +
        "text; arrival: icon, text (Parken, Schlüssel, Anreise …), address; closing: name + web_url = ein Bewertungs-Knopf. " +
        "units: Liste von Unterkunfts-ids (leer = alle).",
        """{"section":"food","name":"Konoba Marina","category":"Restaurant","address":"Obala kralja Petra Krešimira IV 12, Biograd","hours":"täglich 12–23 Uhr","phone":"+385 23 383 123","discount":"10 % mit dieser Gästemappe"}""",
        mutates: true);

    public static readonly PluginOperationSpec EntryUpdate = new("entry.update",
        "Ändert einen Eintrag (id): dieselben Felder wie entry.create, nur die genannten; section verschiebt ihn in einen anderen " +
        "Abschnitt. Mit locale werden name, text, category, hours, distance und discount als Übersetzung gespeichert.",
        """{"id":17,"locale":"en","hours":"daily 12 noon – 11 pm"}""", mutates: true);

    public static readonly PluginOperationSpec EntryDelete = new("entry.delete",
        "Schaltet einen Eintrag (id) ab (Rückgängig schaltet ihn wieder an).",
        """{"id":17}""", mutates: true);

    /// <summary>
    /// Maps the kind string to its table; any kind other than unit or section falls to Entries.
    /// </summary>
    private static IDataTable TableOf(GuideStore store, string kind) => kind switch
    {
        "unit" => store.Units,
        "section" => store.Sections,
        _ => store.Entries,
    };

    /// <summary>
    /// Restore operation matching each kind, used as the undo of a switch-off.
    /// </summary>
    private static string RestoreName(string kind) => kind switch
    {
        "unit" => UnitRestore.Name,
        "section" => SectionRestore.Name,
        _ => EntryRestore.Name,
    };

    /// <summary>
    /// Shared delete: marks the row inactive instead of removing it.
    /// </summary>
    private static async Task<JsonObject> SwitchOffAsync(IPluginContext ctx, string kind, JsonObject a, CancellationToken ct)
    {
        var store = new GuideStore(ctx.Data);
        // Units and sections may be named by id or slug, entries only by id; a name that does not
        // resolve gives 0.
        var id = kind switch
        {
            "unit" => (await FindUnitAsync(store, a, ct))?.Id ?? 0L,
            "section" => (await FindSectionAsync(store, a, "id", ct))?.Id ?? 0L,
            _ => Long(a, "id"),
        };
        var table = TableOf(store, kind);
        // An id of 0 or less, or a row that does not exist, fails.
        if (id <= 0 || await table.GetAsync(id, ct) is not { } row) return Failed("Das gibt es nicht.");
        // A row whose active column is null counts as active and is switched off; only an explicit
        // false gives skipped-exists.
        if (!row.IsNull("active") && !row.Bool("active")) return Answer("skipped-exists", "Ist schon abgeschaltet.");
        // The snapshot comes before the update, so the restore operation receives the state from
        // before the switch-off.
        var before = await GuideActions.StateAsync(ctx, kind, id, false, ct);
        // active is stored as the integer 0.
        await table.UpdateAsync(id, new Dictionary<string, object?> { ["active"] = 0L }, ct);
        return Answer("applied", "Abgeschaltet.", undo: RestoreName(kind), undoArgs: before);
    }

    private static async Task<JsonObject> RemoveAsync(IPluginContext ctx, string kind, JsonObject a, CancellationToken ct)
    {
        // Accepts either an ids array, as produced by the undo of unit.import, or a single id.
        // Array items count only when they are JSON numbers; strings and values of 0 or less are
        // dropped.
        var ids = a["ids"] is JsonArray many
            ? many.Select(x => x is JsonValue v && v.TryGetValue<long>(out var i) ? i : 0L).Where(x => x > 0).ToList()
            : [Long(a, "id")];
        // removed counts the delete calls made, since the delete helpers return no result here.
        var removed = 0;
        foreach (var id in ids.Where(x => x > 0))
        {
            switch (kind)
            {
                case "unit": await GuideActions.DeleteUnitAsync(ctx, id, ct); break;
                case "section": await GuideActions.DeleteSectionAsync(ctx, id, ct); break;
                default: await GuideActions.DeleteEntryAsync(ctx, id, ct); break;
            }
            removed++;
        }
        // With nothing to delete, the reply is skipped-exists rather than failed.
        return Answer(removed > 0 ? "applied" : "skipped-exists", $"{removed} entfernt.");
    }

    private static async Task<JsonObject> RestoreAsync(IPluginContext ctx, JsonObject a, CancellationToken ct)
    {
        // The snapshot in the arguments decides what is restored; a false result from
        // GuideActions.RestoreAsync is reported as failed.
        return await GuideActions.RestoreAsync(ctx, a, ct) ? Answer("applied", "Wiederhergestellt.") : Failed("Das gibt es nicht mehr.");
    }

    /// <summary>
    /// The undo-only specs carry undoOfRevert and an empty example, because their arguments come
    /// from the undo entry of another operation's answer.
    /// </summary>
    public static readonly PluginOperationSpec UnitRemove = new("unit.remove", "Entfernt eine eben angelegte Unterkunft (Rückgängig).",
        "{}", mutates: true, undoOfRevert: true);

    public static readonly PluginOperationSpec UnitRestore = new("unit.restore",
        "Stellt eine Unterkunft wieder her, wie sie vor einer Änderung war (Rückgängig).",
        "{}", mutates: true, undoOfRevert: true);

    /// <summary>
    /// Restoring secrets is admin-only, like reading and setting them.
    /// </summary>
    public static readonly PluginOperationSpec UnitRestoreSecrets = new("unit.restore_secrets",
        "Stellt WLAN und Zugang einer Unterkunft wieder her (Rückgängig).",
        "{}", mutates: true, needsAdmin: true, undoOfRevert: true);

    public static readonly PluginOperationSpec SectionOrder = new("section.order",
        "Setzt die Reihenfolge der Abschnitte zurück (Rückgängig).",
        "{}", mutates: true, undoOfRevert: true);

    public static readonly PluginOperationSpec SectionRemove = new("section.remove",
        "Entfernt einen eben angelegten Abschnitt (Rückgängig).", "{}", mutates: true, undoOfRevert: true);

    public static readonly PluginOperationSpec SectionRestore = new("section.restore",
        "Stellt einen Abschnitt wieder her, wie er vor einer Änderung war (Rückgängig).", "{}", mutates: true, undoOfRevert: true);

    public static readonly PluginOperationSpec EntryRemove = new("entry.remove",
        "Entfernt einen eben angelegten Eintrag (Rückgängig).", "{}", mutates: true, undoOfRevert: true);

    public static readonly PluginOperationSpec EntryRestore = new("entry.restore",
        "Stellt einen Eintrag wieder her, wie er vor einer Änderung war (Rückgängig).", "{}", mutates: true, undoOfRevert: true);

    // -------------------------------------------------------------- Gäste ---

    private static void RegisterGuests(IPluginBuilder b)
    {
        // Same adapter as in Register: non-object arguments become an empty object.
        static PluginOperationHandler H(Func<IPluginContext, JsonObject, CancellationToken, Task<JsonObject>> run) =>
            async (ctx, a, ct) => await run(ctx, a as JsonObject ?? new JsonObject(), ct);

        b.Operation(GuestList, H(GuestListAsync));
        b.Operation(GuestRead, H(GuestReadAsync));
        b.Operation(GuestCreate, H(GuestCreateAsync));
        b.Operation(GuestUpdate, H(GuestUpdateAsync));
        b.Operation(GuestRevoke, H(GuestRevokeAsync));
        b.Operation(GuestRemove, H(GuestRemoveAsync));
        b.Operation(GuestRestore, H(GuestRestoreAsync));
    }

    /// <summary>
    /// Checked in this order: revoked, then outside the validity window from GuideGuests.Valid with
    /// the configured days, then before arrival, then up to and including the departure day. With
    /// arrival on day 3 and departure on day 10, day 2 gives coming, day 10 gives here and day 11
    /// gives left as long as Valid still holds.
    /// </summary>
    private static string StateOf(GuestLink g, DateOnly today, int days) => g.Revoked ? "revoked"
        : !GuideGuests.Valid(g, today, days) ? "ended"
        : today < g.Arrival ? "coming"
        : today <= g.Departure ? "here" : "left";

    /// <summary>
    /// unit is null when the link points to a unit id that is not in the map. valid_until is the
    /// departure shifted by days through GuideGuests.Plus. The link URL is never part of this view.
    /// </summary>
    private static JsonObject GuestJson(GuestLink g, IReadOnlyDictionary<long, Unit> units, DateOnly today, int days) => new()
    {
        ["id"] = g.Id,
        ["first_name"] = g.FirstName,
        ["unit"] = units.GetValueOrDefault(g.UnitId) is { } u ? new JsonObject
        {
            ["id"] = u.Id, ["slug"] = u.Slug, ["name"] = u.Name
        } : null,
        ["arrival"] = GuideGuests.DayText(g.Arrival),
        ["departure"] = GuideGuests.DayText(g.Departure),
        ["locale"] = g.Locale,
        ["arrival_time"] = g.ArrivalTime,
        ["source"] = g.FromBooking ? "booking" : "",
        ["state"] = StateOf(g, today, days),
        ["valid_until"] = GuideGuests.DayText(GuideGuests.Plus(g.Departure, days)),
    };

    /// <summary>
    /// Units keyed by id, so each guest link can find its unit without another query.
    /// </summary>
    private static async Task<IReadOnlyDictionary<long, Unit>> UnitMapAsync(IPluginContext ctx, CancellationToken ct) =>
        (await new GuideStore(ctx.Data).UnitsAsync(ct)).ToDictionary(u => u.Id);

    /// <summary>
    /// Collects the guest fields the caller sent. The unit may be given as unit or unit_id, and
    /// unit wins when both are present. A value that parses as a number is an id and anything else
    /// is a slug. An unknown unit returns a problem, which callers check before using the values.
    /// </summary>
    private static async Task<(Dictionary<string, string> Values, string? Problem)> GuestValuesAsync(
        IPluginContext ctx, JsonObject a, CancellationToken ct)
    {
        var values = new Dictionary<string, string>();
        foreach (var f in new[] { "first_name", "arrival", "departure", "locale" })
            if (a.ContainsKey(f)) values[f] = Str(a, f);
        if (a.ContainsKey("unit") || a.ContainsKey("unit_id"))
        {
            var store = new GuideStore(ctx.Data);
            var raw = Str(a, a.ContainsKey("unit") ? "unit" : "unit_id");
            var unit = long.TryParse(raw, out var id)
                ? await store.UnitAsync(id, ct)
                : await store.UnitBySlugAsync(GuideText.Slug(raw), ct);
            if (unit == null) return (values, "Diese Unterkunft gibt es nicht.");
            // The unit id is stored as text through GuideText.I, like the other values.
            values["unit_id"] = GuideText.I(unit.Id);
        }
        return (values, null);
    }

    private static async Task<JsonObject> GuestListAsync(IPluginContext ctx, JsonObject a, CancellationToken ct)
    {
        var units = await UnitMapAsync(ctx, ct);
        // today and days are read once, so every link in the list is judged against the same day.
        var today = GuideGuests.Today;
        var days = GuideGuests.Days(ctx);
        var list = new JsonArray();
        foreach (var g in await GuideGuests.AllAsync(ctx.Data, ct)) list.Add(GuestJson(g, units, today, days));
        return Answer("applied", $"{list.Count} Gästelinks.", list);
    }

    private static async Task<JsonObject> GuestReadAsync(IPluginContext ctx, JsonObject a, CancellationToken ct)
    {
        if (await GuideGuests.GetAsync(ctx.Data, Long(a, "id"), ct) is not { } g)
            return Failed("Diesen Gästelink gibt es nicht.");
        return Answer("applied", g.FirstName,
            GuestJson(g, await UnitMapAsync(ctx, ct), GuideGuests.Today, GuideGuests.Days(ctx)));
    }

    private static async Task<JsonObject> GuestCreateAsync(IPluginContext ctx, JsonObject a, CancellationToken ct)
    {
        var (values, problem) = await GuestValuesAsync(ctx, a, ct);
        if (problem != null) return Failed(problem);
        // Gibt es nur eine Unterkunft, braucht es keine Auswahl.
        if (!values.ContainsKey("unit_id")
            && await UnitMapAsync(ctx, ct) is var units
            && units.Values.Where(u => u.Active).ToList() is [var only])
            values["unit_id"] = GuideText.I(only.Id);
        // Id 0 creates the link. A missing Link in the result means failure, reported with Error
        // or a generic message.
        var saved = await GuideGuests.SaveAsync(ctx, 0, values, ct);
        if (saved.Link is not { } g) return Failed(saved.Error ?? "Nicht angelegt.");
        // The token is minted after saving because it needs the new link's id.
        var token = await GuideGuests.MintAsync(ctx.Data, g.Id, true, ct);
        var json = GuestJson(g, await UnitMapAsync(ctx, ct), GuideGuests.Today, GuideGuests.Days(ctx));
        // The url built from the token is added to this reply only, in the guest's locale;
        // GuestJson never includes it.
        json["url"] = GuideGuests.Url(ctx, token, g.Locale);
        return Answer("applied", $"Gästelink für {g.FirstName} angelegt – der Link steht nur in dieser Antwort.", json,
            // Zurücknehmen löscht ihn: der Link war nie in Gebrauch, und ein gelöschter Gast hat keine Seite mehr.
            undo: GuestRemove.Name, undoArgs: new JsonObject { ["id"] = g.Id });
    }

    /// <summary>
    /// Snapshot of the editable guest fields plus revoked, used as guest.restore arguments. unit_id
    /// is text, matching what GuestValuesAsync stores.
    /// </summary>
    private static JsonObject GuestState(GuestLink g) => new()
    {
        ["id"] = g.Id, ["first_name"] = g.FirstName, ["unit_id"] = GuideText.I(g.UnitId),
        ["arrival"] = GuideGuests.DayText(g.Arrival), ["departure"] = GuideGuests.DayText(g.Departure),
        ["locale"] = g.Locale, ["revoked"] = g.Revoked,
    };

    private static async Task<JsonObject> GuestUpdateAsync(IPluginContext ctx, JsonObject a, CancellationToken ct)
    {
        if (await GuideGuests.GetAsync(ctx.Data, Long(a, "id"), ct) is not { } g)
            return Failed("Diesen Gästelink gibt es nicht.");
        var (values, problem) = await GuestValuesAsync(ctx, a, ct);
        if (problem != null) return Failed(problem);
        if (values.Count == 0) return Answer("skipped-exists", "Nichts zu ändern.");
        // The save uses the existing id, and the undo snapshot is built from g, the link as read
        // before the save.
        var saved = await GuideGuests.SaveAsync(ctx, g.Id, values, ct);
        if (saved.Link is not { } after) return Failed(saved.Error ?? "Nicht geändert.");
        return Answer("applied", $"Gästelink von {g.FirstName} geändert.",
            GuestJson(after, await UnitMapAsync(ctx, ct), GuideGuests.Today, GuideGuests.Days(ctx)),
            undo: GuestRestore.Name, undoArgs: GuestState(g));
    }

    private static async Task<JsonObject> GuestRevokeAsync(IPluginContext ctx, JsonObject a, CancellationToken ct)
    {
        if (await GuideGuests.GetAsync(ctx.Data, Long(a, "id"), ct) is not { } g)
            return Failed("Diesen Gästelink gibt es nicht.");
        // An already revoked link is reported as skipped, with no undo.
        if (g.Revoked) return Answer("skipped-exists", $"Der Gästelink von {g.FirstName} ist schon gesperrt.");
        await GuideGuests.SetRevokedAsync(ctx.Data, g.Id, true, ct);
        // The snapshot is taken from g before revoking, so its revoked is false and guest.restore
        // frees the link again.
        return Answer("applied", $"Gästelink von {g.FirstName} gesperrt.",
            undo: GuestRestore.Name, undoArgs: GuestState(g));
    }

    private static async Task<JsonObject> GuestRemoveAsync(IPluginContext ctx, JsonObject a, CancellationToken ct)
    {
        // A missing link is skipped rather than failed, so a second run of the undo reports no
        // error.
        if (await GuideGuests.GetAsync(ctx.Data, Long(a, "id"), ct) is not { } g)
            return Answer("skipped-exists", "Schon entfernt.");
        await GuideGuests.DeleteAsync(ctx.Data, g.Id, ct);
        return Answer("applied", $"Gästelink von {g.FirstName} entfernt.");
    }

    private static async Task<JsonObject> GuestRestoreAsync(IPluginContext ctx, JsonObject a, CancellationToken ct)
    {
        if (await GuideGuests.GetAsync(ctx.Data, Long(a, "id"), ct) is not { } g)
            return Failed("Diesen Gästelink gibt es nicht mehr.");
        // Only the fields present in the snapshot are written back; the revoked flag is not passed
        // to SaveAsync and is handled after the save.
        var values = new Dictionary<string, string>();
        foreach (var f in new[] { "first_name", "unit_id", "arrival", "departure", "locale" })
            if (a.ContainsKey(f)) values[f] = Str(a, f);
        var saved = await GuideGuests.SaveAsync(ctx, g.Id, values, ct);
        // A failed save returns before the revoked flag is touched.
        if (saved.Link == null) return Failed(saved.Error ?? "Nicht wiederhergestellt.");
        // A missing or non-boolean revoked reads as false, so restoring with such arguments frees
        // a revoked link. SetRevokedAsync runs only when the flag actually differs.
        var revoked = a["revoked"] is JsonValue v && v.TryGetValue<bool>(out var r) && r;
        if (revoked != g.Revoked)
            await GuideGuests.SetRevokedAsync(ctx.Data, g.Id, revoked, ct);
        return Answer("applied", $"Gästelink von {g.FirstName} wiederhergestellt.");
    }

    /// <summary>
    /// All guest operations, the reads included, are marked needsAdmin.
    /// </summary>
    public static readonly PluginOperationSpec GuestList = new("guest.list",
        "Alle persönlichen Gästelinks: id, first_name (nur der Vorname), unit (slug und name), arrival, departure (JJJJ-MM-TT), " +
        "locale (Sprache des Gastes), arrival_time (vom Gast mitgeteilte Ankunftszeit, leer = noch nicht), source (booking = aus einer Direktbuchung, leer = von Hand), state (coming|here|left|ended|revoked).",
        needsAdmin: true);

    public static readonly PluginOperationSpec GuestRead = new("guest.read",
        "Ein Gästelink (id) mit allen Angaben (wie guest.list). Der Link selbst ist nicht lesbar – nur sein Fingerabdruck ist gespeichert.",
        """{"id":3}""", needsAdmin: true);

    public static readonly PluginOperationSpec GuestCreate = new("guest.create",
        "Legt einen persönlichen Gästelink an (für Gäste eines Portals wie Booking.com oder Airbnb): first_name (Pflicht, nur der Vorname), " +
        "unit (id oder slug der Unterkunft), arrival und departure (JJJJ-MM-TT), locale (Sprache des Gastes, ohne = Standardsprache). " +
        "Die Antwort enthält url – den Link gibt es NUR in dieser Antwort.",
        """{"first_name":"Anna","unit":"mir","arrival":"2027-07-03","departure":"2027-07-10","locale":"en"}""", mutates: true, needsAdmin: true);

    public static readonly PluginOperationSpec GuestUpdate = new("guest.update",
        "Ändert einen Gästelink (id): first_name, unit, arrival, departure, locale – nur die genannten. Der Link bleibt derselbe.",
        """{"id":3,"departure":"2027-07-11"}""", mutates: true, needsAdmin: true);

    public static readonly PluginOperationSpec GuestRevoke = new("guest.revoke",
        "Sperrt einen Gästelink (id): er öffnet nicht mehr (Rückgängig gibt ihn wieder frei). Einen neuen Link erzeugt das Backoffice.",
        """{"id":3}""", mutates: true, needsAdmin: true);

    public static readonly PluginOperationSpec GuestRemove = new("guest.remove",
        "Entfernt einen eben angelegten Gästelink (Rückgängig).", "{}", mutates: true, needsAdmin: true, undoOfRevert: true);

    public static readonly PluginOperationSpec GuestRestore = new("guest.restore",
        "Stellt einen Gästelink wieder her, wie er vor einer Änderung war (Rückgängig).", "{}", mutates: true, needsAdmin: true, undoOfRevert: true);
}
