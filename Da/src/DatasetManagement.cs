using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using Da.Shared;
using Microsoft.Collections.Extensions;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Da
{
    public static partial class DatasetManagement
    {
        public const string UserDefaultEncodingCodePageSetting = "user default encoding code page";

        public const string XerCatalogEncodingCodePageSetting = "xer catalog encoding code page";

        public const string ScheduleMergeEncodingCodePageSetting = "schedule merge encoding code page";

        public static ListCollectionView encodingsWithGrouping => ControlModule.supportedFileEncodingsLclw1;

        internal static ListCollectionView encodingsView => ControlModule.encodingsLclw;

        public static int appDefaultEncodingIdx { get; }

        public static NodeStats emptySnapshotInfo { get; }

        public static int nextDatasetId { get; set; }

        /// <summary>Appends the given element to the end of an array.</summary>
        internal static T[] appendToArray<T>(T element, T[] array)
        {
            // A new array is always returned and the input is never changed, so existing
            // references keep seeing the old contents.
            var result = new T[array.Length + 1];
            Array.Copy(array, result, array.Length);
            result[result.Length - 1] = element;
            return result;
        }

        /// <summary>Inserts the given element at the specified index into a new array.</summary>
        internal static T[] insertAt<T>(int idx, T element, T[] array)
        {
            var result = new T[array.Length + 1];
            // idx must lie in 0..array.Length. When idx equals array.Length, the element is
            // appended and the second copy moves nothing.
            Array.Copy(array, 0, result, 0, idx);
            result[idx] = element;
            Array.Copy(array, idx, result, idx + 1, array.Length - idx);
            return result;
        }

        /// <summary>
        /// Inserts the given element in accordance with the given comparer function into a copy of the array, assuming the
        /// array is already ordered in accordance with the comparer function.
        /// </summary>
        internal static T[] insertIntoOrderedArray<T>(Func<T, T, int> comparer, T element, T[] array)
        {
            var result = new T[array.Length + 1];
            // i stops at the first element that does not compare below the new one, so the element
            // goes before any equal elements. With keys [1, 3, 3, 5] and a new 3, i stops at 1 and
            // the result is [1, 3(new), 3, 3, 5]. An empty array gives a one-element result.
            int i = 0;
            while (i < array.Length && comparer(array[i], element) < 0)
            {
                result[i] = array[i];
                i = i + 1;
            }
            result[i] = element;
            // Shifts the rest of the source up by one slot to make room for the inserted element.
            for (int j = i; j < array.Length; j++) result[j + 1] = array[j];
            return result;
        }

        /// <summary>Replaces the array element at the specified index with the given element.</summary>
        internal static T[] replaceArrayElement<T>(int idx, T element, T[] array)
        {
            // Clone gives a shallow copy. Other elements still refer to the same objects as the
            // source array.
            var result = (T[])array.Clone();
            result[idx] = element;
            return result;
        }

        /// <summary>
        /// Tries to find the index of the node representing the folder with the given display path in the given array of
        /// opened dataset nodes.
        /// </summary>
        internal static int? tryFindIndexOfFolderWithDisplayPath(ReadOnlySpan<char> displayPath, IOpenedDatasetNode[] nodes)
        {
            int idx = 0;
            int result = -1;
            // The loop stops at the first match, so with duplicate display paths the lowest index
            // wins. The comparison is ordinal and ignores case.
            while (idx < nodes.Length && result == -1)
            {
                if (nodes[idx] is OpenedFolder folder)
                {
                    if (folder.displayPath.AsSpan().Equals(displayPath, StringComparison.OrdinalIgnoreCase))
                        result = idx;
                }
                idx = idx + 1;
            }
            // Uses null rather than -1 for "not found" so callers cannot mistake the sentinel for
            // an index.
            if (result == -1) return null;
            return result;
        }

        /// <summary>
        /// Tries to return the node representing the folder with the given display path from the given array of opened
        /// dataset nodes.
        /// </summary>
        internal static OpenedFolder tryPickFolderWithDisplayPath(ReadOnlySpan<char> displayPath, IOpenedDatasetNode[] nodes)
        {
            int idx = 0;
            OpenedFolder result = null;
            // Only folder nodes at this level are checked. Nested nodes are not searched.
            while (idx < nodes.Length && result == null)
            {
                if (nodes[idx] is OpenedFolder folder)
                {
                    if (folder.displayPath.AsSpan().Equals(displayPath, StringComparison.OrdinalIgnoreCase))
                        result = folder;
                }
                idx = idx + 1;
            }
            return result;
        }

        /// <summary>
        /// Tries to return the node representing the .xer file with the given display path from the given array of opened
        /// dataset nodes.
        /// </summary>
        internal static OpenedXerFile tryPickXerFileWithDisplayPath(ReadOnlySpan<char> displayPath, IOpenedDatasetNode[] nodes)
        {
            int idx = 0;
            OpenedXerFile result = null;
            // Matches on the xer file's displayPath, while folder lookups match on displayPath.
            while (idx < nodes.Length && result == null)
            {
                if (nodes[idx] is OpenedXerFile xerFile)
                {
                    if (xerFile.displayPath.AsSpan().Equals(displayPath, StringComparison.OrdinalIgnoreCase))
                        result = xerFile;
                }
                idx = idx + 1;
            }
            return result;
        }

        // Opened datasets management | Start

        // NOTE: In these functions, this is how each case in a comparison of nodes should be handled.
        //   * If node1 is an OpenedFolder:
        //     * If node2 is an OpenedFolder, the return value should be whether node2 is ordered before node1 by folder paths
        //       (this should be henceforth referred to as DTH).
        //     * If node2 is an OpenedXerFile, the return value should be whether node1 comes after node2.
        //   * If node1 is an OpenedXerFile:
        //     * If node2 is an OpenedFolder, the return value should be whether node1 comes before node2.
        //     * If node2 is an OpenedXerFile, the return value should be whether node2 is ordered before node1 by display
        //       paths (this should be henceforth referred to as DTD).

        /// <summary>
        /// Compares the two given opened dataset nodes to determine whether node2 comes before node1, in accordance with the
        /// order of elements immediately after a folder is opened.
        /// </summary>
        internal static int compareOpenedDatasetNodes(IOpenedDatasetNode node1, IOpenedDatasetNode node2)
        {
            if (node1 is OpenedFolder folder1)
            {
                // Folders are ordered among themselves by ordinal-culture CompareTo on displayPath.
                if (node2 is OpenedFolder folder2) return folder1.displayPath.CompareTo(folder2.displayPath);
                // A folder always sorts after an xer file, so xer files come first at this level.
                if (node2 is OpenedXerFile) return 1;
                // Any other node kind is treated as equal to a folder, so insertIntoOrderedArray
                // places it before that folder.
                return 0;
            }
            if (node1 is OpenedXerFile xerFile1)
            {
                if (node2 is OpenedXerFile xerFile2) return xerFile1.displayPath.CompareTo(xerFile2.displayPath);
                // Returns -1, which mirrors the folder case and keeps the comparison
                // antisymmetric.
                if (node2 is OpenedFolder) return -1;
            }
            // Any pair that involves neither kind on the left, for example a snapshot, compares as
            // equal.
            return 0;
        }

        /// <summary>
        /// Tries to pick the first OpenedSnapshot node whose xer_id equals the given ID from the given array of opened
        /// dataset nodes.
        /// </summary>
        internal static OpenedSnapshot tryGetSnapshot(int id, IOpenedDatasetNode[] rootNodes)
        {
            // Only root-level snapshots are checked. Returns null when no snapshot has the ID.
            return rootNodes
                .SelectMany(node => node is OpenedXerFile xerFile ? xerFile.snapshots : Array.Empty<OpenedSnapshot>())
                .FirstOrDefault(snapshot => snapshot.projectInfo.XerId == id);
        }

        /// <summary>
        /// Counts the datasets that exist in the given array of root dataset nodes and are inactive (determined by the given
        /// set of inactive IDs) and those whose ID exists in either "Storage errors" or "Non-serious data errors" (determined
        /// by the given maps of dataset IDs to error messages); and gets the dates modified in descending order of dataset
        /// node and the set of IDs of the datasets with each date modified in the given array of root dataset nodes.
        /// </summary>
        internal static NodeStats getNodeStats<TStorageError, TDataError>(IOpenedDatasetNode[] roots, FSharpSet<int> inactiveIds, FSharpMap<int, TStorageError> storageErrors, FSharpMap<int, TDataError> dataErrors)
        {
            var inactiveCount = new FSharpRef<int>(0);
            var errorCount = new FSharpRef<int>(0);
            var warningCount = new FSharpRef<int>(0);
            var datesModifiedDescByIds = new MultiValueDictionary<DateTime, int>();
            var filePaths = new List<string>();
            var ids = new List<int>();
            // The true argument marks these as root-level nodes for the recursive count.
            for (int idx = 0; idx < roots.Length; idx++)
                visitNodeForStats(inactiveIds, storageErrors, dataErrors, datesModifiedDescByIds, filePaths, ids, inactiveCount, errorCount, warningCount, true, roots[idx]);
            // The set is built from the values grouped by date. An FSharpSet is sorted by ID, so
            // the date order is not kept in the set.
            var datasetIdsByDateModifiedDesc = new FSharpSet<int>(datesModifiedDescByIds.Where(pair => pair.Value.Count > 1).SelectMany(pair => pair.Value));
            string folderPathPrefix = filePaths.Count == 0 ? "" : longestCommonPrefix(filePaths, null);
            string folderOfProjectFilesPath = "";
            // An empty common prefix, for example with no files or no shared start, leaves
            // folderOfProjectFilesPath empty.
            if (folderPathPrefix.Length > 0)
            {
                char lastChar = folderPathPrefix[folderPathPrefix.Length - 1];
                // A prefix ending in a separator-like character is cut back to the last separator.
                // For a prefix of "C:\\Jobs\\Plan_" the last match is '_' at the end, so the
                // prefix is kept whole. Any other ending is kept as it is.
                if (char.IsWhiteSpace(lastChar) || lastChar == '_' || lastChar == '-' || lastChar == '/')
                {
                    int idx = folderPathPrefix.LastIndexOfAny(new[] { '\\', '_', '-', '/' });
                    if (idx >= 0) folderOfProjectFilesPath = folderPathPrefix.Substring(0, idx + 1);
                }
                else folderOfProjectFilesPath = folderPathPrefix;
            }
            // With no usable prefix, the first path containing separator becomes the name, or the
            // placeholder when there is none.
            string analysisSetName =
                folderOfProjectFilesPath != null && folderOfProjectFilesPath.Length == 0
                    ? filePaths.FirstOrDefault(path => path.Contains(directorySeparatorString)) ?? "[New Analysis Set]"
                    : folderOfProjectFilesPath;
            return new NodeStats(inactiveCount.contents, errorCount.contents, warningCount.contents, datasetIdsByDateModifiedDesc, new FSharpSet<int>(ids), analysisSetName);
        }

        public static Tuple<string, string> snapshotNotFoundMsgs { get; } =
            Tuple.Create(
                "Snapshot not found",
                "This snapshot has been removed since the file was first imported. If this is acceptable, remove it by clicking the [remove snapshot] link.");

        public static Tuple<string, string> fileNotFoundMsgs { get; } =
            Tuple.Create(
                "File not found (or inaccessible)",
                "This file has been removed since it was first imported. If this is acceptable, remove it by clicking the [remove] link.");

        public static Tuple<string, string> folderNotFoundMsgs { get; }

        internal static string directorySeparatorString { get; }

        internal static char defaultDollarSignReplacement { get; }

        /// <summary>The character being used in place of the dollar sign when displaying <c>ICommandWithValidationFs</c> UI elements.</summary>
        internal static char dollarSignReplacement { get; set; }

        internal static char[] pathSepChars { get; }

        internal static string normalize(string folderPath)
        {
            // Paths ending in either separator are returned unchanged, so a separator is never
            // doubled.
            if (folderPath.EndsWith(System.IO.Path.DirectorySeparatorChar) || folderPath.EndsWith(System.IO.Path.AltDirectorySeparatorChar)) return folderPath;
            return folderPath + directorySeparatorString;
        }

        /// <summary>
        /// Removes the node with the given opened dataset ID from the given OpenProjectModel, and drops the IDs of the
        /// datasets that were removed from the disabled IDs and error maps of the resultant OpenProjectModel.
        /// </summary>
        public static OpenProjectModel removeNode(int id, OpenProjectModel projectModel)
        {
            var deletedDatasetIds = new HashSet<int>();
            IOpenedDatasetNode[] nodes;
            // A root-level match is removed directly. Otherwise the else branch filters the array
            // instead.
            int idx = Array.FindIndex(projectModel.rootNodes, node => node.Id == id);
            if (idx >= 0)
            {
                // Collects the IDs of the removed node and all its descendants, so their disabled
                // flags and error entries are dropped below.
                collectNodeIds(deletedDatasetIds, projectModel.rootNodes[idx]);
                nodes = removeAt(idx, projectModel.rootNodes);
            }
            else
            {
                // A nested node or snapshot is taken out of its root's subtree; the ids removed
                // with it filter the disabled IDs and error maps.
                nodes = UtilFs.Collections.Array.choosev(
                    FuncConvert.FromFunc<IOpenedDatasetNode, FSharpValueOption<IOpenedDatasetNode>>(node => removeFromTree(id, deletedDatasetIds, node)),
                    projectModel.rootNodes);
            }
            var newDisabledDatasetIds = SetModule.Filter(FuncConvert.FromFunc<int, bool>(datasetId => !deletedDatasetIds.Contains(datasetId)), projectModel.inactiveNodes);
            var storageErrors = MapModule.Filter(FuncConvert.FromFunc<int, Tuple<string, string>, bool>((datasetId, _) => !deletedDatasetIds.Contains(datasetId)), projectModel.storageErrors);
            var dataErrors = MapModule.Filter(FuncConvert.FromFunc<int, Tuple<string, string>, bool>((datasetId, _) => !deletedDatasetIds.Contains(datasetId)), projectModel.dataErrors);
            // Stats are recomputed from the filtered collections so that the counts match the
            // remaining nodes.
            var nodeStats = getNodeStats(nodes, newDisabledDatasetIds, storageErrors, dataErrors);
            return new OpenProjectModel(
                projectModel.database, nodes, newDisabledDatasetIds, projectModel.nextNodeId, projectModel.alignActivities, storageErrors, dataErrors,
                projectModel.hasNameBeenEdited, projectModel.hasNameBeenEdited ? projectModel.analysisSetName : nodeStats.nameSuggestion,
                projectModel.isBusy, projectModel.isQuickLoadRequested, projectModel.processingMessage, nodeStats, projectModel.storedDatasets,
                projectModel.selectedStoredDatasetIdx, projectModel.storedDatasetsListBoxController, projectModel.storedDatasetsSearchProvider, projectModel.loadedDataset,
                projectModel.unalignedActivitiesItems, projectModel.rdaConversionItems, projectModel.exportXerCatalogVM, projectModel.xerCatalogEncodingIdx,
                projectModel.scheduleMergeVM, projectModel.scheduleMergeEncodingIdx, projectModel.encodingIdx, projectModel.defaultEncodingIdx);
        }

        public static OpenProjectModel setAllSnapshotsAreActive(bool areActive, OpenProjectModel projectModel)
        {
            var disabledSnapshotIds = new List<int>();
            // Walks every root so that nested snapshots are collected as well.
            foreach (var node in projectModel.rootNodes) collectSnapshotNodeIds(disabledSnapshotIds, node);
            // Activating clears every disabled ID, including ones that are not snapshots.
            // Deactivating replaces the set with only the collected snapshot IDs.
            var newDisabledDatasetIds = areActive ? SetModule.Empty<int>() : new FSharpSet<int>(disabledSnapshotIds);
            var nodeStats = getNodeStats(projectModel.rootNodes, newDisabledDatasetIds, projectModel.storageErrors, projectModel.dataErrors);
            return new OpenProjectModel(
                projectModel.database, projectModel.rootNodes, newDisabledDatasetIds, projectModel.nextNodeId, projectModel.alignActivities,
                projectModel.storageErrors, projectModel.dataErrors, projectModel.hasNameBeenEdited,
                projectModel.hasNameBeenEdited ? projectModel.analysisSetName : nodeStats.nameSuggestion,
                projectModel.isBusy, projectModel.isQuickLoadRequested, projectModel.processingMessage, nodeStats, projectModel.storedDatasets,
                projectModel.selectedStoredDatasetIdx, projectModel.storedDatasetsListBoxController, projectModel.storedDatasetsSearchProvider, projectModel.loadedDataset,
                projectModel.unalignedActivitiesItems, projectModel.rdaConversionItems, projectModel.exportXerCatalogVM, projectModel.xerCatalogEncodingIdx,
                projectModel.scheduleMergeVM, projectModel.scheduleMergeEncodingIdx, projectModel.encodingIdx, projectModel.defaultEncodingIdx);
        }

        public static async Task<OpenProjectModel> refreshAllXers(OpenProjectModel projectModel)
        {
            // Every file of the tree is read again, with the model's encoding.
            var xerFiles = new List<Tuple<int, string>>();
            foreach (var node in projectModel.rootNodes) collectXersToRefresh(xerFiles, node);
            return await openXerFiles(xerFiles, projectModel);
        }
    }
}
