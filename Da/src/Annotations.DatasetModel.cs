/*
 * Holds the state that an analysed dataset keeps in the window and builds the starting state for a
 * newly analysed one. The settings, timeline, find bar and dataset records take every value in
 * their constructors and expose it through get-only properties over readonly fields, so a change
 * means building a new record. SimulationSettingsVM is the one mutable type: it raises
 * PropertyChanged through an F# event on each set. SimulationSettings keeps one of these as the
 * dialog's copy beside its own fixed values. createDatasetModel derives every part from the
 * partitioned dataset and the simulation parameters, compiling the report before filling its table
 * of contents.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Da.Shared;
using Drarotro.Scheduling;

namespace Da
{
    public static partial class Annotations
    {
        /// <summary>
        /// The analysis settings as the settings dialog edits them: the activity progress mode,
        /// whether irregular actuals count as progress and whether synthetic actuals are made.
        /// </summary>
        public sealed class SimulationSettingsVM : INotifyPropertyChanged
        {
            /// <summary>
            /// Backing fields for the three properties; the constructor fills them directly, so
            /// construction raises no PropertyChanged.
            /// </summary>
            ActivityProgressMode activityProgressMode;
            bool treatIrregularActualsAsProgress;
            bool useSyntheticActuals;
            /// <summary>
            /// Every handler attaches to this F# event through the interface's add and remove
            /// accessors, and set fires it.
            /// </summary>
            readonly FSharpEvent<PropertyChangedEventHandler, PropertyChangedEventArgs> ev = new();

            public SimulationSettingsVM(ActivityProgressMode activityProgressMode, bool treatIrregularActualsAsProgress, bool useSyntheticActuals) =>
                (this.activityProgressMode, this.treatIrregularActualsAsProgress, this.useSyntheticActuals) = (activityProgressMode, treatIrregularActualsAsProgress, useSyntheticActuals);

            /// <summary>
            /// Assigns the value and then raises PropertyChanged with the given name every time,
            /// whether or not the value differs, so a handler that reads the property sees the new
            /// value.
            /// </summary>
            void set<T>(ref T field, T value, string name)
            {
                field = value;
                ev.Trigger(this, new PropertyChangedEventArgs(name));
            }

            /// <summary>
            /// nameof keeps the raised name identical to the property name that bindings match on,
            /// even after a rename.
            /// </summary>
            public ActivityProgressMode ActivityProgressMode { get => activityProgressMode; set => set(ref activityProgressMode, value, nameof(ActivityProgressMode)); }
            public bool TreatIrregularActualsAsProgress { get => treatIrregularActualsAsProgress; set => set(ref treatIrregularActualsAsProgress, value, nameof(TreatIrregularActualsAsProgress)); }
            public bool UseSyntheticActuals { get => useSyntheticActuals; set => set(ref useSyntheticActuals, value, nameof(UseSyntheticActuals)); }

            /// <summary>
            /// Implemented explicitly, so the event is reachable only through an
            /// INotifyPropertyChanged reference, which is how WPF bindings subscribe.
            /// </summary>
            event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
            {
                add => ev.Publish.AddHandler(value);
                remove => ev.Publish.RemoveHandler(value);
            }
        }

        /// <summary>
        /// The analysis settings a dataset was analysed with: the backward pass's target and its
        /// element, the near-critical edit (whether it is open, the hours typed), the activity
        /// progress mode, irregular actuals as progress, synthetic actuals, and the dialog's copy.
        /// </summary>
        [Serializable]
        public sealed class SimulationSettings
        {
            internal readonly Engine.BackwardPassTarget _backwardPassTarget;
            internal readonly ElementHandle _targetHandle;
            internal readonly bool _isEditingNearCritical;
            /// <summary>
            /// Stored in hours: createDatasetModel passes giu divided by 60, so a giu of 480 is
            /// stored as 8.0.
            /// </summary>
            internal readonly double _nearCriticalHours;
            internal readonly ActivityProgressMode _activityProgressMode;
            internal readonly bool _treatIrregularActualsAsProgress;
            internal readonly bool _createSyntheticActuals;
            /// <summary>
            /// A separate mutable object. Edits made through it change none of the readonly fields
            /// above, so the two can differ until a new SimulationSettings is built.
            /// </summary>
            internal readonly SimulationSettingsVM _editedSettings;

            public SimulationSettings(Engine.BackwardPassTarget backwardPassTarget, ElementHandle targetHandle, bool isEditingNearCritical, double nearCriticalHours,
                ActivityProgressMode activityProgressMode, bool treatIrregularActualsAsProgress, bool createSyntheticActuals, SimulationSettingsVM editedSettings)
            {
                _backwardPassTarget = backwardPassTarget;
                _targetHandle = targetHandle;
                _isEditingNearCritical = isEditingNearCritical;
                _nearCriticalHours = nearCriticalHours;
                _activityProgressMode = activityProgressMode;
                _treatIrregularActualsAsProgress = treatIrregularActualsAsProgress;
                _createSyntheticActuals = createSyntheticActuals;
                _editedSettings = editedSettings;
            }

            public Engine.BackwardPassTarget backwardPassTarget => _backwardPassTarget;
            public ElementHandle targetHandle => _targetHandle;
            public bool isEditingNearCritical => _isEditingNearCritical;
            public double nearCriticalHours => _nearCriticalHours;
            public ActivityProgressMode activityProgressMode => _activityProgressMode;
            public bool treatIrregularActualsAsProgress => _treatIrregularActualsAsProgress;
            public bool createSyntheticActuals => _createSyntheticActuals;
            public SimulationSettingsVM editedSettings => _editedSettings;
        }

        /// <summary>
        /// The timeline pane: the selected node, the point the other screens show, the instant
        /// and target finish drawn, the revision lists' sort keys and the selected node's details.
        /// </summary>
        [Serializable]
        public sealed class TimelineState
        {
            /// <summary>
            /// ValueNone means no node is selected, which is how createDatasetModel starts it.
            /// </summary>
            internal readonly FSharpValueOption<TimelineNodePtr> _selectedNode;
            internal readonly TimelineEventPtr _currentEvent;
            /// <summary>
            /// These are dates, while the timeline's own instants are minutes from the schedule's
            /// base date; createDatasetModel converts them with AddMinutes.
            /// </summary>
            internal readonly DateTime _renderedInstant;
            internal readonly DateTime _renderedTargetFinish;
            internal readonly TimelineModule.RevisionSortKeys _revisionSortKeys;
            /// <summary>
            /// createDatasetModel starts this as the shared emptyTimelineDetails instance rather
            /// than null.
            /// </summary>
            internal readonly ITimelineNodeDetails _selectedNodeDetails;

            public TimelineState(FSharpValueOption<TimelineNodePtr> selectedNode, TimelineEventPtr currentEvent, DateTime renderedInstant, DateTime renderedTargetFinish,
                TimelineModule.RevisionSortKeys revisionSortKeys, ITimelineNodeDetails selectedNodeDetails)
            {
                _selectedNode = selectedNode;
                _currentEvent = currentEvent;
                _renderedInstant = renderedInstant;
                _renderedTargetFinish = renderedTargetFinish;
                _revisionSortKeys = revisionSortKeys;
                _selectedNodeDetails = selectedNodeDetails;
            }

            public FSharpValueOption<TimelineNodePtr> selectedNode => _selectedNode;
            public TimelineEventPtr currentEvent => _currentEvent;
            public DateTime renderedInstant => _renderedInstant;
            public DateTime renderedTargetFinish => _renderedTargetFinish;
            public TimelineModule.RevisionSortKeys revisionSortKeys => _revisionSortKeys;
            public ITimelineNodeDetails selectedNodeDetails => _selectedNodeDetails;
        }

        public static class TimelineNodeDetailsModule
        {
            /// <summary>
            /// Private and empty, so the single instance below is the only NoDetails this code
            /// creates, and every node without details shares it.
            /// </summary>
            sealed class NoDetails : ITimelineNodeDetails
            {
            }

            /// <summary>The details of a node that has none to show.</summary>
            public static ITimelineNodeDetails emptyTimelineDetails { get; } = new NoDetails();
        }

        /// <summary>The activity the find bar chose (its element).</summary>
        [Serializable]
        public sealed class ActivityToFind
        {
            internal readonly ElementHandle _Handle;

            public ActivityToFind(ElementHandle handle) => _Handle = handle;

            public ElementHandle Handle => _Handle;
        }

        /// <summary>The find bar: whether it is on, whether it opens its search when shown, and the activity found.</summary>
        [Serializable]
        public sealed class ActivityFindState
        {
            internal readonly bool _isFindActive;
            internal readonly bool _openSearchAutomatically;
            /// <summary>
            /// ValueNone until the find bar picks an activity; createDatasetModel starts it that
            /// way, with the bar off.
            /// </summary>
            internal readonly FSharpValueOption<ActivityToFind> _activityToFind;

            public ActivityFindState(bool isFindActive, bool openSearchAutomatically, FSharpValueOption<ActivityToFind> activityToFind)
            {
                _isFindActive = isFindActive;
                _openSearchAutomatically = openSearchAutomatically;
                _activityToFind = activityToFind;
            }

            public bool isFindActive => _isFindActive;
            public bool openSearchAutomatically => _openSearchAutomatically;
            public FSharpValueOption<ActivityToFind> activityToFind => _activityToFind;
        }

        /// <summary>
        /// An analysed dataset as the window holds it: its id and name, the analysis settings, the
        /// unified schedule, the partitioned dataset, the timeline pane, the schedule cache, the
        /// activity histograms, the report, the arrows screen, the network screen, the Gantt
        /// screen (T), the schedule's element views and the find bar.
        /// </summary>
        [Serializable]
        public sealed class DatasetModel<T>
        {
            /// <summary>
            /// All fourteen parts are fixed at construction, so updating one screen's state means
            /// building a new DatasetModel and copying the other thirteen across.
            /// </summary>
            internal readonly Guid _datasetId;
            internal readonly string _name;
            internal readonly SimulationSettings _simulationSettings;
            internal readonly Types.UnifiedSchedule<Drarotro.Scheduling.Calendars.ProcessedCalendar> _schedule;
            internal readonly Arrows.Core.PartitionedDataset _partitioned;
            internal readonly TimelineState _timelineState;
            internal readonly ScheduleCaching.ScheduleInputsOutputsCache _cache;
            internal readonly Report.ActivityHistograms.ActivityHistogramsView _activityHistograms;
            internal readonly Report.Core.ReportData _reportData;
            internal readonly Arrows.View.ArrowsAnalysisViewState _arrowsAnalysis;
            internal readonly NetworkViewState _networkViewState;
            /// <summary>
            /// The Gantt state's type comes from the caller through T, so this record names no
            /// Gantt view type of its own.
            /// </summary>
            internal readonly T _ganttViewState;
            internal readonly ScheduleElementViews _elementViews;
            internal readonly ActivityFindState _activityFind;

            public DatasetModel(Guid datasetId, string name, SimulationSettings simulationSettings, Types.UnifiedSchedule<Drarotro.Scheduling.Calendars.ProcessedCalendar> schedule,
                Arrows.Core.PartitionedDataset partitioned, TimelineState timelineState, ScheduleCaching.ScheduleInputsOutputsCache cache,
                Report.ActivityHistograms.ActivityHistogramsView activityHistograms, Report.Core.ReportData reportData, Arrows.View.ArrowsAnalysisViewState arrowsAnalysis,
                NetworkViewState networkViewState, T ganttViewState, ScheduleElementViews elementViews, ActivityFindState activityFind)
            {
                _datasetId = datasetId;
                _name = name;
                _simulationSettings = simulationSettings;
                _schedule = schedule;
                _partitioned = partitioned;
                _timelineState = timelineState;
                _cache = cache;
                _activityHistograms = activityHistograms;
                _reportData = reportData;
                _arrowsAnalysis = arrowsAnalysis;
                _networkViewState = networkViewState;
                _ganttViewState = ganttViewState;
                _elementViews = elementViews;
                _activityFind = activityFind;
            }

            public Guid datasetId => _datasetId;
            public string name => _name;
            public SimulationSettings simulationSettings => _simulationSettings;
            public Types.UnifiedSchedule<Drarotro.Scheduling.Calendars.ProcessedCalendar> schedule => _schedule;
            public Arrows.Core.PartitionedDataset partitioned => _partitioned;
            public TimelineState timelineState => _timelineState;
            public ScheduleCaching.ScheduleInputsOutputsCache cache => _cache;
            public Report.ActivityHistograms.ActivityHistogramsView activityHistograms => _activityHistograms;
            public Report.Core.ReportData reportData => _reportData;
            public Arrows.View.ArrowsAnalysisViewState arrowsAnalysis => _arrowsAnalysis;
            public NetworkViewState networkViewState => _networkViewState;
            public T ganttViewState => _ganttViewState;
            public ScheduleElementViews elementViews => _elementViews;
            public ActivityFindState activityFind => _activityFind;
        }

        /// <summary>
        /// The model of a dataset just analysed: the analysis settings it ran with (the near-critical
        /// threshold in hours), the timeline at the start of the first period, the histograms and
        /// the report on period 1 with its table of contents filled, the network gray with activity
        /// IDs and delay annotations on, the element views (dates coloured up to the latest finish
        /// of the simulations) and the find bar off.
        /// </summary>
        public static DatasetModel<T> createDatasetModel<T>(Types.DatabaseMetadata database, Guid datasetId, string name, Simulation.SimulationParameters simParams,
            ElementHandle targetHandle, ScheduleCaching.ScheduleInputsOutputsCache cache, Arrows.Core.PartitionedDataset partitioned, Arrows.View.ArrowsAnalysisViewState arrowsAnalysis,
            T ganttViewState, TimelineModule.RevisionSortKeys revisionSortKeys, Controls.SuperListBoxController tableOfContents, Da.Views.ActivityHistogramsTableController histogramsTable,
            Controls.SuperGridBoxController cumAccelTable, LaneShadingProfile[] laneShadingProfiles)
        {
            // The model's schedule is taken from inside the partitioned dataset, so the two start
            // out as the same object.
            var schedule = partitioned.unified.schedule;
            // The near-critical edit starts closed, and giu / 60 gives hours (for example, 480
            // gives 8.0). The dialog's view model is seeded with the same three values as the
            // fixed settings, so both start out equal.
            var settings = new SimulationSettings(simParams.backwardPassTarget, targetHandle, false, simParams.giu / 60.0, simParams.ActivityProgressMode,
                simParams.TreatIrregularActualsAsProgress, simParams.UseSyntheticActuals,
                new SimulationSettingsVM(simParams.ActivityProgressMode, simParams.TreatIrregularActualsAsProgress, simParams.UseSyntheticActuals));
            // Index 0 is read directly, so a dataset with no period roots throws here; at least
            // one period root is required.
            var root = partitioned.timeline.periodRoots.rawArrayUnsafe[0];
            // The instant is in minutes from the schedule's base date, so a start of 1440 becomes
            // baseDate plus one day when AddMinutes converts it below.
            var start = TimelineModule.getStartInstant(root);
            // simulations[0] supplies the drawn target finish, and every simulation's
            // maxProjectFinish feeds the element views, so at least one simulation is required;
            // with none, the indexing below throws first.
            var simulations = partitioned.simulated.simulations.rawArrayUnsafe;
            // No node is selected. The current event is the first root's start turned into an
            // event pointer, and the drawn instant and target finish are minute offsets turned
            // into dates.
            var timeline = new TimelineState(FSharpValueOption<TimelineNodePtr>.ValueNone, TimelineModule.convertToEventPtr(new TimelineNodePtr(partitioned.timeline, root.Id, start)),
                schedule.baseDate.AddMinutes(start), schedule.baseDate.AddMinutes(simulations[0].initialTargetFinish), revisionSortKeys, TimelineNodeDetailsModule.emptyTimelineDetails);
            // The report is compiled first because initTableOfContents takes the compiled report
            // as its last argument.
            var report = Report.Core.compileReport(database, cache, datasetId, Array.Empty<int>(), partitioned.unified.snapshots.rawArrayUnsafe.Length,
                FSharpValueOption<Report.Core.ReportDataVM>.ValueNone, partitioned);
            // Returns the report data and the histograms view as one pair; the histograms view
            // starts from an empty list of activity time series.
            var (reportData, histograms) = Report.Core.initTableOfContents(partitioned.simulated, tableOfContents, laneShadingProfiles, arrowsAnalysis,
                Report.ActivityHistograms.createView(histogramsTable, cumAccelTable, new List<ActivityTimeSeries>(), partitioned, cache), report);
            // Each call gets its own controller, empty label dictionaries and a freshly generated
            // Guid in the annotation state, so no two models built here share any of them.
            var network = new NetworkViewState(false, ColorsMode.NoColors, LabelsMode.ActCodeOnly, new AnnotationState(true, Guid.NewGuid(), new AnnotationPage[0], -1, new Dictionary<int, int>()),
                new Da.Views.NetworkViewController(), new Dictionary<ValueTuple<int, int>, string>(), new Dictionary<ValueTuple<int, int, int>, string>());
            // Takes the maximum maxProjectFinish across all simulations, in minutes from the base
            // date. With finishes of 9000 and 12000, the views colour dates up to baseDate plus
            // 12000 minutes.
            var views = createScheduleElementViews(schedule, partitioned.unified.snapshots, schedule.baseDate.AddMinutes(simulations.Max(s => s.maxProjectFinish)));
            // The find bar starts off, with no automatic search and no activity chosen.
            return new DatasetModel<T>(datasetId, name, settings, schedule, partitioned, timeline, cache, histograms, reportData, arrowsAnalysis, network, ganttViewState, views,
                new ActivityFindState(false, false, FSharpValueOption<ActivityToFind>.ValueNone));
        }
    }
}
