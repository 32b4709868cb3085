/*
 * Defines the immutable records that describe an opened dataset tree and its statistics, and the
 * update step that runs when a long operation ends. Folders hold child nodes through
 * IOpenedDatasetNode, and XER files hold an array of snapshots. Both expose their nodeId as the
 * interface Id. OpenedSnapshot, OpenedXerFile and OpenedFolder each compare and hash by value,
 * folding their fields through CombineHash from last to first. Changing a field set therefore
 * means updating Equals and both GetHashCode methods together.
 * UpdateOnOperationCompletedOrCanceled adopts the model carried by an OperationCompletedOrCanceled
 * message, clears its busy state, and may schedule a LoadDataset message.
 */
using System;
using System.Collections;
using System.IO;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using Da.Shared;
using static Da.Types;
using Elmish;
using MsgCmd = Microsoft.FSharp.Collections.FSharpList<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<Da.DatasetManagement.Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>;

namespace Da;

public static partial class DatasetManagement
{
    /// <summary>
    /// Record for one snapshot inside a node. Equality covers all four fields, so a time that is
    /// ValueNone never equals one that is ValueSome.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class OpenedSnapshot(
        int nodeId,
        ProjectInfoSDA projectInfo,
        FSharpValueOption<DateTime> lastSuccessfulLoadTime,
        FSharpValueOption<DateTime> rdaConversionTime
    ) : IEquatable<OpenedSnapshot>, IStructuralEquatable
    {
        /// <summary>
        /// The Field index sets the order F# reflection reports for this record's fields; keep the
        /// indices consecutive if fields are added.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public int nodeId { get; } = nodeId;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public ProjectInfoSDA projectInfo { get; } = projectInfo;

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public FSharpValueOption<DateTime> lastSuccessfulLoadTime { get; } = lastSuccessfulLoadTime;

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public FSharpValueOption<DateTime> rdaConversionTime { get; } = rdaConversionTime;

        /// <summary>
        /// Formats with the F# %+A printf pattern, so the text names each field and recurses into
        /// nested values such as projectInfo.
        /// </summary>
        public override string ToString() => PrintFormatToString(
            new PrintfFormat<FSharpFunc<OpenedSnapshot, string>, Unit, string, string, OpenedSnapshot>
                ("%+A")
        ).Invoke(this);

        /// <summary>
        /// Starts from 0 and folds the fields from last to first, passing the comparer on to the
        /// option and projectInfo hashes. Keep this field set in step with Equals, or equal records
        /// could hash differently.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            int hash = 0;
            hash = CombineHash(hash, this.rdaConversionTime.GetHashCode(comp));
            hash = CombineHash(hash, this.lastSuccessfulLoadTime.GetHashCode(comp));
            hash = CombineHash(hash, this.projectInfo.GetHashCode(comp));
            return CombineHash(hash, this.nodeId);
        }

        /// <summary>
        /// Uses the F# generic equality comparer, so this hash agrees with F# structural equality
        /// on the same record.
        /// </summary>
        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// The cast to object selects the option overload that takes the comparer. The null check
        /// comes first, so a null argument yields false rather than an exception.
        /// </summary>
        public bool Equals(OpenedSnapshot obj, IEqualityComparer comp) =>
            obj is not null
            && this.nodeId == obj.nodeId
            && this.projectInfo.Equals(obj.projectInfo, comp)
            && this.lastSuccessfulLoadTime.Equals((object)obj.lastSuccessfulLoadTime, comp)
            && this.rdaConversionTime.Equals((object)obj.rdaConversionTime, comp);

        public bool Equals(object obj, IEqualityComparer comp) =>
            obj is OpenedSnapshot other && Equals(other, comp);

        /// <summary>
        /// ER equality is the F# equivalence-relation mode, which treats NaN as equal to itself,
        /// unlike the comparer-based mode above.
        /// </summary>
        public bool Equals(OpenedSnapshot obj) =>
            obj is not null
            && this.nodeId == obj.nodeId
            && this.projectInfo.Equals(obj.projectInfo)
            && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this.lastSuccessfulLoadTime, obj.lastSuccessfulLoadTime)
            && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this.rdaConversionTime, obj.rdaConversionTime);

        public override bool Equals(object obj) => obj is OpenedSnapshot other && Equals(other);
    }

    /// <summary>
    /// Dataset node for one opened XER file and the snapshots read from it. The array is stored by
    /// reference, so changing its elements later changes this record's equality and hash.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class OpenedXerFile(
        int nodeId,
        string path,
        string displayPath,
        OpenedSnapshot[] snapshots
    ) : IEquatable<OpenedXerFile>, IStructuralEquatable, IOpenedDatasetNode
    {
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public int nodeId { get; } = nodeId;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string path { get; } = path;

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string displayPath { get; } = displayPath;

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public OpenedSnapshot[] snapshots { get; } = snapshots;

        /// <summary>
        /// Explicit implementation: Id is visible only through the interface and returns nodeId.
        /// </summary>
        int IOpenedDatasetNode.Id => this.nodeId;

        public override string ToString() => PrintFormatToString(
            new PrintfFormat<FSharpFunc<OpenedXerFile, string>, Unit, string, string, OpenedXerFile>
                ("%+A")
        ).Invoke(this);

        /// <summary>
        /// Snapshots are hashed element by element through the comparer. Strings use their own
        /// GetHashCode, and a null string counts as 0.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            int hash = 0;
            hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this.snapshots));
            hash = CombineHash(hash, this.displayPath?.GetHashCode() ?? 0);
            hash = CombineHash(hash, this.path?.GetHashCode() ?? 0);
            return CombineHash(hash, this.nodeId);
        }

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// string.Equals compares ordinally and case-sensitively, so two paths that differ only in
        /// letter case give unequal nodes.
        /// </summary>
        public bool Equals(OpenedXerFile obj, IEqualityComparer comp) =>
            obj is not null
            && this.nodeId == obj.nodeId
            && string.Equals(this.path, obj.path)
            && string.Equals(this.displayPath, obj.displayPath)
            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this.snapshots, obj.snapshots);

        public bool Equals(object obj, IEqualityComparer comp) =>
            obj is OpenedXerFile other && Equals(other, comp);

        public bool Equals(OpenedXerFile obj) =>
            obj is not null
            && this.nodeId == obj.nodeId
            && string.Equals(this.path, obj.path)
            && string.Equals(this.displayPath, obj.displayPath)
            && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this.snapshots, obj.snapshots);

        public override bool Equals(object obj) => obj is OpenedXerFile other && Equals(other);
    }

    /// <summary>
    /// Folder node of the dataset tree. Children may be folders or XER files, so equality and
    /// hashing recurse through the whole subtree, and their cost grows with its size.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class OpenedFolder(
        int nodeId,
        string normalizedPath,
        string displayPath,
        IOpenedDatasetNode[] children
    ) : IEquatable<OpenedFolder>, IStructuralEquatable, IOpenedDatasetNode
    {
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public int nodeId { get; } = nodeId;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string normalizedPath { get; } = normalizedPath;

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string displayPath { get; } = displayPath;

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public IOpenedDatasetNode[] children { get; } = children;

        int IOpenedDatasetNode.Id => this.nodeId;

        public override string ToString() => PrintFormatToString(
            new PrintfFormat<FSharpFunc<OpenedFolder, string>, Unit, string, string, OpenedFolder>
                ("%+A")
        ).Invoke(this);

        /// <summary>
        /// Same fold order as OpenedXerFile: children, then displayPath, then normalizedPath, then
        /// nodeId.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            int hash = 0;
            hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this.children));
            hash = CombineHash(hash, this.displayPath?.GetHashCode() ?? 0);
            hash = CombineHash(hash, this.normalizedPath?.GetHashCode() ?? 0);
            return CombineHash(hash, this.nodeId);
        }

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// normalizedPath is compared exactly as stored, so two folders match only if their paths
        /// were normalized the same way before construction.
        /// </summary>
        public bool Equals(OpenedFolder obj, IEqualityComparer comp) =>
            obj is not null
            && this.nodeId == obj.nodeId
            && string.Equals(this.normalizedPath, obj.normalizedPath)
            && string.Equals(this.displayPath, obj.displayPath)
            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this.children, obj.children);

        public bool Equals(object obj, IEqualityComparer comp) =>
            obj is OpenedFolder other && Equals(other, comp);

        public bool Equals(OpenedFolder obj) =>
            obj is not null
            && this.nodeId == obj.nodeId
            && string.Equals(this.normalizedPath, obj.normalizedPath)
            && string.Equals(this.displayPath, obj.displayPath)
            && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this.children, obj.children);

        public override bool Equals(object obj) => obj is OpenedFolder other && Equals(other);
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed partial class NodeStats
    {
        /// <summary>
        /// The backing fields are internal and writable, so code within the assembly can assign
        /// them while the public properties stay read-only.
        /// </summary>
        internal int _numActiveSnapshots;
        internal int _numActiveNodesWithStorageErrors;
        internal int _numActiveSnapshotsWithDataErrors;
        /// <summary>
        /// F# sets keep their elements sorted and unique, so adding the same id twice has no
        /// effect.
        /// </summary>
        internal FSharpSet<int> _snapshotsWithDuplicateDataDates;
        internal FSharpSet<int> _removableNodes;
        internal string _nameSuggestion;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public int numActiveSnapshots => _numActiveSnapshots;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public int numActiveNodesWithStorageErrors => _numActiveNodesWithStorageErrors;

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public int numActiveSnapshotsWithDataErrors => _numActiveSnapshotsWithDataErrors;

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public FSharpSet<int> snapshotsWithDuplicateDataDates => _snapshotsWithDuplicateDataDates;

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public FSharpSet<int> removableNodes => _removableNodes;

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public string nameSuggestion => _nameSuggestion;
    }

    /// <summary>
    /// Mixes one value into a running hash. It shifts hash left by 6 and right by 2 (the right
    /// shift keeps the sign), then adds value and a fixed constant. Example: hash 0 and value 5
    /// give -1640531527 + 5 = -1640531522; hash 1 and value 0 give -1640531527 + 64 = -1640531463.
    /// </summary>
    private static int CombineHash(int hash, int value) =>
        -1640531527 + (value + ((hash << 6) + (hash >> 2)));

    /// <summary>
    /// Handles the end of an operation. A message of another case, or one whose item has no Value,
    /// leaves the model unchanged with no command. Otherwise the carried model m replaces the
    /// current model. The Unit argument is ignored.
    /// </summary>
    internal static Tuple<OpenProjectModel, MsgCmd> UpdateOnOperationCompletedOrCanceled(Msg msg, OpenProjectModel model, Unit _)
    {
        if (msg is not Msg.OperationCompletedOrCanceled { item: { Value: var m } })
        {
            return Tuple.Create(model, MsgCmd.Empty)
            ;
        }

        // When neither model shows a processing message, the carried model is adopted as is and
        // nothing further is scheduled.
        if (m.processingMessage is null && model.processingMessage is null)
        {
            // In this branch m keeps its own isBusy and isQuickLoadRequested flags. A quick-load
            // request held only by the current model is dropped.
            return Tuple.Create(m, MsgCmd.Empty)
                ;
        }

        // Copies every field of m except isBusy, isQuickLoadRequested and processingMessage,
        // which are reset to false, false and null. Because the message becomes null, a repeat
        // of this message on the new model takes the early return above.
        OpenProjectModel model2 = new OpenProjectModel(
            m.database, m.rootNodes, m.inactiveNodes, m.nextNodeId, m.alignActivities, m.storageErrors, m.dataErrors, m.hasNameBeenEdited, m.analysisSetName,
            false, false, null,
            m.nodeStats, m.storedDatasets, m.selectedStoredDatasetIdx, m.storedDatasetsListBoxController, m.storedDatasetsSearchProvider, m.loadedDataset, m.unalignedActivitiesItems, m.rdaConversionItems, m.exportXerCatalogVM, m.xerCatalogEncodingIdx, m.scheduleMergeVM, m.scheduleMergeEncodingIdx, m.encodingIdx, m.defaultEncodingIdx);
        // The quick-load flag is read before the reset, from the incoming model or from the
        // current one, where a request made while the operation ran is kept.
        return m.isQuickLoadRequested || model.isQuickLoadRequested
            ? Tuple.Create(model2, Cmd.OfFunc.result(Msg.LoadDataset))
                : Tuple.Create(model2, MsgCmd.Empty);
    }

    /// <summary>
    /// Returns true only when enc.gwt reports code page 1252, the Windows-1252 page.
    /// </summary>
    internal static bool IsWindows1252(FileEncoding enc) => enc.gwt.CodePage == 1252;
}
