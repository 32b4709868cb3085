/*
 * Keeps an immutable tree of opened dataset nodes, where folders hold folders and XER files and
 * XER files hold snapshots. Paths are split by the separator positions that fillSepIndices
 * records. The add functions then walk down matching folders one separator at a time and rebuild
 * only the folders on the changed branch. New ids come from the shared nextNodeId counter, and the
 * id of the added or found node goes back through a ref cell. Recursive walkers switch on the node
 * type to collect ids, paths and snapshots or to rewrite snapshot timestamps, and a final update
 * handler applies the result of the load dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Controls;
using Da.Shared;
using Elmish;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using static Da.ScheduleCaching;

using DatasetCmd = Microsoft.FSharp.Collections.FSharpList<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<Da.DatasetManagement.Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>;

namespace Da;

public static partial class DatasetManagement
{
    /// <summary>
    /// Clears the buffer and records startSepIdx plus the index of every later separator. For
    /// example, separators at 2, 4 and 6 in a path of length 7 give 2, 4, 6, and with
    /// ignoreTrailingSep the result is 2, 4. The insert functions rely on the buffer holding no
    /// trailing separator.
    /// </summary>
    internal static void fillSepIndices(
        List<int> sepIndicesBuffer, string path, int startSepIdx, bool ignoreTrailingSep)
    {
        sepIndicesBuffer.Clear();

        // startSepIdx is added without being checked against pathSepChars. IndexOfAny returns -1
        // once no separator remains after sepIdx, and that ends the loop.
        for (var sepIdx = startSepIdx; sepIdx >= 0; sepIdx = path.IndexOfAny(pathSepChars, sepIdx + 1))
            sepIndicesBuffer.Add(sepIdx);

        if (ignoreTrailingSep && sepIndicesBuffer[sepIndicesBuffer.Count - 1] == path.Length - 1)
            sepIndicesBuffer.RemoveAt(sepIndicesBuffer.Count - 1);
    }

    /// <summary>
    /// Wraps wrapInFolders as a curried F# function that captures nextNodeId and path. F# callers
    /// then supply only the separator indices, the starting separator number and the node.
    /// </summary>
    internal static FSharpFunc<IReadOnlyCollection<int>, FSharpFunc<int, FSharpFunc<IOpenedDatasetNode, IOpenedDatasetNode>>>
        wrapInFoldersFor(FSharpRef<int> nextNodeId, string path) =>
        FuncConvert.FromFunc<IReadOnlyCollection<int>, int, IOpenedDatasetNode, IOpenedDatasetNode>(
            (sepIndices, startSepNum, node) => wrapInFolders(nextNodeId, path, sepIndices, startSepNum, node));

    /// <summary>
    /// Text between separators startSepNum and startSepNum+1 names the next folder level, and text
    /// after the last separator is the file name. For "r\a\b.xer" with sepIndices [1,3]: at
    /// startSepNum 0 the folder "a" is sliced from 2 with length 1, and at startSepNum 1 the file
    /// name "b.xer" remains.
    /// </summary>
    internal static OpenedFolder addXerFileToFolder(
        FSharpRef<int> nextNodeId, FSharpRef<int> fileNodeId, OpenedFolder folder,
        string path, IReadOnlyList<int> sepIndices, int startSepNum)
    {
        if (startSepNum < sepIndices.Count - 1)
        {
            var start = sepIndices[startSepNum] + 1;
            var folderName = path.AsSpan().Slice(start, sepIndices[startSepNum + 1] - start);
            var existingIndex = tryFindIndexOfFolderWithDisplayPath(folderName, folder.children);

            if (existingIndex is not null)
            {
                var index = existingIndex.Value;
                // The cast assumes the match returned by the folder search is an OpenedFolder.
                var subfolder = (OpenedFolder)folder.children[index];
                var updatedSubfolder = addXerFileToFolder(
                    nextNodeId, fileNodeId, subfolder, path, sepIndices, startSepNum + 1);

                // If the recursion handed back the same instance, nothing below changed. Returning
                // this folder unchanged keeps reference identity all the way up, so callers can
                // detect a no-op with a reference comparison.
                if (FSharpFunc<OpenedFolder, OpenedFolder>.InvokeFast(
                        UtilFs.General.isSameObject<OpenedFolder>(), subfolder, updatedSubfolder))
                    return folder;

                // The array is copied rather than edited in place, so the previous tree, which
                // still shares the old array, stays unchanged.
                var children = ArrayModule.Copy(folder.children);
                children[index] = updatedSubfolder;
                return new OpenedFolder(folder.nodeId, folder.normalizedPath, folder.displayPath, children);
            }

            // No folder at this level matches, so the file node is created from the text after the
            // last separator. It is passed through wrapInFolders from startSepNum, and the result
            // is inserted as a single new child.
            var newXerFile = createXerFileNode(
                nextNodeId, path, path.Substring(sepIndices[sepIndices.Count - 1] + 1));
            // The new file's id is reported before wrapping, because the caller needs the file's
            // id, not the id of any wrapper.
            fileNodeId.Value = newXerFile.nodeId;
            var wrapped = wrapInFolders(nextNodeId, path, sepIndices, startSepNum, newXerFile);

            return new OpenedFolder(
                folder.nodeId, folder.normalizedPath, folder.displayPath,
                insertIntoOrderedArray(compareOpenedDatasetNodes, wrapped, folder.children));
        }

        // This is the last level: everything after the separator, to the end of the path, is the
        // file name.
        var fileName = path.AsSpan().Slice(sepIndices[startSepNum] + 1);
        var existingXerFile = tryPickXerFileWithDisplayPath(fileName, folder.children);

        // The file is already present, so its existing id is reported. The same folder instance is
        // returned, which the isSameObject check in the caller depends on.
        if (existingXerFile is not null)
        {
            fileNodeId.Value = existingXerFile.nodeId;
            return folder;
        }

        var xerFile = createXerFileNode(nextNodeId, path, fileName.ToString());
        fileNodeId.Value = xerFile.nodeId;

        // insertIntoOrderedArray with compareOpenedDatasetNodes keeps the children in display order. A plain
        // append would break that ordering.
        return new OpenedFolder(
            folder.nodeId, folder.normalizedPath, folder.displayPath,
            insertIntoOrderedArray<IOpenedDatasetNode>(compareOpenedDatasetNodes, xerFile, folder.children));
    }

    /// <summary>
    /// Returns a function object that takes the root node array and yields a pair of an int and a
    /// new root array. It shares the caller's separator buffer and id counter.
    /// </summary>
    internal static FSharpFunc<IOpenedDatasetNode[], Tuple<int, IOpenedDatasetNode[]>> addXerFileToNodes(
        List<int> sepIndicesBuffer, FSharpRef<int> nextNodeId, string path) =>
        new AddXerFileToRootNodes(sepIndicesBuffer, nextNodeId, path);

    /// <summary>
    /// normalizedPath must end with a separator, and sepIndices must exclude it. For "r\a\b\"
    /// (length 6) the indices are [1,3]. At startSepNum 0 this finds folder "a", and at startSepNum
    /// 1 the last branch slices from 4 with length 6-4-1 = 1, giving "b".
    /// </summary>
    internal static OpenedFolder addFolderToFolder(
        FSharpRef<int> nextNodeId, FSharpRef<int> folderNodeId, OpenedFolder folder,
        string normalizedPath, IReadOnlyList<int> sepIndices, int startSepNum)
    {
        if (startSepNum < sepIndices.Count - 1)
        {
            var start = sepIndices[startSepNum] + 1;
            var folderName = normalizedPath.AsSpan().Slice(start, sepIndices[startSepNum + 1] - start);
            // Folder names are matched against display paths, exactly as in the file insertion.
            var existingIndex = tryFindIndexOfFolderWithDisplayPath(folderName, folder.children);

            if (existingIndex is not null)
            {
                var index = existingIndex.Value;
                var subfolder = (OpenedFolder)folder.children[index];
                var updatedSubfolder = addFolderToFolder(
                    nextNodeId, folderNodeId, subfolder, normalizedPath, sepIndices, startSepNum + 1);

                // The same identity short-circuit as for files: an unchanged subfolder leaves this
                // folder and every ancestor untouched.
                if (FSharpFunc<OpenedFolder, OpenedFolder>.InvokeFast(
                        UtilFs.General.isSameObject<OpenedFolder>(), subfolder, updatedSubfolder))
                    return folder;

                var children = ArrayModule.Copy(folder.children);
                children[index] = updatedSubfolder;
                return new OpenedFolder(folder.nodeId, folder.normalizedPath, folder.displayPath, children);
            }

            // The new folder's display name runs from just after the last separator to the end of
            // normalizedPath, without the separator that ends it (as below).
            var lastSepIdx = sepIndices[sepIndices.Count - 1];
            // Each id is taken by reading the shared counter and then incrementing it, so every
            // node created during one insertion gets a distinct id.
            var newNodeId = nextNodeId.Value;
            nextNodeId.Value = nextNodeId.Value + 1;
            var newFolder = new OpenedFolder(
                newNodeId, normalizedPath,
                normalizedPath.Substring(lastSepIdx + 1, normalizedPath.Length - lastSepIdx - 2),
                Array.Empty<IOpenedDatasetNode>());
            folderNodeId.Value = newFolder.nodeId;
            var wrapped = wrapInFolders(nextNodeId, normalizedPath, sepIndices, startSepNum, newFolder);

            return new OpenedFolder(
                folder.nodeId, folder.normalizedPath, folder.displayPath,
                insertIntoOrderedArray(compareOpenedDatasetNodes, wrapped, folder.children));
        }

        var nameStart = sepIndices[startSepNum] + 1;
        // The final -1 drops the trailing separator that normalizedPath always carries.
        var name = normalizedPath.AsSpan().Slice(nameStart, normalizedPath.Length - nameStart - 1);

        // Like the file branch, an existing folder changes nothing and reports its own id.
        var existingFolder = tryPickFolderWithDisplayPath(name, folder.children);
        if (existingFolder is not null)
        {
            folderNodeId.Value = existingFolder.nodeId;
            return folder;
        }

        // A new folder starts with no children, and the ordered insert places it among its
        // siblings.
        var nodeId = nextNodeId.Value;
        nextNodeId.Value = nextNodeId.Value + 1;
        var addedFolder = new OpenedFolder(nodeId, normalizedPath, name.ToString(), Array.Empty<IOpenedDatasetNode>());
        folderNodeId.Value = addedFolder.nodeId;

        return new OpenedFolder(
            folder.nodeId, folder.normalizedPath, folder.displayPath,
            insertIntoOrderedArray<IOpenedDatasetNode>(compareOpenedDatasetNodes, addedFolder, folder.children));
    }

    /// <summary>
    /// Like addXerFileToNodes, but the function object also receives the movedNodeIds set.
    /// </summary>
    internal static FSharpFunc<IOpenedDatasetNode[], Tuple<int, IOpenedDatasetNode[]>> addFolderToNodes(
        HashSet<int> movedNodeIds, List<int> sepIndicesBuffer, FSharpRef<int> nextNodeId, string path) =>
        new AddFolderToRootNodes(movedNodeIds, sepIndicesBuffer, nextNodeId, path);

    /// <summary>
    /// Runs getFiles on the thread pool so that the directory listing does not block the calling
    /// thread.
    /// </summary>
    internal static Task<string[]> getFilesAsync(string path) =>
        Task.Run(() => getFiles(path));

    /// <summary>
    /// Adds the node's own id, every descendant folder and file id, and every snapshot id beneath
    /// it. The set removes duplicates.
    /// </summary>
    internal static void collectNodeIds(HashSet<int> removedIds, IOpenedDatasetNode node)
    {
        switch (node)
        {
            case OpenedFolder folder:
                removedIds.Add(folder.nodeId);
                foreach (var child in folder.children)
                    collectNodeIds(removedIds, child);
                return;
            case OpenedXerFile xerFile:
                removedIds.Add(xerFile.nodeId);
                foreach (var snapshot in xerFile.snapshots)
                    removedIds.Add(snapshot.nodeId);
                return;
            // Only folders and XER files are handled, and any other node type throws. The walkers
            // below use the same rule.
            default:
                throw new Exception("impossible");
        }
    }

    /// <summary>
    /// Gathers snapshot ids only. Folder and file ids are not added.
    /// </summary>
    internal static void collectSnapshotNodeIds(List<int> snapshots, IOpenedDatasetNode node)
    {
        switch (node)
        {
            case OpenedFolder folder:
                foreach (var child in folder.children)
                    collectSnapshotNodeIds(snapshots, child);
                return;
            case OpenedXerFile xerFile:
                foreach (var snapshot in xerFile.snapshots)
                    snapshots.Add(snapshot.nodeId);
                return;
            default:
                throw new Exception("impossible");
        }
    }

    /// <summary>
    /// Records an (id, path) pair for every XER file in the subtree, in child order.
    /// </summary>
    internal static void collectXersToRefresh(List<Tuple<int, string>> xersToRefresh, IOpenedDatasetNode node)
    {
        switch (node)
        {
            case OpenedFolder folder:
                foreach (var child in folder.children)
                    collectXersToRefresh(xersToRefresh, child);
                return;
            case OpenedXerFile xerFile:
                xersToRefresh.Add(new Tuple<int, string>(xerFile.nodeId, xerFile.path));
                return;
            default:
                throw new Exception("impossible");
        }
    }

    /// <summary>
    /// Inactive nodes hide what is beneath them: an inactive folder skips its whole subtree, and an
    /// inactive file skips all its snapshots. An inactive snapshot is skipped alone. The final flag
    /// records whether rdaConversionTime has a value.
    /// </summary>
    internal static void collectSnapshotsToLoad(
        OpenProjectModel projectModel, List<SnapshotToLoad> output, IOpenedDatasetNode node)
    {
        switch (node)
        {
            case OpenedFolder folder:
                if (projectModel.inactiveNodes.Contains(folder.nodeId))
                    return;
                foreach (var child in folder.children)
                    collectSnapshotsToLoad(projectModel, output, child);
                return;
            case OpenedXerFile xerFile:
                if (projectModel.inactiveNodes.Contains(xerFile.nodeId))
                    return;
                foreach (var snapshot in xerFile.snapshots)
                {
                    if (projectModel.inactiveNodes.Contains(snapshot.nodeId))
                        continue;
                    output.Add(new SnapshotToLoad(
                        xerFile.nodeId, snapshot.nodeId, snapshot.projectInfo, snapshot.rdaConversionTime.IsSome));
                }
                return;
            default:
                throw new Exception("impossible");
        }
    }

    /// <summary>
    /// Uses the same inactive-node pruning as collectSnapshotsToLoad, but records file paths
    /// instead of snapshots.
    /// </summary>
    internal static void collectXerPathsToLoad(
        OpenProjectModel projectModel, List<string> output, IOpenedDatasetNode node)
    {
        switch (node)
        {
            case OpenedFolder folder:
                if (projectModel.inactiveNodes.Contains(folder.nodeId))
                    return;
                foreach (var child in folder.children)
                    collectXerPathsToLoad(projectModel, output, child);
                return;
            case OpenedXerFile xerFile:
                if (projectModel.inactiveNodes.Contains(xerFile.nodeId))
                    return;
                output.Add(xerFile.path);
                return;
            default:
                throw new Exception("impossible");
        }
    }

    /// <summary>
    /// Sets rdaConversionTime, which may be none, on each snapshot whose id is in the set. Every
    /// folder is rebuilt, but a file with no targeted snapshot is returned as the same instance.
    /// </summary>
    internal static IOpenedDatasetNode withRdaConversionTime(
        HashSet<int> snapshotNodeIds, FSharpValueOption<DateTime> rdaConversionTime, IOpenedDatasetNode node)
    {
        switch (node)
        {
            case OpenedFolder folder:
                return new OpenedFolder(
                    folder.nodeId, folder.normalizedPath, folder.displayPath,
                    Array.ConvertAll(folder.children,
                        child => withRdaConversionTime(snapshotNodeIds, rdaConversionTime, child)));
            case OpenedXerFile xerFile:
                // Skips the rebuild when no snapshot of this file is targeted.
                if (!xerFile.snapshots.Any(snapshot => snapshotNodeIds.Contains(snapshot.nodeId)))
                    return xerFile;
                return new OpenedXerFile(
                    xerFile.nodeId, xerFile.path, xerFile.displayPath,
                    Array.ConvertAll(xerFile.snapshots,
                        snapshot => snapshotNodeIds.Contains(snapshot.nodeId)
                            ? new OpenedSnapshot(
                                snapshot.nodeId, snapshot.projectInfo, snapshot.lastSuccessfulLoadTime, rdaConversionTime)
                            : snapshot));
            default:
                throw new Exception("impossible");
        }
    }

    /// <summary>
    /// Mirrors withRdaConversionTime but replaces lastSuccessfulLoadTime, and keeps each snapshot's
    /// rdaConversionTime.
    /// </summary>
    internal static IOpenedDatasetNode withLastSuccessfulLoadTime(
        HashSet<int> snapshotNodeIds, FSharpValueOption<DateTime> lastSuccessfulLoadTime, IOpenedDatasetNode node)
    {
        switch (node)
        {
            case OpenedFolder folder:
                return new OpenedFolder(
                    folder.nodeId, folder.normalizedPath, folder.displayPath,
                    Array.ConvertAll(folder.children,
                        child => withLastSuccessfulLoadTime(snapshotNodeIds, lastSuccessfulLoadTime, child)));
            case OpenedXerFile xerFile:
                if (!xerFile.snapshots.Any(snapshot => snapshotNodeIds.Contains(snapshot.nodeId)))
                    return xerFile;
                return new OpenedXerFile(
                    xerFile.nodeId, xerFile.path, xerFile.displayPath,
                    Array.ConvertAll(xerFile.snapshots,
                        snapshot => snapshotNodeIds.Contains(snapshot.nodeId)
                            ? new OpenedSnapshot(
                                snapshot.nodeId, snapshot.projectInfo, lastSuccessfulLoadTime, snapshot.rdaConversionTime)
                            : snapshot));
            default:
                throw new Exception("impossible");
        }
    }

    /// <summary>
    /// Collects every snapshot in the subtree whose lastSuccessfulLoadTime has no value.
    /// </summary>
    internal static void collectNeverLoadedSnapshots(List<OpenedSnapshot> output, IOpenedDatasetNode node)
    {
        switch (node)
        {
            case OpenedFolder folder:
                foreach (var child in folder.children)
                    collectNeverLoadedSnapshots(output, child);
                return;
            case OpenedXerFile xerFile:
                foreach (var snapshot in xerFile.snapshots)
                {
                    if (snapshot.lastSuccessfulLoadTime.IsNone)
                        output.Add(snapshot);
                }
                return;
            default:
                throw new Exception("impossible");
        }
    }

    /// <summary>
    /// Applies the dialog result. A missing Item leaves the model as it is and issues no command.
    /// </summary>
    internal static Tuple<OpenProjectModel, DatasetCmd> updateOnLoadDialogCompletedOrCanceled(
        Msg msg, OpenProjectModel model)
    {
        var completed = (Msg.LoadDialogCompletedOrCanceled)msg;

        // Item is an F# option, and null here is its None case.
        if (completed.Item is null)
            return new Tuple<OpenProjectModel, DatasetCmd>(model, DatasetCmd.Empty);

        var dialogModel = completed.Item.Value;
        // Feeds the stored datasets into the list box controller through toSuperListBoxItem,
        // before either return path below.
        dialogModel.storedDatasetsListBoxController.AddRange(dialogModel.storedDatasets.Select(toSuperListBoxItem));

        // With no processingMessage, the dialog's model is used as it is.
        if (dialogModel.processingMessage is null)
            return new Tuple<OpenProjectModel, DatasetCmd>(dialogModel, DatasetCmd.Empty);

        // Copies dialogModel with all values kept, except three positional arguments, which are
        // reset to false, false and null.
        var closedDialogModel = new OpenProjectModel(
            dialogModel.database,
            dialogModel.rootNodes,
            dialogModel.inactiveNodes,
            dialogModel.nextNodeId,
            dialogModel.alignActivities,
            dialogModel.storageErrors,
            dialogModel.dataErrors,
            dialogModel.hasNameBeenEdited,
            dialogModel.analysisSetName,
            false,
            false,
            null,
            dialogModel.nodeStats,
            dialogModel.storedDatasets,
            dialogModel.selectedStoredDatasetIdx,
            dialogModel.storedDatasetsListBoxController,
            dialogModel.storedDatasetsSearchProvider,
            dialogModel.loadedDataset,
            dialogModel.unalignedActivitiesItems,
            dialogModel.rdaConversionItems,
            dialogModel.exportXerCatalogVM,
            dialogModel.xerCatalogEncodingIdx,
            dialogModel.scheduleMergeVM,
            dialogModel.scheduleMergeEncodingIdx,
            dialogModel.encodingIdx,
            dialogModel.defaultEncodingIdx);

        // A requested quick load dispatches Msg.LoadDataset right away. Otherwise no command
        // follows.
        var commands = dialogModel.isQuickLoadRequested
            ? Cmd.OfFunc.result(Msg.LoadDataset)
            : DatasetCmd.Empty;

        return new Tuple<OpenProjectModel, DatasetCmd>(closedDialogModel, commands);
    }
}
