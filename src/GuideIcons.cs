/*
 * The icon choices the admin forms offer, each a Tabler class and the key of its name in
 * GuideStrings.cs. The four sets follow the groups of the icon texts there: house rules, the
 * arrival notes, the review links and the sections and places. Every class passes
 * GuideActions.CleanIcon unchanged, so a choice is stored as it is offered.
 */
namespace NorreRo.Plugin.GuestGuide;

/// <summary>Icon choices per form: (Tabler class, guestguide.icon.* key).</summary>
public static class GuideIcons
{
    /// <summary>For the entries of a rules section.</summary>
    public static readonly (string Class, string Label)[] Rules =
    [
        ("ti-smoking-no", "guestguide.icon.noSmoking"), ("ti-paw-off", "guestguide.icon.noPets"),
        ("ti-paw", "guestguide.icon.pets"), ("ti-volume-off", "guestguide.icon.quiet"),
        ("ti-confetti-off", "guestguide.icon.noParty"), ("ti-users", "guestguide.icon.visitors"),
        ("ti-pool", "guestguide.icon.pool"), ("ti-recycle", "guestguide.icon.waste"),
        ("ti-bulb", "guestguide.icon.energy"), ("ti-air-conditioning", "guestguide.icon.aircon"),
        ("ti-shoe", "guestguide.icon.shoes"), ("ti-bath", "guestguide.icon.towels"),
        ("ti-grill", "guestguide.icon.grill"), ("ti-flame-off", "guestguide.icon.noFire"),
        ("ti-key", "guestguide.icon.key"), ("ti-clock", "guestguide.icon.time"),
        ("ti-mood-kid", "guestguide.icon.children"), ("ti-parking", "guestguide.icon.parking"),
    ];

    /// <summary>For the notes of an arrival section: how to get there and in.</summary>
    public static readonly (string Class, string Label)[] Info =
    [
        ("ti-info-circle", "guestguide.icon.info"), ("ti-car", "guestguide.icon.car"),
        ("ti-plane", "guestguide.icon.plane"), ("ti-bus", "guestguide.icon.bus"),
        ("ti-ship", "guestguide.icon.ferry"), ("ti-door", "guestguide.icon.door"),
        ("ti-map-pin", "guestguide.icon.place"),
    ];

    /// <summary>For the review links of a closing section.</summary>
    public static readonly (string Class, string Label)[] Review =
    [
        ("ti-brand-google", "guestguide.icon.google"), ("ti-brand-airbnb", "guestguide.icon.airbnb"),
        ("ti-star", "guestguide.icon.star"), ("ti-world", "guestguide.icon.web"),
    ];

    /// <summary>For sections themselves and for places, help and other listed entries.</summary>
    public static readonly (string Class, string Label)[] Section =
    [
        ("ti-home", "guestguide.icon.home"), ("ti-list-check", "guestguide.icon.rules"),
        ("ti-lifebuoy", "guestguide.icon.help"), ("ti-beach", "guestguide.icon.beach"),
        ("ti-shopping-cart", "guestguide.icon.shopping"), ("ti-tools-kitchen-2", "guestguide.icon.food"),
        ("ti-glass-cocktail", "guestguide.icon.bar"), ("ti-coffee", "guestguide.icon.coffee"),
        ("ti-route", "guestguide.icon.trip"), ("ti-bike", "guestguide.icon.bike"),
        ("ti-trekking", "guestguide.icon.hiking"), ("ti-pill", "guestguide.icon.pharmacy"),
        ("ti-stethoscope", "guestguide.icon.doctor"), ("ti-heart", "guestguide.icon.heart"),
        ("ti-sun", "guestguide.icon.sun"), ("ti-building-monument", "guestguide.icon.sights"),
        ("ti-wifi", "guestguide.icon.wifi"),
    ];
}
