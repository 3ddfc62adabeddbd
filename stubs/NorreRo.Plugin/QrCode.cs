// Stand-in for the host's SDK QR helper: encodes with QRCoder and draws the code as SVG.
using QRCoder;

namespace NorreRo.Plugin;

public sealed class QrCode
{
    readonly QRCodeData _data;
    QrCode(QRCodeData data) => _data = data;

    /// <summary>Encodes text; version -1 picks the smallest that fits. Too much data throws ArgumentException.</summary>
    public static QrCode Encode(string text, int version = -1)
    {
        try
        {
            using var generator = new QRCodeGenerator();
            return new QrCode(generator.CreateQrCode(text, QRCodeGenerator.ECCLevel.M, requestedVersion: version));
        }
        catch (QRCoder.Exceptions.DataTooLongException e)
        {
            throw new ArgumentException(e.Message, nameof(text), e);
        }
    }

    /// <summary>The code as an SVG element that scales to its container; border is the quiet zone on or off.</summary>
    public string ToSvg(int border = 4) =>
        new SvgQRCode(_data).GetGraphic(8, "#000000", "#ffffff", border > 0, SvgQRCode.SizingMode.ViewBoxAttribute);
}
