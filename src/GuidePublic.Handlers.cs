/*
 * Registers the guide's public routes and its two editable template parts, and builds every guide
 * URL from Root plus an optional unit and section under a locale prefix. The unit slug NoUnit
 * stands for the house-wide pages, and LastCookie holds the slug of the unit a visitor last
 * opened.
 */
namespace NorreRo.Plugin.GuestGuide;

public static partial class GuidePublic
{
  public const string Root = "/guide";
  public const string NoUnit = "info";
  public const string LastCookie = "last";

  public static void Register(IPluginBuilder b)
  {
    // Every guide page accepts GET only. The guest page is the one route that also takes a form
    // post.
    var read = new PublicRouteOptions { Methods = PluginMethod.Get };
    b.Route(Root, HomeAsync, read);
    b.Route("/guide/{unit}", UnitAsync, read);
    b.Route("/guide/{unit}/{section}", SectionAsync, read);
    // The guest's own page also takes their arrival time as a post.
    b.Route("/guide/g/{token}", GuestAsync, new PublicRouteOptions
    {
      Methods = PluginMethod.Get | PluginMethod.Post,
      Antiforgery = true,
      PostsPerMinute = 10
    });
    // The check-in confirmation is a GET, matching the plain link on the guest page.
    b.Route("/guide/g/{token}/checkin", GuestCheckinAsync, read);

    b.TemplatePart(new TemplatePartSpec("home", "guestguide.part.home", HomePart)
    {
      Help = "guestguide.part.homeHelp",
      Placeholders =
      [
        new TemplatePlaceholder("lang_html", "guestguide.ph.lang", true),
        new TemplatePlaceholder("hero_html", "guestguide.ph.hero", true),
        new TemplatePlaceholder("quickbar_html", "guestguide.ph.quickbar", true),
        new TemplatePlaceholder("units_html", "guestguide.ph.units", true),
        new TemplatePlaceholder("tiles_html", "guestguide.ph.tiles", true),
        new TemplatePlaceholder("unit_name", "guestguide.ph.unitName", false),
        new TemplatePlaceholder("site_name", "guestguide.ph.siteName", false)
      ]
    });
    b.TemplatePart(new TemplatePartSpec("section", "guestguide.part.section", SectionPart)
    {
      Help = "guestguide.part.sectionHelp",
      Placeholders =
      [
        new TemplatePlaceholder("lang_html", "guestguide.ph.lang", true),
        new TemplatePlaceholder("back_url", "guestguide.ph.backUrl", false),
        new TemplatePlaceholder("back_label", "guestguide.ph.backLabel", false),
        new TemplatePlaceholder("icon", "guestguide.ph.icon", false),
        new TemplatePlaceholder("title", "guestguide.ph.title", false),
        new TemplatePlaceholder("intro_html", "guestguide.ph.intro", true),
        new TemplatePlaceholder("content_html", "guestguide.ph.content", true),
        new TemplatePlaceholder("unit_name", "guestguide.ph.unitName", false)
      ]
    });
  }

  public static string Url(IPluginContext ctx, string? unit = null, string? section = null, string? locale = null)
  {
    // For example, unit "sea-view" and section "wifi" give "/guide/sea-view/wifi", and without
    // both the path is "/guide". A house-wide section passes NoUnit as the unit.
    var path = Root + (unit is null ? "" : "/" + unit) + (section is null ? "" : "/" + section);
    // The host decides where the language goes and knows the default has no
    // prefix. Sites that are too old to offer that still get a prefix, so
    // every language's pages stay live instead of only the one you visit first.
    return Prefix(ctx, locale ?? ctx.Locale) + path;
  }

  public static string Prefix(IPluginContext ctx, string locale)
  {
    try { return PrefixCall(ctx, locale); }
    catch (MissingMethodException) { return locale == GuideView.DefaultLocale(ctx) ? "" : "/" + locale; }
  }

  /// <summary>As BareCall: a missing LocalePrefix then fails inside Prefix's try.</summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  static string PrefixCall(IPluginContext ctx, string locale) => ctx.Site.LocalePrefix(locale);
}
