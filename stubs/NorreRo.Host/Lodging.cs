// Stand-in for the site's lodging (booking) plug-in: answers lodging.units, lodging.stay and
// lodging.checkin from its data file (source, house, address, units, bookings), read anew on each
// event, and serves a plain page at the check-in path it hands out.
using System.Net;
using System.Text.Json.Nodes;
using NorreRo.Plugin;

namespace NorreRo.Host;

public sealed class Lodging(string file)
{
    public const string CheckinPath = "/lodging/checkin/";

    JsonObject Read() => File.Exists(file) && JsonNode.Parse(File.ReadAllText(file)) is JsonObject o ? o : new JsonObject();

    static string S(JsonNode? n, string key) => n?[key] is JsonValue v && v.TryGetValue<string>(out var s) ? s : "";

    JsonObject? Booking(JsonObject data, JsonNode? payload) =>
        (data["bookings"] as JsonArray)?.OfType<JsonObject>().FirstOrDefault(b => S(b, "ref") == S(payload, "ref") && S(b, "ref").Length > 0);

    public IEnumerable<(string Name, PluginEventHandler Handler)> Answerers =>
    [
        ("lodging.units", (_, _, _) => Task.FromResult<JsonNode?>(Units(Read()))),
        ("lodging.stay", (_, p, _) => Task.FromResult<JsonNode?>(Stay(Read(), p))),
        ("lodging.checkin", (_, p, _) => Task.FromResult<JsonNode?>(Checkin(Read(), p))),
    ];

    /// <summary>Every unit with the house's name and address.</summary>
    static JsonObject Units(JsonObject data) => new()
    {
        ["source"] = S(data, "source"),
        ["units"] = new JsonArray([.. ((data["units"] as JsonArray) ?? []).OfType<JsonObject>().Select(u => (JsonNode)new JsonObject
        {
            ["key"] = S(u, "key"), ["name"] = S(u, "name"), ["house"] = S(data, "house"), ["summary"] = S(u, "summary"),
            ["image"] = S(u, "image"), ["check_in"] = S(u, "check_in"), ["check_out"] = S(u, "check_out"),
            ["wifi"] = S(u, "wifi"), ["access"] = S(u, "access"), ["address"] = S(data, "address"),
        })]),
    };

    /// <summary>A booking's status, dates and unit; null for a reference it does not know.</summary>
    JsonObject? Stay(JsonObject data, JsonNode? payload) => Booking(data, payload) is { } b ? new JsonObject
    {
        ["status"] = S(b, "status"), ["arrival"] = S(b, "arrival"), ["departure"] = S(b, "departure"),
        ["unit"] = S(b, "unit"), ["source"] = S(data, "source"),
    } : null;

    /// <summary>
    /// Whether the booking has an online check-in ("open" or "done") and whether it is done; asked
    /// to mint, it hands out the path of its check-in page.
    /// </summary>
    JsonObject? Checkin(JsonObject data, JsonNode? payload)
    {
        if (Booking(data, payload) is not { } b) return null;
        var state = S(b, "checkin");
        var mint = payload?["mint"] is JsonValue v && v.TryGetValue<bool>(out var m) && m;
        return new JsonObject
        {
            ["available"] = state is "open" or "done",
            ["done"] = state == "done",
            ["path"] = mint && state is "open" or "done" ? CheckinPath + Uri.EscapeDataString(S(b, "ref")) : "",
        };
    }

    /// <summary>The plain check-in page of one booking.</summary>
    public string? Page(string reference)
    {
        var data = Read();
        if (Booking(data, new JsonObject { ["ref"] = reference }) is not { } b) return null;
        string H(string s) => WebUtility.HtmlEncode(s);
        return $"<!doctype html><html><head><meta charset=\"utf-8\"><title>Check-in {H(reference)}</title></head><body>"
            + $"<h1>Online check-in</h1><p>Booking {H(reference)}: {H(S(b, "name"))}, {H(S(b, "unit"))}, {H(S(b, "arrival"))} – {H(S(b, "departure"))}</p>"
            + $"<p>Check-in: {H(S(b, "checkin"))}</p></body></html>";
    }
}
