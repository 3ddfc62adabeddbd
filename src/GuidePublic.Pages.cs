/*
 * Handles the three reading routes: /guide, an apartment and one section. Each loads the GuideView
 * first and then filters units by GuideAccess. A unit the visitor may not see is redirected to
 * /guide, while an unknown unit or unreachable section gets a bare 404. The home and unit pages
 * draw through DrawHomeAsync, and the section page through SectionContent and the "section" part.
 */
namespace NorreRo.Plugin.GuestGuide;

public static partial class GuidePublic
{
  // --- pages ---------------------------------------------------------------

  static async Task<PluginResult> HomeAsync(IPluginContext ctx, CancellationToken ct)
  {
    var view = await GuideView.LoadAsync(ctx, ct);
    // Only the units this visitor may see: a guest with two apartments is
    // still one guest and must not be offered the neighbour's door.
    var visible = view.Units.Where(u => GuideAccess.MaySee(ctx, u, view.Guest)).ToList();
    // One guest, one door: send them straight in when there is no real
    // choice to offer. An admin keeps the picker - someone checking a
    // unit has no booking of their own and may need the other one.
    if (GuideAccess.OwnOnly(ctx) && view.Units.Count > 1 && visible.Count == 1 && !ctx.User.IsAdmin)
      return PluginResult.Redirect(Url(ctx, visible[0].Slug));
    // A visitor returning to /guide goes back to the unit they were using.
    // Only where that means something: one apartment is simply here, and a
    // guest's link is theirs until it ends.
    if (!GuideAccess.OwnOnly(ctx) && view.Units.Count > 1 && ctx.Request.Q("choose") != "1")
    {
      var last = view.Units.FirstOrDefault(u => u.Slug == ctx.Request.Cookie(LastCookie));
      if (last is not null) return PluginResult.Redirect(Url(ctx, last.Slug));
    }
    // A house of one apartment the visitor may see is drawn as that apartment's page at the root.
    // Otherwise the house-wide home shows a picker limited to the visible units.
    return view.Units.Count == 1 && visible.Count == 1
      ? await DrawHomeAsync(ctx, view, view.Units[0], atRoot: true, ct)
      : await DrawHomeAsync(ctx, view, unit: null, atRoot: true, ct, visible);
  }

  /// <summary>
  /// One apartment: its keys and its wifi, and what else there is to know
  /// about. Reached from the apartment picker.
  /// </summary>
  static async Task<PluginResult> UnitAsync(IPluginContext ctx, CancellationToken ct)
  {
    var slug = ctx.Request.R("unit");
    // NoUnit is the house-wide path, so as an apartment page it just goes back to /guide.
    if (slug == NoUnit) return PluginResult.Redirect(Url(ctx));

    var view = await GuideView.LoadAsync(ctx, ct);
    var unit = view.Units.FirstOrDefault(u => u.Slug == slug);
    if (unit is null) return PluginResult.NotFound();
    // A pasted guest link opens the apartment it was scanned for.
    if (ctx.Request.Query.ContainsKey("k")) return GuideAccess.Take(ctx, unit, Url(ctx, unit.Slug));
    // Someone else's apartment sends the visitor back to the start.
    if (!GuideAccess.MaySee(ctx, unit, view.Guest)) return PluginResult.Redirect(Url(ctx));

    var result = await DrawHomeAsync(ctx, view, unit, atRoot: false, ct);
    // The last-unit cookie is written only where HomeAsync reads it back, in a house of several
    // apartments.
    return view.Units.Count > 1 ? result.WithCookie(LastCookie, unit.Slug, GuideAccess.CookieAge) : result;
  }

  /// <summary>
  /// One section of the guide, for one apartment or for the whole house.
  /// </summary>
  static async Task<PluginResult> SectionAsync(IPluginContext ctx, CancellationToken ct)
  {
    var view = await GuideView.LoadAsync(ctx, ct);
    var slug = ctx.Request.R("unit");
    Unit? unit = null;
    if (slug != NoUnit)
    {
      unit = view.Units.FirstOrDefault(u => u.Slug == slug);
      if (unit is null) return PluginResult.NotFound();
    }
    if (unit is not null && !GuideAccess.MaySee(ctx, unit, view.Guest))
      return PluginResult.Redirect(Url(ctx));
    // In a single-apartment house the NoUnit path shows that apartment's version of the section,
    // secrets included once unlocked.
    if (unit is null && view.Units.Count == 1 && GuideAccess.MaySee(ctx, view.Units[0], view.Guest))
      unit = view.Units[0];

    var section = view.Sections.FirstOrDefault(s => s.Slug == ctx.Request.R("section"));
    // An unreachable section is a 404, not an error, so a guest for one
    // apartment learns nothing about the rest of the house.
    if (section is null
      || (unit is null ? section.Units.Count > 0 : !section.AppliesTo(unit.Id))
      || !view.HasContent(section, unit))
      return PluginResult.NotFound();

    var unlocked = unit is not null && GuideAccess.Unlocked(ctx, unit, view.Guest);
    // The back link goes to /guide when there is no unit or only one apartment, and to the unit's
    // page otherwise.
    var back = unit is null || view.Units.Count == 1 ? Url(ctx) : Url(ctx, unit.Slug);
    var title = TitleOf(ctx, section);
    var page = SectionContent(ctx, view, section, unit, unlocked);

    var part = ctx.RenderPart("section", new Dictionary<string, string>
    {
      ["lang_html"] = Languages(ctx, unit?.Slug ?? NoUnit, section.Slug),
      ["back_url"] = back,
      ["back_label"] = ctx.T("guestguide.pub.back"),
      ["icon"] = section.ShownIcon,
      ["title"] = title,
      // Markdown through the one sanitised renderer, like every other field
      // a host gets to write.
      ["intro_html"] = GuideText.Render(section.Intro),
      ["content_html"] = page + (section.Body.Trim().Length > 0
        ? $"""<div class="gg-text gg-body">{GuideText.Render(section.Body)}</div>"""
        : ""),
      ["unit_name"] = unit?.Name ?? ""
    });
    return Page(ctx, part, title + (unit is null ? "" : " · " + unit.Name), unit?.Slug ?? NoUnit, section.Slug);
  }
}
