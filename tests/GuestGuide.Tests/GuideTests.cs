// Guests' jobs: the public guide pages, through the host stand-in.
using System.Net;
using System.Text.Json.Nodes;

namespace GuestGuide.Tests;

/// <summary>
/// Each test starts its own host through TestSite on a new temporary directory and imports the two
/// lodging units. Its client keeps cookies and does not follow redirects, so each redirect is
/// checked by its Location header.
/// </summary>
public class GuideTests
{
    [Fact]
    public async Task Home_lists_the_units_returns_to_the_last_and_sends_to_the_own_one()
    {
        // Disposing the site stops the host and deletes its directory, so no database or cookie
        // carries over to the next test.
        await using var site = await TestSite.StartAsync();
        await site.ImportAsync();
        var (status, body, _) = await site.GetAsync("/guide");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Contains("href=\"/guide/lavanda\"", body);
        Assert.Contains("href=\"/guide/ruzmarin\"", body);

        // Opening a unit page makes the next plain /guide redirect back to that unit, while the
        // choose=1 query still answers 200.
        await site.GetAsync("/guide/ruzmarin");
        var back = await site.GetAsync("/guide");
        Assert.Equal("/guide/ruzmarin", TestSite.Location(back.Response));
        Assert.Equal(HttpStatusCode.OK, (await site.GetAsync("/guide?choose=1")).Status);

        // Own units only: a visitor without a key sees none, with the card's key only their own.
        var card = await site.CardUrlAsync("lavanda");
        // This settings post only works because CardUrlAsync has just signed in as admin and the
        // session cookie is still in the jar.
        await site.PostAsync("/admin/p/guestguide/_settings", new() { ["unitList"] = "own" });
        // Expiring every cookie drops the admin session and the remembered unit, so the next home
        // page is seen by a visitor with no key.
        site.ClearCookies();
        Assert.Contains("gg-scan", (await site.GetAsync("/guide")).Body);
        // With lavanda's key stored, the home redirects to lavanda, and ruzmarin, whose key is
        // missing, sends the visitor back to /guide.
        await site.GetAsync(card);
        Assert.Equal("/guide/lavanda", TestSite.Location((await site.GetAsync("/guide")).Response));
        Assert.Equal("/guide", TestSite.Location((await site.GetAsync("/guide/ruzmarin")).Response));
    }

    [Fact]
    public async Task Unit_page_unlocks_with_the_card_key_and_blocks_guessing()
    {
        await using var site = await TestSite.StartAsync();
        await site.ImportAsync();
        // The card address is read as admin and the cookies are then cleared, so the first unit
        // page below is seen by a stranger.
        var card = await site.CardUrlAsync("lavanda");
        site.ClearCookies();

        var locked = (await site.GetAsync("/guide/lavanda")).Body;
        Assert.Contains("Lavanda", locked);
        Assert.DoesNotContain("sunce2026", locked);
        Assert.Contains("gg-locked", locked);

        // The card address answers with a redirect to the unit path without its key and sets the
        // u1 cookie, which then unlocks the password that Lodging() gives as sunce2026.
        var take = await site.GetAsync(card);
        Assert.Equal(HttpStatusCode.Redirect, take.Status);
        Assert.Equal("/guide/lavanda", TestSite.Location(take.Response));
        Assert.NotNull(site.Cookie("u1"));
        Assert.Contains("sunce2026", (await site.GetAsync("/guide/lavanda")).Body);

        // Ten wrong keys an hour block the client: then even the right key gives no cookie.
        site.ClearCookies();
        // GuideAccess keeps the wrong-key count for the whole process and BootAsync resets it, so
        // these ten misses count only against this site.
        for (var i = 0; i < 10; i++) await site.GetAsync("/guide/lavanda?k=wrong" + i);
        await site.GetAsync(card);
        Assert.Null(site.Cookie("u1"));
        Assert.DoesNotContain("sunce2026", (await site.GetAsync("/guide/lavanda")).Body);
    }

    [Fact]
    public async Task Section_pages_show_each_kind()
    {
        await using var site = await TestSite.StartAsync();
        await site.ImportAsync();
        // Each kind gets something to show: host details for help, an entry for house rules, two
        // food entries in different categories, a web link for goodbye and a text section whose
        // title gives the slug recycling.
        await site.OpAsync("section.update", new JsonObject { ["slug"] = "help", ["host_name"] = "Marta", ["host_phone"] = "+385 91 234 5678" });
        await site.OpAsync("entry.create", new JsonObject { ["section"] = "house-rules", ["name"] = "No smoking", ["icon"] = "ti-smoking-no" });
        await site.OpAsync("entry.create", new JsonObject { ["section"] = "food", ["name"] = "Konoba", ["category"] = "Restaurant" });
        await site.OpAsync("entry.create", new JsonObject { ["section"] = "food", ["name"] = "Bar Sunce", ["category"] = "Bar" });
        await site.OpAsync("entry.create", new JsonObject { ["section"] = "goodbye", ["name"] = "Google", ["web_url"] = "https://g.page/x" });
        await site.OpAsync("section.create", new JsonObject { ["kind"] = "text", ["title"] = "Recycling", ["body"] = "Yellow bin" });

        // The import filled the arrival section's address from the house.
        var pages = new Dictionary<string, string>
        {
            ["arrival"] = "Obala 1", ["apartment"] = "Lavanda", ["house-rules"] = "No smoking", ["help"] = "Marta",
            ["food"] = "data-gg-filter", ["goodbye"] = "https://g.page/x", ["recycling"] = "Yellow bin",
        };
        // Each page must answer 200, carry the gg-section marker and contain its expected text;
        // food is checked by its filter attribute rather than by an entry name.
        foreach (var (slug, text) in pages)
        {
            var (status, body, _) = await site.GetAsync("/guide/lavanda/" + slug);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Contains("gg-section", body);
            Assert.Contains(text, body);
        }
        // /guide/info/ followed by a slug opens a section without any unit chosen.
        Assert.Contains("Konoba", (await site.GetAsync("/guide/info/food")).Body);
        // The apartment section needs a unit; an unknown section is a 404.
        Assert.Equal(HttpStatusCode.NotFound, (await site.GetAsync("/guide/info/apartment")).Status);
        Assert.Equal(HttpStatusCode.NotFound, (await site.GetAsync("/guide/lavanda/nothing")).Status);
    }

    [Fact]
    public async Task Guest_page_shows_the_stay_and_takes_the_arrival_time()
    {
        await using var site = await TestSite.StartAsync();
        await site.ImportAsync();
        // GuestPathAsync sends the lodging.guide_link event for a stay from today to five days
        // ahead under the name Dr. Anna Muster, and the page shows only the first name.
        var path = await site.GuestPathAsync("BK-1");
        var (status, body, _) = await site.GetAsync(path);
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Contains("Anna", body);
        // Arrival is today: the secrets are open and the guest cookie is set.
        Assert.Contains("Key box 4711", body);
        Assert.NotNull(site.Cookie("guest"));

        // The hidden __af field is read from the rendered form so that the posts below carry it.
        var af = System.Text.RegularExpressions.Regex.Match(body, "name=\"__af\" value=\"([^\"]+)\"").Groups[1].Value;
        // A valid HH:mm time redirects with t=ok and shows on the next view, while 25:00 redirects
        // with t=bad.
        var told = await site.PostAsync(path, new() { ["__af"] = af, ["action"] = "arrival", ["time"] = "17:30" });
        Assert.Equal(path + "?t=ok", TestSite.Location(told));
        Assert.Contains("17:30", (await site.GetAsync(path)).Body);
        var bad = await site.PostAsync(path, new() { ["__af"] = af, ["action"] = "arrival", ["time"] = "25:00" });
        Assert.Equal(path + "?t=bad", TestSite.Location(bad));
    }

    [Fact]
    public async Task Guest_posts_need_the_antiforgery_field_and_stay_within_the_rate()
    {
        await using var site = await TestSite.StartAsync();
        await site.ImportAsync();
        var path = await site.GuestPathAsync("BK-1");
        var refused = await site.PostAsync(path, new() { ["action"] = "arrival", ["time"] = "11:45" });
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.DoesNotContain("11:45", (await site.GetAsync(path)).Body);

        // The norrero_af cookie's value is sent as the __af field.
        var af = site.Cookie("norrero_af")!;
        var statuses = new List<HttpStatusCode>();
        // Of eleven quick posts, exactly nine must redirect and the last must answer 429.
        for (var i = 0; i < 11; i++)
            statuses.Add((await site.PostAsync(path, new() { ["__af"] = af, ["action"] = "none" })).StatusCode);
        Assert.Equal(HttpStatusCode.TooManyRequests, statuses[^1]);
        Assert.Equal(9, statuses.Count(s => s == HttpStatusCode.Redirect));
    }

    [Fact]
    public async Task Guest_links_end_when_unknown_revoked_expired_or_no_longer_booked()
    {
        await using var site = await TestSite.StartAsync();
        await site.ImportAsync();
        Assert.Equal(HttpStatusCode.NotFound, (await site.GetAsync("/guide/g/" + new string('A', 32))).Status);
        // BK-2 is cancelled on the booking side.
        Assert.Equal(HttpStatusCode.NotFound, (await site.GetAsync(await site.GuestPathAsync("BK-2"))).Status);

        // guest.list runs in admin mode, with the session cookie instead of the token, and the
        // last listed guest is taken as BK-1's.
        var path = await site.GuestPathAsync("BK-1");
        await site.SignInAsync();
        var id = (long)(await site.OpAsync("guest.list", admin: true))["data"]!.AsArray().Last()!["id"]!;
        await site.OpAsync("guest.revoke", new JsonObject { ["id"] = id }, admin: true);
        // Clearing the cookies also drops the guest cookie, so the revoked link is checked on its
        // own.
        site.ClearCookies();
        Assert.Equal(HttpStatusCode.NotFound, (await site.GetAsync(path)).Status);

        // A link past its departure plus the link days is over too.
        await site.SignInAsync();
        var old = await site.OpAsync("guest.create", new JsonObject
            { ["first_name"] = "Ivo", ["unit"] = "lavanda", ["arrival"] = TestSite.Day(-30), ["departure"] = TestSite.Day(-20) }, admin: true);
        site.ClearCookies();
        Assert.Equal(HttpStatusCode.NotFound, (await site.GetAsync(new Uri((string)old["data"]!["url"]!).PathAndQuery)).Status);
    }

    [Fact]
    public async Task Checkin_goes_to_the_path_the_booking_gives()
    {
        await using var site = await TestSite.StartAsync();
        await site.ImportAsync();
        var path = await site.GuestPathAsync("BK-1");
        // The guest page links to its checkin path, which redirects to the lodging checkin page
        // for the booking reference.
        Assert.Contains(path + "/checkin", (await site.GetAsync(path)).Body);
        var go = await site.GetAsync(path + "/checkin");
        Assert.Equal("/lodging/checkin/BK-1", TestSite.Location(go.Response));
        Assert.Contains("BK-1", (await site.GetAsync("/lodging/checkin/BK-1")).Body);
    }

    [Fact]
    public async Task Languages_translate_the_guide_and_app_mode_drops_the_layout()
    {
        await using var site = await TestSite.StartAsync();
        await site.ImportAsync();
        // The path prefix picks the language: /en gives English with a hreflang link to /hr, /hr
        // gives Croatian and the bare /guide gives German.
        var en = (await site.GetAsync("/en/guide")).Body;
        Assert.Contains("<html lang=\"en\"", en);
        Assert.Contains("Your accommodation", en);
        Assert.Contains("hreflang=\"hr\" href=\"/hr/guide\"", en);
        Assert.Contains("Vaš smještaj", (await site.GetAsync("/hr/guide")).Body);
        Assert.Contains("Ihre Unterkunft", (await site.GetAsync("/guide")).Body);
        Assert.Contains("<header>", en);

        await site.SignInAsync();
        // The app chrome setting, posted with the admin session, drops the header and puts the
        // logo and the language links into the unit page.
        await site.PostAsync("/admin/p/guestguide/_settings", new() { ["chrome"] = "app" });
        var app = (await site.GetAsync("/en/guide/lavanda")).Body;
        Assert.DoesNotContain("<header>", app);
        Assert.Contains("<img class=\"gg-hero-logo\" src=\"/uploads/logo.svg\"", app);
        Assert.Contains("gg-langs", app);
        Assert.Contains("href=\"/hr/guide/lavanda\"", app);
    }

    [Fact]
    public async Task Pages_carry_the_script_for_copy_buttons_and_chips()
    {
        await using var site = await TestSite.StartAsync();
        await site.ImportAsync();
        var card = await site.CardUrlAsync("lavanda");
        site.ClearCookies();
        await site.GetAsync(card);
        var body = (await site.GetAsync("/guide/lavanda")).Body;
        // Once the key cookie unlocks the page, the password sits in a data-gg-copy attribute and
        // the page script refers to the clipboard and the filter chips.
        Assert.Contains("data-gg-copy=\"sunce2026\"", body);
        Assert.Contains("navigator.clipboard", body);
        Assert.Contains("[data-gg-filter]", body);
    }
}
