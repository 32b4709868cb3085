/*
 * Defines the shared domain records: connection strings, database cache paths, an application
 * context that bundles the app manager, main window, data directory and database metadata, and
 * per-project file info. ConnectionStrings, DatabaseMetadata and ApplicationContext implement
 * structural equality and hashing field by field, folding each field's hash through CombineHash in
 * reverse declaration order. ConnectionStrings and DatabaseMetadata also order instances
 * ordinally, field by field. Equality, hashing and ordering nest: ApplicationContext defers to
 * DatabaseMetadata's members, which in turn defer to ConnectionStrings'.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Windows;

using Microsoft.FSharp.Core;

using Drarotro;

namespace Da
{
/// Domain types.
public static partial class Types
{

#region Domain type helpers

/// Mixes one field's hash into a running structural hash.
private static int CombineHash(int acc, int fieldHash) =>
    -1640531527 + (fieldHash + ((acc << 6) + (acc >> 2)));

#endregion Domain type helpers

#region Domain types

// Note that we use the SDA postfix for composite record types that have uninformative names.

/// Connection string, takes to a specific DB
public sealed partial class ConnectionStrings
    : IEquatable<ConnectionStrings>, IStructuralEquatable
    , IComparable<ConnectionStrings>, IComparable, IStructuralComparable
{
    /// <summary>
    /// Orders by mainField, then cacheField, both ordinally. A null argument sorts before this instance, and
    /// CompareOrdinal puts a null field before any string.
    /// </summary>
    public int CompareTo(ConnectionStrings obj)
    {
        if (obj is null) return 1;
        // CompareOrdinal compares UTF-16 code units and is case-sensitive, so "a" (97) sorts after
        // "B" (66), unlike a culture-aware comparison.
        var result = string.CompareOrdinal(mainField, obj.mainField);
        if (result != 0) return result;
        return string.CompareOrdinal(cacheField, obj.cacheField);
    }

    /// <summary>
    /// A null argument casts to null and yields 1, but a non-null object of another type throws
    /// InvalidCastException from the cast.
    /// </summary>
    public int CompareTo(object obj) => CompareTo((ConnectionStrings)obj);

    /// <summary>
    /// The comparer argument is ignored, so this gives the same order as the typed CompareTo.
    /// </summary>
    public int CompareTo(object obj, IComparer comp)
    {
        var other = (ConnectionStrings)obj;
        if (other is null) return 1;
        var result = string.CompareOrdinal(mainField, other.mainField);
        if (result != 0) return result;
        return string.CompareOrdinal(cacheField, other.cacheField);
    }

    /// <summary>
    /// The comparer is unused; a null field contributes 0, so an instance whose fields are both
    /// null still hashes to a fixed, deterministic value.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp)
    {
        var hash = 0;
        hash = CombineHash(hash, cacheField?.GetHashCode() ?? 0);
        hash = CombineHash(hash, mainField?.GetHashCode() ?? 0);
        return hash;
    }

    public override int GetHashCode() =>
        GetHashCode(LanguagePrimitives.GenericEqualityComparer);

    /// <summary>
    /// string.Equals is ordinal, so two instances are equal exactly when CompareTo returns 0,
    /// keeping equality and ordering consistent.
    /// </summary>
    public bool Equals(ConnectionStrings obj, IEqualityComparer comp) =>
        obj is not null
        && string.Equals(mainField, obj.mainField)
        && string.Equals(cacheField, obj.cacheField);

    public bool Equals(object obj, IEqualityComparer comp) =>
        obj is ConnectionStrings other && Equals(other, comp);

    public bool Equals(ConnectionStrings obj) =>
        obj is not null
        && string.Equals(mainField, obj.mainField)
        && string.Equals(cacheField, obj.cacheField);

    public override bool Equals(object obj) =>
        obj is ConnectionStrings other && Equals(other);
}

/// Globally accessible DB filepaths
[Serializable]
public sealed class DatabaseMetadata
    : IEquatable<DatabaseMetadata>, IStructuralEquatable
    , IComparable<DatabaseMetadata>, IComparable, IStructuralComparable
{
    /// <summary>
    /// Must be non-null: comparison, hashing and both Equals overloads call members on it directly
    /// and would throw NullReferenceException.
    /// </summary>
    public ConnectionStrings connStrings { get; }
    public string parsedSchedulesCacheFolder { get; }
    public string simulationsCacheFolder { get; }

    [DynamicDependency(
        DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields
        | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties,
        typeof(DatabaseMetadata))]
    public DatabaseMetadata(
          ConnectionStrings connStrings
        , string parsedSchedulesCacheFolder
        , string simulationsCacheFolder)
    {
        this.connStrings = connStrings;
        this.parsedSchedulesCacheFolder = parsedSchedulesCacheFolder;
        this.simulationsCacheFolder = simulationsCacheFolder;
    }

    /// <summary>
    /// Formats the record through F# printf with "%+A", so the text comes from F# structured
    /// formatting rather than a hand-written layout.
    /// </summary>
    public override string ToString() =>
        ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DatabaseMetadata, string>>(
            new PrintfFormat<FSharpFunc<DatabaseMetadata, string>, Unit, string, string, DatabaseMetadata>("%+A"))
        .Invoke(this);

    public int CompareTo(DatabaseMetadata obj)
    {
        if (obj is null) return 1;
        // Goes through the IStructuralComparable overload, which ignores its comparer, so the
        // order is mainField, then cacheField, then the two folder paths.
        var result = connStrings.CompareTo((object)obj.connStrings, LanguagePrimitives.GenericComparer);
        if (result != 0) return result;
        result = string.CompareOrdinal(parsedSchedulesCacheFolder, obj.parsedSchedulesCacheFolder);
        if (result != 0) return result;
        return string.CompareOrdinal(simulationsCacheFolder, obj.simulationsCacheFolder);
    }

    public int CompareTo(object obj) => CompareTo((DatabaseMetadata)obj);

    public int CompareTo(object obj, IComparer comp)
    {
        // As with ConnectionStrings, a null argument returns 1 and a non-null object of another
        // type throws from the cast.
        var other = (DatabaseMetadata)obj;
        if (other is null) return 1;
        // The comparer is handed down to connStrings, which ignores it; the folder paths are
        // always compared ordinally.
        var result = connStrings.CompareTo((object)other.connStrings, comp);
        if (result != 0) return result;
        result = string.CompareOrdinal(parsedSchedulesCacheFolder, other.parsedSchedulesCacheFolder);
        if (result != 0) return result;
        return string.CompareOrdinal(simulationsCacheFolder, other.simulationsCacheFolder);
    }

    public int GetHashCode(IEqualityComparer comp)
    {
        var hash = 0;
        // Fields are folded in reverse order, simulations folder first and connStrings last, so
        // the final mixing step is applied to the connection strings' hash.
        hash = CombineHash(hash, simulationsCacheFolder?.GetHashCode() ?? 0);
        hash = CombineHash(hash, parsedSchedulesCacheFolder?.GetHashCode() ?? 0);
        hash = CombineHash(hash, connStrings.GetHashCode(comp));
        return hash;
    }

    public override int GetHashCode() =>
        GetHashCode(LanguagePrimitives.GenericEqualityComparer);

    /// <summary>
    /// The comparer reaches only connStrings; the paths use ordinal string equality whatever
    /// comparer is passed.
    /// </summary>
    public bool Equals(DatabaseMetadata obj, IEqualityComparer comp) =>
        obj is not null
        && connStrings.Equals(obj.connStrings, comp)
        && string.Equals(parsedSchedulesCacheFolder, obj.parsedSchedulesCacheFolder)
        && string.Equals(simulationsCacheFolder, obj.simulationsCacheFolder);

    public bool Equals(object obj, IEqualityComparer comp) =>
        obj is DatabaseMetadata other && Equals(other, comp);

    public bool Equals(DatabaseMetadata obj) =>
        obj is not null
        && connStrings.Equals(obj.connStrings)
        && string.Equals(parsedSchedulesCacheFolder, obj.parsedSchedulesCacheFolder)
        && string.Equals(simulationsCacheFolder, obj.simulationsCacheFolder);

    public override bool Equals(object obj) =>
        obj is DatabaseMetadata other && Equals(other);
}

/// Holds globally-available objects for all working threads.
[Serializable]
public sealed class ApplicationContext : IEquatable<ApplicationContext>, IStructuralEquatable
{
    public Framework.AppManager appManager { get; }
    public Window mainWindow { get; } // Needed to be able to do top-level dialogs (MessageBox.Show, etc.)
    /// <summary>
    /// Compared and hashed as an ordinary string; a null value hashes as 0 and equals another null.
    /// </summary>
    public string dataDir { get; }
    /// <summary>
    /// Must be non-null, since hashing and equality call its members directly.
    /// </summary>
    public DatabaseMetadata database { get; }

    // The default constructors do not emit the necessary attribute that prevents the
    // Serialization trimmer warning.
    [DynamicDependency(
        DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields
        | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties,
        typeof(ApplicationContext))]
    public ApplicationContext(
          Framework.AppManager appManager
        , Window mainWindow
        , string dataDir
        , DatabaseMetadata database
        )
    {
        this.appManager = appManager;
        this.mainWindow = mainWindow;
        this.dataDir = dataDir;
        this.database = database;
    }

    public override string ToString() =>
        ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ApplicationContext, string>>(
            new PrintfFormat<FSharpFunc<ApplicationContext, string>, Unit, string, string, ApplicationContext>("%+A"))
        .Invoke(this);

    /// <summary>
    /// Folds database, dataDir, mainWindow and appManager in that order; F# generic hashing gives 0
    /// for a null window or manager.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp)
    {
        var hash = 0;
        hash = CombineHash(hash, database.GetHashCode(comp));
        hash = CombineHash(hash, dataDir?.GetHashCode() ?? 0);
        // The comparer is passed to F# generic hashing, so the window's hash follows the same
        // comparer the caller uses for equality.
        hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, mainWindow));
        hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, appManager));
        return hash;
    }

    public override int GetHashCode() =>
        GetHashCode(LanguagePrimitives.GenericEqualityComparer);

    /// <summary>
    /// This overload threads the caller's comparer through F# generic equality for the window and
    /// manager, and on to the database metadata.
    /// </summary>
    public bool Equals(ApplicationContext obj, IEqualityComparer comp) =>
        obj is not null
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, appManager, obj.appManager)
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, mainWindow, obj.mainWindow)
        && string.Equals(dataDir, obj.dataDir)
        && database.Equals(obj.database, comp);

    public bool Equals(object obj, IEqualityComparer comp) =>
        obj is ApplicationContext other && Equals(other, comp);

    /// <summary>
    /// The typed overload uses F# equivalence-relation equality instead and calls
    /// DatabaseMetadata.Equals without a comparer.
    /// </summary>
    public bool Equals(ApplicationContext obj) =>
        obj is not null
        && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(appManager, obj.appManager)
        && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(mainWindow, obj.mainWindow)
        && string.Equals(dataDir, obj.dataDir)
        && database.Equals(obj.database);

    public override bool Equals(object obj) =>
        obj is ApplicationContext other && Equals(other);
}

/// Info about a single project representing a Xer File.
[Serializable]
public sealed partial class ProjectInfoSDA : IEquatable<ProjectInfoSDA>, IStructuralEquatable
{
    /// <summary>
    /// Every property returns its underscore-prefixed backing field unchanged and has no setter.
    /// </summary>
    public int XerId => _XerId;
    public string ContainingFile => _ContainingFile;
    public Encoding FileEncoding => _FileEncoding;
    public string ProjectId => _ProjectId;
    public string ProjectName => _ProjectName;
    /// <summary>
    /// Optional values are F# value options, so absence is ValueNone rather than null or a sentinel
    /// number.
    /// </summary>
    public FSharpValueOption<int> RootWbsXerId => _RootWbsXerId;
    /// <summary>
    /// DataDate is always present, while RawDataDate is a separate optional value.
    /// </summary>
    public DateTime DataDate => _DataDate;
    public FSharpValueOption<DateTime> RawDataDate => _RawDataDate;
    public FSharpValueOption<DateTime> PlannedStart => _PlannedStart;
    public FSharpValueOption<DateTime> CurrentFinish => _CurrentFinish;
    public FSharpValueOption<DateTime> MustFinishBy => _MustFinishBy;
    public FSharpValueOption<int> DefaultCalendarXerId => _DefaultCalendarXerId;
    /// <summary>
    /// CriticalPathType is returned as stored, with no defaulting here.
    /// </summary>
    public CriticalPathType CriticalPathType => _CriticalPathType;
    public bool IsExternalStub => _IsExternalStub;
    public bool IsInMergeMode => _IsInMergeMode;
    /// <summary>
    /// Returns the stored dictionary reference itself, so any caller that adds or removes entries
    /// changes the state seen by every other holder of this instance.
    /// </summary>
    public Dictionary<int, ProjectInfo> AllFileProjects => _AllFileProjects;
}
#endregion Domain types
} // end class Types
} // end namespace
