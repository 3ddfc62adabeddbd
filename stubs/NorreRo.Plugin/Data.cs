// Stand-in for the host's SDK: the plug-in's data store contracts (tables declared at build time,
// rows read and written by id or by equality queries). The host stand-in keeps them in SQLite.
using System.Collections;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace NorreRo.Plugin;

public interface IPluginData
{
    IDataTable Table(string name);
}

public interface IDataTable
{
    Task<IReadOnlyList<DataRow>> QueryAsync(DataQuery where, CancellationToken ct = default);
    Task<DataRow?> GetAsync(long id, CancellationToken ct = default);
    Task<DataRow?> FindAsync(DataQuery where, CancellationToken ct = default);
    Task<long> InsertAsync(IReadOnlyDictionary<string, object?> values, CancellationToken ct = default);
    Task UpdateAsync(long id, IReadOnlyDictionary<string, object?> values, CancellationToken ct = default);
    Task DeleteAsync(long id, CancellationToken ct = default);
    Task DeleteWhereAsync(DataQuery where, CancellationToken ct = default);
    Task<long> CountAsync(DataQuery? where, CancellationToken ct = default);
}

/// <summary>Equality conditions joined with AND; Everything has none.</summary>
public sealed record DataQuery
{
    public static readonly DataQuery Everything = new();
    public IReadOnlyList<KeyValuePair<string, object?>> Conditions { get; init; } = [];
    public DataQuery Eq(string column, object? value) => this with { Conditions = [.. Conditions, new(column, value)] };
}

/// <summary>One stored row: its id and its columns as the store gave them.</summary>
public sealed class DataRow(IReadOnlyDictionary<string, object?> values) : IEnumerable<KeyValuePair<string, object?>>
{
    public long Id => Int("id");
    public bool IsNull(string column) => !values.TryGetValue(column, out var v) || v is null or DBNull;
    public string Text(string column) => IsNull(column) ? "" : Convert.ToString(values[column], CultureInfo.InvariantCulture) ?? "";
    public long Int(string column) => IsNull(column) ? 0 : values[column] switch
    {
        long n => n,
        double d => (long)d,
        var v => long.TryParse(Convert.ToString(v, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : 0,
    };
    public bool Bool(string column) => Int(column) != 0;
    public JsonNode? Json(string column)
    {
        try { return Text(column) is { Length: > 0 } t ? JsonNode.Parse(t) : null; }
        catch (JsonException) { return null; }
    }
    public DateTime? Timestamp(string column) =>
        DateTime.TryParse(Text(column), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var d) ? d : null;

    public IEnumerator<KeyValuePair<string, object?>> GetEnumerator() => values.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public interface IDataBuilder
{
    void Table(string name, Action<DataTableBuilder> define);
}

public enum DataType { Text, Int, Bool, Json, Timestamp }

public sealed record DataColumn(string Name, DataType Type, bool Required, string? Default);

public sealed record DataIndex(IReadOnlyList<string> Columns, bool Unique);

/// <summary>A table's columns and indexes as the plug-in declares them.</summary>
public sealed class DataTableBuilder
{
    public List<DataColumn> Columns { get; } = [];
    public List<DataIndex> Indexes { get; } = [];

    DataTableBuilder Add(string name, DataType type, bool required, string? value)
    {
        Columns.Add(new DataColumn(name, type, required, value));
        return this;
    }

    public DataTableBuilder Text(string name, bool required = false, bool multiline = false, string? value = null) =>
        Add(name, DataType.Text, required, value);
    public DataTableBuilder Int(string name, bool required = false, string? value = null) => Add(name, DataType.Int, required, value);
    public DataTableBuilder Bool(string name, bool required = false, string? value = null) => Add(name, DataType.Bool, required, value);
    public DataTableBuilder Json(string name) => Add(name, DataType.Json, false, null);
    public DataTableBuilder Timestamp(string name) => Add(name, DataType.Timestamp, false, null);

    public DataTableBuilder Index(params string[] columns)
    {
        Indexes.Add(new DataIndex(columns, false));
        return this;
    }

    public DataTableBuilder UniqueIndex(params string[] columns)
    {
        Indexes.Add(new DataIndex(columns, true));
        return this;
    }
}
