using System.Text.Json.Nodes;

namespace NorreRo.Plugin.GuestGuide;

/// <summary>
/// Один объект размещения — квартира или дом.
/// </summary>
public sealed record Unit(
    long Id,
    string Slug,
    string Name,
    string Summary,
    string Image,
    string WifiName,
    string WifiPass,
    string Access,
    string CheckIn,
    string CheckOut,
    string CheckoutNotes,
    string Appliances,
    string SecretMode,
    string QrKey,
    bool WifiQr,
    string Source,
    long Sort,
    bool Active,
    string ObTravel = "",
    string ObCheckin = "",
    string ObKeys = ""
)
{
    /// <summary>Открыты ли пароли в этом юните.</summary>
    public bool Open => SecretMode == "open";

    /// <summary>Есть ли у юнита секреты: пароль Wi-Fi или доступ.</summary>
    public bool HasSecrets => WifiPass.Length > 0 || Access.Length > 0;
}
