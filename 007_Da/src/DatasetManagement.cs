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

        public static ListCollectionView encodingsWithGrouping { get; }

        internal static ListCollectionView encodingsView { get; }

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
                    if (folder.dth.AsSpan().Equals(displayPath, StringComparison.OrdinalIgnoreCase))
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
                    if (folder.dth.AsSpan().Equals(displayPath, StringComparison.OrdinalIgnoreCase))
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
            // Matches on the xer file's dtd, while folder lookups match on dth.
            while (idx < nodes.Length && result == null)
            {
                if (nodes[idx] is OpenedXerFile xerFile)
                {
                    if (xerFile.dtd.AsSpan().Equals(displayPath, StringComparison.OrdinalIgnoreCase))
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
                // Folders are ordered among themselves by ordinal-culture CompareTo on dth.
                if (node2 is OpenedFolder folder2) return folder1.dth.CompareTo(folder2.dth);
                // A folder always sorts after an xer file, so xer files come first at this level.
                if (node2 is OpenedXerFile) return 1;
                // Any other node kind is treated as equal to a folder, so insertIntoOrderedArray
                // places it before that folder.
                return 0;
            }
            if (node1 is OpenedXerFile xerFile1)
            {
                if (node2 is OpenedXerFile xerFile2) return xerFile1.dtd.CompareTo(xerFile2.dtd);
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
                .Select(node => node is OpenedSnapshot snapshot && snapshot.xer_id == id ? snapshot : null)
                .FirstOrDefault(snapshot => snapshot != null);
        }

        /// <summary>
        /// Counts the datasets that exist in the given array of root dataset nodes and are inactive (determined by the given
        /// set of inactive IDs) and those whose ID exists in either "Storage errors" or "Non-serious data errors" (determined
        /// by the given maps of dataset IDs to error messages); and gets the dates modified in descending order of dataset
        /// node and the set of IDs of the datasets with each date modified in the given array of root dataset nodes.
        /// </summary>
        internal static NodeStats getNodeStats<TStorageError, TDataError>(IOpenedDatasetNode[] roots, FSharpSet<int> inactiveIds, FSharpMap<int, TStorageError> storageErrors, FSharpMap<int, TDataError> dataErrors)
        {
            int inactiveCount = 0;
            int errorCount = 0;
            int warningCount = 0;
            var datesModifiedDescByIds = new MultiValueDictionary<DateTime, int>();
            var filePaths = new List<string>();
            var ids = new List<int>();
            // The true argument marks these as root-level nodes for the recursive count.
            for (int idx = 0; idx < roots.Length; idx++)
                countErrorsAndWarningsInNode(inactiveIds, storageErrors, dataErrors, datesModifiedDescByIds, filePaths, ids, ref inactiveCount, ref errorCount, ref warningCount, true, roots[idx]);
            // The set is built from the values grouped by date. An FSharpSet is sorted by ID, so
            // the date order is not kept in the set.
            var datasetIdsByDateModifiedDesc = new FSharpSet<int>(datesModifiedDescByIds.SelectMany(pair => pair.Value));
            string folderPathPrefix = getCommonPrefix(filePaths);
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
                    ? filePaths.FirstOrDefault(path => path.Contains(separator)) ?? "[New Analysis Set]"
                    : folderOfProjectFilesPath;
            return new NodeStats(inactiveCount, errorCount, warningCount, datasetIdsByDateModifiedDesc, new FSharpSet<int>(ids), analysisSetName);
        }

        public static Tuple<string, string> snapshotNotFoundMsgs { get; } =
            Tuple.Create(
                $"The chosen {elementFullName(XerIndex.snapshot)} was not found. The most likely reasons are one of the following. 1. It was opened from an xer file, but has since been deleted or moved. 2. It was opened from the main dataset browser tree view, but has been deleted. 3. It was opened by importing an Analysis Set, but has been deleted.",
                $"The saved .ras file will be opened using the information already in the associated Analysis Set, but any {elementFullName(XerIndex.snapshot)} functionality that accesses the associated Analysis Set and/or the associated .pmxml source schedule will not be usable. It is recommended that the user opens the source schedule first and regenerates the project from within {mySplitProgramName}.");

        public static Tuple<string, string> fileNotFoundMsgs { get; } =
            Tuple.Create(
                $"The chosen {elementFullName(XerIndex.xer)} was not found. The most likely reasons are one of the following. 1. It was opened from the main dataset browser tree view, but has been deleted. 2. It was opened from a folder imported into the main dataset browser tree view, but has been deleted or moved. 3. It was opened by importing an Analysis Set, but has been deleted. 4. It was opened by importing an Analysis Set, but the file path has been since changed, possible reasons for which are given above.",
                $"The saved .ras file will be opened using the information already in the associated Analysis Set, but any {elementFullName(XerIndex.snapshot)} functionality that accesses the associated Analysis Set and/or the associated .pmxml source schedule will not be usable. It is recommended that the user opens the source schedule first and regenerates the project from within {mySplitProgramName}.");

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
            int idx = Array.FindIndex(projectModel.dub, node => node.Id == id);
            if (idx >= 0)
            {
                // Collects the IDs of the removed node and all its descendants, so their disabled
                // flags and error entries are dropped below.
                addDatasetIds(deletedDatasetIds, projectModel.dub[idx]);
                nodes = removeAt(idx, projectModel.dub);
            }
            else
            {
                // In this branch, every surviving node's IDs are added to deletedDatasetIds, and
                // it is that set which filters the disabled IDs and error maps.
                nodes = UtilFs.Collections.Array.choosev(
                    FuncConvert.FromFunc<IOpenedDatasetNode, FSharpValueOption<IOpenedDatasetNode>>(node =>
                    {
                        if (node.Id == id) return FSharpValueOption<IOpenedDatasetNode>.None;
                        addDatasetIds(deletedDatasetIds, node);
                        return FSharpValueOption<IOpenedDatasetNode>.NewValueSome(node);
                    }),
                    projectModel.dub);
            }
            var newDisabledDatasetIds = SetModule.Filter(FuncConvert.FromFunc<int, bool>(datasetId => !deletedDatasetIds.Contains(datasetId)), projectModel.duc);
            var storageErrors = MapModule.Filter(FuncConvert.FromFunc<int, Tuple<string, string>, bool>((datasetId, _) => !deletedDatasetIds.Contains(datasetId)), projectModel.duf);
            var dataErrors = MapModule.Filter(FuncConvert.FromFunc<int, Tuple<string, string>, bool>((datasetId, _) => !deletedDatasetIds.Contains(datasetId)), projectModel.dug);
            // Stats are recomputed from the filtered collections so that the counts match the
            // remaining nodes.
            var nodeStats = getNodeStats(nodes, newDisabledDatasetIds, storageErrors, dataErrors);
            return new OpenProjectModel(
                projectModel.dua, nodes, newDisabledDatasetIds, projectModel.dud, projectModel.due, storageErrors, dataErrors,
                projectModel.duh, projectModel.duh ? projectModel.dui : nodeStats.dto,
                projectModel.duj, projectModel.duk, projectModel.dul, nodeStats, projectModel.dun,
                projectModel.duo, projectModel.dup, projectModel.duq, projectModel.dur,
                projectModel.dus, projectModel.dut, projectModel.duu, projectModel.duv,
                projectModel.duw, projectModel.dux, projectModel.duy, projectModel.duz);
        }

        public static OpenProjectModel setAllSnapshotsAreActive(bool areActive, OpenProjectModel projectModel)
        {
            var disabledSnapshotIds = new List<int>();
            // Walks every root so that nested snapshots are collected as well.
            foreach (var node in projectModel.dub) addDisabledSnapshots(disabledSnapshotIds, node);
            // Activating clears every disabled ID, including ones that are not snapshots.
            // Deactivating replaces the set with only the collected snapshot IDs.
            var newDisabledDatasetIds = areActive ? SetModule.Empty<int>() : new FSharpSet<int>(disabledSnapshotIds);
            var nodeStats = getNodeStats(projectModel.dub, newDisabledDatasetIds, projectModel.duf, projectModel.dug);
            return new OpenProjectModel(
                projectModel.dua, projectModel.dub, newDisabledDatasetIds, projectModel.dud, projectModel.due,
                projectModel.duf, projectModel.dug, projectModel.duh,
                projectModel.duh ? projectModel.dui : nodeStats.dto,
                projectModel.duj, projectModel.duk, projectModel.dul, nodeStats, projectModel.dun,
                projectModel.duo, projectModel.dup, projectModel.duq, projectModel.dur,
                projectModel.dus, projectModel.dut, projectModel.duu, projectModel.duv,
                projectModel.duw, projectModel.dux, projectModel.duy, projectModel.duz);
        }

        public static async Task<OpenProjectModel> refreshAllXers(OpenProjectModel projectModel)
        {
            // This call isn't at the end because nothing returned is needed to get the result that is returned from the blocks
            // below.
            projectModel.duw?.Dispose();
            var xerFiles =
                projectModel.dub
                    .OfType<OpenedXerFile>()
                    .Select(xerFile => Tuple.Create(xerFile.dtg.Id, xerFile.dtg.Path))
                    .ToArray();
            var result = await refreshXerFiles(xerFiles, projectModel);
            // A fresh token source replaces the one disposed above, so later operations have a
            // live, uncancelled source.
            result.duw = new CancellationTokenSource();
            return result;
        }
    }
}
