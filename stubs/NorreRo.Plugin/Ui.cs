// Stand-in for the host's SDK admin UI: the node tree an admin page answers with, built through the
// Ui factory. The host stand-in renders it as plain HTML.
namespace NorreRo.Plugin;

public enum UiTone { Normal, Info, Success, Warning, Danger }
public enum UiButtonKind { Primary, Secondary, Danger }
public enum UiInputType { Text, Date }

public sealed record UiOption(string Value, string Label);

/// <summary>A dashboard tile: a label, a main figure, a line beneath and where it leads.</summary>
public sealed record UiStat(string Label, string Value, string? Sub, UiTone Tone, string? Url);

/// <summary>A table row; Search is the text a filter matches.</summary>
public sealed record UiTableRow(string Search, IReadOnlyList<UiNode?> Cells);

/// <summary>One element of an admin page; Kind says which, the other members what it carries.</summary>
public sealed record UiNode(string Kind)
{
    public string Text { get; init; } = "";
    public string? Name { get; init; }
    public string? Value { get; init; }
    public string? Url { get; init; }
    public string? Icon { get; init; }
    public string? Confirm { get; init; }
    public string? Action { get; init; }
    public string? Id { get; init; }
    public string? Placeholder { get; init; }
    public string? Help { get; init; }
    public int? MaxLength { get; init; }
    public int Size { get; init; }
    public UiTone Tone { get; init; }
    public UiButtonKind ButtonKind { get; init; }
    public UiInputType InputType { get; init; }
    public bool Checked { get; init; }
    public bool Required { get; init; }
    public bool Inline { get; init; }
    public bool IconOnly { get; init; }
    public bool NewTab { get; init; }
    public bool Small { get; init; }
    public bool Right { get; init; }
    public IReadOnlyList<UiNode?> Children { get; init; } = [];
    public IReadOnlyList<UiNode?> Side { get; init; } = [];
    public IReadOnlyList<UiNode?> Below { get; init; } = [];
    public IReadOnlyList<UiOption> Options { get; init; } = [];
    public IReadOnlyList<(string Key, string Value)> Pairs { get; init; } = [];
    public IReadOnlyList<UiTableRow> Rows { get; init; } = [];

    public static implicit operator UiNode(string text) => Ui.Text(text);
}

public static class Ui
{
    public static UiNode Stack(params UiNode?[] children) => new("stack") { Children = children };
    public static UiNode Inline(params UiNode?[] children) => new("inline") { Children = children };
    public static UiNode Columns(IEnumerable<UiNode?> main, IEnumerable<UiNode?> side) =>
        new("columns") { Children = main.ToList(), Side = side.ToList() };
    public static UiNode Card(string? title, IEnumerable<UiNode?> children) =>
        new("card") { Text = title ?? "", Children = children.ToList() };
    public static UiNode Card(IEnumerable<UiNode?> children) => Card(null, children);
    public static UiNode PageHead(string? title = null, IEnumerable<UiNode>? buttons = null) =>
        new("pagehead") { Text = title ?? "", Children = buttons?.ToList() ?? [] };
    public static UiNode Heading(string text, int level) => new("heading") { Text = text, Size = level };
    public static UiNode Text(string text) => new("text") { Text = text };
    public static UiNode Muted(string text) => new("muted") { Text = text };
    public static UiNode Empty(string text) => new("empty") { Text = text };
    public static UiNode Html(string html) => new("html") { Text = html };
    public static UiNode Alert(string text, UiTone tone) => new("alert") { Text = text, Tone = tone };
    public static UiNode Badge(string text, UiTone tone) => new("badge") { Text = text, Tone = tone };
    public static UiNode Link(string label, string url) => new("link") { Text = label, Url = url };
    public static UiNode KeyValue(params (string Key, string Value)[] pairs) => new("keyvalue") { Pairs = pairs };
    public static UiNode Tabs(params UiNode[] tabs) => new("tabs") { Children = tabs };
    public static UiNode Tab(string label, string url, bool active) => new("tab") { Text = label, Url = url, Checked = active };

    public static UiNode Button(string label, string url, UiButtonKind kind, string? icon, bool small) =>
        new("button") { Text = label, Url = url, ButtonKind = kind, Icon = icon, Small = small };
    /// <summary>A button that posts action and id to the page it stands on.</summary>
    public static UiNode Action(string label, string action, string id, UiButtonKind kind = UiButtonKind.Secondary,
        string? confirm = null, string? icon = null) =>
        new("action") { Text = label, Action = action, Value = id, ButtonKind = kind, Confirm = confirm, Icon = icon };

    /// <summary>A form posting to Action, or to the page itself when none is set.</summary>
    public static UiNode Form(params UiNode?[] children) => new("form") { Children = children };
    public static UiNode FormActions(params UiNode?[] children) => new("formactions") { Children = children };
    public static UiNode Submit(string label, UiButtonKind kind = UiButtonKind.Primary, string? name = null,
        string? value = null, string? confirm = null, string? icon = null) =>
        new("submit") { Text = label, ButtonKind = kind, Name = name, Value = value, Confirm = confirm, Icon = icon };
    public static UiNode Input(string name, string label, string value, UiInputType type = UiInputType.Text) =>
        new("input") { Name = name, Text = label, Value = value, InputType = type };
    public static UiNode TextArea(string name, string label, string value, int rows) =>
        new("textarea") { Name = name, Text = label, Value = value, Size = rows };
    public static UiNode Image(string name, string label, string value) => new("image") { Name = name, Text = label, Value = value };
    public static UiNode Checkbox(string name, string label, bool on) => new("checkbox") { Name = name, Text = label, Checked = on };
    public static UiNode Hidden(string name, string value) => new("hidden") { Name = name, Value = value };
    public static UiNode Select(string name, string label, string value, params UiOption[] options) =>
        new("select") { Name = name, Text = label, Value = value, Options = options };
    public static UiOption Option(string value, string label) => new(value, label);

    /// <summary>A table column; right and align both set the column to the end side.</summary>
    public static UiNode Column(string label, bool right = false, bool align = false) =>
        new("column") { Text = label, Right = right || align };
    public static UiNode Table(IEnumerable<UiNode> columns, IEnumerable<UiTableRow> rows, string? search, int pageSize,
        string? empty) =>
        new("table") { Children = columns.ToList(), Rows = rows.ToList(), Placeholder = search, Size = pageSize, Text = empty ?? "" };
    public static UiTableRow RowFor(string search, params UiNode?[] cells) => new(search, cells);

    public static UiStat Stat(string label, string value, string? sub, UiTone tone, string? url) => new(label, value, sub, tone, url);
}
