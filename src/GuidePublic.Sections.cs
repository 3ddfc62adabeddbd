/*
 * Default markup of the editable "home" and "section" parts. The {{name}} placeholders are filled
 * from the dictionaries passed to ctx.RenderPart, and {{#if intro_html}} leaves out the intro box
 * when the intro is empty.
 */
namespace NorreRo.Plugin.GuestGuide;

public static partial class GuidePublic
{
  public const string HomePart = """
    <div class="gg gg-home">
      {{lang_html}}
      {{hero_html}}
      {{quickbar_html}}
      {{units_html}}
      {{tiles_html}}
    </div>
    """;

  public const string SectionPart = """
    <div class="gg gg-section">
      <div class="gg-top"><a class="gg-back" href="{{back_url}}"><i class="ti ti-arrow-left" aria-hidden="true"></i> {{back_label}}</a>{{lang_html}}</div>
      <header class="gg-head"><span class="gg-head-icon"><i class="ti {{icon}}" aria-hidden="true"></i></span><h1>{{title}}</h1></header>
      {{#if intro_html}}<div class="gg-intro gg-text">{{intro_html}}</div>{{/if}}
      {{content_html}}
    </div>
    """;
}
