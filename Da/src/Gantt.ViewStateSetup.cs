/*
 * Builds and maintains the Gantt view's state for one dataset. The WBS-and-activity row tree is
 * built from every snapshot's placements, and stored dataset settings are read back into options.
 * The chart repository, the details panes and the predecessor and successor tables are created
 * around one shared inputs/outputs cache. StructureProcessor turns a request (dataset, simulation
 * pointer, options) into a flat encoding of row and parent pairs. It either hands that encoding to
 * a given function or parks it in a locked pending slot and fires a one-shot timer, and
 * TryApplyPendingUpdate later pushes it into the chart controller. The option setters submit a new
 * request where the rows depend on the option, write the setting, and return a copy of the state
 * with only that option changed. The details managers recompute at the current pointer and at the
 * start of its period, so their trends are differences between the two.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Controls;
using Da.Shared;
using Da.Views;
using Drarotro.Scheduling;
using Microsoft.FSharp.Core;
using UtilFs.Collections;
using static Da.Arrows.Core;
using static Da.ScheduleCaching;
using static Da.Simulation;
using STC = System.Threading.Channels;
using STT = System.Threading.Tasks;

namespace Da;

public static partial class Gantt
{
    /// <summary>A Gantt row when grouped by WBS: a WBS node (actId int.MinValue) or an activity under a node.</summary>
    [Serializable]
    public readonly struct ActivityOrWbsNode
    {
        /// <summary>
        /// int.MinValue marks a WBS node row; otherwise this is the activity's index.
        /// </summary>
        internal readonly int _actId;
        /// <summary>
        /// The node this row stands for, or the node the activity row is placed under. An activity
        /// placed under several nodes across snapshots gets one row per node.
        /// </summary>
        internal readonly int _wbsNode;

        public ActivityOrWbsNode(int actId, int wbsNode) => (_actId, _wbsNode) = (actId, wbsNode);

        public int actId => _actId;
        public int wbsNode => _wbsNode;
    }

    // What the chart's renderer draws of a row: its bar's parts and shade and its links.
    public enum LinkStyle { Normal, Critical, NonDriving, Inactive }

    /// <summary>
    /// Shade of a row's bar, kept on RowGeometry.barShade.
    /// </summary>
    public enum BarShade { Normal, MiddleCritical, Critical }

    /// <summary>
    /// One link drawn from or to a row, naming the activity at the other end of the relationship.
    /// </summary>
    public sealed record LinkData(int actId, Drarotro.RelationshipType relType, double lag, int drivingDate, bool exists, LinkStyle style);

    /// <summary>
    /// Per-row drawing data. The link lists are getter-only, so a holder clears and refills them in
    /// place rather than replacing them.
    /// </summary>
    public sealed class RowGeometry
    {
        /// <summary>
        /// Links drawn into this row's bar.
        /// </summary>
        public List<LinkData> incomingLinks { get; } = new List<LinkData>();
        /// <summary>
        /// Links drawn out of this row's bar.
        /// </summary>
        public List<LinkData> outgoingLinks { get; } = new List<LinkData>();
        public CoordinateInterval actualPartX;
        public CoordinateInterval forecastPartX;
        /// <summary>
        /// Null when the row has no such point to draw.
        /// </summary>
        public double? futureActualStartX;
        public double? futureActualFinishX;
        public BarShade barShade;
    }

    /// <summary>
    /// The bar's horizontal extent alone, without its parts, shade or links.
    /// </summary>
    public sealed class RowBasicGeometry
    {
        public CoordinateInterval barX;
    }

    /// <summary>
    /// A cell's text keyed by row id and column id.
    /// </summary>
    public sealed record TableCell(int rowId, int columnId, string text);

    public sealed partial class BuiltInActivityFilter
    {
        /// <summary>
        /// Tag values in the order filter() switches on them. init turns the position of each key
        /// in its filterKeys array into these tags, so both orders must match.
        /// </summary>
        public static class Tags
        {
            public const int DrivingPath = 0;
            public const int DrivingPathFromPeriod = 1;
            public const int DrivingPathFromAllPeriods = 2;
            public const int Critical = 3;
            public const int NearCritical = 4;
            public const int NonCritical = 5;
            public const int Unstarted = 6;
            public const int InProgress = 7;
            public const int Complete = 8;
        }
    }

    public partial class ExportError
    {
        /// <summary>
        /// Tag values of the export error cases.
        /// </summary>
        public static class Tags
        {
            public const int CouldNotCreateDirectory = 0;
            public const int DirectoryOverwriteScanFailed = 1;
            public const int ScheduleExportFailed = 2;
            public const int Unknown = 3;
        }
    }

    public partial class ReadOnlyHashSet<a>
    {
        /// <summary>
        /// Keeps the given set itself, not a copy, so later changes made through the original set
        /// show through the wrapper.
        /// </summary>
        public ReadOnlyHashSet(HashSet<a> inner) => this.inner = inner;
    }

    public sealed partial class GanttWbsActivityUnificationTree
    {
        /// <summary>
        /// A tree with no rows, no WBS nodes and no activities.
        /// </summary>
        internal static readonly GanttWbsActivityUnificationTree empty = new GanttWbsActivityUnificationTree(
            new TypedIndexArray<ActivityOrWbsNode>(new ActivityOrWbsNode[0]), new TypedIndexArray<int>(new int[0]), new TypedIndexArray<bool>(new bool[0]),
            new int[0], new WbsNodeStructureInfo[0], new int[0], new TypedIndexArray<(int, int)>(new (int, int)[0]));
    }

    /// <summary>
    /// Only the flattened node activity buffers, the flattened activity row ids and the number of
    /// WBS nodes feed the hash; the other arrays and the Unit argument are not used.
    /// </summary>
    internal static int hashUnificationTree(IEqualityComparer comp, GanttWbsActivityUnificationTree tree, Unit _) =>
        HashCode.Combine(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, tree.flattenedNodeActivityBuffers),
            LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, tree.flattenedActivityRowIds), tree.wbsNodeStructure.Length);

    /// <summary>
    /// The rows of the Gantt grouped by WBS: a row per WBS node (rows 0 to n-1, node i is row i),
    /// then a row per activity under each node it stands under in any snapshot. The nodes are in
    /// depth-first order, each with its parent's row and its activities' segment of the buffers.
    /// </summary>
    public static GanttWbsActivityUnificationTree buildWbsActivityUnificationTree(Types.UnifiedWbs wbs, int numActivities, IEnumerable<(int actId, int wbsNode)> placements)
    {
        // Row i is taken to be node nodes[i], so node ids are used both as array indices and as
        // row ids.
        var nodes = wbs.nodes.rawArrayUnsafe;
        // One sorted set per node removes duplicate placements, so an activity that sits in the
        // same node in several snapshots still gets one row. It also orders a node's activities by
        // id: placements (5,2), (3,2), (5,2) leave node 2 with {3, 5}.
        var actsByNode = nodes.Select(_ => new SortedSet<int>()).ToArray();
        // A placement's node id indexes actsByNode directly, so it must be a valid node index.
        foreach (var (actId, wbsNode) in placements) actsByNode[wbsNode].Add(actId);
        // All node rows come first, in array order, so activity rows start at row nodes.Length.
        var rows = nodes.Select(n => new ActivityOrWbsNode(int.MinValue, n.id)).ToList();
        var structure = new List<WbsNodeStructureInfo>();
        var buffers = new List<int>();
        // For each activity, every row it occupies: one per distinct node it was ever placed
        // under.
        var rowsByAct = Enumerable.Range(0, numActivities).Select(_ => new List<int>()).ToArray();
        // Pre-order depth-first walk: a node's own activities are appended to the rows and
        // buffers, then its structure entry is added, then its children are visited.
        void visit(Types.UnifiedWbsNode node)
        {
            // The node's segment starts where the buffer stands now and covers only its own
            // activities, not those of its descendants.
            int start = buffers.Count;
            foreach (var actId in actsByNode[node.id])
            {
                buffers.Add(actId);
                // rows.Count before the Add is the index this activity row will get.
                rowsByAct[actId].Add(rows.Count);
                rows.Add(new ActivityOrWbsNode(actId, node.id));
            }
            // Structure entries come out in visit order, not node-id order. A root gets parent -1,
            // which UpdateGanttChart looks up to find the top nodes.
            structure.Add(new WbsNodeStructureInfo(node.id, node.parent.IsSome ? node.parent.Value.id : -1, start, buffers.Count - start));
            foreach (var child in node.children) visit(child);
        }
        // Every tree is walked from its root; roots are taken in node array order.
        foreach (var root in nodes.Where(n => n.parent.IsNone)) visit(root);
        // segments[a] is (start, count) into the flattened row ids. For example, activity 3 placed
        // under nodes 2 and 4 gets two rows, so segments[3] = (k, 2) with k the number of rows of
        // activities 0 to 2.
        var segments = new (int, int)[numActivities];
        var flattened = new List<int>();
        for (int a = 0; a < numActivities; a++)
        {
            segments[a] = (flattened.Count, rowsByAct[a].Count);
            flattened.AddRange(rowsByAct[a]);
        }
        // The bool array holds one false per row; the node-id array lists node ids in node array
        // order.
        return new GanttWbsActivityUnificationTree(new TypedIndexArray<ActivityOrWbsNode>(rows.ToArray()), new TypedIndexArray<int>(nodes.Select(n => n.id).ToArray()),
            new TypedIndexArray<bool>(new bool[rows.Count]), buffers.ToArray(), structure.ToArray(), flattened.ToArray(), new TypedIndexArray<(int, int)>(segments));
    }

    public partial class GanttDataRepository
    {
        internal Types.UnifiedSchedule<Drarotro.Scheduling.Calendars.ProcessedCalendar> schedule;

        /// <summary>
        /// Stores the schedule, tree, render buffers, cache and grouping flag as given; the working
        /// buffers and pool start empty.
        /// </summary>
        public GanttDataRepository(Types.UnifiedSchedule<Drarotro.Scheduling.Calendars.ProcessedCalendar> schedule, GanttWbsActivityUnificationTree wbsUnificationTree,
            TypedIndexArray<List<CriticalInterval>> wbsDrivingPathRenderBuffers, ScheduleInputsOutputsCache inputsOutputsCache, bool isUsingWbs)
        {
            this.schedule = schedule;
            this.wbsUnificationTree = wbsUnificationTree;
            this.wbsDrivingPathRenderBuffers = wbsDrivingPathRenderBuffers;
            this.inputsOutputsCache = inputsOutputsCache;
            this.isUsingWbs = isUsingWbs;
            boolBuffer = new List<bool>();
            geomBuffer = new List<RowGeometry>();
            geomBasicBuffer = new List<RowBasicGeometry>();
            tableCellBuffer = new List<TableCell>();
            emptyCriticalIntervals = new List<CriticalInterval>();
            geomPool = new Stack<RowGeometry>();
            // The event starts with no handlers attached.
            evt = new Microsoft.FSharp.Control.FSharpDelegateEvent<Action<IReadOnlyList<TableCell>>>();
        }

        /// <summary>The rows' data now stand at this point of the dataset's simulation.</summary>
        public void UpdateData(PartitionedDataset partitioned, SimulationPtr simEventPtr)
        {
            // Both values are set together, so a present dataset always comes with a present
            // pointer.
            partitionedDataset = FSharpValueOption<PartitionedDataset>.NewValueSome(partitioned);
            this.simEventPtr = FSharpValueOption<SimulationPtr>.NewValueSome(simEventPtr);
        }

        /// <summary>
        /// A WBS row reads as the node's short code, a space and its name (looked up through the
        /// node's name index). An activity row reads as its code, a space and its name. Any other
        /// row data gives "".
        /// </summary>
        public string GetRowLabel(int rowId)
        {
            var network = schedule.network;
            return GetRowData(rowId) switch
            {
                GanttRowData.WbsRow w => schedule.wbs.nodes.rawArrayUnsafe[w.item].shortCode + " " + schedule.wbs.names.rawArrayUnsafe[schedule.wbs.nodes.rawArrayUnsafe[w.item].name],
                GanttRowData.ActivityRow a => network.activityCodes.rawArrayUnsafe[a.item1] + " " + network.activityNames.rawArrayUnsafe[a.item1],
                _ => ""
            };
        }
    }

    public partial class RelationshipsTableManager
    {
        /// <summary>The grid asks for the cells of the rows and columns it shows: the link's activity code and name.</summary>
        public IEnumerable<SuperGridBoxCell> GetGridCells(IReadOnlyList<int> rowIds, IReadOnlyList<int> columnIds)
        {
            // The same list is cleared and returned on every call, so a caller's previous result
            // is overwritten by the next call.
            cellBuffer.Clear();
            // Before any dataset has been set, the grid gets no cells.
            if (partitionedDataset.IsNone) return cellBuffer;
            var network = partitionedDataset.Value.unified.schedule.network;
            foreach (var rowId in rowIds)
            {
                // Rows with id int.MinValue produce no cells.
                if (rowId == int.MinValue) continue;
                // A negative row id is the bitwise complement of the relationship index: row -6
                // reads relationship ~(-6) = 5. A non-negative id is the index itself.
                var rel = network.unifiedRels.rawArrayUnsafe[rowId < 0 ? ~rowId : rowId];
                // The predecessor table shows the relationship's predecessor activity; the
                // successor table shows its successor.
                var other = isShowingPreds ? rel.predActId : rel.succActId;
                foreach (var columnId in columnIds)
                    cellBuffer.Add(new SuperGridBoxCell(rowId, columnId, columnId == 0 ? network.activityCodes.rawArrayUnsafe[other] : rel.relType.ToString()));
            }
            return cellBuffer;
        }
    }

    /// <summary>Counts of a snapshot's existing activities: all, not started, in progress, complete, critical.</summary>
    static (int all, int notStarted, int inProgress, int complete, int critical) countActivities(ScheduleInputs<Types.UnifiedCalendarVersion> inputs, BackwardPassOutput backward, IEnumerable<int> actIds)
    {
        // Named tuple of counters, all starting at zero.
        var c = (all: 0, notStarted: 0, inProgress: 0, complete: 0, critical: 0);
        foreach (var a in actIds)
        {
            var act = inputs.activities.rawArrayUnsafe[a];
            // The sign bit of exists_activityConstraint marks an existing activity. Activities
            // without it are left out of every count.
            if ((act.exists_activityConstraint & int.MinValue) == 0) continue;
            c.all++;
            // int.MaxValue means "no actual date". A set finish means complete; else a set start
            // means in progress; else not started. So all equals the sum of these three counts.
            if (act.actualFinishR < int.MaxValue) c.complete++;
            else if (act.actualStartR < int.MaxValue) c.inProgress++;
            else c.notStarted++;
            // Only unfinished activities can count as critical, judged by the smaller of start and
            // finish total float. Floats of 120 and -30 give -30, which is <= 0, so the activity
            // counts.
            if (act.actualFinishR == int.MaxValue && Math.Min(backward.actStartTotalFloats.rawArrayUnsafe[a], backward.actFinishTotalFloats.rawArrayUnsafe[a]) <= 0) c.critical++;
        }
        return c;
    }

    /// <summary>
    /// Schedule times are minute offsets from the schedule's base date: 1440 is one day after it.
    /// </summary>
    static DateTime at(PartitionedDataset partitioned, int minute) => partitioned.unified.schedule.baseDate.AddMinutes(minute);

    /// <summary>
    /// A pointer to the same simulation, with its optional value empty and the date set to the data
    /// date of the period's pre snapshot. Comparing against it gives the change since the period
    /// began.
    /// </summary>
    static SimulationPtr periodStartPtr(SimulationPtr ptr) =>
        new SimulationPtr(ptr.currentSimulation, FSharpValueOption<int>.ValueNone, ptr.currentSimulation.diff.pre.dataDate);

    public partial class ScheduleDetailsManager
    {
        /// <summary>
        /// Stores the controller and cache; the dataset and pointer stay empty until UpdateDataset.
        /// </summary>
        public ScheduleDetailsManager(ScheduleDetailsController controller, ScheduleInputsOutputsCache inputsOutputsCache) => (this.controller, this.inputsOutputsCache) = (controller, inputsOutputsCache);

        /// <summary>The schedule at the point and its moves since its period's start.</summary>
        public void UpdateDataset(PartitionedDataset partitioned, SimulationPtr simPtr)
        {
            // Remembered so that later refreshes use the same dataset and pointer.
            partitionedDataset = FSharpValueOption<PartitionedDataset>.NewValueSome(partitioned);
            simEventPtr = FSharpValueOption<SimulationPtr>.NewValueSome(simPtr);
            // Both cache results are disposed when the method ends, so everything needed from them
            // is read before that.
            using var io = inputsOutputsCache.getInputsAndOutputs(partitioned.customized, simPtr);
            using var start = inputsOutputsCache.getInputsAndOutputs(partitioned.customized, periodStartPtr(simPtr));
            // The activity range comes from the current inputs and is used for the period-start
            // snapshot too.
            var all = Enumerable.Range(0, io.inputs.activities.rawArrayUnsafe.Length);
            var c = countActivities(io.inputs, io.outputs.backwardPass, all);
            var c0 = countActivities(start.inputs, start.outputs.backwardPass, all);
            currentInfo = new ScheduleInfoValues(at(partitioned, io.inputs.dataDate), at(partitioned, io.outputs.forwardPass.projectFinish), c.all, c.notStarted, c.inProgress, c.complete, c.critical);
            // Finish moves are minutes turned into hours: a project finish 600 minutes later than
            // at the period start gives 10.0. The second trend is the number of newly completed
            // activities.
            currentTrends = new ScheduleInfoTrends((io.outputs.forwardPass.projectFinish - start.outputs.forwardPass.projectFinish) / 60.0, c.complete - c0.complete);
            controller.Update(currentInfo, currentTrends);
        }
    }

    public partial class SelectedActivityDetailsManager
    {
        /// <summary>
        /// The selected activity, kept even while no dataset is set, so the pane can fill once one
        /// arrives.
        /// </summary>
        internal FSharpValueOption<int> currentActId;

        public SelectedActivityDetailsManager(SelectedActivityDetailsController controller, ScheduleInputsOutputsCache inputsOutputsCache) => (this.controller, this.inputsOutputsCache) = (controller, inputsOutputsCache);

        public void UpdateDataset(PartitionedDataset partitioned, SimulationPtr simPtr)
        {
            partitionedDataset = FSharpValueOption<PartitionedDataset>.NewValueSome(partitioned);
            simEventPtr = FSharpValueOption<SimulationPtr>.NewValueSome(simPtr);
            // Re-reads the selected activity at the new pointer, so the pane follows the timeline.
            if (currentActId.IsSome) RefreshCurrentInfo(currentActId.Value);
        }

        /// <summary>The activity's details at the point and its moves since its period's start.</summary>
        public void RefreshCurrentInfo(int actId)
        {
            // Recorded before the dataset check, so a later UpdateDataset still refreshes this
            // activity.
            currentActId = FSharpValueOption<int>.NewValueSome(actId);
            if (partitionedDataset.IsNone) return;
            var partitioned = partitionedDataset.Value;
            var schedule = partitioned.unified.schedule;
            // simEventPtr is set together with partitionedDataset in UpdateDataset, so it is
            // present once the check above has passed.
            using var io = inputsOutputsCache.getInputsAndOutputs(partitioned.customized, simEventPtr.Value);
            using var start = inputsOutputsCache.getInputsAndOutputs(partitioned.customized, periodStartPtr(simEventPtr.Value));
            var act = io.inputs.activities.rawArrayUnsafe[actId];
            var (fwd, bwd) = (io.outputs.forwardPass, io.outputs.backwardPass);
            // Total float is the smaller of start and finish float, in minutes.
            int totalFloat(BackwardPassOutput b) => Math.Min(b.actStartTotalFloats.rawArrayUnsafe[actId], b.actFinishTotalFloats.rawArrayUnsafe[actId]);
            // int.MaxValue (no actual date) becomes null; any other value becomes a date.
            DateTime? actual(int r) => r < int.MaxValue ? at(partitioned, r) : null;
            // The activity's WBS node as placed in the current snapshot.
            var wbsNode = schedule.wbs.nodes.rawArrayUnsafe[io.inputs.activityWbsNodes.rawArrayUnsafe[actId]];
            // Same precedence as countActivities: a finish beats a start.
            var status = act.actualFinishR < int.MaxValue ? "Complete" : act.actualStartR < int.MaxValue ? "In Progress" : "Not Started";
            // Remaining duration, dates and float are shown in hours or as dates; the late dates
            // are read through their Instant.
            currentInfo = new SelectedActivityInfoValues(schedule.network.activityCodes.rawArrayUnsafe[actId], schedule.network.activityNames.rawArrayUnsafe[actId], wbsNode.fullCode,
                io.inputs.calendars.rawArrayUnsafe[act.calendarId].ToString(), status, act.rd / 60.0, actual(act.actualStartR), actual(act.actualFinishR),
                at(partitioned, fwd.actRemEarlyStarts.rawArrayUnsafe[actId]), at(partitioned, fwd.actRemEarlyFinishes.rawArrayUnsafe[actId]),
                at(partitioned, bwd.actRemLateStarts.rawArrayUnsafe[actId].Instant), at(partitioned, bwd.actRemLateFinishes.rawArrayUnsafe[actId].Instant), totalFloat(bwd) / 60.0);
            // Trends are changes since the period start, in hours: an early finish that moved from
            // 1000 to 1240 minutes gives 4.0. The same applies to remaining duration and total
            // float.
            currentTrends = new SelectedActivityInfoTrends((fwd.actRemEarlyFinishes.rawArrayUnsafe[actId] - start.outputs.forwardPass.actRemEarlyFinishes.rawArrayUnsafe[actId]) / 60.0,
                (act.rd - start.inputs.activities.rawArrayUnsafe[actId].rd) / 60.0, (totalFloat(bwd) - totalFloat(start.outputs.backwardPass)) / 60.0);
            controller.Update(currentInfo, currentTrends);
        }
    }

    public partial class SelectedWbsNodeDetailsManager
    {
        /// <summary>
        /// The selected node, kept even while no dataset is set.
        /// </summary>
        internal FSharpValueOption<int> currentWbsNode;
        /// <summary>
        /// The tree built by init, stored here for the manager.
        /// </summary>
        internal GanttWbsActivityUnificationTree wbsUnificationTree;

        public SelectedWbsNodeDetailsManager(SelectedWbsNodeDetailsController controller, ScheduleInputsOutputsCache inputsOutputsCache, GanttWbsActivityUnificationTree wbsUnificationTree) =>
            (this.controller, this.inputsOutputsCache, this.wbsUnificationTree) = (controller, inputsOutputsCache, wbsUnificationTree);

        public void UpdateDataset(PartitionedDataset partitioned, SimulationPtr simPtr)
        {
            partitionedDataset = FSharpValueOption<PartitionedDataset>.NewValueSome(partitioned);
            simEventPtr = FSharpValueOption<SimulationPtr>.NewValueSome(simPtr);
            // Re-reads the selected node at the new pointer.
            if (currentWbsNode.IsSome) RefreshCurrentInfo(currentWbsNode.Value);
        }

        /// <summary>The node's activities at the point (its whole subtree's): counts and the span of their early dates.</summary>
        public void RefreshCurrentInfo(int wbsNode)
        {
            // Recorded before the dataset check, so a later UpdateDataset refreshes this node.
            currentWbsNode = FSharpValueOption<int>.NewValueSome(wbsNode);
            if (partitionedDataset.IsNone) return;
            var partitioned = partitionedDataset.Value;
            var wbs = partitioned.unified.schedule.wbs;
            using var io = inputsOutputsCache.getInputsAndOutputs(partitioned.customized, simEventPtr.Value);
            // The node itself and every descendant, collected by recursing through children.
            var subtree = new HashSet<int>();
            void visit(Types.UnifiedWbsNode n) { subtree.Add(n.id); foreach (var c in n.children) visit(c); }
            visit(wbs.nodes.rawArrayUnsafe[wbsNode]);
            // Existing activities whose current WBS node lies anywhere in the subtree.
            var acts = Enumerable.Range(0, io.inputs.activities.rawArrayUnsafe.Length)
                .Where(a => (io.inputs.activities.rawArrayUnsafe[a].exists_activityConstraint & int.MinValue) != 0 && subtree.Contains(io.inputs.activityWbsNodes.rawArrayUnsafe[a])).ToArray();
            var c = countActivities(io.inputs, io.outputs.backwardPass, acts);
            var fwd = io.outputs.forwardPass;
            // With no activities there is no span, so both bounds are null. Otherwise the span
            // runs from the smallest early start to the largest early finish.
            DateTime? bound(Func<IEnumerable<int>, int> f, TypedIndexArray<int> dates) => acts.Length == 0 ? null : at(partitioned, f(acts.Select(a => dates.rawArrayUnsafe[a])));
            var node = wbs.nodes.rawArrayUnsafe[wbsNode];
            currentInfo = new SelectedWbsNodeInfoValues(node.fullCode, wbs.names.rawArrayUnsafe[node.name], c.all, c.complete, c.critical,
                bound(Enumerable.Min, fwd.actRemEarlyStarts), bound(Enumerable.Max, fwd.actRemEarlyFinishes));
            controller.Update(currentInfo);
        }
    }

    /// <summary>The selected activity's details and its links in the two tables beside the slim Gantt.</summary>
    internal static void selectActivity(ScheduleInputsOutputsCache inputsOutputsCache, PartitionedDataset partitioned, SimulationPtr simEventPtr, GanttViewState viewState,
        GanttSlimController ganttSlimController, int actId)
    {
        // Details first, then each table gets the dataset and pointer before its rows are set for
        // the activity and the slim Gantt's rows are updated.
        viewState.selectedActivityDetailsManager.RefreshCurrentInfo(actId);
        foreach (var table in new[] { viewState.predsTableManager, viewState.succsTableManager })
        {
            table.UpdateDataset(partitioned, simEventPtr);
            table.SetRowsForSelectedActivity(actId);
            table.UpdateGanttSlimControlRows();
        }
    }

    public partial class StructureProcessor
    {
        public StructureProcessor(GanttWbsActivityUnificationTree wbsUnificationTree, Types.UnifiedSchedule<Drarotro.Scheduling.Calendars.ProcessedCalendar> unifiedSchedule,
            ScheduleInputsOutputsCache inputsOutputsCache, FSharpFunc<Unit, Unit> dispatchStructureUpdate)
        {
            // Everything a computation needs: the row tree, the schedule, the cache and the
            // dispatcher.
            this.wbsUnificationTree = wbsUnificationTree;
            this.unifiedSchedule = unifiedSchedule;
            this.inputsOutputsCache = inputsOutputsCache;
            this.dispatchStructureUpdate = dispatchStructureUpdate;
            // Capacity one with DropOldest, so a newer request replaces any request not yet read
            // and the single reader only sees the latest.
            latestRequestChannel = STC.Channel.CreateBounded<StructureRequest>(new STC.BoundedChannelOptions(1) { FullMode = STC.BoundedChannelFullMode.DropOldest, SingleReader = true });
            // No computed structure is waiting yet.
            pendingUpdate = FSharpValueOption<Tuple<StructureUpdate, long>>.ValueNone;
            var n = unifiedSchedule.network.numActivities;
            // Work buffers sized to the activity count and reused by every computation.
            // UpdateGanttChart writes its keep flags into byteFilterMergeBuffer, so two
            // computations must not run at the same time.
            boolFilterBuffer = new bool[n];
            byteFilterMergeBuffer = new byte[n];
            indexSortBuffer = new int[n];
            // Created without a schedule: due and period are both infinite until SubmitEncoding
            // arms it.
            updateTimer = new Timer(updateTimerTick);
            updateTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>Keeps the newest structure and asks the screen, on its own thread, to take it (through the update timer).</summary>
        internal void SubmitEncoding(StructureUpdate update)
        {
            // The lock guards pendingUpdate against TryApplyPendingUpdate. A newer structure
            // replaces one not yet taken, stamped with the UTC ticks of its submission.
            lock (this) pendingUpdate = FSharpValueOption<Tuple<StructureUpdate, long>>.NewValueSome(Tuple.Create(update, DateTime.UtcNow.Ticks));
            // Due 0 with no period makes the timer tick once, right away.
            updateTimer.Change(0, Timeout.Infinite);
        }

        /// <summary>
        /// Stops the processing loop and drops the requests not yet read and the structure not yet
        /// taken; the task ends once the loop has stopped, after which StartProcessingRequests may
        /// be called again.
        /// </summary>
        public STT.Task StopProcessingRequestsAndClearQueue()
        {
            // Not running: there is nothing to wait for.
            if (!isProcessing) return STT.Task.CompletedTask;
            isStopping = true;
            // Cancels the loop's token; isStopping stays set until the loop has really ended.
            cts.Cancel();
            // Drops requests already queued so the loop finds none left to start.
            while (latestRequestChannel.Reader.TryRead(out StructureRequest _)) { }
            // Drops a computed structure that has not been applied yet.
            lock (this) pendingUpdate = FSharpValueOption<Tuple<StructureUpdate, long>>.ValueNone;
            // Runs only after the processing task ends. A second drain removes requests written
            // while it was stopping. The flags are cleared last, so isProcessing reads false only
            // once the loop has stopped.
            return processingTask.ContinueWith(_ =>
            {
                while (latestRequestChannel.Reader.TryRead(out StructureRequest _)) { }
                isProcessing = false;
                isStopping = false;
            });
        }

        /// <summary>
        /// Shows the newest computed structure in the chart, when there is one for the dataset the
        /// chart shows (always, with force): the rows, their tree and the collapsed WBS rows.
        /// </summary>
        public bool TryApplyPendingUpdate<T>(GanttViewState viewState, GanttController controller, GanttDataRepository repository, ScheduleInputs<T> schedule, bool force)
        {
            // The update is taken and cleared under the same lock SubmitEncoding writes it under.
            Tuple<StructureUpdate, long> pending;
            lock (this)
            {
                // Nothing computed since the last apply.
                if (pendingUpdate.IsNone) return false;
                pending = pendingUpdate.Value;
                // Unless forced, a structure built for a dataset other than the one shown
                // (compared by reference) is left pending and not applied. With no dataset shown
                // yet, it is applied.
                if (!force && repository.partitionedDataset.IsSome && !ReferenceEquals(repository.partitionedDataset.Value, pending.Item1.request.dataset)) return false;
                // Cleared only once it is sure to be applied.
                pendingUpdate = FSharpValueOption<Tuple<StructureUpdate, long>>.ValueNone;
            }
            var (request, encoding) = (pending.Item1.request, pending.Item1.encoding);
            // The grouping flag is set before the data, so the repository reads the new row ids
            // the way they were encoded.
            repository.isUsingWbs = request.options.groupByWbs;
            repository.UpdateData(request.dataset, request.simPtr);
            // The encoding alternates row id and parent row: [0, -1, 12, 0] gives rows [0, 12]
            // with parents [-1, 0].
            var rowIds = new int[encoding.Count / 2];
            var parents = new int[rowIds.Length];
            for (int i = 0; i < rowIds.Length; i++) (rowIds[i], parents[i]) = (encoding[2 * i], encoding[2 * i + 1]);
            // Collapsed WBS rows only mean something when grouped; otherwise no row is collapsed.
            controller.SetRows(rowIds, parents, request.options.groupByWbs ? viewState.collapsedWbsRowIds : Enumerable.Empty<int>());
            return true;
        }

        /// <summary>
        /// Gives one byte per activity: 1 when the filter keeps it, 0 when not.
        /// </summary>
        ReadOnlySpan<byte> filter(BuiltInActivityFilter f, PartitionedDataset dataset, SimulationPtr simPtr, ScheduleInputs<Types.UnifiedCalendarVersion> inputs, ScheduleCalculationOutputs outputs)
        {
            // The same value read from the current simulation is passed to both the near-critical
            // and non-critical filters.
            int nearCritical = simPtr.currentSimulation.giz.giu;
            switch (f.Tag)
            {
                case BuiltInActivityFilter.Tags.DrivingPath: return filterDrivingPath(inputs, outputs.backwardPass);
                // The union of every activity on any of the current simulation's driving paths.
                case BuiltInActivityFilter.Tags.DrivingPathFromPeriod: return filterFromActivitySet(new HashSet<int>(simPtr.currentSimulation.drivingPaths.rawArrayUnsafe.SelectMany(p => p)));
                // Uses the dataset's per-activity flag for membership in a driving path in any
                // period.
                case BuiltInActivityFilter.Tags.DrivingPathFromAllPeriods: return filterFromActivityArray(dataset.simulated.isActInAnyDrivingPath);
                case BuiltInActivityFilter.Tags.Critical: return filterCritical(inputs, outputs.backwardPass);
                case BuiltInActivityFilter.Tags.NearCritical: return filterNearCritical(inputs, nearCritical, outputs.backwardPass);
                case BuiltInActivityFilter.Tags.NonCritical: return filterNonCritical(inputs, nearCritical, outputs.backwardPass);
                case BuiltInActivityFilter.Tags.Unstarted: return filterUnstarted(inputs, outputs.forwardPass);
                case BuiltInActivityFilter.Tags.InProgress: return filterInProgress(inputs, outputs.forwardPass);
                // Complete, and any tag not listed above.
                default: return filterComplete(inputs, outputs.forwardPass);
            }
        }

        /// <summary>
        /// The chart's rows for the request: the activities that exist at the point, kept by the
        /// active filters (all or any of them), sorted by the field (ties by activity code), under
        /// their WBS nodes when grouping (a node only where something below it is kept). The
        /// encoding holds each row's id and its parent's row (-1: a top row), in display order.
        /// </summary>
        internal void UpdateGanttChart(PartitionedDataset dataset, GanttWbsActivityUnificationTree tree, Types.UnifiedSchedule<Drarotro.Scheduling.Calendars.ProcessedCalendar> schedule,
            SimulationPtr simPtr, FilterGroupSortOptions options, Action<StructureUpdate> submitEncodingFn)
        {
            // Disposed when the method ends, after every filter span has been read.
            using var io = inputsOutputsCache.getInputsAndOutputs(dataset.customized, simPtr);
            var acts = io.inputs.activities.rawArrayUnsafe;
            var n = acts.Length;
            // Shared buffer, overwritten on each call.
            var keep = byteFilterMergeBuffer;
            // Each activity starts out kept exactly when it exists (sign bit set).
            for (int a = 0; a < n; a++) keep[a] = (byte)((acts[a].exists_activityConstraint & int.MinValue) != 0 ? 1 : 0);
            // With filtering off or no active filters, only the existence test applies.
            if (options.enableFiltering && options.activeFilters.Count > 0)
            {
                // The first filter's bytes are copied in, then each further filter is combined
                // with AND (match all) or OR (match any). Spans [1,0,1] and [1,1,0] give [1,0,0]
                // with AND and [1,1,1] with OR. Neither result depends on the set's iteration
                // order.
                var merged = new byte[n];
                bool first = true;
                foreach (var f in options.activeFilters)
                {
                    var span = filter(f, dataset, simPtr, io.inputs, io.outputs);
                    for (int a = 0; a < n; a++)
                        merged[a] = first ? span[a] : (byte)(options.mustMatchAllFilters ? merged[a] & span[a] : merged[a] | span[a]);
                    first = false;
                }
                // Applied with AND, so an activity that does not exist is never kept, whatever the
                // filters say.
                for (int a = 0; a < n; a++) keep[a] &= merged[a];
            }
            var codes = schedule.network.activityCodes.rawArrayUnsafe;
            // Position of the current simulation in the dataset, or -1 when it is not found. The
            // topological sort clamps this into the range of stored structures, so -1 reads
            // structure 0.
            var period = System.Array.IndexOf(dataset.simulated.simulations.rawArrayUnsafe, simPtr.currentSimulation);
            // Only three fields have a numeric key. Any other field gives null, which sorts by
            // code alone.
            int[] key = options.sortField.Tag switch
            {
                ActivitySortField.Tags.TopoOrdinal => dataset.analyzed.structures.rawArrayUnsafe[Math.Max(0, Math.Min(period, dataset.analyzed.structures.rawArrayUnsafe.Length - 1))].topoOrdinals.rawArrayUnsafe,
                ActivitySortField.Tags.RemainingEarlyStart => io.outputs.forwardPass.actRemEarlyStarts.rawArrayUnsafe,
                ActivitySortField.Tags.RemainingEarlyFinish => io.outputs.forwardPass.actRemEarlyFinishes.rawArrayUnsafe,
                _ => null
            };
            // Orders by key, with ties broken by ordinal comparison of codes. Descending order
            // negates the whole result, tie-break included. With equal starts, "A10" sorts before
            // "A2" because '1' < '2'.
            int compare(int x, int y)
            {
                int c = key == null ? 0 : key[x].CompareTo(key[y]);
                if (c == 0) c = string.CompareOrdinal(codes[x], codes[y]);
                return options.sortAscending ? c : -c;
            }
            var encoding = new List<int>();
            if (options.groupByWbs)
            {
                var wbsNodes = io.inputs.activityWbsNodes.rawArrayUnsafe;
                // Structure entries grouped by their parent's row; the roots fall under -1.
                var children = tree.wbsNodeStructure.ToLookup(s => s.parentRowId);
                // Writes the node's pair, then its kept activities sorted, then its children's
                // output. It returns whether anything at or below the node was kept.
                bool visit(WbsNodeStructureInfo node, int parentRow)
                {
                    // Where this node's output starts, so an empty subtree can be cut back out.
                    int at = encoding.Count;
                    encoding.Add(node.rowId);
                    encoding.Add(parentRow);
                    var rows = new List<int>();
                    for (int i = node.activitySegmentStart; i < node.activitySegmentStart + node.activitySegmentLength; i++)
                    {
                        int a = tree.flattenedNodeActivityBuffers[i];
                        // Only activities whose current node is this node are shown here. Rows for
                        // nodes held in other snapshots stay out.
                        if (keep[a] != 0 && wbsNodes[a] == node.rowId) rows.Add(a);
                    }
                    rows.Sort(compare);
                    foreach (var a in rows)
                    {
                        var (start, count) = tree.activityRowSegments.rawArrayUnsafe[a];
                        // The activity's row under this node. It exists because the tree gave the
                        // activity a row for every node its placements named, and it was found in
                        // this node's segment.
                        int row = Enumerable.Range(start, count).Select(i => tree.flattenedActivityRowIds[i]).First(r => tree.rowDirectory.rawArrayUnsafe[r].wbsNode == node.rowId);
                        encoding.Add(row);
                        encoding.Add(node.rowId);
                    }
                    bool any = rows.Count > 0;
                    // |= does not short-circuit, so every child is visited even after a kept one
                    // is found.
                    foreach (var child in children[node.rowId]) any |= visit(child, node.rowId);
                    // A node with nothing kept in its subtree is removed together with everything
                    // written after it. A node with no kept activities stays when a child has one,
                    // and it comes before that child.
                    if (!any) encoding.RemoveRange(at, encoding.Count - at);
                    return any;
                }
                // Top nodes get parent -1.
                foreach (var root in children[-1]) visit(root, -1);
            }
            else
            {
                // Without grouping, each row id is the activity index itself and every row is a
                // top row. TryApplyPendingUpdate sets repository.isUsingWbs from the same options,
                // and that flag tells how the ids are read.
                var rows = Enumerable.Range(0, n).Where(a => keep[a] != 0).ToList();
                rows.Sort(compare);
                foreach (var a in rows) { encoding.Add(a); encoding.Add(-1); }
            }
            // A null submitEncodingFn sends the update to SubmitEncoding: the pending slot and the
            // timer.
            var update = new StructureUpdate(new StructureRequest(submitEncodingFn != null, dataset, simPtr, options), encoding);
            (submitEncodingFn ?? SubmitEncoding)(update);
        }
    }

    /// <summary>
    /// A new state with these four values replaced. Every other field, including the managers and
    /// the structure processor, is shared with the old state.
    /// </summary>
    static GanttViewState withOptions(GanttViewState s, bool lockFilterSortGroup, FilterGroupSortOptions options, bool showHistoryAnnotations, bool showExceptionLines) =>
        new GanttViewState(lockFilterSortGroup, options, s.structureProcessor, s.selectedActivityDetailsManager, s.predsTableManager, s.succsTableManager, s.selectedWbsNodeDetailsManager,
            s.scheduleDetailsManager, s.wbsActivityUnificationTree, s.wbsDrivingPathBufferPool, s.wbsDrivingPathRenderBuffers, showHistoryAnnotations, showExceptionLines,
            s.expandAllCommand, s.collapseAllCommand, s.collapsedWbsRowIds, s.exportVM, s.selectedRow, s.selectedActivity, s.selectedActivitySubView, s.selectedWbsNode, s.laneShadingProfiles);

    /// <summary>Asks for the rows under the new options at the pointer, stores the setting and gives the state holding the options.</summary>
    static GanttViewState applyOptions(Types.DatabaseMetadata database, Guid datasetId, PartitionedDataset partitioned, TimelineEventPtr timelineEvtPtr,
        GanttViewState viewState, FilterGroupSortOptions options, string key, string value)
    {
        // Rows are recomputed at the pointer's simulation before the setting is written. The
        // returned state carries the new options.
        viewState.structureProcessor.SubmitRequest(new StructureRequest(true, partitioned, TimelineModule.convertToSimPtr(partitioned.simulated.simulations, timelineEvtPtr), options));
        Database.tryWriteDatasetSetting(database, datasetId, key, value);
        return withOptions(viewState, viewState.lockFilterSortGroup, options, viewState.showHistoryAnnotations, viewState.showExceptionLines);
    }

    /// <summary>
    /// A null argument keeps the old value. The active filters are always carried over unchanged.
    /// </summary>
    static FilterGroupSortOptions options(FilterGroupSortOptions o, ActivitySortField sortField = null, bool? sortAscending = null, bool? groupByWbs = null, bool? enableFiltering = null, bool? mustMatchAllFilters = null) =>
        new FilterGroupSortOptions(sortField ?? o.sortField, sortAscending ?? o.sortAscending, groupByWbs ?? o.groupByWbs, enableFiltering ?? o.enableFiltering, mustMatchAllFilters ?? o.mustMatchAllFilters, o.activeFilters);

    /// <summary>
    /// Stored as the field's index in orderedSortFields. An index of -1 for an unknown field is
    /// clamped to 0 when init reads it back.
    /// </summary>
    public static GanttViewState setSortField(Types.DatabaseMetadata database, Guid datasetId, PartitionedDataset partitioned, TimelineEventPtr timelineEvtPtr, ActivitySortField field, GanttViewState viewState) =>
        applyOptions(database, datasetId, partitioned, timelineEvtPtr, viewState, options(viewState.filterGroupSortOptions, sortField: field), GanttSortFieldSetting, System.Array.IndexOf(orderedSortFields, field).ToString());

    /// <summary>
    /// Booleans are stored as lower-case "true" or "false".
    /// </summary>
    public static GanttViewState setSortFieldIsAscending(Types.DatabaseMetadata database, Guid datasetId, PartitionedDataset partitioned, TimelineEventPtr timelineEvtPtr, bool isAscending, GanttViewState viewState) =>
        applyOptions(database, datasetId, partitioned, timelineEvtPtr, viewState, options(viewState.filterGroupSortOptions, sortAscending: isAscending), GanttSortFieldIsAscendingSetting, isAscending.ToString().ToLower());

    public static GanttViewState setIsGroupedByWbs(Types.DatabaseMetadata database, Guid datasetId, PartitionedDataset partitioned, TimelineEventPtr timelineEvtPtr, bool isGrouped, GanttViewState viewState) =>
        applyOptions(database, datasetId, partitioned, timelineEvtPtr, viewState, options(viewState.filterGroupSortOptions, groupByWbs: isGrouped), GanttIsGroupedByWbsSetting, isGrouped.ToString().ToLower());

    public static GanttViewState setIsFilteringEnabled(Types.DatabaseMetadata database, Guid datasetId, PartitionedDataset partitioned, TimelineEventPtr timelineEvtPtr, bool isEnabled, GanttViewState viewState) =>
        applyOptions(database, datasetId, partitioned, timelineEvtPtr, viewState, options(viewState.filterGroupSortOptions, enableFiltering: isEnabled), GanttIsFilteringEnabledSetting, isEnabled.ToString().ToLower());

    public static GanttViewState setMustMatchAllFilters(Types.DatabaseMetadata database, Guid datasetId, PartitionedDataset partitioned, TimelineEventPtr timelineEvtPtr, bool mustMatchAll, GanttViewState viewState) =>
        applyOptions(database, datasetId, partitioned, timelineEvtPtr, viewState, options(viewState.filterGroupSortOptions, mustMatchAllFilters: mustMatchAll), GanttMustMatchAllFiltersSetting, mustMatchAll.ToString().ToLower());

    /// <summary>Locking keeps the options as they are while the timeline moves; unlocking asks for the rows again at the pointer.</summary>
    public static GanttViewState setLockFilterSortGroup(PartitionedDataset partitioned, TimelineEventPtr timelineEvtPtr, bool isLocked, GanttViewState viewState)
    {
        // Unlocking recomputes the rows with the current options at the pointer. Locking submits
        // nothing.
        if (!isLocked)
            viewState.structureProcessor.SubmitRequest(new StructureRequest(true, partitioned, TimelineModule.convertToSimPtr(partitioned.simulated.simulations, timelineEvtPtr), viewState.filterGroupSortOptions));
        return withOptions(viewState, isLocked, viewState.filterGroupSortOptions, viewState.showHistoryAnnotations, viewState.showExceptionLines);
    }

    public static GanttViewState setShowExceptionLines(Types.DatabaseMetadata database, Guid datasetId, bool show, GanttViewState viewState)
    {
        // Rows do not depend on this option, so no structure request is made.
        Database.tryWriteDatasetSetting(database, datasetId, GanttShowExceptionLinesSetting, show.ToString().ToLower());
        return withOptions(viewState, viewState.lockFilterSortGroup, viewState.filterGroupSortOptions, viewState.showHistoryAnnotations, show);
    }

    public static GanttViewState setShowAnnotations(Types.DatabaseMetadata database, Guid datasetId, bool show, GanttViewState viewState)
    {
        // No structure request; only the setting and the flag change.
        Database.tryWriteDatasetSetting(database, datasetId, GanttShowDelayAnnotationsSetting, show.ToString().ToLower());
        return withOptions(viewState, viewState.lockFilterSortGroup, viewState.filterGroupSortOptions, show, viewState.showExceptionLines);
    }

    /// <summary>
    /// The Gantt's state for a dataset: the options stored with it (else activity id order, grouped
    /// by WBS, no filters), the WBS tree of every activity's nodes over the snapshots, the
    /// managers of the details panes and tables, and the structure processor (not yet started).
    /// </summary>
    public static GanttViewState init(Types.DatabaseMetadata database, Guid datasetId, PartitionedDataset partitioned, ScheduleInputsOutputsCache inputsOutputsCache,
        GanttController controller, GanttSlimController slimController, SuperGridBoxController predsController, SuperGridBoxController succsController,
        ScheduleDetailsController scheduleDetailsController, SelectedActivityDetailsController activityDetailsController, SelectedWbsNodeDetailsController wbsDetailsController,
        FSharpFunc<Unit, Unit> dispatchStructureUpdate, FSharpFunc<Unit, Unit> dispatchExpandAll, FSharpFunc<Unit, Unit> dispatchCollapseAll)
    {
        // Null when the setting is not stored.
        string read(string key) => Database.tryReadDatasetSetting(database, datasetId, key) is var v && v.IsSome ? v.Value : null;
        // The default applies when the setting is missing or does not read as a bool.
        bool setting(string key, bool byDefault) => Serialization.Bool.deserialize(read(key)) is var v && v.IsSome ? v.Value : byDefault;
        var schedule = partitioned.unified.schedule;
        var placements = new List<(int, int)>();
        // The null prepended stands for the last simulation's post snapshot, and every simulation
        // adds its pre snapshot. So placements cover every snapshot, and there must be at least
        // one simulation.
        foreach (var sim in partitioned.simulated.simulations.rawArrayUnsafe.Prepend(null))
        {
            var snapshot = sim == null ? partitioned.simulated.simulations.rawArrayUnsafe[^1].diff.post : sim.diff.pre;
            // Only existing activities are placed, under their node in that snapshot.
            for (int a = 0; a < snapshot.activityExists.rawArrayUnsafe.Length; a++)
                if (snapshot.activityExists.rawArrayUnsafe[a]) placements.Add((a, snapshot.activityWbsNode.rawArrayUnsafe[a]));
        }
        var tree = buildWbsActivityUnificationTree(schedule.wbs, schedule.network.numActivities, placements);
        // A missing or unreadable value leaves 0, the first sort field. The clamp below sends an
        // index past the end to the last field.
        int.TryParse(read(GanttSortFieldSetting), out var sortIdx);
        var filters = new HashSet<BuiltInActivityFilter>();
        // Order must match BuiltInActivityFilter.Tags: position t becomes the filter with tag t.
        var filterKeys = new[] { GanttBuiltInFilterDrivingPathSetting, GanttBuiltInFilterDrivingPathPeriodSetting, GanttBuiltInFilterDrivingPathAllPeriodsSetting, GanttBuiltInFilterCriticalSetting,
            GanttBuiltInFilterNearCriticalSetting, GanttBuiltInFilterNonCriticalSetting, GanttBuiltInFilterUnstartedSetting, GanttBuiltInFilterInProgressSetting, GanttBuiltInFilterCompleteSetting };
        for (int t = 0; t < filterKeys.Length; t++)
            if (setting(filterKeys[t], false)) filters.Add(new BuiltInActivityFilter(t));
        // Defaults: ascending, grouped by WBS, filtering enabled, and matching any filter rather
        // than all.
        var options = new FilterGroupSortOptions(orderedSortFields[Math.Clamp(sortIdx, 0, orderedSortFields.Length - 1)], setting(GanttSortFieldIsAscendingSetting, true),
            setting(GanttIsGroupedByWbsSetting, true), setting(GanttIsFilteringEnabledSetting, true), setting(GanttMustMatchAllFiltersSetting, false), new ReadOnlyHashSet<BuiltInActivityFilter>(filters));
        // One empty render list per WBS node, shared by the repository and the state.
        var renderBuffers = new TypedIndexArray<List<CriticalInterval>>(schedule.wbs.nodes.rawArrayUnsafe.Select(_ => new List<CriticalInterval>()).ToArray());
        // The chart spans from the first to the last timeline instant.
        controller.SessionParams = new GanttControlSessionParams(new GanttDataRepository(schedule, tree, renderBuffers, inputsOutputsCache, options.groupByWbs),
            new CoordinateInterval(partitioned.timelineIntervalsAndInstants.instants[0], partitioned.timelineIntervalsAndInstants.instants[^1]));
        RelationshipsTableManager table(SuperGridBoxController c, bool preds)
        {
            // The cache is handed over through a function that returns it.
            var manager = new RelationshipsTableManager(c, slimController, options.groupByWbs, preds, () => inputsOutputsCache);
            manager.wbsUnificationTree = tree;
            // The grid's cells are the manager's (GetGridCells): column 0 the linked activity's code, 1 the link's type.
            c.ClearColumns();
            // The manager supplies the grid's cells; the columns are cleared before it is attached
            // and added after.
            c.DataSource = manager;
            c.AddColumns(new[] { new SuperGridBoxColumn(0, preds ? "Predecessor" : "Successor", null, null, 0, 120), new SuperGridBoxColumn(1, "Type", null, null, 0, 60) });
            return manager;
        }
        // With nothing stored: no directory, the selected-timeline-node mode, and both include
        // flags on.
        var exportVM = new ExportVM(read(GanttLastSuccessfulExportDirectory) ?? "",
            setting(GanttLastExportModeWasSelectedTimelineNode, true) ? ExportMode.SelectedTimelineNode : ExportMode.PerPeriodSnapshots,
            setting(GanttLastExportContainedPeriodStart, true), setting(GanttLastExportContainedHalfStep, true));
        // Comma-separated node ids. Unreadable entries become -1, and those and any out-of-range
        // ids are dropped: "3,x,99" with ten nodes keeps [3].
        var collapsed = (read(GanttCollapsedWbsIdsSetting) ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(s => int.TryParse(s, out var id) ? id : -1).Where(id => id >= 0 && id < tree.wbsNodeStructure.Length).ToList();
        // The state starts unlocked, with nothing selected. The structure processor is created but
        // not started.
        return new GanttViewState(false, options, new StructureProcessor(tree, schedule, inputsOutputsCache, dispatchStructureUpdate),
            new SelectedActivityDetailsManager(activityDetailsController, inputsOutputsCache), table(predsController, true), table(succsController, false),
            new SelectedWbsNodeDetailsManager(wbsDetailsController, inputsOutputsCache, tree), new ScheduleDetailsManager(scheduleDetailsController, inputsOutputsCache), tree,
            new Stack<List<CriticalInterval>>(), renderBuffers, setting(GanttShowDelayAnnotationsSetting, true), setting(GanttShowExceptionLinesSetting, false),
            new CommandManagerCommand(new ExpandAllCanExecute(controller).Invoke, new ExpandAllExecute(dispatchExpandAll).Invoke),
            new CommandManagerCommand(new CollapseAllCanExecute(controller).Invoke, new CollapseAllExecute(dispatchCollapseAll).Invoke),
            collapsed, exportVM, FSharpValueOption<int>.ValueNone, FSharpValueOption<int>.ValueNone, SelectedActivityDetailsSubView.Details, FSharpValueOption<int>.ValueNone, new LaneShadingProfile[0]);
    }

    /// <summary>The record's structural equality, field by field, as its declaration promises.</summary>
    public sealed partial class GanttViewState
    {
        /// <summary>
        /// Every field in one order. Equality and hashing both walk this array, so it must list
        /// each field exactly once.
        /// </summary>
        object[] fields() => new object[] { _lockFilterSortGroup, _filterGroupSortOptions, _structureProcessor, _selectedActivityDetailsManager, _predsTableManager, _succsTableManager,
            _selectedWbsNodeDetailsManager, _scheduleDetailsManager, _wbsActivityUnificationTree, _wbsDrivingPathBufferPool, _wbsDrivingPathRenderBuffers, _showHistoryAnnotations,
            _showExceptionLines, _expandAllCommand, _collapseAllCommand, _collapsedWbsRowIds, _exportVM, _selectedRow, _selectedActivity, _selectedActivitySubView, _selectedWbsNode,
            _laneShadingProfiles };

        /// <summary>
        /// Fields are compared pairwise, in order, with the given comparer; the first pair that
        /// differs makes the states unequal.
        /// </summary>
        public bool Equals(object other, IEqualityComparer comp) =>
            other is GanttViewState o && fields().Zip(o.fields()).All(p => comp.Equals(p.First, p.Second));

        /// <summary>
        /// Uses the generic equality comparer.
        /// </summary>
        public bool Equals(GanttViewState other) => Equals(other, LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// Same comparison for an untyped argument.
        /// </summary>
        public override bool Equals(object other) => Equals(other, LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// Each field folds in as h * 31 plus its hash, with null counting as 0. Field hashes 2 and
        /// 5 give (0 * 31 + 2) * 31 + 5 = 67.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp) => fields().Aggregate(0, (h, f) => h * 31 + (f == null ? 0 : comp.GetHashCode(f)));

        /// <summary>
        /// Uses the generic equality comparer, matching Equals.
        /// </summary>
        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }
}
