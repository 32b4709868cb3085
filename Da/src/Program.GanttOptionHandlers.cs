/*
 * Turns Gantt option changes into the next (Model, command list) pair for the update loop. Most
 * setters pass the dataset's database id, partitioned data, current timeline event and current
 * Gantt view state to a Gantt function, and withGantt puts the returned state into a rebuilt
 * DatasetModel for WithDataset. Handlers that depend on a selected timeline node return the model
 * untouched when nothing is selected. Expand-all and collapse-all instead change the Gantt view
 * state's collapsed row set in place and submit a structure request.
 */
namespace Da {
    using System;
    using Da.Shared;
    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Collections;
    using static Da.Annotations;
    using static Da.Gantt;
    using ApplicationContext = Types.ApplicationContext;

    static public partial class Program {
        /// <summary>
        /// Acts only when a timeline node is selected, and then passes that node's pointer on. With
        /// no selection, the same model comes back with an empty command list.
        /// </summary>
        internal static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> onChangedGanttPredecessorLink(Model model, DatasetModel<GanttViewState> dataset) =>
            dataset.timelineState.selectedNode.IsSome ? changeGanttPredecessorLink(model, dataset, dataset.timelineState.selectedNode.Item)
            : new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);

        /// <summary>
        /// Unlike the predecessor handler, this passes the selectedNode option itself, not its
        /// Item, along with a trailing null.
        /// </summary>
        internal static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> onChangedGanttActivityLevelSubView(Model model, SelectedActivityDetailsSubView subView, DatasetModel<GanttViewState> dataset) =>
            dataset.timelineState.selectedNode.IsSome ? cjc(model, subView, dataset, dataset.timelineState.selectedNode, null)
            : new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);

        /// <summary>
        /// Unlike the other setters, the lock call takes neither the database nor the dataset id,
        /// only the partitioned data, current event, flag and view state.
        /// </summary>
        internal static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> onChangedGanttLock(Model model, DatasetModel<GanttViewState> dataset, bool @lock) =>
            withGantt(model, dataset, Gantt.setLockFilterSortGroup(dataset.partitioned, dataset.timelineState.currentEvent, @lock, dataset.ganttViewState));

        /// <summary>
        /// The sort, grouping and filter setters share one argument shape: database, dataset id,
        /// partitioned data, current event, the new value, then the current view state. The view
        /// state they return replaces the old one through withGantt.
        /// </summary>
        internal static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> onChangedGanttSortField(ApplicationContext appCtx, Model model, DatasetModel<GanttViewState> dataset, ActivitySortField field) =>
            withGantt(model, dataset, Gantt.setSortField(appCtx.database, dataset.datasetId, dataset.partitioned, dataset.timelineState.currentEvent, field, dataset.ganttViewState));

        internal static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> onChangedGanttIsAscending(ApplicationContext appCtx, Model model, DatasetModel<GanttViewState> dataset, bool isAscending) =>
            withGantt(model, dataset, Gantt.setSortFieldIsAscending(appCtx.database, dataset.datasetId, dataset.partitioned, dataset.timelineState.currentEvent, isAscending, dataset.ganttViewState));

        internal static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> onChangedGanttIsGroupedByWbs(ApplicationContext appCtx, Model model, DatasetModel<GanttViewState> dataset, bool isGrouped) =>
            withGantt(model, dataset, Gantt.setIsGroupedByWbs(appCtx.database, dataset.datasetId, dataset.partitioned, dataset.timelineState.currentEvent, isGrouped, dataset.ganttViewState));

        internal static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> onChangedGanttIsFilteringEnabled(ApplicationContext appCtx, Model model, DatasetModel<GanttViewState> dataset, bool isEnabled) =>
            withGantt(model, dataset, Gantt.setIsFilteringEnabled(appCtx.database, dataset.datasetId, dataset.partitioned, dataset.timelineState.currentEvent, isEnabled, dataset.ganttViewState));

        internal static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> onChangedGanttMustMatchAllFilters(ApplicationContext appCtx, Model model, DatasetModel<GanttViewState> dataset, bool mustMatchAllFilters) =>
            withGantt(model, dataset, Gantt.setMustMatchAllFilters(appCtx.database, dataset.datasetId, dataset.partitioned, dataset.timelineState.currentEvent, mustMatchAllFilters, dataset.ganttViewState));

        /// <summary>
        /// The Gantt function takes the filter before the flag, which is the reverse of this
        /// handler's parameter order.
        /// </summary>
        internal static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> onChangedGanttFilterIsActive(ApplicationContext appCtx, Model model, DatasetModel<GanttViewState> dataset, bool isActive, BuiltInActivityFilter filter) =>
            withGantt(model, dataset, Gantt.setFilterIsActive(appCtx.database, dataset.datasetId, dataset.partitioned, dataset.timelineState.currentEvent, filter, isActive, dataset.ganttViewState));

        /// <summary>
        /// Needs no partitioned data or current event, only the database, dataset id, flag and view
        /// state.
        /// </summary>
        internal static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> onChangedGanttShowExceptionLines(ApplicationContext appCtx, Model model, DatasetModel<GanttViewState> dataset, bool show) =>
            withGantt(model, dataset, Gantt.setShowExceptionLines(appCtx.database, dataset.datasetId, show, dataset.ganttViewState));

        /// <summary>
        /// Expands every Gantt row by emptying the Gantt's collapsed WBS rows instead of producing a
        /// new Model.
        /// </summary>
        static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> onExpandGanttAllClick(Model model, DatasetModel<GanttViewState> dataset) {
            // Rows are expanded only while no modal is displayed. With a modal open, the click
            // still returns the model and an empty command list.
            if (model.modalDisplay.Equals(ModalDisplay.NoModal))
                setAllWbsRowsCollapsed(dataset, false);
            // The same model instance is returned whether or not rows were expanded, and no
            // command is issued. The expansion lives in the Gantt's own state, not in a changed
            // model.
            return new(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
        }

        /// <summary>
        /// Collapses every Gantt row. It mirrors onExpandGanttAllClick and acts on the Gantt's
        /// collapsed WBS rows in place.
        /// </summary>
        static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> onCollapseGanttAllClick(Model model, DatasetModel<GanttViewState> dataset) {
            // The same guard applies here: the collapse is skipped while a modal is displayed.
            if (model.modalDisplay.Equals(ModalDisplay.NoModal))
                setAllWbsRowsCollapsed(dataset, true);
            // Returns the incoming model unchanged with an empty command list. The collapse is
            // carried only by the Gantt's state.
            return new(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
        }

        /// <summary>
        /// Rebuilds the DatasetModel by copying every field positionally and swapping in only the
        /// new Gantt state. Any change to DatasetModel's constructor order must be matched here.
        /// The modal display is carried over unchanged.
        /// </summary>
        static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> withGantt(Model model, DatasetModel<GanttViewState> dataset, GanttViewState gantt) =>
            new(WithDataset(model, model.modalDisplay, new DatasetModel<GanttViewState>(dataset.datasetId, dataset.name, dataset.simulationSettings, dataset.schedule, dataset.partitioned, dataset.timelineState, dataset.cache,
                dataset.activityHistograms, dataset.reportData, dataset.arrowsAnalysis, dataset.networkViewState, gantt, dataset.elementViews, dataset.activityFind)), FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);

        /// <summary>The selected activity's details and its links shown again at the node's point.</summary>
        static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> changeGanttPredecessorLink(Model model, DatasetModel<GanttViewState> dataset, TimelineNodePtr itemPtr)
        {
            // Re-selects only when an activity is already selected. The node pointer is turned
            // into an event pointer and then into a simulation pointer. selectActivity's return
            // value is dropped, and the model comes back unchanged.
            if (dataset.ganttViewState.selectedActivity.IsSome)
                Gantt.selectActivity(dataset.cache, dataset.partitioned, TimelineModule.convertToSimPtr(dataset.partitioned.simulated.simulations, TimelineModule.convertToEventPtr(itemPtr)), dataset.ganttViewState,
                    model.ganttSlimController, dataset.ganttViewState.selectedActivity.Item);
            return new(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
        }

        /// <summary>Every WBS row collapsed (or none), the rows asked for again at the timeline's point.</summary>
        static void setAllWbsRowsCollapsed(DatasetModel<GanttViewState> dataset, bool collapsed)
        {
            // s is the dataset's own view state object, so the changes below are made in place,
            // not on a copy.
            var s = dataset.ganttViewState;
            // Clearing first means expanding leaves no collapsed rows, and collapsing starts from
            // an empty set. Because of this, no row index is added twice.
            s.collapsedWbsRowIds.Clear();
            if (collapsed)
                for (var row = 0; row < s.wbsActivityUnificationTree.wbsNodeStructure.Length; row++) s.collapsedWbsRowIds.Add(row);
            // The request is submitted after the set is updated, in both the expand and collapse
            // cases. It carries the timeline's current event, converted to a simulation pointer,
            // and the current filter, group and sort options.
            s.structureProcessor.SubmitRequest(new StructureRequest(true, dataset.partitioned, TimelineModule.convertToSimPtr(dataset.partitioned.simulated.simulations, dataset.timelineState.currentEvent), s.filterGroupSortOptions));
        }
    }
}
