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
            internal static int compareSerializedSnapshots(SerializedSnapshot snapshot1, SerializedSnapshot snapshot2)
            {
                // Ordering is by accessed time, then file path. AccessedDateTime.Value throws if
                // the time is missing.
                var tuple1 = new ValueTuple<DateTime, string>(snapshot1.AccessedDateTime.Value, snapshot1.FilePath);
                var tuple2 = new ValueTuple<DateTime, string>(snapshot2.AccessedDateTime.Value, snapshot2.FilePath);

                return LanguagePrimitives.HashCompare.GenericComparisonIntrinsic(tuple1, tuple2);
            }


            internal static int compareProjectInfoWithSerializedSnapshot(Types.ProjectInfoSDA projectInfo,
                                                                         SerializedSnapshot snapshot)
            {
                var tuple1 = new ValueTuple<DateTime, string>(projectInfo.XerFileLastWriteTimeUtc, projectInfo.XerFilePath);
                var tuple2 = new ValueTuple<DateTime, string>(snapshot.AccessedDateTime.Value, snapshot.FilePath);

                return LanguagePrimitives.HashCompare.GenericComparisonIntrinsic(tuple1, tuple2);
            }


            /// <summary>
            /// Scans dataset_&lt;guid&gt; folders. A folder whose name is just the prefix, has a
            /// bad guid, lacks required info, has an unknown code page or fails to read or parse is
            /// skipped, never failing the whole load.
            /// </summary>
            internal static StoredDataset[] loadAllStoredDatasets(string persistenceRoot)
            {
                var storedDatasets = new List<StoredDataset>();

                foreach (var datasetPath in Directory.GetDirectories(persistenceRoot, "dataset_*"))
                {
                    var datasetDirName = new DirectoryInfo(datasetPath).Name;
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

                    try
                    {
                        var jsonText = File.ReadAllText(datasetInfoPath);
                        var deserializedDatasetInfo = JsonConvert.DeserializeObject<SerializedDatasetInfo>(jsonText);

                        if (deserializedDatasetInfo.IsMissingRequiredData)
                        {
                            continue;
                        }

                        // A stored code page that is not in the known table rejects the dataset
                        // instead of silently falling back to the default.
                        var encodingIdxOption = deserializedDatasetInfo.CodePage.HasValue ?
                            Types.tryGetEncodingIdxByCodePage(deserializedDatasetInfo.CodePage.Value) :
                            FSharpValueOption<int>.NewValueSome(appDefaultEncodingIdx); // no code page -> pick default code page

                        if (encodingIdxOption.IsNone)
                        {
                            Log.Warning("code page {codePage} not found in serialized dataset", (deserializedDatasetInfo.CodePage));

                            continue;
                        }

                        var encodingIdx = encodingIdxOption.Value;

                        storedDatasets.Add(
                            new StoredDataset(
                                deserializedDatasetInfo.DatasetGuid.Value,
                                Interlocked.Increment(ref dsNodeCounter),
                                datasetPath,
                                encodingIdx,
                                deserializedDatasetInfo.CodePageSort,
                                deserializedDatasetInfo.DateTimeStamp.Value,
                                deserializedDatasetInfo.AccessedDateTime.Value,
                                deserializedDatasetInfo.Schedule1Measures ?? new Tuple<int, int, int>(0, 0, 0),
                                deserializedDatasetInfo.Schedule2Measures ?? new Tuple<int, int, int>(0, 0, 0)));
                    }
                    catch (Exception)
                    {
                    }
                }

                return storedDatasets.ToArray();
            }


            public static Task<OpenProjectModel> loadStoredDataset(int storedDatasetIdx,
                                                                   CancellationToken ct,
                                                                   OpenProjectModel openProjectModel)
            {
                return loadStoredDatasetCore(storedDatasetIdx, openProjectModel);
            }


            public static Task<Unit> saveDataset(StoredDataset storedDataset,
                                                 OpenProjectModel openProjectModel)
            {
                return saveDatasetCore(storedDataset, openProjectModel);
            }


            internal static int hashSerializedDatasetInfo(IEqualityComparer comp, SerializedDatasetInfo @this, Unit unitVar)
            {
                var hash = 0;
                // Hash fields are folded in reverse declaration order, each step being 0x9E3779B9
                // (as signed -1640531527) plus the field hash plus (hash << 6) + (hash >> 2);
                // reordering the steps changes every resulting hash value.
                hash = -1640531527 + (hashMeasures(@this.Schedule2Measures) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (hashMeasures(@this.Schedule1Measures) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, @this.AccessedDateTime) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, @this.DateTimeStamp) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, @this.CodePage) + ((hash << 6) + (hash >> 2)));

                var codePageSort = @this.CodePageSort;
                var codePageSortHash = codePageSort == null ? 0 : codePageSort.GetHashCode();
                hash = -1640531527 + (codePageSortHash + ((hash << 6) + (hash >> 2)));

                hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, @this.DatasetGuid) + ((hash << 6) + (hash >> 2)));
                return hash;
            }

            /// <summary>
            /// Throws on a null tuple, so callers must pass measures that are present.
            /// </summary>
            private static int hashMeasures(Tuple<int, int, int> measures)
            {
                // Operator precedence makes this ((Item1 << 5) + Item1) ^ Item2, i.e. Item1 * 33
                // xor Item2; e.g. (1, 2, 3) gives 33 ^ 2 = 35, then 35 * 33 ^ 3 = 1155 ^ 3 = 1152.
                var combined = (measures.Item1 << 5) + measures.Item1 ^ measures.Item2;
                return (combined << 5) + combined ^ measures.Item3;
            }

            internal static Types.ProjectInfoSDA createProjectInfoSDAFromSerializedSnapshot(Encoding fileEncoding,
                                                                                             string xerFilePath,
                                                                                             SerializedSnapshot serializedSnapshot)
            {
                // -1 and the empty values mark an entry built only from saved data and not loaded
                // yet. Critical path defaults to total float of at most 0 minutes.
                return new Types.ProjectInfoSDA(
                    -1,
                    xerFilePath,
                    fileEncoding,
                    serializedSnapshot.FilePath,
                    serializedSnapshot.EncodingCodePage,
                    FSharpValueOption<int>.ValueNone,
                    serializedSnapshot.AccessedDateTime.Value,
                    FSharpValueOption<DateTime>.NewValueSome(serializedSnapshot.AccessedDateTime.Value),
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
            /// Two-pointer merge of two sequences both sorted by (timestamp, file path); existing
            /// must already be in compareProjectInfoWithSerializedSnapshot order and serialized in
            /// compareSerializedSnapshots order, otherwise matches are missed and duplicates
            /// appear.
            /// </summary>
            internal static OpenedSnapshot[] mergeSnapshots(List<int> missingSnapshotIds, Encoding fileEncoding, HashSet<int> inactiveIds, List<OpenedSnapshot> mergeBuffer, FSharpRef<int> nextNodeId, string xerFilePath, OpenedSnapshot[] existing, SerializedSnapshot[] serialized)
            {
                // The buffer is shared across calls and reused, so it is emptied first; the result
                // is copied out with ToArray before the next call can clear it.
                mergeBuffer.Clear();
                var idx1 = 0;
                var idx2 = 0;
                while (idx1 < existing.Length || idx2 < serialized.Length)
                {
                    if (idx1 == existing.Length)
                    {
                        for (var num = idx2; num < serialized.Length; num++)
                        {
                            var serializedSnapshot = serialized[num];
                            // Inactive serialized snapshots with no opened counterpart are dropped
                            // instead of being created.
                            if (serializedSnapshot.Active.Value)
                            {
                                // Handles come from the shared counter so every new snapshot gets
                                // an id not used elsewhere in this merge pass.
                                var handle = nextNodeId.contents;
                                nextNodeId.contents = nextNodeId.contents + 1;
                                var openedSnapshot = new OpenedSnapshot(
                                    handle,
                                    createProjectInfoSDAFromSerializedSnapshot(fileEncoding, xerFilePath, serializedSnapshot),
                                    ValueOptionUtils.OfNullable(serializedSnapshot.Start),
                                    ValueOptionUtils.OfNullable(serializedSnapshot.StoredDateTime));

                                mergeBuffer.Add(openedSnapshot);
                                // New snapshots are reported as missing so their contents can be
                                // loaded later.
                                missingSnapshotIds.Add(openedSnapshot.ProjectVersionHandle);
                            }
                        }
                        idx2 = serialized.Length;
                    }
                    else if (idx2 == serialized.Length)
                    {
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
                        // Ordering is by (last write time, path) on the opened side and (accessed
                        // time, path) on the serialized side; equal means the same snapshot.
                        var comparison = compareProjectInfoWithSerializedSnapshot(openedSnapshot.ProjectInfo, serializedSnapshot);
                        if (comparison < 0)
                        {
                            mergeBuffer.Add(openedSnapshot);
                            idx1 = idx1 + 1;
                        }
                        else if (comparison == 0)
                        {
                            // Values already held on the opened snapshot win; serialized ones only
                            // fill gaps.
                            var start = openedSnapshot.Start.IsNone
                                ? ValueOptionUtils.OfNullable(serializedSnapshot.Start)
                                : openedSnapshot.Start;
                            var storedDateTime = openedSnapshot.StoredDateTime.IsNone
                                ? ValueOptionUtils.OfNullable(serializedSnapshot.StoredDateTime)
                                : openedSnapshot.StoredDateTime;
                            mergeBuffer.Add(new OpenedSnapshot(openedSnapshot.ProjectVersionHandle, openedSnapshot.ProjectInfo, start, storedDateTime));
                            // The opened snapshot keeps its handle and stays in the result even
                            // when the saved state marks it inactive; only the inactive set
                            // records that.
                            if (!serializedSnapshot.Active.Value)
                            {
                                inactiveIds.Add(openedSnapshot.ProjectVersionHandle);
                            }
                            idx1 = idx1 + 1;
                            idx2 = idx2 + 1;
                        }
                        else
                        {
                            // A serialized entry sorting before the current opened one has no
                            // opened match.
                            if (serializedSnapshot.Active.Value)
                            {
                                var handle = nextNodeId.contents;
                                nextNodeId.contents = nextNodeId.contents + 1;
                                var newSnapshot = new OpenedSnapshot(
                                    handle,
                                    createProjectInfoSDAFromSerializedSnapshot(fileEncoding, xerFilePath, serializedSnapshot),
                                    ValueOptionUtils.OfNullable(serializedSnapshot.Start),
                                    ValueOptionUtils.OfNullable(serializedSnapshot.StoredDateTime));

                                mergeBuffer.Add(newSnapshot);
                                missingSnapshotIds.Add(newSnapshot.ProjectVersionHandle);
                            }
                            idx2 = idx2 + 1;
                        }
                    }
                }

                return mergeBuffer.ToArray();
            }

            /// <summary>
            /// Rebuilds the tree, merging saved snapshots into each schedule file found in the
            /// lookup; matched entries are removed from the lookup, so whatever remains afterwards
            /// had no opened file.
            /// </summary>
            internal static IOpenedDatasetNode mergeSerializedIntoNode(OpenProjectModel projectModel, HashSet<string> serializedInactiveFolderPaths, Dictionary<string, (bool, SerializedSnapshot[])> serializedXerFilesLookup, List<int> missingSnapshotIds, Encoding fileEncoding, HashSet<int> inactiveIds, List<OpenedSnapshot> mergeBuffer, FSharpRef<int> nextNodeId, IOpenedDatasetNode node)
            {
                if (node is OpenedFolder)
                {
                    var folder = ((OpenedFolder)node);
                    if (serializedInactiveFolderPaths.Contains(folder.PathId))
                    {
                        inactiveIds.Add(folder.VersionId);
                    }
                    var childNodes = folder.ChildNodes;
                    if (childNodes == null)
                    {
                        // Parameter name "array" matches the ArgumentNullException thrown by the
                        // collection helpers.
                        throw new ArgumentNullException("array");
                    }
                    var mergedChildNodes = new IOpenedDatasetNode[childNodes.Length];
                    for (var num = 0; num < mergedChildNodes.Length; num++)
                    {
                        mergedChildNodes[num] = mergeSerializedIntoNode(projectModel, serializedInactiveFolderPaths, serializedXerFilesLookup, missingSnapshotIds, fileEncoding, inactiveIds, mergeBuffer, nextNodeId, childNodes[num]);
                    }
                    return new OpenedFolder(folder.VersionId, folder.PathId, folder.Name, mergedChildNodes);
                }
                if (node is OpenedXerFile)
                {
                    var openedXerFile = ((OpenedXerFile)node);
                    // Files with a server-side catalog entry are returned unchanged and keep their
                    // lookup entry.
                    if (projectModel.serverSideProjectInfoCatalog.ContainsKey(openedXerFile.XerFilePathVersionId))
                    {
                        return node;
                    }
                    if (serializedXerFilesLookup.TryGetValue(openedXerFile.XerFilePath, out var entry))
                    {
                        var array = entry.Item2;
                        // Removal means a file path appearing twice in the tree is merged only
                        // once.
                        serializedXerFilesLookup.Remove(openedXerFile.XerFilePath);
                        if (!entry.Item1)
                        {
                            inactiveIds.Add(openedXerFile.XerFilePathVersionId);
                        }
                        // Sorts the serialized array in place, mutating the array stored in the
                        // lookup entry, to meet mergeSnapshots' ordering precondition.
                        ArrayModule.SortInPlaceWith(FuncConvert.FromFunc<SerializedSnapshot, SerializedSnapshot, int>(compareSerializedSnapshots), array);
                        var mergedSnapshots = mergeSnapshots(missingSnapshotIds, fileEncoding, inactiveIds, mergeBuffer, nextNodeId, openedXerFile.XerFilePath, openedXerFile.ChildNodes, array);
                        return new OpenedXerFile(openedXerFile.XerFilePathVersionId, openedXerFile.XerFilePath, openedXerFile.Name, mergedSnapshots);
                    }
                    return node;
                }
                // Only folders and schedule files are expected as node kinds.
                throw new Exception("impossible");
            }


            /// <summary>
            /// Only records inactive ids and never alters the tree or the lookup, unlike
            /// mergeSerializedIntoNode.
            /// </summary>
            internal static void markInactiveNodes(HashSet<string> serializedInactiveFolderPaths, Dictionary<string, (bool, SerializedSnapshot[])> serializedXerFilesLookup, HashSet<int> inactiveIds, IOpenedDatasetNode node)
            {
                if (node is OpenedFolder)
                {
                    var folder = ((OpenedFolder)node);
                    if (serializedInactiveFolderPaths.Contains(folder.PathId))
                    {
                        inactiveIds.Add(folder.VersionId);
                    }
                    var nodeArr = folder.ChildNodes;
                    for (var num = 0; num < nodeArr.Length; num++)
                    {
                        markInactiveNodes(serializedInactiveFolderPaths, serializedXerFilesLookup, inactiveIds, nodeArr[num]);
                    }
                    return;
                }
                if (node is OpenedXerFile)
                {
                    var openedXerFile = ((OpenedXerFile)node);
                    if (serializedXerFilesLookup.TryGetValue(openedXerFile.XerFilePath, out var entry) && !entry.Item1)
                    {
                        inactiveIds.Add(openedXerFile.XerFilePathVersionId);
                    }
                    return;
                }
                throw new Exception("impossible");
            }

            /// <summary>
            /// Walks the opened tree to gather what is saved: root folders and root files by path,
            /// nested files with their active flag, and inactive nested folders. Root nodes never
            /// record an active flag.
            /// </summary>
            internal static void collectInfoAboutOpenedNodesRecursively(OpenProjectModel openProjectModel, List<string> rootFolders, List<(string, SerializedSnapshot[])> rootXerFiles, List<(string, bool?, SerializedSnapshot[])> nestedXerFiles, List<string> inactiveNestedFolders, IOpenedDatasetNode node, bool isRoot)
            {
                if (node is OpenedFolder)
                {
                    var folder = ((OpenedFolder)node);
                    // A root folder's own inactive state is not collected.
                    if (isRoot)
                    {
                        rootFolders.Add(folder.PathId);
                    }
                    else if (openProjectModel.inactiveProjectVersionIds.Contains(folder.VersionId))
                    {
                        inactiveNestedFolders.Add(folder.PathId);
                    }
                    var childNodes = folder.ChildNodes;
                    for (var num = 0; num < childNodes.Length; num++)
                    {
                        collectInfoAboutOpenedNodesRecursively(openProjectModel, rootFolders, rootXerFiles, nestedXerFiles, inactiveNestedFolders, childNodes[num], false);
                    }
                    return;
                }
                if (node is OpenedXerFile)
                {
                    var openedXerFile = ((OpenedXerFile)node);
                    var snapshots = openedXerFile.ChildNodes;
                    if (snapshots == null)
                    {
                        throw new ArgumentNullException("array");
                    }
                    var arr = new SerializedSnapshot[snapshots.Length];
                    for (var num = 0; num < arr.Length; num++)
                    {
                        var snapshot = snapshots[num];
                        // A snapshot is active unless its handle is in the model's inactive set.
                        var isActive = !openProjectModel.inactiveProjectVersionIds.Contains(snapshot.ProjectVersionHandle);
                        arr[num] = new SerializedSnapshot(
                            snapshot.ProjectInfo.XerFilePath,
                            snapshot.ProjectInfo.EncodingCodePage,
                            new DateTime?(snapshot.ProjectInfo.XerFileLastWriteTimeUtc),
                            new bool?(isActive),
                            ValueOptionUtils.ToNullable(snapshot.Start),
                            ValueOptionUtils.ToNullable(snapshot.StoredDateTime));
                    }
                    if (isRoot)
                    {
                        rootXerFiles.Add((openedXerFile.XerFilePath, arr));
                        return;
                    }
                    var isFileActive = !openProjectModel.inactiveProjectVersionIds.Contains(openedXerFile.XerFilePathVersionId);
                    nestedXerFiles.Add((openedXerFile.XerFilePath, new bool?(isFileActive), arr));
                    return;
                }
                throw new Exception("impossible");
            }
        }
    }
}
