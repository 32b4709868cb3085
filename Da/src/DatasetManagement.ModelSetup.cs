/*
 * Holds the data behind the dialog that opens analysis sets: the stored-set record, the dialog's
 * model and its starting state, a name search over stored sets, and two helpers that keep
 * background work in order. The static constructor fills appDefaultEncodingIdx and
 * emptySnapshotInfo, and readEncodingSetting and emptyOpenProjectModel read both of them.
 * TaskDebouncer keeps one live job and cancels the job before it. TaskDebouncerByKey chains jobs
 * per key so they run one after another. The four static debouncer fields share these helpers
 * across the whole process.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Controls;
using Da.Shared;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Da;

public static partial class DatasetManagement
{
    /// <summary>
    /// A stored analysis set: the folder dataset_&lt;id&gt; under the data folder, holding the set's
    /// "info" (name, encoding, load times) and "files" (the opened files and folders).
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class StoredDataset
    {
        /// <summary>
        /// Backing fields of the record. The read-only properties below return them unchanged, and
        /// nothing in this class writes them after the constructor.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal Guid _id;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal int _datasetNumber;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal string _path;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal int _encodingIdx;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal string _name;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal DateTime _firstLoad;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal DateTime _lastLoad;
        /// <summary>
        /// Versions are three-int tuples, and compareStoredDatasetVersions orders them item by
        /// item, so (1,2,0) sorts before (1,10,0) because 2 is less than 10.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal Tuple<int, int, int> _createdVersion;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal Tuple<int, int, int> _migratedVersion;

        /// <summary>
        /// Stores every argument exactly as given, with no checks, so a null path or name is kept
        /// as is.
        /// </summary>
        public StoredDataset(Guid id, int datasetNumber, string path, int encodingIdx, string name, DateTime firstLoad, DateTime lastLoad, Tuple<int, int, int> createdVersion, Tuple<int, int, int> migratedVersion)
        {
            _id = id;
            _datasetNumber = datasetNumber;
            _path = path;
            _encodingIdx = encodingIdx;
            _name = name;
            _firstLoad = firstLoad;
            _lastLoad = lastLoad;
            _createdVersion = createdVersion;
            _migratedVersion = migratedVersion;
        }

        /// <summary>
        /// The second number in each CompilationMapping is the property's position in the F#
        /// record, 0 to 8, in the same order as the constructor's parameters.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 0)] public Guid id => _id;
        /// <summary>The set's number in this run of the program: its id in the dialog's lists.</summary>
        [CompilationMapping(SourceConstructFlags.Field, 1)] public int datasetNumber => _datasetNumber;
        [CompilationMapping(SourceConstructFlags.Field, 2)] public string path => _path;
        [CompilationMapping(SourceConstructFlags.Field, 3)] public int encodingIdx => _encodingIdx;
        [CompilationMapping(SourceConstructFlags.Field, 4)] public string name => _name;
        [CompilationMapping(SourceConstructFlags.Field, 5)] public DateTime firstLoad => _firstLoad;
        [CompilationMapping(SourceConstructFlags.Field, 6)] public DateTime lastLoad => _lastLoad;
        [CompilationMapping(SourceConstructFlags.Field, 7)] public Tuple<int, int, int> createdVersion => _createdVersion;
        [CompilationMapping(SourceConstructFlags.Field, 8)] public Tuple<int, int, int> migratedVersion => _migratedVersion;

        public int GetHashCode(System.Collections.IEqualityComparer comp) => hashStoredDataset(comp, this, null);

        public bool Equals(StoredDataset obj, System.Collections.IEqualityComparer comp) => equalsStoredDataset(this, obj, null);
    }

    /// <summary>Orders stored sets with equal numbers, paths, names and load times by their versions.</summary>
    internal static int compareStoredDatasetVersions(StoredDataset @this, StoredDataset obj, Unit unitVar)
    {
        // Compares createdVersion first, and migratedVersion decides only when the created
        // versions are equal. For example, created (2,0,0) against (1,9,9) gives a positive result
        // whatever the migrated versions are.
        var c = LanguagePrimitives.HashCompare.GenericComparisonIntrinsic(@this._createdVersion, obj.createdVersion);
        return c != 0 ? c : LanguagePrimitives.HashCompare.GenericComparisonIntrinsic(@this._migratedVersion, obj.migratedVersion);
    }

    /// <summary>
    /// Forwards to compareStoredDatasetVersions with the same arguments and adds nothing.
    /// </summary>
    internal static int compareStoredDatasetVersionsWith(StoredDataset @this, StoredDataset objTemp, Unit unitVar) => compareStoredDatasetVersions(@this, objTemp, unitVar);

    public static partial class Persistence
    {
        /// <summary>The last load and the two versions, compared once the id, name, code page and first load match.</summary>
        internal static bool EqualsRemainingInfoFields(SerializedDatasetInfo @this, SerializedDatasetInfo obj, System.Collections.IEqualityComparer comp, Unit unitVar) =>
            LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, @this._lastLoad, obj._lastLoad)
            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, @this._createdVersion, obj._createdVersion)
            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, @this._migratedVersion, obj._migratedVersion);
    }

    public sealed partial class OpenProjectModel
    {
        /// <summary>
        /// Copies all 26 arguments into their backing fields without checks. The parameter order
        /// matches the record positions, so loadedDataset is field 17 and defaultEncodingIdx is
        /// field 25.
        /// </summary>
        public OpenProjectModel(Types.DatabaseMetadata database, IOpenedDatasetNode[] rootNodes, FSharpSet<int> inactiveNodes, int nextNodeId,
            bool alignActivities, FSharpMap<int, Tuple<string, string>> storageErrors, FSharpMap<int, Tuple<string, string>> dataErrors,
            bool hasNameBeenEdited, string analysisSetName, bool isBusy, bool isQuickLoadRequested, FSharpOption<string> processingMessage,
            NodeStats nodeStats, StoredDataset[] storedDatasets, FSharpOption<int> selectedStoredDatasetIdx,
            SuperListBoxController storedDatasetsListBoxController, StoredDatasetsSearchProvider storedDatasetsSearchProvider,
            FSharpValueOption<Tuple<StoredDataset, string, ScheduleCaching.LoadedDataset>> loadedDataset,
            FSharpValueOption<SuperListBoxItem[]> unalignedActivitiesItems, FSharpValueOption<SuperListBoxItem[]> rdaConversionItems,
            FSharpValueOption<XerCatalog.ExportXerCatalogVM> exportXerCatalogVM, int xerCatalogEncodingIdx,
            FSharpValueOption<ScheduleMergeVM> scheduleMergeVM, int scheduleMergeEncodingIdx, int encodingIdx, int defaultEncodingIdx)
        {
            _database = database;
            _rootNodes = rootNodes;
            _inactiveNodes = inactiveNodes;
            _nextNodeId = nextNodeId;
            _alignActivities = alignActivities;
            _storageErrors = storageErrors;
            _dataErrors = dataErrors;
            _hasNameBeenEdited = hasNameBeenEdited;
            _analysisSetName = analysisSetName;
            _isBusy = isBusy;
            _isQuickLoadRequested = isQuickLoadRequested;
            _processingMessage = processingMessage;
            _nodeStats = nodeStats;
            _storedDatasets = storedDatasets;
            _selectedStoredDatasetIdx = selectedStoredDatasetIdx;
            _storedDatasetsListBoxController = storedDatasetsListBoxController;
            _storedDatasetsSearchProvider = storedDatasetsSearchProvider;
            _loadedDataset = loadedDataset;
            _unalignedActivitiesItems = unalignedActivitiesItems;
            _rdaConversionItems = rdaConversionItems;
            _exportXerCatalogVM = exportXerCatalogVM;
            _xerCatalogEncodingIdx = xerCatalogEncodingIdx;
            _scheduleMergeVM = scheduleMergeVM;
            _scheduleMergeEncodingIdx = scheduleMergeEncodingIdx;
            _encodingIdx = encodingIdx;
            _defaultEncodingIdx = defaultEncodingIdx;
        }

        /// <summary>The stored set, name and dataset of a load that waits on the unaligned-activities or RDA step.</summary>
        [CompilationMapping(SourceConstructFlags.Field, 17)] public FSharpValueOption<Tuple<StoredDataset, string, ScheduleCaching.LoadedDataset>> loadedDataset => _loadedDataset;
        /// <summary>
        /// These optional item lists and view models all start as ValueNone in
        /// emptyOpenProjectModel. Being value options, they hold None without a heap object.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 18)] public FSharpValueOption<SuperListBoxItem[]> unalignedActivitiesItems => _unalignedActivitiesItems;
        [CompilationMapping(SourceConstructFlags.Field, 19)] public FSharpValueOption<SuperListBoxItem[]> rdaConversionItems => _rdaConversionItems;
        [CompilationMapping(SourceConstructFlags.Field, 20)] public FSharpValueOption<XerCatalog.ExportXerCatalogVM> exportXerCatalogVM => _exportXerCatalogVM;
        /// <summary>
        /// Each of the three encoding indices is read from its own global setting in
        /// emptyOpenProjectModel, so the catalog export, the merge and the main load can each use a
        /// different code page.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 21)] public int xerCatalogEncodingIdx => _xerCatalogEncodingIdx;
        [CompilationMapping(SourceConstructFlags.Field, 22)] public FSharpValueOption<ScheduleMergeVM> scheduleMergeVM => _scheduleMergeVM;
        [CompilationMapping(SourceConstructFlags.Field, 23)] public int scheduleMergeEncodingIdx => _scheduleMergeEncodingIdx;
        /// <summary>The index in Types.encodings that the analysis set's files are read with.</summary>
        [CompilationMapping(SourceConstructFlags.Field, 24)] public int encodingIdx => _encodingIdx;
        [CompilationMapping(SourceConstructFlags.Field, 25)] public int defaultEncodingIdx => _defaultEncodingIdx;
    }

    public sealed partial class NodeStats
    {
        /// <summary>
        /// Copies the counts, sets and name unchanged. emptySnapshotInfo builds one with zero
        /// counts, empty sets and the placeholder name.
        /// </summary>
        public NodeStats(int numActiveSnapshots, int numActiveNodesWithStorageErrors, int numActiveSnapshotsWithDataErrors,
            FSharpSet<int> snapshotsWithDuplicateDataDates, FSharpSet<int> removableNodes, string nameSuggestion)
        {
            _numActiveSnapshots = numActiveSnapshots;
            _numActiveNodesWithStorageErrors = numActiveNodesWithStorageErrors;
            _numActiveSnapshotsWithDataErrors = numActiveSnapshotsWithDataErrors;
            _snapshotsWithDuplicateDataDates = snapshotsWithDuplicateDataDates;
            _removableNodes = removableNodes;
            _nameSuggestion = nameSuggestion;
        }
    }

    /// <summary>Filters the stored analysis sets by name for the dialog's search box.</summary>
    public sealed class StoredDatasetsSearchProvider : ISuperSearchBoxProvider
    {
        /// <summary>
        /// UpdateStoredDatasets replaces the whole array rather than editing it in place, and each
        /// filter call reads it once.
        /// </summary>
        StoredDataset[] storedDatasets;

        public StoredDatasetsSearchProvider(StoredDataset[] storedDatasets) => this.storedDatasets = storedDatasets;

        public void UpdateStoredDatasets(StoredDataset[] datasets) => storedDatasets = datasets;

        /// <summary>
        /// The ids are positions in the array, not datasetNumber values. A null or empty search
        /// text keeps every position; otherwise a name matches when it contains the text, ignoring
        /// case under the current culture. For example, names ["Alpha", "beta"] with text "B" give
        /// ids [1] and count 1. The filtering runs synchronously, so the ValueTask is already
        /// complete.
        /// </summary>
        public ValueTask<(IEnumerable<int> OrderedItemIds, int Count, SuperSearchProvidedHandleTypes handleTypes, string lastSearchText, TId operationId)> GetFilteredInHandles<TId>(string searchText, TId operationId)
        {
            // Copied to a local so that an UpdateStoredDatasets during the filter cannot change
            // which array the returned indices refer to.
            var datasets = storedDatasets;
            var ids = Enumerable.Range(0, datasets.Length)
                .Where(i => string.IsNullOrEmpty(searchText) || datasets[i].name.Contains(searchText, StringComparison.CurrentCultureIgnoreCase))
                .ToArray();
            // The search text and operationId are returned unchanged, so the answer carries the
            // request it belongs to.
            return new ValueTask<(IEnumerable<int>, int, SuperSearchProvidedHandleTypes, string, TId)>(
                (ids, ids.Length, SuperSearchProvidedHandleTypes.EnumeratedItemIndices, searchText, operationId));
        }
    }

    /// <summary>
    /// One debouncer per kind of work. Because the fields are static, every model in the process
    /// shares them.
    /// </summary>
    internal static readonly TaskDebouncer<OpenProjectModel> loadDatasetsDebouncerValue = new TaskDebouncer<OpenProjectModel>();
    internal static readonly TaskDebouncer<OpenProjectModel> openStoredDatasetDebouncerValue = new TaskDebouncer<OpenProjectModel>();
    /// <summary>
    /// Keyed by Guid, the type of StoredDataset.id. Saves for different stored sets do not wait on
    /// each other, while saves for one set run in the order given.
    /// </summary>
    internal static readonly TaskDebouncerByKey<Unit, Guid> saveStoredDatasetDebouncerValue = new TaskDebouncerByKey<Unit, Guid>();
    internal static readonly TaskDebouncerByKey<Unit, Guid> saveDatasetDebouncerValue = new TaskDebouncerByKey<Unit, Guid>();

    /// <summary>
    /// Runs before the class is first used, so readEncodingSetting and emptyOpenProjectModel see
    /// these values filled. ArrayModule.FindIndex throws when no entry matches, so Types.encodings
    /// must hold a Windows-1252 entry or the type cannot initialise.
    /// </summary>
    static DatasetManagement()
    {
        // The Windows-1252 encoding: .xer files come from P6 on Western European Windows.
        appDefaultEncodingIdx = ArrayModule.FindIndex(FuncConvert.FromFunc<Types.FileEncoding, bool>(IsWindows1252), Types.encodings);
        // Zero counts, empty sets and a placeholder name. emptyOpenProjectModel passes this object
        // as nodeStats and its nameSuggestion as the starting set name.
        emptySnapshotInfo = new NodeStats(0, 0, 0, SetModule.Empty<int>(), SetModule.Empty<int>(), "[New Analysis Set]");
        // A title and message pair, the same Tuple<string, string> shape as the values in the
        // model's storageErrors and dataErrors maps.
        folderNotFoundMsgs = Tuple.Create("Folder not found (or inaccessible)", "This folder has been removed since it was first imported. If this is acceptable, remove it by clicking the [remove] link.");
        directorySeparatorString = Path.DirectorySeparatorChar.ToString();
        // Holds both the main and the alternate separator, so a path written with either slash is
        // handled alike.
        pathSepChars = new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
    }

    /// <summary>
    /// The index in Types.encodings of the code page kept under the given global setting, or the
    /// program's default when the setting is missing or names a code page the list lacks.
    /// </summary>
    internal static int readEncodingSetting(Types.DatabaseMetadata database, string key)
    {
        // Reads the setting as text; None, or text that is not an integer, falls through to the
        // default. For example, "1252" parses to 1252 and is looked up, while "abc" returns
        // appDefaultEncodingIdx.
        var value = Database.tryReadGlobalSetting(database, key);
        if (value.IsSome && int.TryParse(value.Item, out var codePage))
        {
            // A number that parses but names no code page in the list also falls back to
            // appDefaultEncodingIdx.
            var idx = Types.tryGetEncodingIdxByCodePage(codePage);
            if (idx.IsSome) return idx.Item;
        }
        return appDefaultEncodingIdx;
    }

    /// <summary>The dialog's model when it opens: no files, no stored set chosen, the encodings from the global settings.</summary>
    public static OpenProjectModel emptyOpenProjectModel(Types.DatabaseMetadata database)
    {
        // Read once and used for both encodingIdx and defaultEncodingIdx, so the two start equal.
        var encodingIdx = readEncodingSetting(database, UserDefaultEncodingCodePageSetting);
        // Starts with nextNodeId 0, no nodes, no inactive nodes and no errors. The list controller
        // and search provider are new objects for each model built here, while the debouncers stay
        // shared statics.
        return new OpenProjectModel(database, Array.Empty<IOpenedDatasetNode>(), SetModule.Empty<int>(), 0, false,
            MapModule.Empty<int, Tuple<string, string>>(), MapModule.Empty<int, Tuple<string, string>>(),
            false, emptySnapshotInfo.nameSuggestion, false, false, null, emptySnapshotInfo,
            Array.Empty<StoredDataset>(), null, new SuperListBoxController(), new StoredDatasetsSearchProvider(Array.Empty<StoredDataset>()),
            FSharpValueOption<Tuple<StoredDataset, string, ScheduleCaching.LoadedDataset>>.ValueNone,
            FSharpValueOption<SuperListBoxItem[]>.ValueNone, FSharpValueOption<SuperListBoxItem[]>.ValueNone,
            FSharpValueOption<XerCatalog.ExportXerCatalogVM>.ValueNone, readEncodingSetting(database, XerCatalogEncodingCodePageSetting),
            FSharpValueOption<ScheduleMergeVM>.ValueNone, readEncodingSetting(database, ScheduleMergeEncodingCodePageSetting),
            encodingIdx, encodingIdx);
    }

    /// <summary>A stored set's row in the dialog's list, keyed by its number.</summary>
    internal static SuperListBoxItem toSuperListBoxItem(StoredDataset storedDataset) =>
        new SuperListBoxItem(storedDataset.datasetNumber, storedDataset);
}

/// <summary>
/// Runs one piece of work at a time: starting another cancels the one before, whose result is
/// then None.
/// </summary>
public sealed class TaskDebouncer<T>
{
    /// <summary>
    /// Guards current, so that a TryExecute and a Cancel running at the same time cannot act on
    /// different sources halfway through a swap.
    /// </summary>
    readonly object gate = new object();
    /// <summary>
    /// The source for the newest job. Each TryExecute cancels it and puts a fresh one in its place,
    /// so at most one job holds an uncancelled token.
    /// </summary>
    CancellationTokenSource current = new CancellationTokenSource();

    /// <summary>
    /// Cancels the previous job's token and gives work a new token. The previous job's task then
    /// ends with None, whether its work stops early or runs to the end.
    /// </summary>
    public Task<FSharpOption<T>> TryExecute(Func<CancellationToken, Task<T>> work)
    {
        CancellationToken token;
        lock (gate)
        {
            current.Cancel();
            current = new CancellationTokenSource();
            token = current.Token;
        }
        // run is called outside the lock, so the synchronous start of work does not hold up other
        // callers.
        return run(work, token);
    }

    static async Task<FSharpOption<T>> run(Func<CancellationToken, Task<T>> work, CancellationToken token)
    {
        try
        {
            var result = await work(token);
            // A job that was superseded while it ran still returns None even if its work
            // completed, because its token was cancelled in the meantime.
            return token.IsCancellationRequested ? null : FSharpOption<T>.Some(result);
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
            // An OperationCanceledException becomes None only once this job's token is cancelled;
            // otherwise it faults the returned task, like any other exception.
            return null;
        }
    }

    /// <summary>
    /// Cancels the live job without starting a new one. current keeps the cancelled source until
    /// the next TryExecute, and cancelling it again has no further effect.
    /// </summary>
    public void Cancel()
    {
        lock (gate) current.Cancel();
    }
}

/// <summary>
/// Runs the work given for one key one after another; work that has not started when newer work
/// for its key arrives is dropped (its result is None). Processing completes when all work given
/// so far has ended.
/// </summary>
public sealed class TaskDebouncerByKey<T, K>
{
    readonly object gate = new object();
    /// <summary>
    /// Holds the newest task and its cancellation source for each key. Entries stay until ClearIdle
    /// removes the finished ones.
    /// </summary>
    readonly Dictionary<K, (Task<FSharpOption<T>> task, CancellationTokenSource cts)> lastByKey = new Dictionary<K, (Task<FSharpOption<T>>, CancellationTokenSource)>();

    /// <summary>
    /// Chains the new work behind the key's newest task and cancels that task's source. For
    /// example, jobs A, B and C for one key while A runs: B is chained on A and C on B. C's arrival
    /// cancels B's token, so B returns None without running and C runs after A. A keeps running,
    /// but its token is cancelled.
    /// </summary>
    public Task<FSharpOption<T>> TryExecute(Func<CancellationToken, Task<T>> work, K key)
    {
        lock (gate)
        {
            // With no earlier task for the key, the chain waits on an already completed task, so
            // the work starts at once.
            var previous = Task.CompletedTask;
            if (lastByKey.TryGetValue(key, out var last))
            {
                last.cts.Cancel();
                previous = last.task;
            }
            var cts = new CancellationTokenSource();
            var task = runAfter(previous, work, cts.Token);
            // Stored before returning, so the next call for this key chains on this task and
            // cancels this source.
            lastByKey[key] = (task, cts);
            return task;
        }
    }

    static async Task<FSharpOption<T>> runAfter(Task previous, Func<CancellationToken, Task<T>> work, CancellationToken token)
    {
        // The earlier work's failure belongs to its own caller; this work runs after it either way.
        try { await previous; }
        catch (Exception) { }
        // Checked only once, after the earlier task ends. Work that has already started keeps
        // running and sees later cancellation only through the token it was given.
        if (token.IsCancellationRequested) return null;
        // If work throws, this task faults and its own caller sees the exception.
        return FSharpOption<T>.Some(await work(token));
    }

    /// <summary>Forgets the keys whose work has ended.</summary>
    public void ClearIdle()
    {
        // The keys are copied to an array first, because removing from a Dictionary while
        // enumerating it throws. A key removed here starts a fresh chain on its next TryExecute.
        lock (gate)
            foreach (var key in lastByKey.Where(entry => entry.Value.task.IsCompleted).Select(entry => entry.Key).ToArray())
                lastByKey.Remove(key);
    }

    /// <summary>
    /// Each read takes a snapshot of the tasks present at that moment, so work added later is not
    /// awaited. Keys already removed by ClearIdle had finished. If any task in the snapshot
    /// faulted, the combined task faults too.
    /// </summary>
    public Task Processing
    {
        get
        {
            lock (gate) return Task.WhenAll(lastByKey.Values.Select(v => v.task));
        }
    }
}
