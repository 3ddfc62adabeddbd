/*
 * Turns operator-typed strings into HTML, links, slugs and keys through static, stateless helpers.
 * Render splits text into paragraphs and lists and passes each line to Inline, which escapes every
 * character and lets through only bold markers and links whose target passes SafeUrl. PlainText
 * and StripInline flatten the same syntax into text. SafeUrl is the shared gate under SafeImage,
 * MapUrl and Inline, and PhoneDigits feeds TelUrl and WhatsappUrl. The only shared state is the
 * fold table that Plain builds on first use; Slug runs Plain before it drops everything that is
 * not a letter or digit.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

using WebUtility = System.Net.WebUtility;

namespace NorreRo.Plugin.GuestGuide;

/// <summary>Pure text handling for the guide: escaping, safe links, transliteration and the key source. Everything public stays plain static so the rest of the plugin needs no instance.</summary>
public static class GuideText
{
    /// <summary>
    /// Null encodes as the empty string, so callers can pass optional fields straight in.
    /// </summary>
    public static string H(string? s) => WebUtility.HtmlEncode(s ?? "");

    /// <summary>
    /// Invariant culture keeps ids free of group separators, which also keeps the Fingerprint input
    /// the same on every server.
    /// </summary>
    public static string I(long n) => n.ToString(CultureInfo.InvariantCulture);

    /// <summary>Names come from the operator but are shown back to guests and to staff: one short line each.</summary>
    public static string Line(string? s, int max)
        => Clip((s ?? "").Replace('\r', ' ').Replace('\n', ' ').Trim(), max);

    /// <summary>
    /// Line endings are normalised before the trim, and the cut counts UTF-16 chars: a 300-char
    /// note with max 200 keeps its first 200.
    /// </summary>
    public static string Clip(string? s, int max)
    {
        var t = (s ?? "").Replace("\r\n", "\n").Replace('\r', '\n').Trim();
        return t.Length > max ? t[..max] : t;
    }

    /// <summary>Transliterated and lower-cased for robust lookups: <c>Zuflucht_Spa</c> and <c>zuflucht-spa</c> both become <c>zuflucht-spa</c>.</summary>
    public static string Slug(string? text)
    {
        var b = new StringBuilder();
        // Folding runs before lower-casing, so a letter with no fold entry stays non-ASCII and
        // falls into the separator branch.
        foreach (var ch in Plain(text ?? "").ToLowerInvariant())
        {
            if ((ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9')) b.Append(ch);
            else if (b.Length > 0 && b[^1] != '-') b.Append('-');
            // The check comes after the append, so the builder stops at exactly 60 chars; a dash
            // left at that end goes in the final Trim.
            if (b.Length >= 60) break;
        }
        return b.ToString().Trim('-');
    }

    /// <summary>Runs before <see cref="Slug"/>: accented letters are folded to their base letter and <c>ß</c> becomes <c>ss</c>, so <c>Zügelhilfe</c> finds <c>…/zugelhilfe</c>.</summary>
    public static string Plain(string text)
    {
        var b = new StringBuilder(text.Length);
        foreach (var ch in text)
        {
            // ASCII is copied unchanged, and other characters with no fold entry are kept as they
            // are.
            if (ch < 128) b.Append(ch);
            else if (Folds.TryGetValue(ch, out var r)) b.Append(r);
            else b.Append(ch);
        }
        return b.ToString();
    }

    /// <summary>Built once from the tuple table below.</summary>
    private static Dictionary<char, string>? _folds;
    /// <summary>
    /// Built on first access and reused on every later call.
    /// </summary>
    private static Dictionary<char, string> Folds => _folds ??= BuildFolds();

    private static Dictionary<char, string> BuildFolds()
    {
        var m = new Dictionary<char, string>();
        // Each tuple maps every character of its first string to its replacement, so "Ä" becomes
        // "A" and "æ" becomes "ae".
        foreach (var (from, to) in new[]
        {
            ("ÀÁÂÃÄÅĀĂĄ", "A"), ("àáâãäåāăą", "a"), ("ÇĆĈĊČ", "C"), ("çćĉċč", "c"),
            ("ĎĐ", "D"), ("ďđ", "d"), ("ÈÉÊËĒĔĖĘĚ", "E"), ("èéêëēĕėęě", "e"),
            ("ĜĞĠĢ", "G"), ("ĝğġģ", "g"), ("ĤĦ", "H"), ("ĥħ", "h"),
            ("ÌÍÎÏĨĪĬĮİ", "I"), ("ìíîïĩīĭįı", "i"), ("Ĵ", "J"), ("ĵ", "j"), ("Ķ", "K"), ("ķ", "k"),
            ("ĹĻĽĿŁ", "L"), ("ĺļľŀł", "l"), ("ÑŃŅŇ", "N"), ("ñńņň", "n"),
            ("ÒÓÔÕÖØŌŎŐ", "O"), ("òóôõöøōŏő", "o"), ("ŔŖŘ", "R"), ("ŕŗř", "r"),
            ("ŚŜŞŠȘ", "S"), ("śŝşšș", "s"), ("ŢŤŦȚ", "T"), ("ţťŧț", "t"),
            ("ÙÚÛÜŨŪŬŮŰŲ", "U"), ("ùúûüũūŭůűų", "u"), ("Ŵ", "W"), ("ŵ", "w"),
            ("ÝŸŶ", "Y"), ("ýÿŷ", "y"), ("ŹŻŽ", "Z"), ("źżž", "z"),
            ("Æ", "AE"), ("æ", "ae"), ("Œ", "OE"), ("œ", "oe"),
            ("ß", "ss"), ("Þ", "Th"), ("þ", "th"),
        })
            foreach (var c in from)
                m[c] = to;
        return m;
    }

    /// <summary>A short printable key. Readers type this from a note or a photo, so no look-alike letters: no <c>o</c>, <c>l</c>, <c>i</c>, <c>0</c> or <c>1</c>.</summary>
    public static string NewKey()
    {
        // 23 letters and the digits 2 to 9 give 31 symbols, so each random byte picks alpha[x %
        // 31].
        const string alpha = "abcdefghjkmnpqrstuvwxyz23456789";
        var b = new StringBuilder(10);
        // Ten random bytes give exactly ten key characters.
        foreach (var x in RandomNumberGenerator.GetBytes(10)) b.Append(alpha[x % alpha.Length]);
        return b.ToString();
    }

    /// <summary>The stored value is a hash that mixes the unit id with the key, so the key itself is not kept in clear.</summary>
    public static string Fingerprint(long unitId, string key)
        => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("guestguide:" + I(unitId) + ":" + key))).Substring(0, 32).ToLowerInvariant();

    /// <summary>
    /// FixedTimeEquals compares the UTF-8 bytes without stopping at the first difference, and
    /// returns false when the lengths differ.
    /// </summary>
    public static bool SameText(string a, string b)
        => CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(a), Encoding.UTF8.GetBytes(b));

    /// <summary>Operator-entered links are rendered as anchors, so only relative site paths, <c>mailto:</c>, <c>tel:</c> or absolute https URLs are kept.</summary>
    public static string SafeUrl(string? url)
    {
        var u = (url ?? "").Trim();
        // Empty input, anything over 1000 chars or any control character yields "", which every
        // caller reads as no link.
        if (u.Length == 0 || u.Length > 1000 || u.Any(char.IsControl)) return "";
        // A single leading slash is a site path; "//host" and "/\host" are turned away here, since
        // browsers read them as links to another host.
        if (u.StartsWith('/') && !u.StartsWith("//") && !u.StartsWith("/\\")) return u;
        if (u.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase) || u.StartsWith("tel:", StringComparison.OrdinalIgnoreCase)) return u;
        // Any scheme other than https, javascript: included, fails here; the returned value is the
        // Uri's own normalised text, not the raw input.
        return Uri.TryCreate(u, UriKind.Absolute, out var x) && x.Scheme == Uri.UriSchemeHttps && x.Host.Length > 0 ? x.ToString() : "";
    }

    /// <summary>What an operator may paste into CSS <c>url(…)</c>. A real URL has none of these characters, so anything else cannot introduce a second declaration.</summary>
    public static string CssUrl(string url)
        => url.Replace("\\", "%5C").Replace("'", "%27").Replace("\"", "%22").Replace("(", "%28").Replace(")", "%29").Replace("\n", "").Replace("\r", "");

    /// <summary>A section illustration may be a site upload or any absolute https URL. Anything else is dropped silently rather than failing the page.</summary>
    public static string SafeImage(string? url)
    {
        var u = SafeUrl(url);
        // Only two forms pass the SafeUrl result: a path under /uploads/ or an https URL, so
        // mailto:, tel: and other site paths give "".
        return u.StartsWith("/uploads/", StringComparison.Ordinal) || u.StartsWith("https://", StringComparison.Ordinal) ? u : "";
    }

    /// <summary>Digits of a phone number, with a leading plus for international numbers written as <c>+30…</c> or <c>0030…</c>. Nothing else leaks into a <c>tel:</c> or <c>wa.me</c> link.</summary>
    public static string PhoneDigits(string phone)
    {
        var p = (phone ?? "").Trim();
        var d = new StringBuilder();
        // A leading plus is kept; "0030 210…" becomes "+30210…" because the 00 prefix is swapped
        // for a plus before the digits are read.
        if (p.StartsWith('+')) d.Append('+');
        else if (p.StartsWith("00")) { d.Append('+'); p = p[2..]; }
        // Spaces, dashes, brackets and any later plus signs are dropped; only ASCII digits pass.
        foreach (var ch in p) if (ch is >= '0' and <= '9') d.Append(ch);
        // At least three digits are needed, with the plus not counted: "+12" gives "".
        return d.ToString().TrimStart('+').Length >= 3 ? d.ToString() : "";
    }

    public static string TelUrl(string phone) { var d = PhoneDigits(phone); return d.Length > 0 ? "tel:" + d : ""; }

    /// <summary>An international number is needed for <c>wa.me</c>; a local one is rejected rather than guessed.</summary>
    public static string WhatsappUrl(string phone)
    {
        var d = PhoneDigits(phone);
        // The length includes the plus, so seven digits is the minimum; "+30 6912345678" becomes a
        // wa.me link ending in 306912345678, and a number with no plus gives "".
        return d.StartsWith('+') && d.Length >= 8 ? "https://wa.me/" + d[1..] : "";
    }

    /// <summary>A map link for the arrival card. A stored URL wins, otherwise the address becomes a search query. Only https or a query, nothing the operator did not type.</summary>
    public static string MapUrl(string? mapUrl, string? address)
    {
        var safe = SafeUrl(mapUrl);
        // Only an https result counts, so a stored site path, mailto: or tel: value falls through
        // to the address search.
        if (safe.Length > 0 && safe.StartsWith("https://", StringComparison.Ordinal)) return safe;
        var a = (address ?? "").Trim();
        // Line breaks become spaces and the whole address is escaped as one query value; with
        // neither a usable URL nor an address the result is "".
        return a.Length > 0 ? "https://www.google.com/maps/search/?api=1&query=" + Uri.EscapeDataString(a.Replace('\n', ' ')) : "";
    }

    /// <summary>The payload that a scanner turns into joined WiFi. The semicolons and backslashes that belong to the format itself are escaped so a network name cannot end the payload early.</summary>
    public static string WifiPayload(string ssid, string password)
    {
        // Each backslash, semicolon, comma, colon or double quote gets a backslash in front, so
        // SSID "a;b" becomes "a\;b".
        string E(string s) => new string(s.SelectMany(c => c is '\\' or ';' or ',' or ':' or '"' ? new[] { '\\', c } : new[] { c }).ToArray());
        // A non-empty password selects WPA; an empty one gives an open-network payload with no P
        // field.
        return password.Length > 0 ? $"WIFI:T:WPA;S:{E(ssid)};P:{E(password)};;" : $"WIFI:T:nopass;S:{E(ssid)};;";
    }

    /// <summary>The deliberately small markdown the operator forms produce: paragraphs, <c>- </c> lists, <c>**bold**</c> and <c>[text](url)</c>. Every character the operator typed is escaped first, so nothing here can turn into tags or an event handler.</summary>
    public static string Render(string? text)
    {
        // CR and CRLF are normalised to LF, so the split below sees one line per row from any
        // source.
        var src = (text ?? "").Replace("\r\n", "\n").Replace('\r', '\n').Trim();
        if (src.Length == 0) return "";
        var sb = new StringBuilder();
        var para = new List<string>();
        var list = new List<string>();
        void FlushPara()
        {
            if (para.Count == 0) return;
            // The lines of one paragraph are joined with <br>, so single newlines survive and only
            // a blank line starts a new paragraph.
            sb.Append("<p>").Append(string.Join("<br>", para.Select(Inline))).Append("</p>");
            para.Clear();
        }
        void FlushList()
        {
            if (list.Count == 0) return;
            sb.Append("<ul>");
            foreach (var l in list) sb.Append("<li>").Append(Inline(l)).Append("</li>");
            sb.Append("</ul>");
            list.Clear();
        }
        foreach (var raw in src.Split('\n'))
        {
            var line = raw.Trim();
            // A blank line ends both the open paragraph and the open list.
            if (line.Length == 0) { FlushPara(); FlushList(); continue; }
            // Any of the three markers starts an item after flushing the paragraph, so "Hi\n- a\n-
            // b" gives "<p>Hi</p><ul><li>a</li><li>b</li></ul>"; "**bold**" is not a marker
            // because its second char is not a space.
            if (line.StartsWith("- ") || line.StartsWith("• ") || line.StartsWith("* ")) { FlushPara(); list.Add(line[2..].Trim()); continue; }
            // A plain line closes an open list first, which keeps the output in the same order as
            // the source.
            FlushList();
            para.Add(line);
        }
        // Both flushes are needed at the end, because the last block has no blank line after it.
        FlushPara();
        FlushList();
        return sb.ToString();
    }

    /// <summary>Newlines, markdown list markers and link syntax flattened for text that is embedded where a tag would be escaped, as inside a JSON-LD element. Bullets stay bullets, link targets go.</summary>
    public static string PlainText(string? text)
    {
        var sb = new StringBuilder();
        // Blank lines stay as empty lines, so the paragraph breaks remain in the flattened text.
        foreach (var raw in (text ?? "").Replace("\r", "").Split('\n'))
        {
            var line = raw.Trim();
            if (line.StartsWith("- ") || line.StartsWith("• ") || line.StartsWith("* ")) line = "• " + line[2..].Trim();
            sb.Append(StripInline(line)).Append('\n');
        }
        return sb.ToString().Trim();
    }

    private static string StripInline(string s)
    {
        var sb = new StringBuilder();
        for (int i = 0; i < s.Length;)
        {
            // Every double asterisk is removed, whether or not it has a partner.
            if (s[i] == '*' && i + 1 < s.Length && s[i + 1] == '*') { i += 2; continue; }
            // A complete link is replaced by its text and the target is dropped; a bracket with no
            // link shape stays as a character.
            if (s[i] == '[' && LinkAt(s, i) is var (t, _, rest)) { sb.Append(t); i = rest; continue; }
            sb.Append(s[i++]);
        }
        return sb.ToString();
    }

    private static string Inline(string s)
    {
        var sb = new StringBuilder();
        bool bold = false;
        for (int i = 0; i < s.Length;)
        {
            if (s[i] == '*' && i + 1 < s.Length && s[i + 1] == '*')
            {
                // Once bold is open, the next double asterisk closes it.
                if (bold) { sb.Append("</strong>"); bold = false; i += 2; continue;}
                // It opens only if another "**" follows with at least one char between, so "a **
                // b" and "****" stay literal asterisks.
                if (s.IndexOf("**", i + 2, StringComparison.Ordinal) > i + 2) { sb.Append("<strong>"); bold = true; i += 2; continue; }
            }
            if (s[i] == '[' && LinkAt(s, i) is var (text, url, rest))
            {
                // The target must pass SafeUrl; if it fails, the link text is still shown as
                // escaped plain text.
                var href = SafeUrl(url);
                if (href.Length > 0)
                {
                    // Only https targets open in a new tab with rel=noopener; site paths, mailto:
                    // and tel: open in place.
                    var external = href.StartsWith("https://", StringComparison.Ordinal);
                    // Both href and text are HTML-encoded, and the link text is not scanned for
                    // bold markers.
                    sb.Append("<a href=\"").Append(H(href)).Append('"').Append(external ? " target=\"_blank\" rel=\"noopener\"" : "").Append('>').Append(H(text)).Append("</a>");
                }
                else sb.Append(H(text));
                i = rest;
                continue;
            }
            // Every other character is encoded on its own, so operator text can never form a tag.
            sb.Append(H(s[i].ToString()));
            i++;
        }
        // Closes a strong that is still open, so the element is always closed.
        if (bold) sb.Append("</strong>");
        return sb.ToString();
    }

    /// <summary><c>[text](url)</c> starting at <c>at</c>, as the text, the raw url and the index just after the parenthesis. Null when the brackets are unbalanced, so a stray <c>[</c> stays a character.</summary>
    private static (string Text, string Url, int End)? LinkAt(string s, int at)
    {
        // The text runs to the first ] after the bracket, and a ( must follow it directly.
        var close = s.IndexOf(']', at + 1);
        if (close < 0 || close + 1 >= s.Length || s[close + 1] != '(') return null;
        // The target ends at the first ), so a target that contains a ) is cut short there.
        var end = s.IndexOf(')', close + 2);
        if (end < 0) return null;
        var text = s[(at + 1)..close];
        // "[Map](/m)" at index 0 gives ("Map", "/m", 9); empty text or a nested [ gives null.
        return text.Length == 0 || text.Contains('[') ? null : (text, s[(close + 2)..end], end + 1);
    }
}
