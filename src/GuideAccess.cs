/*
 * Guards a unit's protected details: Take checks a QR key from the query, stores a fingerprint of
 * the unit id and key in a cookie, and redirects, and HasKey later matches that cookie against the
 * fingerprint. Wrong keys are counted per client IP in one shared dictionary that Blocked reads.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using NorreRo.Plugin;
using NorreRo.Plugin.Models;

namespace NorreRo.Plugin.GuestGuide
{
    public static class GuideAccess
    {
        public const int MaxWrongPerHour = 10;
        public const string UnitListKey = "unitList";
        public static readonly TimeSpan CookieAge = TimeSpan.FromDays(30);
        private static readonly ConcurrentDictionary<string, (int Count, DateTime Start)> Wrong = new();

        public static string CookieName(Unit u) => "u" + GuideText.I(u.Id);

        public static bool Unlocked(IPluginContext ctx, Unit u, GuestLink guest = null) =>
            u.Open || !u.HasSecrets || ctx.User.IsAdmin || HasKey(ctx, u) || guest?.UnitId == u.Id;

        public static bool HasKey(IPluginContext ctx, Unit u) =>
            u.QrKey.Length > 0 &&
            GuideText.SameText(ctx.Request.Cookie(CookieName(u)), GuideText.Fingerprint(u.Id, u.QrKey));


        public static bool OwnOnly(IPluginContext ctx) =>
            ctx.Settings.Get(UnitListKey) == "own";

        /// <summary>
        /// When the setting is not "own", every unit is listed.
        /// </summary>
        public static bool MaySee(IPluginContext ctx, Unit u, GuestLink guest = null) =>
            !OwnOnly(ctx) || u.Open || ctx.User.IsAdmin || HasKey(ctx, u) || guest?.UnitId == u.Id;

        public static PluginResult Take(IPluginContext ctx, Unit u, string cleanPath)
        {
            string key = ctx.Request.Q("k").Trim();
            bool blocked = Blocked(ctx);
            bool ok = !blocked && u.QrKey.Length > 0 && key.Length > 0 && GuideText.SameText(key, u.QrKey);
            // The redirect drops the key from the address, and the headers keep it out of
            // referrers and caches.
            var result = PluginResult.Redirect(cleanPath)
                .WithHeader("Referrer-Policy", "no-referrer")
                .WithHeader("Cache-Control", "no-store");
            if (ok) return result.WithCookie(CookieName(u), GuideText.Fingerprint(u.Id, u.QrKey), CookieAge);
            // A blocked client gets no cookie even with the right key, and its misses are not
            // counted.
            if (!blocked && key.Length > 0) CountWrong(ctx);
            return result;
        }

        public static bool Blocked(IPluginContext ctx)
        {
            var now = DateTime.UtcNow;
            return Wrong.TryGetValue(ctx.Request.ClientIp, out var item) &&
                   item.Start > now.AddHours(-1) && item.Count >= MaxWrongPerHour;
        }

        public static void CountWrong(IPluginContext ctx)
        {
            var now = DateTime.UtcNow;
            // The window starts at the first miss: misses at 10:00 and 10:50 share it, and one
            // after 11:00 restarts at one.
            Wrong.AddOrUpdate(ctx.Request.ClientIp, _ => (1, now), (_, old) =>
                old.Start > now.AddHours(-1) ? (old.Count + 1, old.Start) : (1, now));
            // Expired entries are swept only once more than 10000 addresses are held.
            if (Wrong.Count <= 10000) return;
            foreach (var k in Wrong.Where(x => x.Value.Start < now.AddHours(-1)).Select(x => x.Key).ToList())
                Wrong.TryRemove(k, out _);
        }

        public static void Reset() => Wrong.Clear();
    }
}
