/*
 * Keeps hotel guests with their unit and stay dates, hands out random link tokens of which only
 * the SHA-256 hash is stored, and decides validity, secret visibility and deletion from the
 * departure day plus a configured number of days, counted in Berlin local dates. SaveAsync is the
 * single validating write path, used by direct edits, by LinkEventAsync when a booking asks for a
 * link, and by FollowStayAsync when a booking stay changes. MintAsync adds keys and FindAsync
 * resolves a presented token back to its guest. PurgeAsync removes guests past their deletion day
 * and then any keys left without a guest. Stay and check-in data are pulled from the booking side
 * through ctx.Events.CollectAsync.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using NorreRo.Plugin.Abstractions;

namespace NorreRo.Plugin.GuestGuide;

/// <summary>Gäste, persönliche Links, ihre Nächte und der Self-Check-in.</summary>
/// <remarks>
/// Datenmodell: «guests» (Gast, Beleg, Nächte, Check-in-Schalter) und, von ihm abhängig, «guest_keys» mit den
/// Hashes der persönlichen Links.
/// </remarks>
public static class GuideGuests
{
    /// <summary>
    /// Ein neuer Tabellensatz («guests», «guest_keys»): die Gäste und ihre persönlichen Links.
    /// </summary>
    public static void Declare(IDataBuilder b)
    {
        // Belegnummer oder externe Referenz in «ref»; «checkin» schaltet den Self-Check-in an und aus.
        b.Table(TGuests, t => t
            .Text("first_name", true, false, "").Int("unit_id", true, "0").Text("arrival", true, false, "").Text("departure", true, false, "")
            .Text("locale").Text("arrival_time").Timestamp("arrival_time_at")
            .Text("source").Text("ref").Bool("checkin", false, "0").Timestamp("created").Bool("revoked", false, "0")
            .Index("ref").Index("unit_id"));
        // Der persönliche Link hängt am Gast; gespeichert wird nur sein Hash.
        b.Table(TKeys, t => t.Int("guest_id", true, "0").Text("hash", true, false, "").Timestamp("created")
            .UniqueIndex("hash").Index("guest_id"));
    }

    /// <summary>Heute an der Site, in Berliner Zeit gerechnet.</summary>
    public static DateOnly Today => DateOnly.FromDateTime(Local(DateTime.UtcNow));
    /// <summary>
    /// Filled on the first successful lookup; if the lookup throws, the field stays null and the
    /// next call tries again.
    /// </summary>
    private static TimeZoneInfo? _zone;
    private static DateTime Local(DateTime utc)
    {
        try { return TimeZoneInfo.ConvertTimeFromUtc(utc, _zone ??= TimeZoneInfo.FindSystemTimeZoneById("Europe/Berlin")); }
        catch (TimeZoneNotFoundException) { return utc.AddHours(1); } // kein «tzdata»: sommerlos, lieber so als nur UTC
    }

    /// <summary>Die Tabellen der Gäste und ihrer Schlüssel.</summary>
    public const string TGuests = "guests", TKeys = "guest_keys";
    /// <summary>
    /// Answered by LinkEventAsync; the two events below are sent out by FollowStayAsync and
    /// CheckinAsync, each with the guest's reference.
    /// </summary>
    public const string LinkEvent = "lodging.guide_link";
    public const string CheckinEvent = "lodging.checkin";
    public const string StayEvent = "lodging.stay";
    /// <summary>Der öffentliche Pfadabschnitt des Links.</summary>
    public const string Segment = "g";
    public const string Cookie = "guest";
    /// <summary>Einstellung: wie viele Tage der persönliche Link über den Abreisetag hinaus gilt.</summary>
    public const string DaysKey = "linkDays";
    /// <summary>
    /// Used when the setting is missing or not an integer; a value such as 500 is clamped to 365
    /// instead.
    /// </summary>
    public const int DefaultDays = 14;
    /// <summary>
    /// A stay may span at most this many nights; SaveAsync rejects departure minus arrival above
    /// it.
    /// </summary>
    public const int MaxNights = 120;
    /// <summary>
    /// MintAsync keeps only this many keys per guest, deleting those with the lowest ids.
    /// </summary>
    public const int MaxKeysPerGuest = 12;

    /// <summary>Die eingestellte Spanne, 0 bis 365; ohne gültigen Wert <see cref="DefaultDays"/>.</summary>
    public static int Days(IPluginContext ctx)
        => int.TryParse(ctx.Settings.Get(DaysKey), NumberStyles.Integer, CultureInfo.InvariantCulture, out var n)
            ? Math.Clamp(n, 0, 365)
            : DefaultDays;

    /// <summary>Frisch, wer nicht widerrufen und noch in der Spanne ist.</summary>
    public static bool Valid(GuestLink g, DateOnly today, int days)
        => !g.Revoked && today <= Plus(g.Departure, days);

    /// <summary>Zählt Tage dazu, am Rand des Datumsbereichs begrenzt.</summary>
    public static DateOnly Plus(DateOnly d, int n)
        => DateOnly.FromDayNumber((int)Math.Clamp((long)d.DayNumber + n, DateOnly.MinValue.DayNumber, DateOnly.MaxValue.DayNumber));
    /// <summary>
    /// Accepts dates from 366 days before today up to 1098 days after it; both arrival and
    /// departure must pass in SaveAsync.
    /// </summary>
    public static bool Plausible(DateOnly d, DateOnly today)
        => d >= Plus(today, -366) && d <= Plus(today, 1098);

    /// <summary>Ob die Link-Geheimnisse offenliegen: vom Vortag der Anreise bis zum Abreisetag, solange nicht widerrufen.</summary>
    public static bool SecretsOpen(GuestLink g, DateOnly today) => !g.Revoked && today >= Plus(g.Arrival, -1) && today <= g.Departure;
    /// <summary>Der Tag, ab dem der Gast gelöscht wird: Abreise zuzüglich Spanne und einem Tag.</summary>
    public static DateOnly DeleteFrom(GuestLink g, int days) => Plus(g.Departure, days + 1);

    /// <summary>Ein neuer Geheimlink, URL-sicher, ohne Auffüllung.</summary>
    public static string NewToken() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(24)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    /// <summary>
    /// SHA-256 of the UTF-8 token as 64 lowercase hex characters; this is the form stored in and
    /// searched in guest_keys.
    /// </summary>
    public static string Hash(string token) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(token))).ToLowerInvariant();

    /// <summary>
    /// 24 random bytes give 32 Base64 characters without padding, well inside the accepted 20 to 64
    /// URL-safe characters; anything else is rejected before hashing or querying.
    /// </summary>
    public static bool LooksLikeToken(string token) => token is { Length: >= 20 and <= 64 } && token.All(c => c is >= 'A' and <= 'Z' or >= 'a' and <= 'z' or >= '0' and <= '9' or '-' or '_');

    /// <summary>
    /// Only the exact yyyy-MM-dd form after trimming is accepted; null, empty or other layouts give
    /// null.
    /// </summary>
    public static DateOnly? Day(string? text) => DateOnly.TryParseExact((text ?? "").Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;
    public static string DayText(DateOnly d) => d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    /// <summary>Die Anzeige in der Schreibweise der Sprache.</summary>
    public static string Shown(DateOnly d, string locale)
        => (locale ?? "").Split('-')[0] switch
        {
            "en" => d.ToString("d MMM yyyy", CultureInfo.InvariantCulture),
            "nl" => d.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture),
            "es" or "it" or "fr" => d.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
            _ => d.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture),
        };
    /// <summary>
    /// Returns the time normalized to HH:mm, or null when the text does not parse exactly in that
    /// form.
    /// </summary>
    public static string? Time(string? text) => TimeOnly.TryParseExact((text ?? "").Trim(), "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out var t) ? t.ToString("HH:mm", CultureInfo.InvariantCulture) : null;

    /// <summary>Anreden, die beim Vornamen übersprungen werden.</summary>
    private static readonly HashSet<string> Titles = new(StringComparer.OrdinalIgnoreCase)
        { "Herr", "Frau", "Mr", "Mrs", "Ms", "Dr", "Prof", "Gospodin", "Gospođa", "Sig", "Mme", "M" };
    /// <summary>
    /// Returns the first word that is neither a listed title nor ends with a dot, so for "Dr.
    /// &lt;given&gt; &lt;family&gt;" the given name comes back.
    /// </summary>
    public static string FirstName(string name)
    {
        var words = GuideText.Line(name, 80).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // If every word is a title, the first word is used anyway; an empty name gives an empty
        // string, which SaveAsync rejects.
        return GuideText.Line(words.FirstOrDefault(w => !w.EndsWith('.') && !Titles.Contains(w))
               ?? words.FirstOrDefault() ?? "", 40);
    }

    /// <summary>
    /// Unparseable dates become DateOnly.MinValue, and null checkin or revoked columns read as
    /// false.
    /// </summary>
    public static GuestLink Of(DataRow r) => new(r.Id, r.Text("first_name"), r.Int("unit_id"),
        Day(r.Text("arrival")) ?? DateOnly.MinValue, Day(r.Text("departure")) ?? DateOnly.MinValue,
        r.Text("locale"), r.Text("arrival_time"), r.Text("source"), r.Text("ref"),
        !r.IsNull("checkin") && r.Bool("checkin"), r.Timestamp("created"), !r.IsNull("revoked") && r.Bool("revoked"));

    /// <summary>
    /// Sorted by arrival, ties broken by id, so the order is stable between calls.
    /// </summary>
    public static async Task<IReadOnlyList<GuestLink>> AllAsync(IPluginData data, CancellationToken ct = default)
        => (await data.Table(TGuests).QueryAsync(DataQuery.Everything, ct)).Select(Of)
            .OrderBy(g => g.Arrival).ThenBy(g => g.Id).ToList();

    /// <summary>
    /// Returns null for non-positive ids and for rows that do not exist.
    /// </summary>
    public static async Task<GuestLink?> GetAsync(IPluginData data, long id, CancellationToken ct = default)
        => id > 0 && await data.Table(TGuests).GetAsync(id, ct) is { } r ? Of(r) : null;

    /// <summary>
    /// Resolves a token to its guest only; revocation and expiry are not checked here, Valid does
    /// that.
    /// </summary>
    public static async Task<GuestLink?> FindAsync(IPluginData data, string token, CancellationToken ct = default)
    {
        if (!LooksLikeToken(token)) return null;
        // A key whose guest row is gone yields null through GetAsync.
        return await data.Table(TKeys).FindAsync(
                   DataQuery.Everything.Eq("hash", Hash(token)), ct) is { } k
            ? await GetAsync(data, k.Int("guest_id"), ct) : null;
    }

    /// <summary>Prägt einen neuen persönlichen Link; <paramref name="replace"/> löscht die alten. Je Gast bleiben die
    /// neuesten <see cref="MaxKeysPerGuest"/> Links.</summary>
    public static async Task<string> MintAsync(IPluginData data, long guestId, bool replace, CancellationToken ct = default)
    {
        var keys = data.Table(TKeys);
        // With replace every earlier link of the guest stops working before the new one exists.
        if (replace) await keys.DeleteWhereAsync(DataQuery.Everything.Eq("guest_id", guestId), ct);
        var token = NewToken();
        await keys.InsertAsync(new Dictionary<string, object?> { ["guest_id"] = guestId, ["hash"] = Hash(token), ["created"] = DateTime.UtcNow }, ct);
        // After the insert the guest's keys are sorted by id descending and all beyond the first
        // twelve are deleted, e.g. twelve old keys plus the new one leave the lowest id removed.
        foreach (var old in (await keys.QueryAsync(DataQuery.Everything.Eq("guest_id", guestId), ct))
                 .OrderByDescending(k => k.Id).Skip(MaxKeysPerGuest))
            await keys.DeleteAsync(old.Id, ct);
        // The raw token leaves here only once; the table holds just its hash, so it cannot be
        // recovered later.
        return token;
    }

    /// <summary>
    /// On rejection Error carries the localized message and Link is null; on success Error is null.
    /// </summary>
    public sealed record Saved(GuestLink? Link, string? Error);

    public static async Task<Saved> SaveAsync(IPluginContext ctx, long id, IReadOnlyDictionary<string, string> values,
                                              CancellationToken ct, string source = "", string reference = "", bool? checkin = null)
    {
        // A key missing from values keeps the guest's current value, so callers can send only the
        // fields that change.
        string Has(string k, string current) => values.TryGetValue(k, out var v) ? v : current;
        var table = ctx.Data.Table(TGuests);
        var existing = id > 0 ? await GetAsync(ctx.Data, id, ct) : null;
        // A positive id must name an existing guest; id 0 means insert.
        if (id > 0 && existing is null) return new Saved(null, ctx.T("guestguide.err.noGuest"));
        var name = FirstName(Has("first_name", existing?.FirstName ?? ""));
        if (name.Length == 0) return new Saved(null, ctx.T("guestguide.err.guestName"));
        // NumberStyles.None refuses signs and whitespace, so "-3" falls back to 0, which then has
        // to pass the unit lookup below.
        var unitId = long.TryParse(Has("unit_id", existing is null ? "0" : GuideText.I(existing.UnitId)), NumberStyles.None, CultureInfo.InvariantCulture, out var u) ? u : 0;
        // A null result from GuideStore.UnitAsync rejects the save.
        if (await new GuideStore(ctx.Data).UnitAsync(unitId, ct) is null) return new Saved(null, ctx.T("guestguide.err.guestUnit"));
        var arrival = Day(Has("arrival", existing is null ? "" : DayText(existing.Arrival)));
        var departure = Day(Has("departure", existing is null ? "" : DayText(existing.Departure)));
        // Departure must be after arrival and at most MaxNights later, e.g. arrival day D with
        // departure D+121 is rejected, and both dates must be plausible relative to today.
        if (arrival is null || departure is null || departure <= arrival
         || departure.Value.DayNumber - arrival.Value.DayNumber > MaxNights
         || !Plausible(arrival.Value, Today) || !Plausible(departure.Value, Today))
            return new Saved(null, ctx.T("guestguide.err.guestDates", MaxNights));
        var locale = Has("locale", existing?.Locale ?? "").Trim();
        // A locale the site does not offer is replaced by the site's default.
        if (!ctx.Site.Locales.Contains(locale)) locale = GuideView.DefaultLocale(ctx);
        var cols = new Dictionary<string, object?>
        {
            ["first_name"] = name, ["unit_id"] = unitId,
            ["arrival"] = DayText(arrival.Value), ["departure"] = DayText(departure.Value), ["locale"] = locale,
        };
        // The check-in switch is written only when the caller passes it; otherwise an update
        // leaves it unchanged.
        if (checkin is not null) cols["checkin"] = checkin.Value ? 1L : 0L;
        // Source, reference, creation time and the revoked flag are set only on insert; later
        // saves never change them.
        if (existing is null)
        {
            cols["source"] = GuideText.Line(source, 40);
            cols["ref"] = GuideText.Line(reference, 80);
            cols["created"] = DateTime.UtcNow;
            cols["revoked"] = 0L;
            // TryAdd keeps an explicitly passed check-in value and defaults new guests to off.
            cols.TryAdd("checkin", 0L);
            var newId = await table.InsertAsync(cols, ct);
            return new Saved(await GetAsync(ctx.Data, newId, ct), null);
        }
        // The row is read back after the write so the caller gets the stored values.
        await table.UpdateAsync(existing.Id, cols, ct);
        return new Saved(await GetAsync(ctx.Data, existing.Id, ct), null);
    }

    /// <summary>Widerruft, ohne zu löschen.</summary>
    public static Task SetRevokedAsync(IPluginData data, long id, bool revoked, CancellationToken ct = default)
        => data.Table(TGuests).UpdateAsync(id, new Dictionary<string, object?> { ["revoked"] = revoked ? 1L : 0L }, ct);

    public static async Task DeleteAsync(IPluginData data, long id, CancellationToken ct = default)
    {
        // Keys are removed first, so the guest's links stop resolving even if the guest delete
        // then fails.
        await data.Table(TKeys).DeleteWhereAsync(DataQuery.Everything.Eq("guest_id", id), ct);
        await data.Table(TGuests).DeleteAsync(id, ct);
    }

    /// <summary>Speichert die vom Gast angegebene Ankunftszeit samt Zeitpunkt der Angabe.</summary>
    public static Task SetArrivalTimeAsync(IPluginData data, long id, string time, CancellationToken ct = default)
        => data.Table(TGuests).UpdateAsync(id, new Dictionary<string, object?>
        {
            ["arrival_time"] = time, ["arrival_time_at"] = DateTime.UtcNow,
        }, ct);

    /// <summary>Entfernt die Gäste ab <see cref="DeleteFrom"/> und alle Schlüssel, die keinem Gast mehr gehören.</summary>
    public static async Task<int> PurgeAsync(IPluginContext ctx, CancellationToken ct)
    {
        // Today and the span are taken once, so every guest in this run is judged against the same
        // day.
        var today = Today;
        var days = Days(ctx);
        var gone = 0;
        foreach (var g in await AllAsync(ctx.Data, ct))
        {
            // Each guest is deleted in its own try, so one failure is logged and the rest still
            // run; cancellation is not caught.
            try
            {
                // With span 14 and departure day D, the guest is deleted from D+15 on, the day
                // after the link stops being valid.
                if (today >= DeleteFrom(g, days))
                {
                    await DeleteAsync(ctx.Data, g.Id, ct);
                    gone++;
                }
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                ctx.Log("Gästelink " + g.Id + " nicht gelöscht: " + e.Message);
            }
        }
        // Guests are read again after deleting, so keys of guests removed here or earlier are both
        // treated as orphaned.
        var ids = (await AllAsync(ctx.Data, ct)).Select(g => g.Id).ToHashSet();
        foreach (var k in await ctx.Data.Table(TKeys).QueryAsync(DataQuery.Everything, ct))
        {
            if (!ids.Contains(k.Int("guest_id"))) await ctx.Data.Table(TKeys).DeleteAsync(k.Id, ct);
        }
        // Counts deleted guests only, not removed keys.
        return gone;
    }

    /// <summary>Der Pfad des Links innerhalb der Site.</summary>
    public static string LocalPath(IPluginContext ctx, string token, string locale)
        => GuidePublic.Url(ctx, Segment + "/" + token, null, locale);

    /// <summary>Die ausgegebene Adresse: unter der eingestellten externen https-Adresse, sonst unter dem Ursprung der Site.</summary>
    public static string Url(IPluginContext ctx, string token, string locale)
        => GuidePrint.GuestBase(ctx, locale) + "/" + Segment + "/" + token;

    /// <summary>
    /// The localized template receives first name as {0}, unit name as {1} and address as {2}.
    /// </summary>
    public static string Message(GuestLink g, string unitName, string url) => string.Format(
        CultureInfo.InvariantCulture, GuideStrings.Text(g.Locale, "guestguide.guest.message"),
        g.FirstName, unitName, url);

    /// <summary>
    /// The whole message is percent-encoded into the text parameter of the share address.
    /// </summary>
    public static string WhatsappShare(string message) => "https://wa.me/?text=" + Uri.EscapeDataString(message);

    /// <summary>Beantwortet «lodging.guide_link»: ordnet die Einheit zu, legt den Gast zum Beleg an oder gleicht ihn ab
    /// und prägt einen persönlichen Link.</summary>
    public static async Task<JsonNode?> LinkEventAsync(IPluginContext ctx, JsonNode? payload, CancellationToken ct)
    {
        if (payload is not JsonObject p) return null;
        // Non-string or missing values read as empty text; B is true only for an actual JSON
        // boolean true.
        string Str(string k, int max) => GuideText.Line(p[k] is JsonValue v && v.TryGetValue<string>(out var s) ? s : "", max);
        bool B(string k) => p[k] is JsonValue v && v.TryGetValue<bool>(out var b) && b;

        // Source and unit are both passed through GuideText.Slug before the unit lookup.
        var source = GuideText.Slug(Str("source", 40));
        var unitKey = GuideText.Slug(Str("unit", 80));
        if (unitKey.Length == 0) return null;      // ohne Einheit kein Gast, kein Link
        var unit = await UnitForAsync(ctx, source, unitKey, ct);
        if (unit is null) return null;
        var reference = Str("ref", 80);
        // References shorter than three characters are never looked up, so they cannot match an
        // existing guest.
        var existing = reference.Length < 3 ? null
            : (await ctx.Data.Table(TGuests).QueryAsync(DataQuery.Everything.Eq("ref", reference), ct))
              .Select(Of).FirstOrDefault();
        // A revoked guest gets no answer at all, not even the availability reply below.
        if (existing is not null && existing.Revoked) return null;
        if (!B("mint"))
            return new JsonObject { ["available"] = true };   // ohne «mint» nur melden, dass es den Link gibt
        if (reference.Length < 3) return null;               // Prägung braucht einen Beleg
        var cols = new Dictionary<string, string>
        {
            ["first_name"] = Str("name", 120), ["unit_id"] = GuideText.I(unit.Id),
            ["arrival"] = Str("arrival", 10), ["departure"] = Str("departure", 10), ["locale"] = Str("locale", 10),
        };
        // An update with an unusable name drops the field, so SaveAsync keeps the stored name
        // instead of failing.
        if (existing is not null && FirstName(cols["first_name"]).Length == 0) cols.Remove("first_name");
        // B always yields a bool here, so the check-in switch is written on every call, off when
        // the payload lacks it.
        var saved = await SaveAsync(ctx, existing?.Id ?? 0, cols, ct, source, reference, B("checkin"));
        // A failed save or a link already past its span gives null, so no token is minted for it.
        if (saved.Link is not { } g || !Valid(g, Today, Days(ctx))) return null;
        // replace is false, so links sent earlier for the same booking keep working within the
        // per-guest limit.
        var token = await MintAsync(ctx.Data, g.Id, false, ct);
        return new JsonObject
        {
            ["url"] = Url(ctx, token, g.Locale),
            ["path"] = LocalPath(ctx, token, g.Locale),
            ["expires"] = DayText(Plus(g.Departure, Days(ctx))),
        };
    }

    /// <summary>Aktive Einheit zum Schlüssel: mit <paramref name="source"/> zuerst am Quellschlüssel; hat die Quelle
    /// eigene Einheiten, aber keine passende, gibt es keine; sonst am Slug.</summary>
    private static async Task<Unit?> UnitForAsync(IPluginContext ctx, string source, string unitKey, CancellationToken ct)
    {
        // Only active units are considered.
        if (unitKey.Length == 0) return null;
        var active = (await new GuideStore(ctx.Data).UnitsAsync(ct)).Where(u => u.Active).ToList();
        // A source's own units carry Source in the form "source:key" and win over slugs.
        if (source.Length > 0 && active.FirstOrDefault(u => u.Source == source + ":" + unitKey) is { } own) return own;
        // Once a source has any units of its own, a key it does not know gives null even if some
        // unit has that slug.
        if (source.Length > 0 && active.Any(u => u.Source.StartsWith(source + ":", StringComparison.Ordinal))) return null;
        return active.FirstOrDefault(u => u.Slug == unitKey);
    }

    /// <summary>Gleicht einen aus der Buchung stammenden Gast mit seinem Aufenthalt ab: Anreise, Abreise und Einheit;
    /// <c>null</c>, wenn der Aufenthalt nicht mehr bestätigt ist.</summary>
    public static async Task<GuestLink?> FollowStayAsync(IPluginContext ctx, GuestLink g, CancellationToken ct)
    {
        // Guests not from a booking are returned unchanged without asking.
        if (!g.FromBooking) return g;
        // The first answer that is a JSON object decides; other answers are skipped.
        foreach (var node in await ctx.Events.CollectAsync(StayEvent, new JsonObject { ["ref"] = g.Ref }, ct))
        {
            if (node is not JsonObject o) continue;
            string Str(string k, int max) => GuideText.Line(o[k] is JsonValue v && v.TryGetValue<string>(out var s) ? s : "", max);
            // Any status other than "confirmed", including a missing one, returns null to mark the
            // stay as gone.
            if (Str("status", 20) != "confirmed") return null;   // nicht mehr bestätigt
            var values = new Dictionary<string, string>();
            if (Day(Str("arrival", 10)) is { } a && a != g.Arrival) values["arrival"] = DayText(a);
            if (Day(Str("departure", 10)) is { } d && d != g.Departure) values["departure"] = DayText(d);
            // An unknown unit leaves the guest's unit unchanged rather than failing.
            if (await UnitForAsync(ctx, GuideText.Slug(Str("source", 40)), GuideText.Slug(Str("unit", 80)), ct) is { } u
                && u.Id != g.UnitId) values["unit_id"] = GuideText.I(u.Id);
            // Only changed fields are saved; if SaveAsync rejects them, the unchanged guest is
            // returned.
            return values.Count == 0 ? g : (await SaveAsync(ctx, g.Id, values, ct)).Link ?? g;
        }
        return g;   // kein Ereignis: unverändert
    }

    /// <summary>Fragt den Self-Check-in zum Beleg ab; <paramref name="mint"/> wird an die Buchung weitergegeben.</summary>
    public static async Task<(bool Available, bool Done, string Path)> CheckinAsync(IPluginContext ctx, GuestLink g, bool mint, CancellationToken ct)
    {
        // Without the check-in switch or a reference no event is sent.
        if (!g.Checkin || g.Ref.Length == 0) return (false, false, "");
        foreach (var res in await ctx.Events.CollectAsync(CheckinEvent, new JsonObject { ["ref"] = g.Ref, ["mint"] = mint }, ct))
        {
            if (res is not JsonObject o) continue;
            // A path is kept only if it starts with a single slash, i.e. a site-relative path;
            // anything else becomes empty.
            string P(string p) => o[p] is JsonValue pv && pv.TryGetValue<string>(out var s) && s.StartsWith('/') && !s.StartsWith("//", StringComparison.Ordinal) ? s : "";
            bool B(string k) => o[k] is JsonValue v && v.TryGetValue<bool>(out var b) && b;
            return (B("available"), B("done"), P("path"));
        }
        // No object answer means check-in is reported as neither available nor done.
        return (false, false, "");
    }
}
