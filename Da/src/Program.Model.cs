/*
 * Holds the whole state of the main window as one immutable snapshot: every field is readonly and
 * set only by the constructor, so a change is made by building a new Model with the other values
 * passed over. The controller fields hold view controllers by reference, so snapshots built from
 * one another share the same controller objects. The ValueOption fields mark what is absent, such
 * as no dataset shown. The analysis tasks read cancellation and timelineController from the
 * snapshot they are given.
 */
using System;
using Controls;
using Da.Shared;
using Da.Views;
using Microsoft.FSharp.Core;

namespace Da;

public static partial class Program
{
    /// <summary>
    /// The main window's state: title, panes and Gantt columns (kept in the global settings), the
    /// modal, the dataset shown, the view controllers the window binds, the screen, the
    /// near-critical edit, the open-schedules dialog, closing, the analysis's cancellation and
    /// progress, a newer version.
    /// </summary>
    [Serializable]
    public sealed class Model
    {
        internal readonly string _windowTitle;
        internal readonly PaneStates _paneStates;
        /// <summary>
        /// readonly fixes only the array reference; its elements can still be changed in place, and
        /// every snapshot sharing the array would see the change.
        /// </summary>
        internal readonly GanttColumn[] _ganttColumns;
        internal readonly ModalDisplay _modalDisplay;
        /// <summary>
        /// ValueNone when no dataset is shown; the Gantt view state travels inside the dataset
        /// model.
        /// </summary>
        internal readonly FSharpValueOption<Annotations.DatasetModel<Gantt.GanttViewState>> _dataset;
        internal readonly SuperGridBoxController _arrowsDetailsController;
        internal readonly GanttController _ganttController;
        internal readonly SelectedActivityDetailsController _ganttSelectedActivityDetailsController;
        internal readonly SuperGridBoxController _reportCumAccelDetailTableController;
        internal readonly SelectedWbsNodeDetailsController _ganttSelectedWbsNodeDetailsController;
        internal readonly SuperGridBoxController _ganttPredecessorsController;
        /// <summary>
        /// changeSelectedActivitySubView passes this controller on to Gantt.selectActivity when an
        /// activity is selected.
        /// </summary>
        internal readonly GanttSlimController _ganttSlimController;
        internal readonly SuperGridBoxController _ganttSuccessorsController;
        /// <summary>
        /// The list box whose current order neighbourRows reads to pick a node's neighbours;
        /// AnalyzeDatasetTask also hands it to the analysis pipeline.
        /// </summary>
        internal readonly SuperListBoxController _timelineController;
        internal readonly ScheduleDetailsController _ganttScheduleDetailsController;
        internal readonly GanttController2 _reportSimpleAnalysisGanttController;
        internal readonly ActivityHistogramsTableController _reportActivityHistogramsTableController;
        internal readonly SuperListBoxController _reportTableOfContentsController;
        internal readonly Screen _screen;
        /// <summary>
        /// A double, matching the EditNearCritical message's payload, whereas the reanalysis task
        /// lz takes the threshold as whole minutes in an int.
        /// </summary>
        internal readonly FSharpValueOption<double> _nearCriticalEdit;
        /// <summary>
        /// ValueNone means no open-schedules dialog model is held.
        /// </summary>
        internal readonly FSharpValueOption<DatasetManagement.OpenProjectModel> _datasetManagement;
        internal readonly bool _isClosing;
        /// <summary>
        /// Both AnalyzeDatasetTask and reanalyze call StartSession on this manager to get the token
        /// their pipeline runs under.
        /// </summary>
        internal readonly Helpers.CancellationSessionManager _cancellation;
        internal readonly CalculationProgressVM _calculationProgress;
        internal readonly FSharpValueOption<string> _latestVersion;

        /// <summary>
        /// Parameters run in field order and are positional. Four are SuperGridBoxController and
        /// two are SuperListBoxController, so swapping two of them compiles and silently binds the
        /// wrong controller. A caller changing one value must pass every other value from the old
        /// snapshot.
        /// </summary>
        public Model(
            string windowTitle,
            PaneStates paneStates,
            GanttColumn[] ganttColumns,
            ModalDisplay modalDisplay,
            FSharpValueOption<Annotations.DatasetModel<Gantt.GanttViewState>> dataset,
            SuperGridBoxController arrowsDetailsController,
            GanttController ganttController,
            SelectedActivityDetailsController ganttSelectedActivityDetailsController,
            SuperGridBoxController reportCumAccelDetailTableController,
            SelectedWbsNodeDetailsController ganttSelectedWbsNodeDetailsController,
            SuperGridBoxController ganttPredecessorsController,
            GanttSlimController ganttSlimController,
            SuperGridBoxController ganttSuccessorsController,
            SuperListBoxController timelineController,
            ScheduleDetailsController ganttScheduleDetailsController,
            GanttController2 reportSimpleAnalysisGanttController,
            ActivityHistogramsTableController reportActivityHistogramsTableController,
            SuperListBoxController reportTableOfContentsController,
            Screen screen,
            FSharpValueOption<double> nearCriticalEdit,
            FSharpValueOption<DatasetManagement.OpenProjectModel> datasetManagement,
            bool isClosing,
            Helpers.CancellationSessionManager cancellation,
            CalculationProgressVM calculationProgress,
            FSharpValueOption<string> latestVersion)
        {
            // Plain reference copies: no argument is checked for null or cloned, so the snapshot
            // holds exactly the objects the caller passed.
            this._windowTitle = windowTitle;
            this._paneStates = paneStates;
            this._ganttColumns = ganttColumns;
            this._modalDisplay = modalDisplay;
            this._dataset = dataset;
            this._arrowsDetailsController = arrowsDetailsController;
            this._ganttController = ganttController;
            this._ganttSelectedActivityDetailsController = ganttSelectedActivityDetailsController;
            this._reportCumAccelDetailTableController = reportCumAccelDetailTableController;
            this._ganttSelectedWbsNodeDetailsController = ganttSelectedWbsNodeDetailsController;
            this._ganttPredecessorsController = ganttPredecessorsController;
            this._ganttSlimController = ganttSlimController;
            this._ganttSuccessorsController = ganttSuccessorsController;
            this._timelineController = timelineController;
            this._ganttScheduleDetailsController = ganttScheduleDetailsController;
            this._reportSimpleAnalysisGanttController = reportSimpleAnalysisGanttController;
            this._reportActivityHistogramsTableController = reportActivityHistogramsTableController;
            this._reportTableOfContentsController = reportTableOfContentsController;
            this._screen = screen;
            this._nearCriticalEdit = nearCriticalEdit;
            this._datasetManagement = datasetManagement;
            this._isClosing = isClosing;
            this._cancellation = cancellation;
            this._calculationProgress = calculationProgress;
            this._latestVersion = latestVersion;
        }

        /// <summary>
        /// Read-only getters over the fields, with no setters, keep the snapshot fixed once built;
        /// each property name drops the leading underscore of its field.
        /// </summary>
        public string windowTitle => _windowTitle;
        public PaneStates paneStates => _paneStates;
        public GanttColumn[] ganttColumns => _ganttColumns;
        public ModalDisplay modalDisplay => _modalDisplay;
        public FSharpValueOption<Annotations.DatasetModel<Gantt.GanttViewState>> dataset => _dataset;
        public SuperGridBoxController arrowsDetailsController => _arrowsDetailsController;
        public GanttController ganttController => _ganttController;
        public SelectedActivityDetailsController ganttSelectedActivityDetailsController => _ganttSelectedActivityDetailsController;
        public SuperGridBoxController reportCumAccelDetailTableController => _reportCumAccelDetailTableController;
        public SelectedWbsNodeDetailsController ganttSelectedWbsNodeDetailsController => _ganttSelectedWbsNodeDetailsController;
        public SuperGridBoxController ganttPredecessorsController => _ganttPredecessorsController;
        public GanttSlimController ganttSlimController => _ganttSlimController;
        public SuperGridBoxController ganttSuccessorsController => _ganttSuccessorsController;
        public SuperListBoxController timelineController => _timelineController;
        public ScheduleDetailsController ganttScheduleDetailsController => _ganttScheduleDetailsController;
        public GanttController2 reportSimpleAnalysisGanttController => _reportSimpleAnalysisGanttController;
        public ActivityHistogramsTableController reportActivityHistogramsTableController => _reportActivityHistogramsTableController;
        public SuperListBoxController reportTableOfContentsController => _reportTableOfContentsController;
        public Screen screen => _screen;
        public FSharpValueOption<double> nearCriticalEdit => _nearCriticalEdit;
        public FSharpValueOption<DatasetManagement.OpenProjectModel> datasetManagement => _datasetManagement;
        public bool isClosing => _isClosing;
        public Helpers.CancellationSessionManager cancellation => _cancellation;
        public CalculationProgressVM calculationProgress => _calculationProgress;
        public FSharpValueOption<string> latestVersion => _latestVersion;
    }
}
