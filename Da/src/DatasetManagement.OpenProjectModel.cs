/*
 * Holds one snapshot of the open-project state: database metadata, the root nodes of the opened
 * dataset tree with inactive node ids and a node counter, two error maps, busy and quick-load
 * flags with an optional progress message, the stored dataset list with its selection, list box
 * controller and search provider, a loaded dataset, view models and encoding indices. The fields
 * are internal, so code in the same assembly can set them. Outside callers get read-only getters
 * for the first seventeen fields, numbered 0 to 16 in declaration order. The F# collections and
 * options used here are immutable, so changing a set, map or option means storing a new value in
 * the field.
 */
namespace Da;

using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Threading;
using Controls;
using Da.Shared;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;


public static partial class DatasetManagement {
    [Serializable]
    public sealed partial class OpenProjectModel {
        /// <summary>
        /// Every backing field is hidden from debugger variable windows, so a debugger shows the
        /// record through its properties.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Types.DatabaseMetadata _database;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal IOpenedDatasetNode[] _rootNodes;

        /// <summary>
        /// FSharpSet is immutable, so adding or removing an id means assigning a new set to this
        /// field.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpSet<int> _inactiveNodes;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int _nextNodeId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal bool _alignActivities;

        /// <summary>
        /// Maps an int key to a pair of strings. A key that is absent has no entry, and lookups
        /// need TryFind or ContainsKey rather than the indexer, which throws on a missing key.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpMap<int, Tuple<string, string>> _storageErrors;

        /// <summary>
        /// Has the same shape and lookup rules as _storageErrors but is a separate map, so an entry
        /// in one says nothing about the other.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpMap<int, Tuple<string, string>> _dataErrors;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal bool _hasNameBeenEdited;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string _analysisSetName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal bool _isBusy;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal bool _isQuickLoadRequested;

        /// <summary>
        /// In FSharp.Core, FSharpOption None is represented as null, so test it with IsSome or a
        /// null check before reading Value.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<string> _processingMessage;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal NodeStats _nodeStats;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal StoredDataset[] _storedDatasets;

        /// <summary>
        /// None means no stored dataset is selected. When Some, the value is presumably a position
        /// in _storedDatasets, so it should be checked against that array's length before indexing.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<int> _selectedStoredDatasetIdx;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal SuperListBoxController _storedDatasetsListBoxController;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal StoredDatasetsSearchProvider _storedDatasetsSearchProvider;

        /// <summary>
        /// FSharpValueOption is a struct, so a field that was never assigned reads as ValueNone
        /// rather than null. When set, it pairs a stored dataset and a string with the loaded
        /// schedule data.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpValueOption<Tuple<StoredDataset, string, ScheduleCaching.LoadedDataset>> _loadedDataset;

        /// <summary>
        /// Like the other ValueOption fields, this defaults to ValueNone, which is distinct from
        /// Some holding an empty array.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpValueOption<SuperListBoxItem[]> _unalignedActivitiesItems;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpValueOption<SuperListBoxItem[]> _rdaConversionItems;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpValueOption<XerCatalog.ExportXerCatalogVM> _exportXerCatalogVM;

        /// <summary>
        /// Encoding indices are plain ints, so each defaults to 0 until it is assigned.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int _xerCatalogEncodingIdx;

        /// <summary>
        /// A ValueOption holding the schedule-merge view model, next to the encoding index it
        /// reads, in the same layout as the export catalog pair above.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpValueOption<ScheduleMergeVM> _scheduleMergeVM;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int _scheduleMergeEncodingIdx;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int _encodingIdx;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int _defaultEncodingIdx;

        /// <summary>
        /// The CompilationMapping number gives the field's position for F# reflection, such as
        /// FSharpValue.GetRecordFields. Renumbering or reordering these attributes changes the
        /// order of the fields that reflection reports.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public Types.DatabaseMetadata database {
            // DebuggerNonUserCode makes the debugger step over this trivial getter.
            [DebuggerNonUserCode]
            get {
                return _database;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public IOpenedDatasetNode[] rootNodes {
            [DebuggerNonUserCode]
            get {
                // Returns the array reference itself, so callers can change its elements in place.
                return _rootNodes;
            }   
        }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public FSharpSet<int> inactiveNodes{
            [DebuggerNonUserCode]
            get {
                return _inactiveNodes;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public int nextNodeId{
            [DebuggerNonUserCode]
            get {
                return _nextNodeId;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public bool alignActivities{
            [DebuggerNonUserCode]
            get {
                return _alignActivities;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public FSharpMap<int, Tuple<string, string>> storageErrors {
            // Returns the stored immutable map, so a caller cannot change this record's errors
            // through it.
            [DebuggerNonUserCode]
            get {
                return _storageErrors;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 6)]
        public FSharpMap<int, Tuple<string, string>> dataErrors {
            [DebuggerNonUserCode]
            get {
                return _dataErrors;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 7)]
        public bool hasNameBeenEdited {
            [DebuggerNonUserCode]
            get {
                return _hasNameBeenEdited;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 8)]
        public string analysisSetName {
            [DebuggerNonUserCode]
            get {
                return _analysisSetName;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 9)]
        public bool isBusy {
            [DebuggerNonUserCode]
            get {
                return _isBusy;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 10)]
        public bool isQuickLoadRequested {
            [DebuggerNonUserCode]
            get {
                return _isQuickLoadRequested;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 11)]
        public FSharpOption<string> processingMessage {
            [DebuggerNonUserCode]
            get {
                // May return null, which is how None is represented, not an empty string.
                return _processingMessage;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 12)]
        public NodeStats nodeStats {
            [DebuggerNonUserCode]
            get {
                return _nodeStats;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 13)]
        public StoredDataset[] storedDatasets{
            [DebuggerNonUserCode]
            get {
                // Like rootNodes, this hands out the live array rather than a copy.
                return _storedDatasets;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 14)]
        public FSharpOption<int> selectedStoredDatasetIdx {
            [DebuggerNonUserCode]
            get {
                return _selectedStoredDatasetIdx;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 15)]
        public SuperListBoxController storedDatasetsListBoxController {
            [DebuggerNonUserCode]
            get {
                // Returns the controller object held by this record, so state changed through it
                // is seen by every holder of the record.
                return _storedDatasetsListBoxController;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 16)]
        public StoredDatasetsSearchProvider storedDatasetsSearchProvider {
            [DebuggerNonUserCode]
            get {
                return _storedDatasetsSearchProvider;
            }
        }
    }
}
