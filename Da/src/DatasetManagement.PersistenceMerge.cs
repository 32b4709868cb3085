/*
 * Helpers for the persistence side of datasets: find stored dataset folders on disk, order and
 * hash the serialized records, merge saved snapshot state into the tree of opened folders and XER
 * files, and collect that tree's state back for saving. Snapshots are keyed by (data date, project
 * id), and both comparers use that same key, so an opened file's snapshots and its saved records
 * can be merged in one pass. mergeSerializedIntoNode walks the tree, consumes lookup entries,
 * sorts each file's saved array and calls mergeSnapshots. The id counter, the scratch buffer and
 * the id collections are passed in and shared by every recursive call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Da.Shared;
using Framework;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Newtonsoft.Json;
using Drarotro;
using UtilFs;
using ValueOptionUtils = Microsoft.FSharp.Core.ValueOption;

namespace Da
{
    public static partial class DatasetManagement
    {
        public static partial class Persistence
        {
            /// <summary>
            /// Orders saved records by data date, then project id, using F# structural comparison
            /// of the tuple; dataDate must be set, since reading Value on an empty nullable throws
            /// InvalidOperationException.
            /// </summary>
            internal static int compareSerializedSnapshots(SerializedSnapshot snapshot1, SerializedSnapshot snapshot2)
            {
                var tuple1 = new ValueTuple<DateTime, string>(snapshot1.dataDate.Value, snapshot1.projectId);
                var tuple2 = new ValueTuple<DateTime, string>(snapshot2.dataDate.Value, snapshot2.projectId);

                return LanguagePrimitives.HashCompare.GenericComparisonIntrinsic(tuple1, tuple2);
            }


            /// <summary>
            /// Uses the same (data date, project id) key as compareSerializedSnapshots, so an
            /// opened snapshot and a saved record with an equal key compare as 0 and are treated as
            /// the same snapshot by mergeSnapshots.
            /// </summary>
            internal static int compareProjectInfoWithSerializedSnapshot(Types.ProjectInfoSDA projectInfo,
                                                                         SerializedSnapshot snapshot)
            {
                var tuple1 = new ValueTuple<DateTime, string>(projectInfo.DataDate, projectInfo.ProjectId);
                var tuple2 = new ValueTuple<DateTime, string>(snapshot.dataDate.Value, snapshot.projectId);

                return LanguagePrimitives.HashCompare.GenericComparisonIntrinsic(tuple1, tuple2);
            }


            /// <summary>
            /// Returns one StoredDataset per usable "dataset_&lt;guid&gt;" folder under the root;
            /// folders that fail any check are skipped without error.
            /// </summary>
            internal static StoredDataset[] loadAllStoredDatasets(string persistenceRoot)
            {
                var storedDatasets = new List<StoredDataset>();

                foreach (var datasetPath in Directory.GetDirectories(persistenceRoot, "dataset_*"))
                {
                    var datasetDirName = new DirectoryInfo(datasetPath).Name;
                    // A folder named exactly "dataset_" has no id part to parse.
                    if (datasetDirName.Length <= "dataset_".Length)
                    {
                        continue;
                    }

                    var datasetGuidStr = datasetDirName.Substring("dataset_".Length);
                    var datasetGuidOption = UtilFs.General.tryParseGuid.Invoke(datasetGuidStr);

                    if (datasetGuidOption.IsNone)
                    {
                        continue;
                    }

                    var datasetInfoPath = Path.Combine(datasetPath, "info");

                    // Any exception while reading or parsing the info file, such as a missing file
                    // or malformed JSON, drops just that folder and the scan goes on.
                    try
                    {
                        var jsonText = File.ReadAllText(datasetInfoPath);
                        var deserializedDatasetInfo = JsonConvert.DeserializeObject<SerializedDatasetInfo>(jsonText);

                        if (deserializedDatasetInfo.IsMissingRequiredData)
                        {
                            continue;
                        }

                        // A record without a code page gets the application default encoding; a
                        // code page that can't be mapped makes the dataset unusable, so it is
                        // logged and skipped.
                        var encodingIdxOption = deserializedDatasetInfo.encodingCodePage.HasValue ?
                            Types.tryGetEncodingIdxByCodePage(deserializedDatasetInfo.encodingCodePage.Value) :
                            FSharpValueOption<int>.NewValueSome(appDefaultEncodingIdx); // no code page -> pick default code page

                        if (encodingIdxOption.IsNone)
                        {
                            Serilog.Log.Warning("code page {codePage} not found in serialized dataset", (deserializedDatasetInfo.encodingCodePage));

                            continue;
                        }

                        var encodingIdx = encodingIdxOption.Value;

                        // The shared counter is incremented before use, so each added dataset gets
                        // a value one higher than the last one handed out. Missing created or
                        // migrated versions become (0, 0, 0).
                        storedDatasets.Add(
                            new StoredDataset(
                                deserializedDatasetInfo.id.Value,
                                ++nextDatasetId,
                                datasetPath,
                                encodingIdx,
                                deserializedDatasetInfo.name,
                                deserializedDatasetInfo.firstLoad.Value,
                                deserializedDatasetInfo.lastLoad.Value,
                                deserializedDatasetInfo.createdVersion ?? new Tuple<int, int, int>(0, 0, 0),
                                deserializedDatasetInfo.migratedVersion ?? new Tuple<int, int, int>(0, 0, 0)));
                    }
                    catch (Exception)
                    {
                    }
                }

                return storedDatasets.ToArray();
            }


            /// <summary>
            /// Passes the index and model on to loadStoredDatasetCore; the cancellation token is
            /// not forwarded.
            /// </summary>
            public static Task<OpenProjectModel> loadStoredDataset(int storedDatasetIdx,
                                                                   CancellationToken ct,
                                                                   OpenProjectModel openProjectModel)
            {
                return loadStoredDatasetCore(storedDatasetIdx, openProjectModel);
            }


            /// <summary>
            /// Passes straight through to saveDatasetCore and returns its task.
            /// </summary>
            public static Task<Unit> saveDataset(StoredDataset storedDataset,
                                                 OpenProjectModel openProjectModel)
            {
                return saveDatasetCore(storedDataset, openProjectModel);
            }


            /// <summary>
            /// Folds the fields into one hash in a fixed order (migrated version, created version,
            /// last load, first load, code page, name, id); each step adds the field hash to a
            /// shifted mix of the running value, so reordering the steps changes the result.
            /// Arithmetic wraps on overflow.
            /// </summary>
            internal static int hashSerializedDatasetInfo(IEqualityComparer comp, SerializedDatasetInfo @this, Unit unitVar)
            {
                var hash = 0;
                // On this first step hash is 0, so both shifts add nothing and the result is the
                // constant plus the migrated-version hash.
                hash = -1640531527 + (hashMeasures(@this.migratedVersion) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (hashMeasures(@this.createdVersion) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, @this.lastLoad) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, @this.firstLoad) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, @this.encodingCodePage) + ((hash << 6) + (hash >> 2)));

                // Although the variable is named codePageSort, it holds the name; a null name
                // hashes as 0, and the string's own GetHashCode is used rather than the passed
                // comparer.
                var codePageSort = @this.name;
                var codePageSortHash = codePageSort == null ? 0 : codePageSort.GetHashCode();
                hash = -1640531527 + (codePageSortHash + ((hash << 6) + (hash >> 2)));

                hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, @this.id) + ((hash << 6) + (hash >> 2)));
                return hash;
            }

            /// <summary>
            /// Combines the three version numbers; since + binds tighter than ^, each step is (x *
            /// 33) ^ next. For (1, 2, 3): 33 ^ 2 = 35, then 35 * 33 = 1155, and 1155 ^ 3 = 1152.
            /// </summary>
            private static int hashMeasures(Tuple<int, int, int> measures)
            {
                var combined = (measures.Item1 << 5) + measures.Item1 ^ measures.Item2;
                return (combined << 5) + combined ^ measures.Item3;
            }

            /// <summary>
            /// Builds a project info for a snapshot known only from storage. Index -1, the file
            /// path, the encoding, the id, the name and the data date are filled in; the data date
            /// is also given as the one set optional date. Every other optional is empty.
            /// </summary>
            internal static Types.ProjectInfoSDA createProjectInfoSDAFromSerializedSnapshot(Encoding fileEncoding,
                                                                                             string xerFilePath,
                                                                                             SerializedSnapshot serializedSnapshot)
            {
                return new Types.ProjectInfoSDA(
                    -1,
                    xerFilePath,
                    fileEncoding,
                    serializedSnapshot.projectId,
                    serializedSnapshot.projectName,
                    FSharpValueOption<int>.ValueNone,
                    serializedSnapshot.dataDate.Value,
                    FSharpValueOption<DateTime>.NewValueSome(serializedSnapshot.dataDate.Value),
                    FSharpValueOption<DateTime>.ValueNone,
                    FSharpValueOption<DateTime>.ValueNone,
                    FSharpValueOption<DateTime>.ValueNone,
                    FSharpValueOption<int>.ValueNone,
                    CriticalPathType.NewTotalFloatMinutesAtMost(0),
                    false,
                    false,
                    new Dictionary<int, ProjectInfo>());
            }

            /// <summary>
            /// Merges two lists that must both be sorted ascending by (data date, project id): the
            /// file's opened snapshots and its saved records. Saved-only active records become new
            /// snapshots, and inactive ones are dropped. Example: existing [A@d1, C@d3] and saved
            /// [B@d2 active, C@d3 inactive] give [A, new B, C]; B's new id goes to
            /// missingSnapshotIds and C's id to inactiveIds.
            /// </summary>
            internal static OpenedSnapshot[] mergeSnapshots(List<int> missingSnapshotIds, Encoding fileEncoding, HashSet<int> inactiveIds, List<OpenedSnapshot> mergeBuffer, FSharpRef<int> nextNodeId, string xerFilePath, OpenedSnapshot[] existing, SerializedSnapshot[] serialized)
            {
                // The buffer is reusable scratch space shared across files, so it is cleared first
                // and copied out at the end.
                mergeBuffer.Clear();
                var idx1 = 0;
                var idx2 = 0;
                while (idx1 < existing.Length || idx2 < serialized.Length)
                {
                    // Existing side exhausted: every remaining saved record can only be new.
                    if (idx1 == existing.Length)
                    {
                        for (var num = idx2; num < serialized.Length; num++)
                        {
                            var serializedSnapshot = serialized[num];
                            // Only active records are added; inactive saved-only entries are not
                            // reopened.
                            if (serializedSnapshot.isActive.Value)
                            {
                                // Takes the current counter value as the node id and then bumps
                                // it, so ids stay unique across every file merged with the same
                                // counter.
                                var handle = nextNodeId.contents;
                                nextNodeId.contents = nextNodeId.contents + 1;
                                var openedSnapshot = new OpenedSnapshot(
                                    handle,
                                    createProjectInfoSDAFromSerializedSnapshot(fileEncoding, xerFilePath, serializedSnapshot),
                                    ValueOptionUtils.OfNullable(serializedSnapshot.lastSuccessfulLoadTime),
                                    ValueOptionUtils.OfNullable(serializedSnapshot.rdaConversionTime));

                                mergeBuffer.Add(openedSnapshot);
                                missingSnapshotIds.Add(openedSnapshot.nodeId);
                            }
                        }
                        // Ends the outer loop's saved side, since all remaining records were just
                        // handled.
                        idx2 = serialized.Length;
                    }
                    else if (idx2 == serialized.Length)
                    {
                        // Saved side exhausted: remaining opened snapshots are kept unchanged.
                        for (var num = idx1; num < existing.Length; num++)
                        {
                            mergeBuffer.Add(existing[num]);
                        }
                        idx1 = existing.Length;
                    }
                    else
                    {
                        var openedSnapshot = existing[idx1];
                        var serializedSnapshot = serialized[idx2];
                        // Decides which list holds the smaller key; that side is emitted and
                        // advanced, keeping the output sorted.
                        var comparison = compareProjectInfoWithSerializedSnapshot(openedSnapshot.projectInfo, serializedSnapshot);
                        if (comparison < 0)
                        {
                            mergeBuffer.Add(openedSnapshot);
                            idx1 = idx1 + 1;
                        }
                        else if (comparison == 0)
                        {
                            // Equal keys mean the same snapshot: the opened node id and project
                            // info are kept, and the saved load and conversion times only fill in
                            // values the opened snapshot lacks.
                            var start = openedSnapshot.lastSuccessfulLoadTime.IsNone
                                ? ValueOptionUtils.OfNullable(serializedSnapshot.lastSuccessfulLoadTime)
                                : openedSnapshot.lastSuccessfulLoadTime;
                            var storedDateTime = openedSnapshot.rdaConversionTime.IsNone
                                ? ValueOptionUtils.OfNullable(serializedSnapshot.rdaConversionTime)
                                : openedSnapshot.rdaConversionTime;
                            mergeBuffer.Add(new OpenedSnapshot(openedSnapshot.nodeId, openedSnapshot.projectInfo, start, storedDateTime));
                            // The saved inactive flag marks the existing node; the snapshot itself
                            // is still kept in the result.
                            if (!serializedSnapshot.isActive.Value)
                            {
                                inactiveIds.Add(openedSnapshot.nodeId);
                            }
                            idx1 = idx1 + 1;
                            idx2 = idx2 + 1;
                        }
                        else
                        {
                            // Saved key is smaller, so this record has no opened counterpart and
                            // is handled like the tail case above.
                            if (serializedSnapshot.isActive.Value)
                            {
                                var handle = nextNodeId.contents;
                                nextNodeId.contents = nextNodeId.contents + 1;
                                var newSnapshot = new OpenedSnapshot(
                                    handle,
                                    createProjectInfoSDAFromSerializedSnapshot(fileEncoding, xerFilePath, serializedSnapshot),
                                    ValueOptionUtils.OfNullable(serializedSnapshot.lastSuccessfulLoadTime),
                                    ValueOptionUtils.OfNullable(serializedSnapshot.rdaConversionTime));

                                mergeBuffer.Add(newSnapshot);
                                missingSnapshotIds.Add(newSnapshot.nodeId);
                            }
                            idx2 = idx2 + 1;
                        }
                    }
                }

                return mergeBuffer.ToArray();
            }

            /// <summary>
            /// Rebuilds the tree with saved state merged in, returning new folder and file nodes.
            /// It fills inactiveIds and missingSnapshotIds as it goes and removes each lookup entry
            /// it consumes.
            /// </summary>
            internal static IOpenedDatasetNode mergeSerializedIntoNode(OpenProjectModel projectModel, HashSet<string> serializedInactiveFolderPaths, Dictionary<string, (bool, SerializedSnapshot[])> serializedXerFilesLookup, List<int> missingSnapshotIds, Encoding fileEncoding, HashSet<int> inactiveIds, List<OpenedSnapshot> mergeBuffer, FSharpRef<int> nextNodeId, IOpenedDatasetNode node)
            {
                if (node is OpenedFolder)
                {
                    var folder = ((OpenedFolder)node);
                    // Folders are matched on their normalized path, while files below are matched
                    // on their path.
                    if (serializedInactiveFolderPaths.Contains(folder.normalizedPath))
                    {
                        inactiveIds.Add(folder.nodeId);
                    }
                    var childNodes = folder.children;
                    // A null children array is rejected before the rebuild.
                    if (childNodes == null)
                    {
                        throw new ArgumentNullException("array");
                    }
                    var mergedChildNodes = new IOpenedDatasetNode[childNodes.Length];
                    for (var num = 0; num < mergedChildNodes.Length; num++)
                    {
                        mergedChildNodes[num] = mergeSerializedIntoNode(projectModel, serializedInactiveFolderPaths, serializedXerFilesLookup, missingSnapshotIds, fileEncoding, inactiveIds, mergeBuffer, nextNodeId, childNodes[num]);
                    }
                    // The folder keeps its id and paths; only the children are replaced by their
                    // merged versions.
                    return new OpenedFolder(folder.nodeId, folder.normalizedPath, folder.displayPath, mergedChildNodes);
                }
                if (node is OpenedXerFile)
                {
                    var openedXerFile = ((OpenedXerFile)node);
                    // Files with a storage error are returned as they are, and their lookup entry
                    // is not removed.
                    if (projectModel.storageErrors.ContainsKey(openedXerFile.nodeId))
                    {
                        return node;
                    }
                    if (serializedXerFilesLookup.TryGetValue(openedXerFile.path, out var entry))
                    {
                        var array = entry.Item2;
                        // Removing the entry leaves in the lookup only saved files that matched no
                        // opened file.
                        serializedXerFilesLookup.Remove(openedXerFile.path);
                        if (!entry.Item1)
                        {
                            inactiveIds.Add(openedXerFile.nodeId);
                        }
                        // Saved arrays must be sorted by the same key as the opened snapshots
                        // before merging; sorting is in place and changes the array held by the
                        // entry.
                        ArrayModule.SortInPlaceWith(FuncConvert.FromFunc<SerializedSnapshot, SerializedSnapshot, int>(compareSerializedSnapshots), array);
                        var mergedSnapshots = mergeSnapshots(missingSnapshotIds, fileEncoding, inactiveIds, mergeBuffer, nextNodeId, openedXerFile.path, openedXerFile.snapshots, array);
                        return new OpenedXerFile(openedXerFile.nodeId, openedXerFile.path, openedXerFile.displayPath, mergedSnapshots);
                    }
                    // A file with no saved entry keeps its snapshots unchanged.
                    return node;
                }
                // Only folders and XER files are expected in the tree.
                throw new Exception("impossible");
            }


            /// <summary>
            /// Walks the tree like mergeSerializedIntoNode but only records ids of inactive folders
            /// and files; it leaves the tree, the lookup and snapshot-level state untouched and
            /// ignores storage errors.
            /// </summary>
            internal static void markInactiveNodes(HashSet<string> serializedInactiveFolderPaths, Dictionary<string, (bool, SerializedSnapshot[])> serializedXerFilesLookup, HashSet<int> inactiveIds, IOpenedDatasetNode node)
            {
                if (node is OpenedFolder)
                {
                    var folder = ((OpenedFolder)node);
                    if (serializedInactiveFolderPaths.Contains(folder.normalizedPath))
                    {
                        inactiveIds.Add(folder.nodeId);
                    }
                    var nodeArr = folder.children;
                    for (var num = 0; num < nodeArr.Length; num++)
                    {
                        markInactiveNodes(serializedInactiveFolderPaths, serializedXerFilesLookup, inactiveIds, nodeArr[num]);
                    }
                    return;
                }
                if (node is OpenedXerFile)
                {
                    var openedXerFile = ((OpenedXerFile)node);
                    // A file is marked only when it has a saved entry whose active flag is false.
                    if (serializedXerFilesLookup.TryGetValue(openedXerFile.path, out var entry) && !entry.Item1)
                    {
                        inactiveIds.Add(openedXerFile.nodeId);
                    }
                    return;
                }
                throw new Exception("impossible");
            }

            /// <summary>
            /// Reverse of the merge: flattens the opened tree into lists to be saved. isRoot is
            /// true only for the top call, and every child is visited with false.
            /// </summary>
            internal static void collectInfoAboutOpenedNodesRecursively(OpenProjectModel openProjectModel, List<string> rootFolders, List<(string, SerializedSnapshot[])> rootXerFiles, List<(string, bool?, SerializedSnapshot[])> nestedXerFiles, List<string> inactiveNestedFolders, IOpenedDatasetNode node, bool isRoot)
            {
                if (node is OpenedFolder)
                {
                    var folder = ((OpenedFolder)node);
                    // Root folders are always recorded; nested folders are recorded only when
                    // inactive, matching the inactive-folder set read back by the merge.
                    if (isRoot)
                    {
                        rootFolders.Add(folder.normalizedPath);
                    }
                    else if (openProjectModel.inactiveNodes.Contains(folder.nodeId))
                    {
                        inactiveNestedFolders.Add(folder.normalizedPath);
                    }
                    var childNodes = folder.children;
                    for (var num = 0; num < childNodes.Length; num++)
                    {
                        collectInfoAboutOpenedNodesRecursively(openProjectModel, rootFolders, rootXerFiles, nestedXerFiles, inactiveNestedFolders, childNodes[num], false);
                    }
                    return;
                }
                if (node is OpenedXerFile)
                {
                    var openedXerFile = ((OpenedXerFile)node);
                    var snapshots = openedXerFile.snapshots;
                    // A null snapshot array is rejected before conversion.
                    if (snapshots == null)
                    {
                        throw new ArgumentNullException("array");
                    }
                    var arr = new SerializedSnapshot[snapshots.Length];
                    for (var num = 0; num < arr.Length; num++)
                    {
                        var snapshot = snapshots[num];
                        // Each snapshot's active flag comes from the model's inactive set and is
                        // stored in the field that mergeSnapshots later reads back.
                        var isActive = !openProjectModel.inactiveNodes.Contains(snapshot.nodeId);
                        arr[num] = new SerializedSnapshot(
                            snapshot.projectInfo.ProjectId,
                            snapshot.projectInfo.ProjectName,
                            new DateTime?(snapshot.projectInfo.DataDate),
                            new bool?(isActive),
                            ValueOptionUtils.ToNullable(snapshot.lastSuccessfulLoadTime),
                            ValueOptionUtils.ToNullable(snapshot.rdaConversionTime));
                    }
                    // Root files are saved without a file-level active flag; only nested files
                    // carry one.
                    if (isRoot)
                    {
                        rootXerFiles.Add((openedXerFile.path, arr));
                        return;
                    }
                    var isFileActive = !openProjectModel.inactiveNodes.Contains(openedXerFile.nodeId);
                    nestedXerFiles.Add((openedXerFile.path, new bool?(isFileActive), arr));
                    return;
                }
                throw new Exception("impossible");
            }
        }
    }
}
