using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Da.Shared;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Da;

public static partial class DatasetManagement
{
    /// <summary>A copy of the array without the element at idx.</summary>
    internal static T[] removeAt<T>(int idx, T[] array)
    {
        var result = new T[array.Length - 1];
        Array.Copy(array, 0, result, 0, idx);
        Array.Copy(array, idx + 1, result, idx, array.Length - idx - 1);
        return result;
    }

    /// <summary>
    /// Takes the node, file or snapshot with the id out of the subtree under node, adding the ids
    /// of everything removed to removedIds; ValueNone when node itself goes.
    /// </summary>
	internal static FSharpValueOption<IOpenedDatasetNode> removeFromTree(int id, HashSet<int> removedIds, IOpenedDatasetNode node)
	{
		if (node is OpenedFolder folder)
		{
			if (folder.nodeId == id)
			{
				collectNodeIds(removedIds, node);
				return FSharpValueOption<IOpenedDatasetNode>.ValueNone;
			}
			var children = UtilFs.Collections.Array.choosev(FuncConvert.FromFunc<IOpenedDatasetNode, FSharpValueOption<IOpenedDatasetNode>>(child => removeFromTree(id, removedIds, child)), folder.children);
			// A folder left with no children is dropped too, and its id is recorded as removed, so
			// removal can empty whole ancestor chains.
			if (children.Length == 0)
			{
				removedIds.Add(folder.nodeId);
				return FSharpValueOption<IOpenedDatasetNode>.ValueNone;
			}
			return FSharpValueOption<IOpenedDatasetNode>.NewValueSome(new OpenedFolder(folder.nodeId, folder.normalizedPath, folder.displayPath, children));
		}
		if (node is OpenedXerFile xerFile)
		{
			if (xerFile.nodeId == id)
			{
				collectNodeIds(removedIds, node);
				return FSharpValueOption<IOpenedDatasetNode>.ValueNone;
			}
			// An id that is not a node may be a snapshot of this file; only that snapshot is
			// removed and the file stays.
			var snapshotIndex = System.Array.FindIndex(xerFile.snapshots, snap => snap.nodeId == id);
			if (snapshotIndex >= 0)
			{
				removedIds.Add(id);
				return FSharpValueOption<IOpenedDatasetNode>.NewValueSome(new OpenedXerFile(xerFile.nodeId, xerFile.path, xerFile.displayPath, removeAt(snapshotIndex, xerFile.snapshots)));
			}
			return FSharpValueOption<IOpenedDatasetNode>.NewValueSome(node);
		}
		// The tree holds only folders and schedule files, so any other node type means a broken
		// invariant.
		throw new Exception("impossible");
	}

    /// <summary>A new .xer file node without snapshots; its id is the next node id.</summary>
    internal static OpenedXerFile createXerFileNode(FSharpRef<int> nextNodeId, string path, string displayPath)
    {
        var nodeId = nextNodeId.contents;
        nextNodeId.contents = nextNodeId.contents + 1;
        return new OpenedXerFile(nodeId, path, displayPath, Array.Empty<OpenedSnapshot>());
    }

    /// <summary>Wraps node in a new folder for each path segment after the separator numbered startSepNum.</summary>
    internal static IOpenedDatasetNode wrapInFolders(FSharpRef<int> nextNodeId, string path, IReadOnlyCollection<int> sepIndices, int startSepNum, IOpenedDatasetNode node) =>
        new WrapInParentFolders(nextNodeId, path).Invoke(sepIndices, startSepNum, node);

    /// <summary>The .xer files in the folder and its subfolders.</summary>
    internal static string[] getFiles(string path) => Directory.GetFiles(path, "*.xer", SearchOption.AllDirectories);

    /// <summary>Snapshots of a file in the order of their data dates, then project ids.</summary>
    internal static int compareProjectInfos(Types.ProjectInfoSDA projectInfo1, Types.ProjectInfoSDA projectInfo2)
    {
        var c = DateTime.Compare(projectInfo1.DataDate, projectInfo2.DataDate);
        return c != 0 ? c : string.CompareOrdinal(projectInfo1.ProjectId, projectInfo2.ProjectId);
    }

    /// <summary>The project info with the encoding its file is read with.</summary>
    internal static Types.ProjectInfoSDA withFileEncoding(Encoding encoding, Types.ProjectInfoSDA p) =>
        new Types.ProjectInfoSDA(p.XerId, p.ContainingFile, encoding, p.ProjectId, p.ProjectName, p.RootWbsXerId, p.DataDate, p.RawDataDate,
            p.PlannedStart, p.CurrentFinish, p.MustFinishBy, p.DefaultCalendarXerId, p.CriticalPathType, p.IsExternalStub, p.IsInMergeMode, p.AllFileProjects);

    /// <summary>The model with other root nodes.</summary>
    internal static OpenProjectModel withRootNodes(OpenProjectModel m, IOpenedDatasetNode[] rootNodes) =>
        new OpenProjectModel(m.database, rootNodes, m.inactiveNodes, m.nextNodeId, m.alignActivities, m.storageErrors, m.dataErrors,
            m.hasNameBeenEdited, m.analysisSetName, m.isBusy, m.isQuickLoadRequested, m.processingMessage, m.nodeStats, m.storedDatasets,
            m.selectedStoredDatasetIdx, m.storedDatasetsListBoxController, m.storedDatasetsSearchProvider, m.loadedDataset,
            m.unalignedActivitiesItems, m.rdaConversionItems, m.exportXerCatalogVM, m.xerCatalogEncodingIdx, m.scheduleMergeVM,
            m.scheduleMergeEncodingIdx, m.encodingIdx, m.defaultEncodingIdx);

    /// <summary>
    /// The model with another set of excluded nodes, its counts worked out again; the suggested
    /// name follows them until the user has named the set.
    /// </summary>
    internal static OpenProjectModel withInactiveNodes(OpenProjectModel m, FSharpSet<int> inactiveNodes)
    {
        var nodeStats = getNodeStats(m.rootNodes, inactiveNodes, m.storageErrors, m.dataErrors);
        return new OpenProjectModel(m.database, m.rootNodes, inactiveNodes, m.nextNodeId, m.alignActivities, m.storageErrors, m.dataErrors,
            m.hasNameBeenEdited, m.hasNameBeenEdited ? m.analysisSetName : nodeStats.nameSuggestion, m.isBusy, m.isQuickLoadRequested,
            m.processingMessage, nodeStats, m.storedDatasets, m.selectedStoredDatasetIdx, m.storedDatasetsListBoxController,
            m.storedDatasetsSearchProvider, m.loadedDataset, m.unalignedActivitiesItems, m.rdaConversionItems, m.exportXerCatalogVM,
            m.xerCatalogEncodingIdx, m.scheduleMergeVM, m.scheduleMergeEncodingIdx, m.encodingIdx, m.defaultEncodingIdx);
    }

    /// <summary>Includes (isActive) or excludes a folder or .xer file node, with everything under it.</summary>
    public static OpenProjectModel setNodeIsActive(int id, bool isActive, OpenProjectModel projectModel) =>
        withInactiveNodes(projectModel, isActive ? projectModel.inactiveNodes.Remove(id) : projectModel.inactiveNodes.Add(id));

    /// <summary>Includes (isActive) or excludes one snapshot.</summary>
    public static OpenProjectModel setSnapshotIsActive(int id, bool isActive, OpenProjectModel projectModel) =>
        withInactiveNodes(projectModel, isActive ? projectModel.inactiveNodes.Remove(id) : projectModel.inactiveNodes.Add(id));

    /// <summary>
    /// The model without files, folders, their errors and a pending load; the set's name goes back
    /// to the suggestion unless the user has named it. Stored sets, encodings and node ids stay.
    /// </summary>
    public static OpenProjectModel clearDataset(OpenProjectModel m) =>
        new OpenProjectModel(m.database, Array.Empty<IOpenedDatasetNode>(), SetModule.Empty<int>(), m.nextNodeId, false,
            MapModule.Empty<int, Tuple<string, string>>(), MapModule.Empty<int, Tuple<string, string>>(), m.hasNameBeenEdited,
            m.hasNameBeenEdited ? m.analysisSetName : emptySnapshotInfo.nameSuggestion, m.isBusy, m.isQuickLoadRequested,
            m.processingMessage, emptySnapshotInfo, m.storedDatasets, m.selectedStoredDatasetIdx, m.storedDatasetsListBoxController,
            m.storedDatasetsSearchProvider, FSharpValueOption<Tuple<StoredDataset, string, ScheduleCaching.LoadedDataset>>.ValueNone,
            FSharpValueOption<Controls.SuperListBoxItem[]>.ValueNone, FSharpValueOption<Controls.SuperListBoxItem[]>.ValueNone,
            m.exportXerCatalogVM, m.xerCatalogEncodingIdx, m.scheduleMergeVM, m.scheduleMergeEncodingIdx, m.encodingIdx, m.defaultEncodingIdx);

    /// <summary>
    /// Adds the files and folders to the tree (a folder with the .xer files under it) and reads
    /// the projects of every file added, with the model's encoding. A path of unknown kind is a
    /// folder when one exists there, else a file, which counts only with the .xer extension. A
    /// folder that can't be read gets the "folder not found" error.
    /// </summary>
    public static async Task<OpenProjectModel> addFilesAndFolders((string, PathType)[] paths, OpenProjectModel projectModel)
    {
        var nextNodeId = new FSharpRef<int>(projectModel.nextNodeId);
        var sepIndicesBuffer = new List<int>();
        var movedNodeIds = new HashSet<int>();
        var nodes = projectModel.rootNodes;
        var storageErrors = projectModel.storageErrors;
        var xerFiles = new List<Tuple<int, string>>();
        void addXerFile(string file)
        {
            var added = addXerFileToNodes(sepIndicesBuffer, nextNodeId, file).Invoke(nodes);
            nodes = added.Item2;
            xerFiles.Add(Tuple.Create(added.Item1, file));
        }
        foreach (var (path, pathType) in paths)
        {
            if (pathType.IsKnownAsFolder || (pathType.IsUnknown && Directory.Exists(path)))
            {
                var added = addFolderToNodes(movedNodeIds, sepIndicesBuffer, nextNodeId, path).Invoke(nodes);
                nodes = added.Item2;
                string[] files;
                try
                {
                    files = await getFilesAsync(path);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    storageErrors = storageErrors.Add(added.Item1, folderNotFoundMsgs);
                    continue;
                }
                foreach (var file in files) addXerFile(file);
            }
            else if (pathType.IsKnownAsFile || string.Equals(Path.GetExtension(path), ".xer", StringComparison.OrdinalIgnoreCase))
            {
                addXerFile(path);
            }
        }
        var m = projectModel;
        var withNodes = new OpenProjectModel(m.database, nodes, m.inactiveNodes, nextNodeId.contents, m.alignActivities, storageErrors,
            m.dataErrors, m.hasNameBeenEdited, m.analysisSetName, m.isBusy, m.isQuickLoadRequested, m.processingMessage, m.nodeStats,
            m.storedDatasets, m.selectedStoredDatasetIdx, m.storedDatasetsListBoxController, m.storedDatasetsSearchProvider,
            m.loadedDataset, m.unalignedActivitiesItems, m.rdaConversionItems, m.exportXerCatalogVM, m.xerCatalogEncodingIdx,
            m.scheduleMergeVM, m.scheduleMergeEncodingIdx, m.encodingIdx, m.defaultEncodingIdx);
        return await openXerFiles(xerFiles, withNodes);
    }

    internal sealed partial class MoveUnderNewFolder
    {
        /// <summary>
        /// A root node inside the new folder comes back wrapped in a folder for each level below
        /// it, its id noted in movedNodeIds; any other node gives None.
        /// </summary>
        public override FSharpOption<IOpenedDatasetNode> Invoke(IOpenedDatasetNode node)
        {
            if (node is OpenedFolder existingFolder && isInside(existingFolder.normalizedPath, normalizedPath))
            {
                movedNodeIds.Add(existingFolder.nodeId);
                var movedFolder = new OpenedFolder(existingFolder.nodeId, existingFolder.normalizedPath,
                    Path.GetFileName(Path.TrimEndingDirectorySeparator(existingFolder.normalizedPath)), existingFolder.children);
                fillSepIndices(sepIndicesBuffer, existingFolder.normalizedPath, normalizedPath.Length - 1, true);
                return FSharpOption<IOpenedDatasetNode>.Some(wrapInFolders(nextNodeId, existingFolder.normalizedPath, sepIndicesBuffer, 0, movedFolder));
            }
            if (node is OpenedXerFile existingXerFile && isInside(existingXerFile.path, normalizedPath))
            {
                movedNodeIds.Add(existingXerFile.nodeId);
                var movedXerFile = new OpenedXerFile(existingXerFile.nodeId, existingXerFile.path, Path.GetFileName(existingXerFile.path), existingXerFile.snapshots);
                fillSepIndices(sepIndicesBuffer, existingXerFile.path, normalizedPath.Length - 1, false);
                return FSharpOption<IOpenedDatasetNode>.Some(wrapInFolders(nextNodeId, existingXerFile.path, sepIndicesBuffer, 0, movedXerFile));
            }
            return null;
        }
    }

    /// <summary>Whether the path lies inside the folder (its whole path segments match).</summary>
    internal static bool isInside(string nodePath, string normalizedPath) =>
        nodePath.StartsWith(normalizedPath)
        && (nodePath.Length == normalizedPath.Length
            || Path.EndsInDirectorySeparator(normalizedPath)
            || nodePath[normalizedPath.Length] == Path.DirectorySeparatorChar
            || nodePath[normalizedPath.Length] == Path.AltDirectorySeparatorChar);
}
