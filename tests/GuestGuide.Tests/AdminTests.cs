// Admins' jobs: the admin section's pages, through the host stand-in's sign-in and renderer.
using System.Net;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using UglyToad.PdfPig;

namespace GuestGuide.Tests;

/// <summary>
/// Each test starts its own site through SignedInAsync and disposes it at the end with await using.
/// The unit ids 1 and 2, section id 7 and the names asserted below are the data the tests expect
/// after ImportAsync; creating, moving or deleting one changes what the later lines of that same
/// test see.
/// </summary>
public class AdminTests
{
    /// <summary>
    /// Prefix of the plug-in's admin pages; every admin path below is A plus a sub-route such as
    /// "/units/1" or "/_settings".
    /// </summary>
    const string A = "/admin/p/guestguide";

    /// <summary>
    /// Awaits StartAsync, then ImportAsync, then SignInAsync, so the admin GETs and POSTs that
    /// follow run on a site that has already been imported and signed in.
    /// </summary>
    static async Task<TestSite> SignedInAsync()
    {
        var site = await TestSite.StartAsync();
        await site.ImportAsync();
        await site.SignInAsync();
        return site;
    }

    /// <summary>
    /// Lets an assertion read the page a post leads to. On a 302 it follows the Location header
    /// with one GET and returns that page's body, which is where the redirect's message (for
    /// example "Gespeichert.") is shown. On any other status it returns the post's own body, such
    /// as a form sent back with an error. Only one redirect is followed.
    /// </summary>
    static async Task<string> PostPageAsync(TestSite site, string path, Dictionary<string, string> form)
    {
        var r = await site.PostAsync(path, form);
        return r.StatusCode == HttpStatusCode.Redirect
            ? (await site.GetAsync(TestSite.Location(r)!)).Body
            : await r.Content.ReadAsStringAsync();
    }

    [Fact]
    public async Task Units_list_orders_and_imports_marking_those_taken_in()
    {
        await using var site = await SignedInAsync();
        // The body is raw HTML, so the middle dot and ü appear as the entities &#183; and &#252;.
        // The imported unit is expected to be marked as already taken over, and its checkbox is
        // expected not to be ticked.
        var list = (await site.GetAsync(A + "/units")).Body;
        Assert.Contains("href=\"/guide\"", list);
        Assert.Contains("Apartment Lavanda &#183; Villa Test (schon &#252;bernommen)", list);
        Assert.DoesNotContain("checked> Apartment Lavanda", list);

        // "down" on unit 1 should move Apartment Lavanda below Studio Ruzmarin; the order is
        // checked by where each name first appears in the page.
        var moved = await PostPageAsync(site, A + "/units", new() { ["action"] = "down", ["id"] = "1" });
        Assert.True(moved.IndexOf("Studio Ruzmarin", StringComparison.Ordinal) < moved.IndexOf("Apartment Lavanda", StringComparison.Ordinal));
        // An import with no src_… checkbox is refused. Ticking the already imported source updates
        // the existing unit instead of creating one, which gives "0 angelegt, 1 aktualisiert.".
        Assert.Contains("Keine Unterkunft ausgew", await PostPageAsync(site, A + "/units", new() { ["action"] = "import" }));
        Assert.Contains("0 angelegt, 1 aktualisiert.", await PostPageAsync(site, A + "/units", new() { ["action"] = "import", ["src_booking:lavanda"] = "1" }));
    }

    [Fact]
    public async Task A_unit_is_created_edited_translated_rekeyed_and_deleted()
    {
        await using var site = await SignedInAsync();
        // Id 0 means a new unit. A name of one space is refused, and the form comes back still
        // holding the typed summary.
        var refused = await PostPageAsync(site, A + "/units/0", new() { ["lang"] = "de", ["name"] = " ", ["summary"] = "Typed", ["action"] = "save" });
        Assert.Contains("Bitte einen Namen eingeben.", refused);
        Assert.Contains("value=\"Typed\"", refused);

        // Read through Location rather than PostPageAsync, because the redirect target is the new
        // unit's own page URL, which the rest of the test reuses.
        var created = await site.PostAsync(A + "/units/0", new() { ["lang"] = "de", ["name"] = "Villa Mare", ["wifi_name"] = "Mare", ["wifi_pass"] = "pw", ["active"] = "1", ["action"] = "save" });
        var url = TestSite.Location(created)!;
        var page = (await site.GetAsync(url)).Body;
        Assert.Contains("Gespeichert.", page);
        Assert.Contains("<svg", page);
        // The test expects the slug villa-mare from the name "Villa Mare". It captures the
        // guest-link key after "k=" so it can check later that the key has changed.
        var key = Regex.Match(page, "/guide/villa-mare\\?k=([a-z0-9]+)").Groups[1].Value;

        // Saving with lang=en stores an English name. The German default route still shows "Villa
        // Mare", and the /en route shows "Villa Sea".
        await PostPageAsync(site, url, new() { ["lang"] = "en", ["name"] = "Villa Sea", ["action"] = "save" });
        Assert.Contains("value=\"Villa Sea\"", (await site.GetAsync(url + "?lang=en")).Body);
        Assert.Contains("Villa Sea", (await site.GetAsync("/en/guide/villa-mare")).Body);
        Assert.Contains("Villa Mare", (await site.GetAsync("/guide/villa-mare")).Body);

        // "newKey" replaces the key, so the page no longer holds the old "k=" value.
        var rekeyed = await PostPageAsync(site, url, new() { ["action"] = "newKey" });
        Assert.DoesNotContain("k=" + key, rekeyed);

        // HtmlDecode is needed because ö may be sent as an entity. After the delete, the unit's
        // public guide answers 404.
        Assert.Contains("gelöscht", System.Net.WebUtility.HtmlDecode(await PostPageAsync(site, url, new() { ["action"] = "delete" })));
        Assert.Equal(HttpStatusCode.NotFound, (await site.GetAsync("/guide/villa-mare")).Status);
    }

    [Fact]
    public async Task Deleting_a_unit_takes_its_id_and_texts_out_of_sections_and_entries()
    {
        await using var site = await SignedInAsync();
        // Operation results carry their object under "data". The section is linked to units 1 and
        // 2, and the entry only to unit 1.
        var section = (long)(await site.OpAsync("section.create", new JsonObject { ["kind"] = "places", ["title"] = "Both", ["units"] = new JsonArray(1, 2) }))["data"]!["id"]!;
        var entry = (long)(await site.OpAsync("entry.create", new JsonObject { ["section"] = "food", ["name"] = "Only 1", ["units"] = new JsonArray(1) }))["data"]!["id"]!;
        await site.OpAsync("unit.update", new JsonObject { ["id"] = 1, ["locale"] = "en", ["summary"] = "English" });

        // Deleting unit 1 should remove its id from the section, leaving [2], and keep the section
        // active. The entry, which had no other unit, should turn inactive. The unit's English
        // summary should disappear from the translations page.
        await site.PostAsync(A + "/units/1", new() { ["action"] = "delete" });
        var s = (await site.OpAsync("section.read", new JsonObject { ["id"] = section }))["data"]!;
        Assert.Equal([2L], s["units"]!.AsArray().Select(x => (long)x!));
        Assert.True((bool)s["active"]!);
        Assert.False((bool)(await site.OpAsync("entry.read", new JsonObject { ["id"] = entry }))["data"]!["active"]!);
        Assert.DoesNotContain("English", (await site.GetAsync(A + "/translations")).Body);
    }

    [Fact]
    public async Task Card_pdfs_carry_the_unit_its_code_and_wifi()
    {
        await using var site = await SignedInAsync();
        // Read through site.Client so the raw PDF bytes and the content type stay available. The
        // PDF is opened with PdfPig.
        var a6 = await site.Client.GetAsync(A + "/units/1/card");
        Assert.Equal("application/pdf", a6.Content.Headers.ContentType!.MediaType);
        using (var pdf = PdfDocument.Open(await a6.Content.ReadAsByteArrayAsync()))
        {
            Assert.Equal(1, pdf.NumberOfPages);
            var text = pdf.GetPage(1).Text;
            Assert.Contains("Apartment Lavanda", text);
            // After the unit name is cut out of the text, "Lavanda" still has to appear, so the
            // card shows the name a second time elsewhere, apart from the title.
            Assert.Contains("Lavanda", text.Replace("Apartment Lavanda", ""));
            Assert.Contains("sunce2026", text);
            // Drawn paths on the page stand for the vector-drawn code.
            Assert.NotEmpty(pdf.GetPage(1).ExperimentalAccess.Paths);
            // Width is in points; dividing by 72 and multiplying by 25.4 gives millimetres.
            // Precision 0 rounds both values to whole numbers, so about 297.6 pt gives 105 mm, the
            // A6 width.
            Assert.Equal(105, pdf.GetPage(1).Width / 72 * 25.4, 0);
        }
        var tent = await site.Client.GetAsync(A + "/units/1/card?format=tent");
        using (var pdf = PdfDocument.Open(await tent.Content.ReadAsByteArrayAsync()))
        {
            // The tent format is 210 mm wide and repeats the card, so "sunce2026" occurs twice on
            // its single page.
            Assert.Equal(2, Regex.Matches(pdf.GetPage(1).Text, "sunce2026").Count);
            Assert.Equal(210, pdf.GetPage(1).Width / 72 * 25.4, 0);
        }
        Assert.Equal(HttpStatusCode.NotFound, (await site.GetAsync(A + "/units/99/card")).Status);
    }

    [Fact]
    public async Task Access_page_changes_the_wifi_of_a_unit()
    {
        await using var site = await SignedInAsync();
        // The access page lists each unit's Wi-Fi fields; Ruzmarin is the Wi-Fi name the test
        // expects from the imported data.
        Assert.Contains("value=\"Ruzmarin\"", (await site.GetAsync(A + "/access")).Body);
        // Changes unit 1's Wi-Fi name and password and clears its access text. Afterwards its
        // public page shows the new password, and the test expects the gg-wifiqr details block to
        // be absent.
        var saved = await PostPageAsync(site, A + "/access", new() { ["id"] = "1", ["wifi_name"] = "Lavanda", ["wifi_pass"] = "novo2027", ["access"] = "", ["action"] = "save" });
        Assert.Contains("gespeichert", saved);
        var page = (await site.GetAsync("/guide/lavanda/apartment")).Body;
        Assert.Contains("novo2027", page);
        Assert.DoesNotContain("<details class=\"gg-wifiqr\">", page);
    }

    [Fact]
    public async Task Guests_get_a_link_shown_once_and_can_be_renewed_revoked_and_deleted()
    {
        await using var site = await SignedInAsync();
        // Guest id 0 creates a guest. The reply shows the share link once, as a full URL with the
        // hr locale prefix and a token of letters, digits, "_" and "-". The regex keeps only the
        // path.
        var share = await PostPageAsync(site, A + "/guests/0", new()
            { ["first_name"] = "Herr Ivo Ivić", ["unit_id"] = "2", ["arrival"] = TestSite.Day(1), ["departure"] = TestSite.Day(3), ["locale"] = "hr", ["action"] = "save" });
        var link = Regex.Match(share, "https://villa.test(/hr/guide/g/[A-Za-z0-9_-]+)").Groups[1].Value;
        Assert.NotEmpty(link);
        // The test expects the WhatsApp greeting to use only "Ivo" out of "Herr Ivo Ivić".
        Assert.Contains("https://wa.me/?text=Pozdrav%20Ivo", share);
        Assert.Contains("Ivo", (await site.GetAsync(A + "/guests")).Body);
        Assert.Equal(HttpStatusCode.OK, (await site.GetAsync(link)).Status);

        // Guest 1 is the guest just created. "renew" issues a new link, so the old path answers
        // 404. "revoke" then shows the guest as "Gesperrt", and "delete" removes them from the
        // list.
        var renewed = await PostPageAsync(site, A + "/guests/1", new() { ["action"] = "renew" });
        Assert.DoesNotContain(link, renewed);
        Assert.Equal(HttpStatusCode.NotFound, (await site.GetAsync(link)).Status);
        Assert.Contains("Gesperrt", await PostPageAsync(site, A + "/guests/1", new() { ["action"] = "revoke" }));
        await PostPageAsync(site, A + "/guests/1", new() { ["action"] = "delete" });
        Assert.DoesNotContain("Ivo", (await site.GetAsync(A + "/guests")).Body);
    }

    [Fact]
    public async Task Sections_list_switches_orders_and_starts_a_section_of_a_kind()
    {
        await using var site = await SignedInAsync();
        // The start page links to the food page once an entry exists. Toggling section 7, which
        // the tests treat as that food section, removes the link.
        await site.OpAsync("entry.create", new JsonObject { ["section"] = "food", ["name"] = "Konoba" });
        Assert.Contains("href=\"/guide/info/food\"", (await site.GetAsync("/guide")).Body);
        await site.PostAsync(A + "/sections", new() { ["action"] = "toggle", ["id"] = "7" });
        Assert.DoesNotContain("href=\"/guide/info/food\"", (await site.GetAsync("/guide")).Body);

        // "up" on section 2 places its edit link before section 1's in the returned list.
        var list = await PostPageAsync(site, A + "/sections", new() { ["action"] = "up", ["id"] = "2" });
        Assert.True(list.IndexOf("href=\"/admin/p/guestguide/sections/2\"", StringComparison.Ordinal) < list.IndexOf("href=\"/admin/p/guestguide/sections/1\"", StringComparison.Ordinal));
        // A post with only a kind and no action returns the new-section form for that kind. It
        // carries the kind as a field and adds the closing kind's book_url input.
        var form = await PostPageAsync(site, A + "/sections/0", new() { ["kind"] = "closing" });
        Assert.Contains("name=\"kind\" value=\"closing\"", form);
        Assert.Contains("name=\"book_url\"", form);
    }

    [Fact]
    public async Task A_section_is_created_edited_translated_and_deleted_with_its_entries()
    {
        await using var site = await SignedInAsync();
        // unit_2 ticked alone limits the section to unit 2. Its page is reachable under ruzmarin
        // and answers 404 under lavanda. The phone number is rendered as a tel: link without
        // spaces, so "+385 91 234 5678" becomes "+385912345678".
        var created = await site.PostAsync(A + "/sections/0", new()
            { ["lang"] = "de", ["kind"] = "help", ["title"] = "Hilfe", ["host_phone"] = "+385 91 234 5678", ["unit_2"] = "1", ["active"] = "1", ["action"] = "save" });
        var url = TestSite.Location(created)!;
        // The redirect URL ends in the section id. The slug is read back through section.read
        // because it is not part of that URL.
        var slug = (await site.OpAsync("section.read", new JsonObject { ["id"] = long.Parse(url.Split('/')[^1]) }))["data"]!["slug"]!.ToString();
        Assert.Contains("tel:+385912345678", (await site.GetAsync("/guide/ruzmarin/" + slug)).Body);
        Assert.Equal(HttpStatusCode.NotFound, (await site.GetAsync("/guide/lavanda/" + slug)).Status);

        await PostPageAsync(site, url, new() { ["lang"] = "en", ["title"] = "Help!", ["action"] = "save" });
        Assert.Contains("Help!", (await site.GetAsync("/en/guide/ruzmarin/" + slug)).Body);
        // The entry is attached by the section id taken from the URL, and then listed on the
        // section's admin page.
        await site.PostAsync(A + "/entries/0", new() { ["section"] = url.Split('/')[^1], ["name"] = "Pharmacy", ["action"] = "save" });
        Assert.Contains("Pharmacy", (await site.GetAsync(url)).Body);

        // Deleting the section also drops its entries, so "Pharmacy" leaves the translations page.
        await site.PostAsync(url, new() { ["action"] = "delete" });
        Assert.Equal(HttpStatusCode.NotFound, (await site.GetAsync("/guide/ruzmarin/" + slug)).Status);
        Assert.DoesNotContain("Pharmacy", (await site.GetAsync(A + "/translations")).Body);
    }

    [Fact]
    public async Task An_entry_is_created_saved_and_new_edited_translated_and_deleted()
    {
        await using var site = await SignedInAsync();
        // "saveNew" redirects to a blank entry form with the same section preselected.
        var next = await site.PostAsync(A + "/entries/0", new()
            { ["lang"] = "de", ["section"] = "7", ["name"] = "Konoba", ["category"] = "Restaurant", ["active"] = "1", ["action"] = "saveNew" });
        Assert.Equal(A + "/entries/0?section=7", TestSite.Location(next));
        // An empty name is refused, and the typed category "Bar" stays in the form.
        var refused = await PostPageAsync(site, A + "/entries/0", new() { ["lang"] = "de", ["section"] = "7", ["name"] = "", ["category"] = "Bar", ["action"] = "save" });
        Assert.Contains("Bitte einen Namen eingeben.", refused);
        Assert.Contains("value=\"Bar\"", refused);

        // Entry 1 is the Konoba saved above. The second post stores only the English name, and
        // each locale's food page shows its own name.
        await PostPageAsync(site, A + "/entries/1", new() { ["lang"] = "de", ["name"] = "Konoba Marina", ["category"] = "Restaurant", ["active"] = "1", ["action"] = "save" });
        await PostPageAsync(site, A + "/entries/1", new() { ["lang"] = "en", ["section"] = "7", ["name"] = "Marina tavern", ["action"] = "save" });
        Assert.Contains("Marina tavern", (await site.GetAsync("/en/guide/info/food")).Body);
        Assert.Contains("Konoba Marina", (await site.GetAsync("/guide/info/food")).Body);

        // With its only entry deleted, the food page is expected to answer 404.
        await site.PostAsync(A + "/entries/1", new() { ["action"] = "delete" });
        Assert.Equal(HttpStatusCode.NotFound, (await site.GetAsync("/guide/info/food")).Status);
    }

    [Fact]
    public async Task Translations_page_lists_what_is_untranslated()
    {
        await using var site = await SignedInAsync();
        // A summary saved without a locale leaves unit 2 untranslated, so the page links to its
        // English edit form. After the English name and summary are stored, the English link goes,
        // while the hr link remains.
        await site.OpAsync("unit.update", new JsonObject { ["id"] = 2, ["summary"] = "Studio" });
        var page = (await site.GetAsync(A + "/translations")).Body;
        Assert.Contains("href=\"/admin/p/guestguide/units/2?lang=en\"", page);
        await site.OpAsync("unit.update", new JsonObject { ["id"] = 2, ["locale"] = "en", ["name"] = "Studio R", ["summary"] = "Studio" });
        page = (await site.GetAsync(A + "/translations")).Body;
        Assert.DoesNotContain("units/2?lang=en", page);
        Assert.Contains("units/2?lang=hr", page);
    }

    [Fact]
    public async Task Print_makes_one_pdf_of_all_active_units_and_shows_the_card_address()
    {
        await using var site = await SignedInAsync();
        // The print page shows the guest address that goes on the cards, by default the site
        // origin plus /guide.
        var page = (await site.GetAsync(A + "/print")).Body;
        Assert.Contains("https://villa.test/guide", page);
        // a6 cards in hr with en=1 redirect to one PDF. It has two pages, one for each unit
        // expected to be active, and each page carries the Croatian "Skenirajte" line and the
        // English Wi-Fi line.
        var go = await site.PostAsync(A + "/print", new() { ["format"] = "a6", ["lang"] = "hr", ["en"] = "1" });
        var pdf = await site.Client.GetAsync(TestSite.Location(go));
        using var doc = PdfDocument.Open(await pdf.Content.ReadAsByteArrayAsync());
        Assert.Equal(2, doc.NumberOfPages);
        Assert.Contains("Skenirajte", doc.GetPage(1).Text);
        Assert.Contains("Scan for Wi-Fi", doc.GetPage(1).Text);

        // Storing guestUrl replaces the address shown on the print page.
        await site.PostAsync(A + "/_settings", new() { ["guestUrl"] = "https://guide.villa.test/guide" });
        Assert.Contains("https://guide.villa.test/guide", (await site.GetAsync(A + "/print")).Body);
    }

    [Fact]
    public async Task Dashboard_tile_counts_active_units_and_sections()
    {
        await using var site = await SignedInAsync();
        // With unit 2 deleted through the operation, the tile counts 1 unit. "9 Abschnitte
        // sichtbar" is the visible section count the test expects from the imported data.
        // HtmlDecode turns the ü entity back into a letter.
        await site.OpAsync("unit.delete", new JsonObject { ["id"] = 2 });
        var page = System.Net.WebUtility.HtmlDecode((await site.GetAsync("/admin")).Body);
        Assert.Contains("<b>1</b> Unterkünfte in der Gästemappe", page);
        Assert.Contains("9 Abschnitte sichtbar", page);
    }

    [Fact]
    public async Task Settings_are_stored_and_read_back()
    {
        await using var site = await SignedInAsync();
        var page = (await site.GetAsync(A + "/_settings")).Body;
        // linkDays shows 14 until it is set. Once it is stored as 3, the settings form reads 3
        // back, the unitList select marks "own", and the guests page states 3 days after
        // departure.
        Assert.Contains("name=\"linkDays\" value=\"14\"", page);
        await site.PostAsync(A + "/_settings", new() { ["linkDays"] = "3", ["unitList"] = "own" });
        page = (await site.GetAsync(A + "/_settings")).Body;
        Assert.Contains("name=\"linkDays\" value=\"3\"", page);
        Assert.Contains("<option value=\"own\" selected>", page);
        Assert.Contains("3 Tage nach der Abreise", (await site.GetAsync(A + "/guests")).Body);
    }
}
