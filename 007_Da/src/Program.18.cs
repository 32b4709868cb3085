namespace Da {
    using System;
    using Da.Shared;
    using Ava.Controls.Views;
    using Ava.Controls.Views.WebBrowser;
    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Collections;
    using Elmish;
    using Elmish.WPF;
    using static Da.Currency;
    using static Da.Shared.Styles;
    using Y = System.Windows.Style;
    using U = Util;
    using static Prelude;
    using Gantt;
    using Row = Views.ViewRow<Activity>;
    using Grid = Views.ViewGrid<Activity>;
    using AnnotatedGrid = Views.Annotated.ViewGrid<Activity>;

    static public partial class Program {
        /// <summary>
        /// Elmish update step for a change to the selected item's predecessor link. The result
        /// pairs the next model with a command list, and an empty list dispatches nothing. With no
        /// selected item the change is dropped and the model comes back as it was, so nothing is
        /// queued for a later selection.
        /// </summary>
        static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> onChangedGanttPredecessorLink(Model model, DatasetModel<GanttViewState> dataset) =>
            match(dataset.ViewState.SelectedItemPtr,
            some: itemPtr => changeGanttPredecessorLink(model, dataset, itemPtr),
            none: () => new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(model, empty<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>()));

        /// <summary>
        /// Same shape as onChangedGanttPredecessorLink. The chosen sub-view is applied only when an
        /// item is selected. Otherwise the request is discarded and the model is returned unchanged
        /// with no command.
        /// </summary>
        static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> onChangedGanttActivityLevelSubView(Model model, SelectedActivityDetailsSubView subView, DatasetModel<GanttViewState> dataset) =>
            match(dataset.ViewState.SelectedItemPtr,
            some: itemPtr => selectGanttActivityLevelSubView(model, subView, dataset, itemPtr),
            none: () => new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(model, empty<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>()));

        /// <summary>
        /// Rebuilds Model and DatasetModel field by field, and only the Gantt view state gets a new
        /// value. The model's dataset is taken from the dataset argument rather than from model, so
        /// whatever model held before is replaced and is always some afterwards. Every handler
        /// below repeats this same copy. A field added to either constructor has to be threaded
        /// through each of them, or that handler will not carry it over. Unlike the sort, group and
        /// filter handlers, this recompute takes no application database, only the current view
        /// state, the timeline anchor and the lock flag.
        /// </summary>
        static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> onChangedGanttLock(Model model, DatasetModel<GanttViewState> dataset, bool @lock) =>
            new (new Model(
                topBodyGridSplitterValue: model.TopBodyGridSplitterValue,
                bodyBottomGridSplitterValue: model.BodyBottomGridSplitterValue,
                daModal: model.DaModal,
                currentModal: model.CurrentModal,
                dataset: some(new DatasetModel<GanttViewState>(
                    database: dataset.Database,
                    ganttKeyColumnsLayoutName: dataset.GanttKeyColumnsLayoutName,
                    timeGridGanttScrollOffsetMaster: dataset.TimeGridGanttScrollOffsetMaster,
                    relationsGridGanttScrollOffsetMaster: dataset.RelationsGridGanttScrollOffsetMaster,
                    viewState: dataset.ViewState,
                    selectedActivityLevelSubView: dataset.SelectedActivityLevelSubView,
                    timeGridSortedColumnName: dataset.TimeGridSortedColumnName,
                    predecessorsGridSortedColumnName: dataset.PredecessorsGridSortedColumnName,
                    successorsGridSortedColumnName: dataset.SuccessorsGridSortedColumnName,
                    timeGridScrollToSelectedItemRequested: dataset.TimeGridScrollToSelectedItemRequested,
                    relationsGridScrollToSelectedItemRequested: dataset.RelationsGridScrollToSelectedItemRequested,
                    ganttViewStateValue: Gantt.setLockFilterSortGroup(dataset.GanttViewState, dataset.ViewState.TimelineAnchor, @lock, dataset.TimelineService),
                    timelineService: dataset.TimelineService,
                    activityFiltersEmbedded: dataset.ActivityFiltersEmbedded)),
                showGanttDatasets: model.ShowGanttDatasets,
                ganttDataset: model.GanttDataset,
                rowsGrid: model.RowsGrid,
                relationsGrid: model.RelationsGrid,
                wbsBarsGrid: model.WbsBarsGrid,
                gridColumns: model.GridColumns,
                rowsGridSortedColumnName: model.RowsGridSortedColumnName,
                exceptionsGridSortedColumnName: model.ExceptionsGridSortedColumnName,
                rowsGridSplitterPos: model.RowsGridSplitterPos,
                predecessorsGridSplitterPos: model.PredecessorsGridSplitterPos,
                relationsGridSplitterPos: model.RelationsGridSplitterPos,
                wbsBarsGridSplitterPos: model.WbsBarsGridSplitterPos,
                messageLatch: model.MessageLatch,
                messageReplace: model.MessageReplace,
                shiftImgReplace: model.ShiftImgReplace,
                multiRevisionShiftImgReplace: model.MultiRevisionShiftImgReplace,
                singleRevisionShiftImgDicoLatch: model.SingleRevisionShiftImgDicoLatch,
                webView: model.WebView,
                strm: model.Strm,
                cts: model.Cts), empty<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>());

        /// <summary>
        /// Same copy as onChangedGanttLock, with only the view state recomputed for the new sort
        /// field. Both the application database and the dataset's own database are passed in. The
        /// timeline anchor comes from the unchanged ViewState, so the timeline position carries
        /// over into the recomputed state. No command is issued, so any refresh of the rows comes
        /// from the new view state alone.
        /// </summary>
        static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> onChangedGanttSortField(ApplicationContext appCtx, Model model, DatasetModel<GanttViewState> dataset, ActivitySortField field) =>
            new (new Model(
                topBodyGridSplitterValue: model.TopBodyGridSplitterValue,
                bodyBottomGridSplitterValue: model.BodyBottomGridSplitterValue,
                daModal: model.DaModal,
                currentModal: model.CurrentModal,
                dataset: some(new DatasetModel<GanttViewState>(
                    database: dataset.Database,
                    ganttKeyColumnsLayoutName: dataset.GanttKeyColumnsLayoutName,
                    timeGridGanttScrollOffsetMaster: dataset.TimeGridGanttScrollOffsetMaster,
                    relationsGridGanttScrollOffsetMaster: dataset.RelationsGridGanttScrollOffsetMaster,
                    viewState: dataset.ViewState,
                    selectedActivityLevelSubView: dataset.SelectedActivityLevelSubView,
                    timeGridSortedColumnName: dataset.TimeGridSortedColumnName,
                    predecessorsGridSortedColumnName: dataset.PredecessorsGridSortedColumnName,
                    successorsGridSortedColumnName: dataset.SuccessorsGridSortedColumnName,
                    timeGridScrollToSelectedItemRequested: dataset.TimeGridScrollToSelectedItemRequested,
                    relationsGridScrollToSelectedItemRequested: dataset.RelationsGridScrollToSelectedItemRequested,
                    ganttViewStateValue: Gantt.setSortField(appCtx.ApplicationDb, dataset.Database, dataset.GanttViewState, dataset.ViewState.TimelineAnchor, field, dataset.TimelineService),
                    timelineService: dataset.TimelineService,
                    activityFiltersEmbedded: dataset.ActivityFiltersEmbedded)),
                showGanttDatasets: model.ShowGanttDatasets,
                ganttDataset: model.GanttDataset,
                rowsGrid: model.RowsGrid,
                relationsGrid: model.RelationsGrid,
                wbsBarsGrid: model.WbsBarsGrid,
                gridColumns: model.GridColumns,
                rowsGridSortedColumnName: model.RowsGridSortedColumnName,
                exceptionsGridSortedColumnName: model.ExceptionsGridSortedColumnName,
                rowsGridSplitterPos: model.RowsGridSplitterPos,
                predecessorsGridSplitterPos: model.PredecessorsGridSplitterPos,
                relationsGridSplitterPos: model.RelationsGridSplitterPos,
                wbsBarsGridSplitterPos: model.WbsBarsGridSplitterPos,
                messageLatch: model.MessageLatch,
                messageReplace: model.MessageReplace,
                shiftImgReplace: model.ShiftImgReplace,
                multiRevisionShiftImgReplace: model.MultiRevisionShiftImgReplace,
                singleRevisionShiftImgDicoLatch: model.SingleRevisionShiftImgDicoLatch,
                webView: model.WebView,
                strm: model.Strm,
                cts: model.Cts), empty<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>());

        /// <summary>
        /// Same copy as onChangedGanttSortField, with the sort direction changed instead of the
        /// field. The current sort field is not passed here, so it is whatever the existing
        /// GanttViewState already holds.
        /// </summary>
        static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> onChangedGanttIsAscending(ApplicationContext appCtx, Model model, DatasetModel<GanttViewState> dataset, bool isAscending) =>
            new (new Model(
                topBodyGridSplitterValue: model.TopBodyGridSplitterValue,
                bodyBottomGridSplitterValue: model.BodyBottomGridSplitterValue,
                daModal: model.DaModal,
                currentModal: model.CurrentModal,
                dataset: some(new DatasetModel<GanttViewState>(
                    database: dataset.Database,
                    ganttKeyColumnsLayoutName: dataset.GanttKeyColumnsLayoutName,
                    timeGridGanttScrollOffsetMaster: dataset.TimeGridGanttScrollOffsetMaster,
                    relationsGridGanttScrollOffsetMaster: dataset.RelationsGridGanttScrollOffsetMaster,
                    viewState: dataset.ViewState,
                    selectedActivityLevelSubView: dataset.SelectedActivityLevelSubView,
                    timeGridSortedColumnName: dataset.TimeGridSortedColumnName,
                    predecessorsGridSortedColumnName: dataset.PredecessorsGridSortedColumnName,
                    successorsGridSortedColumnName: dataset.SuccessorsGridSortedColumnName,
                    timeGridScrollToSelectedItemRequested: dataset.TimeGridScrollToSelectedItemRequested,
                    relationsGridScrollToSelectedItemRequested: dataset.RelationsGridScrollToSelectedItemRequested,
                    ganttViewStateValue: Gantt.setSortFieldIsAscending(appCtx.ApplicationDb, dataset.Database, dataset.GanttViewState, dataset.ViewState.TimelineAnchor, isAscending, dataset.TimelineService),
                    timelineService: dataset.TimelineService,
                    activityFiltersEmbedded: dataset.ActivityFiltersEmbedded)),
                showGanttDatasets: model.ShowGanttDatasets,
                ganttDataset: model.GanttDataset,
                rowsGrid: model.RowsGrid,
                relationsGrid: model.RelationsGrid,
                wbsBarsGrid: model.WbsBarsGrid,
                gridColumns: model.GridColumns,
                rowsGridSortedColumnName: model.RowsGridSortedColumnName,
                exceptionsGridSortedColumnName: model.ExceptionsGridSortedColumnName,
                rowsGridSplitterPos: model.RowsGridSplitterPos,
                predecessorsGridSplitterPos: model.PredecessorsGridSplitterPos,
                relationsGridSplitterPos: model.RelationsGridSplitterPos,
                wbsBarsGridSplitterPos: model.WbsBarsGridSplitterPos,
                messageLatch: model.MessageLatch,
                messageReplace: model.MessageReplace,
                shiftImgReplace: model.ShiftImgReplace,
                multiRevisionShiftImgReplace: model.MultiRevisionShiftImgReplace,
                singleRevisionShiftImgDicoLatch: model.SingleRevisionShiftImgDicoLatch,
                webView: model.WebView,
                strm: model.Strm,
                cts: model.Cts), empty<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>());

        /// <summary>
        /// Same copy as onChangedGanttSortField, with the work-breakdown grouping flag changed. The
        /// existing view state and timeline anchor are passed in, so the current sort and filter
        /// settings are inputs to the regrouped state.
        /// </summary>
        static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> onChangedGanttIsGroupedByWbs(ApplicationContext appCtx, Model model, DatasetModel<GanttViewState> dataset, bool isGrouped) =>
            new (new Model(
                topBodyGridSplitterValue: model.TopBodyGridSplitterValue,
                bodyBottomGridSplitterValue: model.BodyBottomGridSplitterValue,
                daModal: model.DaModal,
                currentModal: model.CurrentModal,
                dataset: some(new DatasetModel<GanttViewState>(
                    database: dataset.Database,
                    ganttKeyColumnsLayoutName: dataset.GanttKeyColumnsLayoutName,
                    timeGridGanttScrollOffsetMaster: dataset.TimeGridGanttScrollOffsetMaster,
                    relationsGridGanttScrollOffsetMaster: dataset.RelationsGridGanttScrollOffsetMaster,
                    viewState: dataset.ViewState,
                    selectedActivityLevelSubView: dataset.SelectedActivityLevelSubView,
                    timeGridSortedColumnName: dataset.TimeGridSortedColumnName,
                    predecessorsGridSortedColumnName: dataset.PredecessorsGridSortedColumnName,
                    successorsGridSortedColumnName: dataset.SuccessorsGridSortedColumnName,
                    timeGridScrollToSelectedItemRequested: dataset.TimeGridScrollToSelectedItemRequested,
                    relationsGridScrollToSelectedItemRequested: dataset.RelationsGridScrollToSelectedItemRequested,
                    ganttViewStateValue: Gantt.setIsGroupedByWbs(appCtx.ApplicationDb, dataset.Database, dataset.GanttViewState, dataset.ViewState.TimelineAnchor, isGrouped, dataset.TimelineService),
                    timelineService: dataset.TimelineService,
                    activityFiltersEmbedded: dataset.ActivityFiltersEmbedded)),
                showGanttDatasets: model.ShowGanttDatasets,
                ganttDataset: model.GanttDataset,
                rowsGrid: model.RowsGrid,
                relationsGrid: model.RelationsGrid,
                wbsBarsGrid: model.WbsBarsGrid,
                gridColumns: model.GridColumns,
                rowsGridSortedColumnName: model.RowsGridSortedColumnName,
                exceptionsGridSortedColumnName: model.ExceptionsGridSortedColumnName,
                rowsGridSplitterPos: model.RowsGridSplitterPos,
                predecessorsGridSplitterPos: model.PredecessorsGridSplitterPos,
                relationsGridSplitterPos: model.RelationsGridSplitterPos,
                wbsBarsGridSplitterPos: model.WbsBarsGridSplitterPos,
                messageLatch: model.MessageLatch,
                messageReplace: model.MessageReplace,
                shiftImgReplace: model.ShiftImgReplace,
                multiRevisionShiftImgReplace: model.MultiRevisionShiftImgReplace,
                singleRevisionShiftImgDicoLatch: model.SingleRevisionShiftImgDicoLatch,
                webView: model.WebView,
                strm: model.Strm,
                cts: model.Cts), empty<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>());

        /// <summary>
        /// Same copy as onChangedGanttSortField, with only the filtering-enabled flag changed.
        /// Individual filter selections are not touched here. They stay in the existing
        /// GanttViewState that is passed in.
        /// </summary>
        static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> onChangedGanttIsFilteringEnabled(ApplicationContext appCtx, Model model, DatasetModel<GanttViewState> dataset, bool isEnabled) =>
            new (new Model(
                topBodyGridSplitterValue: model.TopBodyGridSplitterValue,
                bodyBottomGridSplitterValue: model.BodyBottomGridSplitterValue,
                daModal: model.DaModal,
                currentModal: model.CurrentModal,
                dataset: some(new DatasetModel<GanttViewState>(
                    database: dataset.Database,
                    ganttKeyColumnsLayoutName: dataset.GanttKeyColumnsLayoutName,
                    timeGridGanttScrollOffsetMaster: dataset.TimeGridGanttScrollOffsetMaster,
                    relationsGridGanttScrollOffsetMaster: dataset.RelationsGridGanttScrollOffsetMaster,
                    viewState: dataset.ViewState,
                    selectedActivityLevelSubView: dataset.SelectedActivityLevelSubView,
                    timeGridSortedColumnName: dataset.TimeGridSortedColumnName,
                    predecessorsGridSortedColumnName: dataset.PredecessorsGridSortedColumnName,
                    successorsGridSortedColumnName: dataset.SuccessorsGridSortedColumnName,
                    timeGridScrollToSelectedItemRequested: dataset.TimeGridScrollToSelectedItemRequested,
                    relationsGridScrollToSelectedItemRequested: dataset.RelationsGridScrollToSelectedItemRequested,
                    ganttViewStateValue: Gantt.setIsFilteringEnabled(appCtx.ApplicationDb, dataset.Database, dataset.GanttViewState, dataset.ViewState.TimelineAnchor, isEnabled, dataset.TimelineService),
                    timelineService: dataset.TimelineService,
                    activityFiltersEmbedded: dataset.ActivityFiltersEmbedded)),
                showGanttDatasets: model.ShowGanttDatasets,
                ganttDataset: model.GanttDataset,
                rowsGrid: model.RowsGrid,
                relationsGrid: model.RelationsGrid,
                wbsBarsGrid: model.WbsBarsGrid,
                gridColumns: model.GridColumns,
                rowsGridSortedColumnName: model.RowsGridSortedColumnName,
                exceptionsGridSortedColumnName: model.ExceptionsGridSortedColumnName,
                rowsGridSplitterPos: model.RowsGridSplitterPos,
                predecessorsGridSplitterPos: model.PredecessorsGridSplitterPos,
                relationsGridSplitterPos: model.RelationsGridSplitterPos,
                wbsBarsGridSplitterPos: model.WbsBarsGridSplitterPos,
                messageLatch: model.MessageLatch,
                messageReplace: model.MessageReplace,
                shiftImgReplace: model.ShiftImgReplace,
                multiRevisionShiftImgReplace: model.MultiRevisionShiftImgReplace,
                singleRevisionShiftImgDicoLatch: model.SingleRevisionShiftImgDicoLatch,
                webView: model.WebView,
                strm: model.Strm,
                cts: model.Cts), empty<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>());

        /// <summary>
        /// Same copy as onChangedGanttSortField, with the must-match-all-filters flag changed. Like
        /// the other filter handlers, it recomputes from the existing view state rather than
        /// building a fresh one.
        /// </summary>
        static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> onChangedGanttMustMatchAllFilters(ApplicationContext appCtx, Model model, DatasetModel<GanttViewState> dataset, bool mustMatchAllFilters) =>
            new (new Model(
                topBodyGridSplitterValue: model.TopBodyGridSplitterValue,
                bodyBottomGridSplitterValue: model.BodyBottomGridSplitterValue,
                daModal: model.DaModal,
                currentModal: model.CurrentModal,
                dataset: some(new DatasetModel<GanttViewState>(
                    database: dataset.Database,
                    ganttKeyColumnsLayoutName: dataset.GanttKeyColumnsLayoutName,
                    timeGridGanttScrollOffsetMaster: dataset.TimeGridGanttScrollOffsetMaster,
                    relationsGridGanttScrollOffsetMaster: dataset.RelationsGridGanttScrollOffsetMaster,
                    viewState: dataset.ViewState,
                    selectedActivityLevelSubView: dataset.SelectedActivityLevelSubView,
                    timeGridSortedColumnName: dataset.TimeGridSortedColumnName,
                    predecessorsGridSortedColumnName: dataset.PredecessorsGridSortedColumnName,
                    successorsGridSortedColumnName: dataset.SuccessorsGridSortedColumnName,
                    timeGridScrollToSelectedItemRequested: dataset.TimeGridScrollToSelectedItemRequested,
                    relationsGridScrollToSelectedItemRequested: dataset.RelationsGridScrollToSelectedItemRequested,
                    ganttViewStateValue: Gantt.setMustMatchAllFilters(appCtx.ApplicationDb, dataset.Database, dataset.GanttViewState, dataset.ViewState.TimelineAnchor, mustMatchAllFilters, dataset.TimelineService),
                    timelineService: dataset.TimelineService,
                    activityFiltersEmbedded: dataset.ActivityFiltersEmbedded)),
                showGanttDatasets: model.ShowGanttDatasets,
                ganttDataset: model.GanttDataset,
                rowsGrid: model.RowsGrid,
                relationsGrid: model.RelationsGrid,
                wbsBarsGrid: model.WbsBarsGrid,
                gridColumns: model.GridColumns,
                rowsGridSortedColumnName: model.RowsGridSortedColumnName,
                exceptionsGridSortedColumnName: model.ExceptionsGridSortedColumnName,
                rowsGridSplitterPos: model.RowsGridSplitterPos,
                predecessorsGridSplitterPos: model.PredecessorsGridSplitterPos,
                relationsGridSplitterPos: model.RelationsGridSplitterPos,
                wbsBarsGridSplitterPos: model.WbsBarsGridSplitterPos,
                messageLatch: model.MessageLatch,
                messageReplace: model.MessageReplace,
                shiftImgReplace: model.ShiftImgReplace,
                multiRevisionShiftImgReplace: model.MultiRevisionShiftImgReplace,
                singleRevisionShiftImgDicoLatch: model.SingleRevisionShiftImgDicoLatch,
                webView: model.WebView,
                strm: model.Strm,
                cts: model.Cts), empty<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>());

        /// <summary>
        /// The handler receives the flag before the filter, but Gantt.setFilterIsActive takes the
        /// filter first and the flag second. Keep that order in mind when editing either signature,
        /// since swapping them compiles only if the types line up.
        /// </summary>
        static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> onChangedGanttFilterIsActive(ApplicationContext appCtx, Model model, DatasetModel<GanttViewState> dataset, bool isActive, BuiltInActivityFilter filter) =>
            new (new Model(
                topBodyGridSplitterValue: model.TopBodyGridSplitterValue,
                bodyBottomGridSplitterValue: model.BodyBottomGridSplitterValue,
                daModal: model.DaModal,
                currentModal: model.CurrentModal,
                dataset: some(new DatasetModel<GanttViewState>(
                    database: dataset.Database,
                    ganttKeyColumnsLayoutName: dataset.GanttKeyColumnsLayoutName,
                    timeGridGanttScrollOffsetMaster: dataset.TimeGridGanttScrollOffsetMaster,
                    relationsGridGanttScrollOffsetMaster: dataset.RelationsGridGanttScrollOffsetMaster,
                    viewState: dataset.ViewState,
                    selectedActivityLevelSubView: dataset.SelectedActivityLevelSubView,
                    timeGridSortedColumnName: dataset.TimeGridSortedColumnName,
                    predecessorsGridSortedColumnName: dataset.PredecessorsGridSortedColumnName,
                    successorsGridSortedColumnName: dataset.SuccessorsGridSortedColumnName,
                    timeGridScrollToSelectedItemRequested: dataset.TimeGridScrollToSelectedItemRequested,
                    relationsGridScrollToSelectedItemRequested: dataset.RelationsGridScrollToSelectedItemRequested,
                    ganttViewStateValue: Gantt.setFilterIsActive(appCtx.ApplicationDb, dataset.Database, dataset.GanttViewState, dataset.ViewState.TimelineAnchor, filter, isActive, dataset.TimelineService),
                    timelineService: dataset.TimelineService,
                    activityFiltersEmbedded: dataset.ActivityFiltersEmbedded)),
                showGanttDatasets: model.ShowGanttDatasets,
                ganttDataset: model.GanttDataset,
                rowsGrid: model.RowsGrid,
                relationsGrid: model.RelationsGrid,
                wbsBarsGrid: model.WbsBarsGrid,
                gridColumns: model.GridColumns,
                rowsGridSortedColumnName: model.RowsGridSortedColumnName,
                exceptionsGridSortedColumnName: model.ExceptionsGridSortedColumnName,
                rowsGridSplitterPos: model.RowsGridSplitterPos,
                predecessorsGridSplitterPos: model.PredecessorsGridSplitterPos,
                relationsGridSplitterPos: model.RelationsGridSplitterPos,
                wbsBarsGridSplitterPos: model.WbsBarsGridSplitterPos,
                messageLatch: model.MessageLatch,
                messageReplace: model.MessageReplace,
                shiftImgReplace: model.ShiftImgReplace,
                multiRevisionShiftImgReplace: model.MultiRevisionShiftImgReplace,
                singleRevisionShiftImgDicoLatch: model.SingleRevisionShiftImgDicoLatch,
                webView: model.WebView,
                strm: model.Strm,
                cts: model.Cts), empty<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>());

        /// <summary>
        /// Same model copy as the other handlers, but the new view state is built only from the two
        /// databases, the show flag and the timeline service. The current GanttViewState and the
        /// timeline anchor are not inputs to this call.
        /// </summary>
        static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> onChangedGanttShowExceptionLines(ApplicationContext appCtx, Model model, DatasetModel<GanttViewState> dataset, bool show) =>
            new (new Model(
                topBodyGridSplitterValue: model.TopBodyGridSplitterValue,
                bodyBottomGridSplitterValue: model.BodyBottomGridSplitterValue,
                daModal: model.DaModal,
                currentModal: model.CurrentModal,
                dataset: some(new DatasetModel<GanttViewState>(
                    database: dataset.Database,
                    ganttKeyColumnsLayoutName: dataset.GanttKeyColumnsLayoutName,
                    timeGridGanttScrollOffsetMaster: dataset.TimeGridGanttScrollOffsetMaster,
                    relationsGridGanttScrollOffsetMaster: dataset.RelationsGridGanttScrollOffsetMaster,
                    viewState: dataset.ViewState,
                    selectedActivityLevelSubView: dataset.SelectedActivityLevelSubView,
                    timeGridSortedColumnName: dataset.TimeGridSortedColumnName,
                    predecessorsGridSortedColumnName: dataset.PredecessorsGridSortedColumnName,
                    successorsGridSortedColumnName: dataset.SuccessorsGridSortedColumnName,
                    timeGridScrollToSelectedItemRequested: dataset.TimeGridScrollToSelectedItemRequested,
                    relationsGridScrollToSelectedItemRequested: dataset.RelationsGridScrollToSelectedItemRequested,
                    ganttViewStateValue: Gantt.setShowExceptionLines(appCtx.ApplicationDb, dataset.Database, show, dataset.TimelineService),
                    timelineService: dataset.TimelineService,
                    activityFiltersEmbedded: dataset.ActivityFiltersEmbedded)),
                showGanttDatasets: model.ShowGanttDatasets,
                ganttDataset: model.GanttDataset,
                rowsGrid: model.RowsGrid,
                relationsGrid: model.RelationsGrid,
                wbsBarsGrid: model.WbsBarsGrid,
                gridColumns: model.GridColumns,
                rowsGridSortedColumnName: model.RowsGridSortedColumnName,
                exceptionsGridSortedColumnName: model.ExceptionsGridSortedColumnName,
                rowsGridSplitterPos: model.RowsGridSplitterPos,
                predecessorsGridSplitterPos: model.PredecessorsGridSplitterPos,
                relationsGridSplitterPos: model.RelationsGridSplitterPos,
                wbsBarsGridSplitterPos: model.WbsBarsGridSplitterPos,
                messageLatch: model.MessageLatch,
                messageReplace: model.MessageReplace,
                shiftImgReplace: model.ShiftImgReplace,
                multiRevisionShiftImgReplace: model.MultiRevisionShiftImgReplace,
                singleRevisionShiftImgDicoLatch: model.SingleRevisionShiftImgDicoLatch,
                webView: model.WebView,
                strm: model.Strm,
                cts: model.Cts), empty<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>());

        /// <summary>
        /// Expands every Gantt row by acting on GanttDataset directly instead of producing a new
        /// Model.
        /// </summary>
        static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> onExpandGanttAllClick(Model model, DatasetModel<GanttViewState> dataset) {
            // The click has an effect only while no modal is displayed. With a dialog open the
            // request is ignored rather than deferred. The comparison uses Equals on the
            // ModalDisplay value rather than reference identity.
            if (model.CurrentModal.Equals(ModalDisplay.NoModal))
                model.GanttDataset.ExpandAll(true);
            // The same model instance is returned whether or not rows were expanded, and no
            // command is issued. The expansion lives in GanttDataset's own state, not in a changed
            // model.
            return new(model, empty<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>());
        }

        /// <summary>
        /// Collapses every Gantt row. It mirrors onExpandGanttAllClick and acts on GanttDataset in
        /// place.
        /// </summary>
        static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> onCollapseGanttAllClick(Model model, DatasetModel<GanttViewState> dataset) {
            // As with expand, nothing happens while any modal is displayed.
            if (model.CurrentModal.Equals(ModalDisplay.NoModal))
                model.GanttDataset.CollapseAll(true);
            // Returns the incoming model unchanged with an empty command list. The collapse is
            // carried only by GanttDataset.
            return new(model, empty<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>());
        }
    }
}
