/*
 * Builds the HTML of the public guide. It covers the personal guest page reached by token, the
 * house or apartment home with its tiles, each section's body, and the small cards, buttons and
 * lists those pages share. GuestAsync and GuestCheckinAsync resolve the token through
 * GuestOfAsync, which answers a blocked visitor, an unknown token or an invalid stay with the same
 * 404 page from Gone. Every page is assembled as strings in StringBuilders, with host-written
 * values going through GuideText.H or GuideText.Render. Each page then ends in Page, which adds
 * the styles, the script, the language alternates and the no-cache and no-index headers. Calls
 * into ctx.Site that a host may lack are caught, so the page still renders without logos,
 * thumbnails, focus points or a bare layout.
 */
using System.Text;

namespace NorreRo.Plugin.GuestGuide;

public static partial class GuidePublic
{
  /// <summary>
  /// Styles for the guest page only. Page appends them after Css, so they can use its --gg-*
  /// variables. A finished step's number turns green through .gg-step.is-done, and the time input
  /// and flash messages get their look here.
  /// </summary>
  public const string GuestCss = """
.gg-hero-guest .gg-lead .ti{vertical-align:-2px}
.gg-countdown{margin:10px 0 0;display:inline-block;background:rgba(255,255,255,.18);border-radius:999px;padding:5px 12px;font-weight:700;font-size:.9rem}
.gg-steps{list-style:none;margin:0;padding:0;display:flex;flex-direction:column;gap:12px;counter-reset:none}
.gg-step{display:flex;gap:14px;align-items:flex-start;background:var(--gg-bg);border:1px solid var(--gg-line);border-radius:var(--gg-r);padding:16px}
.gg-step-n{flex:none;width:34px;height:34px;border-radius:999px;display:grid;place-items:center;font-weight:800;background:var(--gg-accent);color:var(--gg-on-accent)}
.gg-step.is-done .gg-step-n{background:#15803d;color:#fff}
.gg-step-body{flex:1;min-width:0;display:flex;flex-direction:column;gap:8px}
.gg-step-body h2{display:flex;align-items:center;gap:8px}.gg-step-body h2 .ti{color:var(--gg-accent)}
.gg-step-body h3{margin:6px 0 0;font-size:1rem;font-family:var(--gg-head)}
.gg-step-body p{margin:0}.gg-when{font-weight:600}.gg-when .ti{color:var(--gg-accent)}
.gg-step .gg-card,.gg-step .gg-quick{border-color:var(--gg-line)}
.gg-form{display:flex;flex-wrap:wrap;align-items:center;gap:8px}
.gg-form label{font-weight:600;font-size:.9rem}
.gg-form input[type=time]{font:inherit;font-size:1.05rem;padding:8px 10px;border:1px solid var(--gg-line);border-radius:12px;background:var(--gg-bg);color:var(--gg-ink);min-height:42px}
.gg-ok{color:#15803d;font-weight:600}.gg-err{color:#b91c1c;font-weight:600}.gg-told{font-weight:600}
.gg-secret-in{background:var(--gg-soft);border-radius:12px;padding:10px 12px}
.gg-tiles-small .gg-tile{min-height:92px;padding:12px;gap:10px}.gg-tiles-small .gg-tile-icon .ti{font-size:22px;padding:8px}
.gg-gone h1{font-size:1.3rem;margin-bottom:6px}
""";

  /// <summary>The guest's own page: the steps they are walked through, in the
  /// order they happen: getting there, saying when, checking in, keys, the
  /// stay, checking out. Each one shows as done once its time has passed or it
  /// has been ticked, so the page reads as a plan rather than a menu.</summary>
  static async Task<PluginResult> GuestAsync(IPluginContext ctx, CancellationToken ct)
  {
    // The token from the route is used for three things: the lookup, the page's own path and the
    // guest cookie set at the end.
    var token = ctx.Request.R("token");
    // A null guest always comes with a deny result (the Gone page), which is returned unchanged.
    var (g, deny) = await GuestOfAsync(ctx, token, ct);
    if (g is null) return deny!;

    // The guest link names a unit by id. If that apartment is no longer in the guide, the guest
    // sees the same 404 as for a bad token.
    var view = await GuideView.LoadAsync(ctx, ct);
    var unit = view.Units.FirstOrDefault(u => u.Id == g.UnitId);
    if (unit is null) return Gone(ctx);
    var today = GuideGuests.Today;
    // The page's own local path. Redirects after a post and the check-in link are built on it, so
    // the guest stays on their token URL in their language.
    var self = GuideGuests.LocalPath(ctx, token, ctx.Locale);

    // Posts redirect back to the page, so a reload never resends the form. Only "arrival" is acted
    // on, and only up to and including the arrival day. Any other action, or an arrival time sent
    // after that day, falls through to a plain redirect with no message.
    if (ctx.Request.IsPost)
    {
      if (ctx.Request.Action == "arrival" && today <= g.Arrival)
      {
        var time = GuideGuests.Time(ctx.Request.F("time"));
        // An input GuideGuests.Time cannot read comes back as null and is reported through ?t=bad
        // instead of being stored.
        if (time is null) return PluginResult.Redirect(self + "?t=bad");
        await GuideGuests.SetArrivalTimeAsync(ctx.Data, g.Id, time, ct);
        return PluginResult.Redirect(self + "?t=ok");
      }
      return PluginResult.Redirect(self);
    }

    // Whether the secrets are open is decided once for the stay. If they are not, Unlocked gets
    // null instead of the guest, and the guest cookie at the end is not set either.
    var open = GuideGuests.SecretsOpen(g, today);
    var unlocked = GuideAccess.Unlocked(ctx, unit, open ? g : null);

    // A secret that is still locked says from which day it opens: the day
    // before arrival.
    var lockedText = $"""<p class="gg-locked"><i class="ti ti-lock" aria-hidden="true"></i> {GuideText.H(ctx.T("guestguide.guest.secretFrom", GuideGuests.Shown(GuideGuests.Plus(g.Arrival, -1), ctx.Locale)))}</p>""";

    // The plan, in the order it happens.
    var steps = new List<(string Icon, string Title, string Text, bool Done)>();

    var arrival = view.Visible(unit).FirstOrDefault(s => s.Kind == "arrival");
    var travel = new StringBuilder();
    // Host text that is only whitespace counts as empty, so a blank field adds nothing to the
    // travel step.
    if (unit.ObTravel.Trim().Length > 0)
      travel.Append($"""<div class="gg-text">{GuideText.Render(unit.ObTravel)}</div>""");
    if (arrival is not null && arrival.Get("address").Length > 0)
    {
      var address = arrival.Get("address");
      // The address keeps its line breaks in the copy value only as spaces, and on screen as ", ".
      // For example, "Main St 1\nTown" is shown as "Main St 1, Town" and copied as "Main St 1
      // Town". The route button falls back to the address when the section has no map URL of its
      // own.
      travel.Append($"""<p class="gg-addr"><i class="ti ti-map-pin" aria-hidden="true"></i> {GuideText.H(address).Replace("\n", ", ")}</p><span class="gg-btns">{Button(GuideText.MapUrl(arrival.Get("map_url"), address), "ti-route", ctx.T("guestguide.pub.route"), external: true, primary: true)}{CopyButton(ctx, address.Replace('\n', ' '), ctx.T("guestguide.pub.copyAddress"))}</span>""");
    }
    if (unit.CheckIn.Length > 0)
      travel.Append($"""<p class="gg-when"><i class="ti ti-clock" aria-hidden="true"></i> {GuideText.H(ctx.T("guestguide.guest.checkInFrom", unit.CheckIn))}</p>""");
    if (arrival is not null)
      travel.Append(InfoBlocks(view.EntriesOf(arrival, unit).ToList()));
    if (travel.Length > 0)
      steps.Add(("ti-car", ctx.T("guestguide.guest.step.travel"), travel.ToString(), Done: today > g.Arrival));

    // The arrival-time step appears while arrival is still ahead or today. After that it stays
    // only if a time was given, as a record of what the guest said.
    if (today <= g.Arrival || g.ArrivalTime.Length > 0)
    {
      var when = new StringBuilder();

      // The flash comes from the ?t= value set by the post redirect above: "ok" thanks the guest
      // and "bad" asks again.
      var flash = ctx.Request.Q("t");
      if (flash == "ok")
        when.Append($"""<p class="gg-ok"><i class="ti ti-check" aria-hidden="true"></i> {GuideText.H(ctx.T("guestguide.guest.thanks"))}</p>""");
      if (flash == "bad")
        when.Append($"""<p class="gg-err">{GuideText.H(ctx.T("guestguide.guest.badTime"))}</p>""");

      if (g.ArrivalTime.Length > 0)
        when.Append($"""<p class="gg-told">{GuideText.H(ctx.T("guestguide.guest.told", g.ArrivalTime))}</p>""");
      else
        when.Append($"<p>{GuideText.H(ctx.T("guestguide.guest.arrivalTimeText"))}</p>");

      if (today <= g.Arrival)
      {
        // The form is prefilled with the time already given, or 16:00 when none was. step="900" is
        // in seconds per the HTML time input, so the picker moves in quarter hours. The button
        // reads "change" or "tell" to match.
        when.Append($"""
          <form method="post" class="gg-form">{ctx.Antiforgery}<input type="hidden" name="action" value="arrival">
            <label for="gg-time">{GuideText.H(ctx.T("guestguide.guest.time"))}</label>
            <input id="gg-time" type="time" name="time" required step="900" value="{GuideText.H(g.ArrivalTime.Length > 0 ? g.ArrivalTime : "16:00")}">
            <button type="submit" class="gg-btn gg-btn-primary"><i class="ti ti-send" aria-hidden="true"></i> {GuideText.H(g.ArrivalTime.Length > 0 ? ctx.T("guestguide.guest.change") : ctx.T("guestguide.guest.tell"))}</button>
          </form>
          """);
      }

      // This step is done as soon as any arrival time is stored, whatever the date.
      steps.Add(("ti-clock-hour-4", ctx.T("guestguide.guest.step.arrivalTime"), when.ToString(), Done: g.ArrivalTime.Length > 0));
    }

    // With mint: false, the call only reports whether an online check-in exists for this stay
    // and whether it was finished. Completing it happens in GuestCheckinAsync.
    var (hadCheckin, checkinDone, checkinToken) = await GuideGuests.CheckinAsync(ctx, g, mint: false, ct);
    var keys = new StringBuilder();
    if (unit.ObCheckin.Trim().Length > 0)
      keys.Append($"""<div class="gg-text">{GuideText.Render(unit.ObCheckin)}</div>""");
    // A finished check-in shows a confirmation. An unfinished one shows the explanatory text plus
    // the link to /checkin. Without a check-in, only the host's check-in text (if any) fills the
    // step.
    if (checkinDone)
      keys.Append($"""<p class="gg-ok"><i class="ti ti-circle-check" aria-hidden="true"></i> {GuideText.H(ctx.T("guestguide.guest.checkinDone"))}</p>""");
    else if (hadCheckin)
      keys.Append($"<p>{GuideText.H(ctx.T("guestguide.guest.checkinText"))}</p>");
    // Confirming is a plain link, not a form: out of the CMS session it
    // would otherwise ask for an antiforgery token nobody can send.
    if (hadCheckin && !checkinDone)
      keys.Append($"""<span class="gg-btns">{Button(self + "/checkin", "ti-id", ctx.T("guestguide.guest.checkinNow"), external: false, primary: true)}</span>""");
    if (keys.Length > 0)
      steps.Add(("ti-id-badge-2", ctx.T("guestguide.guest.step.checkin"), keys.ToString(), Done: checkinDone));

    // The keys step exists when the host wrote key instructions or an access secret. The secret
    // itself shows only when unlocked; otherwise the dated lockedText shows in its place.
    if (unit.ObKeys.Trim().Length > 0 || unit.Access.Trim().Length > 0)
    {
      var access = new StringBuilder();
      if (unit.ObKeys.Trim().Length > 0)
        access.Append($"""<div class="gg-text">{GuideText.Render(unit.ObKeys)}</div>""");
      if (unit.Access.Trim().Length > 0)
      {
        access.Append($"""<div class="gg-secret-in"><small>{GuideText.H(ctx.T("guestguide.pub.access"))}</small>{(unlocked ? $"<div class=\"gg-text\">{GuideText.Render(unit.Access)}</div>" : lockedText)}</div>""");
      }
      steps.Add(("ti-key", ctx.T("guestguide.guest.step.keys"), access.ToString(), Done: today > g.Arrival));
    }
    // The stay step gathers the full wifi card (with the dated lock text), the house rules inline,
    // and tiles to the rest of the guide.
    var stay = new StringBuilder();
    if (unit.WifiName.Length > 0 || unit.WifiPass.Length > 0)
      stay.Append(WifiCard(ctx, unit, unlocked, compact: false, locked: lockedText));

    var rules = view.Visible(unit).FirstOrDefault(s => s.Kind == "rules");
    if (rules is not null)
      stay.Append($"<h3>{GuideText.H(TitleOf(ctx, rules))}</h3>{SectionContent(ctx, view, rules, unit, unlocked)}");

    // Rules and closing are already shown inline in this page's stay and departure steps, so they
    // are left out of the tiles to avoid listing them twice.
    var more = view.Visible(unit).Where(s => s.Kind is not ("rules" or "closing")).ToList();
    if (more.Count > 0)
    {
      stay.Append($"""<h3>{GuideText.H(ctx.T("guestguide.guest.allGuide"))}</h3><nav class="gg-tiles gg-tiles-small" aria-label="{GuideText.H(ctx.T("guestguide.pub.sections"))}">""");
      // Tiles link to the ordinary unit section pages, which check access on their own when
      // opened.
      foreach (var s in more)
        stay.Append($"""<a class="gg-tile gg-tile-{s.Kind}" href="{GuideText.H(Url(ctx, unit.Slug, s.Slug))}"><span class="gg-tile-icon"><i class="ti {GuideText.H(s.ShownIcon)}" aria-hidden="true"></i></span><span class="gg-tile-title">{GuideText.H(TitleOf(ctx, s))}</span></a>""");
      stay.Append("</nav>");
    }
    if (stay.Length > 0)
      steps.Add(("ti-home-heart", ctx.T("guestguide.guest.step.stay"), stay.ToString(), Done: today > g.Departure));

    var leaving = new StringBuilder();
    if (unit.CheckOut.Length > 0)
      leaving.Append($"""<p class="gg-when"><i class="ti ti-clock" aria-hidden="true"></i> {GuideText.H(ctx.T("guestguide.guest.checkOutUntil", unit.CheckOut))}</p>""");
    if (unit.CheckoutNotes.Trim().Length > 0)
      leaving.Append($"""<div class="gg-text">{GuideText.Render(unit.CheckoutNotes)}</div>""");
    // The closing section's review links and re-booking offer are placed last, inside the
    // departure step.
    var closing = view.Visible(unit).FirstOrDefault(s => s.Kind == "closing");
    if (closing is not null)
      leaving.Append(SectionContent(ctx, view, closing, unit, unlocked));
    if (leaving.Length > 0)
      steps.Add(("ti-door-exit", ctx.T("guestguide.guest.step.departure"), leaving.ToString(), Done: today > g.Departure));

    // The photo class is added only when GuideText.SafeImage accepts the image, the same test that
    // decides below whether a background is written.
    var hero = new StringBuilder("<header class=\"gg-hero gg-hero-guest" + (unit.Image.Length > 0 && GuideText.SafeImage(unit.Image).Length > 0 ? " gg-hero-img" : "") + "\"");
    var heroUrl = GuideText.SafeImage(unit.Image);
    if (heroUrl is { Length: > 0 })
    {
      var at = Focus(ctx, heroUrl);
      // The image URL is first sized to 1200 through ImageUrl and then wrapped by CssUrl and H.
      // The focus point becomes background-position only when the host returned one.
      hero.Append($""" style="background-image:url('{GuideText.H(GuideText.CssUrl(ImageUrl(ctx, heroUrl, 1200)))}')""" + (at is null ? "" : ";background-position:" + GuideText.H(at)) + '"');
    }
    hero.Append("><div class=\"gg-hero-in\">");
    // A logo is shown only in app mode, where no site layout surrounds the page to carry it.
    if (AsApp(ctx))
    {
      var l = Logo(ctx);
      if (l is { Length: > 0 })
        hero.Append($"""<img class="gg-hero-logo" src="{GuideText.H(l)}" alt="{GuideText.H(ctx.Site.Name)}">""");
    }
    hero.Append($"""<p class="gg-kicker">{GuideText.H(unit.Name)}</p><h1>{GuideText.H(ctx.T("guestguide.guest.hello", g.FirstName))}</h1>""" +
      $"""<p class="gg-lead"><i class="ti ti-calendar" aria-hidden="true"></i> {GuideText.H(GuideGuests.Shown(g.Arrival, ctx.Locale))} – {GuideText.H(GuideGuests.Shown(g.Departure, ctx.Locale))}</p>""" +
      $"""<p class="gg-countdown">{GuideText.H(Countdown(ctx, g, today))}</p></div></header>""");

    var plan = new StringBuilder($"""<ol class="gg-steps" aria-label="{GuideText.H(ctx.T("guestguide.guest.steps"))}">""");
    // Step numbers are positions in the list, counted from 1: without a travel step, the
    // arrival-time step is numbered 1. A done step shows a check mark in place of its number.
    for (var i = 0; i < steps.Count; i++)
    {
      var (icon, title, text, done) = steps[i];
      plan.Append($"""<li class="gg-step{(done ? " is-done" : "")}"><span class="gg-step-n" aria-hidden="true">{(done ? """<i class="ti ti-check"></i>""" : GuideText.I(i + 1))}</span><div class="gg-step-body"><h2><i class="ti {icon}" aria-hidden="true"></i> {GuideText.H(title)}</h2>{text}</div></li>""");
    }
    plan.Append("</ol>");

    var (phone, whatsapp, host) = view.Host(unit);
    var quick = new StringBuilder();
    // The host card appears when either a phone link or a WhatsApp link can be built. WhatsApp
    // falls back to the phone number when no WhatsApp number is set, and each button is left out
    // if its own link comes back empty.
    if (GuideText.TelUrl(phone).Length > 0 || GuideText.WhatsappUrl(whatsapp.Length > 0 ? whatsapp : phone).Length > 0)
      quick.Append($"""<div class="gg-quick gg-host"><i class="ti ti-user-heart" aria-hidden="true"></i><div><small>{GuideText.H(ctx.T("guestguide.pub.yourHost"))}</small>{(host.Length > 0 ? $"<b class=\"gg-host-name\">{GuideText.H(host)}</b>" : "")}<span class="gg-btns">{(GuideText.TelUrl(phone) is { Length: > 0 } tel ? Button(tel, "ti-phone", ctx.T("guestguide.pub.call"), external: false) : "")}{(GuideText.WhatsappUrl(whatsapp.Length > 0 ? whatsapp : phone) is { Length: > 0 } wa ? Button(wa, "ti-brand-whatsapp", "WhatsApp", external: true) : "")}</span></div></div>""");

    // The language links are built for the "g/" + token path, so switching language keeps the
    // guest on their own page.
    var body = new StringBuilder($"<div class=\"gg gg-guest\">{TopBar(ctx, "", Languages(ctx, GuideGuests.Segment + "/" + token))}{hero}{quick}{plan}</div>");
    // no-referrer keeps the token in this URL from being sent as a Referer to the map, phone and
    // booking sites the page links to.
    var page = Page(ctx, body.ToString(), ctx.T("guestguide.pub.title") + " · " + unit.Name, GuideGuests.Segment + "/" + token, null, referrer: "no-referrer");
    // The cookie lives until the day after departure, counted from today and clamped to 1–30 days.
    // Two days before departure gives 2 + 1 = 3 days. A 45-day stay is capped at 30, and a day
    // already past departure still gets 1.
    return open ? page.WithCookie(GuideGuests.Cookie, token, TimeSpan.FromDays(Math.Clamp(g.Departure.DayNumber - today.DayNumber + 1, 1, 30))) : page;
  }

  /// <summary>
  /// Completes the online check-in through a plain GET link (see the guest page) and redirects to
  /// the address CheckinAsync returns. If it returns none, the redirect goes back to the guest
  /// page.
  /// </summary>
  static async Task<PluginResult> GuestCheckinAsync(IPluginContext ctx, CancellationToken ct)
  {
    var token = ctx.Request.R("token");
    var (g, deny) = await GuestOfAsync(ctx, token, ct);
    if (g is null) return deny!;
    var (_, _, back) = await GuideGuests.CheckinAsync(ctx, g, mint: true, ct);
    // no-store and no-referrer keep this token-bearing redirect out of caches and out of the next
    // site's Referer header.
    return PluginResult.Redirect(back.Length > 0 ? back : GuideGuests.LocalPath(ctx, token, ctx.Locale))
      .WithHeader("Referrer-Policy", "no-referrer")
      .WithHeader("Cache-Control", "no-store");
  }

  /// <summary>
  /// Resolves a token to the guest link that should be shown, or to the Gone page. The checks run
  /// in order: a blocked visitor, then an unknown token, then a stay outside its valid days, then
  /// the followed stay. Each failure gives the same 404, so the response never tells which check
  /// failed.
  /// </summary>
  static async Task<(GuestLink? Guest, PluginResult? Deny)> GuestOfAsync(IPluginContext ctx, string token, CancellationToken ct)
  {
    // A blocked visitor is turned away before any lookup, so their tries reach neither the data
    // nor CountWrong.
    if (GuideAccess.Blocked(ctx)) return (null, Gone(ctx));
    var g = await GuideGuests.FindAsync(ctx.Data, token, ct);
    if (g is null)
    {
      // Only an unknown token is counted. A known token that has merely expired is not.
      GuideAccess.CountWrong(ctx);
      return (null, Gone(ctx));
    }
    if (!GuideGuests.Valid(g, GuideGuests.Today, GuideGuests.Days(ctx))) return (null, Gone(ctx));
    // A stay replaced since the mail went out: follow it now, so one email
    // shows the next guest's name but still their own wifi and addresses.
    var live = await GuideGuests.FollowStayAsync(ctx, g, ct);
    // The followed stay is checked against the same day window. A replacement that is itself out
    // of date, or missing, ends as Gone.
    return live is not null && GuideGuests.Valid(live, GuideGuests.Today, GuideGuests.Days(ctx))
      ? (live, null)
      : (null, Gone(ctx));
  }

  /// <summary>
  /// The shared dead-end page for a guest link, with a way into the general guide. It is sent with
  /// status 404 and no-referrer.
  /// </summary>
  static PluginResult Gone(IPluginContext ctx)
  {
    var part = $"""<div class="gg gg-gone"><div class="gg-card gg-scan"><i class="ti ti-link-off" aria-hidden="true"></i><div><h1>{GuideText.H(ctx.T("guestguide.guest.goneTitle"))}</h1><p>{GuideText.H(ctx.T("guestguide.guest.goneText"))}</p><span class="gg-btns">{Button(Url(ctx), "ti-book-2", ctx.T("guestguide.guest.goneOpen"), external: false)}</span></div></div></div>""";
    return Page(ctx, part, ctx.T("guestguide.pub.title"), null, null, referrer: "no-referrer").WithStatus(404);
  }

  // Phrased off whole days, because hours worth of "arrives today, 19.7." is
  // exactly the kind of detail nobody wants to read.
  static string Countdown(IPluginContext ctx, GuestLink g, DateOnly today)
  {
    // Whole days between today and arrival. An arrival in 3 days gives 3 and the countdown text, 1
    // gives "tomorrow", 0 gives "today". Negative values fall through to the stay and departure
    // cases.
    var days = g.Arrival.DayNumber - today.DayNumber;
    if (days > 1) return ctx.T("guestguide.guest.countdown", days);
    if (days == 1) return ctx.T("guestguide.guest.tomorrow");
    if (days == 0) return ctx.T("guestguide.guest.today");
    // Between arrival and departure it names the departure date. On the departure day it says it
    // is the last day, and after that the "after" text.
    if (today < g.Departure) return ctx.T("guestguide.guest.during", GuideGuests.Shown(g.Departure, ctx.Locale));
    return today == g.Departure ? ctx.T("guestguide.guest.lastDay") : ctx.T("guestguide.guest.after");
  }

  /// <summary>
  /// Draws the guide's home: for one unit when unit is set, or for the whole house when it is null.
  /// atRoot says whether it sits at /guide itself. listed limits the apartment picker to the units
  /// this visitor may see, and defaults to all units.
  /// </summary>
  static Task<PluginResult> DrawHomeAsync(IPluginContext ctx, GuideView view, Unit? unit, bool atRoot, CancellationToken ct,
    IReadOnlyList<Unit>? listed = null)
  {
    // Tiles on the house-wide home point at the NoUnit path, which SectionAsync reads as "no
    // apartment".
    string Link(Section s) => Url(ctx, unit is null ? NoUnit : unit.Slug, s.Slug);
    listed ??= view.Units;
    // With a single apartment the home at /guide is that apartment's page, which changes the
    // language-link path further down.
    var contextual = view.Units.Count == 1;

    // The door: the photo the visitor came here for, who to talk to, and the
    // things they came to check (time, wifi). Then the sections.
    var unlocked = unit is not null && GuideAccess.Unlocked(ctx, unit, view.Guest);
    var sections = view.Visible(unit);

    // The photo class here checks only that Image is not empty, while the background itself is
    // written only when SafeImage accepts it.
    var hero = new StringBuilder("<header class=\"gg-hero" + (unit?.Image is { Length: > 0 } ? " gg-hero-img" : "") + "\"");
    if (unit is not null)
    {
      var heroUrl = GuideText.SafeImage(unit.Image);
      if (heroUrl is { Length: > 0 })
      {
        var heroAt = Focus(ctx, heroUrl);
        hero.Append($""" style="background-image:url('{GuideText.H(GuideText.CssUrl(ImageUrl(ctx, heroUrl, 1200)))}')""" + (heroAt is null ? "" : ";background-position:" + GuideText.H(heroAt)) + '"');
      }
    }
    var app = AsApp(ctx);
    hero.Append("""><div class="gg-hero-in">""");
    if (app)
    {
      var logo = Logo(ctx);
      if (logo is { Length: > 0 })
        hero.Append($"""<img class="gg-hero-logo" src="{GuideText.H(logo)}" alt="{GuideText.H(ctx.Site.Name)}">""");
    }
    // The kicker is the site name in app mode on a unit page and the welcome text otherwise. The
    // heading falls back from the unit's name to the site name (app mode) or the guide title.
    hero.Append($"""<p class="gg-kicker">{GuideText.H(app && unit is not null ? ctx.Site.Name : ctx.T("guestguide.pub.welcome"))}</p><h1>{GuideText.H(unit?.Name ?? (app ? ctx.Site.Name : ctx.T("guestguide.pub.title")))}</h1>""");
    // A unit without a summary gets no lead line at all. Only the house-wide home gets the generic
    // lead.
    if (unit?.Summary is { Length: > 0 })
      hero.Append($"""<p class="gg-lead">{GuideText.H(unit.Summary)}</p>""");
    else if (unit is null)
      hero.Append($"""<p class="gg-lead">{GuideText.H(ctx.T("guestguide.pub.houseLead"))}</p>""");
    hero.Append("""</div></header>""");

    var quick = new StringBuilder();
    if (unit is not null)
    {
      // On the home the wifi card is compact: it has the same lock rule as elsewhere but no QR
      // code.
      if (unit.WifiName.Length > 0 || unit.WifiPass.Length > 0)
        quick.Append(WifiCard(ctx, unit, unlocked, compact: true));
      if (unit.CheckOut.Length > 0 || unit.CheckIn.Length > 0)
      {
        quick.Append($"""<div class="gg-quick gg-times"><i class="ti ti-clock" aria-hidden="true"></i><div>""");
        if (unit.CheckIn.Length > 0)
          quick.Append($"""<span><small>{GuideText.H(ctx.T("guestguide.pub.checkIn"))}</small><b>{GuideText.H(unit.CheckIn)}</b></span>""");
        if (unit.CheckOut.Length > 0)
          quick.Append($"""<span><small>{GuideText.H(ctx.T("guestguide.pub.checkOut"))}</small><b>{GuideText.H(unit.CheckOut)}</b></span>""");
        quick.Append("</div></div>");
      }
    }
    // view.Host is asked even without a unit, so the house-wide home can still show a host to
    // call.
    var (phone, whatsapp, host) = view.Host(unit);
    if (GuideText.TelUrl(phone).Length > 0 || GuideText.WhatsappUrl(whatsapp.Length > 0 ? whatsapp : phone).Length > 0)
      quick.Append($"""<div class="gg-quick gg-host"><i class="ti ti-user-heart" aria-hidden="true"></i><div><small>{GuideText.H(ctx.T("guestguide.pub.yourHost"))}</small>{(host.Length > 0 ? $"<b class=\"gg-host-name\">{GuideText.H(host)}</b>" : "")}<span class="gg-btns">{(GuideText.TelUrl(phone) is { Length: > 0 } tel ? Button(tel, "ti-phone", ctx.T("guestguide.pub.call"), external: false) : "")}{(GuideText.WhatsappUrl(whatsapp.Length > 0 ? whatsapp : phone) is { Length: > 0 } wa ? Button(wa, "ti-brand-whatsapp", "WhatsApp", external: true) : "")}</span></div></div>""");

    var picker = new StringBuilder();
    // Nothing here this visitor may open: rather than guessing at their
    // booking, they are pointed at the QR code of their apartment.
    if (unit is null && listed.Count == 0 && view.Units.Count > 0)
    {
      picker.Append($"""<div class="gg-card gg-scan"><i class="ti ti-qrcode" aria-hidden="true"></i><p>{GuideText.H(ctx.T("guestguide.pub.scanHint"))}</p></div>""");
    }
    else if (unit is null)
    {
      // Guiding someone *to* an apartment, so a photo and a thumbnail earn
      // their space here where they would be clutter anywhere else.
      if (view.Units.Count > 1 || listed.Count != view.Units.Count)
      {
        picker.Append($"""<section class="gg-units"><h2>{GuideText.H(ctx.T("guestguide.pub.chooseUnit"))}</h2><div class="gg-unit-list">""");
        foreach (var u in listed)
        {
          picker.Append($"""<a class="gg-unit" href="{GuideText.H(Url(ctx, u.Slug))}">""");
          var img = GuideText.SafeImage(u.Image);
          if (img is { Length: > 0 })
          {
            var at = Focus(ctx, img);
            // Picker thumbnails are asked for at width 480, smaller than the 1200 used for the
            // hero.
            picker.Append("<span class=\"gg-unit-img\" style=\"background-image:url('" + GuideText.H(GuideText.CssUrl(ImageUrl(ctx, img, 480))) + "')" + (at is null ? "" : ";background-position:" + GuideText.H(at)) + "\"></span>");
          }
          else
          {
            picker.Append($"""<span class="gg-unit-img gg-unit-noimg"><i class="ti ti-home" aria-hidden="true"></i></span>""");
          }
          picker.Append($"""<span class="gg-unit-txt"><b>{GuideText.H(u.Name)}</b>{(u.Summary.Length > 0 ? $"<small>{GuideText.H(u.Summary)}</small>" : "")}</span><i class="ti ti-chevron-right" aria-hidden="true"></i></a>""");
        }
        picker.Append("</div></section>");
      }
    }

    var tiles = new StringBuilder();
    // The "empty" note is left out on a house-wide home of several apartments, where the picker
    // above is the content.
    if (sections.Count > 0)
    {
      tiles.Append($"""<nav class="gg-tiles" aria-label="{GuideText.H(ctx.T("guestguide.pub.sections"))}">""");
      foreach (var s in sections)
      {
        // The icon sits in its own frame, so every tile reads the same
        // whatever its icon is.
        tiles.Append($"""
          <a class="gg-tile gg-tile-{s.Kind}" href="{GuideText.H(Link(s))}">
            <span class="gg-tile-icon"><i class="ti {GuideText.H(s.ShownIcon)}" aria-hidden="true"></i></span>
            <span class="gg-tile-title">{GuideText.H(TitleOf(ctx, s))}</span>
          </a>
          """);
      }
      tiles.Append("</nav>");
    }
    else if (unit is not null || view.Units.Count <= 1)
    {
      tiles.Append($"""<p class="gg-empty">{GuideText.H(ctx.T("guestguide.pub.empty"))}</p>""");
    }

    // The switch link appears only on a unit's own page in a house with more than one unit, and
    // not in OwnOnly mode. Its ?choose=1 makes HomeAsync skip the redirect back to the last unit.
    var switcher = unit is not null && !atRoot && view.Units.Count > 1 && !GuideAccess.OwnOnly(ctx)
      ? $"""<a class="gg-back" href="{GuideText.H(Url(ctx) + "?choose=1")}"><i class="ti ti-arrows-exchange" aria-hidden="true"></i> {GuideText.H(ctx.T("guestguide.pub.switchUnit"))}</a>"""
      : "";

    // The markup goes through the editable "home" part registered in Register. The *_html values
    // are already HTML, while unit_name and site_name are plain text.
    var part = ctx.RenderPart("home", new Dictionary<string, string>
    {
      ["lang_html"] = TopBar(ctx, switcher, Languages(ctx, unit is null || contextual && atRoot ? null : unit.Slug)),
      ["hero_html"] = hero.ToString(),
      ["quickbar_html"] = quick.Length > 0 ? $"""<div class="gg-quickbar">{quick}</div>""" : "",
      ["units_html"] = picker.ToString(),
      ["tiles_html"] = tiles.ToString(),
      ["unit_name"] = unit?.Name ?? "",
      ["site_name"] = ctx.Site.Name
    });
    return Task.FromResult(Page(ctx, part, unit is null ? ctx.T("guestguide.pub.title") : unit.Name + " · " + ctx.T("guestguide.pub.title"), unit is null || contextual && atRoot ? null : unit.Slug, null));
  }

  /// <summary>
  /// Renders the kind-specific body of one section from its fields, its entries and, when given,
  /// the unit. Unknown kinds return an empty string, which leaves only the intro and body that
  /// SectionAsync adds around it.
  /// </summary>
  static string SectionContent(IPluginContext ctx, GuideView view, Section s, Unit? unit, bool unlocked)
  {
    // EntriesOf is given the unit, so the entries can differ by apartment. Every branch below
    // renders from this one list.
    var entries = view.EntriesOf(s, unit).ToList();
    var sb = new StringBuilder();
    switch (s.Kind)
    {
      case "arrival":
        var address = s.Get("address");
        // Here the address keeps its line breaks as <br>, unlike the one-line form on the guest
        // page.
        if (address.Length > 0)
          sb.Append($"""<div class="gg-card gg-address"><i class="ti ti-map-pin" aria-hidden="true"></i><div><small>{GuideText.H(ctx.T("guestguide.pub.address"))}</small><p>{GuideText.H(address).Replace("\n", "<br>")}</p><span class="gg-btns">{Button(GuideText.MapUrl(s.Get("map_url"), address), "ti-route", ctx.T("guestguide.pub.route"), external: true, primary: true)}{CopyButton(ctx, address.Replace('\n', ' '), ctx.T("guestguide.pub.copyAddress"))}</span></div></div>""");
        if (unit?.Access is { Length: > 0 })
          sb.Append($"""<div class="gg-card gg-secret"><i class="ti ti-key" aria-hidden="true"></i><div><small>{GuideText.H(ctx.T("guestguide.pub.access"))}</small>{(unlocked ? $"<div class=\"gg-text\">{GuideText.Render(unit.Access)}</div>" : Locked(ctx))}</div></div>""");
        sb.Append(InfoBlocks(entries));
        break;

      case "apartment":
        // The apartment section needs a concrete unit. On the house-wide page it renders nothing
        // of its own.
        if (unit is null) break;
        if (unit.WifiName.Length > 0 || unit.WifiPass.Length > 0)
          sb.Append(WifiCard(ctx, unit, unlocked, compact: false));
        if (unit.CheckIn.Length > 0 || unit.CheckOut.Length > 0)
        {
          sb.Append("""<div class="gg-pair">""");
          if (unit.CheckIn.Length > 0)
            sb.Append($"""<div class="gg-card gg-stat"><small>{GuideText.H(ctx.T("guestguide.pub.checkIn"))}</small><b>{GuideText.H(unit.CheckIn)}</b></div>""");
          if (unit.CheckOut.Length > 0)
            sb.Append($"""<div class="gg-card gg-stat"><small>{GuideText.H(ctx.T("guestguide.pub.checkOut"))}</small><b>{GuideText.H(unit.CheckOut)}</b></div>""");
          sb.Append("</div>");
        }
        if (unit.CheckoutNotes.Trim().Length > 0)
          sb.Append($"""<div class="gg-card"><h2><i class="ti ti-door-exit" aria-hidden="true"></i> {GuideText.H(ctx.T("guestguide.pub.beforeLeaving"))}</h2><div class="gg-text">{GuideText.Render(unit.CheckoutNotes)}</div></div>""");
        if (unit.Appliances.Trim().Length > 0)
          sb.Append($"""<div class="gg-card"><h2><i class="ti ti-plug" aria-hidden="true"></i> {GuideText.H(ctx.T("guestguide.pub.appliances"))}</h2><div class="gg-text">{GuideText.Render(unit.Appliances)}</div></div>""");
        break;

      case "rules":
        // A rules section without entries adds no empty list.
        if (entries.Count == 0) break;
        sb.Append("""<ul class="gg-rules">""");
        foreach (var e in entries)
          sb.Append($"""<li><span class="gg-rule-icon"><i class="ti {GuideText.H(e.Icon.Length > 0 ? e.Icon : "ti-info-circle")}" aria-hidden="true"></i></span><div><b>{GuideText.H(e.Name)}</b>{(e.Text.Length > 0 ? $"<div class=\"gg-text\">{GuideText.Render(e.Text)}</div>" : "")}</div></li>""");
        sb.Append("</ul>");
        break;

      case "help":
        var phone = s.Get("host_phone");
        var name = s.Get("host_name");
        // The WhatsApp number falls back to the call number, while the call link below is built
        // from phone.
        var whatsapp = s.Get("host_whatsapp").Length > 0 ? s.Get("host_whatsapp") : phone;
        var wa = GuideText.WhatsappUrl(whatsapp);
        // The section's own emergency number, or 112 when it has none.
        var emergency = s.Get("emergency").Length > 0 ? s.Get("emergency") : "112";
        sb.Append("""<div class="gg-help">""");
        // Each button appears only when its link could be built. An empty or unusable number
        // leaves that button out instead of writing a dead link.
        if (GuideText.TelUrl(phone) is { Length: > 0 } call)
          sb.Append($"""<a class="gg-big" href="{GuideText.H(call)}"><i class="ti ti-phone" aria-hidden="true"></i><span><b>{GuideText.H(name.Length > 0 ? ctx.T("guestguide.pub.callName", name) : ctx.T("guestguide.pub.callHost"))}</b><small>{GuideText.H(phone)}</small></span></a>""");
        if (wa.Length > 0)
          sb.Append($"""<a class="gg-big gg-big-wa" href="{GuideText.H(wa)}" target="_blank" rel="noopener"><i class="ti ti-brand-whatsapp" aria-hidden="true"></i><span><b>WhatsApp</b><small>{GuideText.H(name.Length > 0 ? ctx.T("guestguide.pub.writeName", name) : ctx.T("guestguide.pub.writeHost"))}</small></span></a>""");
        if (GuideText.TelUrl(emergency) is { Length: > 0 } sos)
        {
          sb.Append($"""<a class="gg-big gg-big-sos" href="{GuideText.H(sos)}"><i class="ti ti-ambulance" aria-hidden="true"></i><span><b>{GuideText.H(ctx.T("guestguide.pub.emergency", emergency))}</b><small>{GuideText.H(ctx.T("guestguide.pub.emergencyText"))}</small></span></a>""");
        }
        sb.Append("</div>");
        // filter: false keeps category chips off the help page even when its entries have several
        // categories.
        sb.Append(PlaceCards(ctx, entries, filter: false));
        break;

      case "places":
        sb.Append(PlaceCards(ctx, entries, filter: true));
        break;

      case "closing":
        if (entries.Count > 0)
        {
          sb.Append($"""<div class="gg-card"><h2><i class="ti ti-star" aria-hidden="true"></i> {GuideText.H(ctx.T("guestguide.pub.review"))}</h2><div class="gg-stack">""");
          foreach (var e in entries.Where(e => GuideText.SafeUrl(e.WebUrl).Length > 0))
            sb.Append(Button(GuideText.SafeUrl(e.WebUrl), e.Icon.Length > 0 ? e.Icon : "ti-star", e.Name, external: GuideText.SafeUrl(e.WebUrl).StartsWith("https://", StringComparison.Ordinal), block: true));
          sb.Append("</div></div>");
        }
        // Last, deliberately: the chance to come back is offered to someone
        // who is leaving and enjoyed it, never before it, since then they
        // would be checking dates instead of leaving.
        var book = GuideText.SafeUrl(s.Get("book_url"));
        var code = s.Get("code");
        // The re-book card appears for a booking link, a discount code or both. Each part inside
        // is added only when it is present.
        if (book is { Length: > 0 } || code.Length > 0)
        {
          sb.Append($"""<div class="gg-card gg-rebook"><h2><i class="ti ti-calendar-plus" aria-hidden="true"></i> {GuideText.H(ctx.T("guestguide.pub.bookAgain"))}</h2>""");
          sb.Append($"""<p>{GuideText.H(ctx.T("guestguide.pub.bookAgainText"))}</p>""");
          if (code.Length > 0)
            sb.Append($"""<div class="gg-code"><small>{GuideText.H(ctx.T("guestguide.pub.code"))}</small><b>{GuideText.H(code)}</b>{CopyButton(ctx, code, ctx.T("guestguide.pub.copy"))}</div>""");
          if (GuideText.SafeUrl(s.Get("book_url")) is { Length: > 0 } bookUrl)
            sb.Append(Button(bookUrl, "ti-calendar-plus", ctx.T("guestguide.pub.bookNow"), external: bookUrl.StartsWith("https://", StringComparison.Ordinal), primary: true, block: true));
          sb.Append("</div>");
        }
        break;

      default:
        break;
    }
    return sb.ToString();
  }

  /// <summary>
  /// One card per entry: its icon (or the info icon), name, text and a route button. The route
  /// button is labelled with the address, or "Maps" when only a map URL is set.
  /// </summary>
  static string InfoBlocks(IReadOnlyList<Entry> entries)
  {
    var sb = new StringBuilder();
    foreach (var e in entries)
    {
      sb.Append($"""<div class="gg-card gg-info"><i class="ti {GuideText.H(e.Icon.Length > 0 ? e.Icon : "ti-info-circle")}" aria-hidden="true"></i><div>""");
      if (e.Name.Length > 0)
        sb.Append($"""<h2>{GuideText.H(e.Name)}</h2>""");
      if (e.Text.Length > 0)
        sb.Append($"""<div class="gg-text">{GuideText.Render(e.Text)}</div>""");
      if (GuideText.MapUrl(e.MapUrl, e.Address) is { Length: > 0 } map)
        sb.Append($"""<span class="gg-btns">{Button(map, "ti-route", e.Address.Length > 0 ? e.Address : "Maps", external: true)}</span>""");
      sb.Append("</div></div>");
    }
    return sb.ToString();
  }

  /// <summary>
  /// Places and offers get small cards with a photo when they have one, since
  /// a list of names is not how anyone chooses between restaurants. Entries
  /// carry a category so a guest looking for one thing can filter to it.
  /// </summary>
  static string PlaceCards(IPluginContext ctx, IReadOnlyList<Entry> entries, bool filter)
  {
    // No entries means no chips and no empty grid.
    if (entries.Count == 0) return "";
    var sb = new StringBuilder();

    // Categories are only worth offering as a filter when there are at least
    // two of them to choose between.
    var cats = entries.Select(e => e.Category.Trim()).Where(c => c.Length > 0).Distinct(StringComparer.CurrentCultureIgnoreCase).ToList();
    if (filter && cats.Count > 1)
    {
      // The first chip has an empty data-cat and starts selected. The others carry the category in
      // invariant lower case.
      sb.Append($"""<div class="gg-chips" role="toolbar" data-gg-filter><button type="button" class="gg-chip is-on" data-cat="">{GuideText.H(ctx.T("guestguide.pub.all"))}</button>""");
      foreach (var c in cats)
        sb.Append($"""<button type="button" class="gg-chip" data-cat="{GuideText.H(c.ToLowerInvariant())}">{GuideText.H(c)}</button>""");
      sb.Append("</div>");
    }

    sb.Append("""<div class="gg-places">""");
    foreach (var e in entries)
    {
      // Each card's data-cat is trimmed and lower-cased the same way as the chips' values, so a
      // card and its chip carry equal strings. A card with no category has an empty value, the
      // same as the "all" chip.
      sb.Append($"""<article class="gg-place" data-cat="{GuideText.H(e.Category.Trim().ToLowerInvariant())}">""");
      var img = GuideText.SafeImage(e.Image);
      if (img is { Length: > 0 })
      {
        var at = Focus(ctx, img);
        // With a photo, the discount badge sits on the image. Without one, the entry's icon moves
        // into the heading and the badge into the body below.
        sb.Append("<div class=\"gg-place-img\" style=\"background-image:url('" + GuideText.H(GuideText.CssUrl(ImageUrl(ctx, img, 800))) + "')" + (at is null ? "" : ";background-position:" + GuideText.H(at)) + "\">" + (e.Discount.Length > 0 ? "<span class=\"gg-badge\"><i class=\"ti ti-discount-2\" aria-hidden=\"true\"></i> " + GuideText.H(e.Discount) + "</span>" : "") + "</div>");
      }
      sb.Append("""<div class="gg-place-body">""");
      if (e.Category.Length > 0 || e.Distance.Length > 0)
        sb.Append($"""<p class="gg-meta">{GuideText.H(e.Category)}{(e.Category.Length > 0 && e.Distance.Length > 0 ? " · " : "")}{GuideText.H(e.Distance)}</p>""");
      sb.Append($"""<h2>{(e.Icon.Length > 0 && GuideText.SafeImage(e.Image).Length == 0 ? $"""<i class="ti {GuideText.H(e.Icon)}" aria-hidden="true"></i> """ : "")}{GuideText.H(e.Name)}</h2>""");
      if (e.Discount.Length > 0 && GuideText.SafeImage(e.Image).Length == 0)
        sb.Append($"""<p><span class="gg-badge"><i class="ti ti-discount-2" aria-hidden="true"></i> {GuideText.H(e.Discount)}</span></p>""");
      if (e.Text.Length > 0)
        sb.Append($"""<div class="gg-text">{GuideText.Render(e.Text)}</div>""");
      if (e.Hours.Length > 0)
        sb.Append($"""<p class="gg-hours"><i class="ti ti-clock" aria-hidden="true"></i> {GuideText.H(e.Hours).Replace("\n", "<br>")}</p>""");
      if (e.Address.Length > 0)
        sb.Append($"""<p class="gg-addr"><i class="ti ti-map-pin" aria-hidden="true"></i> {GuideText.H(e.Address).Replace("\n", ", ")}</p>""");

      var row = new StringBuilder();
      // The map search uses "name, address" when both are set: "Harbour Café" at "Main St 1"
      // searches for "Harbour Café, Main St 1". Without a name it uses the address alone.
      if (GuideText.MapUrl(e.MapUrl, e.Address.Length > 0 && e.Name.Length > 0 ? e.Name + ", " + e.Address : e.Address) is { Length: > 0 } map)
        row.Append(Button(map, "ti-route", ctx.T("guestguide.pub.route"), external: true));
      if (GuideText.TelUrl(e.Phone) is { Length: > 0 } tel)
        row.Append(Button(tel, "ti-phone", ctx.T("guestguide.pub.call"), external: false));
      if (GuideText.WhatsappUrl(e.Whatsapp) is { Length: > 0 } wa)
        row.Append(Button(wa, "ti-brand-whatsapp", "WhatsApp", external: true));
      if (GuideText.SafeUrl(e.WebUrl) is { Length: > 0 } web)
        row.Append(Button(web, "ti-world", ctx.T("guestguide.pub.website"), external: web.StartsWith("https://", StringComparison.Ordinal)));
      if (row.Length > 0)
        sb.Append($"""<span class="gg-btns">{row}</span>""");
      sb.Append("</div></article>");
    }
    sb.Append("""</div>""");
    return sb.ToString();
  }

  /// <summary>
  /// The wifi details as a card in their own right, with the password copy
  /// buttons and an optional join QR. Shared by the apartment section and the
  /// shortcut on the unit page, so a guest finds it the same way everywhere.
  /// </summary>
  static string WifiCard(IPluginContext ctx, Unit unit, bool unlocked, bool compact, string? locked = null)
  {
    var sb = new StringBuilder($"""<div class="gg-quick gg-wifi{(compact ? "" : " gg-card gg-wifi-big")}"><i class="ti ti-wifi" aria-hidden="true"></i><div>""");
    sb.Append($"""<small>{GuideText.H(ctx.T("guestguide.pub.wifi"))}</small>""");
    if (unit.WifiName.Length > 0)
      sb.Append($"""<b class="gg-ssid">{GuideText.H(unit.WifiName)}</b>""");
    // A password is either shown with a copy button or replaced by the lock notice. A network with
    // a name but no password says so openly instead of showing a lock.
    if (unit.WifiPass.Length > 0)
    {
      if (unlocked)
        sb.Append($"""<span class="gg-pass"><small>{GuideText.H(ctx.T("guestguide.pub.password"))}</small><code>{GuideText.H(unit.WifiPass)}</code></span>{CopyButton(ctx, unit.WifiPass, ctx.T("guestguide.pub.copyPassword"), primary: true)}""");
      else
        sb.Append(locked ?? Locked(ctx));
    }
    else if (unit.WifiName.Length > 0)
    {
      sb.Append($"""<span class="gg-pass"><small>{GuideText.H(ctx.T("guestguide.pub.noPassword"))}</small></span>""");
    }
    // The join QR appears only on the full card, only when unlocked, only with a network name and
    // only when the unit has WifiQr on. If QrCode.Encode throws ArgumentException, the card is
    // drawn without the QR.
    if (!compact && unlocked && unit.WifiName.Length > 0 && unit.WifiQr)
    {
      try
      {
        sb.Append($"""<details class="gg-wifiqr"><summary>{GuideText.H(ctx.T("guestguide.pub.wifiQr"))}</summary>{QrCode.Encode(GuideText.WifiPayload(unit.WifiName, unit.WifiPass)).ToSvg()}</details>""");
      }
      catch (ArgumentException) { }
    }
    return sb.Append("</div></div>").ToString();
  }

  /// <summary>
  /// The generic lock notice, with no date, used wherever no guest-specific text is passed.
  /// </summary>
  static string Locked(IPluginContext ctx)
    => $"""<p class="gg-locked"><i class="ti ti-lock" aria-hidden="true"></i> {GuideText.H(ctx.T("guestguide.pub.locked"))}</p>""";

  /// <summary>
  /// external opens the link in a new tab with rel="noopener". primary and block only add classes.
  /// </summary>
  static string Button(string href, string icon, string label, bool external, bool primary = false, bool block = false)
    => $"""<a class="gg-btn{(primary ? " gg-btn-primary" : "")}{(block ? " gg-btn-block" : "")}" href="{GuideText.H(href)}"{(external ? " target=\"_blank\" rel=\"noopener\"" : "")}><i class="ti {GuideText.H(icon)}" aria-hidden="true"></i> {GuideText.H(label)}</a>""";

  /// <summary>
  /// The value to copy and the "copied" label ride in data attributes. The button has no action of
  /// its own in this markup.
  /// </summary>
  static string CopyButton(IPluginContext ctx, string value, string label, bool primary = false)
    => $"""<button type="button" class="gg-btn{(primary ? " gg-btn-primary" : "")}" data-gg-copy="{GuideText.H(value)}" data-gg-done="{GuideText.H(ctx.T("guestguide.pub.copied"))}"><i class="ti ti-copy" aria-hidden="true"></i> <span>{GuideText.H(label)}</span></button>""";

  /// <summary>The section's own title, or the plugin's name for its kind.</summary>
  public static string TitleOf(IPluginContext ctx, Section s)
  {
    if (s.Title.Trim().Length > 0) return s.Title.Trim();
    var preset = s.Get("preset");
    return preset.Length > 0 && GuideStrings.Has("guestguide.preset." + preset)
      ? ctx.T("guestguide.preset." + preset)
      : ctx.T("guestguide.kind." + s.Kind);
  }

  /// <summary>
  /// A page asks for one size per place it is drawn at, and the host decides
  /// how big that actually is. A site that cannot make thumbnails still gets
  /// a working picture.
  /// </summary>
  static string ImageUrl(IPluginContext ctx, string url, int width)
  {
    // Any exception from the host falls back to the full-size original URL, so the picture still
    // shows.
    try { return ctx.Site.ImageUrl(url, width); } catch (Exception) { return url; }
  }

  static string? Focus(IPluginContext ctx, string url)
  {
    // Any exception gives null, and callers then write no background-position.
    try { return ctx.Site.ImageFocus(url); } catch (Exception) { return null; }
  }

  /// <summary>
  /// Wraps a rendered part into a full page. unit and section are the path pieces from which the
  /// language alternates are built. referrer defaults to same-origin, and the guest pages pass
  /// no-referrer.
  /// </summary>
  static PluginResult Page(IPluginContext ctx, string part, string title, string? unit, string? section,
    string referrer = "same-origin")
  {
    // Both stylesheets and the script are inlined into every page, and the gg-app class marks app
    // mode.
    var result = WithLanguages(ctx, PluginResult.Page(
        "<style>" + Css + GuestCss + "</style><section class=\"gg-wrap" + (AsApp(ctx) ? " gg-app" : "") + "\">" + part + "</section><script>" + Script + "</script>",
        title, null, NoIndex), unit, section);
    // Bare runs only in app mode and comes after WithLanguages, so the alternates are attached
    // before the layout is removed.
    if (AsApp(ctx)) result = Bare(result);
    // The unit is on the URL, so what a guest can see depends on both the
    // cookie and the address: the URL must not be cached.
    return result.WithHeader("X-Robots-Tag", "noindex, nofollow")
      .WithHeader("Cache-Control", "private, no-store")
      .WithHeader("Referrer-Policy", referrer);
  }

  /// <summary>
  /// The robots meta tag passed to every page, matching the X-Robots-Tag header.
  /// </summary>
  static readonly KeyValuePair<string, string>[] NoIndex =
    [new("robots", "noindex, nofollow")];

  /// <summary>
  /// The guide as an installable app rather than a page among the others:
  /// no site layout around it, so what a guest sees is the guide. The choice
  /// of languages comes back as one discreet row of its own.
  ///
  /// Sites that do not know the setting behave as they always did.
  /// </summary>
  public static bool AsApp(IPluginContext ctx)
    => ctx.Settings.Get(ChromeKey) == "app";

  /// <summary>
  /// If the host's PluginResult has no WithoutLayout, the page is returned as it is, with the site
  /// layout.
  /// </summary>
  static PluginResult Bare(PluginResult page)
  {
    try { return BareCall(page); }
    catch (MissingMethodException) { return page; }
  }

  /// <summary>
  /// The runtime raises MissingMethodException when it compiles a method that refers to a missing
  /// member. Keeping the call in its own non-inlined method makes that happen at the call inside
  /// Bare's try.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  static PluginResult BareCall(PluginResult page) => page.WithoutLayout();

  static string Logo(IPluginContext ctx)
  {
    // A missing LogoUrl on the host gives an empty string, which the callers treat as no logo.
    try { return GuideText.SafeImage(LogoCall(ctx)); }
    catch (MissingMethodException) { return ""; }
  }

  /// <summary>As BareCall: a missing LogoUrl then fails inside Logo's try.</summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  static string LogoCall(IPluginContext ctx) => ctx.Site.LogoUrl;

  /// <summary>
  /// With nothing on either side the bar is left out entirely. With only the right side, gg-top-end
  /// pushes the languages to the end.
  /// </summary>
  static string TopBar(IPluginContext ctx, string left, string right)
    => left.Length == 0 && right.Length == 0 ? ""
      : $"""<div class="gg-top{(left.Length == 0 ? " gg-top-end" : "")}">{left}{right}</div>""";

  static string Languages(IPluginContext ctx, string? unit, string? section = null)
  {
    var locales = ctx.Site.Locales;
    // Languages are listed only in app mode and only when the site has at least two of them.
    return AsApp(ctx) && locales.Count >= 2 ? Lang(ctx, unit, section) : "";
  }

  static string Lang(IPluginContext ctx, string? unit, string? section)
  {
    var locales = ctx.Site.Locales;
    var sb = new StringBuilder($"""<nav class="gg-langs" aria-label="{GuideText.H(ctx.T("guestguide.pub.language"))}">""");
    // Each link keeps the same unit and section path under another locale's prefix. The current
    // locale is marked with is-on and aria-current.
    foreach (var l in locales)
      sb.Append($"""<a href="{GuideText.H(Url(ctx, unit, section, l))}" hreflang="{GuideText.H(l)}"{(l == ctx.Locale ? " class=\"is-on\" aria-current=\"true\"" : "")}>{GuideText.H(l.ToUpperInvariant())}</a>""");
    return sb.Append("</nav>").ToString();
  }

  static PluginResult WithLanguages(IPluginContext ctx, PluginResult page, string? unit, string? section)
  {
    try
    {
      // One alternate per site locale, each the same unit and section path under that locale's
      // prefix, built with Url like the language links.
      var alts = ctx.Site.Locales.Select(l => new KeyValuePair<string, string>(l, Url(ctx, unit, section, l))).ToList();
      return AlternatesCall(page, alts);
    }
    catch (MissingMethodException)
    {
      // Before the host offered to link language alternates.
      return page;
    }
  }

  /// <summary>As BareCall: a missing WithAlternates then fails inside WithLanguages' try.</summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  static PluginResult AlternatesCall(PluginResult page, List<KeyValuePair<string, string>> alts) => page.WithAlternates(alts);
}
