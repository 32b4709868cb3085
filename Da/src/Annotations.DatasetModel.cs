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
            ActivityProgressMode activityProgressMode;
            bool treatIrregularActualsAsProgress;
            bool useSyntheticActuals;
            readonly FSharpEvent<PropertyChangedEventHandler, PropertyChangedEventArgs> ev = new();

            public SimulationSettingsVM(ActivityProgressMode activityProgressMode, bool treatIrregularActualsAsProgress, bool useSyntheticActuals) =>
                (this.activityProgressMode, this.treatIrregularActualsAsProgress, this.useSyntheticActuals) = (activityProgressMode, treatIrregularActualsAsProgress, useSyntheticActuals);

            void set<T>(ref T field, T value, string name)
            {
                field = value;
                ev.Trigger(this, new PropertyChangedEventArgs(name));
            }

            public ActivityProgressMode ActivityProgressMode { get => activityProgressMode; set => set(ref activityProgressMode, value, nameof(ActivityProgressMode)); }
            public bool TreatIrregularActualsAsProgress { get => treatIrregularActualsAsProgress; set => set(ref treatIrregularActualsAsProgress, value, nameof(TreatIrregularActualsAsProgress)); }
            public bool UseSyntheticActuals { get => useSyntheticActuals; set => set(ref useSyntheticActuals, value, nameof(UseSyntheticActuals)); }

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
            internal readonly Engine.BackwardPassTarget ehm;
            internal readonly ElementHandle ehn;
            internal readonly bool eho;
            internal readonly double ehp;
            internal readonly ActivityProgressMode ehq;
            internal readonly bool ehr;
            internal readonly bool ehs;
            internal readonly SimulationSettingsVM eht;

            public SimulationSettings(Engine.BackwardPassTarget backwardPassTarget, ElementHandle targetHandle, bool isEditingNearCritical, double nearCriticalHours,
                ActivityProgressMode activityProgressMode, bool treatIrregularActualsAsProgress, bool createSyntheticActuals, SimulationSettingsVM editedSettings)
            {
                ehm = backwardPassTarget;
                ehn = targetHandle;
                eho = isEditingNearCritical;
                ehp = nearCriticalHours;
                ehq = activityProgressMode;
                ehr = treatIrregularActualsAsProgress;
                ehs = createSyntheticActuals;
                eht = editedSettings;
            }

            public Engine.BackwardPassTarget backwardPassTarget => ehm;
            public ElementHandle targetHandle => ehn;
            public bool isEditingNearCritical => eho;
            public double nearCriticalHours => ehp;
            public ActivityProgressMode activityProgressMode => ehq;
            public bool treatIrregularActualsAsProgress => ehr;
            public bool createSyntheticActuals => ehs;
            public SimulationSettingsVM editedSettings => eht;
        }

        /// <summary>
        /// The timeline pane: the selected node, the point the other screens show, the instant
        /// and target finish drawn, the revision lists' sort keys and the selected node's details.
        /// </summary>
        [Serializable]
        public sealed class TimelineState
        {
            internal readonly FSharpValueOption<TimelineNodePtr> egz;
            internal readonly TimelineEventPtr eha;
            internal readonly DateTime ehb;
            internal readonly DateTime ehc;
            internal readonly TimelineModule.RevisionSortKeys ehd;
            internal readonly ITimelineNodeDetails ehe;

            public TimelineState(FSharpValueOption<TimelineNodePtr> selectedNode, TimelineEventPtr currentEvent, DateTime renderedInstant, DateTime renderedTargetFinish,
                TimelineModule.RevisionSortKeys revisionSortKeys, ITimelineNodeDetails selectedNodeDetails)
            {
                egz = selectedNode;
                eha = currentEvent;
                ehb = renderedInstant;
                ehc = renderedTargetFinish;
                ehd = revisionSortKeys;
                ehe = selectedNodeDetails;
            }

            public FSharpValueOption<TimelineNodePtr> selectedNode => egz;
            public TimelineEventPtr currentEvent => eha;
            public DateTime renderedInstant => ehb;
            public DateTime renderedTargetFinish => ehc;
            public TimelineModule.RevisionSortKeys revisionSortKeys => ehd;
            public ITimelineNodeDetails selectedNodeDetails => ehe;
        }

        public static class TimelineNodeDetailsModule
        {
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
            internal readonly ElementHandle ehh;

            public ActivityToFind(ElementHandle handle) => ehh = handle;

            public ElementHandle Handle => ehh;
        }

        /// <summary>The find bar: whether it is on, whether it opens its search when shown, and the activity found.</summary>
        [Serializable]
        public sealed class ActivityFindState
        {
            internal readonly bool ehi;
            internal readonly bool ehj;
            internal readonly FSharpValueOption<ActivityToFind> ehk;

            public ActivityFindState(bool isFindActive, bool openSearchAutomatically, FSharpValueOption<ActivityToFind> activityToFind)
            {
                ehi = isFindActive;
                ehj = openSearchAutomatically;
                ehk = activityToFind;
            }

            public bool isFindActive => ehi;
            public bool openSearchAutomatically => ehj;
            public FSharpValueOption<ActivityToFind> activityToFind => ehk;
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
            internal readonly Guid ehu;
            internal readonly string ehv;
            internal readonly SimulationSettings ehw;
            internal readonly Types.UnifiedSchedule<Drarotro.Scheduling.Calendars.ProcessedCalendar> ehx;
            internal readonly Arrows.Core.PartitionedDataset ehy;
            internal readonly TimelineState ehz;
            internal readonly ScheduleCaching.ScheduleInputsOutputsCache eia;
            internal readonly Report.ActivityHistograms.ActivityHistogramsView eib;
            internal readonly Report.Core.ReportData eic;
            internal readonly Arrows.View.ArrowsAnalysisViewState eid;
            internal readonly NetworkViewState eie;
            internal readonly T eif;
            internal readonly ScheduleElementViews eig;
            internal readonly ActivityFindState eih;

            public DatasetModel(Guid datasetId, string name, SimulationSettings simulationSettings, Types.UnifiedSchedule<Drarotro.Scheduling.Calendars.ProcessedCalendar> schedule,
                Arrows.Core.PartitionedDataset partitioned, TimelineState timelineState, ScheduleCaching.ScheduleInputsOutputsCache cache,
                Report.ActivityHistograms.ActivityHistogramsView activityHistograms, Report.Core.ReportData reportData, Arrows.View.ArrowsAnalysisViewState arrowsAnalysis,
                NetworkViewState networkViewState, T ganttViewState, ScheduleElementViews elementViews, ActivityFindState activityFind)
            {
                ehu = datasetId;
                ehv = name;
                ehw = simulationSettings;
                ehx = schedule;
                ehy = partitioned;
                ehz = timelineState;
                eia = cache;
                eib = activityHistograms;
                eic = reportData;
                eid = arrowsAnalysis;
                eie = networkViewState;
                eif = ganttViewState;
                eig = elementViews;
                eih = activityFind;
            }

            public Guid datasetId => ehu;
            public string name => ehv;
            public SimulationSettings simulationSettings => ehw;
            public Types.UnifiedSchedule<Drarotro.Scheduling.Calendars.ProcessedCalendar> schedule => ehx;
            public Arrows.Core.PartitionedDataset partitioned => ehy;
            public TimelineState timelineState => ehz;
            public ScheduleCaching.ScheduleInputsOutputsCache cache => eia;
            public Report.ActivityHistograms.ActivityHistogramsView activityHistograms => eib;
            public Report.Core.ReportData reportData => eic;
            public Arrows.View.ArrowsAnalysisViewState arrowsAnalysis => eid;
            public NetworkViewState networkViewState => eie;
            public T ganttViewState => eif;
            public ScheduleElementViews elementViews => eig;
            public ActivityFindState activityFind => eih;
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
            var schedule = partitioned.unified.schedule;
            var settings = new SimulationSettings(simParams.backwardPassTarget, targetHandle, false, simParams.giu / 60.0, simParams.ActivityProgressMode,
                simParams.TreatIrregularActualsAsProgress, simParams.UseSyntheticActuals,
                new SimulationSettingsVM(simParams.ActivityProgressMode, simParams.TreatIrregularActualsAsProgress, simParams.UseSyntheticActuals));
            var root = partitioned.timeline.periodRoots.rawArrayUnsafe[0];
            var start = TimelineModule.getStartInstant(root);
            var simulations = partitioned.simulated.simulations.rawArrayUnsafe;
            var timeline = new TimelineState(FSharpValueOption<TimelineNodePtr>.ValueNone, TimelineModule.convertToEventPtr(new TimelineNodePtr(partitioned.timeline, root.cge, start)),
                schedule.baseDate.AddMinutes(start), schedule.baseDate.AddMinutes(simulations[0].initialTargetFinish), revisionSortKeys, TimelineNodeDetailsModule.emptyTimelineDetails);
            var report = Report.Core.compileReport(database, cache, datasetId, Array.Empty<int>(), partitioned.unified.snapshots.rawArrayUnsafe.Length,
                FSharpValueOption<Report.Core.ReportDataVM>.ValueNone, partitioned);
            var (reportData, histograms) = Report.Core.initTableOfContents(partitioned.simulated, tableOfContents, laneShadingProfiles, arrowsAnalysis,
                Report.ActivityHistograms.createView(histogramsTable, cumAccelTable, new List<ActivityTimeSeries>(), partitioned, cache), report);
            var network = new NetworkViewState(false, ColorsMode.NoColors, LabelsMode.ActCodeOnly, new AnnotationState(true, Guid.NewGuid(), new AnnotationPage[0], -1, new Dictionary<int, int>()),
                new Da.Views.NetworkViewController(), new Dictionary<ValueTuple<int, int>, string>(), new Dictionary<ValueTuple<int, int, int>, string>());
            var views = createScheduleElementViews(schedule, partitioned.unified.snapshots, schedule.baseDate.AddMinutes(simulations.Max(s => s.maxProjectFinish)));
            return new DatasetModel<T>(datasetId, name, settings, schedule, partitioned, timeline, cache, histograms, reportData, arrowsAnalysis, network, ganttViewState, views,
                new ActivityFindState(false, false, FSharpValueOption<ActivityToFind>.ValueNone));
        }
    }
}
