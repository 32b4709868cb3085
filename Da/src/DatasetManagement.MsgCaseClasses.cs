/*
 * Defines the Msg cases that carry values. Each nested class passes its case tag to the Msg base
 * constructor and keeps its values in read-only fields exposed through properties. The
 * constructors are internal, so only code in this assembly can create these messages, and no field
 * changes after creation. The first number in each CompilationMapping repeats the tag given to
 * base, followed by the field's position, so the tag and positions must be kept in step when a
 * case gains or loses a field.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.FSharp.Core;

namespace Da;

public static partial class DatasetManagement
{
    public partial class Msg
    {
        // The cases that carry data, one nested class each, with the tag of their factory.
        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class LoadDialogCompletedOrCanceled : Msg
        {
            /// <summary>
            /// Item is an F# option, so a null value here stands for None and only Some holds a
            /// model.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly FSharpOption<OpenProjectModel> item;
            /// <summary>
            /// Tag 1, the same number that heads the CompilationMapping on Item.
            /// </summary>
            [DebuggerNonUserCode]
            internal LoadDialogCompletedOrCanceled(FSharpOption<OpenProjectModel> item) : base(1) { this.item = item; }
            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public FSharpOption<OpenProjectModel> Item => item;
        }

        /// <summary>
        /// Tag 5, carrying an optional array of paths. A null Item is None, and Some can still hold
        /// an empty array.
        /// </summary>
        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class BrowseForFilesCompleted : Msg
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly FSharpOption<string[]> item;
            [DebuggerNonUserCode]
            internal BrowseForFilesCompleted(FSharpOption<string[]> item) : base(5) { this.item = item; }
            [CompilationMapping(SourceConstructFlags.Field, 5, 0)]
            public FSharpOption<string[]> Item => item;
        }

        /// <summary>
        /// Tag 6, the single-path form of the case above: one optional string instead of an array.
        /// </summary>
        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class BrowseForFolderCompleted : Msg
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly FSharpOption<string> item;
            [DebuggerNonUserCode]
            internal BrowseForFolderCompleted(FSharpOption<string> item) : base(6) { this.item = item; }
            [CompilationMapping(SourceConstructFlags.Field, 6, 0)]
            public FSharpOption<string> Item => item;
        }

        /// <summary>
        /// Tag 7, holding a plain array rather than an option. The constructor stores the array it
        /// is given without copying, so later changes to that array show through Item.
        /// </summary>
        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class DropFiles : Msg
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string[] item;
            [DebuggerNonUserCode]
            internal DropFiles(string[] item) : base(7) { this.item = item; }
            [CompilationMapping(SourceConstructFlags.Field, 7, 0)]
            public string[] Item => item;
        }

        /// <summary>
        /// Tag 8, one int, the same type as the node ids in the model's inactiveNodes set and
        /// nextNodeId counter.
        /// </summary>
        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class RemoveNode : Msg
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int item;
            [DebuggerNonUserCode]
            internal RemoveNode(int item) : base(8) { this.item = item; }
            [CompilationMapping(SourceConstructFlags.Field, 8, 0)]
            public int Item => item;
        }

        /// <summary>
        /// Tag 9 with two fields, so its CompilationMapping entries are positions 0 and 1. Item1 is
        /// the int and Item2 the flag.
        /// </summary>
        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class SetNodeIsActive : Msg
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int item1;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly bool item2;
            [DebuggerNonUserCode]
            internal SetNodeIsActive(int item1, bool item2) : base(9) { this.item1 = item1; this.item2 = item2; }
            [CompilationMapping(SourceConstructFlags.Field, 9, 0)]
            public int Item1 => item1;
            [CompilationMapping(SourceConstructFlags.Field, 9, 1)]
            public bool Item2 => item2;
        }

        /// <summary>
        /// Tag 10, the same shape as SetNodeIsActive. Since the two differ only in tag and type,
        /// code that handles them must test the case, not the fields.
        /// </summary>
        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class SetSnapshotIsActive : Msg
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int item1;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly bool item2;
            [DebuggerNonUserCode]
            internal SetSnapshotIsActive(int item1, bool item2) : base(10) { this.item1 = item1; this.item2 = item2; }
            [CompilationMapping(SourceConstructFlags.Field, 10, 0)]
            public int Item1 => item1;
            [CompilationMapping(SourceConstructFlags.Field, 10, 1)]
            public bool Item2 => item2;
        }

        /// <summary>
        /// Tag 11, one flag and no id.
        /// </summary>
        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class SetAllSnapshotsAreActive : Msg
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly bool item;
            [DebuggerNonUserCode]
            internal SetAllSnapshotsAreActive(bool item) : base(11) { this.item = item; }
            [CompilationMapping(SourceConstructFlags.Field, 11, 0)]
            public bool Item => item;
        }

        /// <summary>
        /// Tag 13. The id is an int, the type of StoredDataset.datasetNumber, which
        /// toSuperListBoxItem keys list rows by, and not the Guid of StoredDataset.id.
        /// </summary>
        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class OpenStoredDataset : Msg
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _id;
            [DebuggerNonUserCode]
            internal OpenStoredDataset(int _id) : base(13) { this._id = _id; }
            [CompilationMapping(SourceConstructFlags.Field, 13, 0)]
            public int id => _id;
        }

        /// <summary>
        /// Tag 15, one int of the same kind as OpenStoredDataset's id.
        /// </summary>
        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class RemoveStoredDataset : Msg
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int item;
            [DebuggerNonUserCode]
            internal RemoveStoredDataset(int item) : base(15) { this.item = item; }
            [CompilationMapping(SourceConstructFlags.Field, 15, 0)]
            public int Item => item;
        }

        /// <summary>
        /// Tag 16, the same shape as tag 15. Only the tag tells them apart.
        /// </summary>
        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class RemoveStoredDatasetCompleted : Msg
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int item;
            [DebuggerNonUserCode]
            internal RemoveStoredDatasetCompleted(int item) : base(16) { this.item = item; }
            [CompilationMapping(SourceConstructFlags.Field, 16, 0)]
            public int Item => item;
        }

        /// <summary>
        /// Tag 17. The string is kept exactly as given, so null or empty text passes through
        /// unchanged.
        /// </summary>
        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class UpdateAnalysisSetName : Msg
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string item;
            [DebuggerNonUserCode]
            internal UpdateAnalysisSetName(string item) : base(17) { this.item = item; }
            [CompilationMapping(SourceConstructFlags.Field, 17, 0)]
            public string Item => item;
        }

        /// <summary>
        /// Tag 18. An int meant as an index like OpenProjectModel.encodingIdx; nothing in this
        /// class checks it against the length of Types.encodings.
        /// </summary>
        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class UpdateAnalysisSetEncodingIdx : Msg
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int item;
            [DebuggerNonUserCode]
            internal UpdateAnalysisSetEncodingIdx(int item) : base(18) { this.item = item; }
            [CompilationMapping(SourceConstructFlags.Field, 18, 0)]
            public int Item => item;
        }

        /// <summary>
        /// Tag 21, carrying the ScheduleCaching.LoadedDataset as Item.
        /// </summary>
        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class LoadDatasetSucceeded : Msg
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly ScheduleCaching.LoadedDataset item;
            [DebuggerNonUserCode]
            internal LoadDatasetSucceeded(ScheduleCaching.LoadedDataset item) : base(21) { this.item = item; }
            [CompilationMapping(SourceConstructFlags.Field, 21, 0)]
            public ScheduleCaching.LoadedDataset Item => item;
        }

        /// <summary>
        /// Tag 22, carrying a ScheduleCaching.LoadFailureInfo as Item.
        /// </summary>
        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class LoadDatasetFailed : Msg
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly ScheduleCaching.LoadFailureInfo item;
            [DebuggerNonUserCode]
            internal LoadDatasetFailed(ScheduleCaching.LoadFailureInfo item) : base(22) { this.item = item; }
            [CompilationMapping(SourceConstructFlags.Field, 22, 0)]
            public ScheduleCaching.LoadFailureInfo Item => item;
        }

        /// <summary>
        /// Tag 23 with four fields at positions 0 to 3. The first three have the same types and
        /// order as the triple in OpenProjectModel.loadedDataset.
        /// </summary>
        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class ShowUnalignedActivitiesDialog : Msg
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly StoredDataset _storedDataset;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _datasetName;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly ScheduleCaching.LoadedDataset _dataset;
            /// <summary>
            /// Maps an int key to an int array. The Dictionary can be changed and is stored without
            /// a copy, so the message shares it with whoever built it.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly Dictionary<int, int[]> _unalignedActivities;
            [DebuggerNonUserCode]
            internal ShowUnalignedActivitiesDialog(StoredDataset _storedDataset, string _datasetName, ScheduleCaching.LoadedDataset _dataset, Dictionary<int, int[]> _unalignedActivities) : base(23) { this._storedDataset = _storedDataset; this._datasetName = _datasetName; this._dataset = _dataset; this._unalignedActivities = _unalignedActivities; }
            [CompilationMapping(SourceConstructFlags.Field, 23, 0)]
            public StoredDataset storedDataset => _storedDataset;
            [CompilationMapping(SourceConstructFlags.Field, 23, 1)]
            public string datasetName => _datasetName;
            [CompilationMapping(SourceConstructFlags.Field, 23, 2)]
            public ScheduleCaching.LoadedDataset dataset => _dataset;
            [CompilationMapping(SourceConstructFlags.Field, 23, 3)]
            public Dictionary<int, int[]> unalignedActivities => _unalignedActivities;
        }

        /// <summary>
        /// Tag 24, one flag, the same type as the model's alignActivities field.
        /// </summary>
        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class SetShouldAlignActivities : Msg
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly bool _shouldAlign;
            [DebuggerNonUserCode]
            internal SetShouldAlignActivities(bool _shouldAlign) : base(24) { this._shouldAlign = _shouldAlign; }
            [CompilationMapping(SourceConstructFlags.Field, 24, 0)]
            public bool shouldAlign => _shouldAlign;
        }

        /// <summary>
        /// Tag 27, the same stored set, name and dataset triple as tag 23 without the dictionary.
        /// Its third field is named by position, item3 and Item3.
        /// </summary>
        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class ShowRdaConversionDialog : Msg
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly StoredDataset _storedDataset;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _datasetName;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly ScheduleCaching.LoadedDataset item3;
            [DebuggerNonUserCode]
            internal ShowRdaConversionDialog(StoredDataset _storedDataset, string _datasetName, ScheduleCaching.LoadedDataset item3) : base(27) { this._storedDataset = _storedDataset; this._datasetName = _datasetName; this.item3 = item3; }
            [CompilationMapping(SourceConstructFlags.Field, 27, 0)]
            public StoredDataset storedDataset => _storedDataset;
            [CompilationMapping(SourceConstructFlags.Field, 27, 1)]
            public string datasetName => _datasetName;
            [CompilationMapping(SourceConstructFlags.Field, 27, 2)]
            public ScheduleCaching.LoadedDataset Item3 => item3;
        }

        /// <summary>
        /// Tag 35, carrying an output folder path at position 0 and a count of files with an error
        /// at position 1.
        /// </summary>
        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class ObfuscateDatasetCompleted : Msg
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _outputDir;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _filesWithError;
            [DebuggerNonUserCode]
            internal ObfuscateDatasetCompleted(string _outputDir, int _filesWithError) : base(35) { this._outputDir = _outputDir; this._filesWithError = _filesWithError; }
            [CompilationMapping(SourceConstructFlags.Field, 35, 0)]
            public string outputDir => _outputDir;
            [CompilationMapping(SourceConstructFlags.Field, 35, 1)]
            public int filesWithError => _filesWithError;
        }

        /// <summary>
        /// Tag 36. Holds a model directly, unlike the optional model of tag 37, plus a flag at
        /// position 1.
        /// </summary>
        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class OperationCompleted : Msg
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly OpenProjectModel item1;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly bool _saveDatasetFiles;
            [DebuggerNonUserCode]
            internal OperationCompleted(OpenProjectModel item1, bool _saveDatasetFiles) : base(36) { this.item1 = item1; this._saveDatasetFiles = _saveDatasetFiles; }
            [CompilationMapping(SourceConstructFlags.Field, 36, 0)]
            public OpenProjectModel Item1 => item1;
            [CompilationMapping(SourceConstructFlags.Field, 36, 1)]
            public bool saveDatasetFiles => _saveDatasetFiles;
        }

        /// <summary>
        /// Tag 37, the optional form of a model: a null Item means None.
        /// </summary>
        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class OperationCompletedOrCanceled : Msg
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly FSharpOption<OpenProjectModel> item;
            [DebuggerNonUserCode]
            internal OperationCompletedOrCanceled(FSharpOption<OpenProjectModel> item) : base(37) { this.item = item; }
            [CompilationMapping(SourceConstructFlags.Field, 37, 0)]
            public FSharpOption<OpenProjectModel> Item => item;
        }

        /// <summary>
        /// Tag 38, wrapping an ExternalMsg as Item.
        /// </summary>
        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class External : Msg
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly ExternalMsg item;
            [DebuggerNonUserCode]
            internal External(ExternalMsg item) : base(38) { this.item = item; }
            [CompilationMapping(SourceConstructFlags.Field, 38, 0)]
            public ExternalMsg Item => item;
        }
    }
}
