/*
 * Builds the plugin's admin area. Register mounts every page handler, menu link and the dashboard
 * tile under one section path, and each handler serves both the GET view and the POST actions of
 * its page. A POST is dispatched on the request's action value and ends in a redirect on success,
 * so a reload does not repeat the change. A refused save instead falls through and renders the
 * same form again, with the typed values and the error. Units, sections, entries and guests share
 * one route for create and edit, where id 0 means new, and a non-default language gets a reduced
 * form that edits only translatable words. Reads and writes go through GuideStore, GuideActions
 * and GuideGuests, and printed cards and QR links through GuidePrint.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace NorreRo.Plugin.GuestGuide;

/// <summary>
/// Holds no state of its own. Every handler builds a fresh GuideStore from the request context, so
/// requests share nothing but the stored data.
/// </summary>
public static class GuideAdmin
{
    /// <summary>
    /// Every redirect, form action and link in this class starts from this prefix. The URL helpers
    /// below join ids onto it by hand rather than using the relative routes given to Register.
    /// </summary>
    public const string Section = "/admin/p/guestguide";

    /// <summary>An object's edit page.</summary>
    public static string UnitUrl(long id) => Section + "/units/" + GuideText.I(id);
    public static string SectionUrl(long id) => Section + "/sections/" + GuideText.I(id);
    /// <summary>
    /// Passing 0 gives the create address, because each edit handler treats id 0 as a new record.
    /// For example, EntryUrl(0) followed by ?section=7 opens a blank entry form for section 7.
    /// </summary>
    public static string EntryUrl(long id) => Section + "/entries/" + GuideText.I(id);

    /// <summary>
    /// Called while the plugin is being built. It only registers the section, its routes, its menu
    /// links and the tile, and keeps nothing for later.
    /// </summary>
    public static void Register(IPluginBuilder b)
    {
        // Every Page and Link below hangs off this section object, so all of them live under the
        // same admin section.
        var p = b.Admin.Section("guestguide.nav", "ti-book-2", AdminGroup.Content, 45);

        // Each route maps to one handler that answers both GET and POST. The {id} segment is read
        // back by Id(). The card route sits under a unit, so its PDF always belongs to the unit
        // named in the address.
        p.Page("units", null, UnitsAsync);
        p.Page("units/{id}", null, UnitAsync);
        p.Page("units/{id}/card", null, CardAsync);
        p.Page("access", null, AccessAsync);
        p.Page("guests", null, GuestsAsync);
        p.Page("guests/{id}", null, GuestAsync);
        p.Page("sections", null, SectionsAsync);
        p.Page("sections/{id}", null, SectionAsync);
        // Entries have no list page of their own. They are listed and reordered on their section's
        // page, which is why the sections link below names entries/{id} among its children.
        p.Page("entries/{id}", null, EntryAsync);
        p.Page("translations", null, TranslationsAsync);
        p.Page("print", null, PrintAsync);

        // Lands on the units list — those rows carry the address, the WiFi and the QR
        // link a host actually comes here for. Guests gets its own row alongside.
        p.Link("guestguide.admin.units", "units", "ti-home", children: ["units/{id}"]);
        p.Link("guestguide.admin.access", "access", "ti-wifi");
        p.Link("guestguide.admin.guests", "guests", "ti-users", children: ["guests/{id}"]);
        // Both section and entry detail routes are listed here, because entries are reached from
        // inside a section.
        p.Link("guestguide.admin.sections", "sections", "ti-layout-grid", children: ["sections/{id}", "entries/{id}"]);
        p.Link("guestguide.admin.translations", "translations", "ti-language");
        p.Link("guestguide.admin.print", "print", "ti-qrcode");
        p.Link("guestguide.admin.settings", "_settings", "ti-settings");

        // The tile handler is registered apart from the pages. It only counts stored rows and
        // reads nothing from the request.
        b.Admin.Tile(TileAsync);
    }

    // ----------------------------------------------------------------- small helpers

    static long Id(IPluginContext ctx) =>
        long.TryParse(ctx.Request.R("id"), NumberStyles.None, CultureInfo.InvariantCulture, out var id) ? id : 0;

    /// <summary>The editing language: the one posted or in the query string, else the site's default.</summary>
    static (string Lang, string Default, bool IsDefault) Language(IPluginContext ctx)
    {
        // Worked out first, so that a missing or unknown language choice has something to fall
        // back to.
        var def = GuideView.DefaultLocale(ctx);
        // On a POST only the posted lang field is looked at and the query string is ignored. A
        // save therefore lands in the language the form was rendered for, whatever the address
        // says.
        var pick = ctx.Request.IsPost ? ctx.Request.F("lang") : ctx.Request.Q("lang");
        // Only a language the site actually carries is accepted. Any other value becomes the
        // default, so the returned language is always one of the site's locales or the default.
        var lang = ctx.Site.Locales.Contains(pick) ? pick : def;
        // IsDefault decides which form a page shows: the full form for the default language, the
        // words-only translation form for any other.
        return (lang, def, lang == def);
    }

    /// <summary>
    /// Language tabs, shown only when the site carries more than one language.
    /// </summary>
    static UiNode? LanguageTabs(IPluginContext ctx, string baseUrl, string lang, string def)
    {
        // A single-language site gets no tabs. Callers place the null result straight into their
        // node arrays, which accept null entries.
        if (ctx.Site.Locales.Count < 2) return null;
        // The default tab links to the bare base address and every other tab adds ?lang=. For
        // example, with locales de and en and de as default, the en tab points to base?lang=en and
        // the de tab to base itself. Language() then resolves the bare address back to de. The
        // last argument is true only for the tab being edited.
        var tabs = ctx.Site.Locales.Select(l => Ui.Tab(
            l.ToUpperInvariant() + (l == def ? " · " + ctx.T("guestguide.admin.defaultLang") : ""),
            baseUrl + (l == def ? "" : "?lang=" + l), l == lang)).ToArray();
        return Ui.Tabs(tabs);
    }

    /// <summary>
    /// Builds the field map handed to the save methods. A plain field is copied only when the form
    /// actually sent it, so an omitted field stays out of the map rather than becoming empty. Each
    /// named checkbox is always written as "1" or "0", because an unticked HTML checkbox sends
    /// nothing at all.
    /// </summary>
    static Dictionary<string, string> Posted(IPluginContext ctx, IEnumerable<string> names,
        params string[] checkboxes)
    {
        var map = new Dictionary<string, string>();
        // The checkbox list is tested first, so a name that appears in both lists is always
        // treated as a checkbox.
        foreach (var f in names)
            if (checkboxes.Contains(f)) map[f] = On(ctx.Request.F(f)) ? "1" : "0";
            else if (ctx.Request.Form.ContainsKey(f)) map[f] = ctx.Request.F(f);
        return map;
    }

    /// <summary>
    /// Delegates to GuideActions, so that every page and the save logic read a tick-box value the
    /// same way.
    /// </summary>
    static bool On(string? v) => GuideActions.On(v);

    /// <summary>The "show on" tick-boxes, or nothing on a one-unit site where there is nothing to choose.</summary>
    static UiNode? UnitBoxes(IPluginContext ctx, IReadOnlyList<Unit> units, IReadOnlyList<long> chosen, string help)
    {
        // With fewer than two units there is nothing to choose. No boxes are rendered, so
        // PostedUnits finds no unit_ fields in the form when the page is saved.
        if (units.Count < 2) return null;
        var boxes = new List<UiNode> { Ui.Heading(ctx.T("guestguide.admin.forUnits"), 3), Ui.Muted(help) };
        // Each box is named unit_ plus the unit's id, the same name PostedUnits reads back. A box
        // starts ticked when its id is among the chosen ids.
        boxes.AddRange(units.Select(u =>
            Ui.Checkbox("unit_" + GuideText.I(u.Id), u.Name, chosen.Contains(u.Id))));
        return Ui.Stack(boxes.ToArray());
    }

    /// <summary>
    /// Walks the current unit list, not the posted form, so a unit_ field for a unit that no longer
    /// exists is ignored. The ticked ids go through GuideStore.IdList, the same form GuideStore.Ids
    /// turns back into a list when the page is rendered again.
    /// </summary>
    static string PostedUnits(IPluginContext ctx, IReadOnlyList<Unit> units) =>
        GuideStore.IdList(units.Where(u => On(ctx.Request.F("unit_" + GuideText.I(u.Id))))
            .Select(u => u.Id));

    // ------------------------------------------------------------------- units

    public static async Task<PluginResult> UnitsAsync(IPluginContext ctx, CancellationToken ct)
    {
        // The unit list. Its POST side handles reordering and import and always ends in a redirect
        // back to the list.
        var store = new GuideStore(ctx.Data);

        if (ctx.Request.IsPost)
        {
            switch (ctx.Request.Action)
            {
                // The arrow buttons post the action name and the unit id. Up moves the unit by -1
                // and down by +1 within the full set of units.
                case "up" or "down":
                    // A missing or non-numeric id skips the move without a message, and the
                    // request still redirects.
                    if (long.TryParse(ctx.Request.F("id"), out var id))
                        await GuideActions.MoveAsync(store.Units, DataQuery.Everything, id,
                            ctx.Request.Action == "up" ? -1 : 1, ct);
                    break;
                // Takes every ticked src_ box from the form and drops the four-character prefix to
                // get the origin key. For example, src_abc gives abc. The keys go into a set, so
                // duplicates collapse.
                case "import":
                    var srcs = ctx.Request.Form
                        .Where(kv => kv.Key.StartsWith("src_", StringComparison.Ordinal) && On(kv.Value))
                        .Select(kv => kv.Key[4..]).ToHashSet();
                    // Nothing ticked is reported through the error form of the redirect (true as
                    // the last argument) instead of calling the importer with an empty set.
                    if (srcs.Count == 0)
                        return PluginResult.Redirect(Section + "/units", ctx.T("guestguide.admin.importNone"), true);
                    // ImportAsync returns how many units were created and how many were updated.
                    // Both counts go into the success message.
                    var (created, updated) = await GuideActions.ImportAsync(ctx, srcs, ct);
                    return PluginResult.Redirect(Section + "/units", ctx.T("guestguide.admin.imported", created, updated), false);
            }
            // Any other action, including a move with an unparsable id, ends here, so a POST to
            // this page never renders it.
            return PluginResult.Redirect(Section + "/units");
        }

        var units = await store.UnitsAsync(ct);
        // The up arrow is left out on the first row and the down arrow on the last. With three
        // units, the middle one gets both arrows and the two ends get one each, so MoveAsync is
        // never asked to step past an end. Each row also links to the unit's card PDF in a new
        // tab.
        var rows = units.Select((u, i) => Ui.RowFor(
            u.Name + " " + u.Slug,
            Ui.Html($"<a href=\"{UnitUrl(u.Id)}\"><strong>{GuideText.H(u.Name)}</strong></a>"
                + (u.Summary.Length > 0 ? "<div class=\"muted\">" + GuideText.H(u.Summary) + "</div>" : "")),
            Ui.Text(GuidePublic.Root + "/" + u.Slug) with { Inline = true },
            Ui.Text(u.WifiName.Length > 0 ? u.WifiName : "—") with { Inline = true },
            u.Active ? Ui.Badge(ctx.T("guestguide.admin.on"), UiTone.Success) : Ui.Badge(ctx.T("guestguide.admin.off"), UiTone.Normal),
            Ui.Inline(
                i > 0 ? Ui.Action(ctx.T("guestguide.admin.up"), "up", GuideText.I(u.Id), icon: "ti-arrow-up") : null,
                i < units.Count - 1 ? Ui.Action(ctx.T("guestguide.admin.down"), "down", GuideText.I(u.Id), icon: "ti-arrow-down") : null,
                Ui.Button(ctx.T("guestguide.admin.cardA6"), UnitUrl(u.Id) + "/card", UiButtonKind.Secondary, "ti-qrcode",
                    true) with { IconOnly = true, NewTab = true },
                Ui.Button(ctx.T("guestguide.admin.edit"), UnitUrl(u.Id), UiButtonKind.Secondary, "ti-pencil", true)))).ToArray();

        // A search box appears only when there are more than eight units. The table's Below slot
        // holds the New button, which links to id 0, the create address.
        var table = Ui.Table(new[]
        {
            Ui.Column(ctx.T("guestguide.field.name")), Ui.Column(ctx.T("guestguide.admin.address")),
            Ui.Column(ctx.T("guestguide.field.wifiName")), Ui.Column(ctx.T("guestguide.admin.state")),
            Ui.Column("", align: true),
        }, rows, units.Count > 8 ? ctx.T("guestguide.admin.search") : null, 0,
            ctx.T("guestguide.admin.noUnits"))
            with { Below = [Ui.Button(ctx.T("guestguide.admin.newUnit"), UnitUrl(0), UiButtonKind.Primary, "ti-plus", false)] };

        // The page head's button opens the public /guide root in a new tab, next to the table and
        // its help text.
        var nodes = new List<UiNode>
        {
            Ui.PageHead(buttons: [Ui.Button(ctx.T("guestguide.admin.open"), GuidePublic.Root, UiButtonKind.Secondary,
                "ti-external-link", false) with { NewTab = true }]),
            table, Ui.Muted(ctx.T("guestguide.admin.unitsHelp")),
        };

        // Properties offered for import; those already taken in are marked and left unticked.
        var offered = await GuideActions.OfferedAsync(ctx, ct);
        // When no properties are offered, the import card is left out entirely.
        if (offered.Count > 0)
        {
            // Origins of units already imported. Units created by hand have an empty Source and
            // are excluded, so they never mark an offer as already known.
            var known = units.Select(u => u.Source).Where(s => s.Length > 0).ToHashSet();
            // Each offer becomes a src_ checkbox. Its label adds the house after a dot and a
            // known-marker for origins already taken in. The box starts ticked only for origins
            // not yet imported.
            var importRows = offered.Select(o => (UiNode)Ui.Checkbox("src_" + o.Origin,
                o.Name + (o.House.Length > 0 ? " · " + o.House : "")
                    + (known.Contains(o.Origin) ? " (" + ctx.T("guestguide.admin.importKnown") + ")" : ""),
                !known.Contains(o.Origin))).ToList();
            // Help text goes in front of the boxes and the submit button after them, all inside
            // one form.
            importRows.Insert(0, Ui.Muted(ctx.T("guestguide.admin.importHelp")));
            // This button posts action=import, the value the switch at the top of this method
            // reads.
            importRows.Add(Ui.FormActions(Ui.Submit(ctx.T("guestguide.admin.importButton"), UiButtonKind.Primary,
                "action", "import", icon: "ti-download")));
            nodes.Add(Ui.Card(ctx.T("guestguide.admin.importTitle"), [Ui.Form(importRows.ToArray())]));
        }

        return PluginResult.Page(Ui.Stack(nodes.ToArray()), ctx.T("guestguide.admin.units"));
    }

    /// <summary>
    /// Create-and-edit page for one unit. Its POST actions are save, new QR key and delete, and a
    /// refused save drops through to render the form again with the error. The GET view is either
    /// the full default-language form or the words-only translation form, with a QR side card once
    /// the unit exists.
    /// </summary>
    public static async Task<PluginResult> UnitAsync(IPluginContext ctx, CancellationToken ct)
    {
        var store = new GuideStore(ctx.Data);
        // Id() uses NumberStyles.None, which rejects signs and spaces, so /units/-3 and /units/abc
        // both yield 0 and behave like the create page.
        var id = Id(ctx);

        // "New" is /units/0 — one route for create and edit, like every other resource here.
        Unit? unit = id > 0 ? await store.UnitAsync(id, ct) : null;
        // An id that names no unit, for example one deleted in the meantime, goes back to the list
        // instead of showing a create form under that id.
        if (id > 0 && unit is null) return PluginResult.Redirect(Section + "/units");

        var (lang, def, isDefault) = Language(ctx);
        // A unit that does not exist yet has nothing to translate, so the language is forced to
        // the default and the full form is shown whatever ?lang= says.
        if (unit is null) { lang = def; isDefault = true; }

        var req = ctx.Request;
        string? error = null;
        if (req.IsPost)
        {
            switch (req.Action)
            {
                case "save":
                    // The default language collects every unit field, with wifi_qr and active
                    // handled as checkboxes. Another language collects only the unit's
                    // translatable fields, so a translation save never carries the WiFi details,
                    // the slug or the active flag.
                    var posted = isDefault
                        ? Posted(ctx, GuideActions.UnitFieldNames, "wifi_qr", "active")
                        : Posted(ctx, GuideStore.Translatable["unit"]);
                    // unit?.Id ?? 0 passes the create id for a new unit. The language goes along
                    // with the fields, so the save knows which language's text it was given.
                    var saved = await GuideActions.SaveUnitAsync(ctx, unit?.Id ?? 0, posted, lang, ct);
                    // On success, the redirect uses saved.Id, because a new unit only gets its id
                    // from the save. A translation keeps ?lang= so the editor stays on the same
                    // tab.
                    if (saved.Error is null)
                        return PluginResult.Redirect(UnitUrl(saved.Id) + (isDefault ? "" : "?lang=" + lang),
                            ctx.T("guestguide.admin.saved"), false);
                    // On failure no redirect happens. The error is kept and the form below is
                    // filled from the posted values.
                    error = saved.Error;
                    break;
                case "newKey":
                    // newKey and delete need an existing unit. On the create page they fall
                    // through and the form is simply rendered.
                    if (unit is null) break;
                    // The view button further down appends the unit's QrKey as k, so after this
                    // renewal that link carries the new key.
                    await GuideActions.NewQrKeyAsync(ctx, unit.Id, ct);
                    return PluginResult.Redirect(UnitUrl(unit.Id), ctx.T("guestguide.admin.keyRenewed"), false);
                case "delete":
                    if (unit is null) break;
                    await GuideActions.DeleteUnitAsync(ctx, unit.Id, ct);
                    // unit still holds the record loaded before the delete, so its name is still
                    // there for the message.
                    return PluginResult.Redirect(Section + "/units", ctx.T("guestguide.admin.deleted", unit.Name), false);
            }
        }

        // On a POST, Val prefers the posted value, so a refused save shows what was typed. On a
        // GET, or for a field the form did not send, it shows the stored value.
        string Val(string field, string current) => req.IsPost && req.Form.ContainsKey(field) ? req.F(field) : current;
        // Tr does the same for a translation field. It falls back to this language's stored text,
        // or to empty when none has been saved yet.
        string Tr(string f, Dictionary<string, string> texts) => Val(f, texts.GetValueOrDefault(f) ?? "");

        UiNode form;
        if (isDefault)
        {
            // Stored values fill the fields, or empty ones for a new unit. For a new unit the WiFi
            // QR and active boxes start ticked and the secret mode starts at key. The hidden lang
            // field ties the save to the language this form was built for.
            form = Ui.Form(
                error is null ? null : Ui.Alert(error, UiTone.Danger), Ui.Hidden("lang", lang),
                Ui.Input("name", ctx.T("guestguide.field.name"), Val("name", unit?.Name ?? "")) with
                    { Required = true, MaxLength = 120, Placeholder = ctx.T("guestguide.field.namePlaceholder") },
                Ui.Input("slug", ctx.T("guestguide.field.slug"), Val("slug", unit?.Slug ?? "")) with
                    { MaxLength = 60, Help = ctx.T("guestguide.field.slugHelp") },
                Ui.Input("summary", ctx.T("guestguide.field.summary"), Val("summary", unit?.Summary ?? "")) with
                    { MaxLength = 300 },
                Ui.Image("image", ctx.T("guestguide.field.image"), Val("image", unit?.Image ?? "")),
                Ui.Heading(ctx.T("guestguide.admin.stay"), 3),
                Ui.Input("check_in", ctx.T("guestguide.field.checkIn"), Val("check_in", unit?.CheckIn ?? "")) with
                    { MaxLength = 40, Placeholder = "15:00" },
                Ui.Input("check_out", ctx.T("guestguide.field.checkOut"), Val("check_out", unit?.CheckOut ?? "")) with
                    { MaxLength = 40, Placeholder = "10:00" },
                Ui.TextArea("checkout_notes", ctx.T("guestguide.field.checkoutNotes"), Val("checkout_notes", unit?.CheckoutNotes ?? ""), 3) with
                    { Help = ctx.T("guestguide.field.textHelp") },
                Ui.TextArea("appliances", ctx.T("guestguide.field.appliances"), Val("appliances", unit?.Appliances ?? ""), 5) with
                    { Help = ctx.T("guestguide.field.appliancesHelp") },
                Ui.Heading(ctx.T("guestguide.admin.secrets"), 3),
                Ui.Input("wifi_name", ctx.T("guestguide.field.wifiName"), Val("wifi_name", unit?.WifiName ?? "")) with
                    { MaxLength = 100 },
                Ui.Input("wifi_pass", ctx.T("guestguide.field.wifiPass"), Val("wifi_pass", unit?.WifiPass ?? "")) with
                    { MaxLength = 100 },
                Ui.Checkbox("wifi_qr", ctx.T("guestguide.field.wifiQr"),
                    req.IsPost ? On(req.F("wifi_qr")) : unit?.WifiQr ?? true),
                Ui.TextArea("access", ctx.T("guestguide.field.access"), Val("access", unit?.Access ?? ""), 3) with
                    { Help = ctx.T("guestguide.field.accessHelp") },
                Ui.Heading(ctx.T("guestguide.admin.onboarding"), 3),
                Ui.Muted(ctx.T("guestguide.admin.onboardingHelp")),
                Ui.TextArea("ob_travel", ctx.T("guestguide.field.obTravel"), Val("ob_travel", unit?.ObTravel ?? ""), 3) with
                    { Help = ctx.T("guestguide.field.obTravelHelp") },
                Ui.TextArea("ob_checkin", ctx.T("guestguide.field.obCheckin"), Val("ob_checkin", unit?.ObCheckin ?? ""), 2) with
                    { Help = ctx.T("guestguide.field.obCheckinHelp") },
                Ui.TextArea("ob_keys", ctx.T("guestguide.field.obKeys"), Val("ob_keys", unit?.ObKeys ?? ""), 2) with
                    { Help = ctx.T("guestguide.field.obKeysHelp") },
                Ui.Select("secret_mode", ctx.T("guestguide.field.secretMode"), Val("secret_mode", unit?.SecretMode ?? "key"),
                    Ui.Option("key", ctx.T("guestguide.field.secretKey")),
                    Ui.Option("open", ctx.T("guestguide.field.secretOpen"))) with
                    { Help = ctx.T("guestguide.field.secretHelp") },
                Ui.Checkbox("active", ctx.T("guestguide.field.active"),
                    req.IsPost ? On(req.F("active")) : unit?.Active ?? true),
                Ui.FormActions(Ui.Submit(ctx.T("guestguide.admin.save"), UiButtonKind.Primary, "action", "save"),
                    unit is null ? null : Ui.Submit(ctx.T("guestguide.admin.delete"), UiButtonKind.Danger,
                        "action", "delete", ctx.T("guestguide.admin.deleteUnitConfirm", unit.Name), icon: "ti-trash")));
        }
        else
        {
            // Another language edits only the words; everything else stays on the default language's form.
            var texts = (await store.TextsOfAsync("unit", unit!.Id, ct)).GetValueOrDefault(lang) ?? [];
            // Each placeholder shows the default-language wording, so the translator sees the text
            // being translated. This form has no delete button, because deleting the unit is done
            // from the default form.
            form = Ui.Form(
                error is null ? null : Ui.Alert(error, UiTone.Danger), Ui.Hidden("lang", lang),
                Ui.Muted(ctx.T("guestguide.admin.translateHelp", lang.ToUpperInvariant())),
                Ui.Input("name", ctx.T("guestguide.field.name"), Tr("name", texts)) with
                    { MaxLength = 120, Placeholder = unit.Name },
                Ui.Input("summary", ctx.T("guestguide.field.summary"), Tr("summary", texts)) with
                    { MaxLength = 300, Placeholder = unit.Summary },
                Ui.TextArea("checkout_notes", ctx.T("guestguide.field.checkoutNotes"), Tr("checkout_notes", texts), 3) with
                    { Placeholder = unit.CheckoutNotes },
                Ui.TextArea("appliances", ctx.T("guestguide.field.appliances"), Tr("appliances", texts), 5) with
                    { Placeholder = unit.Appliances },
                Ui.TextArea("access", ctx.T("guestguide.field.access"), Tr("access", texts), 3) with
                    { Placeholder = unit.Access },
                Ui.TextArea("ob_travel", ctx.T("guestguide.field.obTravel"), Tr("ob_travel", texts), 3) with
                    { Placeholder = unit.ObTravel },
                Ui.TextArea("ob_checkin", ctx.T("guestguide.field.obCheckin"), Tr("ob_checkin", texts), 2) with
                    { Placeholder = unit.ObCheckin },
                Ui.TextArea("ob_keys", ctx.T("guestguide.field.obKeys"), Tr("ob_keys", texts), 2) with
                    { Placeholder = unit.ObKeys },
                Ui.FormActions(Ui.Submit(ctx.T("guestguide.admin.save"), UiButtonKind.Primary, "action", "save")));
        }

        // A new unit has no QR key or card yet, so the page stops at the form with a help card
        // beside it.
        if (unit is null)
            return PluginResult.Page(Ui.Columns([Ui.Card([form])],
                [Ui.Card(ctx.T("guestguide.admin.newUnit"), [Ui.Muted(ctx.T("guestguide.admin.newUnitHelp"))])]),
                ctx.T("guestguide.admin.newUnit"));

        // The card link is built for the default locale. It is the same address that is QR-encoded
        // and shown as text in the side card.
        var cardUrl = GuidePrint.CardUrl(ctx, unit, def);
        // The QR SVG is inlined into a width-capped wrapper. The view button escapes QrKey into
        // the k parameter, so a key with reserved URL characters survives. The new-key form posts
        // back to this page after a confirmation, and the source card appears only for imported
        // units.
        UiNode?[] side =
        [
            Ui.Card(ctx.T("guestguide.admin.qr"),
            [
                Ui.Html("<div style=\"max-width:220px;margin:0 auto\">" + QrCode.Encode(cardUrl, -1).ToSvg(4) + "</div>"),
                Ui.KeyValue((ctx.T("guestguide.admin.qrLink"), cardUrl)),
                Ui.Muted(ctx.T("guestguide.admin.qrHelp")),
                Ui.Inline(
                    Ui.Button(ctx.T("guestguide.admin.cardA6"), UnitUrl(unit.Id) + "/card", UiButtonKind.Primary,
                        "ti-file-type-pdf", true) with { NewTab = true },
                    Ui.Button(ctx.T("guestguide.admin.cardTent"), UnitUrl(unit.Id) + "/card?format=tent", UiButtonKind.Secondary,
                        "ti-file-type-pdf", true) with { NewTab = true },
                    Ui.Button(ctx.T("guestguide.admin.view"),
                        GuidePublic.Url(ctx, unit.Slug, null, def) + "?k=" + Uri.EscapeDataString(unit.QrKey),
                        UiButtonKind.Secondary, "ti-external-link", true) with { NewTab = true }),
                Ui.Form(Ui.FormActions(Ui.Submit(ctx.T("guestguide.admin.newKey"), UiButtonKind.Secondary, "action", "newKey",
                    ctx.T("guestguide.admin.newKeyConfirm"), icon: "ti-refresh"))),
            ]),
            unit.Source.Length > 0 ? Ui.Card([Ui.Muted(ctx.T("guestguide.admin.fromSource", unit.Source))]) : null,
        ];
        // LanguageTabs is null on a one-language site, and the nullable array takes it as is.
        UiNode?[] main = [LanguageTabs(ctx, UnitUrl(unit.Id), lang, def), Ui.Card([form])];
        return PluginResult.Page(Ui.Columns(main, side), unit.Name);
    }

    /// <summary>One unit's printable card as a PDF.</summary>
    public static async Task<PluginResult> CardAsync(IPluginContext ctx, CancellationToken ct)
    {
        // An id that finds no unit gives NotFound instead of an empty PDF. The file name is
        // guestguide- plus the unit's slug, and PdfAsync appends the format.
        var unit = await new GuideStore(ctx.Data).UnitAsync(Id(ctx), ct);
        return unit is null ? PluginResult.NotFound()
            : await PdfAsync(ctx, [unit], "guestguide-" + unit.Slug, ct);
    }

    /// <summary>
    /// The printed cards as a PDF. Format, language and the English line come from the
    /// query string; the language is a plain field, not a locale prefix.
    /// </summary>
    static async Task<PluginResult> PdfAsync(IPluginContext ctx, IReadOnlyList<Unit> units, string name,
        CancellationToken ct)
    {
        // Anything other than tent falls back to a6, so a missing or unknown format still produces
        // a card.
        var format = ctx.Request.Q("format") == "tent" ? "tent" : "a6";
        var def = GuideView.DefaultLocale(ctx);
        // The language follows the same rule as Language(): a locale the site carries, taken from
        // the query, or else the default.
        var lang = ctx.Site.Locales.Contains(ctx.Request.Q("lang")) ? ctx.Request.Q("lang")! : def;
        // en is read as a tick-box value, so the en=1 added by the print form turns the extra line
        // on.
        var english = On(ctx.Request.Q("en"));
        var pdf = await GuidePrint.PdfAsync(ctx, units, format, lang, english, ct);
        // Served inline, so the browser opens the PDF in a tab. For example, the tent card of slug
        // sea-view is named guestguide-sea-view-tent.pdf. no-store tells browsers and proxies not
        // to keep a copy.
        return PluginResult.File(pdf, "application/pdf")
            .WithHeader("Content-Disposition", $"inline; filename=\"{name}-{format}.pdf\"")
            .WithHeader("Cache-Control", "no-store");
    }

    // ------------------------------------------------------------------- access

    public static async Task<PluginResult> AccessAsync(IPluginContext ctx, CancellationToken ct)
    {
        // Lists the WiFi and access fields of every unit on one page, each unit in its own small
        // form, so these details can be changed without opening each unit.
        var store = new GuideStore(ctx.Data);
        var req = ctx.Request;

        // A save must name an existing unit. A wrong action, a bad id or a deleted unit falls
        // through and only renders the page.
        if (req.IsPost && req.Action == "save"
            && long.TryParse(req.F("id"), out var id)
            && await store.UnitAsync(id, ct) is { } unit)
        {
            // Only the two WiFi texts and the access text are taken from the form, and only when
            // present. Name, slug and the other unit fields are never put into the map on this
            // page.
            var posted = Posted(ctx, ["wifi_name", "wifi_pass", "access"]);
            // wifi_qr is written by hand, with the same 1 or 0 result that Posted would give a
            // checkbox.
            posted["wifi_qr"] = On(req.F("wifi_qr")) ? "1" : "0";
            // The default locale is passed every time, so this page edits the base values and
            // never a translation.
            var saved = await GuideActions.SaveUnitAsync(ctx, unit.Id, posted, GuideView.DefaultLocale(ctx), ct);
            // Success and failure both redirect back here. The last argument carries whether the
            // message is an error.
            return PluginResult.Redirect(Section + "/access",
                saved.Error ?? ctx.T("guestguide.admin.savedUnit", unit.Name),
                saved.Error is not null);
        }

        var all = await store.UnitsAsync(ct);
        var nodes = new List<UiNode> { Ui.Muted(ctx.T("guestguide.admin.accessHelp")) };
        // With no units, only the empty notice follows the help text, and the loop adds nothing.
        if (all.Count == 0) nodes.Add(Ui.Empty(ctx.T("guestguide.admin.noUnits")));
        foreach (var u in all)
        {
            // Inactive units are still listed, marked off in the card title. The element ids get
            // the unit id as a suffix, such as wn12 and wp12, so the many forms on one page never
            // repeat an HTML id.
            nodes.Add(Ui.Card(u.Name + (u.Active ? "" : " · " + ctx.T("guestguide.admin.off")),
            [
                Ui.Form(
                    Ui.Hidden("id", GuideText.I(u.Id)),
                    Ui.Input("wifi_name", ctx.T("guestguide.field.wifiName"), u.WifiName) with { Id = "wn" + GuideText.I(u.Id), MaxLength = 100 },
                    Ui.Input("wifi_pass", ctx.T("guestguide.field.wifiPass"), u.WifiPass) with { Id = "wp" + GuideText.I(u.Id), MaxLength = 100 },
                    Ui.TextArea("access", ctx.T("guestguide.field.access"), u.Access, 3) with { Id = "ac" + GuideText.I(u.Id),
                        Help = ctx.T("guestguide.field.accessHelp") },
                    Ui.Checkbox("wifi_qr", ctx.T("guestguide.field.wifiQr"), u.WifiQr) with { Id = "wq" + GuideText.I(u.Id) },
                    Ui.FormActions(Ui.Submit(ctx.T("guestguide.admin.save"), UiButtonKind.Primary, "action", "save"),
                        Ui.Button(ctx.T("guestguide.admin.openUnit"), UnitUrl(u.Id), UiButtonKind.Secondary, "ti-pencil", true)))
            ]));
        }
        return PluginResult.Page(Ui.Stack(nodes.ToArray()), ctx.T("guestguide.admin.access"));
    }

    // ------------------------------------------------------------------ printing

    public static async Task<PluginResult> PrintAsync(IPluginContext ctx, CancellationToken ct)
    {
        // Only active units are printed, and their number also goes into the card title below.
        var units = (await new GuideStore(ctx.Data).UnitsAsync(ct)).Where(u => u.Active).ToList();

        // The form posts here and is turned into a query-string download link.
        if (ctx.Request.IsPost)
            return PluginResult.Redirect(Section + "/print?pdf=1&format=" + Uri.EscapeDataString(ctx.Request.F("format"))
                + "&lang=" + Uri.EscapeDataString(ctx.Request.F("lang")) + (On(ctx.Request.F("en")) ? "&en=1" : ""));

        // The POST above redirects here with pdf=1 and the chosen fields escaped into the query.
        // The PDF is therefore fetched by a plain GET link that PdfAsync reads from the query
        // string.
        if (ctx.Request.Q("pdf") == "1")
        {
            // With no active unit there is nothing to print, so the editor goes back to the form
            // with an error instead of receiving an empty PDF.
            if (units.Count == 0)
                return PluginResult.Redirect(Section + "/print", ctx.T("guestguide.admin.noUnits"), true);
            // All active units go into one file, named for example guestguide-all-a6.pdf.
            return await PdfAsync(ctx, units, "guestguide-all", ct);
        }

        var def = GuideView.DefaultLocale(ctx);
        // The form starts at a6, the default language and no English line. It posts to this page,
        // which turns it into the GET download above.
        var form = Ui.Form(
            Ui.Select("format", ctx.T("guestguide.admin.format"), "a6",
                Ui.Option("a6", ctx.T("guestguide.admin.cardA6")),
                Ui.Option("tent", ctx.T("guestguide.admin.cardTent"))),
            Ui.Select("lang", ctx.T("guestguide.admin.cardLang"), def,
                ctx.Site.Locales.Select(l => Ui.Option(l, l.ToUpperInvariant())).ToArray()),
            Ui.Checkbox("en", ctx.T("guestguide.admin.cardEnglish"), false),
            Ui.FormActions(Ui.Submit(ctx.T("guestguide.admin.makePdf"), icon: "ti-file-type-pdf")))
            with { Action = Section + "/print" };

        // The second card shows the guest base address from GuidePrint for the default locale,
        // next to its help text.
        return PluginResult.Page(Ui.Stack(
            Ui.Card(ctx.T("guestguide.admin.printAll", units.Count),
            [
                Ui.Muted(ctx.T("guestguide.admin.printHelp")),
                form,
            ]),
            Ui.Card(ctx.T("guestguide.admin.guestUrl"),
            [
                Ui.KeyValue((ctx.T("guestguide.admin.qrLinkBase"), GuidePrint.GuestBase(ctx, def))),
                Ui.Muted(ctx.T("guestguide.admin.guestUrlHelp")),
            ])
        ), ctx.T("guestguide.admin.print"));
    }

    // ------------------------------------------------------------------ sections

    public static async Task<PluginResult> SectionsAsync(IPluginContext ctx, CancellationToken ct)
    {
        // The section list, with ordering and an on/off switch. A POST must carry the id of an
        // existing section, or it is ignored and the list is simply rendered.
        var store = new GuideStore(ctx.Data);
        var req = ctx.Request;

        if (req.IsPost && long.TryParse(req.F("id"), out var id) && await store.SectionAsync(id, ct) is { } s)
        {
            switch (req.Action)
            {
                case "up" or "down":
                    // Moves the section one step within all sections, the same way units are
                    // moved.
                    await GuideActions.MoveAsync(store.Sections, DataQuery.Everything, s.Id,
                        req.Action == "up" ? -1 : 1, ct);
                    break;
                case "toggle":
                    // Writes the opposite of the loaded flag, boxed as a long: an active section
                    // gets 0 and an inactive one gets 1. That is the same type TileAsync uses when
                    // it counts active rows.
                    await store.Sections.UpdateAsync(s.Id,
                        new Dictionary<string, object> { ["active"] = s.Active ? 0L : 1L }, ct);
                    break;
            }
            // Every handled action redirects back to the list.
            return PluginResult.Redirect(Section + "/sections");
        }

        // Sections, units and all entries are loaded once and joined in memory for the unit names
        // and entry counts of every row.
        var sections = await store.SectionsAsync(ct);
        var units = await store.UnitsAsync(ct);
        var entries = await store.AllEntriesAsync(ct);

        // The units column shows the all-units text for an empty list; otherwise it shows the
        // names of the matching units in unit order, and ids of deleted units simply match
        // nothing. Kinds without entries show a dash instead of a count.
        var rows = sections.Select((s, i) => Ui.RowFor(
            GuidePublic.TitleOf(ctx, s) + " " + s.Kind,
            Ui.Html($"<a href=\"{SectionUrl(s.Id)}\"><i class=\"ti {GuideText.H(s.ShownIcon)}\" aria-hidden=\"true\"></i>"
                + $" <strong>{GuideText.H(GuidePublic.TitleOf(ctx, s))}</strong></a>"),
            Ui.Text(ctx.T("guestguide.kind." + s.Kind + ".name")) with { Inline = true },
            Ui.Text(s.Units.Count == 0 ? ctx.T("guestguide.admin.allUnits")
                : string.Join(", ", units.Where(u => s.Units.Contains(u.Id)).Select(u => u.Name))) with { Inline = true },
            SectionKind.HasEntries(s.Kind)
                ? GuideText.I(entries.Count(e => e.SectionId == s.Id)) : "—",
            s.Active ? Ui.Badge(ctx.T("guestguide.admin.on"), UiTone.Success) : Ui.Badge(ctx.T("guestguide.admin.off"), UiTone.Normal),
            Ui.Inline(
                i > 0 ? Ui.Action(ctx.T("guestguide.admin.up"), "up", GuideText.I(s.Id), icon: "ti-arrow-up") : null,
                i < sections.Count - 1 ? Ui.Action(ctx.T("guestguide.admin.down"), "down", GuideText.I(s.Id), icon: "ti-arrow-down") : null,
                Ui.Action(s.Active ? ctx.T("guestguide.admin.switchOff") : ctx.T("guestguide.admin.switchOn"),
                    "toggle", GuideText.I(s.Id), icon: s.Active ? "ti-eye-off" : "ti-eye"),
                Ui.Button(ctx.T("guestguide.admin.edit"), SectionUrl(s.Id), UiButtonKind.Secondary, "ti-pencil", true)))).ToArray();

        // Passing null as the search text leaves this table without a search box.
        var table = Ui.Table(new[]
        {
            Ui.Column(ctx.T("guestguide.field.title")), Ui.Column(ctx.T("guestguide.field.kind")),
            Ui.Column(ctx.T("guestguide.admin.forUnits")), Ui.Column(ctx.T("guestguide.admin.entries"), right: true),
            Ui.Column(ctx.T("guestguide.admin.state")), Ui.Column("", align: true),
        }, rows, null, 0, ctx.T("guestguide.admin.noSections"));

        // Creating a section posts the chosen kind to SectionUrl(0), starting at places. Its
        // submit button carries no action, so SectionAsync treats the request as coming from the
        // list and shows a blank form instead of saving.
        var newForm = Ui.Form(
            Ui.Select("kind", ctx.T("guestguide.field.kind"), "places",
                SectionKind.All.Select(k => Ui.Option(k, ctx.T("guestguide.kind." + k + ".name"))).ToArray()),
            Ui.FormActions(Ui.Submit(ctx.T("guestguide.admin.newSection"), icon: "ti-plus")))
            with { Action = SectionUrl(0) };

        return PluginResult.Page(Ui.Stack(
            Ui.PageHead(buttons: [Ui.Button(ctx.T("guestguide.admin.open"), GuidePublic.Root, UiButtonKind.Secondary,
                "ti-external-link", false) with { NewTab = true }]),
            table, Ui.Muted(ctx.T("guestguide.admin.sectionsHelp")),
            Ui.Card(ctx.T("guestguide.admin.newSection"), [Ui.Muted(ctx.T("guestguide.admin.kindsHelp")), newForm])
        ), ctx.T("guestguide.admin.sections"));
    }

    /// <summary>
    /// Create-and-edit page for one section. It is also the page where the section's entries are
    /// listed, reordered and deleted. The default-language form gets extra fields depending on the
    /// section's kind.
    /// </summary>
    public static async Task<PluginResult> SectionAsync(IPluginContext ctx, CancellationToken ct)
    {
        var store = new GuideStore(ctx.Data);
        var id = Id(ctx);

        // "New" is /sections/0 with the kind in the query — the id is in the URL for every
        // existing section, so the same address does for creating one.
        Section? section = id > 0 ? await store.SectionAsync(id, ct) : null;
        // An id that names no section goes back to the list instead of showing a create form under
        // that id.
        if (id > 0 && section is null) return PluginResult.Redirect(Section + "/sections");

        var req = ctx.Request;
        // An existing section always keeps its stored kind. A new one takes a known kind from the
        // form first, then from the query, and otherwise text. For example, the list's form
        // posting kind=rules opens a rules form at SectionUrl(0).
        var kind = section?.Kind ?? (SectionKind.IsKnown(req.F("kind")) ? req.F("kind")
            : SectionKind.IsKnown(req.Q("kind")) ? req.Q("kind")! : "text");
        // Both the list's create form and the entry row buttons post to this page. A POST without
        // an action comes from the create form, and it is treated like a GET when the fields are
        // filled.
        var fromList = req.IsPost && req.Action.Length == 0;
        var (lang, def, isDefault) = Language(ctx);
        // A section that does not exist yet has nothing to translate, so the language is forced to
        // the default.
        if (section is null) { lang = def; isDefault = true; }
        // The units are needed for the tick-boxes, for reading posted ticks and for the view link.
        var units = await store.UnitsAsync(ct);

        string? error = null;
        if (req.IsPost)
        {
            switch (req.Action)
            {
                case "save":
                    // The default form saves every section field except units, because the ticks
                    // arrive as one unit_ box per unit and not as a single field.
                    var posted = isDefault
                        ? Posted(ctx, GuideActions.SectionFieldNames.Where(f => f != "units"), "active")
                        : Posted(ctx, GuideStore.Translatable["section"]);
                    // units is rebuilt from those boxes, and only on the default form, so a
                    // translation save leaves the section's unit list alone.
                    if (isDefault)
                        posted["units"] = PostedUnits(ctx, units);
                    // The kind is passed apart from the field map, because it never appears among
                    // the posted fields of an existing section.
                    var saved = await GuideActions.SaveSectionAsync(ctx, section?.Id ?? 0,
                        kind, posted, lang, ct);
                    if (saved.Error is null)
                        return PluginResult.Redirect(SectionUrl(saved.Id) + (isDefault ? "" : "?lang=" + lang),
                            ctx.T("guestguide.admin.saved"));
                    error = saved.Error;
                    break;
                case "delete":
                    // Delete needs an existing section. On the create page it falls through to the
                    // form.
                    if (section is null) break;
                    await GuideActions.DeleteSectionAsync(ctx, section.Id, ct);
                    // The title comes from the section loaded before deletion, so it is still
                    // there for the message.
                    return PluginResult.Redirect(Section + "/sections",
                        ctx.T("guestguide.admin.deleted", GuidePublic.TitleOf(ctx, section)));
                // The entry arrows on this page post up or down with an entry id, not a section
                // id. The move is limited to rows with this section_id, so entries of other
                // sections keep their order.
                case "up" or "down":
                    if (section is null || !long.TryParse(req.F("id"), out var eid)) break;
                    await GuideActions.MoveAsync(store.Entries, DataQuery.Everything.Eq("section_id", section.Id),
                        eid, req.Action == "up" ? -1 : 1, ct);
                    return PluginResult.Redirect(SectionUrl(section.Id));
                // Deletes a single entry from the entries card and comes back to this section.
                case "deleteEntry":
                    if (section is null || !long.TryParse(req.F("id"), out var did)) break;
                    await GuideActions.DeleteEntryAsync(ctx, did, ct);
                    return PluginResult.Redirect(SectionUrl(section.Id), ctx.T("guestguide.admin.entryDeleted"));
            }
        }

        // After a list button's post (no action) the form shows the stored values; a form
        // that was actually submitted shows what was typed, including when the save was refused.
        string Val(string field, string current) =>
            !req.IsPost || fromList || !req.Form.ContainsKey(field) ? current : req.F(field);
        // Tr fills a translation field from this language's stored text, or from what was just
        // typed.
        string Tr(string f, Dictionary<string, string> texts) => Val(f, texts.GetValueOrDefault(f) ?? "");

        // No title yet means a new section — its kind's name is a better heading than nothing.
        var heading = section is null ? ctx.T("guestguide.admin.newSectionOf", ctx.T("guestguide.kind." + kind + ".name"))
            : GuidePublic.TitleOf(ctx, section);

        UiNode form;
        if (isDefault)
        {
            // For an existing section, the title placeholder is whatever TitleOf makes of a copy
            // with an empty Title. The editor therefore sees what a blank title would show. A new
            // section shows the kind's name instead.
            var fields = new List<UiNode>
            {
                error is null ? null : Ui.Alert(error, UiTone.Danger),
                Ui.Hidden("lang", lang), Ui.Hidden("kind", kind),
                Ui.Muted(ctx.T("guestguide.kind." + kind + ".help")),
                Ui.Input("title", ctx.T("guestguide.field.title"), Val("title", section?.Title ?? ""))
                    with { MaxLength = 120,
                        Placeholder = section is null ? ctx.T("guestguide.kind." + kind) : GuidePublic.TitleOf(ctx, section with { Title = "" }),
                        Help = ctx.T("guestguide.field.titleHelp")},
                // The slug is the link's address, so it is only offered once the section exists.
                section is null ? null : Ui.Input("slug", ctx.T("guestguide.field.slug"), Val("slug", section.Slug)) with
                {
                    MaxLength = 60,
                    Help = ctx.T("guestguide.field.slugHelp")
                },
                Ui.Select("icon", ctx.T("guestguide.field.icon"), Val("icon", section?.Icon ?? ""),
                    IconOptions(ctx, GuideIcons.Section, ctx.T("guestguide.admin.iconDefault"))),
                Ui.TextArea("intro", ctx.T("guestguide.field.intro"), Val("intro", section?.Intro ?? ""), 2) with
                    { Help = ctx.T("guestguide.field.introHelp") }
            };

            // Only arrival, help and closing have extra settings. Each is read through section.Get
            // under the same name as its form field.
            switch (kind)
            {
                case "arrival":
                    fields.Add(Ui.TextArea("address", ctx.T("guestguide.field.address"), Val("address", section?.Get("address") ?? ""), 2));
                    fields.Add(Ui.Input("map_url", ctx.T("guestguide.field.mapUrl"), Val("map_url", section?.Get("map_url") ?? "")) with
                        { Help = ctx.T("guestguide.field.mapUrlHelp") });
                    break;
                case "help":
                    fields.Add(Ui.Input("host_name", ctx.T("guestguide.field.hostName"), Val("host_name", section?.Get("host_name") ?? "")) with
                        { MaxLength = 60, Placeholder = "Andrea", Help = ctx.T("guestguide.field.hostNameHelp") });
                    fields.Add(Ui.Input("host_phone", ctx.T("guestguide.field.hostPhone"), Val("host_phone", section?.Get("host_phone") ?? "")) with
                        { Placeholder = "+385 91 234 5678", Help = ctx.T("guestguide.field.phoneHelp") });
                    fields.Add(Ui.Input("host_whatsapp", ctx.T("guestguide.field.hostWhatsapp"), Val("host_whatsapp", section?.Get("host_whatsapp") ?? "")) with
                        { Help = ctx.T("guestguide.field.whatsappHelp") });
                    // When nothing is stored, the emergency field is prefilled with the fixed
                    // default written here, so it never opens empty.
                    fields.Add(Ui.Input("emergency", ctx.T("guestguide.field.emergency"),
                        Val("emergency", section?.Get("emergency") is { Length: > 0 } e ? e : "112")) with { MaxLength = 20 });
                    break;
                case "closing":
                    fields.Add(Ui.Input("book_url", ctx.T("guestguide.field.bookUrl"), Val("book_url", section?.Get("book_url") ?? "")) with
                        { Help = ctx.T("guestguide.field.bookUrlHelp") });
                    fields.Add(Ui.Input("code", ctx.T("guestguide.field.code"), Val("code", section?.Get("code") ?? "")) with
                        { MaxLength = 40, Help = ctx.T("guestguide.field.codeHelp") });
                    break;
            }

            // Every kind gets the body text, and it comes after any kind-specific fields.
            fields.Add(Ui.TextArea("body", ctx.T("guestguide.field.body"), Val("body", section?.Body ?? ""), 6) with
                { Help = ctx.T("guestguide.field.textHelp") });
            // After a real submit, the ticks come from the form, so a refused save keeps them.
            // Otherwise they come from the stored list. A new section starts with none ticked,
            // which the list shows as all units.
            fields.Add(UnitBoxes(ctx, units, req.IsPost && !fromList ? GuideStore.Ids(PostedUnits(ctx, units)) : section?.Units ?? [],
                ctx.T("guestguide.admin.forUnitsHelp")));
            // The active box follows the same rule as the unit ticks and starts ticked for a new
            // section.
            fields.Add(Ui.Checkbox("active", ctx.T("guestguide.field.activeSection"),
                req.IsPost && !fromList ? On(req.F("active")) : section?.Active ?? true));
            // The delete confirmation names the section by its heading.
            fields.Add(Ui.FormActions(Ui.Submit(ctx.T("guestguide.admin.save"), UiButtonKind.Primary, "action", "save"),
                section is null ? null : Ui.Submit(ctx.T("guestguide.admin.delete"), UiButtonKind.Danger,
                    "action", "delete", ctx.T("guestguide.admin.deleteSectionConfirm", heading), icon: "ti-trash")));

            // The kind rides along as a field for a new section; an existing one keeps its stored kind.
            form = Ui.Form(fields.ToArray()) with { Action = SectionUrl(section?.Id ?? 0) };
        }
        else
        {
            // Another language edits only the words — structure (units, icon, links, address)
            // belongs to the site and stays on the default language's form.
            var texts = (await store.TextsOfAsync("section", section!.Id, ct)).GetValueOrDefault(lang) ?? [];
            // The title placeholder falls back to a notice when the default title is empty. Intro
            // and body show the default wording.
            form = Ui.Form(
                error is null ? null : Ui.Alert(error, UiTone.Danger), Ui.Hidden("lang", lang),
                Ui.Muted(ctx.T("guestguide.admin.translateHelp", lang.ToUpperInvariant())),
                Ui.Input("title", ctx.T("guestguide.field.title"), Tr("title", texts))
                    with { MaxLength = 120, Placeholder = section.Title.Length > 0 ? section.Title : ctx.T("guestguide.admin.titleFollows") },
                Ui.TextArea("intro", ctx.T("guestguide.field.intro"), Tr("intro", texts), 2) with { Placeholder = section.Intro },
                Ui.TextArea("body", ctx.T("guestguide.field.body"), Tr("body", texts), 6) with { Placeholder = section.Body },
                Ui.FormActions(Ui.Submit(ctx.T("guestguide.admin.save"), UiButtonKind.Primary, "action", "save")));
        }

        // The nodes go into a list, so the entries card can be placed between the tabs and the
        // settings card.
        var nodes = new List<UiNode>();
        // Tabs appear only for an existing section, since a new one has no translations.
        nodes.Add(section is null ? null : LanguageTabs(ctx, SectionUrl(section.Id), lang, def));
        // A new section's card has no title, because the page heading already names the kind being
        // created.
        var settings = Ui.Card(section is null ? null : ctx.T("guestguide.admin.sectionSettings"), [form]);

        // The entries themselves — only for kinds that have any, only once the section
        // exists (an entry needs a section to belong to).
        if (section is not null && SectionKind.HasEntries(kind))
        {
            // The section's entries in stored order, as the up and down actions above leave them.
            var entries = await store.EntriesAsync(section.Id, ct);
            // Texts for the editing language are loaded only when it is not the default. There, a
            // row gets an untranslated badge when the entry has no name saved in that language.
            var texts = isDefault ? GuideTexts.None : await store.TextsAsync(lang, ct);
            // Links to an entry keep ?lang=, so the entry opens on the same language tab. The up
            // arrow is left out on the first row and the down arrow on the last.
            var erows = entries.Select((e, i) => Ui.RowFor(
                e.Name + " " + e.Category,
                Ui.Html("<a href=\"" + EntryUrl(e.Id) + (isDefault ? "" : "?lang=" + lang) + "\">"
                    + (e.Icon.Length > 0 ? "<i class=\"ti " + GuideText.H(e.Icon) + "\" aria-hidden=\"true\"></i> " : "")
                    + "<strong>" + GuideText.H(e.Name) + "</strong></a>"
                    + (!isDefault && !texts.Has("entry", e.Id, lang, "name")
                        ? " <span class=\"badge\">" + GuideText.H(ctx.T("guestguide.admin.untranslated")) + "</span>" : "")),
                Ui.Text(e.Category) with { Inline = true },
                e.Active ? Ui.Badge(ctx.T("guestguide.admin.on"), UiTone.Success) : Ui.Badge(ctx.T("guestguide.admin.off"), UiTone.Normal),
                Ui.Inline(
                    i > 0 ? Ui.Action(ctx.T("guestguide.admin.up"), "up", GuideText.I(e.Id), icon: "ti-arrow-up") : null,
                    i < entries.Count - 1 ? Ui.Action(ctx.T("guestguide.admin.down"), "down", GuideText.I(e.Id), icon: "ti-arrow-down") : null,
                    Ui.Button(ctx.T("guestguide.admin.edit"), EntryUrl(e.Id) + (isDefault ? "" : "?lang=" + lang),
                        UiButtonKind.Secondary, "ti-pencil", true),
                    Ui.Action(ctx.T("guestguide.admin.delete"), "deleteEntry", GuideText.I(e.Id), UiButtonKind.Danger,
                        ctx.T("guestguide.admin.deleteEntryConfirm", e.Name), "ti-trash")))).ToArray();

            // A search box appears above ten entries. The add button links to EntryUrl(0) with
            // this section's id, which EntryAsync requires.
            nodes.Add(Ui.Card(ctx.T("guestguide.kind." + kind + ".entries"),
            [
                Ui.Table(new[]
                {
                    Ui.Column(ctx.T("guestguide.field.name")), Ui.Column(ctx.T("guestguide.field.category")),
                    Ui.Column(ctx.T("guestguide.admin.state")), Ui.Column("", align: true),
                }, erows, entries.Count > 10 ? ctx.T("guestguide.admin.search") : null, 0,
                    ctx.T("guestguide.admin.noEntries"))
                    with { Below = [Ui.Button(ctx.T("guestguide.kind." + kind + ".add"),
                        EntryUrl(0) + "?section=" + GuideText.I(section.Id),
                        UiButtonKind.Primary, "ti-plus", false)] },
            ]));
        }
        // Settings come after the entries card, so a section with entries lists them first.
        nodes.Add(settings);

        var help = new List<UiNode> { Ui.Card(ctx.T("guestguide.admin.formatTitle"),
            [Ui.Muted(ctx.T("guestguide.admin.formatHelp"))]) };
        // The view button uses the slug of the first unit, in unit order, that the section is
        // limited to, or else NoUnit. For example, a section limited to units 4 and
        // 9 opens under the slug of whichever of them is listed first.
        if (section is not null)
            help.Insert(0, Ui.Card([Ui.Button(ctx.T("guestguide.admin.viewSection"),
                GuidePublic.Url(ctx, units.FirstOrDefault(u => section.Units.Contains(u.Id))?.Slug ?? GuidePublic.NoUnit,
                    section.Slug, def), UiButtonKind.Secondary, "ti-external-link", false) with { NewTab = true }]));
        return PluginResult.Page(Ui.Columns(nodes, help), heading);
    }

    /// <summary>
    /// The icon choices for a select — the empty one first so leaving it blank stays an
    /// option rather than a mistake. The glyphs themselves come from <c>GuideIcons</c>.
    /// </summary>
    static UiOption[] IconOptions(IPluginContext ctx, IEnumerable<(string Class, string Label)> icons, string none) =>
        new[] { Ui.Option("", none) }
            .Concat(icons.Select(i => Ui.Option(i.Class, ctx.T(i.Label))))
            .ToArray();

    /// <summary>
    /// Create-and-edit page for one entry. The owning section decides which fields appear, and
    /// saving or deleting always returns to that section.
    /// </summary>
    public static async Task<PluginResult> EntryAsync(IPluginContext ctx, CancellationToken ct)
    {
        var store = new GuideStore(ctx.Data);
        var id = Id(ctx);
        Entry? entry = id > 0 ? await store.EntryAsync(id, ct) : null;
        // An id that names no entry goes to the section list, since the entry's section cannot be
        // known.
        if (id > 0 && entry is null) return PluginResult.Redirect(Section + "/sections");

        var req = ctx.Request;
        // An existing entry's own section wins. A new entry takes the section id from the posted
        // hidden field on a POST or from ?section= on a GET, and 0 when it is missing or not a
        // number.
        var sectionId = entry?.SectionId
            ?? (long.TryParse(req.IsPost ? req.F("section") : req.Q("section"), out var s) ? s : 0);
        var section = await store.SectionAsync(sectionId, ct);
        // A missing section, or one whose kind has no entries, sends the editor back to the list.
        // An entry can therefore only be created under a section that lists entries.
        if (section is null || !SectionKind.HasEntries(section.Kind))
            return PluginResult.Redirect(Section + "/sections");

        var (lang, def, isDefault) = Language(ctx);
        // A new entry has no translations, so its form is always the default-language one.
        if (entry is null) { lang = def; isDefault = true; }

        var units = await store.UnitsAsync(ct);
        string? error = null;
        if (req.IsPost)
        {
            switch (req.Action)
            {
                // saveNew appears only on the create form. After a good save it opens a fresh
                // create form for the same section instead of returning to the section.
                case "save" or "saveNew":
                    // As for sections, units is left out of Posted and rebuilt from the unit_
                    // boxes below.
                    var posted = isDefault
                        ? Posted(ctx, GuideActions.EntryFieldNames.Where(f => f != "units"), "active")
                        : Posted(ctx, GuideStore.Translatable["entry"]);
                    if (isDefault)
                    {
                        posted["units"] = PostedUnits(ctx, units);
                        // section_id goes into the map only when the form carries a field of that
                        // name. Otherwise the map has no section_id at all.
                        if (req.Form.ContainsKey("section_id")) posted["section_id"] = req.F("section_id");
                    }
                    // The section's id is passed apart from the field map, alongside the entry id,
                    // which is 0 for a new entry.
                    var saved = await GuideActions.SaveEntryAsync(ctx, entry?.Id ?? 0, section.Id, posted, lang, ct);
                    if (saved.Error is null)
                        return PluginResult.Redirect(req.Action == "saveNew"
                            ? EntryUrl(0) + "?section=" + GuideText.I(section.Id)
                            : SectionUrl(section.Id) + (isDefault ? "" : "?lang=" + lang),
                            ctx.T("guestguide.admin.saved"));
                    // A refused save keeps the error and renders the form from the posted values.
                    error = saved.Error;
                    break;
                case "delete":
                    if (entry is null) break;
                    await GuideActions.DeleteEntryAsync(ctx, entry.Id, ct);
                    // Delete needs an existing entry and always returns to its section.
                    return PluginResult.Redirect(SectionUrl(section.Id), ctx.T("guestguide.admin.entryDeleted"));
            }
        }

        // Val works as on the unit page: posted value on a POST when sent, stored value otherwise.
        string Val(string field, string current) => req.IsPost && req.Form.ContainsKey(field) ? req.F(field) : current;
        string Tr(string f, Dictionary<string, string> texts) => Val(f, texts.GetValueOrDefault(f) ?? "");

        string kind = section.Kind;
        var heading = GuidePublic.TitleOf(ctx, section);
        // A new entry's page title is the kind's add text, because there is no name yet.
        var title = entry?.Name ?? ctx.T("guestguide.kind." + kind + ".add");

        UiNode form;
        if (isDefault)
        {
            // The hidden section field keeps the owning section across POSTs, because a new entry
            // has no stored section to read it from.
            var fields = new List<UiNode>
            {
                error is null ? null : Ui.Alert(error, UiTone.Danger),
                Ui.Hidden("lang", lang), Ui.Hidden("section", GuideText.I(section.Id)),
                Ui.Input("name", ctx.T("guestguide.kind." + kind + ".entryName"), Val("name", entry?.Name ?? "")) with
                    { Required = true, MaxLength = 160 },
            };

            // A neighbourhood rule has an icon and a body of rules, nothing else about it.
            switch (kind)
            {
                case "rules":
                    fields.Add(Ui.Select("icon", ctx.T("guestguide.field.icon"), Val("icon", entry?.Icon ?? ""),
                        IconOptions(ctx, GuideIcons.Rules, ctx.T("guestguide.admin.iconNone"))));
                    fields.Add(Ui.TextArea("text", ctx.T("guestguide.field.text"), Val("text", entry?.Text ?? ""), 3)
                        with { Help = ctx.T("guestguide.field.textHelp") });
                    break;
                // Arrival entries carry an icon, text, address and map link, with no category or
                // contact fields.
                case "arrival":
                    fields.Add(Ui.Select("icon", ctx.T("guestguide.field.icon"), Val("icon", entry?.Icon ?? ""),
                        IconOptions(ctx, GuideIcons.Info, ctx.T("guestguide.admin.iconNone"))));
                    fields.Add(Ui.TextArea("text", ctx.T("guestguide.field.text"), Val("text", entry?.Text ?? ""), 5)
                        with { Help = ctx.T("guestguide.field.textHelp") });
                    fields.Add(Ui.Input("address", ctx.T("guestguide.field.address"), Val("address", entry?.Address ?? ""))
                        with { Help = ctx.T("guestguide.field.entryAddressHelp") });
                    fields.Add(Ui.Input("map_url", ctx.T("guestguide.field.mapUrl"), Val("map_url", entry?.MapUrl ?? ""))
                        with { Help = ctx.T("guestguide.field.mapUrlHelp") });
                    break;
                case "closing":
                    // For closing entries the link is required, and the icon is chosen from the
                    // review set with a default option.
                    fields.Add(Ui.Input("web_url", ctx.T("guestguide.field.reviewUrl"), Val("web_url", entry?.WebUrl ?? ""))
                        with { Help = ctx.T("guestguide.field.reviewUrlHelp"), Required = true });
                    fields.Add(Ui.Select("icon", ctx.T("guestguide.field.icon"), Val("icon", entry?.Icon ?? ""),
                        IconOptions(ctx, GuideIcons.Review, ctx.T("guestguide.admin.iconDefault"))));
                    break;
                default:
                    // Every other kind gets the full set of place-style fields. The discount is
                    // added only for places.
                    fields.Add(Ui.Input("category", ctx.T("guestguide.field.category"), Val("category", entry?.Category ?? ""))
                        with { MaxLength = 60, Help = ctx.T("guestguide.kind." + kind + ".categoryHelp") });
                    fields.Add(Ui.TextArea("text", ctx.T("guestguide.field.text"), Val("text", entry?.Text ?? ""), 4)
                        with { Help = ctx.T("guestguide.field.textHelp") });
                    fields.Add(Ui.Image("image", ctx.T("guestguide.field.image"), Val("image", entry?.Image ?? "")));
                    fields.Add(Ui.TextArea("address", ctx.T("guestguide.field.address"), Val("address", entry?.Address ?? ""), 2));
                    fields.Add(Ui.Input("map_url", ctx.T("guestguide.field.mapUrl"), Val("map_url", entry?.MapUrl ?? ""))
                        with { Help = ctx.T("guestguide.field.mapUrlHelp") });
                    fields.Add(Ui.Input("distance", ctx.T("guestguide.field.distance"), Val("distance", entry?.Distance ?? "")) with
                        { MaxLength = 80, Placeholder = ctx.T("guestguide.field.distancePlaceholder") });
                    fields.Add(Ui.TextArea("hours", ctx.T("guestguide.field.hours"), Val("hours", entry?.Hours ?? ""), 2) with
                        { Placeholder = ctx.T("guestguide.field.hoursPlaceholder") });
                    fields.Add(Ui.Input("phone", ctx.T("guestguide.field.phone"), Val("phone", entry?.Phone ?? "")) with
                        { MaxLength = 40, Help = ctx.T("guestguide.field.phoneHelp") });
                    fields.Add(Ui.Input("whatsapp", ctx.T("guestguide.field.whatsapp"), Val("whatsapp", entry?.Whatsapp ?? "")) with
                        { MaxLength = 40 });
                    fields.Add(Ui.Input("web_url", ctx.T("guestguide.field.webUrl"), Val("web_url", entry?.WebUrl ?? "")));
                    if (kind == "places")
                        fields.Add(Ui.Input("discount", ctx.T("guestguide.field.discount"), Val("discount", entry?.Discount ?? "")) with
                            { MaxLength = 120, Help = ctx.T("guestguide.field.discountHelp") });
                    fields.Add(Ui.Select("icon", ctx.T("guestguide.field.icon"), Val("icon", entry?.Icon ?? ""),
                        IconOptions(ctx, GuideIcons.Section, ctx.T("guestguide.admin.iconNone"))) with
                        { Help = ctx.T("guestguide.field.iconHelp") });
                    break;
            }

            // Unlike SectionAsync there is no from-the-list case here, so every POST fills the
            // ticks from the form.
            fields.Add(UnitBoxes(ctx, units, req.IsPost ? GuideStore.Ids(PostedUnits(ctx, units)) : entry?.Units ?? [],
                ctx.T("guestguide.admin.forUnitsEntryHelp")));
            // A new entry starts active.
            fields.Add(Ui.Checkbox("active", ctx.T("guestguide.field.activeEntry"),
                req.IsPost ? On(req.F("active")) : entry?.Active ?? true));
            // Save-and-new is offered only while creating, and delete only for an existing entry.
            fields.Add(Ui.FormActions(
                Ui.Submit(ctx.T("guestguide.admin.save"), UiButtonKind.Primary, "action", "save"),
                entry is null ? Ui.Submit(ctx.T("guestguide.admin.saveAndNew"), UiButtonKind.Secondary, "action", "saveNew") : null,
                entry is null ? null : Ui.Submit(ctx.T("guestguide.admin.delete"), UiButtonKind.Danger,
                    "action", "delete", ctx.T("guestguide.admin.deleteEntryConfirm", entry.Name), icon: "ti-trash")));

            // The form posts back to the same entry address, 0 for a new one, with the section in
            // its hidden field.
            form = Ui.Form(fields.ToArray()) with { Action = EntryUrl(entry?.Id ?? 0) };
        }
        else
        {
            var texts = (await store.TextsOfAsync("entry", entry!.Id, ct)).GetValueOrDefault(lang) ?? [];
            // The translatable fields depend on the kind. Places and help get category, distance
            // and hours; every kind except closing gets text; only places get a discount. For
            // example, a rules entry shows name and text, and a closing entry shows only its name.
            form = Ui.Form(
                error is null ? null : Ui.Alert(error, UiTone.Danger), Ui.Hidden("lang", lang), Ui.Hidden("section", GuideText.I(section.Id)),
                Ui.Muted(ctx.T("guestguide.admin.translateHelp", lang.ToUpperInvariant())),
                Ui.Input("name", ctx.T("guestguide.kind." + kind + ".entryName"), Tr("name", texts)) with
                { MaxLength = 160, Placeholder = entry.Name },

                kind is "places" or "help" ? Ui.Input("category", ctx.T("guestguide.field.category"),
                    Tr("category", texts)) with { Placeholder = entry.Category } : null,
                kind is not "closing" ? Ui.TextArea("text", ctx.T("guestguide.field.text"), Tr("text", texts), 4) with
                    { Placeholder = entry.Text } : null,
                kind is "places" or "help" ? Ui.Input("distance", ctx.T("guestguide.field.distance"), Tr("distance", texts)) with
                    { Placeholder = entry.Distance } : null,
                kind is "places" or "help" ? Ui.TextArea("hours", ctx.T("guestguide.field.hours"), Tr("hours", texts), 2) with
                    { Placeholder = entry.Hours } : null,
                kind == "places" ? Ui.Input("discount", ctx.T("guestguide.field.discount"), Tr("discount", texts)) with
                    { Placeholder = entry.Discount } : null,
                Ui.FormActions(Ui.Submit(ctx.T("guestguide.admin.save"), UiButtonKind.Primary, "action", "save")));
        }

        // The head shows the section's title with a button back to it. Tabs appear only for an
        // existing entry.
        UiNode?[] nodes =
        [
            Ui.PageHead(heading, buttons: [Ui.Button(ctx.T("guestguide.admin.backToSection"), SectionUrl(section.Id),
                UiButtonKind.Secondary, "ti-arrow-left", false)]),
            entry is null ? null : LanguageTabs(ctx, EntryUrl(entry.Id), lang, def),
            Ui.Card([form]),
        ];
        // The page title is the entry's name, or the kind's add text for a new one.
        return PluginResult.Page(Ui.Columns(nodes,
            [Ui.Card(ctx.T("guestguide.admin.formatTitle"), [Ui.Muted(ctx.T("guestguide.admin.formatHelp"))])]), title);
    }

    // --------------------------------------------------------------- translations

    public static async Task<PluginResult> TranslationsAsync(IPluginContext ctx, CancellationToken ct)
    {
        // Lists every unit, section and entry whose default-language text lacks a translation in
        // some other locale, with one button per missing language.
        var store = new GuideStore(ctx.Data);
        var def = GuideView.DefaultLocale(ctx);
        var others = ctx.Site.Locales.Where(l => l != def).ToList();

        // A site with one language has nothing to translate, so only a notice is shown.
        if (others.Count == 0)
            return PluginResult.Page(Ui.Stack(Ui.Empty(ctx.T("guestguide.admin.oneLanguage"))),
                ctx.T("guestguide.admin.translations"));

        // Texts, units, sections and entries are all loaded once up front, since Check asks about
        // every row.
        var texts = await store.TextsAsync(null, ct);
        var units = await store.UnitsAsync(ct);
        var sections = await store.SectionsAsync(ct);
        var entries = await store.AllEntriesAsync(ct);

        var rows = new List<UiTableRow>();
        // A locale counts as missing when any field with non-blank default text has no translation
        // in it. For example, a unit with a name and a summary, where only the name exists in en,
        // is listed with an EN button. Blank default fields never cause a row.
        void Check(string kind, long id, string label, string url, IReadOnlyDictionary<string, string> filled)
        {
            var missing = others.Where(l => filled.Any(f => f.Value.Trim().Length > 0
                && !texts.Has(kind, id, l, f.Key))).ToList();
            if (missing.Count == 0) return;
            // Each missing locale becomes a button to the object's edit page with ?lang=, which
            // opens that language's tab.
            rows.Add(Ui.RowFor(label,
                Ui.Link(label, url),
                Ui.Text(ctx.T("guestguide.admin.kind." + kind)) with { Inline = true },
                Ui.Inline(missing.Select(l => Ui.Button(l.ToUpperInvariant(), url + "?lang=" + l,
                    UiButtonKind.Secondary, "ti-language", true)).ToArray())));
        }
        // These field names must match what the translation forms post, because Has is asked about
        // exactly these keys.
        foreach (var u in units)
            Check("unit", u.Id, u.Name, UnitUrl(u.Id), new Dictionary<string, string>
                { ["name"] = u.Name, ["summary"] = u.Summary, ["checkout_notes"] = u.CheckoutNotes,
                  ["appliances"] = u.Appliances, ["access"] = u.Access, ["ob_travel"] = u.ObTravel,
                  ["ob_checkin"] = u.ObCheckin, ["ob_keys"] = u.ObKeys });
        foreach (var s in sections)
            Check("section", s.Id, GuidePublic.TitleOf(ctx, s), SectionUrl(s.Id), new Dictionary<string, string>
                { ["title"] = s.Title, ["intro"] = s.Intro, ["body"] = s.Body });
        foreach (var e in entries)
            Check("entry", e.Id, e.Name, EntryUrl(e.Id), new Dictionary<string, string>
                { ["name"] = e.Name, ["text"] = e.Text, ["category"] = e.Category, ["hours"] = e.Hours,
                  ["distance"] = e.Distance, ["discount"] = e.Discount });

        // A search box appears above ten rows. The last text is shown when no row is missing
        // anything.
        var table = Ui.Table(new[]
        {
            Ui.Column(ctx.T("guestguide.field.name")), Ui.Column(ctx.T("guestguide.field.kind")),
            Ui.Column(ctx.T("guestguide.admin.missingIn"), align: true),
        }, rows, rows.Count > 10 ? ctx.T("guestguide.admin.search") : null, 50,
            ctx.T("guestguide.admin.allTranslated"));

        return PluginResult.Page(Ui.Stack(
            table,
            Ui.Muted(ctx.T("guestguide.admin.translationsHelp", def.ToUpperInvariant()))
        ), ctx.T("guestguide.admin.translations"));
    }

    // --------------------------------------------------------------- dashboard tile

    public static async Task<UiStat> TileAsync(IPluginContext ctx, CancellationToken ct)
    {
        // Counts only rows whose active value equals 1 as a long, the type the section toggle
        // writes.
        var store = new GuideStore(ctx.Data);
        var units = await store.Units.CountAsync(DataQuery.Everything.Eq("active", 1L), ct);
        var sections = await store.Sections.CountAsync(DataQuery.Everything.Eq("active", 1L), ct);
        // The main figure is the active units; the active sections go into the secondary text, and
        // the tile links to the unit list.
        return Ui.Stat(ctx.T("guestguide.tile"), GuideText.I(units),
            ctx.T("guestguide.tileSections", sections), UiTone.Normal, Section + "/units");
    }

    // ----------------------------------------------------------------- guests

    public static string GuestUrl(long id) => Section + "/guests/" + GuideText.I(id);

    /// <summary>
    /// The guest list: current and upcoming stays first, past ones after, each group ordered by
    /// arrival.
    /// </summary>
    public static async Task<PluginResult> GuestsAsync(IPluginContext ctx, CancellationToken ct)
    {
        // Keyed by id for the per-row lookups, and including inactive units, so old stays still
        // show their unit's name.
        var units = (await new GuideStore(ctx.Data).UnitsAsync(ct)).ToDictionary(u => u.Id);
        var today = GuideGuests.Today;
        var days = GuideGuests.Days(ctx);
        // OrderBy on a bool puts false first, so stays departing today or later come before those
        // that have ended. ThenBy sorts each group by arrival. For example, a stay that left
        // yesterday is listed after one that leaves tomorrow.
        var all = (await GuideGuests.AllAsync(ctx.Data, ct)).OrderBy(g => g.Departure < today).ThenBy(g => g.Arrival)
            .ToList();

        // A guest whose unit no longer exists shows a dash. Dates are always formatted with the
        // same fixed locale argument, whatever the site's languages are.
        var rows = all.Select(g => Ui.RowFor(
            g.FirstName + " " + units.GetValueOrDefault(g.UnitId)?.Name,
            Ui.Html($"<a href=\"{GuestUrl(g.Id)}\"><strong>{GuideText.H(g.FirstName)}</strong></a>"),
            Ui.Text(units.GetValueOrDefault(g.UnitId)?.Name ?? "—") with { Inline = true },
            Ui.Text(GuideGuests.Shown(g.Arrival, "de") + " – " + GuideGuests.Shown(g.Departure, "de")) with { Inline = true },
            Ui.Text(g.ArrivalTime.Length > 0 ? g.ArrivalTime : "—") with { Inline = true },
            Ui.Text(g.FromBooking ? ctx.T("guestguide.admin.guestFromBooking") : ctx.T("guestguide.admin.guestByHand"))
                with { Inline = true },
            State(ctx, g, today, days),
            Ui.Button(ctx.T("guestguide.admin.edit"), GuestUrl(g.Id), UiButtonKind.Secondary, "ti-pencil", true))).ToArray();

        // A search box appears above eight guests.
        var table = Ui.Table(new[]
        {
            Ui.Column(ctx.T("guestguide.field.firstName")), Ui.Column(ctx.T("guestguide.admin.unit")),
            Ui.Column(ctx.T("guestguide.admin.stayDates")), Ui.Column(ctx.T("guestguide.admin.arrivalTime")),
            Ui.Column(ctx.T("guestguide.admin.origin")), Ui.Column(ctx.T("guestguide.admin.state")),
            Ui.Column("", align: true),
        }, rows, all.Count > 8 ? ctx.T("guestguide.admin.search") : null, 50, ctx.T("guestguide.admin.noGuests"))
            with
            {
                // Without units the New button is hidden, because GuestAsync would send the editor
                // to the units page anyway.
                Below = units.Count == 0 ? [] :
                    [Ui.Button(ctx.T("guestguide.admin.newGuest"), GuestUrl(0), UiButtonKind.Primary, "ti-plus", false)]
            };

        // The days setting is passed into the help text.
        return PluginResult.Page(Ui.Stack(table, Ui.Muted(ctx.T("guestguide.admin.guestsHelp", days))),
            ctx.T("guestguide.admin.guests"));
    }

    /// <summary>
    /// The order matters. Revoked beats everything, then a link that Valid no longer accepts, then
    /// the stay's dates. Both the arrival and the departure day count as here. Reaching the last
    /// line after departure means Valid still accepted the link, which gives the left badge.
    /// </summary>
    static UiNode State(IPluginContext ctx, GuestLink g, DateOnly today, int days)
    {
        if (g.Revoked) return Ui.Badge(ctx.T("guestguide.admin.guestRevoked"), UiTone.Danger);
        if (!GuideGuests.Valid(g, today, days)) return Ui.Badge(ctx.T("guestguide.admin.guestEnded"), UiTone.Normal);
        if (today >= g.Arrival && today <= g.Departure) return Ui.Badge(ctx.T("guestguide.admin.guestHere"), UiTone.Success);
        return today < g.Arrival ? Ui.Badge(ctx.T("guestguide.admin.guestComing"), UiTone.Info)
            : Ui.Badge(ctx.T("guestguide.admin.guestLeft"), UiTone.Normal);
    }

    /// <summary>
    /// Create-and-edit page for one guest link. Creating or renewing mints a token and shows it
    /// once on the share page instead of redirecting.
    /// </summary>
    public static async Task<PluginResult> GuestAsync(IPluginContext ctx, CancellationToken ct)
    {
        var id = Id(ctx);
        var guest = id > 0 ? await GuideGuests.GetAsync(ctx.Data, id, ct) : null;
        // An id that names no guest goes back to the guest list.
        if (id > 0 && guest is null) return PluginResult.Redirect(Section + "/guests");

        // Keeps active units plus the guest's current unit, even if that unit has been switched
        // off, so editing an existing guest never drops its unit from the select.
        var units = (await new GuideStore(ctx.Data).UnitsAsync(ct)).Where(u => u.Active
            || u.Id == guest?.UnitId).ToList();
        // A guest needs a unit to belong to, so without any the editor is sent to the unit list
        // with an error.
        if (units.Count == 0)
            return PluginResult.Redirect(Section + "/units", ctx.T("guestguide.admin.guestNeedsUnit"), true);

        var req = ctx.Request;
        // Same rule as Val elsewhere: the posted value on a POST when sent, otherwise the stored
        // one.
        string Val(string field, string current) => req.IsPost && req.Form.ContainsKey(field) ? req.F(field) : current;
        string? error = null;
        if (req.IsPost)
        {
            switch (req.Action)
            {
                case "save":
                    // A fixed list of fields with no checkboxes. Fields missing from the form stay
                    // out of the map.
                    var saved = await GuideGuests.SaveAsync(ctx, guest?.Id ?? 0,
                        Posted(ctx, ["first_name", "unit_id", "arrival", "departure", "locale"]), ct);
                    // A save that returns no link was refused. Its error is shown on the
                    // re-rendered form.
                    if (saved.Link is null) { error = saved.Error; break; }
                    // An existing guest keeps the token it already has, so saving only redirects
                    // back to its page.
                    if (guest is not null)
                        return PluginResult.Redirect(GuestUrl(guest.Id), ctx.T("guestguide.admin.saved"));

                    // A new guest has no address until a key is minted, so creating one
                    // mints it first and goes straight to the page that shows it.
                    var token = await GuideGuests.MintAsync(ctx.Data, saved.Link.Id, true, ct);
                    // The share page is rendered directly rather than redirected to, so the token
                    // appears only in this one response.
                    return await ShareAsync(ctx, saved.Link, token, created: true, ct);

                case "renew":
                    // Renew needs an existing guest. On the create page it falls through to the
                    // form.
                    if (guest is null) break;
                    // Renewing a revoked link lifts the revocation as well.
                    if (guest.Revoked)
                        await GuideGuests.SetRevokedAsync(ctx.Data, guest.Id, false, ct);
                    // The guest is reloaded after minting, so the share page sees the cleared
                    // revocation.
                    var renewed = await GuideGuests.MintAsync(ctx.Data, guest.Id, true, ct);
                    return await ShareAsync(ctx, await GuideGuests.GetAsync(ctx.Data, guest.Id, ct), renewed,
                        created: false, ct);

                case "revoke":
                    // Revoke needs an existing guest and leaves its row and unit untouched.
                    if (guest is null) break;
                    await GuideGuests.SetRevokedAsync(ctx.Data, guest.Id, true, ct);
                    return PluginResult.Redirect(GuestUrl(guest.Id), ctx.T("guestguide.admin.guestRevokedDone"));

                // Case guards are checked in order, so a stay made from a booking hits this branch
                // before the plain delete. A delete with no guest matches neither and falls
                // through.
                case "delete" when guest is not null && guest.FromBooking:
                    // A stay that came from a booking is revoked and its keys removed rather than deleted.
                    await GuideGuests.SetRevokedAsync(ctx.Data, guest.Id, true, ct);
                    // Removes every row in guest_keys for this guest, while the revoked guest row
                    // itself stays in place.
                    await ctx.Data.Table(GuideGuests.TKeys).DeleteWhereAsync(
                        DataQuery.Everything.Eq("guest_id", guest.Id), ct);
                    return PluginResult.Redirect(Section + "/guests",
                        ctx.T("guestguide.admin.guestDeletedBooking", guest.FirstName));
                case "delete" when guest is not null:
                    // A stay entered by hand is removed entirely through GuideGuests.
                    await GuideGuests.DeleteAsync(ctx.Data, guest.Id, ct);
                    return PluginResult.Redirect(Section + "/guests", ctx.T("guestguide.admin.deleted", guest.FirstName));
            }
        }

        var today = GuideGuests.Today;
        var locale = GuideView.DefaultLocale(ctx);
        // A new guest's unit select starts at the first listed unit. The language select appears
        // only with more than one locale; otherwise the default goes along in a hidden field.
        var form = Ui.Form(
            error is null ? null : Ui.Alert(error, UiTone.Danger),
            Ui.Input("first_name", ctx.T("guestguide.field.firstName"), Val("first_name", guest?.FirstName ?? "")) with
                { MaxLength = 40, Required = true, Help = ctx.T("guestguide.field.firstNameHelp") },
            Ui.Select("unit_id", ctx.T("guestguide.admin.unit"), Val("unit_id", GuideText.I(guest?.UnitId ?? units[0].Id)),
                units.Select(u => Ui.Option(GuideText.I(u.Id), u.Name)).ToArray()),
            Ui.Input("arrival", ctx.T("guestguide.field.arrival"), Val("arrival", guest is null ? "" : GuideGuests.DayText(guest.Arrival)),
                UiInputType.Date) with { Required = true },
            Ui.Input("departure", ctx.T("guestguide.field.departure"), Val("departure", guest is null ? "" : GuideGuests.DayText(guest.Departure)),
                UiInputType.Date) with { Required = true },
            ctx.Site.Locales.Count > 1
                ? Ui.Select("locale", ctx.T("guestguide.field.guestLocale"), Val("locale", guest?.Locale ?? locale),
                    ctx.Site.Locales.Select(l => Ui.Option(l, l.ToUpperInvariant())).ToArray())
                    with { Help = ctx.T("guestguide.field.guestLocaleHelp") }
                : Ui.Hidden("locale", locale),
            Ui.FormActions(Ui.Submit(guest is null ? ctx.T("guestguide.admin.createGuest") : ctx.T("guestguide.admin.save"),
                UiButtonKind.Primary, "action", "save", icon: guest is null ? "ti-link" : null)));

        // A new guest has nothing to send yet — only an existing one has a link to renew or pull back.
        if (guest is null)
            return PluginResult.Page(Ui.Columns([Ui.Card([form])],
                [Ui.Card(ctx.T("guestguide.admin.newGuest"), [Ui.Muted(ctx.T("guestguide.admin.newGuestHelp"))])]),
                ctx.T("guestguide.admin.newGuest"));

        // The end of validity is worked out once from the departure day and the days setting, for
        // the key-value list below.
        var days = GuideGuests.Days(ctx);
        var expiry = GuideGuests.Plus(guest.Departure, days);
        // Renewing asks for confirmation only while the link is live, since a revoked link has
        // nothing to replace. The revoke button is hidden once the link is revoked.
        UiNode[] nodes =
        [
            Ui.Card(ctx.T("guestguide.admin.guestLink"),
            [
                State(ctx, guest, today, days),
                Ui.KeyValue((ctx.T("guestguide.admin.arrivalTime"), guest.ArrivalTime.Length > 0 ? guest.ArrivalTime : ctx.T("guestguide.admin.notTold")),
                    (ctx.T("guestguide.admin.origin"), guest.FromBooking ? ctx.T("guestguide.admin.guestFromBooking") : ctx.T("guestguide.admin.guestByHand")),
                    (ctx.T("guestguide.admin.guestValid"), GuideGuests.Shown(expiry, "de"))),
                Ui.Muted(ctx.T("guestguide.admin.guestOnce")),
                Ui.Form(Ui.FormActions(
                    Ui.Submit(ctx.T("guestguide.admin.guestRenew"), UiButtonKind.Primary, "action", "renew",
                        guest.Revoked ? null : ctx.T("guestguide.admin.guestRenewConfirm"), icon: "ti-refresh"),
                    guest.Revoked ? null
                        : Ui.Submit(ctx.T("guestguide.admin.guestRevoke"), UiButtonKind.Secondary, "action", "revoke",
                            ctx.T("guestguide.admin.guestRevokeConfirm"), icon: "ti-link-off"),
                    Ui.Submit(ctx.T("guestguide.admin.delete"), UiButtonKind.Danger, "action", "delete",
                        ctx.T("guestguide.admin.guestDeleteConfirm", guest.FirstName), icon: "ti-trash")))
            ])
        ];

        // The edit form goes on the left and the link card on the right, under the guest's first
        // name.
        return PluginResult.Page(Ui.Columns([Ui.Card([form])], nodes), guest.FirstName);
    }

    /// <summary>
    /// The page showing a freshly minted guest link, the message to send with it and its QR code.
    /// </summary>
    static async Task<PluginResult> ShareAsync(IPluginContext ctx, GuestLink guest, string token, bool created,
        CancellationToken ct)
    {
        // The unit may have been deleted, in which case the message is built with an empty unit
        // name.
        var unit = await new GuideStore(ctx.Data).UnitAsync(guest.UnitId, ct);
        var def = GuideView.DefaultLocale(ctx);
        // Texts are loaded only for a non-default guest locale, and texts.For gives the unit's
        // wording in that locale.
        var texts = guest.Locale == def ? GuideTexts.None : await new GuideStore(ctx.Data).TextsAsync(guest.Locale, ct);
        var unitName = unit is null ? "" : texts.For(unit, guest.Locale).Name;
        // The same address is used for the message, the view button and the QR code.
        var url = GuideGuests.Url(ctx, token, guest.Locale);
        var message = GuideGuests.Message(guest, unitName, url);
        var qr = QrCode.Encode(url, -1).ToSvg(4);

        // The message goes into a read-only native textarea and the address into a read-only
        // input, both passed through GuideText.H like every other text placed into markup here.
        var readonlyBox = "<textarea class=\"mat-input\" readonly rows=\"4\" style=\"width:100%\" "
            + "data-native>" + GuideText.H(message) + "</textarea>";
        var readonlyLine = "<input class=\"mat-input\" type=\"text\" readonly value=\""
            + GuideText.H(url) + "\" aria-label=\"" + GuideText.H(ctx.T("guestguide.admin.guestLink"))
            + "\" style=\"width:100%\" data-native>";

        // The success alert tells whether the link was just created or renewed. The QR code sits
        // in its own card on the right.
        var page = Ui.Columns(
            [
                Ui.Alert(created ? ctx.T("guestguide.admin.guestCreated", guest.FirstName)
                    : ctx.T("guestguide.admin.guestRenewed", guest.FirstName), UiTone.Success),
                Ui.Card(ctx.T("guestguide.admin.guestLink"),
                [
                    Ui.Html(readonlyLine),
                    Ui.Muted(ctx.T("guestguide.admin.guestShownOnce")),
                    Ui.Inline(
                        Ui.Button(ctx.T("guestguide.admin.shareWhatsapp"), GuideGuests.WhatsappShare(message),
                            UiButtonKind.Primary, "ti-brand-whatsapp", false) with { NewTab = true },
                        Ui.Button(ctx.T("guestguide.admin.view"), url, UiButtonKind.Secondary, "ti-external-link", false) with
                            { NewTab = true },
                        Ui.Button(ctx.T("guestguide.admin.backToGuest"), GuestUrl(guest.Id), UiButtonKind.Secondary,
                            "ti-arrow-left", false)),
                    Ui.Heading(ctx.T("guestguide.admin.message"), 3),
                    Ui.Html(readonlyBox),
                ])
            ],
            [
                Ui.Card(ctx.T("guestguide.admin.qr"),
                [
                    Ui.Html("<div style=\"max-width:240px;margin:0 auto\">" + qr + "</div>"),
                    Ui.Muted(ctx.T("guestguide.admin.guestQrHelp")),
                ])
            ]);
        // no-store keeps this page, which holds the token, out of caches. no-referrer stops the
        // page's address from being sent when the view or share buttons are followed.
        return PluginResult.Page(page, guest.FirstName)
            .WithHeader("Cache-Control", "no-store").WithHeader("Referrer-Policy", "no-referrer");
    }
}
