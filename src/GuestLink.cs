/*
 * An immutable value-compared record whose only computed member derives booking origin from Ref.
 */
namespace NorreRo.Plugin.GuestGuide;

public sealed record GuestLink(
    long Id,
    string FirstName,
    long UnitId,
    DateOnly Arrival,
    DateOnly Departure,
    string Locale,
    string ArrivalTime,
    string Source,
    string Ref,
    bool Checkin,
    DateTime? Created,
    bool Revoked)
{
    /// <summary>
    /// Only the length is checked, so a whitespace-only Ref still counts.
    /// </summary>
    public bool FromBooking => Ref.Length > 0;
}
