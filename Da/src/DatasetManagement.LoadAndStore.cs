using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Da.Shared;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Newtonsoft.Json;
using static Da.ScheduleCaching;

namespace Da;

public static partial class DatasetManagement
{
    public static partial class Persistence
    {
        /// <summary>The stored set's "info" file: its id, name, encoding, load times and versions.</summary>
        internal static SerializedDatasetInfo infoOfStoredDataset(StoredDataset storedDataset) =>
            new SerializedDatasetInfo(storedDataset.id, storedDataset.name, Types.encodings[storedDataset.encodingIdx].encoding.CodePage,
                storedDataset.firstLoad, storedDataset.lastLoad, storedDataset.createdVersion, storedDataset.migratedVersion);

        /// <summary>Writes the stored set's "info" file, creating its folder when missing.</summary>
        internal static Task<Unit> saveStoredDataset(StoredDataset storedDataset) =>
            Task.Run(() =>
            {
                Directory.CreateDirectory(storedDataset.path);
                File.WriteAllText(Path.Combine(storedDataset.path, "info"), JsonConvert.SerializeObject(infoOfStoredDataset(storedDataset)));
                return (Unit)null;
            });

        /// <summary>Writes the stored set's "info" file and then its "files", the tree of the open model.</summary>
        internal static async Task<Unit> saveDatasetCore(StoredDataset storedDataset, OpenProjectModel openProjectModel)
        {
            await saveStoredDataset(storedDataset);
            await saveJsonLastDatasetAsync(storedDataset, openProjectModel);
            return null;
        }

        /// <summary>
        /// Opens the stored set: its files and folders are read again with the set's encoding, the
        /// saved state (excluded nodes, load and RDA conversion times, aligning) is laid over them,
        /// and a saved snapshot or file that is gone gets its "not found" error.
        /// </summary>
        internal static async Task<OpenProjectModel> loadStoredDatasetCore(int storedDatasetIdx, OpenProjectModel openProjectModel)
        {
            var storedDataset = openProjectModel.storedDatasets[storedDatasetIdx];
            var serializedDataset = await Task.Run(new ReadSerializedDatasetClosure(storedDataset).Invoke);
            var m = openProjectModel;
            var clearedModel = clearDataset(new OpenProjectModel(m.database, m.rootNodes, m.inactiveNodes, m.nextNodeId, m.alignActivities,
                m.storageErrors, m.dataErrors, m.hasNameBeenEdited, m.analysisSetName, m.isBusy, m.isQuickLoadRequested, m.processingMessage,
                m.nodeStats, m.storedDatasets, m.selectedStoredDatasetIdx, m.storedDatasetsListBoxController, m.storedDatasetsSearchProvider,
                m.loadedDataset, m.unalignedActivitiesItems, m.rdaConversionItems, m.exportXerCatalogVM, m.xerCatalogEncodingIdx,
                m.scheduleMergeVM, m.scheduleMergeEncodingIdx, storedDataset.encodingIdx, m.defaultEncodingIdx));
            // Folders before files, as they were added.
            var paths = serializedDataset.rootFolders.Select(ToFolderPathEntry.Instance.Invoke)
                .Concat(serializedDataset.rootXerFiles.Select(XerFileLookupPath.Instance.Invoke).Select(ToFilePathEntry.Instance.Invoke))
                .ToArray();
            var opened = await addFilesAndFolders(paths, clearedModel);

            var serializedInactiveFolderPaths = new HashSet<string>(serializedDataset.inactiveNestedFolders.Select(NormalizeFolderPath.Instance.Invoke));
            var serializedXerFilesLookup = new Dictionary<string, (bool, SerializedSnapshot[])>();
            foreach (var (path, snapshots) in serializedDataset.rootXerFiles) serializedXerFilesLookup[path] = (true, snapshots);
            foreach (var (path, isActive, snapshots) in serializedDataset.nestedXerFiles) serializedXerFilesLookup[path] = (isActive.Value, snapshots);
            var inactiveIds = new HashSet<int>();
            var missingSnapshotIds = new List<int>();
            var nextNodeId = new FSharpRef<int>(opened.nextNodeId);
            var encoding = Types.encodings[storedDataset.encodingIdx].encoding;
            var mergeBuffer = new List<OpenedSnapshot>();
            var nodes = opened.rootNodes.Select(node => mergeSerializedIntoNode(opened, serializedInactiveFolderPaths, serializedXerFilesLookup,
                missingSnapshotIds, encoding, inactiveIds, mergeBuffer, nextNodeId, node)).ToArray();
            var storageErrors = SeqModule.Fold(AddSnapshotNotFoundMessages.Instance, opened.storageErrors, missingSnapshotIds);
            // A saved file that no folder holds any more is shown where it was, as not found.
            var sepIndicesBuffer = new List<int>();
            foreach (var missing in serializedXerFilesLookup.Where(XerFileLookupEntryFlag.Instance.Invoke).ToArray())
            {
                var added = addXerFileToNodes(sepIndicesBuffer, nextNodeId, missing.Key).Invoke(nodes);
                nodes = added.Item2;
                storageErrors = storageErrors.Add(added.Item1, fileNotFoundMsgs);
            }
            var inactiveNodes = new FSharpSet<int>(inactiveIds);
            var nodeStats = getNodeStats(nodes, inactiveNodes, storageErrors, opened.dataErrors);
            var o = opened;
            return new OpenProjectModel(o.database, nodes, inactiveNodes, nextNodeId.contents, serializedDataset.alignActivities, storageErrors,
                o.dataErrors, true, storedDataset.name, o.isBusy, o.isQuickLoadRequested, o.processingMessage, nodeStats, o.storedDatasets,
                FSharpOption<int>.Some(storedDatasetIdx), o.storedDatasetsListBoxController, o.storedDatasetsSearchProvider, o.loadedDataset,
                o.unalignedActivitiesItems, o.rdaConversionItems, o.exportXerCatalogVM, o.xerCatalogEncodingIdx, o.scheduleMergeVM,
                o.scheduleMergeEncodingIdx, o.encodingIdx, o.defaultEncodingIdx);
        }
    }

    /// <summary>The stored analysis sets found in the data folder, newest load first, in the model.</summary>
    internal static async Task<OpenProjectModel> loadStoredDatasets(Types.ApplicationContext appCtx, OpenProjectModel m)
    {
        var storedDatasets = await Task.Run(new Persistence.LoadStoredDatasetsClosure(appCtx).Invoke);
        ArrayModule.SortInPlaceWith(Persistence.StoredDatasetNewestFirstComparer.Instance, storedDatasets);
        m.storedDatasetsSearchProvider.UpdateStoredDatasets(storedDatasets);
        return new OpenProjectModel(m.database, m.rootNodes, m.inactiveNodes, m.nextNodeId, m.alignActivities, m.storageErrors, m.dataErrors,
            m.hasNameBeenEdited, m.analysisSetName, m.isBusy, m.isQuickLoadRequested, m.processingMessage, m.nodeStats, storedDatasets,
            null, m.storedDatasetsListBoxController, m.storedDatasetsSearchProvider, m.loadedDataset, m.unalignedActivitiesItems,
            m.rdaConversionItems, m.exportXerCatalogVM, m.xerCatalogEncodingIdx, m.scheduleMergeVM, m.scheduleMergeEncodingIdx,
            m.encodingIdx, m.defaultEncodingIdx);
    }

    /// <summary>Shows the stored sets in the dialog's list and gives them to its search.</summary>
    internal static void showStoredDatasets(OpenProjectModel model, StoredDataset[] storedDatasets)
    {
        model.storedDatasetsSearchProvider.UpdateStoredDatasets(storedDatasets);
        model.storedDatasetsListBoxController.Clear();
        model.storedDatasetsListBoxController.AddRange(storedDatasets.Select(toSuperListBoxItem));
    }

    /// <summary>Deletes the stored set's folder; gives back its index for RemoveStoredDatasetCompleted.</summary>
    internal static Task<int> removeAnalysisSet(OpenProjectModel model, int index)
    {
        var storedDataset = model.storedDatasets[index];
        return Task.Run(() =>
        {
            if (Directory.Exists(storedDataset.path)) Directory.Delete(storedDataset.path, true);
            return index;
        });
    }

    internal static LoadedDataset withShouldAlignActivities(LoadedDataset d, bool shouldAlignActivities) =>
        new LoadedDataset(d.snapshotsToLoad, d.projectInfos, d.snapshotCacheIds, d.schedules, d.schedulesWithConvertedRdas,
            d.schedulesWithUnconvertedRdas, shouldAlignActivities, d.baseDate, d.datasetIdForCalloutPersistence, d.time);

    /// <summary>The dataset with the resource-dependent activities of every schedule converted.</summary>
    internal static LoadedDataset withConvertedRdas(LoadedDataset d) =>
        new LoadedDataset(d.snapshotsToLoad, d.projectInfos, d.snapshotCacheIds, d.schedules,
            d.schedulesWithConvertedRdas.Concat(d.schedulesWithUnconvertedRdas).OrderBy(s => s.Item1).ToArray(),
            Array.Empty<ValueTuple<int, int>>(), d.shouldAlignActivities, d.baseDate, d.datasetIdForCalloutPersistence, d.time);

    /// <summary>
    /// Keeps the loaded set: the selected stored set, or a new one in the data folder, gets the
    /// set's name, encoding and this load's time, and the loaded snapshots their load time. The
    /// dataset goes on with the set's choice of aligning activities.
    /// </summary>
    internal static async Task<Tuple<StoredDataset, string, LoadedDataset>> storeLoadedDataset(Types.ApplicationContext appCtx, OpenProjectModel model, LoadedDataset loadedDataset, Unit unitVar)
    {
        var now = DateTime.Now;
        StoredDataset storedDataset;
        if (model.selectedStoredDatasetIdx != null)
        {
            var s = model.storedDatasets[model.selectedStoredDatasetIdx.Value];
            storedDataset = new StoredDataset(s.id, s.datasetNumber, s.path, model.encodingIdx, model.analysisSetName, s.firstLoad, now, s.createdVersion, s.migratedVersion);
        }
        else
        {
            var id = Guid.NewGuid();
            storedDataset = new StoredDataset(id, ++nextDatasetId, Path.Combine(appCtx.dataDir, "dataset_" + id),
                model.encodingIdx, model.analysisSetName, now, now, Types.version, Types.version);
        }
        var loadedSnapshotIds = new HashSet<int>(loadedDataset.snapshotsToLoad.rawArrayUnsafe.Select(s => s.snapshotNodeId));
        await Persistence.saveDataset(storedDataset, setLastSuccessfulLoadTimes(loadedSnapshotIds, FSharpValueOption<DateTime>.NewValueSome(now), model));
        return Tuple.Create(storedDataset, model.analysisSetName, withShouldAlignActivities(loadedDataset, model.alignActivities));
    }

    /// <summary>
    /// The model with the pending load's stored set listed and selected when none was, so that
    /// the next load goes on with that set instead of storing another.
    /// </summary>
    internal static OpenProjectModel selectStoredDatasetOfPendingLoad(OpenProjectModel m)
    {
        if (m.loadedDataset.IsNone || m.selectedStoredDatasetIdx != null) return m;
        var storedDatasets = m.storedDatasets.Prepend(m.loadedDataset.Value.Item1).ToArray();
        showStoredDatasets(m, storedDatasets);
        return new OpenProjectModel(m.database, m.rootNodes, m.inactiveNodes, m.nextNodeId, m.alignActivities, m.storageErrors, m.dataErrors,
            m.hasNameBeenEdited, m.analysisSetName, m.isBusy, m.isQuickLoadRequested, m.processingMessage, m.nodeStats, storedDatasets,
            FSharpOption<int>.Some(0), m.storedDatasetsListBoxController, m.storedDatasetsSearchProvider, m.loadedDataset, m.unalignedActivitiesItems,
            m.rdaConversionItems, m.exportXerCatalogVM, m.xerCatalogEncodingIdx, m.scheduleMergeVM, m.scheduleMergeEncodingIdx,
            m.encodingIdx, m.defaultEncodingIdx);
    }

    /// <summary>
    /// When activities are not to be aligned, finds each schedule's activities whose actual
    /// dates or remaining duration are off the whole hour, by schedule index.
    /// </summary>
    internal static FSharpAsync<Tuple<StoredDataset, string, LoadedDataset, Dictionary<int, int[]>>> updateOpenedDatasetAfterLoad(Task<Tuple<StoredDataset, string, LoadedDataset>> stored) =>
        FSharpAsync.AwaitTask(stored.ContinueWith(t =>
        {
            var (storedDataset, name, dataset) = t.Result;
            var unalignedActivities = new Dictionary<int, int[]>();
            if (!dataset.shouldAlignActivities)
            {
                for (var i = 0; i < dataset.schedules.rawArrayUnsafe.Length; i++) unalignedActivities[i] = Array.Empty<int>();
                getUnalignedActivities(dataset, unalignedActivities);
            }
            return Tuple.Create(storedDataset, name, dataset, unalignedActivities);
        }, TaskContinuationOptions.ExecuteSynchronously));

    /// <summary>Each refused snapshot gets its load failure, described, as its data error.</summary>
    internal static OpenProjectModel mergeDataErrors(Tuple<SnapshotToLoad, LoadFailure>[] problems, OpenProjectModel m)
    {
        var dataErrors = SeqModule.Fold(AddLoadFailure.Instance, m.dataErrors, problems);
        var nodeStats = getNodeStats(m.rootNodes, m.inactiveNodes, m.storageErrors, dataErrors);
        return new OpenProjectModel(m.database, m.rootNodes, m.inactiveNodes, m.nextNodeId, m.alignActivities, m.storageErrors, dataErrors,
            m.hasNameBeenEdited, m.analysisSetName, m.isBusy, m.isQuickLoadRequested, m.processingMessage, nodeStats, m.storedDatasets,
            m.selectedStoredDatasetIdx, m.storedDatasetsListBoxController, m.storedDatasetsSearchProvider, m.loadedDataset,
            m.unalignedActivitiesItems, m.rdaConversionItems, m.exportXerCatalogVM, m.xerCatalogEncodingIdx, m.scheduleMergeVM,
            m.scheduleMergeEncodingIdx, m.encodingIdx, m.defaultEncodingIdx);
    }

    /// <summary>The files of snapshots that were refused because the file was not found are read again.</summary>
    internal static FSharpAsync<OpenProjectModel> updateOpenDatasetErrorsAsync(Tuple<SnapshotToLoad, LoadFailure>[] problems, OpenProjectModel projectModel)
    {
        var missingFileIds = new HashSet<int>(ArrayModule.Map(SnapshotStopIndex.Instance, ArrayModule.Choose(ChooseParseErrorSnapshot.Instance, problems)));
        if (missingFileIds.Count == 0) return FSharpAsync.AwaitTask(Task.FromResult(projectModel));
        var xersToRefresh = new List<Tuple<int, string>>();
        foreach (var node in projectModel.rootNodes) collectXersToRefresh(xersToRefresh, node);
        xersToRefresh.RemoveAll(xer => !missingFileIds.Contains(xer.Item1));
        return FSharpAsync.AwaitTask(openXerFiles(xersToRefresh, projectModel));
    }

    /// <summary>The model without a load that waits on the unaligned-activities or RDA step.</summary>
    internal static OpenProjectModel withoutPendingLoad(OpenProjectModel m) =>
        new OpenProjectModel(m.database, m.rootNodes, m.inactiveNodes, m.nextNodeId, m.alignActivities, m.storageErrors, m.dataErrors,
            m.hasNameBeenEdited, m.analysisSetName, m.isBusy, m.isQuickLoadRequested, m.processingMessage, m.nodeStats, m.storedDatasets,
            m.selectedStoredDatasetIdx, m.storedDatasetsListBoxController, m.storedDatasetsSearchProvider,
            FSharpValueOption<Tuple<StoredDataset, string, LoadedDataset>>.ValueNone, FSharpValueOption<Controls.SuperListBoxItem[]>.ValueNone,
            FSharpValueOption<Controls.SuperListBoxItem[]>.ValueNone, m.exportXerCatalogVM, m.xerCatalogEncodingIdx, m.scheduleMergeVM,
            m.scheduleMergeEncodingIdx, m.encodingIdx, m.defaultEncodingIdx);

    /// <summary>
    /// The load goes on with activities aligned as the user chose in the unaligned-activities
    /// dialog; the choice is kept with the stored set.
    /// </summary>
    internal static Tuple<OpenProjectModel, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> submitUnalignedActivities(OpenProjectModel model)
    {
        if (model.loadedDataset.IsNone)
            return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
        var (storedDataset, name, dataset) = model.loadedDataset.Item;
        saveDatasetDebouncer.TryExecute(token => Persistence.saveDataset(storedDataset, model), storedDataset.id);
        return closeUnalignedActivities(model, FSharpValueOption<Tuple<StoredDataset, string, LoadedDataset>>.NewValueSome(
            Tuple.Create(storedDataset, name, withShouldAlignActivities(dataset, model.alignActivities))), null);
    }

    internal sealed partial class StartLoadDataset
    {
        public Types.ApplicationContext appCtx;
        public SnapshotToLoad[] snapshotsToLoad;

        internal StartLoadDataset(Types.ApplicationContext appCtx, SnapshotToLoad[] snapshotsToLoad)
        {
            this.appCtx = appCtx;
            this.snapshotsToLoad = snapshotsToLoad;
        }
    }
}
