/*
 * Exercises the window's update handlers for the timeline, the Gantt and the analysis settings on
 * a model that already holds the analysed DEMO dataset. The nested Window fixture runs the
 * pipeline once, builds the Gantt view state and the dataset model, and wraps them in a
 * Program.Model whose controllers the tests read back afterwards. Each test calls update or a
 * handler object, uses Run to collect the messages an asynchronous command dispatches, and feeds
 * them back in where the next state depends on them. Asynchronous Gantt row work is tracked
 * through the fixture's semaphore, and each Window is disposed so the Gantt's structure processor
 * stops before its folder is removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Da;
using Da.Shared;
using Da.Views;
using Microsoft.FSharp.Core;
using Xunit;
using static Tests.Da.CustomizationTests;
using Ctl = global::Controls;
using Dataset = Da.Annotations.DatasetModel<Da.Gantt.GanttViewState>;

namespace Tests.Da;

/// <summary>
/// The window's handlers of the timeline, the Gantt and the analysis settings on the DEMO updates'
/// analysis (see PipelineTests, GanttTests), as update runs them on a model holding the dataset.
/// </summary>
public class ShellScreensTests
{
	/// <summary>
	/// Owns the temporary folder, the rows-updated semaphore and the model; disposing it stops the
	/// Gantt's queued work and then deletes the folder.
	/// </summary>
	internal sealed class Window : IDisposable
	{
		public readonly DaFolder folder = new();
		/// <summary>
		/// Starts at zero; each call of the rows-updated callback given to Gantt.init releases it
		/// once, so a test waits on it once for each change that rebuilds the rows.
		/// </summary>
		public readonly SemaphoreSlim rowsUpdated = new(0);
		public readonly Program.Model model;

		public Window()
		{
			var r = PipelineTests.Run(folder, Updates.Value.loaded);
			var (gantt, timeline, histograms) = (new GanttController(), new Ctl.SuperListBoxController(), new ActivityHistogramsTableController());
			// A no-op callback for the two other Gantt notifications.
			var none = FuncConvert.FromAction<Unit>(_ => { });
			// Gantt.init gets the same GanttController the model holds, so the rows it builds
			// appear in model.ganttController.
			var state = Gantt.init(folder.Metadata, PipelineTests.DatasetId, r.Item1, r.Item2, gantt, new GanttSlimController(), new Ctl.SuperGridBoxController(),
				new Ctl.SuperGridBoxController(), new ScheduleDetailsController(), new SelectedActivityDetailsController(), new SelectedWbsNodeDetailsController(),
				FuncConvert.FromAction<Unit>(_ => rowsUpdated.Release()), none, none);
			var dataset = Annotations.createDatasetModel(folder.Metadata, PipelineTests.DatasetId, "DEMO", SimulationTests.Parameters(), new ElementHandle(0, 0), r.Item2, r.Item1,
				PipelineTests.ViewState(folder, r), state, Program.defaultRevisionSortKeys, new Ctl.SuperListBoxController(), histograms, new Ctl.SuperGridBoxController(), new LaneShadingProfile[0]);
			var start = dataset.timelineState.currentEvent;
			state = Gantt.updateViewStateAfterReanalysis(gantt, r.Item1, FSharpValueOption<TimelineEventPtr>.NewValueSome(start), state);
			// The positional Model constructor: the title "Da", no modal, the Gantt screen, no
			// near-critical edit and no open dialog. The histograms controller is the one the
			// dataset was built with, and timeline is the list box the tests inspect.
			model = new Program.Model("Da", null, null, Program.ModalDisplay.NoModal, FSharpValueOption<Dataset>.NewValueSome(dataset), new Ctl.SuperGridBoxController(), gantt,
				new SelectedActivityDetailsController(), new Ctl.SuperGridBoxController(), new SelectedWbsNodeDetailsController(), new Ctl.SuperGridBoxController(), new GanttSlimController(),
				new Ctl.SuperGridBoxController(), timeline, new ScheduleDetailsController(), new GanttController2(), histograms, new Ctl.SuperListBoxController(),
				Screen.Gantt, FSharpValueOption<double>.ValueNone, FSharpValueOption<DatasetManagement.OpenProjectModel>.ValueNone, false, new global::Da.Helpers.CancellationSessionManager(),
				new Program.CalculationProgressVM(), FSharpValueOption<string>.ValueNone);
		}

		/// <summary>
		/// Reads the fixture's own model, never a model that update returned.
		/// </summary>
		public Dataset Dataset => model.dataset.Value;

		public void Dispose()
		{
			// The structure processor is stopped and waited for before the folder is deleted.
			Dataset.ganttViewState.structureProcessor.StopProcessingRequestsAndClearQueue().Wait();
			folder.Dispose();
		}
	}

	/// <summary>The messages a command dispatches (an async one waited for).</summary>
	internal static List<Program.Msg> Run(Microsoft.FSharp.Collections.FSharpList<FSharpFunc<FSharpFunc<Program.Msg, Unit>, Unit>> cmd, int count)
	{
		// The dispatch may be called from other threads, so additions to the list take a lock.
		var messages = new List<Program.Msg>();
		using var received = new SemaphoreSlim(0);
		foreach (var sub in cmd)
			sub.Invoke(FuncConvert.FromAction<Program.Msg>(m => { lock (messages) messages.Add(m); received.Release(); }));
		// Each wait allows 60 seconds; fewer than count messages fail the test, while messages
		// arriving beyond count are not waited for.
		for (var i = 0; i < count; i++) Assert.True(received.Wait(TimeSpan.FromSeconds(60)));
		return messages;
	}

	[Fact]
	public void ChangingThePartitionSchemeRepartitionsTheTimelineAndKeepsTheSelectedNode()
	{
		using var window = new Window();
		var weekly = window.Dataset.partitioned.timeline;
		var period1 = weekly.periodRoots.rawArrayUnsafe[0];
		var week = period1.Children.First(n => n.NodeType.Tag == TimelineNodeType.Tags.ProgressInterval);
		// The instant lies 24 * 60 past the week's start; the asserts below require the daily node
		// chosen later to contain it.
		var (instant, node) = (TimelineModule.getStartInstant(week) + 24 * 60, week.Id);
		var ctx = window.folder.Context();
		// Selects the week at that instant without viewport tracking; the assert checks both the
		// node and the instant took.
		var selected = Program.update(ctx, null, Program.Msg.NewSelectTimelineNode(FSharpValueOption<ValueTuple<FSharpValueOption<int>, bool, int, Ctl.SuperListBoxSelectionOffsetMode>>.NewValueSome(
			(FSharpValueOption<int>.NewValueSome(instant), false, node, Ctl.SuperListBoxSelectionOffsetMode.NoViewportTracking))), window.model).Item1;
		Assert.Equal((node, instant), (selected.dataset.Value.timelineState.selectedNode.Value.NodeId, selected.dataset.Value.timelineState.currentEvent.Instant));

		// Switching to daily repartitions the timeline at once and returns a command for the
		// selection that follows.
		var (model, cmd) = Program.update(ctx, null, Program.Msg.NewSetPartitionScheme(TimelinePartitionScheme.Daily), selected);
		var daily = model.dataset.Value.partitioned.timeline;
		Assert.Equal(TimelinePartitionScheme.Daily, daily.partitionScheme);
		// A day an interval: more intervals than the weeks in period 1 (Mon 8 to Mon 15 Jan).
		int intervals(Timeline t) => t.periodRoots.rawArrayUnsafe[0].Children.Count(n => n.NodeType.Tag == TimelineNodeType.Tags.ProgressInterval);
		Assert.True(intervals(daily) > intervals(weekly));
		// The repartition clears the selection; the command's message restores it.
		Assert.Equal(FSharpValueOption<TimelineNodePtr>.ValueNone, model.dataset.Value.timelineState.selectedNode);
		// The day holding the instant visited is selected next, at that instant.
		var select = Assert.IsType<Program.Msg.SelectTimelineNode>(Assert.Single(Run(cmd, 1))).item.Value;
		var day = daily.nodesById[select.Item3];
		Assert.Equal((TimelineNodeType.Tags.ProgressInterval, instant), (day.NodeType.Tag, select.Item1.Value));
		Assert.True(TimelineModule.getStartInstant(day) <= instant && instant < TimelineModule.getFinishInstant(day));
		var ids = new List<int>();
		// The list box now holds the daily node ids, so the handler refilled it.
		window.model.timelineController.CollectOrderedIds(ids);
		Assert.Contains(select.Item3, ids);
	}

	[Fact]
	public void ACollapsedPeriodStaysCollapsedInTheListBoxAfterARepartition()
	{
		using var window = new Window();
		var listBox = window.model.timelineController;
		var weekly = window.Dataset.partitioned.timeline;
		// The list box is filled from the weekly timeline, then only period 1's item is collapsed,
		// not its children.
		TimelineModule.addToListBox(listBox, weekly);
		listBox.SetCollapsed(weekly.periodRoots.rawArrayUnsafe[0].Id, true, Ctl.SuperListBoxExpandCollapseTargets.ItemOnly, 0);

		// The daily timeline's period 1 comes back collapsed, so the collapsed state carries over
		// the repartition to the new period root.
		var daily = Program.update(window.folder.Context(), null, Program.Msg.NewSetPartitionScheme(TimelinePartitionScheme.Daily), window.model).Item1.dataset.Value.partitioned.timeline;
		var ids = new List<int>();
		listBox.CollectOrderedIds(ids);
		// Period 1 of the daily timeline shows without its rows, period 2 with them.
		var (period1, period2) = (daily.periodRoots.rawArrayUnsafe[0], daily.periodRoots.rawArrayUnsafe[1]);
		Assert.Contains(period1.Id, ids);
		Assert.DoesNotContain(period1.Children[0].Id, ids);
		Assert.Contains(period2.Children[0].Id, ids);
	}

	[Fact]
	public void ReversingARevisionListsSortLevelReversesItsRowsInTheListBoxAndKeepsTheSelection()
	{
		using var window = new Window();
		var (ctx, listBox) = (window.folder.Context(), window.model.timelineController);
		// An update's relationship changes: A1060-A1070 and A1070-A1090 removed, then A1060-A1100 and A1100-A1080 added.
		var group = window.Dataset.partitioned.timeline.nodesById.Values.Single(n => n.NodeType is TimelineNodeType.ScheduleRevisionGroup g
			&& g.item.kind.Tag == SyntheticEventKind.StructureChangedKind.Tag && n.Children.Count == 2);
		var (removed, added) = (group.Children[0].Id, group.Children[1].Id);
		// The level-1 key is set to NumAddedRelationships first, so the direction changes below
		// act on that key.
		var model = Program.update(ctx, null, Program.Msg.NewChangeRevisionSortKey(SyntheticEventKind.StructureChangedKind, 1, RevisionKey.NumAddedRelationships), window.model).Item1;
		// The removed row is selected so that the test can check the selection survives the
		// reordering.
		listBox.Select(removed, Ctl.SuperListBoxSelectionOffsetMode.NoViewportTracking, false);
		// Sets the direction through update, then reads the list box order, kept to the two rows.
		int[] rows(RevisionKeyDirection direction)
		{
			model = Program.update(ctx, null, Program.Msg.NewChangeRevisionSortKeyDirection(SyntheticEventKind.StructureChangedKind, 1, direction), model).Item1;
			var ids = new List<int>();
			listBox.CollectOrderedIds(ids);
			return ids.Where(id => id == removed || id == added).ToArray();
		}
		Assert.Equal(new[] { removed, added }, rows(RevisionKeyDirection.Ascending));
		Assert.Equal(new[] { added, removed }, rows(RevisionKeyDirection.Descending));
		Assert.Equal((RevisionKey.NumAddedRelationships, RevisionKeyDirection.Descending), model.dataset.Value.timelineState.revisionSortKeys.NetworkKey1);
		Assert.Equal(removed, listBox.SelectedId);
		// The timeline keeps its own order.
		Assert.Equal(removed, group.Children[0].Id);
	}

	[Fact]
	public void TheGanttSortHandlersGiveTheRowsSortedDescendingThenGroupedByWbs()
	{
		using var window = new Window();
		var ctx = window.folder.Context();
		// Each call consumes one rowsUpdated release, so it must follow each handler call that
		// rebuilds the rows to keep waits and releases in step; it returns the first word of each
		// visible row label, the activity code.
		string[] rows(Program.Model m)
		{
			Assert.True(window.rowsUpdated.Wait(TimeSpan.FromSeconds(30)));
			var d = m.dataset.Value;
			using var inputs = d.cache.getInputs(d.partitioned.customized, TimelineModule.convertToSimPtr(d.partitioned.simulated.simulations, d.timelineState.currentEvent));
			Gantt.applyStructureUpdate(m.ganttController, inputs.inputs, d.ganttViewState);
			var repository = (Gantt.GanttDataRepository)m.ganttController.SessionParams.Value.repository;
			return m.ganttController.VisibleRowIds.Select(r => repository.GetRowLabel(r).Split(' ')[0]).ToArray();
		}

		var flat = Program.onChangedGanttIsGroupedByWbs(ctx, window.model, window.Dataset, false).Item1;
		// Consumes the release from ungrouping before the sort is changed.
		rows(flat);
		var descending = Program.onChangedGanttIsAscending(ctx, flat, flat.dataset.Value, false).Item1;
		Assert.Equal(new[] { "A1090", "A1080", "A1070", "A1060", "A1050", "A1040", "A1030", "A1020", "A1010", "A1000" }, rows(descending));
		// Both sort and grouping choices are kept in the Gantt view state's
		// filterGroupSortOptions.
		Assert.Equal((false, false), (descending.dataset.Value.ganttViewState.filterGroupSortOptions.sortAscending, descending.dataset.Value.ganttViewState.filterGroupSortOptions.groupByWbs));
		// Grouped again: WBS DEMO, then CLS, CON and DES with their activities, descending.
		var grouped = Program.onChangedGanttIsGroupedByWbs(ctx, descending, descending.dataset.Value, true).Item1;
		// Grouped, the WBS rows come first, so only labels starting with A are compared.
		Assert.Equal(new[] { "A1090", "A1080", "A1070" }, rows(grouped).Where(l => l.StartsWith("A")).Take(3));
	}

	[Fact]
	public void ApplyingTheAnalysisSettingsReanalysesAndTheSettingsBecomeTheDatasets()
	{
		using var window = new Window();
		var ctx = window.folder.Context();
		var dataset = window.Dataset;
		// The fixture analysed with SimulationTests.Parameters, so the flag starts at that value.
		Assert.True(dataset.simulationSettings.treatIrregularActualsAsProgress == SimulationTests.Parameters().TreatIrregularActualsAsProgress);
		var edited = !dataset.simulationSettings.treatIrregularActualsAsProgress;
		// The edit goes into editedSettings, which the apply handler reads, as the asserts after
		// reanalysis show.
		dataset.simulationSettings.editedSettings.TreatIrregularActualsAsProgress = edited;

		var services = new Program.Services(global::Da.Core.BasicAnalysis.getService());
		// The handler writes the setting to the database and opens the progress modal before its
		// command runs, as the asserts before Run show.
		var (waiting, cmd) = new Program.ApplyAnalysisSettingsUpdate(ctx, services, window.model).Invoke(dataset);
		Assert.Equal(Program.ModalDisplay.CalculationProgress, waiting.modalDisplay);
		Assert.Equal(edited.ToString().ToLower(), Database.tryReadDatasetSetting(window.folder.Metadata, PipelineTests.DatasetId, "treat irregular actuals as progress").Value);
		// The single message carries the reanalysed partitioned dataset as item1, which the next
		// handler installs.
		var done = Assert.IsType<Program.Msg.ReanalysisCompletedAfterAnalysisSettingsUpdated>(Assert.Single(Run(cmd, 1)));

		var (model, _) = new Program.ApplyReanalysisAfterSettingsUpdate(ctx, waiting, done.item1, done.item2).Invoke(dataset);
		var after = model.dataset.Value;
		Assert.Equal(Program.ModalDisplay.NoModal, model.modalDisplay);
		Assert.Same(done.item1, after.partitioned);
		Assert.Equal(edited, after.simulationSettings.treatIrregularActualsAsProgress);
		Assert.Equal(edited, after.partitioned.simulated.simulations[0].giz.TreatIrregularActualsAsProgress);
		// Reanalysis keeps the number of simulations, and the new simulations carry the edited
		// flag.
		Assert.Equal(dataset.partitioned.simulated.simulations.rawArrayUnsafe.Length, after.partitioned.simulated.simulations.rawArrayUnsafe.Length);
	}

	[Fact]
	public void AfterACancelledSettingsRecalculationATimelineClickMovesTheGanttAsBefore()
	{
		using var window = new Window();
		var (ctx, services) = (window.folder.Context(), new Program.Services(global::Da.Core.BasicAnalysis.getService()));
		// The settings recalculation returns a waiting model and a command.
		var (waiting, cmd) = Program.update(ctx, services, Program.Msg.UpdateAnalysisSettings, window.model);
		// The recalculation stops the Gantt's requests first; its Cancel ends in the restoration step.
		Run(cmd, 1);
		// The cancellation is applied to the waiting model with the restoration step for analysis
		// settings.
		var restored = Program.update(ctx, services, Program.Msg.NewCancelDatasetProcessing(Program.RestorationStep.RestoreAnalysisSettings), waiting).Item1;
		// Drains releases left from the cancelled recalculation, so the wait below only counts the
		// selection's row update.
		while (window.rowsUpdated.Wait(0)) { }
		var period2 = restored.dataset.Value.partitioned.timeline.periodRoots.rawArrayUnsafe[1].Id;
		// Selects period 2's root with no instant.
		var selected = Program.update(ctx, null, Program.Msg.NewSelectTimelineNode(FSharpValueOption<ValueTuple<FSharpValueOption<int>, bool, int, Ctl.SuperListBoxSelectionOffsetMode>>.NewValueSome(
			(FSharpValueOption<int>.ValueNone, false, period2, Ctl.SuperListBoxSelectionOffsetMode.NoViewportTracking))), restored).Item1;
		Assert.Equal(period2, selected.dataset.Value.timelineState.selectedNode.Value.NodeId);
		// The Gantt still rebuilds its rows after the cancellation; a timeout here fails the test.
		Assert.True(window.rowsUpdated.Wait(TimeSpan.FromSeconds(30)));
	}
}
