/*
 * Reshapes and queries an opened project's dataset tree. moveNodesIntoFolder pulls top-level nodes
 * whose paths lie under a folder path out of the tree and wraps each in rebuilt parent folders,
 * using isInside for containment and a shared id counter for new folders. getSelectedDatasetPaths
 * maps selected ids to path pairs without duplicates. loadXersAndGetUpdatedProject marks every
 * top-level XER file as pending before refreshing them one by one, then re-reads the project.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Da.Shared;
using Operation = Da.Shared.RemoteExtractOperation;
namespace Da;
public static partial class DatasetManagement
{
	/// <summary>
	/// A bare prefix test would count "C:\data2" as inside "C:\data", so the character after the
	/// prefix must be a separator, unless the lengths match or the folder path already ends in a
	/// separator.
	/// </summary>
	static bool isInside(string nodePath, string normalizedPath) =>
		nodePath.StartsWith(normalizedPath)
		&& (nodePath.Length == normalizedPath.Length
			|| Path.EndsInDirectorySeparator(normalizedPath)
			|| nodePath[normalizedPath.Length] == Path.DirectorySeparatorChar
			|| nodePath[normalizedPath.Length] == Path.AltDirectorySeparatorChar);

	static IOpenedDatasetNode[] moveNodesIntoFolder(IOpenedDatasetNode[] datasetTree, string normalizedPath, FSharpRef<int> nextNodeId, out IOpenedDatasetNode[] remainingNodes)
	{
		// One buffer is reused for every node that moveNode handles.
		var sepIndicesBuffer = new List<int>();
		// Filled as the Select runs, so ToArray on the moved nodes must finish before
		// remainingNodes is computed.
		var movedNodeIds = new HashSet<int>();
		IOpenedDatasetNode? moveNode(IOpenedDatasetNode node)
		{
			if (node is OpenedFolder existingFolder && isInside(existingFolder.FullPath, normalizedPath))
			{
				movedNodeIds.Add(existingFolder.Id);
				// The trailing separator is trimmed because GetFileName would otherwise return an
				// empty name.
				var movedFolder = new OpenedFolder(existingFolder.Id, existingFolder.FullPath, Path.GetFileName(Path.TrimEndingDirectorySeparator(existingFolder.FullPath)), existingFolder.Children);
				putSeparatorIndices(sepIndicesBuffer, existingFolder.FullPath, normalizedPath.Length - 1, true);
				return wrapInFolders(nextNodeId, existingFolder.FullPath, sepIndicesBuffer, 0, movedFolder);
			}
			if (node is OpenedXerFile existingXerFile && isInside(existingXerFile.FullPath, normalizedPath))
			{
				movedNodeIds.Add(existingXerFile.Id);
				var movedXerFile = new OpenedXerFile(existingXerFile.Id, existingXerFile.FullPath, Path.GetFileName(existingXerFile.Name), existingXerFile.Snapshots);
				putSeparatorIndices(sepIndicesBuffer, existingXerFile.FullPath, normalizedPath.Length - 1, false);
				return wrapInFolders(nextNodeId, existingXerFile.FullPath, sepIndicesBuffer, 0, movedXerFile);
			}
			return null;
		}
		// Nodes not inside the folder come back null, and OfType drops them.
		var movedNodes = datasetTree.Select(moveNode).OfType<IOpenedDatasetNode>().ToArray();
		remainingNodes = datasetTree.Where(node => !movedNodeIds.Contains(node.Id)).ToArray();
		return movedNodes;
	}

	/// <summary>
	/// Returns a new sorted array and leaves the input unchanged.
	/// </summary>
	static IOpenedDatasetNode[] sortNodes(IOpenedDatasetNode[] nodes) =>
		ArrayModule.SortWith(FuncConvert.FromFunc<IOpenedDatasetNode, IOpenedDatasetNode, int>((node1, node2) => compareOpenedDatasetNodes(node1, node2)), nodes);

	/// <summary>
	/// Searches subfolders too, and throws if the directory does not exist.
	/// </summary>
	static string[] findXerFiles(string path) => Directory.GetFiles(path, "*.xer", SearchOption.AllDirectories);

	public static (int, Tuple<string, string>)[] getSelectedDatasetPaths(OpenProject project, IReadOnlyCollection<int> ids)
	{
		var nodesById = project.nodesById;
		// Ids not in the project, or whose node gives no path pair, are skipped. A repeated id
		// replaces its earlier entry.
		var intTupleMap = ids
			.Select(id => (id, paths: nodesById.TryGetValue(id)?.getXERandFOLDER()))
			.Where(pair => pair.paths is not null)
			.Aggregate(MapModule.Empty<int, Tuple<string, string>>(), (map, pair) => map.Add(pair.id, pair.paths!.Value.ToTuple()));
		// The map is ordered by id, so for a repeated path pair the lowest id is kept.
		return intTupleMap.Select(pair => (pair.Key, pair.Value)).DistinctBy(pair => pair.Item2).ToArray();
	}

	static bool hasId(int id, IOpenedDatasetNode node) => node.Id == id;


	static int[] keepNotRemoved(HashSet<int> removedIds, IEnumerable<int> ids) =>
		ids.Where(id => !removedIds.Contains(id)).ToArray();

	static FSharpMap<int, Tuple<string, string>> keepNotRemoved(HashSet<int> removedIds, FSharpMap<int, Tuple<string, string>> paths) =>
		MapModule.Filter(FuncConvert.FromFunc<int, Tuple<string, string>, bool>((id, _) => !removedIds.Contains(id)), paths);

	static async Task<OpenProjectModel> loadXersAndGetUpdatedProject(OpenProjectModel projectModel)
	{
		var xersToRefresh = new List<Tuple<int, string>>();
		foreach (var current in projectModel.DatasetTree)
		{
			if (current is OpenedXerFile xerFile)
			{
				xersToRefresh.Add(new Tuple<int, string>(xerFile.Id, xerFile.FullPath));
			}
		}
		// With no XER files, the model is returned as is and the registry is not read.
		if (xersToRefresh.Count == 0)
		{
			return projectModel;
		}
		// Every status is written first, so all files show as pending before the slower refreshes
		// start.
		foreach (var item in xersToRefresh)
		{
			csBridge.writeExtractStatus(item.Item2, CsBridge.initial(Operation.Refresh));
		}
		foreach (var item2 in xersToRefresh)
		{
			await csBridge.refreshXerFile(item2.Item1, item2.Item2);
		}
		// Returns the project as re-read from the registry, not the model that was passed in.
		return registry.getProject(projectId);
	}
}
