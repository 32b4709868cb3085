/*
 * Keeps the app's SQLite storage in step and reads stored arrow data back. createOrUpdateDatabases
 * applies the migration scripts to a main and a cache database and turns the two DbUp results into
 * an F# Result. getArrowsetImpl finds the row id of an arrowset whose bytes match a given encoding
 * for one dataset and period. PersistedScenario is an immutable record of six fields whose
 * equality, ordering and hashing all run over every field, with the name-to-bytes ordering shared
 * through compareFields and compareFieldsWithComparer.
 */
#nullable disable
#pragma warning disable CS0618

using System;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Dapper;
using DbUp;
using DbUp.Engine;
using Microsoft.Data.Sqlite;
using Microsoft.FSharp.Core;

namespace Da;

[CompilationMapping(SourceConstructFlags.Module)]
public static partial class Database
{
    /// <summary>
    /// Returns Ok only when both upgrades succeed. Both upgrades always run, even if the main one
    /// fails, and the elapsed time is logged before the result is chosen.
    /// </summary>
    public static FSharpResult<Microsoft.FSharp.Core.Unit, Exception> createOrUpdateDatabases(
        Types.DatabaseMetadata metadata)
    {
        var sw = Stopwatch.StartNew();

        // Each script runs in its own transaction, so a failing script leaves the scripts before
        // it committed.
        var metadataUpgradeResult =
            DbUp.DeployChanges.To
                .SqliteDatabase(metadata.connStrings.main)
                .WithScripts(Database.Main.migrations)
                .WithTransactionPerScript()
                .LogToConsole()
                .Build()
                .PerformUpgrade();

        // The cache database is switched to WAL journaling before its migrations run. The
        // connection is disposed by Using as soon as the lambda returns.
        Operators.Using(
            new SqliteConnection(metadata.connStrings.cache),
            FuncConvert.FromFunc<SqliteConnection, Microsoft.FSharp.Core.Unit>(conn =>
            {
                conn.ExecuteScalar<string>("PRAGMA journal_mode=WAL;");
                return null;
            }));

        var cacheUpgradeResult =
            DbUp.DeployChanges.To
                .SqliteDatabase(metadata.connStrings.cache)
                .WithScripts(Database.Cache.migrations)
                .WithTransactionPerScript()
                .LogToConsole()
                .Build()
                .PerformUpgrade();

        sw.Stop();

        Framework.Log.Verbose("dbs migrated in {ms} ms", sw.ElapsedMilliseconds);

        // If both upgrades fail, the main database's error is the one returned and the cache error
        // is dropped.
        if (metadataUpgradeResult.Successful && cacheUpgradeResult.Successful)
        {
            return FSharpResult<Microsoft.FSharp.Core.Unit, Exception>.NewOk(null);
        }
        if (metadataUpgradeResult.Successful)
        {
            return FSharpResult<Microsoft.FSharp.Core.Unit, Exception>.NewError(cacheUpgradeResult.Error);
        }
        return FSharpResult<Microsoft.FSharp.Core.Unit, Exception>.NewError(metadataUpgradeResult.Error);
    }

    /// <summary>
    /// Returns the id of the first row whose stored bytes equal encodedArrows, or ValueNone if no
    /// row matches. The caller owns conn: it is opened here but never closed or disposed.
    /// </summary>
    internal static FSharpValueOption<long> getArrowsetImpl(
        SqliteConnection conn,
        Types.DatabaseMetadata metadata,
        Guid datasetId,
        DateTime periodStart,
        DateTime periodFinish,
        int encodingVersion,
        byte[] encodedArrows)
    {
        // The value stays ValueNone unless some row's bytes match, so an empty query result yields
        // ValueNone.
        var ids = FSharpValueOption<long>.ValueNone;

        var datasetIdString = datasetId.ToString();
        // The invariant "s" pattern gives yyyy-MM-ddTHH:mm:ss with no fractional seconds or
        // offset, so the stored period columns must use that exact text for the equality filters
        // to match.
        var periodStartString =
            periodStart.ToString("s", System.Globalization.CultureInfo.InvariantCulture);
        var periodFinishString =
            periodFinish.ToString("s", System.Globalization.CultureInfo.InvariantCulture);

        try
        {
            conn.Open();

            // The SQL selects only on dataset, period and encoding version. The byte comparison
            // happens in memory, so every candidate row is loaded first.
            var rows = conn.Query<(long, byte[])>(
                """
                SELECT id, encoded_arrows
                FROM dataset_period_arrowsets_BETA
                WHERE dataset_id = @dataset_id
                AND period_start = @period_start
                AND period_finish = @period_finish
                AND encoding_version = @encoding_version;
                """,
                new
                {
                    dataset_id = datasetIdString,
                    encoding_version = encodingVersion,
                    period_finish = periodFinishString,
                    period_start = periodStartString
                })
                .AsList();

            foreach (var (id, rowEncodedArrows) in rows)
            {
                // The IsNone check keeps the first match. With matching rows whose ids are 4 and
                // then 9, the method returns 4.
                if (ids.IsNone && encodedArrows.AsSpan().SequenceEqual(rowEncodedArrows.AsSpan()))
                {
                    ids = FSharpValueOption<long>.NewValueSome(id);
                }
            }
        }
        catch (Exception ex)
        {
            // The failure is logged with the dataset id and then rethrown unchanged, so the caller
            // still sees the original exception.
            Framework.Log.Error(ex, "failed to read arrowset for dataset {datasetId}", datasetId);

            throw;
        }

        return ids;
    }

    /// <summary>
    /// Orders two scenarios by name, description, isDefaultCreated, isReadOnly and then the arrow
    /// id bytes, stopping at the first difference. Name and description are compared ordinally, not
    /// by culture.
    /// </summary>
    internal static int compareFields(Database.PersistedScenario @this, Database.PersistedScenario obj)
    {
        var result = string.CompareOrdinal(@this._name, obj._name);
        if (result != 0)
        {
            return result;
        }

        result = string.CompareOrdinal(@this._description, obj._description);
        if (result != 0)
        {
            return result;
        }

        // Subtracting the 0/1 values puts false before true. For example, true against false gives
        // 1 - 0 = 1.
        result = (@this._isDefaultCreated ? 1 : 0) - (obj._isDefaultCreated ? 1 : 0);
        if (result != 0)
        {
            return result;
        }

        result = (@this._isReadOnly ? 1 : 0) - (obj._isReadOnly ? 1 : 0);
        if (result != 0)
        {
            return result;
        }

        // The byte arrays are ordered through F#'s generic comparison using the default comparer,
        // not a caller-supplied one.
        return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(
            LanguagePrimitives.GenericComparer,
            @this._encodedArrowIds,
            obj._encodedArrowIds);
    }

    /// <summary>
    /// Same field order as compareFields, but the supplied comparer is used only for the final
    /// byte-array step. The strings and flags still compare the fixed way.
    /// </summary>
    internal static int compareFieldsWithComparer(
        IComparer comp,
        Database.PersistedScenario @this,
        Database.PersistedScenario obj)
    {
        var result = string.CompareOrdinal(@this._name, obj._name);
        if (result != 0)
        {
            return result;
        }

        result = string.CompareOrdinal(@this._description, obj._description);
        if (result != 0)
        {
            return result;
        }

        result = (@this._isDefaultCreated ? 1 : 0) - (obj._isDefaultCreated ? 1 : 0);
        if (result != 0)
        {
            return result;
        }

        result = (@this._isReadOnly ? 1 : 0) - (obj._isReadOnly ? 1 : 0);
        if (result != 0)
        {
            return result;
        }

        return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(
            comp,
            @this._encodedArrowIds,
            obj._encodedArrowIds);
    }

    /// <summary>
    /// <para>Cache database.</para>
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    internal static class Cache
    {
        /// <summary>
        /// The property forwards to Program.Database.cacheMigrations on every read and caches
        /// nothing here.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        internal static SqlScript[] migrations => Program.Database.cacheMigrations;
    }

    /// <summary>
    /// <para>Main database.</para>
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    internal static class Main
    {
        /// <summary>
        /// The property forwards to Program.Database.mainMigrations on every read, in the same way
        /// as the cache migrations.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        internal static SqlScript[] migrations => Program.Database.mainMigrations;
    }

    /// <summary>
    /// A stored scenario row. Two instances are equal only when all six fields match, including id
    /// and the contents of encodedArrowIds.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class PersistedScenario :
        IEquatable<Database.PersistedScenario>,
        IStructuralEquatable,
        IComparable<Database.PersistedScenario>,
        IComparable,
        IStructuralComparable
    {
        /// <summary>
        /// The fields are set only by the constructor and exposed through read-only properties. The
        /// byte array is stored as passed, not copied.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal long _id;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string _name;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string _description;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal bool _isDefaultCreated;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal bool _isReadOnly;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal byte[] _encodedArrowIds;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public long id => _id;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string name => _name;

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string description => _description;

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public bool isDefaultCreated => _isDefaultCreated;

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public bool isReadOnly => _isReadOnly;

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public byte[] encodedArrowIds => _encodedArrowIds;

        [DynamicDependency(
            DynamicallyAccessedMemberTypes.PublicFields
            | DynamicallyAccessedMemberTypes.NonPublicFields
            | DynamicallyAccessedMemberTypes.PublicProperties
            | DynamicallyAccessedMemberTypes.NonPublicProperties,
            typeof(Database.PersistedScenario))]
        public PersistedScenario(
            long id,
            string name,
            string description,
            bool isDefaultCreated,
            bool isReadOnly,
            byte[] encodedArrowIds)
        {
            this._id = id;
            this._name = name;
            this._description = description;
            this._isDefaultCreated = isDefaultCreated;
            this._isReadOnly = isReadOnly;
            this._encodedArrowIds = encodedArrowIds;
        }

        /// <summary>
        /// Renders the record with F#'s %+A structured format, which includes field names.
        /// </summary>
        public override string ToString() =>
            ExtraTopLevelOperators.PrintFormatToString(
                new PrintfFormat<
                    FSharpFunc<Database.PersistedScenario, string>,
                    Microsoft.FSharp.Core.Unit,
                    string,
                    string,
                    Database.PersistedScenario>("%+A")).Invoke(this);

        /// <summary>
        /// The id is compared first, and the other fields only break ties. A null instance sorts
        /// before any non-null one.
        /// </summary>
        public int CompareTo(Database.PersistedScenario obj)
        {
            if (this is not null)
            {
                if (obj is not null)
                {
                    // The id is compared as (a > b) - (a < b), which gives -1, 0 or 1. Subtracting
                    // the ids directly could overflow an int for large longs.
                    var num =
                        (this._id > obj._id ? 1 : 0) - (this._id < obj._id ? 1 : 0);

                    return num == 0 ? Database.compareFields(this, obj) : num;
                }

                // A non-null instance is greater than null.
                return 1;
            }

            return obj is not null ? -1 : 0;
        }

        /// <summary>
        /// The cast throws InvalidCastException when obj is not a PersistedScenario, and a null obj
        /// follows the null rule above.
        /// </summary>
        public int CompareTo(object obj) => this.CompareTo((Database.PersistedScenario)obj);

        /// <summary>
        /// Same order as the typed CompareTo, but the comparer passes through to the byte-array
        /// tiebreak.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            var scenario = (Database.PersistedScenario)obj;

            if (this is not null)
            {
                if ((Database.PersistedScenario)obj is not null)
                {
                    var num =
                        (this._id > scenario._id ? 1 : 0) - (this._id < scenario._id ? 1 : 0);

                    return num == 0 ? Database.compareFieldsWithComparer(comp, this, scenario) : num;
                }

                return 1;
            }

            return (Database.PersistedScenario)obj is not null ? -1 : 0;
        }

        /// <summary>
        /// Folds the fields from last to first into the hash. Each step computes hash = -1640531527
        /// + fieldHash + (hash &lt;&lt; 6) + (hash &gt;&gt; 2), starting from 0. A null instance
        /// hashes to 0.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            var tuple = this;

            if (tuple is not null)
            {
                int hash = 0;

                // The comparer is used only for the byte array. The strings use their own
                // GetHashCode, and a null string contributes 0.
                hash =
                    -1640531527
                    + (LanguagePrimitives.HashCompare
                        .GenericHashWithComparerIntrinsic(comp, tuple._encodedArrowIds)
                        + ((hash << 6) + (hash >> 2)));

                hash = -1640531527 + ((tuple._isReadOnly ? 1 : 0) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + ((tuple._isDefaultCreated ? 1 : 0) + ((hash << 6) + (hash >> 2)));

                hash =
                    -1640531527
                    + (((object)tuple._description is null
                        ? 0
                        : ((object)tuple._description).GetHashCode())
                        + ((hash << 6) + (hash >> 2)));

                hash =
                    -1640531527
                    + (((object)tuple._name is null
                        ? 0
                        : ((object)tuple._name).GetHashCode())
                        + ((hash << 6) + (hash >> 2)));

                // The 64-bit id is folded to an int by XOR-ing its two halves. For example, id 5
                // gives 5 ^ 0 = 5.
                hash =
                    -1640531527
                    + (((int)tuple._id ^ (int)(tuple._id >> 32))
                        + ((hash << 6) + (hash >> 2)));

                return hash;
            }

            return 0;
        }

        /// <summary>
        /// Uses F#'s generic equality comparer, which hashes the array by its contents, so equal
        /// byte contents give equal hashes.
        /// </summary>
        public sealed override int GetHashCode() =>
            this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// Mirrors the typed Equals, but the byte arrays are compared through comp. String equality
        /// is ordinal.
        /// </summary>
        public bool Equals(Database.PersistedScenario obj, IEqualityComparer comp)
        {
            if (this is not null)
            {
                if (obj is not null)
                {
                    return
                        this._id == obj._id
                        && string.Equals(this._name, obj._name)
                        && string.Equals(this._description, obj._description)
                        && this._isDefaultCreated == obj._isDefaultCreated
                        && this._isReadOnly == obj._isReadOnly
                        && LanguagePrimitives.HashCompare
                            .GenericEqualityWithComparerIntrinsic(comp, this._encodedArrowIds, obj._encodedArrowIds);
                }

                return false;
            }

            return obj is null;
        }

        /// <summary>
        /// Returns false for null or any other type.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp) =>
            obj is Database.PersistedScenario tuple && this.Equals(tuple, comp);

        /// <summary>
        /// Each field is checked in turn, from id to the array contents. Two null instances count
        /// as equal, and null never equals a non-null instance.
        /// </summary>
        public bool Equals(Database.PersistedScenario obj)
        {
            if (this is not null)
            {
                if (obj is not null)
                {
                    return
                        this._id == obj._id
                        && string.Equals(this._name, obj._name)
                        && string.Equals(this._description, obj._description)
                        && this._isDefaultCreated == obj._isDefaultCreated
                        && this._isReadOnly == obj._isReadOnly
                        && LanguagePrimitives.HashCompare
                            .GenericEqualityERIntrinsic(this._encodedArrowIds, obj._encodedArrowIds);
                }

                return false;
            }

            return obj is null;
        }

        /// <summary>
        /// A non-PersistedScenario argument or null yields false. Otherwise the typed Equals
        /// decides.
        /// </summary>
        public sealed override bool Equals(object obj) =>
            obj is Database.PersistedScenario tuple && this.Equals(tuple);
    }
}
