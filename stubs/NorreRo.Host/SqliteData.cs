// Stand-in host: the plug-in's data store (IPluginData) on SQLite. Tables, defaults and indexes as
// the plug-in declared them, created at start; every value goes in as a parameter.
using System.Globalization;
using System.Text.Json.Nodes;
using Microsoft.Data.Sqlite;
using NorreRo.Plugin;

namespace NorreRo.Host;

public sealed class SqliteData(string connectionString) : IPluginData, IDataBuilder
{
    readonly Dictionary<string, DataTableBuilder> _tables = new(StringComparer.Ordinal);

    public void Table(string name, Action<DataTableBuilder> define)
    {
        var t = new DataTableBuilder();
        define(t);
        _tables[name] = t;
    }

    public IDataTable Table(string name) =>
        _tables.TryGetValue(name, out var t) ? new SqliteTable(this, name, t) : throw new ArgumentException("No table " + name);

    internal SqliteConnection Open()
    {
        var c = new SqliteConnection(connectionString);
        c.Open();
        return c;
    }

    /// <summary>Creates the declared tables and indexes that do not exist yet.</summary>
    public void Create()
    {
        using var c = Open();
        foreach (var (name, t) in _tables)
        {
            var cols = t.Columns.Select(col => $"{Q(col.Name)} {(col.Type is DataType.Int or DataType.Bool ? "INTEGER" : "TEXT")}"
                + (col.Required ? " NOT NULL" : "") + (col.Default is null ? "" : " DEFAULT " + Literal(col)));
            Run(c, $"CREATE TABLE IF NOT EXISTS {Q(name)} (\"id\" INTEGER PRIMARY KEY AUTOINCREMENT, {string.Join(", ", cols)})");
            foreach (var ix in t.Indexes)
                Run(c, $"CREATE {(ix.Unique ? "UNIQUE " : "")}INDEX IF NOT EXISTS {Q("ix_" + name + "_" + string.Join("_", ix.Columns))} "
                    + $"ON {Q(name)} ({string.Join(", ", ix.Columns.Select(Q))})");
        }
    }

    static void Run(SqliteConnection c, string sql)
    {
        using var cmd = c.CreateCommand();
        cmd.CommandText = sql;
        cmd.ExecuteNonQuery();
    }

    internal static string Q(string identifier) => "\"" + identifier.Replace("\"", "\"\"") + "\"";

    /// <summary>A declared default as SQL: a number for numeric columns, a quoted string otherwise.</summary>
    static string Literal(DataColumn col) =>
        col.Type is DataType.Int or DataType.Bool && long.TryParse(col.Default, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n)
            ? n.ToString(CultureInfo.InvariantCulture)
            : "'" + col.Default!.Replace("'", "''") + "'";
}

sealed class SqliteTable(SqliteData db, string name, DataTableBuilder spec) : IDataTable
{
    string Column(string column) =>
        column == "id" || spec.Columns.Any(c => c.Name == column) ? SqliteData.Q(column)
            : throw new ArgumentException($"No column {column} in {name}");

    static object Value(object? v) => v switch
    {
        null => DBNull.Value,
        bool b => b ? 1L : 0L,
        int i => (long)i,
        DateTime d => d.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture),
        JsonNode j => j.ToJsonString(),
        _ => v,
    };

    /// <summary>The WHERE clause of a query, its values bound as parameters.</summary>
    string Where(SqliteCommand cmd, DataQuery? where)
    {
        var parts = new List<string>();
        foreach (var (col, value) in where?.Conditions ?? [])
        {
            if (value is null) { parts.Add(Column(col) + " IS NULL"); continue; }
            var p = "$w" + parts.Count;
            cmd.Parameters.AddWithValue(p, Value(value));
            parts.Add(Column(col) + " = " + p);
        }
        return parts.Count == 0 ? "" : " WHERE " + string.Join(" AND ", parts);
    }

    async Task<List<DataRow>> ReadAsync(DataQuery where, CancellationToken ct)
    {
        await using var c = db.Open();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = $"SELECT * FROM {SqliteData.Q(name)}" + Where(cmd, where) + " ORDER BY \"id\"";
        await using var r = await cmd.ExecuteReaderAsync(ct);
        var rows = new List<DataRow>();
        while (await r.ReadAsync(ct))
        {
            var values = new Dictionary<string, object?>(StringComparer.Ordinal);
            for (var i = 0; i < r.FieldCount; i++) values[r.GetName(i)] = r.IsDBNull(i) ? null : r.GetValue(i);
            rows.Add(new DataRow(values));
        }
        return rows;
    }

    /// <summary>Runs the statement that build writes into the command; returns the last inserted id.</summary>
    async Task<long> ExecAsync(Func<SqliteCommand, string> build, CancellationToken ct)
    {
        await using var c = db.Open();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = build(cmd);
        await cmd.ExecuteNonQueryAsync(ct);
        cmd.Parameters.Clear();
        cmd.CommandText = "SELECT last_insert_rowid()";
        return (long)(await cmd.ExecuteScalarAsync(ct))!;
    }

    static void Bind(SqliteCommand cmd, IEnumerable<object?> values)
    {
        var i = 0;
        foreach (var v in values) cmd.Parameters.AddWithValue("$v" + i++, Value(v));
    }

    public async Task<IReadOnlyList<DataRow>> QueryAsync(DataQuery where, CancellationToken ct = default) => await ReadAsync(where, ct);
    public async Task<DataRow?> GetAsync(long id, CancellationToken ct = default) => (await ReadAsync(DataQuery.Everything.Eq("id", id), ct)).FirstOrDefault();
    public async Task<DataRow?> FindAsync(DataQuery where, CancellationToken ct = default) => (await ReadAsync(where, ct)).FirstOrDefault();

    public Task<long> InsertAsync(IReadOnlyDictionary<string, object?> values, CancellationToken ct = default) => ExecAsync(cmd =>
    {
        Bind(cmd, values.Values);
        var cols = values.Keys.Select(Column).ToList();
        return cols.Count == 0 ? $"INSERT INTO {SqliteData.Q(name)} DEFAULT VALUES"
            : $"INSERT INTO {SqliteData.Q(name)} ({string.Join(", ", cols)}) VALUES ({string.Join(", ", cols.Select((_, i) => "$v" + i))})";
    }, ct);

    public Task UpdateAsync(long id, IReadOnlyDictionary<string, object?> values, CancellationToken ct = default) =>
        values.Count == 0 ? Task.CompletedTask : ExecAsync(cmd =>
        {
            Bind(cmd, values.Values);
            cmd.Parameters.AddWithValue("$id", id);
            return $"UPDATE {SqliteData.Q(name)} SET {string.Join(", ", values.Keys.Select((k, i) => Column(k) + " = $v" + i))} WHERE \"id\" = $id";
        }, ct);

    public Task DeleteAsync(long id, CancellationToken ct = default) => DeleteWhereAsync(DataQuery.Everything.Eq("id", id), ct);

    public Task DeleteWhereAsync(DataQuery where, CancellationToken ct = default) =>
        ExecAsync(cmd => $"DELETE FROM {SqliteData.Q(name)}" + Where(cmd, where), ct);

    public async Task<long> CountAsync(DataQuery? where, CancellationToken ct = default)
    {
        await using var c = db.Open();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = $"SELECT COUNT(*) FROM {SqliteData.Q(name)}" + Where(cmd, where);
        return (long)(await cmd.ExecuteScalarAsync(ct))!;
    }
}
