/*
 * Supplies the ordering, equality and hashing rules for NodeStats, StoredDataset and
 * OpenProjectModel, along with a common-prefix helper and a recursive walk that tallies error
 * counts and removable node ids over a tree of folders and XER file nodes. It also holds the
 * rebuild step that applies fresh XER parse results to that tree. rebuildSubtree walks folders
 * depth first and hands each XER file node to reparseXerFileNode. That method either records a
 * file error and empties the node (its own error branch or markMissingDataDates), or converts and
 * sorts the parsed projects and merges them with the old snapshots in mergeReparsedSnapshots. None
 * of these steps edits the model. They fill caller-supplied lists (snapshots to remove, error ids
 * to clear, storage errors to add), advance the shared nextNodeId counter, and return an unchanged
 * node as the same instance, which is how a parent folder learns whether it must be rebuilt.
 */
using Da.Shared;
using Microsoft.Collections.Extensions;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;
using System.Text;

namespace Da
{
    public static partial class DatasetManagement
    {
        /// <summary>
        /// Orders NodeStats by numActiveNodesWithStorageErrors, numActiveSnapshotsWithDataErrors, snapshotsWithDuplicateDataDates, removableNodes, then nameSuggestion by ordinal comparison; compareNodeStatsWith must keep
        /// the same field order. Each (x &gt; y) - (x &lt; y) yields only -1, 0 or 1 and cannot
        /// overflow the way a subtraction could. Example: numActiveNodesWithStorageErrors 5 against 3 gives 1.
        /// </summary>
        internal static int compareNodeStats(
    NodeStats @this,
    NodeStats obj,
    Microsoft.FSharp.Core.Unit unitVar) {
            int a;
            // Only the sign of each step matters. The first field that differs decides the result,
            // and later fields are not read.
            var arg0 = @this.numActiveNodesWithStorageErrors;
            var arg1 = obj.numActiveNodesWithStorageErrors;
            a = ((arg0 > arg1) ? 1 : 0) - ((arg0 < arg1) ? 1 : 0);
            int b;
            if (a < 0)
            {
                return a;
            }
            else
            {
                if (a > 0)
                {
                    return a;
                }
                else
                {
                    var arg0_1 = @this.numActiveSnapshotsWithDataErrors;
                    var arg1_1 = obj.numActiveSnapshotsWithDataErrors;
                    b = ((arg0_1 > arg1_1) ? 1 : 0) - ((arg0_1 < arg1_1) ? 1 : 0);
                    if (b < 0)
                    {
                        return b;
                    }
                    else
                    {
                        if (b > 0)
                        {
                            return b;
                        }
                        else
                        {
                            // Each set field is compared as a whole F# set through the generic
                            // comparer. removableNodes is reached only when the two
                            // snapshotsWithDuplicateDataDates sets are equal.
                            int a_1 = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpSet<int>>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, @this.snapshotsWithDuplicateDataDates, obj.snapshotsWithDuplicateDataDates);
                            if (a_1 < 0)
                            {
                                return a_1;
                            }
                            else
                            {
                                if (a_1 > 0)
                                {
                                    return a_1;
                                }
                                else
                                {
                                    int a_2 = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpSet<int>>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, @this.removableNodes, obj.removableNodes);
                                    if (a_2 < 0)
                                    {
                                        return a_2;
                                    }
                                    else
                                    {
                                        if (a_2 > 0)
                                        {
                                            return a_2;
                                        }
                                        else
                                        {
                                            // CompareOrdinal may return any negative or positive
                                            // value, not only -1 or 1. It orders a null
                                            // nameSuggestion before any non-null one, and two
                                            // nulls compare equal.
                                            return string.CompareOrdinal(@this.nameSuggestion, obj.nameSuggestion);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same field order as compareNodeStats, but compares the sets with the comparer passed in
        /// rather than the generic comparer.
        /// </summary>
        internal static int compareNodeStatsWith(System.Collections.IComparer comp, NodeStats @this, NodeStats objTemp, global::Microsoft.FSharp.Core.Unit unitVar) {
            // For the two int fields the result matches compareNodeStats exactly; only the set
            // comparisons depend on comp.
            int a = ((@this.numActiveNodesWithStorageErrors > objTemp.numActiveNodesWithStorageErrors) ? 1 : 0) - ((@this.numActiveNodesWithStorageErrors < objTemp.numActiveNodesWithStorageErrors) ? 1 : 0);
            if (a != 0)
            {
                return a;
            }

            int b = ((@this.numActiveSnapshotsWithDataErrors > objTemp.numActiveSnapshotsWithDataErrors) ? 1 : 0) - ((@this.numActiveSnapshotsWithDataErrors < objTemp.numActiveSnapshotsWithDataErrors) ? 1 : 0);
            if (b != 0)
            {
                return b;
            }

            // comp is handed down to the set comparison, so with the generic comparer the result
            // equals compareNodeStats for the same pair.
            int c = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpSet<int>>(comp, @this.snapshotsWithDuplicateDataDates, objTemp.snapshotsWithDuplicateDataDates);
            if (c != 0)
            {
                return c;
            }

            int d = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpSet<int>>(comp, @this.removableNodes, objTemp.removableNodes);
            if (d != 0)
            {
                return d;
            }

            return string.CompareOrdinal(@this.nameSuggestion, objTemp.nameSuggestion);
        }

        /// <summary>
        /// Orders StoredDataset by encodingIdx, then name ordinally, then firstLoad and lastLoad, and leaves ties on
        /// these to compareStoredDatasetVersions.
        /// </summary>
        internal static int compareStoredDatasets(
    StoredDataset @this,
    StoredDataset obj,
    Microsoft.FSharp.Core.Unit unitVar) {
            int a;
            // encodingIdx decides first, so datasets with different encodings never interleave by
            // name. Example: encodingIdx 0 against 2 gives -1 whatever the names are.
            var arg0 = @this.encodingIdx;
            var arg1 = obj.encodingIdx;
            a = ((arg0 > arg1) ? 1 : 0) - ((arg0 < arg1) ? 1 : 0);
            int b;
            if (a < 0)
            {
                return a;
            }
            else
            {
                if (a > 0)
                {
                    return a;
                }
                else
                {
                    b = string.CompareOrdinal(@this.name, obj.name);
                    if (b < 0)
                    {
                        return b;
                    }
                    else
                    {
                        if (b > 0)
                        {
                            return b;
                        }
                        else
                        {
                            // DateTime.Compare orders by ticks alone and ignores Kind, so a local
                            // and a UTC value with the same ticks tie here.
                            int a_1 = System.DateTime.Compare(@this.firstLoad, obj.firstLoad);
                            if (a_1 < 0)
                            {
                                return a_1;
                            }
                            else
                            {
                                if (a_1 > 0)
                                {
                                    return a_1;
                                }
                                else
                                {
                                    int a_2 = System.DateTime.Compare(@this.lastLoad, obj.lastLoad);
                                    if (a_2 < 0)
                                    {
                                        return a_2;
                                    }
                                    else
                                    {
                                        if (a_2 > 0)
                                        {
                                            return a_2;
                                        }
                                        else
                                        {
                                            // Only full ties on the four leading fields reach the
                                            // version comparison; null stands for the unit
                                            // argument.
                                            return DatasetManagement.compareStoredDatasetVersions(@this, obj, null);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A positive n is returned without comparing. Otherwise this uses the same order as compareStoredDatasets,
        /// with ties going to compareStoredDatasetVersionsWith.
        /// </summary>
        internal static int compareStoredDatasetsWith(
    StoredDataset @this,
    StoredDataset objTemp,
    int n,
    global::Microsoft.FSharp.Core.Unit unitVar) {
            // n acts as an already decided result. For example, n = 1 returns 1 at once, while n =
            // 0 or any negative n is ignored and the fields are compared from scratch.
            if (n > 0)
            {
                return n;
            }
            else
            {
                int a;
                var arg0 = @this.encodingIdx;
                var arg1 = objTemp.encodingIdx;
                a = ((arg0 > arg1) ? 1 : 0) - ((arg0 < arg1) ? 1 : 0);
                int b;
                if (a < 0)
                {
                    return a;
                }
                else
                {
                    if (a > 0)
                    {
                        return a;
                    }
                    else
                    {
                        b = string.CompareOrdinal(@this.name, objTemp.name);
                        if (b < 0)
                        {
                            return b;
                        }
                        else
                        {
                            if (b > 0)
                            {
                                return b;
                            }
                            else
                            {
                                int a_1 = System.DateTime.Compare(@this.firstLoad, objTemp.firstLoad);
                                if (a_1 < 0)
                                {
                                    return a_1;
                                }
                                else
                                {
                                    if (a_1 > 0)
                                    {
                                        return a_1;
                                    }
                                    else
                                    {
                                        int a_2 = System.DateTime.Compare(@this.lastLoad, objTemp.lastLoad);
                                        if (a_2 < 0)
                                        {
                                            return a_2;
                                        }
                                        else
                                        {
                                            if (a_2 > 0)
                                            {
                                                return a_2;
                                            }
                                            else
                                            {
                                                // Ties go to the comparer-taking version comparison
                                                // rather than to compareStoredDatasetVersions.
                                                return DatasetManagement.compareStoredDatasetVersionsWith(@this, objTemp, null);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Combines the fields from migratedVersion back to id. Each step shifts the running value before
        /// mixing, so field order changes the result. Arithmetic wraps on overflow in the default
        /// unchecked context, and null strings hash as 0. Fields that equalsStoredDataset treats as equal must hash
        /// equally here.
        /// </summary>
        internal static int hashStoredDataset(global::System.Collections.IEqualityComparer comp, StoredDataset @this, global::Microsoft.FSharp.Core.Unit unitVar) {
            int num = 0;
            // Worked start: num is 0, so both shift terms are 0. With migratedVersion (1, 2, 3),
            // hashIntTriple gives 1152, and num becomes -1640531527 + 1152 = -1640530375. num >> 2
            // is an arithmetic shift, so a negative num keeps its sign in that term.
            num = -1640531527 + (hashIntTriple(@this.migratedVersion) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (hashIntTriple(@this.createdVersion) + ((num << 6) + (num >> 2)));
            // The DateTime and Guid fields go through the F# generic hasher with comp, while the
            // strings and indexes below are hashed directly.
            num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::System.DateTime>(comp, @this.lastLoad) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::System.DateTime>(comp, @this.firstLoad) + ((num << 6) + (num >> 2)));
            // A null name contributes 0 instead of calling GetHashCode, which would throw on a
            // null reference; path below is handled the same way.
            num = -1640531527 + ((@this.name != null ? @this.name.GetHashCode() : 0) + ((num << 6) + (num >> 2)));
            // The cast feeds encodingIdx in as its int value; datasetNumber below is added the
            // same way.
            num = -1640531527 + ((int)@this.encodingIdx + ((num << 6) + (num >> 2)));
            num = -1640531527 + ((@this.path != null ? @this.path.GetHashCode() : 0) + ((num << 6) + (num >> 2)));
            num = -1640531527 + ((int)@this.datasetNumber + ((num << 6) + (num >> 2)));
            num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::System.Guid>(comp, @this.id) + ((num << 6) + (num >> 2)));
            return num;
        }

        /// <summary>
        /// Folds the three items as h * 33 xor next, since (x &lt;&lt; 5) + x is 33x. Example: (1,
        /// 2, 3) gives 33 xor 2 = 35, then 1155 xor 3 = 1152. The tuple itself must be non-null,
        /// because its items are read without a check.
        /// </summary>
        private static int hashIntTriple(Tuple<int, int, int> triple)
        {
            int h = ((triple.Item1 << 5) + triple.Item1) ^ triple.Item2;
            return ((h << 5) + h) ^ triple.Item3;
        }

        /// <summary>
        /// Returns false for a null obj. migratedVersion is compared only after every other field matches.
        /// </summary>
        internal static bool equalsStoredDataset(StoredDataset @this, StoredDataset obj, Unit unitVar)
        {
            bool result;
            // The && chain stops at the first differing field. The static string.Equals treats two
            // null strings as equal, DateTime.Equals compares ticks only, and the tuples are
            // compared item by item. Together with the check below, this covers the same nine
            // fields that hashStoredDataset mixes in.
            if (obj != null && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<System.Guid>(@this.id, obj.id) && @this.datasetNumber == obj.datasetNumber && string.Equals(@this.path, obj.path) && @this.encodingIdx == obj.encodingIdx && string.Equals(@this.name, obj.name) && System.DateTime.Equals(@this.firstLoad, obj.firstLoad) && System.DateTime.Equals(@this.lastLoad, obj.lastLoad) && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::System.Tuple<int, int, int>>(@this.createdVersion, obj.createdVersion))
            {
                result = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::System.Tuple<int, int, int>>(@this.migratedVersion, obj.migratedVersion);
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Compares four structural members through comp and four encoding indexes with ==. Other
        /// fields of OpenProjectModel, such as storageErrors and dataErrors, have no effect on the
        /// result. Neither argument is null-checked, so both, and their four structural members,
        /// must be non-null.
        /// </summary>
        internal static bool equalsOpenProjectModel(OpenProjectModel @this, OpenProjectModel obj, System.Collections.IEqualityComparer comp, Unit unitVar)
        {
            return @this.unalignedActivitiesItems.Equals(obj.unalignedActivitiesItems, comp) && @this.rdaConversionItems.Equals(obj.rdaConversionItems, comp) && @this.exportXerCatalogVM.Equals(obj.exportXerCatalogVM, comp) && @this.xerCatalogEncodingIdx == obj.xerCatalogEncodingIdx && @this.scheduleMergeVM.Equals(obj.scheduleMergeVM, comp) && @this.scheduleMergeEncodingIdx == obj.scheduleMergeEncodingIdx && @this.encodingIdx == obj.encodingIdx && @this.defaultEncodingIdx == obj.defaultEncodingIdx;
        }

        /// <summary>
        /// strs must hold at least one string, since strs[0] is read before any check. Characters
        /// are compared ordinally and case-sensitively, only up to the length of the shortest
        /// string. A single-element list returns its string whole.
        /// </summary>
        internal static string longestCommonPrefix(IReadOnlyList<string> strs, Unit unitVar) {
            int minLength = strs[0].Length;
            for (int k = 1; k < strs.Count; k++)
            {
                minLength = Math.Min(minLength, strs[k].Length);
            }

            string first = strs[0];
            int index = -1;
            bool allMatch = true;
            // index marks the last position checked. Example: "flower", "flow", "flight" gives
            // minLength 4. Positions 0 and 1 match, position 2 fails on 'o' against 'i', so the
            // loop stops with index 2 and allMatch false.
            while (allMatch && index < minLength - 1)
            {
                index = index + 1;
                char c = first[index];
                for (int k = 1; k < strs.Count; k++)
                {
                    // Once allMatch is false, the && keeps it false, so later strings cannot undo
                    // a mismatch at this position.
                    allMatch = allMatch && strs[k][index] == c;
                }
            }

            // Every position matched, so the prefix spans the whole shortest length: "ab" and
            // "abc" leave index at 1 and return "ab". If some string is empty, the loop never
            // runs, index stays -1 and this returns a zero-length substring.
            if (allMatch) {
                return first.Substring(0, index + 1);
            }
            // A mismatch at index means the prefix is the characters before it: index 2 returns
            // "fl", and a mismatch at position 0 returns a zero-length prefix.
            return first.Substring(0, Math.Max(index, 0));
        }

        /// <summary>
        /// Returns whether node is removable and appends each removable id to removableNodes. Every
        /// recursive call shares the same lists, dictionary and FSharpRef counters, so the totals
        /// are complete only once the root call returns. Snapshots are reached only through their
        /// XER file, never passed as node.
        /// </summary>
        internal static bool visitNodeForStats<TStorageError, TDataError>(
    FSharpSet<int> inactiveIds,
    FSharpMap<int, TStorageError> storageErrors,
    FSharpMap<int, TDataError> dataErrors,
    MultiValueDictionary<DateTime, int> activeIdsByDataDate,
    List<string> snapshotNames,
    List<int> removableNodes,
    FSharpRef<int> numActiveSnapshots,
    FSharpRef<int> numActiveNodesWithStorageErrors,
    FSharpRef<int> numActiveSnapshotsWithDataErrors,
    bool isRoot,
    IOpenedDatasetNode node) {
            // next closes over the same accumulators, so each child visit below only supplies
            // isRoot and the child.
            Microsoft.FSharp.Core.FSharpFunc<bool, Microsoft.FSharp.Core.FSharpFunc<IOpenedDatasetNode, bool>> next = FuncConvert.FromFunc<bool, IOpenedDatasetNode, bool>((isRootNode, child) => visitNodeForStats(inactiveIds, storageErrors, dataErrors, activeIdsByDataDate, snapshotNames, removableNodes, numActiveSnapshots, numActiveNodesWithStorageErrors, numActiveSnapshotsWithDataErrors, isRootNode, child));

            bool removable;

            if (node is Da.DatasetManagement.OpenedFolder)
            {
                var folder = (Da.DatasetManagement.OpenedFolder)node;

                // An inactive node is not descended into and adds to no count. It is removable
                // only when it is the root of the walk.
                if (inactiveIds.Contains(folder.nodeId))
                {
                    removable = isRoot;
                }
                else
                if (storageErrors.ContainsKey(folder.nodeId))
                {
                    // A folder with a storage error is removable and its children are skipped, so
                    // nothing beneath it is counted.
                    numActiveNodesWithStorageErrors.contents++;

                    removable = true;
                }
                else
                {
                    // Map is lazy and Length forces it, so each child is visited exactly once
                    // here, in order. numActiveDescendants counts the children whose visit
                    // returned true.
                    var numActiveDescendants =
                        Microsoft.FSharp.Collections.SeqModule.Length(
                            Microsoft.FSharp.Collections.SeqModule.Filter(FuncConvert.FromFunc<bool, bool>(isRemovable => isRemovable),
                                Microsoft.FSharp.Collections.SeqModule.Map(next.Invoke(false), folder.children)));


                    // Negating the condition, the folder is removable when it is the root, has no
                    // children, or has two or more children that all returned true. Examples for a
                    // non-root folder: 3 removable children out of 3 gives true, 2 out of 3 gives
                    // false, and a single child gives false whatever that child returned.
                    removable = !isRoot && folder.children.Length != 0 && (folder.children.Length <= 1 || numActiveDescendants != folder.children.Length) ? false : true;
                }
            }
            else
            if (node is Da.DatasetManagement.OpenedXerFile)
            {
                var xerFile = (Da.DatasetManagement.OpenedXerFile)node;

                if (inactiveIds.Contains(xerFile.nodeId))
                {
                    removable = isRoot;
                }
                else
                if (storageErrors.ContainsKey(xerFile.nodeId))
                {
                    numActiveNodesWithStorageErrors.contents++;

                    removable = true;
                }
                else
                {
                    foreach (var snapshot in xerFile.snapshots)
                    {
                        // Inactive snapshots are skipped entirely and count toward none of the
                        // totals.
                        if (inactiveIds.Contains(snapshot.nodeId))
                        {
                        }
                        else
                        {
                            // Each active snapshot adds one name, so a repeated project name
                            // appears once per snapshot.
                            snapshotNames.Add(snapshot.projectInfo.ProjectName);

                            // activeIdsByDataDate can hold several ids under one DataDate key, so
                            // snapshots sharing a data date end up grouped under that key.
                            activeIdsByDataDate.Add(snapshot.projectInfo.DataDate, snapshot.nodeId);

                            numActiveSnapshots.contents++;

                            // A storage error takes precedence over a data error. A snapshot with
                            // both is added to removableNodes and counted once, under storage
                            // errors only.
                            if (storageErrors.ContainsKey(snapshot.nodeId))
                            {
                                removableNodes.Add(snapshot.nodeId);

                                numActiveNodesWithStorageErrors.contents++;
                            }
                            else if (dataErrors.ContainsKey(snapshot.nodeId))
                            {
                                numActiveSnapshotsWithDataErrors.contents++;
                            }
                            else
                            { }
                        }
                    }

                    // An active file is removable only at the root. Its snapshots with storage
                    // errors were already added one by one above.
                    removable = isRoot;
                }
            }
            else
            {
                // Any node type other than the two handled above throws here.
                throw new Exception("impossible");
            }

            if (removable)
            {
                // The id is added after the children were visited, so a removable folder's id
                // follows those of its removable descendants.
                removableNodes.Add(node.Id);
            }
            else
            { }

            return removable;
        }

        /// <summary>
        /// Merges the existing snapshots with the freshly read project infos.
        /// Existing snapshots without a fresh counterpart get a "snapshot not found" storage error,
        /// matched snapshots keep their id and have their errors queued for removal.
        /// </summary>
        /// <param name="errorsToRemove"></param>
        /// <param name="storageErrorsToAdd"></param>
        /// <param name="existing"></param>
        /// <param name="fresh"></param>
        /// <returns>The merged snapshot array</returns>
        internal static DatasetManagement.OpenedSnapshot[] mergeReparsedSnapshots(
    OpenProjectModel projectModel,
    List<int> errorsToRemove,
    List<Tuple<int, Tuple<string, string>>> storageErrorsToAdd,
    List<DatasetManagement.OpenedSnapshot> mergeBuffer,
    FSharpRef<int> nextNodeId,
    OpenedSnapshot[] existing,
    Types.ProjectInfoSDA[] fresh)
        {
            // mergeBuffer is scratch shared between calls. Clearing it first and copying out with
            // ToArray at the end keeps one call's snapshots out of the next call's result.
            mergeBuffer.Clear();

            int i = 0, j = 0;

            // Both inputs must be in compareProjectInfos order, because the merge advances
            // whichever side sorts first and never looks back. Example: existing A(5), C(6) and
            // fresh A, B, D with nextNodeId 10 give A(5) matched, B(10) new, C(6) not found and
            // D(11) new. That leaves nextNodeId at 12 and the result still sorted.
            while (i < existing.Length || j < fresh.Length)
            {
                if (i == existing.Length)
                {
                    // Once existing is exhausted, every remaining fresh snapshot is new. Each
                    // takes the next id and has no lastSuccessfulLoadTime or rdaConversionTime value.
                    for (int j2 = j; j2 < fresh.Length; j2++)
                    {
                        var newSnapshot = fresh[j2];

                        var newId = nextNodeId.contents;
                        nextNodeId.contents++;

                        mergeBuffer.Add(new OpenedSnapshot(
                            newId,
                            newSnapshot,
                            FSharpValueOption<DateTime>.ValueNone,
                            FSharpValueOption<DateTime>.ValueNone));
                    }

                    // Setting j ends the outer loop, since i already equals existing.Length.
                    j = fresh.Length;
                }
                else if (j == fresh.Length)
                {
                    // Existing snapshots left over after fresh runs out are kept in the result,
                    // not dropped, each with a not-found storage error.
                    for (int i2 = i; i2 < existing.Length; i2++)
                    {
                        var existingSnapshot = existing[i2];

                        mergeBuffer.Add(existingSnapshot);

                        storageErrorsToAdd.Add(Tuple.Create(existingSnapshot.nodeId, snapshotNotFoundMsgs));
                    }

                    // Setting i ends the outer loop, since j already equals fresh.Length.
                    i = existing.Length;
                }
                else
                {
                    var existingSnapshot = existing[i];
                    var newSnapshot = fresh[j];

                    // c < 0 means the existing snapshot sorts before the current fresh one and has
                    // no fresh counterpart. c > 0 means the fresh one is new.
                    int c = compareProjectInfos(existingSnapshot.projectInfo, newSnapshot);

                    if (c < 0)
                    {
                        mergeBuffer.Add(existingSnapshot);

                        storageErrorsToAdd.Add(Tuple.Create(existingSnapshot.nodeId, snapshotNotFoundMsgs));

                        i = i + 1;
                    }
                    else if (c == 0)
                    {
                        // A match keeps the old id and the lastSuccessfulLoadTime and rdaConversionTime values, but takes the
                        // freshly read project info.
                        mergeBuffer.Add(new OpenedSnapshot(
                            existingSnapshot.nodeId,
                            newSnapshot,
                            existingSnapshot.lastSuccessfulLoadTime,
                            existingSnapshot.rdaConversionTime));

                        // Only ids that actually hold an error in storageErrors or dataErrors are queued for
                        // clearing.
                        if (projectModel.storageErrors.ContainsKey(existingSnapshot.nodeId) ||
                            projectModel.dataErrors.ContainsKey(existingSnapshot.nodeId))
                        {
                            errorsToRemove.Add(existingSnapshot.nodeId);
                        }
                        else
                        { }

                        // A match advances both sides, so a second fresh entry equal to the same
                        // existing one falls to the c > 0 branch and becomes a new snapshot with a
                        // new id.
                        i = i + 1;
                        j = j + 1;
                    }
                    else
                    {
                        // nextNodeId is shared across the whole rebuild, so ids taken from it in
                        // one pass are distinct from each other.
                        var newId = nextNodeId.contents;
                        nextNodeId.contents++;

                        mergeBuffer.Add(new OpenedSnapshot(
                            newId,
                            newSnapshot,
                            FSharpValueOption<DateTime>.ValueNone,
                            FSharpValueOption<DateTime>.ValueNone));

                        j = j + 1;
                    }
                }
            }

            return mergeBuffer.ToArray();
        }

        /// <summary>
        /// Pops n entries and fills the array from the end, so it comes out in push order: pushes
        /// a, b, c with n = 3 give [a, b, c]. With n = 0 nothing is popped and an empty array is
        /// returned. The stack must hold at least n entries, or Pop throws
        /// InvalidOperationException.
        /// </summary>
        internal static IOpenedDatasetNode[] popNodes(Stack<IOpenedDatasetNode> tempNodeStack, int n) {
            IOpenedDatasetNode[] array = Microsoft.FSharp.Collections.ArrayModule.ZeroCreate<IOpenedDatasetNode>(n);
            int i = n - 1;
            int num = 0;
            if (num <= i) {
                do {
                    array[i] = tempNodeStack.Pop();
                    i--;
                }
                while (i != num - 1);
            }
            return array;
        }

        /// <summary>
        /// Discards the top n entries in the same way without building an array; n of 0 or less
        /// pops nothing.
        /// </summary>
        internal static void dropNodes(Stack<IOpenedDatasetNode> tempNodeStack, int n) {
            int num = 0;
            for (int i = n - 1; i >= num; i--) {
                tempNodeStack.Pop();
            }
        }

        /// <summary>
        /// Empties a file node whose parsed projects lack data dates. One storage error describing
        /// every undated project is attached to the file, and every snapshot of the file is queued
        /// for removal.
        /// </summary>
        internal static IOpenedDatasetNode markMissingDataDates(
    List<int> snapshotsToRemove,
    List<Tuple<int, Tuple<string, string>>> storageErrorsToAdd,
    IOpenedDatasetNode node,
    OpenedXerFile xerFile,
    Drarotro.XerFileProjects fileProjects,
    Drarotro.ProjectInfo[] projectInfosMissingDataDates,
    global::Microsoft.FSharp.Core.Unit unitVar
) {
            string errorTitle;
            string errorMessage;

            // The wording is picked from the count of normalProjects, while the list shows only
            // the undated ones. A file with 3 projects of which 1 is undated gets the plural
            // wording with a single bullet.
            if (fileProjects.normalProjects.Length == 1)
            {
                var X = new StringBuilder().Append("The following schedule ([Project ID] Project Name) is missing a data date:");
                for (int i = 0; i < projectInfosMissingDataDates.Length; i++)
                {
                    var Y = projectInfosMissingDataDates[i];

                    // Each undated project goes on its own line as a bullet, with its ID in
                    // brackets followed by its name.
                    X.AppendLine().Append("• ").Append("[").Append(Y.ProjectId).Append("] ").Append(Y.ProjectName);
                }
                errorTitle = "The schedule is missing a data date";
                errorMessage = X.ToString();
            }
            else
            {
                var X = new StringBuilder().Append("The following schedules (Project ID / Project Name) are missing data dates:");
                for (int i = 0; i < projectInfosMissingDataDates.Length; i++)
                {
                    var Y = projectInfosMissingDataDates[i];

                    X.AppendLine().Append("• ").Append("[").Append(Y.ProjectId).Append("] ").Append(Y.ProjectName);
                }
                errorTitle = "One or more schedules are missing data dates";
                errorMessage = X.ToString();
            }

            Tuple<string, string> tuple = Tuple.Create(errorTitle, errorMessage);

            // The error is keyed by the file's id, not by any snapshot's.
            storageErrorsToAdd.Add(Tuple.Create(xerFile.nodeId, tuple));

            // Every snapshot is queued, including those whose projects do have a data date.
            foreach (var snapshot in xerFile.snapshots)
            {
                snapshotsToRemove.Add(snapshot.nodeId);
            }

            // Returning node itself when there are no snapshots lets rebuildSubtree see the node
            // as unchanged; otherwise a copy with an empty snapshot array replaces it.
            return xerFile.snapshots.Length != 0 ? new DatasetManagement.OpenedXerFile(xerFile.nodeId, xerFile.path, xerFile.displayPath, Array.Empty<DatasetManagement.OpenedSnapshot>()) : node;
        }

        /// <summary>
        /// Rebuilds one XER file node from its entry in parseResults, which is keyed by file node
        /// id. node must be an OpenedXerFile, since it is cast without a type check.
        /// </summary>
        internal static IOpenedDatasetNode reparseXerFileNode(
    OpenProjectModel projectModel,
    Dictionary<int, FSharpResult<Drarotro.XerFileProjects, Drarotro.XerParser.ParseProjectInfosError>> parseResults,
    List<int> snapshotsToRemove,
    List<int> errorsToRemove,
    List<Tuple<int, Tuple<string, string>>> storageErrorsToAdd,
    List<DatasetManagement.OpenedSnapshot> mergeBuffer,
    IOpenedDatasetNode node,
    FSharpRef<int> nextNodeId,
    Unit unitVar) {
            var xerFile = (Da.DatasetManagement.OpenedXerFile)node;

            var matchValue = UtilFs.General.TryGetValueFast<int, FSharpResult<Drarotro.XerFileProjects, Drarotro.XerParser.ParseProjectInfosError>>(parseResults,
              xerFile.nodeId);

            // No parse result for this file, so the same instance goes back and the parent folder
            // is not rebuilt on its account.
            if (matchValue.IsNone)
            {
                return node;
            }
            else
            {
                if (!matchValue.Value.IsOk)
                {
                    var error = matchValue.Value.ErrorValue;

                    string errorTitle;
                    string errorMessage;

                    // Unknown errors get the unreadable-file title, and any other error is cast to
                    // FileNotFound. Either way the message is the carried exception's Message.
                    if (error is Drarotro.XerParser.ParseProjectInfosError.Unknown unknown)
                    {
                        var exception1 = unknown.Item;
                        errorTitle = "Couldn't read file";
                        errorMessage = exception1.Message;
                    }
                    else
                    {
                        var fileNotFound = (Drarotro.XerParser.ParseProjectInfosError.FileNotFound)error;
                        var exception0 = fileNotFound.Item;
                        errorTitle = "File not found";
                        errorMessage = exception0.Message;
                    }

                    Tuple<string, string> errorTuple = Tuple.Create(errorTitle, errorMessage);

                    storageErrorsToAdd.Add(Tuple.Create(xerFile.nodeId, errorTuple));

                    // As with missing data dates, a failed parse queues every snapshot for removal
                    // and leaves the file node with none.
                    foreach (var snapshot in xerFile.snapshots)
                    {
                        snapshotsToRemove.Add(snapshot.nodeId);
                    }

                    return xerFile.snapshots.Length != 0 ? new DatasetManagement.OpenedXerFile(xerFile.nodeId, xerFile.path, xerFile.displayPath, Array.Empty<DatasetManagement.OpenedSnapshot>()) : node;
                }
                else
                {
                    var fileProjects = matchValue.Value.ResultValue;

                    // choosev keeps the projects whose DataDate is None.
                    var projectInfosMissingDataDates = UtilFs.Collections.Array.choosev<Drarotro.ProjectInfo, Drarotro.ProjectInfo>(FuncConvert.FromFunc<Drarotro.ProjectInfo, FSharpValueOption<Drarotro.ProjectInfo>>(p => p.DataDate.IsNone ? FSharpValueOption<Drarotro.ProjectInfo>.NewValueSome(p) : FSharpValueOption<Drarotro.ProjectInfo>.ValueNone), fileProjects.normalProjects);

                    // A single undated project rejects the whole file: no snapshot is merged and
                    // all are queued for removal.
                    if (projectInfosMissingDataDates.Length > 0)
                    {
                        return DatasetManagement.markMissingDataDates(snapshotsToRemove, storageErrorsToAdd, node, xerFile, fileProjects, projectInfosMissingDataDates, null);
                    }
                    else
                    {
                        var projectInfos = fileProjects.normalProjects;

                        // Every project is converted with the encoding at the model's encodingIdx
                        // in Types.encodings, so encodingIdx must be a valid index there.
                        Types.ProjectInfoSDA[] array = Array.ConvertAll(
                            projectInfos,
                            p => withFileEncoding(Types.encodings[projectModel.encodingIdx].encoding, Helpers.convertToProjectInfoSDA(fileProjects, p)));

                        // Clearing is queued only when the file currently has a storage or data
                        // error in the model.
                        if (projectModel.storageErrors.ContainsKey(xerFile.nodeId) ||
                            projectModel.dataErrors.ContainsKey(xerFile.nodeId))
                        {
                            // The file's own error is queued before mergeReparsedSnapshots queues its snapshots'
                            // errors.
                            errorsToRemove.Add(xerFile.nodeId);
                        }
                        else
                        { }

                        // mergeReparsedSnapshots requires fresh to be sorted. This sort must order project infos the
                        // same way compareProjectInfos does, or matches are missed.
                        Microsoft.FSharp.Collections.ArrayModule.SortInPlaceWith<Types.ProjectInfoSDA>(FuncConvert.FromFunc<Types.ProjectInfoSDA, Types.ProjectInfoSDA, int>(compareProjectInfos), array);

                        // A successful parse always yields a new OpenedXerFile, so the parent
                        // folder is rebuilt even when the merged snapshots equal the old ones.
                        return new DatasetManagement.OpenedXerFile(
                            xerFile.nodeId,
                            xerFile.path,
                            xerFile.displayPath,
                            mergeReparsedSnapshots(projectModel, errorsToRemove, storageErrorsToAdd, mergeBuffer, nextNodeId, xerFile.snapshots, array));
                    }
                }
            }
        }

        /// <summary>
        /// Returns node itself when nothing beneath it changed, so untouched subtrees are shared
        /// between the old and new tree. tempNodeStack holds the rebuilt children of each folder
        /// still in progress, each folder's entries stacked above its parent's.
        /// </summary>
        internal static IOpenedDatasetNode rebuildSubtree(
    OpenProjectModel projectModel,
    Dictionary<int, FSharpResult<Drarotro.XerFileProjects, Drarotro.XerParser.ParseProjectInfosError>> parseResults,
    List<int> snapshotsToRemove,
    List<int> errorsToRemove,
    List<Tuple<int, Tuple<string, string>>> storageErrorsToAdd,
    List<DatasetManagement.OpenedSnapshot> mergeBuffer,
    Stack<IOpenedDatasetNode> tempNodeStack,
    FSharpRef<int> nextNodeId,
    IOpenedDatasetNode node
) {
            if (node is Da.DatasetManagement.OpenedFolder)
            {
                var folder = (Da.DatasetManagement.OpenedFolder)node;

                // flag records whether any child came back as a different object than the one
                // passed in.
                bool flag = false;

                // Every child pushes exactly one node, and nested calls pop everything they push
                // before returning. So after the loop, the top folder.children.Length entries are this
                // folder's new children, in order.
                foreach (var n in folder.children)
                {
                    var newN = rebuildSubtree(projectModel, parseResults, snapshotsToRemove, errorsToRemove, storageErrorsToAdd, mergeBuffer, tempNodeStack, nextNodeId, n);

                    tempNodeStack.Push(newN);

                    // Once flag is true, the || skips isSameObject, but every child is still
                    // rebuilt and pushed.
                    flag = flag || !global::Microsoft.FSharp.Core.FSharpFunc<IOpenedDatasetNode, IOpenedDatasetNode>.InvokeFast(UtilFs.General.isSameObject<IOpenedDatasetNode>(), n, newN);
                }

                if (flag)
                {
                    // Example: for children x1 and x2 where only x2 is reparsed, x1 and x2' are
                    // pushed, and popNodes(2) returns [x1, x2'] in the original order.
                    return new DatasetManagement.OpenedFolder(folder.nodeId, folder.normalizedPath, folder.displayPath, popNodes(tempNodeStack, folder.children.Length));
                }

                // The pushed children are the old ones, so they are popped and discarded to leave
                // the stack as it was found.
                dropNodes(tempNodeStack, folder.children.Length);
                return node;
            }
            else
            if (node is Da.DatasetManagement.OpenedXerFile)
            {
                // File nodes are not recursed into further; their snapshots are rebuilt inside
                // reparseXerFileNode.
                return reparseXerFileNode(projectModel, parseResults, snapshotsToRemove, errorsToRemove, storageErrorsToAdd, mergeBuffer, node, nextNodeId, null);
            }
            else
            {
                throw new Exception("impossible");
            }
        }

        /// <summary>
        /// Shows a modal file picker limited to .xer files, with multiple selection allowed.
        /// Returns Some with the chosen paths, or null, which is None for an F# option, when no
        /// choice was made.
        /// </summary>
        internal static Microsoft.FSharp.Core.FSharpOption<string[]> showOpenXerFileDialog(Microsoft.FSharp.Core.Unit unitVar0) {
            var dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Multiselect = true;
            dialog.DefaultExt = ".xer";
            dialog.Filter = "XER files|*.xer";

            bool? res = dialog.ShowDialog();

            // ShowDialog returns a nullable bool; only an explicit true with at least one path
            // counts as a choice.
            if (res == true && dialog.FileNames.Length > 0) {
                return Microsoft.FSharp.Core.FSharpOption<string[]>.Some(dialog.FileNames);
            }
            return null;
        }
    }
}
