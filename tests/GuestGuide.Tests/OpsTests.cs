// Callers' jobs: the webhook operations with their undo, and the host's calls into the plug-in.
using System.Net;
using System.Text.Json.Nodes;

namespace GuestGuide.Tests;

/// <summary>
/// Operations go through the webhook endpoint. Token calls act as a non-admin, while calls with
/// admin: true send no token and rely on the session cookie from SignInAsync. Each undo object's
/// name and args are replayed as a new operation.
/// </summary>
public class OpsTests
{
    /// <summary>
    /// Reads a member as a string, giving null when either the node or the key is missing.
    /// </summary>
    static string? S(JsonNode? n, string key) => (string?)n?[key];

    [Fact]
    public async Task Unit_operations_create_read_change_and_undo()
    {
        await using var site = await TestSite.StartAsync();
        // Nothing is imported here, so the unit list starts empty. The wifi_pass given to
        // unit.create is not stored, as wifi_pass_set stays false.
        var created = await site.OpAsync("unit.create", new JsonObject { ["name"] = "Villa Mare", ["wifi_name"] = "Mare", ["wifi_pass"] = "ignored" });
        Assert.Equal("applied", S(created, "status"));
        var id = (long)created["data"]!["id"]!;
        Assert.False((bool)created["data"]!["wifi_pass_set"]!);

        // The undo of this update restores both the old name and the empty summary. The slug
        // villa-mare, made from the first name, survives the rename.
        var changed = await site.OpAsync("unit.update", new JsonObject { ["id"] = id, ["name"] = "Villa Sea", ["summary"] = "Big" });
        Assert.Equal("Villa Sea", S(changed["data"], "name"));
        var undo = changed["undo"]!;
        await site.OpAsync(S(undo, "name")!, undo["args"]!.AsObject());
        var read = await site.OpAsync("unit.read", new JsonObject { ["slug"] = "villa-mare" });
        Assert.Equal("Villa Mare", S(read["data"], "name"));
        Assert.Equal("", S(read["data"], "summary"));

        // An update with a locale writes a translation that unit.read returns for that locale; an
        // unknown locale such as xx fails.
        var en = await site.OpAsync("unit.update", new JsonObject { ["id"] = id, ["locale"] = "en", ["name"] = "Villa Sea" });
        Assert.Equal("applied", S(en, "status"));
        Assert.Equal("Villa Sea", S((await site.OpAsync("unit.read", new JsonObject { ["id"] = id, ["locale"] = "en" }))["data"], "name"));
        Assert.Equal("failed", S(await site.OpAsync("unit.update", new JsonObject { ["id"] = id, ["locale"] = "xx", ["name"] = "X" }), "status"));

        // Deleting the unit makes its public page 404, and its undo brings the page back with 200.
        var off = await site.OpAsync("unit.delete", new JsonObject { ["id"] = id });
        Assert.Equal(HttpStatusCode.NotFound, (await site.GetAsync("/guide/villa-mare")).Status);
        await site.OpAsync(S(off["undo"], "name")!, off["undo"]!["args"]!.AsObject());
        Assert.Equal(HttpStatusCode.OK, (await site.GetAsync("/guide/villa-mare")).Status);

        // Replaying the create's undo last removes the unit itself, which leaves the list empty.
        await site.OpAsync(S(created["undo"], "name")!, created["undo"]!["args"]!.AsObject());
        Assert.Empty((await site.OpAsync("unit.list"))["data"]!.AsArray());
    }

    [Fact]
    public async Task Secrets_are_for_admins_only_and_their_undo_restores_them()
    {
        await using var site = await TestSite.StartAsync();
        await site.ImportAsync();
        // Token calls are not admin, so both reading and setting secrets fail.
        Assert.Equal("failed", S(await site.OpAsync("unit.secrets", new JsonObject { ["id"] = 1 }), "status"));
        Assert.Equal("failed", S(await site.OpAsync("unit.set_secrets", new JsonObject { ["id"] = 1, ["wifi_pass"] = "x" }), "status"));

        await site.SignInAsync();
        // The undo of set_secrets restores the imported password and the access text stored under
        // the de locale.
        var set = await site.OpAsync("unit.set_secrets", new JsonObject { ["id"] = 1, ["wifi_pass"] = "neu2027", ["new_key"] = true }, admin: true);
        Assert.Equal("applied", S(set, "status"));
        Assert.Equal("neu2027", S((await site.OpAsync("unit.secrets", new JsonObject { ["id"] = 1 }, admin: true))["data"], "wifi_pass"));
        await site.OpAsync(S(set["undo"], "name")!, set["undo"]!["args"]!.AsObject(), admin: true);
        var back = (await site.OpAsync("unit.secrets", new JsonObject { ["id"] = 1 }, admin: true))["data"]!;
        Assert.Equal("sunce2026", S(back, "wifi_pass"));
        Assert.Equal("Key box 4711", S(back["access"], "de"));
    }

    [Fact]
    public async Task Import_takes_the_offered_units_once()
    {
        await using var site = await TestSite.StartAsync();
        var first = await site.OpAsync("unit.import");
        // The first import creates lavanda and ruzmarin and reports this in German. It marks each
        // source as booking:<key> and splits the Wi-Fi block so that the name is Lavanda.
        Assert.Equal("2 Unterkünfte angelegt, 0 aktualisiert.", S(first, "message"));
        var lavanda = first["data"]![0]!;
        Assert.Equal("booking:lavanda", S(lavanda, "source"));
        Assert.Equal("Lavanda", S(lavanda, "wifi_name"));
        // The only list limits a second import to one source, which already exists and so counts
        // as updated.
        Assert.Equal("0 Unterkünfte angelegt, 1 aktualisiert.",
            S(await site.OpAsync("unit.import", new JsonObject { ["only"] = new JsonArray("booking:ruzmarin") }), "message"));
        // The first import's undo removes both units, even after the second import has touched one
        // of them.
        await site.OpAsync(S(first["undo"], "name")!, first["undo"]!["args"]!.AsObject());
        Assert.Empty((await site.OpAsync("unit.list"))["data"]!.AsArray());
    }

    [Fact]
    public async Task Section_operations_create_move_switch_off_and_undo()
    {
        await using var site = await TestSite.StartAsync();
        // The bare icon name beach is stored as ti-beach, and a kind the plug-in does not know
        // fails.
        var created = await site.OpAsync("section.create", new JsonObject { ["kind"] = "places", ["title"] = "Beaches", ["icon"] = "beach" });
        Assert.Equal("ti-beach", S(created["data"], "icon"));
        Assert.Equal("failed", S(await site.OpAsync("section.create", new JsonObject { ["kind"] = "nope" }), "status"));
        var id = (long)created["data"]!["id"]!;

        // Title and intro written with locale en read back under en.
        var update = await site.OpAsync("section.update", new JsonObject { ["id"] = id, ["intro"] = "Sand", ["locale"] = "en", ["title"] = "Beaches!" });
        Assert.Equal("applied", S(update, "status"));
        var read = (await site.OpAsync("section.read", new JsonObject { ["id"] = id, ["locale"] = "en" }))["data"]!;
        Assert.Equal("Beaches!", S(read, "title"));
        Assert.Equal("Sand", S(read, "intro"));

        // The new section comes last, so moving it by -1 puts it at index Count - 2. Its undo
        // restores the original order exactly.
        var before = (await site.OpAsync("section.list"))["data"]!.AsArray().Select(s => (long)s!["id"]!).ToList();
        var moved = await site.OpAsync("section.move", new JsonObject { ["id"] = id, ["by"] = -1 });
        var after = (await site.OpAsync("section.list"))["data"]!.AsArray().Select(s => (long)s!["id"]!).ToList();
        Assert.Equal(before.Count - 2, after.IndexOf(id));
        await site.OpAsync(S(moved["undo"], "name")!, moved["undo"]!["args"]!.AsObject());
        Assert.Equal(before, (await site.OpAsync("section.list"))["data"]!.AsArray().Select(s => (long)s!["id"]!).ToList());

        // The seeded sections already hold the slug beaches, so the title Beaches gets beaches-2.
        // Delete only marks the section inactive and its undo reactivates it, while the create's
        // undo removes it so that read fails.
        var off = await site.OpAsync("section.delete", new JsonObject { ["slug"] = "beaches-2" });
        Assert.False((bool)(await site.OpAsync("section.read", new JsonObject { ["id"] = id }))["data"]!["active"]!);
        await site.OpAsync(S(off["undo"], "name")!, off["undo"]!["args"]!.AsObject());
        Assert.True((bool)(await site.OpAsync("section.read", new JsonObject { ["id"] = id }))["data"]!["active"]!);
        await site.OpAsync(S(created["undo"], "name")!, created["undo"]!["args"]!.AsObject());
        Assert.Equal("failed", S(await site.OpAsync("section.read", new JsonObject { ["id"] = id }), "status"));
    }

    [Fact]
    public async Task Entry_operations_create_move_switch_off_and_undo()
    {
        await using var site = await TestSite.StartAsync();
        // A javascript: link is stored as empty, and the apartment section accepts no entries.
        var created = await site.OpAsync("entry.create", new JsonObject { ["section"] = "food", ["name"] = "Konoba", ["web_url"] = "javascript:x" });
        var id = (long)created["data"]!["id"]!;
        Assert.Equal("", S(created["data"], "web_url"));
        Assert.Equal("failed", S(await site.OpAsync("entry.create", new JsonObject { ["section"] = "apartment", ["name"] = "X" }), "status"));

        // Changing the section moves the entry from food to beaches; the undo moves it back and
        // clears the hours.
        var moved = await site.OpAsync("entry.update", new JsonObject { ["id"] = id, ["section"] = "beaches", ["hours"] = "12-23" });
        Assert.Single((await site.OpAsync("entry.list", new JsonObject { ["section"] = "beaches" }))["data"]!.AsArray());
        await site.OpAsync(S(moved["undo"], "name")!, moved["undo"]!["args"]!.AsObject());
        var read = (await site.OpAsync("entry.read", new JsonObject { ["id"] = id }))["data"]!;
        Assert.Equal("", S(read, "hours"));
        Assert.Single((await site.OpAsync("entry.list", new JsonObject { ["section"] = "food" }))["data"]!.AsArray());

        var off = await site.OpAsync("entry.delete", new JsonObject { ["id"] = id });
        // Deleting the same entry again answers skipped-exists instead of failing.
        Assert.Equal("skipped-exists", S(await site.OpAsync("entry.delete", new JsonObject { ["id"] = id }), "status"));
        await site.OpAsync(S(off["undo"], "name")!, off["undo"]!["args"]!.AsObject());
        await site.OpAsync(S(created["undo"], "name")!, created["undo"]!["args"]!.AsObject());
        Assert.Empty((await site.OpAsync("entry.list", new JsonObject { ["section"] = "food" }))["data"]!.AsArray());
    }

    [Fact]
    public async Task Guest_operations_are_for_admins_and_undo_their_changes()
    {
        await using var site = await TestSite.StartAsync();
        await site.ImportAsync();
        // Without an admin session even listing guests fails.
        Assert.Equal("failed", S(await site.OpAsync("guest.list"), "status"));
        await site.SignInAsync();
        // The English stay two to four days ahead gets a link with the /en prefix, while a
        // departure before the arrival fails.
        var created = await site.OpAsync("guest.create", new JsonObject
            { ["first_name"] = "Anna", ["unit"] = "lavanda", ["arrival"] = TestSite.Day(2), ["departure"] = TestSite.Day(4), ["locale"] = "en" }, admin: true);
        var id = (long)created["data"]!["id"]!;
        Assert.Contains("/en/guide/g/", S(created["data"], "url"));
        Assert.Equal("failed", S(await site.OpAsync("guest.create", new JsonObject
            { ["first_name"] = "Bo", ["unit"] = "lavanda", ["arrival"] = TestSite.Day(4), ["departure"] = TestSite.Day(2) }, admin: true), "status"));

        // The update's undo restores the departure to Day(4). The revoke's undo returns the state
        // to coming, since the stay has not begun.
        var update = await site.OpAsync("guest.update", new JsonObject { ["id"] = id, ["departure"] = TestSite.Day(6) }, admin: true);
        Assert.Equal(TestSite.Day(6), S(update["data"], "departure"));
        await site.OpAsync(S(update["undo"], "name")!, update["undo"]!["args"]!.AsObject(), admin: true);
        var revoke = await site.OpAsync("guest.revoke", new JsonObject { ["id"] = id }, admin: true);
        Assert.Equal("revoked", S((await site.OpAsync("guest.read", new JsonObject { ["id"] = id }, admin: true))["data"], "state"));
        await site.OpAsync(S(revoke["undo"], "name")!, revoke["undo"]!["args"]!.AsObject(), admin: true);
        var read = (await site.OpAsync("guest.read", new JsonObject { ["id"] = id }, admin: true))["data"]!;
        Assert.Equal("coming", S(read, "state"));
        Assert.Equal(TestSite.Day(4), S(read, "departure"));

        await site.OpAsync(S(created["undo"], "name")!, created["undo"]!["args"]!.AsObject(), admin: true);
        Assert.Empty((await site.OpAsync("guest.list", admin: true))["data"]!.AsArray());
    }

    [Fact]
    public async Task A_booking_asks_for_a_guest_link_through_the_event()
    {
        await using var site = await TestSite.StartAsync();
        await site.ImportAsync();
        var ask = new JsonObject { ["source"] = "booking", ["unit"] = "lavanda", ["ref"] = "BK-9" };
        // The event answers with an array holding one available item for a known unit and nothing
        // for an unknown one.
        Assert.True((bool)(await site.EventAsync("lodging.guide_link", ask))[0]!["available"]!);
        ask["unit"] = "nowhere";
        Assert.Empty(await site.EventAsync("lodging.guide_link", ask));

        var path = await site.GuestPathAsync("BK-9");
        Assert.StartsWith("/guide/g/", path);
        // The same booking asked again keeps one guest, whose earlier link still opens.
        await site.GuestPathAsync("BK-9", departure: 6);
        // The repeated request for BK-9 with a later departure still leaves one guest, named from
        // the booking, and the first path still opens.
        await site.SignInAsync();
        var guests = (await site.OpAsync("guest.list", admin: true))["data"]!.AsArray();
        Assert.Single(guests);
        Assert.Equal("Anna", S(guests[0], "first_name"));
        Assert.Equal(HttpStatusCode.OK, (await site.GetAsync(path)).Status);
    }

    [Fact]
    public async Task Start_seeds_sections_and_keys_and_the_daily_purge_removes_old_guests()
    {
        // A fresh database is seeded with nine sections, the fifth of which has the slug beaches.
        var dir = Directory.CreateTempSubdirectory("gg-").FullName;
        await using var site = await TestSite.StartAsync(dir: dir);
        var sections = (await site.OpAsync("section.list"))["data"]!.AsArray();
        Assert.Equal(9, sections.Count);
        Assert.Equal("beaches", S(sections[4], "slug"));

        await site.ImportAsync();
        // The undo args of unit.update hold the whole stored row. Replaying them through
        // unit.restore with an empty qr_key leaves unit 1 without a key, which start fills with
        // ten characters.
        var unit = await site.OpAsync("unit.update", new JsonObject { ["id"] = 1, ["summary"] = "x" });
        var state = unit["undo"]!["args"]!.AsObject();
        state["row"]!["qr_key"] = "";
        await site.OpAsync("unit.restore", state);
        await site.SignInAsync();
        // Ivo left 16 days ago and Ana 14. With a 14-day window as in RulesTests, DeleteFrom gives
        // Day(-1) for Ivo, already past, and Day(1) for Ana.
        var old = await site.OpAsync("guest.create", new JsonObject
            { ["first_name"] = "Ivo", ["unit"] = "lavanda", ["arrival"] = TestSite.Day(-30), ["departure"] = TestSite.Day(-16) }, admin: true);
        Assert.Equal("applied", S(old, "status"));
        await site.OpAsync("guest.create", new JsonObject
            { ["first_name"] = "Ana", ["unit"] = "lavanda", ["arrival"] = TestSite.Day(-20), ["departure"] = TestSite.Day(-14) }, admin: true);

        await site.RestartAsync();
        await site.SignInAsync();
        // The restart does not seed the sections a second time.
        Assert.Equal(9, (await site.OpAsync("section.list"))["data"]!.AsArray().Count);
        Assert.Matches("k=[a-z2-9]{10}$", (await site.CardUrlAsync("lavanda")));
        var left = (await site.OpAsync("guest.list", admin: true))["data"]!.AsArray();
        Assert.Equal(["Ana"], left.Select(g => S(g, "first_name")));
    }
}
