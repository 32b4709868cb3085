/*
 * Recomputes a dataset's analysis after its analysis settings change, then installs the results in
 * the application model; each update step returns a new model together with Elmish commands.
 * ApplyAnalysisSettingsUpdate stores the edited settings in the database, shows the calculation
 * progress modal and starts RecalculateSettingsAsync. The outcome comes back as a message through
 * ReanalysisResultToMsg or ErrorToMsg. The three update classes that hold a finished partitioned
 * dataset and arrows results all call installReanalysis. It rebuilds the timeline, Gantt,
 * histogram, report and arrows state, refills the timeline list box and sends SelectTimelineNode
 * to restore the selection. Smaller function objects map simulations and timeline nodes to values
 * and handle node clicks and new annotation pages.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Elmish;
using UtilFs.Collections;

namespace Da {
public static partial class Program {
	internal sealed partial class ApplyAnalysisSettingsUpdate :
		FSharpFunc<Annotations.DatasetModel<Gantt.GanttViewState>, Tuple<Program.Model, FSharpList<FSharpFunc<FSharpFunc<Program.Msg, Unit>, Unit>>>> {
		/// <summary>
		/// Context whose database receives the written settings and is passed on to the
		/// recalculation.
		/// </summary>
		public Types.ApplicationContext appCtx;
		public Program.Services services;
		/// <summary>
		/// Model as it was when the update began; the new model copies every field from it except
		/// the modal.
		/// </summary>
		public Program.Model model;

		[DebuggerNonUserCode]
		internal ApplyAnalysisSettingsUpdate(Types.ApplicationContext appCtx, Program.Services services, Program.Model model) {
			this.appCtx = appCtx;
			this.services = services;
			this.model = model;
		}

		public override Tuple<Program.Model, FSharpList<FSharpFunc<FSharpFunc<Program.Msg, Unit>, Unit>>> Invoke(Annotations.DatasetModel<Gantt.GanttViewState> dataset) {
			// Builds the parameters the recalculation runs with from the edited settings. The
			// near-critical threshold is converted from hours to whole minutes: 1.5 hours becomes
			// Math.Round(90.0) = 90. Math.Round uses banker's rounding, so an exact half such as
			// 2.5 minutes becomes 2.
			Simulation.SimulationParameters simParams = new Simulation.SimulationParameters(dataset.simulationSettings.backwardPassTarget, (int)Math.Round(dataset.simulationSettings.nearCriticalHours * 60.0), dataset.simulationSettings.editedSettings.ActivityProgressMode, dataset.simulationSettings.editedSettings.TreatIrregularActualsAsProgress, dataset.simulationSettings.editedSettings.UseSyntheticActuals);
			// The three edited settings are written under the dataset's id before the
			// recalculation starts. The two flags are stored as the strings "true" and "false".
			Da.Database.tryWriteDatasetSetting(appCtx.database, dataset.datasetId, "activity progress mode (RD changes)", Serialization.ActivityProgressMode.serialize(simParams.ActivityProgressMode));
			Da.Database.tryWriteDatasetSetting(appCtx.database, dataset.datasetId, "treat irregular actuals as progress", simParams.TreatIrregularActualsAsProgress ? "true" : "false");
			Da.Database.tryWriteDatasetSetting(appCtx.database, dataset.datasetId, "create synthetic actuals", simParams.UseSyntheticActuals ? "true" : "false");
			// Same model with the modal set to CalculationProgress. installReanalysis sets the
			// modal back to NoModal once results are installed.
			Program.Model newModel = new Program.Model(model.windowTitle, model.paneStates, model.ganttColumns, Program.ModalDisplay.CalculationProgress, model.dataset, model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController, model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, model.datasetManagement, model.isClosing, model.cancellation, model.calculationProgress, model.latestVersion);
			// Holds the captured context and the new parameters; the recalculation begins only
			// when the command runs it.
			FSharpFunc<Unit, FSharpAsync<Types.Cancellable<Tuple<Da.Arrows.Core.PartitionedDataset, Da.Arrows.View.ArrowsAnalysisResults>>>> closure1 = new RecalculateSettingsAsync(appCtx, services, model, dataset, simParams);
			// Cmd.OfAsync.either runs the async work off the update loop. Its null argument is the
			// F# unit value. A result becomes a message through ReanalysisResultToMsg, and a
			// thrown exception through ErrorToMsg.
			return new Tuple<Program.Model, FSharpList<FSharpFunc<FSharpFunc<Program.Msg, Unit>, Unit>>>(newModel, Cmd.OfAsync.either<Unit, Types.Cancellable<Tuple<Da.Arrows.Core.PartitionedDataset, Da.Arrows.View.ArrowsAnalysisResults>>, Program.Msg>(closure1, null, ReanalysisResultToMsg.Instance, ErrorToMsg.Instance));
		}
	}

	/// <summary>
	/// Forwards each progress report to the calculation progress object the model holds. It updates
	/// that shared object in place and builds no new model.
	/// </summary>
	[CompilationMapping(SourceConstructFlags.Closure)]
	[Serializable]
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	internal sealed class ProcessingProgressUpdater {
		public Program.Model model;

		public ProcessingProgressUpdater(Program.Model model) {
			this.model = model;
		}

		/// <summary>
		/// Has an effect only while the model passed in shares its calculationProgress object with
		/// the displayed model.
		/// </summary>
		internal void Invoke(DelayCalculation.CalculationProgress progress) {
			this.model.calculationProgress.UpdateProperties(progress);
		}
	}

	[CompilationMapping(SourceConstructFlags.Closure)]
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	[Serializable]
	internal sealed class RecalculateSettingsTaskFactory {
		public Types.ApplicationContext appCtx;
		public Program.Services services;
		public Program.Model model;
		public Annotations.DatasetModel<Gantt.GanttViewState> dataset;
		public Simulation.SimulationParameters simParams;
		public System.IProgress<DelayCalculation.CalculationProgress> progress;
		/// <summary>
		/// Task handed unchanged to reanalyze.
		/// </summary>
		public Task ganttStoppingTask;

		public RecalculateSettingsTaskFactory(Types.ApplicationContext appCtx, Program.Services services, Program.Model model, Annotations.DatasetModel<Gantt.GanttViewState> dataset, Simulation.SimulationParameters simParams, System.IProgress<DelayCalculation.CalculationProgress> progress, Task ganttStoppingTask) {
			this.appCtx = appCtx;
			this.services = services;
			this.model = model;
			this.dataset = dataset;
			this.simParams = simParams;
			this.progress = progress;
			this.ganttStoppingTask = ganttStoppingTask;
		}

		internal Task<Types.Cancellable<Tuple<Da.Arrows.Core.PartitionedDataset, Da.Arrows.View.ArrowsAnalysisResults>>> Invoke() {
			return Program.reanalyze(appCtx, services, model, dataset, simParams, progress, ganttStoppingTask);
		}
	}

	[Serializable]
	internal sealed class RecalculateSettingsAsync : FSharpFunc<Unit, FSharpAsync<Types.Cancellable<Tuple<Da.Arrows.Core.PartitionedDataset, Da.Arrows.View.ArrowsAnalysisResults>>>> {
		public Types.ApplicationContext appCtx;
		public Program.Services services;
		public Program.Model model;
		public Annotations.DatasetModel<Gantt.GanttViewState> dataset;
		public Simulation.SimulationParameters simParams;

		[DebuggerNonUserCode]
		internal RecalculateSettingsAsync(Types.ApplicationContext appCtx, Program.Services services, Program.Model model, Annotations.DatasetModel<Gantt.GanttViewState> dataset, Simulation.SimulationParameters simParams) {
			this.appCtx = appCtx;
			this.services = services;
			this.model = model;
			this.dataset = dataset;
			this.simParams = simParams;
		}

		public override FSharpAsync<Types.Cancellable<Tuple<Da.Arrows.Core.PartitionedDataset, Da.Arrows.View.ArrowsAnalysisResults>>> Invoke(Unit x) {
			// Adapts the task returned by Program.cjp to an F# async so Elmish can await it; the
			// trailing null is passed to cjp as it stands.
			return Program.awaitTask(Program.cjp(appCtx, services, model, dataset, simParams, null));
		}
	}

	[Serializable]
	internal sealed class ReanalysisResultToMsg : FSharpFunc<Types.Cancellable<Tuple<Da.Arrows.Core.PartitionedDataset, Da.Arrows.View.ArrowsAnalysisResults>>, Program.Msg> {
		internal static readonly ReanalysisResultToMsg Instance = new ReanalysisResultToMsg();

		[DebuggerNonUserCode]
		internal ReanalysisResultToMsg() {
		}

		public override Program.Msg Invoke(Types.Cancellable<Tuple<Da.Arrows.Core.PartitionedDataset, Da.Arrows.View.ArrowsAnalysisResults>> result) {
			// A cancelled recalculation asks for the dataset processing to be cancelled, with the
			// analysis settings restored.
			if (result.IsCanceled) {
				return Program.Msg.NewCancelDatasetProcessing(Program.RestorationStep.RestoreAnalysisSettings);
			}
			// A result that is not cancelled is taken as Complete, and its pair is split into the
			// partitioned dataset and the arrows results.
			Types.Cancellable<Tuple<Da.Arrows.Core.PartitionedDataset, Da.Arrows.View.ArrowsAnalysisResults>>.Complete value = (Types.Cancellable<Tuple<Da.Arrows.Core.PartitionedDataset, Da.Arrows.View.ArrowsAnalysisResults>>.Complete)result;
			return Program.Msg.NewReanalysisCompletedAfterAnalysisSettingsUpdated(value.item.Item1, value.item.Item2);
		}
	}

	[Serializable]
	internal sealed class ErrorToMsg : FSharpFunc<Exception, Program.Msg> {
		internal static readonly ErrorToMsg Instance = new ErrorToMsg();

		[DebuggerNonUserCode]
		internal ErrorToMsg() {
		}

		public override Program.Msg Invoke(Exception Item) {
			return Program.Msg.NewErrorOccurred(Item);
		}
	}

	[Serializable]
	internal sealed class ReanalysisFollowUpUpdate : FSharpFunc<Annotations.DatasetModel<Gantt.GanttViewState>, Tuple<Program.Model, FSharpList<FSharpFunc<FSharpFunc<Program.Msg, Unit>, Unit>>>> {
		public Types.ApplicationContext appCtx;
		public Program.Model model;
		public Da.Arrows.Core.PartitionedDataset partitioned;
		public Da.Arrows.View.ArrowsAnalysisResults arrowsAnalysisResults;

		[DebuggerNonUserCode]
		internal ReanalysisFollowUpUpdate(Types.ApplicationContext appCtx, Program.Model model, Da.Arrows.Core.PartitionedDataset partitioned, Da.Arrows.View.ArrowsAnalysisResults arrowsAnalysisResults) {
			this.appCtx = appCtx;
			this.model = model;
			this.partitioned = partitioned;
			this.arrowsAnalysisResults = arrowsAnalysisResults;
		}

		public override Tuple<Program.Model, FSharpList<FSharpFunc<FSharpFunc<Program.Msg, Unit>, Unit>>> Invoke(Annotations.DatasetModel<Gantt.GanttViewState> dataset) {
			// The settings the reanalysis ran with are already the dataset's.
			return Program.installReanalysis(appCtx, model, dataset, dataset.simulationSettings, partitioned, arrowsAnalysisResults);
		}
	}

	[Serializable]
	internal sealed class SimulationIndexSelector : FSharpFunc<Simulation.DiffSimulation, int> {
		internal static readonly SimulationIndexSelector Instance = new SimulationIndexSelector();

		[DebuggerNonUserCode]
		internal SimulationIndexSelector() {
		}

		public override int Invoke(Simulation.DiffSimulation s) {
			return s.diff.periodId;
		}
	}

	[Serializable]
	internal sealed class TimelineNodeSelection : FSharpFunc<TimelineNodePtr, ValueTuple<FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode>> {
		internal static readonly TimelineNodeSelection Instance = new TimelineNodeSelection();

		[DebuggerNonUserCode]
		internal TimelineNodeSelection() {
		}

		public override ValueTuple<FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode> Invoke(TimelineNodePtr nodePtr) {
			return new ValueTuple<FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode>(FSharpValueOption<int>.NewValueSome(nodePtr.VisitedInstant), false, nodePtr.NodeId, Controls.SuperListBoxSelectionOffsetMode.KeepOffsetFromEnd);
		}
	}

	[Serializable]
	internal sealed class ReanalysisUpdate : FSharpFunc<Annotations.DatasetModel<Gantt.GanttViewState>, Tuple<Program.Model, FSharpList<FSharpFunc<FSharpFunc<Program.Msg, Unit>, Unit>>>> {
		public Types.ApplicationContext appCtx;
		public Program.Model model;
		public Da.Arrows.Core.PartitionedDataset partitioned;
		public Da.Arrows.View.ArrowsAnalysisResults arrowsAnalysisResults;

		[DebuggerNonUserCode]
		internal ReanalysisUpdate(Types.ApplicationContext appCtx, Program.Model model, Da.Arrows.Core.PartitionedDataset partitioned, Da.Arrows.View.ArrowsAnalysisResults arrowsAnalysisResults) {
			this.appCtx = appCtx;
			this.model = model;
			this.partitioned = partitioned;
			this.arrowsAnalysisResults = arrowsAnalysisResults;
		}

		public override Tuple<Program.Model, FSharpList<FSharpFunc<FSharpFunc<Program.Msg, Unit>, Unit>>> Invoke(Annotations.DatasetModel<Gantt.GanttViewState> dataset) {
			// The settings the reanalysis ran with are already the dataset's.
			return Program.installReanalysis(appCtx, model, dataset, dataset.simulationSettings, partitioned, arrowsAnalysisResults);
		}
	}

	[Serializable]
	internal sealed class ApplyReanalysisAfterSettingsUpdate : FSharpFunc<Annotations.DatasetModel<Gantt.GanttViewState>, Tuple<Program.Model, FSharpList<FSharpFunc<FSharpFunc<Program.Msg, Unit>, Unit>>>> {
		public Types.ApplicationContext appCtx;
		public Program.Model model;
		public Da.Arrows.Core.PartitionedDataset partitioned;
		public Da.Arrows.View.ArrowsAnalysisResults arrowsAnalysisResults;

		[DebuggerNonUserCode]
		internal ApplyReanalysisAfterSettingsUpdate(Types.ApplicationContext appCtx, Program.Model model, Da.Arrows.Core.PartitionedDataset partitioned, Da.Arrows.View.ArrowsAnalysisResults arrowsAnalysisResults) {
			this.appCtx = appCtx;
			this.model = model;
			this.partitioned = partitioned;
			this.arrowsAnalysisResults = arrowsAnalysisResults;
		}

		public override Tuple<Program.Model, FSharpList<FSharpFunc<FSharpFunc<Program.Msg, Unit>, Unit>>> Invoke(Annotations.DatasetModel<Gantt.GanttViewState> dataset) {
			Annotations.SimulationSettings settings = dataset.simulationSettings;
			// The progress mode and the two actuals flags are copied from editedSettings into the
			// settings' own fields. The target, handle, near-critical editing flag and hours are
			// kept, and editedSettings itself is kept too.
			Annotations.SimulationSettings newSimulationSettings = new Annotations.SimulationSettings(settings.backwardPassTarget, settings.targetHandle, settings.isEditingNearCritical, settings.nearCriticalHours, dataset.simulationSettings.editedSettings.ActivityProgressMode, dataset.simulationSettings.editedSettings.TreatIrregularActualsAsProgress, dataset.simulationSettings.editedSettings.UseSyntheticActuals, settings.editedSettings);
			return Program.installReanalysis(appCtx, model, dataset, newSimulationSettings, partitioned, arrowsAnalysisResults);
		}
	}

	/// <summary>The dataset's reanalysis shown: its timeline, Gantt, histograms, report and arrows screen anew, the selected node carried over.</summary>
	static Tuple<Program.Model, FSharpList<FSharpFunc<FSharpFunc<Program.Msg, Unit>, Unit>>> installReanalysis(Types.ApplicationContext appCtx, Program.Model model,
		Annotations.DatasetModel<Gantt.GanttViewState> dataset, Annotations.SimulationSettings newSimulationSettings, Da.Arrows.Core.PartitionedDataset partitioned,
		Da.Arrows.View.ArrowsAnalysisResults arrowsAnalysisResults) {
		{
			// Node in the new timeline that matches the current position in the old one, or
			// ValueNone when none is found.
			FSharpValueOption<TimelineNodePtr> corrNode = Program.getCorrespondingNodeInNewTimeline<Gantt.GanttViewState>(dataset, partitioned);
			// Expects the new timeline to have at least one period root; an empty array throws
			// here.
			TimelineNode periodRoot = partitioned.timeline.periodRoots.rawArrayUnsafe[0];
			Annotations.TimelineState state = dataset.timelineState;
			// The new timeline state begins with its first option empty and its current event at
			// the start instant of the first period root. The rendered instant, target finish,
			// revision sort keys and node details are carried over. The selection is restored
			// later by the SelectTimelineNode command.
			Annotations.TimelineState newTimelineState = new Annotations.TimelineState(FSharpValueOption<TimelineNodePtr>.ValueNone, TimelineModule.convertToEventPtr(new TimelineNodePtr(partitioned.timeline, periodRoot.Id, TimelineModule.getStartInstant(periodRoot))), state.renderedInstant, state.renderedTargetFinish, state.revisionSortKeys, state.selectedNodeDetails);
			// Gantt anchor: the corresponding node if one exists, otherwise the first period root
			// at its start instant.
			TimelineNodePtr rootPtr = corrNode.IsNone ? new TimelineNodePtr(partitioned.timeline, periodRoot.Id, TimelineModule.getStartInstant(periodRoot)) : corrNode.Item;
			Gantt.GanttViewState newGanttVM = Gantt.updateViewStateAfterReanalysis(model.ganttController, partitioned, FSharpValueOption<TimelineEventPtr>.NewValueSome(TimelineModule.convertToEventPtr(rootPtr)), dataset.ganttViewState);
			Annotations.NetworkViewState network = dataset.networkViewState;
			// Display options, pages and page index are kept, but the annotation set gets a fresh
			// Guid, so it differs from any set made before the reanalysis.
			Annotations.NetworkViewState newNetworkViewState = new Annotations.NetworkViewState(network.isLegendPaneExpanded, network.colorMode, network.labelsMode, new Annotations.AnnotationState(network.annotationState.showDelayAnnotations, Guid.NewGuid(), network.annotationState.pages, network.annotationState.pageIndex, network.annotationState.pageIndexByNode), network.controller, network.chainLabels, network.chainFullLabels);
			// Histograms are rebuilt for the active time series from the new partitioned data.
			// They are then set to the period the report was showing.
			Da.Report.ActivityHistograms.ActivityHistogramsView activityHistogramsView = Da.Report.ActivityHistograms.createView(model.reportActivityHistogramsTableController, model.reportCumAccelDetailTableController, dataset.activityHistograms.activeTimeSeries, partitioned, dataset.cache);
			Da.Report.ActivityHistograms.ActivityHistogramsView activityHistogramsViewWithTimelineInfo = Da.Report.ActivityHistograms.setPeriod(activityHistogramsView, dataset.reportData.__currentPeriod);
			// Passes the current report view model as ValueSome, and the count of unified
			// snapshots, into the new compilation.
			Da.Report.Core.ReportData newReport = Da.Report.Core.compileReport(appCtx.database, dataset.cache, dataset.datasetId, System.Array.Empty<int>(), partitioned.unified.snapshots.rawArrayUnsafe.Length, FSharpValueOption<Da.Report.Core.ReportDataVM>.NewValueSome(dataset.reportData.vm), partitioned);
			// Report data is recompiled, but the table of contents position, section, remembered
			// subsections and timeline adjustments are kept, and the previous current period is
			// applied again.
			Da.Report.Core.ReportData newReport2 = new Da.Report.Core.ReportData(newReport.overview, newReport.periods, dataset.reportData.currentTableOfContentsIndex, dataset.reportData.currentSection, dataset.reportData.lastSelectedSubsections, dataset.reportData.storedTimelineAdjustments, newReport.vm, newReport.exportVM, newReport.__currentPeriod, newReport.__currentPeriodComboBoxSelectedIndex).SetCurrentPeriod(dataset.reportData.__currentPeriod);
			// Builds one lazy arrowset id per period result, in result order. The index is used to
			// find the matching simulation, so period results and simulations must line up. Each
			// id checks the database as it is made.
			Da.Arrows.View.ArrowsAnalysisViewState analysisViewState = Da.Arrows.View.initReportForNewDataset(appCtx.database, dataset.cache, model.reportSimpleAnalysisGanttController, model.arrowsDetailsController, partitioned.simulated, dataset.datasetId, new TypedIndexArray<Da.Arrows.View.LazyArrowsetId>(SeqModule.ToArray<Da.Arrows.View.LazyArrowsetId>(SeqModule.MapIndexed<Da.Arrows.View.ArrowsAnalysisPeriodResults, Da.Arrows.View.LazyArrowsetId>(new LazyArrowsetIdFactory(appCtx, partitioned, dataset, dataset.schedule.baseDate), arrowsAnalysisResults.periodResults.rawArrayUnsafe))), arrowsAnalysisResults);
			// Name, schedule, cache, element views and find state are kept; everything the
			// reanalysis affects is replaced.
			Annotations.DatasetModel<Gantt.GanttViewState> newDataset = new Annotations.DatasetModel<Gantt.GanttViewState>(dataset.datasetId, dataset.name, newSimulationSettings, dataset.schedule, partitioned, newTimelineState, dataset.cache, activityHistogramsViewWithTimelineInfo, newReport2, analysisViewState, newNetworkViewState, newGanttVM, dataset.elementViews, dataset.activityFind);
			// Clears the per-node page map read from the old network state, the same map object
			// handed to the new annotation state above. Pages remembered per node under the
			// earlier analysis are therefore not offered again.
			dataset.networkViewState.annotationState.pageIndexByNode.Clear();
			// Collapsed nodes are read from the old timeline before the list box is cleared, so
			// the nodes collapsed there stay collapsed in the new list.
			var collapsedNodes = TimelineModule.getCollapsedNodes(dataset.partitioned.timeline);
			// The scroll offset is stored before the list box is refilled from the new timeline, so
			// the reselection sent below can keep the view at the same place; the refill has to
			// happen before SelectTimelineNode is handled, or the selected node id would not be
			// present in the list.
			model.timelineController.StoreCurrentSelectionOffset();
			// Empties the list box so it holds only the new timeline's nodes.
			model.timelineController.Clear();
			TimelineModule.addToListBox(model.timelineController, TimelineModule.IsCollapsedChoice.NewNodesInSetsAreCollapsed(collapsedNodes), newTimelineState.revisionSortKeys, partitioned.timeline);
			// Selection for the matching node; stays ValueNone when no node corresponds, and
			// SelectTimelineNode then receives ValueNone.
			FSharpValueOption<ValueTuple<FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode>> tsn = ValueOption.Map<TimelineNodePtr, ValueTuple<FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode>>(TimelineNodeSelectionAfterReanalysis.Instance, corrNode);
			// The arrows screen is switched to the report's current period, told it is open when
			// the report is showing the arrows section or the arrows screen shows.
			analysisViewState.viewModel.SwitchToPeriod(newReport2.__currentPeriod, newReport2.currentSection == Da.Shared.ReportSection.Arrows || model.screen.IsArrowsAnalysis);
			// The new dataset is installed and the progress modal opened by
			// ApplyAnalysisSettingsUpdate is closed; all other fields come from the incoming
			// model.
			Program.Model model2 = new Program.Model(model.windowTitle, model.paneStates, model.ganttColumns, Program.ModalDisplay.NoModal, FSharpValueOption<Annotations.DatasetModel<Gantt.GanttViewState>>.NewValueSome(newDataset), model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController, model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, model.datasetManagement, model.isClosing, model.cancellation, model.calculationProgress, model.latestVersion);
			// A single command that sends SelectTimelineNode right away, after the list box refill
			// above.
			return new Tuple<Program.Model, FSharpList<FSharpFunc<FSharpFunc<Program.Msg, Unit>, Unit>>>(model2, Cmd.OfFunc.result<Program.Msg>(Program.Msg.NewSelectTimelineNode(tsn)));
		}
	}

	[Serializable]
	internal sealed class LazyArrowsetIdFactory : OptimizedClosures.FSharpFunc<int, Da.Arrows.View.ArrowsAnalysisPeriodResults, Da.Arrows.View.LazyArrowsetId> {
		public Types.ApplicationContext appCtx;
		public Da.Arrows.Core.PartitionedDataset partitioned;
		public Annotations.DatasetModel<Gantt.GanttViewState> dataset;
		public DateTime baseDate;

		[DebuggerNonUserCode]
		internal LazyArrowsetIdFactory(Types.ApplicationContext appCtx, Da.Arrows.Core.PartitionedDataset partitioned, Annotations.DatasetModel<Gantt.GanttViewState> dataset, DateTime baseDate) {
			this.appCtx = appCtx;
			this.partitioned = partitioned;
			this.dataset = dataset;
			this.baseDate = baseDate;
		}

		public override Da.Arrows.View.LazyArrowsetId Invoke(int idx, Da.Arrows.View.ArrowsAnalysisPeriodResults results) {
			// Period boundaries are stored as minute offsets from the dataset base date, so an
			// instant of 1440 gives the day after the base date.
			Simulation.DiffSimulation simulation = this.partitioned.simulated.simulations.rawArrayUnsafe[idx];
			DateTime periodStart = this.baseDate.AddMinutes((double)simulation.diff.pre.dataDate);
			DateTime periodEnd = this.baseDate.AddMinutes((double)simulation.diff.post.dataDate);
			// The arrowset is encoded by activity code, as the database keeps it, so a stored
			// arrowset of the same period can be matched.
			byte[] encoded = Da.Arrows.Core.encodeArrowset<Drarotro.Scheduling.Calendars.ProcessedCalendar>(this.dataset.schedule, results.arrows);
			// Ties the id to the period bounds, the encoded arrows, the dataset and the database.
			Da.Arrows.View.LazyArrowsetId arrowsetId = new Da.Arrows.View.LazyArrowsetId(periodStart, periodEnd, encoded, this.dataset.datasetId, this.appCtx.database, results.arrows);
			// Looks up a stored arrowset at construction time, so building the whole array costs
			// one lookup per period.
			arrowsetId.LoadIfExists();
			return arrowsetId;
		}
	}

	[Serializable]
	internal sealed class TimelineNodeSelectionAfterReanalysis : FSharpFunc<TimelineNodePtr, ValueTuple<FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode>> {
		internal static readonly TimelineNodeSelectionAfterReanalysis Instance = new TimelineNodeSelectionAfterReanalysis();

		[DebuggerNonUserCode]
		internal TimelineNodeSelectionAfterReanalysis() {
		}

		public override ValueTuple<FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode> Invoke(TimelineNodePtr nodePtr) {
			return new ValueTuple<FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode>(FSharpValueOption<int>.NewValueSome(nodePtr.VisitedInstant), false, nodePtr.NodeId, Controls.SuperListBoxSelectionOffsetMode.KeepOffsetFromEnd);
		}
	}

	[Serializable]
	internal sealed class SelectTimelineNodeUpdate : FSharpFunc<Annotations.DatasetModel<Gantt.GanttViewState>, Tuple<Program.Model, FSharpList<FSharpFunc<FSharpFunc<Program.Msg, Unit>, Unit>>>> {
		public Program.Model model;
		public int nodeId;
		public Da.Shared.NodeClickType clickType;

		[DebuggerNonUserCode]
		internal SelectTimelineNodeUpdate(Program.Model model, int nodeId, Da.Shared.NodeClickType clickType) {
			this.model = model;
			this.nodeId = nodeId;
			this.clickType = clickType;
		}

		public override Tuple<Program.Model, FSharpList<FSharpFunc<FSharpFunc<Program.Msg, Unit>, Unit>>> Invoke(Annotations.DatasetModel<Gantt.GanttViewState> dataset) {
			// The clicked node is one of the network drawn at the timeline's point; with no
			// network there (a large one), the click does nothing.
			var simPtr = TimelineModule.convertToSimPtr(dataset.partitioned.simulated.simulations, dataset.timelineState.currentEvent);
			// The visual structure comes from the mapping of the simulation at the current event.
			var visual = ScheduleStructure.getVisualStructure(simPtr.currentSimulation.diff.mapping);
			if (visual.IsNone)
				return new Tuple<Program.Model, FSharpList<FSharpFunc<FSharpFunc<Program.Msg, Unit>, Unit>>>(model, FSharpList<FSharpFunc<FSharpFunc<Program.Msg, Unit>, Unit>>.Empty);
			// With a network present, the model, node, click type, dataset and visual structure go
			// to Program.cjr, whose result is returned as is.
			return Program.cjr(model, nodeId, clickType, dataset, visual, null);
		}
	}

	[Serializable]
	internal sealed partial class AnnotationPagesUpdate : FSharpFunc<Annotations.DatasetModel<Gantt.GanttViewState>, Tuple<Program.Model, FSharpList<FSharpFunc<FSharpFunc<Program.Msg, Unit>, Unit>>>> {
		public Program.Model model;
		public Da.Shared.AnnotationPage[] annotationPages;

		[DebuggerNonUserCode]
		internal AnnotationPagesUpdate(Program.Model model, Da.Shared.AnnotationPage[] annotationPages) {
			this.model = model;
			this.annotationPages = annotationPages;
		}

		/// <summary>
		/// Installs a new set of annotation pages and picks which one opens.
		/// </summary>
		public override Tuple<Program.Model, FSharpList<FSharpFunc<FSharpFunc<Program.Msg, Unit>, Unit>>> Invoke(Annotations.DatasetModel<Gantt.GanttViewState> dataset) {
			// The pages shown open on the one last chosen at the selected node (the first when
			// none was chosen there or the pages are fewer now).
			Annotations.AnnotationState current = dataset.networkViewState.annotationState;
			// No pages gives index -1, otherwise index 0. With 3 pages and a stored index of 2 the
			// result is 2; a stored 5 fails the bounds check and the index stays 0.
			int index = annotationPages.Length == 0 ? -1 : 0;
			if (dataset.timelineState.selectedNode.IsSome && current.pageIndexByNode.TryGetValue(dataset.timelineState.selectedNode.Item.NodeId, out int stored) && stored < annotationPages.Length)
				index = stored;
			// Set id and per-node page map are kept; only the pages and the chosen index change.
			Annotations.AnnotationState annotations = new Annotations.AnnotationState(current.showDelayAnnotations, current.annotationSetId, annotationPages, index, current.pageIndexByNode);
			Annotations.NetworkViewState network = new Annotations.NetworkViewState(dataset.networkViewState.isLegendPaneExpanded, dataset.networkViewState.colorMode, dataset.networkViewState.labelsMode, annotations, dataset.networkViewState.controller, dataset.networkViewState.chainLabels, dataset.networkViewState.chainFullLabels);
			// Program.withNetwork produces the resulting model and commands from the new network
			// state.
			return Program.withNetwork(model, dataset, network);
		}
	}

}
}
