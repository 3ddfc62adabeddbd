/*
 * Gathers what a guide page shows in one load and answers which sections, entries and host contact
 * apply to a given apartment. LoadAsync keeps only active units, sections and entries, localizes
 * them through GuideTexts unless the visitor uses the site default, and resolves the guest cookie
 * to a current stay. The filters share one rule: with no unit, only items with an empty unit list
 * count; with a unit, AppliesTo decides.
 */
namespace NorreRo.Plugin.GuestGuide;

/// <summary>Everything the pages need in one pass: the units, the sections with their entries, and the language that applies.</summary>
public sealed class GuideView
{
    public required IReadOnlyList<Unit> Units { get; init; }
    public required IReadOnlyList<Section> Sections { get; init; }
    public required IReadOnlyList<Entry> Entries { get; init; }
    public required string Locale { get; init; }
    /// <summary>The signed-in guest, or null.</summary>
    public GuestLink? Guest { get; init; }

    public static async Task<GuideView> LoadAsync(IPluginContext ctx, CancellationToken ct)
    {
        var store = new GuideStore(ctx.Data);
        var locale = ctx.Locale;
        // In the default locale no translations are fetched, and GuideTexts.None is used in their
        // place.
        var texts = locale == DefaultLocale(ctx) ? GuideTexts.None : await store.TextsAsync(locale, ct);
        return new GuideView
        {
            Locale = locale,
            Units = (await store.UnitsAsync(ct)).Where(u => u.Active).Select(u => texts.For(u, locale)).ToList(),
            Sections = (await store.SectionsAsync(ct)).Where(s => s.Active).Select(s => texts.For(s, locale)).ToList(),
            Entries = (await store.AllEntriesAsync(ct)).Where(e => e.Active).Select(e => texts.For(e, locale)).ToList(),
            Guest = await GuestAsync(ctx, ct),
        };
    }

    /// <summary>Only a well-formed token from an unblocked request is looked up. A valid link is then followed to its current stay.</summary>
    private static async Task<GuestLink?> GuestAsync(IPluginContext ctx, CancellationToken ct)
    {
        var raw = ctx.Request.Cookie(GuideGuests.Cookie);
        // The token's shape and the block check are tested before any data lookup, so a malformed
        // cookie or a blocked request never reaches the store.
        if (!GuideGuests.LooksLikeToken(raw) || GuideAccess.Blocked(ctx)) return null;
        var link = await GuideGuests.FindAsync(ctx.Data, raw!, ct);
        var today = GuideGuests.Today;
        // The link must be valid for today within the configured day window and have its secrets
        // open; any failed check means no guest.
        if (link is null || !GuideGuests.Valid(link, today, GuideGuests.Days(ctx)) || !GuideGuests.SecretsOpen(link, today)) return null;
        var current = await GuideGuests.FollowStayAsync(ctx, link, ct);
        // The stay the link leads to is checked again on its own, so an open link is not enough if
        // that stay's secrets are closed.
        return current is not null && GuideGuests.SecretsOpen(current, today) ? current : null;
    }

    /// <summary>Falls back to the first configured locale on a core that predates <c>DefaultCulture</c>.</summary>
    public static string DefaultLocale(IPluginContext ctx)
    {
        // Without DefaultCulture the first configured locale is used, and "de" only when no
        // locales are set.
        try { return DefaultCultureCall(ctx); } catch (MissingMethodException) { return ctx.Site.Locales.Count > 0 ? ctx.Site.Locales[0] : "de"; }
    }

    /// <summary>
    /// The runtime raises MissingMethodException when it compiles a method that refers to a missing
    /// member, so the call stands in its own method to fail inside DefaultLocale's try.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static string DefaultCultureCall(IPluginContext ctx) => ctx.Site.DefaultCulture;

    public IEnumerable<Entry> EntriesOf(Section s, Unit? unit)
        => Entries.Where(e => e.SectionId == s.Id && (unit is null ? e.Units.Count == 0 : e.AppliesTo(unit.Id)));

    public IReadOnlyList<Section> Visible(Unit? unit)
        => Sections.Where(s => (unit is null ? s.Units.Count == 0 : s.AppliesTo(unit.Id)) && HasContent(s, unit)).ToList();

    /// <summary>
    /// Non-blank intro or body text is enough for any kind; otherwise each kind needs its own
    /// fields or entries, and "apartment" needs only a unit.
    /// </summary>
    public bool HasContent(Section s, Unit? unit) => s.Intro.Trim().Length > 0 || s.Body.Trim().Length > 0 || s.Kind switch
    {
        "arrival" => s.Get("address").Length > 0 || EntriesOf(s, unit).Any() || unit?.Access is { Length: > 0 },
        "apartment" => unit is not null,
        "help" => s.Get("host_phone").Length > 0 || s.Get("host_whatsapp").Length > 0 || EntriesOf(s, unit).Any(),
        "closing" => s.Get("book_url").Length > 0 || s.Get("code").Length > 0 || EntriesOf(s, unit).Any(),
        _ => EntriesOf(s, unit).Any(),
    };

    /// <summary>The person the guest reaches, restricted to the unit when the help section is apartment-specific; otherwise a shared one. Empty when nothing is filled in.</summary>
    public (string Phone, string Whatsapp, string Name) Host(Unit? unit)
    {
        // Sections are taken in list order, and the first help section with a phone or WhatsApp
        // number wins, along with its name.
        foreach (var s in Sections.Where(s => s.Kind == "help" && (unit is null ? s.Units.Count == 0 : s.AppliesTo(unit.Id))))
            if (s.Get("host_phone").Length > 0 || s.Get("host_whatsapp").Length > 0)
                return (s.Get("host_phone"), s.Get("host_whatsapp"), s.Get("host_name"));
        return ("", "", "");
    }
}
