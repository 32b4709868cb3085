using System;
using System.Collections.Generic;
using System.Linq;
using Da;
using Da.Shared;
using Da.Views;
using Microsoft.FSharp.Core;
using Xunit;
using Ctl = global::Controls;

namespace Tests.Da;

/// <summary>
/// The network's find, the report's sections, the histograms and the arrows screen as update takes
/// the window's messages, on the DEMO updates' analysis shown as the window shows it.
/// </summary>
public class ShellSectionsTests
{
	/// <summary>The window's first model with the DEMO updates' analysis shown (DatasetInitialized).</summary>
	sealed class Shown : IDisposable
	{
		public readonly DaFolder folder = new();
		public Program.Model model;

		public Shown()
		{
			var r = PipelineTests.Run(folder, CustomizationTests.Updates.Value.loaded);
			model = Program.update(folder.Context(), null, Program.Msg.NewDatasetInitialized(TimeSpan.FromSeconds(1), PipelineTests.DatasetId, "DEMO", r.Item2, r.Item3, r.Item1),
				Program.initialValues(folder.Context()).Item1).Item1;
		}

		public Annotations.DatasetModel<Gantt.GanttViewState> Dataset => model.dataset.Value;

		public Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> State => Tuple.Create(model, Dataset);

		/// <summary>Updates the model with the message, then with those its commands dispatch at once.</summary>
		public void Send(Program.Msg msg)
		{
			var (m, cmd) = Program.update(folder.Context(), null, msg, model);
			model = m;
			var dispatched = new List<Program.Msg>();
			foreach (var sub in cmd) sub.Invoke(FuncConvert.FromAction<Program.Msg>(d => { lock (dispatched) dispatched.Add(d); }));
			foreach (var d in dispatched.ToArray()) Send(d);
		}

		public void Dispose()
		{
			Dataset.ganttViewState.structureProcessor.StopProcessingRequestsAndClearQueue().Wait();
			folder.Dispose();
		}
	}

	static Program.Msg SelectNode(int nodeId) => Program.Msg.NewSelectTimelineNode(FSharpValueOption<ValueTuple<FSharpValueOption<int>, bool, int, Ctl.SuperListBoxSelectionOffsetMode>>.NewValueSome(
		(FSharpValueOption<int>.ValueNone, false, nodeId, Ctl.SuperListBoxSelectionOffsetMode.NoViewportTracking)));

	[Fact]
	public void AFoundActivitysVertexIsFocusedOnTheNetworkAndHighlightedWhileFindIsOn()
	{
		using var shown = new Shown();
		shown.Send(SelectNode(shown.Dataset.partitioned.timeline.periodRoots.rawArrayUnsafe[0].Id));
		shown.Send(Program.Msg.NewSelectScreen(Screen.Network));
		shown.Send(Program.Msg.NewFindActivity(new FindActivityArgs(CustomizationTests.Act(shown.Dataset.partitioned.customized, "A1050")) { FocusOnActivity = true }));
		// A1050 is drawn in the chain A1040 ... A1060, the fifth vertex at period 1's start (see ScreensTests).
		var network = shown.Dataset.networkViewState.controller;
		Assert.Equal((4, true), (network.FocusedVertex.Value, network.HighlightedVertex.IsNone));
		shown.Send(Program.Msg.NewSetIsFindActive(true, false));
		Assert.Equal(4, network.HighlightedVertex.Value);
	}

	[Fact]
	public void TheReportsCommandsAndDrilldownsEnterTheSectionsTheyName()
	{
		using var shown = new Shown();
		(int, ReportSection, int) at() => (shown.Dataset.reportData.currentTableOfContentsIndex, shown.Dataset.reportData.currentSection, shown.Dataset.reportData.__currentPeriod);
		shown.Send(Program.goToManagementReserveInsertion(shown.State));
		Assert.Equal((5, ReportSection.Simulation, 0), at());
		shown.Send(Program.goToRelationshipLagImpacts(shown.State));
		Assert.Equal((4, ReportSection.Arrows, 0), at());
		// There the space bar updates the arrows analysis, and on the arrows screen Ctrl+N makes a scenario.
		Assert.IsType<Program.Msg.ForwardArrowsAnalysisAsyncMessage>(Program.toggleGanttLockOrUpdateAnalysis(shown.State));
		shown.Send(Program.Msg.NewSelectScreen(Screen.ArrowsAnalysis));
		Assert.IsType<Program.Msg.ForwardArrowsAnalysisMessage>(Program.canMakeNewScenarioMessage.@instance.Invoke(shown.State));
		// Ctrl+D takes the delays out: A1020's late finish and A1050's grown duration.
		shown.Send(Program.canMakeToggleRightArrowsMessage.@instance.Invoke(shown.State));
		Assert.Equal(2, shown.Dataset.arrowsAnalysis.viewModel.PeriodVM.CurrentScenarioOrNull.NumExcludedArrows);

		// A drilldown on the overview's acceleration chart opens period 2's Acceleration.
		shown.Send(Program.Msg.NewGoToReportSectionIdx(0));
		Assert.Same(Program.Msg.NoOp, Program.showRevisedScheduleOnGantt(shown.State));
		shown.Send(Program.Msg.NewGoToPeriodCumAccel(1));
		Assert.Equal((7, ReportSection.AccelExpl, 1), at());
		// A period chosen for its overview opens the analysis period's Overview; in Activity Time Series another period keeps the section.
		shown.Send(Program.Msg.NewGoToPeriodOverview(0));
		Assert.Equal((2, ReportSection.Progress, 0), at());
		shown.Send(Program.Msg.NewGoToReportSectionIdx(6));
		shown.Send(Program.Msg.NewGoToPeriodDetail(1));
		Assert.Equal((6, ReportSection.Quickview, 1), at());
	}

	[Fact]
	public void GoingToAPeriodsRevisionsSelectsItsScheduleRevisedNodeOnTheGantt()
	{
		using var shown = new Shown();
		shown.Send(Program.Msg.NewGoToPeriodOverview(1));
		shown.Send(Program.showRevisedScheduleOnGantt(shown.State));
		var node = shown.Dataset.timelineState.selectedNode.Value;
		var revised = Assert.IsType<TimelineNodeType.ScheduleRevisedEvent>(shown.Dataset.partitioned.timeline.nodesById[node.NodeId].NodeType);
		Assert.Equal((Screen.Gantt, 1), (shown.model.screen, revised.item.periodId));
		Assert.Equal(TimelineModule.getStartInstant(shown.Dataset.partitioned.timeline.nodesById[node.NodeId]), shown.Dataset.timelineState.currentEvent.Instant);
	}

	[Fact]
	public void GoingToAPeriodsSchedulingModeChangeSelectsItsInstantOnTheGantt()
	{
		using var shown = new Shown();
		shown.Send(Program.Msg.NewGoToPeriodOverview(1));
		var period2 = shown.Dataset.partitioned.timeline.timelineEventNodesByPeriod[1].Instants;
		foreach (var (mode, isPeriodStart) in new[] { (global::Drarotro.Scheduling.ForwardPassMode.SDA, true), (global::Drarotro.Scheduling.ForwardPassMode.P6, false) })
		{
			shown.Send(Program.ForwardPassCommand.Instance.Invoke(mode, shown.State));
			var node = period2.Single(n => n.Id == shown.Dataset.timelineState.selectedNode.Value.NodeId);
			Assert.Equal((Screen.Gantt, isPeriodStart), (shown.model.screen, ((TimelineNodeType.TimelineInstant)node.NodeType).item.isPeriodStart));
			shown.Send(Program.Msg.NewSelectScreen(Screen.Report));
		}
	}

	[Fact]
	public void TheHistogramsTableCountsTheChosenSeriesADayOfTheReportsPeriod()
	{
		using var shown = new Shown();
		var table = shown.model.reportActivityHistogramsTableController;
		string[] rows()
		{
			var ids = new List<int>();
			table.Rows.CollectOrderedIds(ids);
			return ids.Select(row => string.Join(" ", table.DataSource.GetGridCells(new[] { row }, new[] { 0, 1, 2, 3 }).Select(c => c.content))).ToArray();
		}
		foreach (var series in new[] { ActivityTimeSeries.PlannedStarts, ActivityTimeSeries.ActualStarts, ActivityTimeSeries.ActualFinishes })
			shown.Send(Program.Msg.NewAddActivityTimeSeries(series));
		// Period 1, Mon 8 to Mon 15 Jan 08:00: A1040 planned to start Wed 10 and started Thu 11, A1020 finished Wed 10.
		Assert.Equal(new[] { "Mon 8-Jan-24 0 0 0", "Tue 9-Jan-24 0 0 0", "Wed 10-Jan-24 1 0 1", "Thu 11-Jan-24 0 1 0", "Fri 12-Jan-24 0 0 0", "Sat 13-Jan-24 0 0 0",
			"Sun 14-Jan-24 0 0 0", "Mon 15-Jan-24 0 0 0" }, rows());

		// Period 2, Mon 15 to Mon 22 Jan 08:00, with the planned finishes for the planned starts: A1040 planned to finish and finished Tue 16, A1050 started Wed 17.
		shown.Send(Program.Msg.NewRemoveActivityTimeSeries(ActivityTimeSeries.PlannedStarts));
		shown.Send(Program.Msg.NewAddActivityTimeSeries(ActivityTimeSeries.PlannedFinishes));
		shown.Send(Program.Msg.NewGoToPeriodDetail(1));
		Assert.Equal(new[] { "Mon 15-Jan-24 0 0 0", "Tue 16-Jan-24 0 1 1", "Wed 17-Jan-24 1 0 0", "Thu 18-Jan-24 0 0 0", "Fri 19-Jan-24 0 0 0", "Sat 20-Jan-24 0 0 0",
			"Sun 21-Jan-24 0 0 0", "Mon 22-Jan-24 0 0 0" }, rows());
		// The first series moved on a place: the actual finishes, then the actual starts.
		shown.Send(Program.Msg.NewActivityTimeSeriesReordered(new ActivityTimeSeriesReorderedEventArgs(0, 1)));
		Assert.Equal(new[] { "Tue 16-Jan-24 1 0 1", "Wed 17-Jan-24 0 1 0" }, rows()[1..3]);
	}

	[Fact]
	public void TheArrowsScreenOpensOnThePeriodsArrowsAndTheirGantt()
	{
		using var shown = new Shown();
		shown.Send(Program.Msg.NewSelectScreen(Screen.ArrowsAnalysis));
		var (gantt, details) = (shown.model.reportSimpleAnalysisGanttController.Rows, shown.model.arrowsDetailsController.Rows);
		var (rows, arrows) = (new List<int>(), new List<int>());
		gantt.CollectOrderedIds(rows);
		details.CollectOrderedIds(arrows);
		// Period 1's driving path to the handover, its activities and A1060's lag into A1070 under it.
		var path = Assert.IsType<GanttControl2RowParams>(gantt.GetDataContext(rows[0]));
		Assert.Equal(new[] { "Path 1", "A1020", "A1040", "A1050", "A1060", "A1060 \u2b9e SS+2d \u2b9e A1070", "A1070", "A1080", "A1090" }, rows.Skip(1).Select(r => (string)gantt.GetDataContext(r)).Prepend(path.label));
		Assert.True(gantt.HasChildren(rows[0]));
		// A row each for its two arrows (see BasicAnalysisTests): A1020's late finish and A1050's grown duration.
		Assert.Equal(new[] { 0, 1 }, arrows);
		// The path's row hands its path to the Impact command: a scenario of the path's arrows alone.
		shown.Send(Program.demonstratePathImpact(path.pathIdx, shown.State));
		Assert.Equal("Path 1 impact", shown.Dataset.arrowsAnalysis.viewModel.PeriodVM.CurrentScenarioOrNull.Name);
	}

	[Fact]
	public void TheArrowsScreenShownFollowsTheAnalysisShown()
	{
		using var folder = new DaFolder();
		var (ctx, services) = (folder.Context(), new Program.Services(global::Da.Core.BasicAnalysis.getService()));
		var r = PipelineTests.Run(folder, CustomizationTests.Updates.Value.loaded);
		var shown = Program.Msg.NewDatasetInitialized(TimeSpan.FromSeconds(1), PipelineTests.DatasetId, "DEMO", r.Item2, r.Item3, r.Item1);
		var model = Program.update(ctx, services, shown, Program.initialValues(ctx).Item1).Item1;
		var datasets = new List<Annotations.DatasetModel<Gantt.GanttViewState>>();
		void send(Program.Msg msg)
		{
			var (m, cmd) = Program.update(ctx, services, msg, model);
			model = m;
			datasets.Add(model.dataset.Value);
			foreach (var next in ShellScreensTests.Run(cmd, cmd.Length)) send(next);
		}
		string[] path()
		{
			var (gantt, rows) = (model.reportSimpleAnalysisGanttController.Rows, new List<int>());
			gantt.CollectOrderedIds(rows);
			Assert.Same(model.dataset.Value.arrowsAnalysis.viewModel.PeriodVM, model.arrowsDetailsController.DataSource);
			return rows.Select(row => gantt.GetDataContext(row) as string).Where(row => row != null && !row.Contains(' ')).ToArray();
		}
		try
		{
			// A1060 chosen as the target while the arrows screen shows: period 1's driving path to it, the new analysis' arrows in the grid.
			send(Program.Msg.NewSelectScreen(Screen.ArrowsAnalysis));
			send(Program.Msg.NewSetTargetActivityView(new ElementHandle(1, CustomizationTests.Act(r.Item1.customized, "A1060"))));
			Assert.Equal(new[] { "A1020", "A1040", "A1050", "A1060" }, path());
			// The analysis towards the project finish shown again there: the path to the handover.
			send(shown);
			Assert.Equal(new[] { "A1020", "A1040", "A1050", "A1060", "A1070", "A1080", "A1090" }, path());
		}
		finally
		{
			foreach (var processor in datasets.Select(d => d.ganttViewState.structureProcessor).Distinct())
				processor.StopProcessingRequestsAndClearQueue().Wait();
		}
	}
}
