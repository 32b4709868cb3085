/*
 * Keeps small settings, arrowsets and scenarios in the main SQLite database, and parsed schedules
 * in the cache database. Setting calls and the parsed-schedule calls catch and log any exception,
 * and a failed read comes back as none. Arrowset and scenario calls let exceptions reach the
 * caller. A parse is cached by turning it into bytes with writeObject and rebuilding it with
 * readObject. Both walk each object's fields in the order fieldsOf gives and build the same type
 * table as types are first met, so a blob can only be read in one pass from its start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Dapper;
using Drarotro;
using Microsoft.Data.Sqlite;
using Microsoft.FSharp.Core;

namespace Da;

public static partial class Database
{
    // Every reader and writer below opens its own connection. The try* ones log a failure and go
    // on: a setting that can't be stored or read is not worth stopping the program for.

    public static FSharpValueOption<string> tryReadGlobalSetting(Types.DatabaseMetadata metadata, string key) =>
        tryReadSetting(metadata.connStrings.main, "SELECT value FROM global_settings WHERE key = @key;", new { key });

    /// <summary>
    /// ON CONFLICT (key) needs a unique constraint on key in SQLite; a second write for the same
    /// key overwrites the value instead of failing.
    /// </summary>
    public static void tryWriteGlobalSetting(Types.DatabaseMetadata metadata, string key, string value) =>
        tryWriteSetting(metadata.connStrings.main,
            "INSERT INTO global_settings (key, value) VALUES (@key, @value) ON CONFLICT (key) DO UPDATE SET value = excluded.value;",
            new { key, value });

    /// <summary>
    /// The dataset id is matched as its string form, the same form the writer below stores.
    /// </summary>
    public static FSharpValueOption<string> tryReadDatasetSetting(Types.DatabaseMetadata metadata, Guid datasetId, string key) =>
        tryReadSetting(metadata.connStrings.main, "SELECT value FROM dataset_settings WHERE dataset_id = @dataset_id AND key = @key;",
            new { dataset_id = datasetId.ToString(), key });

    public static void tryWriteDatasetSetting(Types.DatabaseMetadata metadata, Guid datasetId, string key, string value) =>
        tryWriteSetting(metadata.connStrings.main,
            "INSERT INTO dataset_settings (dataset_id, key, value) VALUES (@dataset_id, @key, @value) ON CONFLICT (dataset_id, key) DO UPDATE SET value = excluded.value;",
            new { dataset_id = datasetId.ToString(), key, value });

    private static FSharpValueOption<string> tryReadSetting(string connectionString, string sql, object parameters)
    {
        try
        {
            using var conn = new SqliteConnection(connectionString);
            // QueryFirstOrDefault gives null both for no row and for a stored NULL, so the caller
            // sees ValueNone in either case and can't tell them apart.
            var value = conn.QueryFirstOrDefault<string>(sql, parameters);
            return value == null ? FSharpValueOption<string>.ValueNone : FSharpValueOption<string>.NewValueSome(value);
        }
        catch (Exception ex)
        {
            // Only the SQL text is logged, not the key or value, so the log line is the same for
            // every key of a table.
            Framework.Log.Error(ex, "failed to read setting {sql}", sql);
            return FSharpValueOption<string>.ValueNone;
        }
    }

    private static void tryWriteSetting(string connectionString, string sql, object parameters)
    {
        try
        {
            using var conn = new SqliteConnection(connectionString);
            conn.Execute(sql, parameters);
        }
        catch (Exception ex)
        {
            Framework.Log.Error(ex, "failed to write setting {sql}", sql);
        }
    }

    /// <summary>
    /// The id of the stored arrowset of this dataset period with the same encoding, stored now if
    /// there is none yet. Asking twice for the same arrows gives the same id.
    /// </summary>
    public static long getOrCreateArrowset(Types.DatabaseMetadata metadata, Guid datasetId, DateTime periodStart,
        DateTime periodFinish, int encodingVersion, byte[] encodedArrows)
    {
        using var conn = new SqliteConnection(metadata.connStrings.main);
        // The lookup reuses this connection, and only a miss goes on to insert.
        var existing = getArrowsetImpl(conn, metadata, datasetId, periodStart, periodFinish, encodingVersion, encodedArrows);
        if (existing.IsSome)
        {
            return existing.Item;
        }
        // The INSERT and SELECT last_insert_rowid() run as one command on one connection, so the
        // scalar is the id of the row just added. Period bounds are stored in the invariant "s"
        // pattern yyyy-MM-ddTHH:mm:ss, which drops fractions of a second and any offset.
        return conn.ExecuteScalar<long>(
            """
            INSERT INTO dataset_period_arrowsets_BETA (dataset_id, period_start, period_finish, encoding_version, encoded_arrows)
            VALUES (@dataset_id, @period_start, @period_finish, @encoding_version, @encoded_arrows);
            SELECT last_insert_rowid();
            """,
            new
            {
                dataset_id = datasetId.ToString(),
                period_start = periodStart.ToString("s", System.Globalization.CultureInfo.InvariantCulture),
                period_finish = periodFinish.ToString("s", System.Globalization.CultureInfo.InvariantCulture),
                encoding_version = encodingVersion,
                encoded_arrows = encodedArrows
            });
    }

    /// <summary>Stores a scenario of an arrowset and gives its id.</summary>
    public static long createScenario(Types.DatabaseMetadata metadata, long arrowsetId, string name, string description,
        bool isDefaultCreated, bool isReadOnly, byte[] encodedArrowIds)
    {
        using var conn = new SqliteConnection(metadata.connStrings.main);
        // Same pattern as the arrowset insert: the new row's rowid is returned as the scenario id.
        return conn.ExecuteScalar<long>(
            """
            INSERT INTO scenarios (arrowset_id, name, description, is_default_created, is_read_only, encoded_arrow_ids)
            VALUES (@arrowset_id, @name, @description, @is_default_created, @is_read_only, @encoded_arrow_ids);
            SELECT last_insert_rowid();
            """,
            new
            {
                arrowset_id = arrowsetId, name, description, is_default_created = isDefaultCreated,
                is_read_only = isReadOnly, encoded_arrow_ids = encodedArrowIds
            });
    }

    /// <summary>The stored scenarios of an arrowset, in the order they were stored.</summary>
    public static PersistedScenario[] readScenarios(Types.DatabaseMetadata metadata, long arrowsetId)
    {
        using var conn = new SqliteConnection(metadata.connStrings.main);
        // The two flags are read as long because SQLite keeps booleans as integers; any nonzero
        // value becomes true.
        return conn.Query<(long id, string name, string description, long isDefaultCreated, long isReadOnly, byte[] encodedArrowIds)>(
                "SELECT id, name, description, is_default_created, is_read_only, encoded_arrow_ids FROM scenarios WHERE arrowset_id = @arrowset_id ORDER BY id;",
                new { arrowset_id = arrowsetId })
            .Select(r => new PersistedScenario(r.id, r.name, r.description, r.isDefaultCreated != 0, r.isReadOnly != 0, r.encodedArrowIds))
            .ToArray();
    }

    public static void updateScenarioMetadata(Types.DatabaseMetadata metadata, long id, string name, string description)
    {
        using var conn = new SqliteConnection(metadata.connStrings.main);
        // An id with no row updates nothing and raises no error; the affected-row count is
        // discarded.
        conn.Execute("UPDATE scenarios SET name = @name, description = @description WHERE id = @id;", new { id, name, description });
    }

    public static void updateScenarioArrows(Types.DatabaseMetadata metadata, long id, byte[] encodedArrowIds)
    {
        using var conn = new SqliteConnection(metadata.connStrings.main);
        conn.Execute("UPDATE scenarios SET encoded_arrow_ids = @encodedArrowIds WHERE id = @id;", new { id, encodedArrowIds });
    }

    public static void deleteScenario(Types.DatabaseMetadata metadata, long id)
    {
        using var conn = new SqliteConnection(metadata.connStrings.main);
        conn.Execute("DELETE FROM scenarios WHERE id = @id;", new { id });
    }

    /// <summary>The id of the stored arrowset of this dataset period with the same encoding, if there is one.</summary>
    public static FSharpValueOption<long> tryGetArrowset(Types.DatabaseMetadata metadata, Guid datasetId, DateTime periodStart,
        DateTime periodFinish, int encodingVersion, byte[] encodedArrows)
    {
        using var conn = new SqliteConnection(metadata.connStrings.main);
        return getArrowsetImpl(conn, metadata, datasetId, periodStart, periodFinish, encodingVersion, encodedArrows);
    }

    /// <summary>
    /// The parse of this project from the file whose content gives cacheId, if one was stored.
    /// A stored parse that can't be read back counts as none.
    /// </summary>
    public static FSharpValueOption<XerParser.Output> tryReadCachedParsedSchedule(Types.DatabaseMetadata metadata, ProjectInfo projectInfo, Guid cacheId)
    {
        try
        {
            // This uses the cache connection string, not main, so parsed schedules live apart from
            // settings and scenarios.
            using var conn = new SqliteConnection(metadata.connStrings.cache);
            var bytes = conn.QueryFirstOrDefault<byte[]>(
                "SELECT output FROM parsed_schedules WHERE cache_id = @cache_id AND project_id = @project_id;",
                new { cache_id = cacheId.ToString(), project_id = projectInfo.ProjectId });
            // No row for this cache id and project id pair is a plain miss.
            if (bytes == null)
            {
                return FSharpValueOption<XerParser.Output>.ValueNone;
            }
            using var reader = new BinaryReader(new MemoryStream(bytes));
            // The type list starts empty, matching the empty dictionary the writer starts with.
            // The cast throws if the root is not an Output, and the catch below turns that into a
            // miss.
            return FSharpValueOption<XerParser.Output>.NewValueSome((XerParser.Output)readObject(reader, new List<Type>()));
        }
        catch (Exception ex)
        {
            // Truncated bytes or a stored type name that no longer resolves land here too, so a
            // stale cache entry behaves like an absent one.
            Framework.Log.Error(ex, "failed to read the cached parse of {projectId}", projectInfo.ProjectId);
            return FSharpValueOption<XerParser.Output>.ValueNone;
        }
    }

    public static void tryWriteCachedParsedSchedule(Types.DatabaseMetadata metadata, ProjectInfo projectInfo, Guid cacheId, XerParser.Output output)
    {
        try
        {
            var stream = new MemoryStream();
            // The writer is disposed before ToArray so its buffered bytes are flushed;
            // MemoryStream.ToArray still works after the stream is closed.
            using (var writer = new BinaryWriter(stream))
            {
                writeObject(writer, output, new Dictionary<Type, int>());
            }
            using var conn = new SqliteConnection(metadata.connStrings.cache);
            // INSERT OR REPLACE makes a second write for the same cache id and project replace the
            // earlier blob.
            conn.Execute(
                "INSERT OR REPLACE INTO parsed_schedules (cache_id, project_id, output) VALUES (@cache_id, @project_id, @output);",
                new { cache_id = cacheId.ToString(), project_id = projectInfo.ProjectId, output = stream.ToArray() });
        }
        catch (Exception ex)
        {
            Framework.Log.Error(ex, "failed to cache the parse of {projectId}", projectInfo.ProjectId);
        }
    }

    // A parsed schedule is stored field by field: each value is its type (an index into the types
    // seen so far, the name following at first sight) and then its content. Lists, sets and
    // dictionaries are stored as their items, because their inner layout depends on string hashes
    // that differ between processes.

    private static IEnumerable<FieldInfo> fieldsOf(Type t)
    {
        // Base types are put first, so fields come out base-class first. Stopping at object and
        // ValueType leaves out their members. DeclaredOnly at each level reaches a base's private
        // fields without listing inherited ones twice.
        var chain = new List<Type>();
        for (var b = t; b != null && b != typeof(object) && b != typeof(ValueType); b = b.BaseType)
        {
            chain.Insert(0, b);
        }
        return chain.SelectMany(b => b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
    }

    /// <summary>
    /// Only exactly List&lt;T&gt;, HashSet&lt;T&gt; and Dictionary&lt;K,V&gt; count; any other
    /// collection, subclasses included, is stored through its fields.
    /// </summary>
    private static bool isCollection(Type t) =>
        t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(List<>) || t.GetGenericTypeDefinition() == typeof(HashSet<>)
                            || t.GetGenericTypeDefinition() == typeof(Dictionary<,>));

    private static void writeObject(BinaryWriter w, object value, Dictionary<Type, int> types)
    {
        if (value == null)
        {
            // -1 stands for null, and the reader checks for it before looking up any type.
            w.Write(-1);
            return;
        }
        var t = value.GetType();
        if (types.TryGetValue(t, out var typeId))
        {
            w.Write(typeId);
        }
        else
        {
            // A type seen for the first time gets the next index and its assembly-qualified name
            // is written once. For example, the first string writes 0 and then the name; every
            // later string writes just 0.
            types.Add(t, types.Count);
            w.Write(types.Count - 1);
            w.Write(t.AssemblyQualifiedName);
        }
        switch (value)
        {
            case string s: w.Write(s); return;
            case bool b: w.Write(b); return;
            case int i: w.Write(i); return;
            case long l: w.Write(l); return;
            case double d: w.Write(d); return;
            // ToBinary keeps the DateTime's Kind along with its ticks.
            case DateTime dt: w.Write(dt.ToBinary()); return;
            case Enum e: w.Write(Convert.ToInt64(e)); return;
            case Array a:
                w.Write(a.Length);
                foreach (var item in a) writeObject(w, item, types);
                return;
            // Dictionaries are matched before the IEnumerable case, since Dictionary is also
            // enumerable; each entry is written key first, then value.
            case IDictionary dict when isCollection(t):
                w.Write(dict.Count);
                foreach (DictionaryEntry entry in dict)
                {
                    writeObject(w, entry.Key, types);
                    writeObject(w, entry.Value, types);
                }
                return;
            case IEnumerable items when isCollection(t):
                // The items are copied to a list first, because the count must be written before
                // them and IEnumerable gives no count.
                var list = items.Cast<object>().ToList();
                w.Write(list.Count);
                foreach (var item in list) writeObject(w, item, types);
                return;
        }
        // A primitive that reaches this point is one the switch does not handle, such as float,
        // char or byte, and the whole write fails.
        if (t.IsPrimitive)
        {
            throw new NotSupportedException("cannot store a value of type " + t);
        }
        // Any other class or struct is stored as all its instance fields in turn. An object
        // reached twice is written twice and read back as two separate objects.
        foreach (var field in fieldsOf(t))
        {
            writeObject(w, field.GetValue(value), types);
        }
    }

    private static object readObject(BinaryReader r, List<Type> types)
    {
        var typeId = r.ReadInt32();
        if (typeId == -1)
        {
            return null;
        }
        // An id equal to the current count means the writer met this type here for the first time,
        // so its name follows. GetType with throwOnError true throws when the name no longer
        // resolves.
        if (typeId == types.Count)
        {
            types.Add(Type.GetType(r.ReadString(), true));
        }
        var t = types[typeId];
        // These checks follow the writer's switch and read the same widths it wrote; the value
        // comes back boxed.
        if (t == typeof(string)) return r.ReadString();
        if (t == typeof(bool)) return r.ReadBoolean();
        if (t == typeof(int)) return r.ReadInt32();
        if (t == typeof(long)) return r.ReadInt64();
        if (t == typeof(double)) return r.ReadDouble();
        if (t == typeof(DateTime)) return DateTime.FromBinary(r.ReadInt64());
        if (t.IsEnum) return Enum.ToObject(t, r.ReadInt64());
        if (t.IsArray)
        {
            // The array is rebuilt as one-dimensional with the stored element type and length.
            var a = Array.CreateInstance(t.GetElementType(), r.ReadInt32());
            for (var i = 0; i < a.Length; i++) a.SetValue(readObject(r, types), i);
            return a;
        }
        if (isCollection(t))
        {
            // The collection is created empty with its parameterless constructor, so it gets the
            // default comparer; the writer stored only items, never a comparer.
            var collection = Activator.CreateInstance(t);
            var count = r.ReadInt32();
            for (var i = 0; i < count; i++)
            {
                if (collection is IDictionary dict)
                {
                    // The key is read before the value, the same order the writer used.
                    var key = readObject(r, types);
                    dict.Add(key, readObject(r, types));
                }
                else
                {
                    // List<T> and HashSet<T> each have a single public Add, so the lookup by name
                    // is unambiguous.
                    t.GetMethod("Add").Invoke(collection, new[] { readObject(r, types) });
                }
            }
            return collection;
        }
        // GetUninitializedObject runs no constructor, so every field, readonly ones included,
        // holds only what was stored.
        var obj = RuntimeHelpers.GetUninitializedObject(t);
        foreach (var field in fieldsOf(t))
        {
            field.SetValue(obj, readObject(r, types));
        }
        return obj;
    }
}
