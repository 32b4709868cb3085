using static Da.Annotations;
using Elmish;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using Controls;

namespace Da{
    // Program.fsx.cs's searches of a Gantt row from the selected timeline node: the row of an
    // activity the node concerns, below or above the Gantt's row, selected through GanttSelectRow.
    public static partial class Program{
        /// <summary>
        /// With no selected timeline node there is no starting point, so the search does nothing
        /// and returns the model unchanged.
        /// </summary>
        public static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> searchRowIdForwardsCore(Model model, FSharpValueOption<int> rowId) => ifDatasetExists<Msg>(FuncConvert.FromFunc((DatasetModel<Gantt.GanttViewState> dataset) =>{
            var timelineNodePtrOption = dataset.timelineState.selectedNode;
            if (timelineNodePtrOption.IsNone) {
                return Tuple.Create<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
            }

            return searchRowIdCore(model, rowId, dataset, timelineNodePtrOption, null);
        }), model);

        /// <summary>
        /// Same guard as the forward search: the backward search also needs a selected node to
        /// start from.
        /// </summary>
        public static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> searchRowIdBackwardsCore(Model model) => ifDatasetExists<Msg>(FuncConvert.FromFunc((DatasetModel<Gantt.GanttViewState> dataset) =>{
            var timelineNodePtrOption = dataset.timelineState.selectedNode;
            if (timelineNodePtrOption.IsNone) {
                return Tuple.Create<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
            }

            return searchFromNodeBackwards(model, dataset, timelineNodePtrOption, null);
        }), model);

        /// <summary>
        /// The rows below rowId as the Gantt shows them (every row from the top without one),
        /// searched for the first whose activity the selected node concerns.
        /// </summary>
        internal static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> searchRowIdCore(Model model, FSharpValueOption<int> rowId, DatasetModel<Gantt.GanttViewState> dataset, FSharpValueOption<TimelineNodePtr> matchValue, Unit unitVar) =>
            selectRowOfNodeActivity(model, dataset, matchValue.Item, rowId.IsSome
                ? model.ganttController.GetRowIdsDownwardAfter(rowId.Item, SuperListBoxTreeMode.AllNodes, SuperListBoxSelectableMode.Selectable)
                : model.ganttController.VisibleRowIds);

        /// <summary>
        /// The rows above the Gantt's selected row, nearest first (every row from the bottom
        /// without one), searched for the first whose activity the selected node concerns.
        /// </summary>
        internal static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> searchFromNodeBackwards(Model model, DatasetModel<Gantt.GanttViewState> dataset, FSharpValueOption<TimelineNodePtr> matchValue, Unit unitVar) =>
            selectRowOfNodeActivity(model, dataset, matchValue.Item, dataset.ganttViewState.selectedRow.IsSome
                ? model.ganttController.GetRowIdsUpwardBefore(dataset.ganttViewState.selectedRow.Item, SuperListBoxTreeMode.AllNodes, SuperListBoxSelectableMode.Selectable)
                : model.ganttController.VisibleRowIds.Reverse());

        /// <summary>
        /// The first of the rows holding one of the node's activities is selected; no such row
        /// leaves the model and the Gantt as they are.
        /// </summary>
        static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> selectRowOfNodeActivity(Model model, DatasetModel<Gantt.GanttViewState> dataset, TimelineNodePtr ptr, IEnumerable<int> rows){
            var activities = nodeActivities(dataset, ptr.Node);
            foreach (var row in rows) {
                var actId = Gantt.getActIdFromRowId(model.ganttController, dataset.ganttViewState.wbsActivityUnificationTree, row);
                if (actId.IsSome && activities.Contains(actId.Item)) {
                    return Tuple.Create(model, Cmd.ofMsg(Msg.NewGanttSelectRow(FSharpValueOption<int>.NewValueSome(row))));
                }
            }
            return Tuple.Create<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
        }

        /// <summary>
        /// The activities the node and the nodes below it concern: the actual starts and finishes
        /// set at a progress instant, the activities an engine event held at the data date, an
        /// irregular actual's and a duration adjustment's activity.
        /// </summary>
        static HashSet<int> nodeActivities(DatasetModel<Gantt.GanttViewState> dataset, TimelineNode node){
            var activities = new HashSet<int>();
            foreach (var n in TimelineModule.traverseExpandedFrontierForward(dataset.partitioned.timeline, true, true, node)) {
                switch (n.NodeType) {
                    case TimelineNodeType.ProgressActualsEvent progress:
                        activities.UnionWith(progress.item.startedActivities);
                        activities.UnionWith(progress.item.finishedActivities);
                        break;
                    case TimelineNodeType.EngineEvent engineEvent:
                        var events = dataset.partitioned.simulated.simulations.rawArrayUnsafe[engineEvent.item.periodId].streamedIrregularActuals;
                        activities.UnionWith(((Simulation.SimulationEventDetail.EngineEvent)events.rawArrayUnsafe[engineEvent.item.partition.Event_idx_start].detail).Item);
                        break;
                    case TimelineNodeType.ImproperProgressActual actual:
                        activities.Add(actual.item.activity);
                        break;
                    case TimelineNodeType.DurationAdjustment adjustment:
                        activities.Add(adjustment.item.activity);
                        break;
                }
            }
            return activities;
        }
    }
}
