/*
 * Opens XER files and folds them into a new project model. Each file's project info is parsed with
 * the encoding chosen by the model's encoding index, inside a Task.Run delegate, and the results
 * are keyed by the integer paired with each path. Every root node is then rebuilt by
 * rebuildSubtree, which shares mutable lists, a stack and an id counter. What those shared lists
 * hold afterwards decides which inactive nodes and error entries survive. Node statistics are then
 * computed and a new OpenProjectModel is built, copying most fields from the old one.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Da.Shared;
using Drarotro;
using UtilFs;

using ParseProjectInfosResult = Microsoft.FSharp.Core.FSharpResult<Drarotro.XerFileProjects, Drarotro.XerParser.ParseProjectInfosError>;

namespace Da;

public static partial class DatasetManagement
{
    private static async Task<OpenProjectModel> openXerFiles(IReadOnlyCollection<Tuple<int, string>> xerFiles, OpenProjectModel projectModel)
    {
        // The encodings table is indexed directly, so encodingIdx must be a valid index into
        // Types.encodings.
        var encoding = FSharpValueOption<Encoding>.NewValueSome(Types.encodings[projectModel.encodingIdx].encoding);
        var parseResults =
            await Task.Run(() => UtilFs.Collections.Seq.toDictionary(
                FuncConvert.FromFunc<Tuple<int, ParseProjectInfosResult>, Tuple<int, ParseProjectInfosResult>>(x => x),
                xerFiles.Select(x => new Tuple<int, ParseProjectInfosResult>(x.Item1, XerParser.ParseProjectInfos(encoding, x.Item2)))));

        // This is a shared mutable counter seeded from nextNodeId. Whatever it holds after the
        // rebuild is stored as the new model's nextNodeId.
        var currentId = new FSharpRef<int>(projectModel.nextNodeId);
        var snapshotsToRemove = new List<int>();
        var errorsToRemove = new List<int>();
        var snapshots = new List<Tuple<int, Tuple<string, string>>>();
        var openedSnapshots = new List<OpenedSnapshot>();
        var toProcess = new Stack<IOpenedDatasetNode>();
        #region Recursively Open Snapshot/Load Stats

        OpenProjectModel internalProcess(
                OpenProjectModel projectModel,
                Dictionary<int, ParseProjectInfosResult> parseResults,
                List<int> snapshotsToRemove,
                List<int> errorsToRemove,
                List<Tuple<int, Tuple<string, string>>> snapshots,
                Stack<IOpenedDatasetNode> toProcess,
                List<OpenedSnapshot> openedSnapshots,
                FSharpRef<int> currentId)
        {
            // ToArray forces every rebuildSubtree call to run here. The filters below read
            // snapshotsToRemove, errorsToRemove and snapshots, so they depend on the rebuild
            // having finished first.
            var openedNodes =
                projectModel.rootNodes.Select(
                    x => rebuildSubtree(projectModel, parseResults, snapshotsToRemove, errorsToRemove, snapshots, openedSnapshots, toProcess, currentId, x)).ToArray();

            // This keeps only the inactive nodes whose ids were not put into snapshotsToRemove
            // during the rebuild.
            var snapshotsToRemove_ =
                SetModule.Filter(FuncConvert.FromFunc<int, bool>(x => snapshotsToRemove.Contains(x) == false), projectModel.inactiveNodes);

            // The seed is storageErrors minus any id listed in either removal list. Each collected
            // snapshot is then added on top, and Map.Add replaces an existing entry with the same
            // id.
            var snapshotsMap =
                snapshots
                    .Aggregate(
                        MapModule.Filter(FuncConvert.FromFunc<int, Tuple<string, string>, bool>((id, _) => snapshotsToRemove.Contains(id) == false && errorsToRemove.Contains(id) == false), projectModel.storageErrors),
                        (map, x) => {
                            var (id, value) = x; return map.Add(id, value); });

            // dataErrors is pruned by the same two removal lists, but no new entries are added.
            var errorsMap = MapModule.Filter(FuncConvert.FromFunc<int, Tuple<string, string>, bool>((id, _) => snapshotsToRemove.Contains(id) == false && errorsToRemove.Contains(id) == false), projectModel.dataErrors);

            var nodeStats = getNodeStats(openedNodes, snapshotsToRemove_, snapshotsMap, errorsMap);

            var model =
                new OpenProjectModel(
                    projectModel.database,
                    openedNodes,
                    snapshotsToRemove_,
                    currentId.contents,
                    projectModel.alignActivities,
                    snapshotsMap,
                    errorsMap,
                    projectModel.hasNameBeenEdited,
                    projectModel.hasNameBeenEdited ? projectModel.analysisSetName : nodeStats.nameSuggestion,
                    projectModel.isBusy,
                    projectModel.isQuickLoadRequested,
                    projectModel.processingMessage,
                    nodeStats,
                    projectModel.storedDatasets,
                    projectModel.selectedStoredDatasetIdx,
                    projectModel.storedDatasetsListBoxController,
                    projectModel.storedDatasetsSearchProvider,
                    projectModel.loadedDataset,
                    projectModel.unalignedActivitiesItems,
                    projectModel.rdaConversionItems,
                    projectModel.exportXerCatalogVM,
                    projectModel.xerCatalogEncodingIdx,
                    projectModel.scheduleMergeVM,
                    projectModel.scheduleMergeEncodingIdx,
                    projectModel.encodingIdx,
                    projectModel.defaultEncodingIdx);

            return model;
        }

        #endregion

        return internalProcess(projectModel, parseResults, snapshotsToRemove, errorsToRemove, snapshots, toProcess, openedSnapshots, currentId);
    }

    public sealed partial class PathType
    {
        /// <summary>
        /// This tag tells the three cases apart: 0 Unknown, 1 KnownAsFolder, 2 KnownAsFile. Each
        /// case is a single shared instance, so instances of the same case compare equal by
        /// reference.
        /// </summary>
        internal readonly int _tag;
        internal static readonly PathType _unique_Unknown = new PathType(0);
        internal static readonly PathType _unique_KnownAsFolder = new PathType(1);
        internal static readonly PathType _unique_KnownAsFile = new PathType(2);

        internal PathType(int _tag)
        {
            this._tag = _tag;
        }
    }

    /// <summary>
    /// Calls showOpenXerFileDialog with null and returns its optional array of strings unchanged.
    /// </summary>
    public static FSharpOption<string[]> openXerFileDialog() => showOpenXerFileDialog(null);

    /// <summary>
    /// Calls showOpenDatabaseDialog with null and returns its optional string unchanged.
    /// </summary>
    public static FSharpOption<string> openDatabaseDialog() => showOpenDatabaseDialog(null);
}
