// Stand-in host: renders an admin page's UiNode tree as plain HTML forms, tables and buttons whose
// names and values are the ones the nodes carry.
using System.Net;
using System.Text;
using NorreRo.Plugin;

namespace NorreRo.Host;

public static class AdminUi
{
    static string H(string? s) => WebUtility.HtmlEncode(s ?? "");
    static string Confirm(string? text) => text is { Length: > 0 } ? $" onclick=\"return confirm('{H(text.Replace("\\", "\\\\").Replace("'", "\\'"))}')\"" : "";
    static string Icon(string? icon) => icon is { Length: > 0 } ? $"<i class=\"ti {H(icon)}\" aria-hidden=\"true\"></i> " : "";
    static string Field(UiNode n) => H(n.Id ?? "f-" + n.Name);
    static string Help(UiNode n) => n.Help is { Length: > 0 } ? $"<br><small>{H(n.Help)}</small>" : "";
    static string Attrs(UiNode n) =>
        (n.Required ? " required" : "") + (n.MaxLength is { } m ? $" maxlength=\"{m}\"" : "")
        + (n.Placeholder is { Length: > 0 } p ? $" placeholder=\"{H(p)}\"" : "");

    /// <summary>The HTML of a node; self is where a form without its own action posts to.</summary>
    public static string Render(UiNode? n, string self)
    {
        if (n is null) return "";
        string All(IEnumerable<UiNode?> nodes) => string.Concat(nodes.Select(c => Render(c, self)));
        return n.Kind switch
        {
            "stack" => $"<div class=\"stack\">{All(n.Children)}</div>",
            "inline" => $"<span class=\"inline\">{string.Join(" ", n.Children.Where(c => c is not null).Select(c => Render(c, self)))}</span>",
            "columns" => $"<div class=\"columns\"><div class=\"main\">{All(n.Children)}</div><aside>{All(n.Side)}</aside></div>",
            "card" => $"<section class=\"card\">{(n.Text.Length > 0 ? $"<h2>{H(n.Text)}</h2>" : "")}{All(n.Children)}</section>",
            "pagehead" => $"<div class=\"pagehead\">{(n.Text.Length > 0 ? $"<h2>{H(n.Text)}</h2>" : "")}{All(n.Children)}</div>",
            "heading" => $"<h{Math.Clamp(n.Size, 2, 6)}>{H(n.Text)}</h{Math.Clamp(n.Size, 2, 6)}>",
            "text" => n.Inline ? $"<span>{H(n.Text)}</span>" : $"<p>{H(n.Text)}</p>",
            "muted" => $"<p class=\"muted\"><small>{H(n.Text)}</small></p>",
            "empty" => $"<p class=\"empty\">{H(n.Text)}</p>",
            "html" => n.Text,
            "alert" => $"<p class=\"alert {n.Tone.ToString().ToLowerInvariant()}\" role=\"alert\">{H(n.Text)}</p>",
            "badge" => $"<span class=\"badge {n.Tone.ToString().ToLowerInvariant()}\">{H(n.Text)}</span>",
            "link" => $"<a href=\"{H(n.Url)}\">{H(n.Text)}</a>",
            "keyvalue" => "<dl>" + string.Concat(n.Pairs.Select(p => $"<dt>{H(p.Key)}</dt><dd>{H(p.Value)}</dd>")) + "</dl>",
            "tabs" => $"<nav class=\"tabs\">{string.Join(" | ", n.Children.Select(c => Render(c, self)))}</nav>",
            "tab" => c(n),
            "button" => $"<a class=\"button {n.ButtonKind.ToString().ToLowerInvariant()}\" href=\"{H(n.Url)}\"{(n.NewTab ? " target=\"_blank\" rel=\"noopener\"" : "")}"
                + (n.IconOnly ? $" title=\"{H(n.Text)}\" aria-label=\"{H(n.Text)}\">{Icon(n.Icon)}" : $">{Icon(n.Icon)}{H(n.Text)}") + "</a>",
            "action" => $"<form method=\"post\" action=\"{H(self)}\" class=\"action\"><input type=\"hidden\" name=\"action\" value=\"{H(n.Action)}\">"
                + $"<input type=\"hidden\" name=\"id\" value=\"{H(n.Value)}\"><button type=\"submit\" class=\"{n.ButtonKind.ToString().ToLowerInvariant()}\"{Confirm(n.Confirm)}>{Icon(n.Icon)}{H(n.Text)}</button></form>",
            "form" => $"<form method=\"post\" action=\"{H(n.Action ?? self)}\">{All(n.Children)}</form>",
            "formactions" => $"<p class=\"form-actions\">{string.Join(" ", n.Children.Where(c => c is not null).Select(c => Render(c, self)))}</p>",
            "submit" => $"<button type=\"submit\" class=\"{n.ButtonKind.ToString().ToLowerInvariant()}\""
                + (n.Name is null ? "" : $" name=\"{H(n.Name)}\" value=\"{H(n.Value)}\"") + $"{Confirm(n.Confirm)}>{Icon(n.Icon)}{H(n.Text)}</button>",
            "input" => $"<p><label for=\"{Field(n)}\">{H(n.Text)}</label><br><input id=\"{Field(n)}\" type=\"{(n.InputType == UiInputType.Date ? "date" : "text")}\" "
                + $"name=\"{H(n.Name)}\" value=\"{H(n.Value)}\"{Attrs(n)}>{Help(n)}</p>",
            "image" => $"<p><label for=\"{Field(n)}\">{H(n.Text)}</label><br><input id=\"{Field(n)}\" type=\"text\" inputmode=\"url\" name=\"{H(n.Name)}\" value=\"{H(n.Value)}\"{Attrs(n)}>{Help(n)}</p>",
            "textarea" => $"<p><label for=\"{Field(n)}\">{H(n.Text)}</label><br><textarea id=\"{Field(n)}\" name=\"{H(n.Name)}\" rows=\"{Math.Max(n.Size, 2)}\"{Attrs(n)}>{H(n.Value)}</textarea>{Help(n)}</p>",
            "checkbox" => $"<p><label><input id=\"{Field(n)}\" type=\"checkbox\" name=\"{H(n.Name)}\" value=\"1\"{(n.Checked ? " checked" : "")}> {H(n.Text)}</label>{Help(n)}</p>",
            "hidden" => $"<input type=\"hidden\" name=\"{H(n.Name)}\" value=\"{H(n.Value)}\">",
            "select" => $"<p><label for=\"{Field(n)}\">{H(n.Text)}</label><br><select id=\"{Field(n)}\" name=\"{H(n.Name)}\">"
                + string.Concat(n.Options.Select(o => $"<option value=\"{H(o.Value)}\"{(o.Value == n.Value ? " selected" : "")}>{H(o.Label)}</option>"))
                + $"</select>{Help(n)}</p>",
            "table" => Table(n, self),
            _ => "",
        };

        static string c(UiNode tab) => tab.Checked ? $"<b>{H(tab.Text)}</b>" : $"<a href=\"{H(tab.Url)}\">{H(tab.Text)}</a>";
    }

    static string Table(UiNode n, string self)
    {
        var sb = new StringBuilder("<table><thead><tr>");
        foreach (var col in n.Children.OfType<UiNode>())
            sb.Append($"<th{(col.Right ? " style=\"text-align:right\"" : "")}>{H(col.Text)}</th>");
        sb.Append("</tr></thead><tbody>");
        if (n.Rows.Count == 0) sb.Append($"<tr><td colspan=\"{n.Children.Count}\" class=\"empty\">{H(n.Text)}</td></tr>");
        foreach (var row in n.Rows)
            sb.Append("<tr>" + string.Concat(row.Cells.Select((cell, i) =>
                $"<td{(n.Children.ElementAtOrDefault(i)?.Right == true ? " style=\"text-align:right\"" : "")}>{Render(cell, self)}</td>")) + "</tr>");
        sb.Append("</tbody></table>");
        foreach (var below in n.Below) sb.Append(Render(below, self));
        return sb.ToString();
    }
}
