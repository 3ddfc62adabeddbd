using System.Collections.Generic;
using System.Linq;

namespace NorreRo.Plugin.GuestGuide;

/// <summary>Uma entrada do guest guide.</summary>
public sealed record Entry(
    long Id,
    long SectionId,
    string Name,
    string Text,
    string Category,
    string Icon,
    string Image,
    string Address,
    string MapUrl,
    string Phone,
    string Whatsapp,
    string WebUrl,
    string Hours,
    string Distance,
    string Discount,
    IReadOnlyList<long> Units,
    long Sort,
    bool Active)
{
    /// Restrita a unidades específicas? Lista vazia = vale para todas.
    public bool AppliesTo(long unitId) => Units.Count == 0 || unitId == 0 || Units.Contains(unitId);
}
