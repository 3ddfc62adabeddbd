/*
 * Holds what every guide page shares: the app-mode setting key, the main stylesheet and the
 * browser script. The stylesheet defines its colours, fonts and radius once as --gg-* variables on
 * .gg. Each variable reads a --guide-* override first, then the site theme's own variable, then a
 * fixed default: --gg-accent takes --guide-accent, else --accent, else #0f766e. --gg-soft is
 * derived as 9% of the accent mixed into the background, so it follows any accent a host sets. The
 * script is read from an embedded resource on first use and cached for every later page.
 */
namespace NorreRo.Plugin.GuestGuide;

public static partial class GuidePublic
{
  /// <summary>The setting that turns on the installable app's chrome: no site
  /// layout around the guide, the site's logo on top and a discreet language
  /// row instead. Off unless the host turns it on, so an existing site is
  /// unchanged.</summary>
  public const string ChromeKey = "chrome";

  /// <summary>The whole stylesheet of the guide. A host that wants different
  /// colours or shapes overrides the variables it asks for instead of writing
  /// CSS: every accent and surface the guide uses reads one of these.</summary>
  public const string Css = """
.gg-wrap{padding:16px 0 48px}
.gg{--gg-accent:var(--guide-accent,var(--accent,#0f766e));--gg-ink:var(--guide-ink,var(--ink,#1f2937));--gg-muted:var(--guide-muted,var(--muted,#6b7280));--gg-line:var(--guide-line,var(--line,rgba(0,0,0,.1)));--gg-bg:var(--guide-bg,var(--bg,#fff));--gg-soft:var(--guide-soft,color-mix(in srgb,var(--gg-accent) 9%,var(--gg-bg)));--gg-on-accent:var(--guide-on-accent,var(--btn-text,#fff));--gg-head:var(--guide-font-head,var(--font-head,inherit));--gg-r:var(--guide-radius,18px);
max-width:760px;margin:0 auto;padding:0 16px;color:var(--gg-ink);display:flex;flex-direction:column;gap:16px}
.gg h1,.gg h2{font-family:var(--gg-head);margin:0;line-height:1.2}
.gg h1{font-size:clamp(1.6rem,6vw,2.3rem)}.gg h2{font-size:1.1rem}
.gg small{display:block;font-size:.78rem;color:var(--gg-muted);text-transform:none;letter-spacing:0}
.gg a{color:inherit}
.gg-top{display:flex;align-items:center;justify-content:space-between;gap:12px;min-height:36px}.gg-top-end{justify-content:flex-end}
.gg-langs{display:flex;gap:4px;flex-wrap:wrap;margin-left:auto}
.gg-langs a{font-size:.75rem;font-weight:700;text-decoration:none;padding:5px 9px;border-radius:999px;border:1px solid var(--gg-line);color:var(--gg-muted)!important}
.gg-langs a.is-on{background:var(--gg-accent);border-color:var(--gg-accent);color:var(--gg-on-accent)!important}
.gg-app{padding-top:12px}
.gg-hero-logo{display:block;max-height:54px;max-width:60%;margin-bottom:12px;background:#fff;border-radius:10px;padding:6px 10px}
.gg-back{display:inline-flex;align-items:center;gap:6px;text-decoration:none;font-weight:600;color:var(--gg-accent)!important;padding:8px 0}
.gg-hero{position:relative;border-radius:var(--gg-r);overflow:hidden;background:linear-gradient(135deg,var(--gg-accent),color-mix(in srgb,var(--gg-accent) 55%,#000));color:#fff;min-height:200px;display:flex;align-items:flex-end;background-size:cover;background-position:center}
.gg-hero-img::before{content:"";position:absolute;inset:0;background:linear-gradient(180deg,rgba(0,0,0,0) 25%,rgba(0,0,0,.65))}
.gg-hero-in{position:relative;padding:24px 22px}.gg-hero h1{color:#fff}
.gg-kicker{margin:0 0 4px;font-size:.8rem;font-weight:700;letter-spacing:.08em;text-transform:uppercase;opacity:.9}
.gg-lead{margin:8px 0 0;opacity:.95;max-width:46ch}
.gg-quickbar{display:grid;gap:10px;grid-template-columns:1fr}
@media(min-width:640px){.gg-quickbar{grid-template-columns:repeat(auto-fit,minmax(220px,1fr))}}
.gg-quick{display:flex;gap:12px;align-items:flex-start;background:var(--gg-bg);border:1px solid var(--gg-line);border-radius:var(--gg-r);padding:14px 16px}
.gg-quick>.ti{font-size:24px;color:var(--gg-accent);background:var(--gg-soft);border-radius:12px;padding:8px;flex:none}
.gg-quick>div{min-width:0;flex:1;display:flex;flex-direction:column;gap:4px}
.gg-times>div{flex-direction:row;gap:22px}.gg-times b{font-size:1.15rem}
.gg-ssid{font-size:1.05rem;word-break:break-all}
.gg-pass{display:flex;align-items:baseline;gap:8px;flex-wrap:wrap}.gg-pass code{font-size:1.05rem;font-weight:700;background:var(--gg-soft);padding:3px 8px;border-radius:8px;word-break:break-all;color:var(--gg-ink)}
.gg-wifi .gg-btn{align-self:flex-start;margin-top:4px}
.gg-locked{margin:4px 0 0;font-size:.88rem;color:var(--gg-muted)}
.gg-tiles{display:grid;grid-template-columns:repeat(2,1fr);gap:12px}
@media(min-width:640px){.gg-tiles{grid-template-columns:repeat(3,1fr)}}
.gg-tile{display:flex;flex-direction:column;justify-content:space-between;gap:18px;min-height:118px;padding:16px;border-radius:var(--gg-r);background:var(--gg-bg);border:1px solid var(--gg-line);text-decoration:none;color:var(--gg-ink)!important;transition:transform .15s,box-shadow .15s}
.gg-tile:hover,.gg-tile:focus-visible{transform:translateY(-2px);box-shadow:0 10px 24px -14px rgba(0,0,0,.35)}
.gg-tile-icon .ti{font-size:26px;color:var(--gg-accent);background:var(--gg-soft);border-radius:14px;padding:10px;display:inline-block}
.gg-tile-title{font-family:var(--gg-head);font-weight:700;font-size:1.02rem;line-height:1.25}
.gg-tile-help .gg-tile-icon .ti{color:#c0392b;background:color-mix(in srgb,#c0392b 10%,var(--gg-bg))}
.gg-units h2{margin-bottom:10px}.gg-unit-list{display:flex;flex-direction:column;gap:10px}
.gg-unit{display:flex;align-items:center;gap:14px;padding:10px;border-radius:var(--gg-r);border:1px solid var(--gg-line);background:var(--gg-bg);text-decoration:none;color:var(--gg-ink)!important}
.gg-unit-img{width:72px;height:72px;border-radius:14px;background-size:cover;background-position:center;flex:none;display:grid;place-items:center}
.gg-unit-noimg{background:var(--gg-soft)}.gg-unit-noimg .ti{font-size:28px;color:var(--gg-accent)}
.gg-unit-txt{flex:1;min-width:0;display:flex;flex-direction:column;gap:2px}.gg-unit>.ti{color:var(--gg-muted)}
.gg-head{display:flex;align-items:center;gap:14px}
.gg-head-icon .ti{font-size:28px;color:var(--gg-accent);background:var(--gg-soft);border-radius:14px;padding:10px;display:inline-block}
.gg-text p{margin:0 0 .6em}.gg-text p:last-child{margin-bottom:0}.gg-text ul{margin:.2em 0 .6em;padding-left:1.2em}.gg-text a{color:var(--gg-accent)}
.gg-card{background:var(--gg-bg);border:1px solid var(--gg-line);border-radius:var(--gg-r);padding:16px}
.gg-card h2{display:flex;align-items:center;gap:8px;margin-bottom:8px}.gg-card h2 .ti{color:var(--gg-accent)}
.gg-address,.gg-secret,.gg-info{display:flex;gap:14px;align-items:flex-start}
.gg-address>.ti,.gg-secret>.ti,.gg-info>.ti{font-size:24px;color:var(--gg-accent);background:var(--gg-soft);border-radius:12px;padding:8px;flex:none}
.gg-address>div,.gg-secret>div,.gg-info>div{flex:1;min-width:0}.gg-address p{margin:2px 0 8px;font-weight:600}
.gg-pair{display:grid;grid-template-columns:1fr 1fr;gap:12px}.gg-stat b{font-size:1.4rem;font-family:var(--gg-head)}
.gg-btns{display:flex;flex-wrap:wrap;gap:8px;margin-top:8px}
.gg-btn{display:inline-flex;align-items:center;justify-content:center;gap:6px;min-height:40px;padding:8px 14px;border-radius:999px;border:1px solid var(--gg-line);background:var(--gg-bg);color:var(--gg-ink)!important;font:inherit;font-weight:600;font-size:.9rem;text-decoration:none;cursor:pointer}
.gg-btn .ti{font-size:18px}
.gg-btn-primary{background:var(--gg-accent);border-color:var(--gg-accent);color:var(--gg-on-accent)!important}
.gg-btn-block{display:flex;width:100%;min-height:48px}
.gg-btn.is-done{background:#15803d;border-color:#15803d;color:#fff!important}
.gg-stack{display:flex;flex-direction:column;gap:8px}
.gg-rules{list-style:none;margin:0;padding:0;display:grid;gap:10px;grid-template-columns:1fr}
@media(min-width:640px){.gg-rules{grid-template-columns:1fr 1fr}}
.gg-rules li{display:flex;gap:12px;align-items:flex-start;background:var(--gg-bg);border:1px solid var(--gg-line);border-radius:var(--gg-r);padding:14px}
.gg-rule-icon .ti{font-size:24px;color:var(--gg-accent);background:var(--gg-soft);border-radius:12px;padding:8px;display:inline-block}
.gg-rules .gg-text{margin-top:2px;color:var(--gg-muted);font-size:.92rem}
.gg-help{display:grid;gap:10px}
.gg-big{display:flex;align-items:center;gap:14px;padding:16px;border-radius:var(--gg-r);background:var(--gg-accent);color:var(--gg-on-accent)!important;text-decoration:none}
.gg-big .ti{font-size:28px}.gg-big b{display:block;font-size:1.08rem}.gg-big small{color:inherit;opacity:.85}
.gg-big-wa{background:#128c4a;color:#fff!important}.gg-big-sos{background:#c0392b;color:#fff!important}
.gg-chips{display:flex;gap:8px;overflow-x:auto;padding-bottom:2px;scrollbar-width:none}
.gg-chip{flex:none;border:1px solid var(--gg-line);background:var(--gg-bg);color:var(--gg-ink);border-radius:999px;padding:7px 14px;font:inherit;font-size:.88rem;font-weight:600;cursor:pointer}
.gg-chip.is-on{background:var(--gg-accent);border-color:var(--gg-accent);color:var(--gg-on-accent)}
.gg-places{display:grid;gap:14px;grid-template-columns:1fr}
@media(min-width:640px){.gg-places{grid-template-columns:1fr 1fr}}
.gg-place{background:var(--gg-bg);border:1px solid var(--gg-line);border-radius:var(--gg-r);overflow:hidden;display:flex;flex-direction:column}
.gg-place[hidden]{display:none}
.gg-place-img{position:relative;aspect-ratio:16/9;background-size:cover;background-position:center}
.gg-place-img .gg-badge{position:absolute;left:10px;bottom:10px}
.gg-place-body{padding:14px 16px 16px;display:flex;flex-direction:column;gap:6px;flex:1}
.gg-place-body p{margin:0}.gg-meta{font-size:.8rem;font-weight:700;letter-spacing:.04em;text-transform:uppercase;color:var(--gg-accent)}
.gg-hours,.gg-addr{font-size:.9rem;color:var(--gg-muted)}
.gg-badge{display:inline-flex;align-items:center;gap:4px;background:#f59e0b;color:#1f1300;border-radius:999px;padding:4px 10px;font-size:.8rem;font-weight:700}
.gg-place .gg-btns{margin-top:auto;padding-top:6px}
.gg-code{display:flex;align-items:center;gap:10px;flex-wrap:wrap;margin:6px 0 12px;padding:12px;border:1px dashed var(--gg-accent);border-radius:12px}
.gg-code b{font-size:1.2rem;letter-spacing:.06em}
.gg-wifiqr summary{cursor:pointer;color:var(--gg-accent);font-weight:600;margin-top:8px}.gg-wifiqr svg{width:180px;max-width:100%;margin-top:8px;border-radius:8px}
.gg-empty{color:var(--gg-muted)}
.gg-host-name{font-size:1.05rem}
.gg-scan{display:flex;gap:14px;align-items:center}.gg-scan .ti{font-size:34px;color:var(--gg-accent);background:var(--gg-soft);border-radius:14px;padding:10px;flex:none}.gg-scan p{margin:0;font-weight:600}
.gg-body{margin-top:4px}
""";

  /// <summary>The guide's behaviour in the browser, taken from the script
  /// embedded in the plugin.</summary>
  public static string Script
  {
    get
    {
      // Read once from the embedded resource and kept for every page after.
      return _script ??= ReadScript();
    }
  }

  /// <summary>
  /// Null until the first read. An empty string from a missing resource is cached as well, since
  /// ??= only replaces null.
  /// </summary>
  static string? _script;

  static string ReadScript()
  {
    // The resource name must match the embedded file's manifest name exactly, or the stream comes
    // back null.
    using var stream = typeof(GuidePublic).Assembly.GetManifestResourceStream(
      "NorreRo.Plugin.GuestGuide.Resources.guestguide.js");
    // Without the resource, pages get an empty script block. The copy buttons and category chips
    // then have no behaviour, but everything else still renders.
    if (stream is null) return "";
    using var reader = new StreamReader(stream);
    // A text "</script>" would end the element early; escaping the slash is
    // what the browser does and what keeps the file valid JavaScript.
    return reader.ReadToEnd().Replace("</", "<\\/");
  }
}
