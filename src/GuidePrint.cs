/*
 * Prints the units' QR cards as a PDF: one page per unit, either an A6 card or an A4 tent card that
 * is folded in the middle, its upper half drawn upside down so that both faces stand upright. A
 * card carries a coloured band with the unit's name, the QR code of the unit's guide address with
 * its key, and the Wi-Fi name, password and joining QR where the unit has them. Texts come from the
 * guestguide.card.* keys in the card's language, with an optional English line beneath. Fonts are
 * DejaVu, read from the system's font folder through a font resolver.
 */
using System.Globalization;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using QRCoder;

namespace NorreRo.Plugin.GuestGuide;

/// <summary>The printed cards and the addresses they carry.</summary>
public static class GuidePrint
{
    /// <summary>The setting with the cards' colour, "#rrggbb".</summary>
    public const string ColorKey = "cardColor";
    public const string DefaultColor = "#0f766e";
    /// <summary>The setting with the guide's own https address.</summary>
    public const string GuestUrlKey = "guestUrl";

    /// <summary>
    /// Where the cards and the guest links point: the guestUrl setting when it is an absolute https
    /// address without a query, else the site's origin + /guide, in the locale's language folder.
    /// </summary>
    public static string GuestBase(IPluginContext ctx, string locale)
    {
        // Trailing slashes are dropped so the joins below produce exactly one slash.
        var ext = (ctx.Settings.Get(GuestUrlKey) ?? "").Trim().TrimEnd('/');
        if (Uri.TryCreate(ext, UriKind.Absolute, out var u) && u.Scheme == "https" && u.Query.Length == 0)
            // Endet die Adresse auf «/guide», steht der Sprachordner davor.
            return ext.EndsWith("/guide", StringComparison.Ordinal)
                ? ext[..^"/guide".Length] + GuidePublic.Prefix(ctx, locale) + "/guide"
                : ext + GuidePublic.Prefix(ctx, locale);
        return ctx.Site.Origin.TrimEnd('/') + GuidePublic.Url(ctx, null, null, locale);
    }

    /// <summary>The unit's guide address with its QR key, as the card's code carries it.</summary>
    public static string CardUrl(IPluginContext ctx, Unit u, string locale)
        => GuestBase(ctx, locale) + "/" + u.Slug + "?k=" + Uri.EscapeDataString(u.QrKey);

    /// <summary>One page per unit; format "tent" gives the folded card, anything else A6.</summary>
    public static async Task<byte[]> PdfAsync(IPluginContext ctx, IReadOnlyList<Unit> units, string format, string lang,
        bool english, CancellationToken ct)
    {
        Fonts.Use();
        // The unit's name is printed in the card's language where it has a translation.
        var texts = lang == GuideView.DefaultLocale(ctx) ? GuideTexts.None : await new GuideStore(ctx.Data).TextsAsync(lang, ct);
        var color = Color(ctx.Settings.Get(ColorKey));
        // The English line is left out where the card is English already.
        english = english && lang.Split('-')[0] != "en";
        using var doc = new PdfDocument();
        foreach (var u in units)
        {
            var page = doc.AddPage();
            var tent = format == "tent";
            page.Width = XUnit.FromMillimeter(tent ? 210 : 105);
            page.Height = XUnit.FromMillimeter(tent ? 297 : 148);
            using var g = XGraphics.FromPdfPage(page);
            var card = new Card(texts.For(u, lang), CardUrl(ctx, u, lang), lang, english, color);
            if (!tent)
            {
                card.Draw(g, new XRect(0, 0, page.Width.Point, page.Height.Point));
                continue;
            }
            // The fold runs across the middle: the lower half faces the guest, the upper half is
            // turned round so that it reads from the other side.
            var half = page.Height.Point / 2;
            card.Draw(g, new XRect(0, half, page.Width.Point, half));
            var state = g.Save();
            g.RotateAtTransform(180, new XPoint(page.Width.Point / 2, half / 2));
            card.Draw(g, new XRect(0, 0, page.Width.Point, half));
            g.Restore(state);
            g.DrawLine(new XPen(XColors.LightGray, 0.5) { DashStyle = XDashStyle.Dash }, 0, half, page.Width.Point, half);
        }
        using var stream = new MemoryStream();
        doc.Save(stream, false);
        return stream.ToArray();
    }

    /// <summary>A "#rrggbb" colour, or the default one for anything else.</summary>
    static XColor Color(string? text)
    {
        var t = (text ?? "").Trim().TrimStart('#');
        if (t.Length != 6 || !int.TryParse(t, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var rgb))
            return Color(DefaultColor);
        return XColor.FromArgb((rgb >> 16) & 0xff, (rgb >> 8) & 0xff, rgb & 0xff);
    }

    /// <summary>One card face, drawn into whatever rectangle it is given.</summary>
    sealed record Card(Unit Unit, string Url, string Lang, bool English, XColor Color)
    {
        const string Family = "DejaVu Sans";
        static readonly double Mm = XUnit.FromMillimeter(1).Point;

        string Text(string key) => GuideStrings.Text(Lang, key);
        string En(string key) => GuideStrings.Text("en", key);

        public void Draw(XGraphics g, XRect r)
        {
            var accent = new XSolidBrush(Color);
            var pad = 6 * Mm;
            // The band with the kicker and the unit's name.
            var band = new XRect(r.X, r.Y, r.Width, 20 * Mm);
            g.DrawRectangle(accent, band);
            Line(g, Text("guestguide.card.kicker").ToUpperInvariant(), 7, true, XBrushes.White, band.X + pad, band.Y + 3.5 * Mm, band.Width - 2 * pad);
            Line(g, Unit.Name, 15, true, XBrushes.White, band.X + pad, band.Y + 8 * Mm, band.Width - 2 * pad);

            // Portrait: the QR on top, the texts below it. Landscape: the QR left, the texts right.
            var body = new XRect(r.X + pad, band.Bottom + pad, r.Width - 2 * pad, r.Bottom - band.Bottom - 2 * pad);
            var portrait = r.Height > r.Width;
            var qr = portrait ? Math.Min(body.Width * 0.8, body.Height * 0.5) : Math.Min(body.Height, body.Width * 0.45);
            var qrX = portrait ? body.X + (body.Width - qr) / 2 : body.X;
            Qr(g, Url, qrX, body.Y, qr);
            var x = portrait ? body.X : body.X + qr + pad;
            var y = portrait ? body.Y + qr + 3 * Mm : body.Y;
            var w = portrait ? body.Width : body.Right - x;

            y = Line(g, Text("guestguide.card.scan"), 10, true, accent, x, y, w);
            if (English) y = Line(g, En("guestguide.card.scan"), 7.5, false, XBrushes.Gray, x, y, w);
            y += 3 * Mm;

            if (Unit.WifiName.Length == 0 && Unit.WifiPass.Length == 0) return;
            // The Wi-Fi joining code sits at the end of the Wi-Fi lines, as tall as they are.
            var joins = Unit.WifiName.Length > 0 && Unit.WifiQr;
            var wifiQr = joins ? Math.Min(22 * Mm, w * 0.35) : 0;
            var textW = w - (joins ? wifiQr + 2 * Mm : 0);
            var top = y;
            if (Unit.WifiName.Length > 0)
            {
                y = Line(g, Label("guestguide.card.wifi"), 7, false, XBrushes.Gray, x, y, textW);
                y = Line(g, Unit.WifiName, 11, true, XBrushes.Black, x, y, textW);
            }
            if (Unit.WifiPass.Length > 0)
            {
                y = Line(g, Label("guestguide.card.password"), 7, false, XBrushes.Gray, x, y + Mm, textW);
                Line(g, Unit.WifiPass, 11, true, XBrushes.Black, x, y, textW);
            }
            if (joins)
                Qr(g, GuideText.WifiPayload(Unit.WifiName, Unit.WifiPass), x + w - wifiQr, top, wifiQr);
        }

        /// <summary>A label, with its English word beside it when the card asks for that and it differs.</summary>
        string Label(string key) => English && En(key) != Text(key) ? Text(key) + " · " + En(key) : Text(key);

        /// <summary>
        /// One line of text from (x, y), shrunk until it fits the width; returns the y below it.
        /// </summary>
        static double Line(XGraphics g, string text, double size, bool bold, XBrush brush, double x, double y, double width)
        {
            var style = bold ? XFontStyleEx.Bold : XFontStyleEx.Regular;
            var font = new XFont(Family, size, style);
            while (size > 5 && g.MeasureString(text, font).Width > width)
                font = new XFont(Family, size -= 0.5, style);
            g.DrawString(text, font, brush, new XRect(x, y, width, font.Height), XStringFormats.TopLeft);
            return y + font.Height * 1.15;
        }

        /// <summary>A QR code of the text, its dark modules drawn as runs per row.</summary>
        static void Qr(XGraphics g, string text, double x, double y, double size)
        {
            using var generator = new QRCodeGenerator();
            var m = generator.CreateQrCode(text, QRCodeGenerator.ECCLevel.M).ModuleMatrix;
            var cell = size / m.Count;
            for (var row = 0; row < m.Count; row++)
                for (var col = 0; col < m.Count; col++)
                {
                    if (!m[row][col]) continue;
                    var start = col;
                    while (col + 1 < m.Count && m[row][col + 1]) col++;
                    g.DrawRectangle(XBrushes.Black, x + start * cell, y + row * cell, (col - start + 1) * cell, cell);
                }
        }
    }

    /// <summary>DejaVu Sans from Debian's fonts-dejavu-core, regular and bold.</summary>
    sealed class Fonts : IFontResolver
    {
        const string Folder = "/usr/share/fonts/truetype/dejavu/";
        static readonly object Gate = new();

        /// <summary>Installs the resolver once, before the first card is drawn.</summary>
        public static void Use()
        {
            lock (Gate)
                if (GlobalFontSettings.FontResolver is not Fonts) GlobalFontSettings.FontResolver = new Fonts();
        }

        public FontResolverInfo? ResolveTypeface(string familyName, bool bold, bool italic) =>
            new(bold ? "DejaVuSans-Bold" : "DejaVuSans");

        public byte[]? GetFont(string faceName) => File.ReadAllBytes(Folder + faceName + ".ttf");
    }
}
