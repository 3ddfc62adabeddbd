// The rules the jobs rest on, through the plug-in's own helpers.
using System.Text.Json.Nodes;
using NorreRo.Plugin.GuestGuide;

namespace GuestGuide.Tests;

/// <summary>
/// Calls the plug-in's static helpers and records directly, without starting a host.
/// </summary>
public class RulesTests
{
    [Fact]
    public void Slugs_fold_letters_and_ids_are_cleaned()
    {
        // The slug folds ü to u and ß to ss, turns the underscore into a hyphen and drops the !
        // and the spaces. It cuts at 60 characters and a lone dash gives empty.
        Assert.Equal("zugelhilfe-spa", GuideText.Slug("Zügelhilfe_Spa!"));
        Assert.Equal("strasse", GuideText.Slug("  Straße "));
        Assert.Equal(60, GuideText.Slug(new string('a', 80)).Length);
        Assert.Equal("", GuideText.Slug("—"));
        // Ids keeps positive numbers in first-seen order and drops x, the repeated 3, -2 and 0.
        // IdList sorts, removes the repeat and the 0, and joins with commas.
        Assert.Equal([3L, 1L], GuideStore.Ids("3, x, 1, 3, -2, 0"));
        Assert.Equal("1,2,3", GuideStore.IdList([3, 1, 2, 2, 0]));
    }

    [Fact]
    public void Tokens_have_a_shape_and_links_a_validity_window()
    {
        // A new token passes the shape check, while a short string or one containing a slash
        // fails; its hash has 64 characters.
        var token = GuideGuests.NewToken();
        Assert.True(GuideGuests.LooksLikeToken(token));
        Assert.False(GuideGuests.LooksLikeToken("short"));
        Assert.False(GuideGuests.LooksLikeToken(new string('a', 30) + "/"));
        Assert.Equal(64, GuideGuests.Hash(token).Length);

        var d = new DateOnly(2027, 7, 10);
        var g = new GuestLink(1, "Anna", 1, new DateOnly(2027, 7, 3), d, "en", "", "", "", false, null, false);
        // With departure on 10 July and 14 link days, the link is valid through 24 July but not on
        // 25 July, the day DeleteFrom gives. A revoked link is invalid even on the departure day.
        Assert.True(GuideGuests.Valid(g, d.AddDays(14), 14));
        Assert.False(GuideGuests.Valid(g, d.AddDays(15), 14));
        Assert.False(GuideGuests.Valid(g with { Revoked = true }, d, 14));
        Assert.Equal(d.AddDays(15), GuideGuests.DeleteFrom(g, 14));
        // Secrets open from the day before arrival to the departure day.
        Assert.False(GuideGuests.SecretsOpen(g, new DateOnly(2027, 7, 1)));
        // With arrival on 3 July, secrets are closed on 1 July, open on 2 July and closed again on
        // 11 July.
        Assert.True(GuideGuests.SecretsOpen(g, new DateOnly(2027, 7, 2)));
        Assert.False(GuideGuests.SecretsOpen(g, d.AddDays(1)));
    }

    [Fact]
    public void Stay_dates_and_times_are_read_strictly()
    {
        // Day trims the input and accepts only yyyy-MM-dd, and Time accepts only HH:mm.
        Assert.Equal(new DateOnly(2027, 1, 31), GuideGuests.Day(" 2027-01-31 "));
        Assert.Null(GuideGuests.Day("31.01.2027"));
        Assert.Equal("09:30", GuideGuests.Time("09:30"));
        Assert.Null(GuideGuests.Time("9.30"));
        var today = new DateOnly(2026, 12, 16);
        // Plausible accepts 366 days back but not 1099 ahead. FirstName skips the title Dr., and
        // Shown formats by locale, for example 16 Dec 2026 against 16.12.2026.
        Assert.True(GuideGuests.Plausible(today.AddDays(-366), today));
        Assert.False(GuideGuests.Plausible(today.AddDays(1099), today));
        Assert.Equal("Anna", GuideGuests.FirstName("Dr. Anna Muster"));
        Assert.Equal("16 Dec 2026", GuideGuests.Shown(today, "en"));
        Assert.Equal("16.12.2026", GuideGuests.Shown(today, "hr"));
    }

    [Fact]
    public void Wifi_blocks_split_into_name_and_password()
    {
        // SplitWifi reads labelled lines or a name / password pair and keeps a slash inside the
        // password. A lone word becomes the password, and blanks give two empties.
        Assert.Equal(("Home", "abc123"), GuideActions.SplitWifi("SSID: Home\r\nPassword: abc123"));
        Assert.Equal(("Home", "a/b"), GuideActions.SplitWifi("WLAN Home / pw a/b"));
        Assert.Equal(("", "just-one"), GuideActions.SplitWifi("just-one"));
        Assert.Equal(("", ""), GuideActions.SplitWifi("  "));
    }

    [Fact]
    public void Icons_are_cleaned_to_one_tabler_class()
    {
        // CleanIcon drops the repeated ti, lowercases and adds ti- to a bare name. It rejects an
        // empty name or one containing a quote or a space.
        Assert.Equal("ti-beach", GuideActions.CleanIcon(" TI TI-Beach "));
        Assert.Equal("ti-wifi", GuideActions.CleanIcon("wifi"));
        Assert.Equal("", GuideActions.CleanIcon("ti-"));
        Assert.Equal("", GuideActions.CleanIcon("ti-x\" onclick"));
        // Every offered icon survives cleaning as it is.
        foreach (var (cls, _) in GuideIcons.Section.Concat(GuideIcons.Rules).Concat(GuideIcons.Info).Concat(GuideIcons.Review))
            Assert.Equal(cls, GuideActions.CleanIcon(cls));
    }

    [Fact]
    public void Sections_show_where_they_have_content_for_the_unit()
    {
        // Only the ids, kinds, unit lists and section data vary; every other field is a fixed
        // placeholder.
        Unit U(long id) => new(id, "u" + id, "U", "", "", "", "", "", "", "", "", "", "key", "k", true, "", 0, true);
        Section S(long id, string kind, IReadOnlyList<long> units, JsonObject? data = null) =>
            new(id, kind, "s" + id, "", "", "", "", data ?? new JsonObject(), units, 0, true);
        Entry E(long id, long section, IReadOnlyList<long> units) =>
            new(id, section, "E", "", "", "", "", "", "", "", "", "", "", "", "", units, 0, true);
        var view = new GuideView
        {
            Units = [U(1), U(2)], Locale = "de",
            Sections = [S(1, "places", []), S(2, "apartment", []), S(3, "help", [2], new JsonObject { ["host_phone"] = "+385 1" }),
                        S(4, "rules", [])],
            Entries = [E(1, 1, [1])],
        };
        // The place entry is for unit 1 only; the apartment needs a unit; the help section is unit 2's.
        Assert.Equal([1L, 2L], view.Visible(view.Units[0]).Select(s => s.Id));
        // Unit 2 loses places, whose only entry belongs to unit 1. The rules section has no
        // entries and shows for neither unit.
        Assert.Equal([2L, 3L], view.Visible(view.Units[1]).Select(s => s.Id));
        Assert.Empty(view.Visible(null));
        // Host reads the phone from the help section's data; its other two parts stay empty.
        Assert.Equal(("+385 1", "", ""), view.Host(view.Units[1]));
    }
}
