/*
 * The plug-in's entry class, which the host creates and builds once. Build declares the tables,
 * registers the texts, the settings the guide reads, the public routes, the admin section, the
 * webhook operations and the answer to the booking side's guest-link event, and hands the host the
 * work to run at start (the starting sections, then a QR key for every unit) and once a day (the
 * purge of guests past their deletion day).
 */
namespace NorreRo.Plugin.GuestGuide;

public sealed class GuestGuidePlugin
{
    public void Build(IPluginBuilder b)
    {
        GuideStore.Declare(b.Data);
        GuideGuests.Declare(b.Data);
        GuideStrings.Register(b);

        // The settings the guide reads, with their labels, help texts and choices.
        const string group = "guestguide.set.group";
        b.Setting(new PluginSetting(GuidePrint.GuestUrlKey, "guestguide.set.guestUrl", "guestguide.set.guestUrlHelp") { GroupKey = group });
        b.Setting(new PluginSetting(GuidePrint.ColorKey, "guestguide.set.cardColor", "guestguide.set.cardColorHelp", GuidePrint.DefaultColor) { GroupKey = group });
        b.Setting(new PluginSetting(GuidePublic.ChromeKey, "guestguide.set.chrome", "guestguide.set.chromeHelp", "site")
        {
            GroupKey = group,
            Options = [new("site", "guestguide.set.chromeSite"), new("app", "guestguide.set.chromeApp")],
        });
        b.Setting(new PluginSetting(GuideAccess.UnitListKey, "guestguide.set.unitList", "guestguide.set.unitListHelp", "all")
        {
            GroupKey = group,
            Options = [new("all", "guestguide.set.unitListAll"), new("own", "guestguide.set.unitListOwn")],
        });
        b.Setting(new PluginSetting(GuideGuests.DaysKey, "guestguide.set.linkDays", "guestguide.set.linkDaysHelp",
            GuideText.I(GuideGuests.DefaultDays)) { GroupKey = group });

        GuidePublic.Register(b);
        GuideAdmin.Register(b);
        GuideOps.Register(b);
        b.On(GuideGuests.LinkEvent, GuideGuests.LinkEventAsync);

        b.AtStart(async (ctx, ct) =>
        {
            await GuideActions.SeedAsync(ctx, ct);
            await GuideActions.EnsureKeysAsync(ctx, ct);
        });
        b.Daily(async (ctx, ct) => await GuideGuests.PurgeAsync(ctx, ct));
    }
}
