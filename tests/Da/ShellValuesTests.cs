using System;
using System.Collections;
using System.Linq;
using System.Threading;
using Da;
using Da.Shared;
using Microsoft.FSharp.Core;
using Xunit;
using Ctl = global::Controls;

namespace Tests.Da;

/// <summary>
/// The values the window's screens show on the DEMO updates' analysis (weekly), as the bindings
/// read them and update takes the messages they give.
/// </summary>
public class ShellValuesTests
{
	static readonly DateTime Jan1 = new(2024, 1, 1);

	/// <summary>The model after the window's selection of the node at the instant (else its start).</summary>
	static Program.Model Select(ShellScreensTests.Window window, Program.Model model, TimelineNode node, int? instant = null) =>
		Program.update(window.folder.Context(), null, Program.Msg.NewSelectTimelineNode(FSharpValueOption<ValueTuple<FSharpValueOption<int>, bool, int, Ctl.SuperListBoxSelectionOffsetMode>>.NewValueSome(
			(instant.HasValue ? FSharpValueOption<int>.NewValueSome(instant.Value) : FSharpValueOption<int>.ValueNone, false, node.Id, Ctl.SuperListBoxSelectionOffsetMode.NoViewportTracking))), model).Item1;

	[Fact]
	public void TheDropDownsListTheirItemsAndAChoiceByIndexBecomesTheDatasets()
	{
		using var window = new ShellScreensTests.Window();
		var ctx = window.folder.Context();
		var state = Tuple.Create(window.model, window.Dataset);
		// the network's labels: the activity code chosen at first, then code and name by its index
		Assert.Equal(new[] { LabelsMode.NoLabel, LabelsMode.ActCodeOnly, LabelsMode.ActCodeAndName }, Program.GetLabelModes.Instance.Invoke(state));
		Assert.Equal(1, Program.GetSelectedLabelModeIndex.Instance.Invoke(state));
		var model = Program.update(ctx, null, Program.SetLabelModeByIndexMsg.Instance.Invoke(2, state), window.model).Item1;
		Assert.Same(LabelsMode.ActCodeAndName, model.dataset.Value.networkViewState.labelsMode);
		// the colours: none at first, then the calendar's
		Assert.Equal(ColorsMode.AllModes, Program.GetColorModes.Instance.Invoke(state));
		Assert.Equal(0, Program.GetSelectedColorModeIndex.Instance.Invoke(state));
		model = Program.update(ctx, null, Program.SetColorModeByIndexMsg.Instance.Invoke(2, state), model).Item1;
		Assert.Same(ColorsMode.CalendarColors, model.dataset.Value.networkViewState.colorMode);
		// the partition schemes: weekly, then daily by its index
		Assert.Equal(new[] { TimelinePartitionScheme.Compressed, TimelinePartitionScheme.Daily, TimelinePartitionScheme.Weekly }, Program.ut.cue.Invoke(state));
		Assert.Equal(2, Program.uu.cuf.Invoke(state));
		model = Program.update(ctx, null, Program.uw.cug.Invoke(1, state), model).Item1;
		Assert.Same(TimelinePartitionScheme.Daily, model.dataset.Value.partitioned.timeline.partitionScheme);
		// the report's periods as a list the view enumerates
		var periods = Assert.IsAssignableFrom<IEnumerable>(Program.GetPeriods.Instance.Invoke(state));
		Assert.Equal(new[] { 1, 2 }, periods.Cast<global::Da.Report.Core.PeriodData>().Select(p => p.periodNumber));
	}

	[Fact]
	public void AnActivityTheNextUpdatesAddIsLabelledAndColouredAsTheUpdateHoldsIt()
	{
		using var window = new ShellScreensTests.Window();
		var ctx = window.folder.Context();
		var state = Tuple.Create(window.model, window.Dataset);
		// codes and names, coloured by WBS, at period 1's start (Mon 8 Jan): A1100 comes with update 3 under CON, as A1030
		var model = Program.update(ctx, null, Program.SetLabelModeByIndexMsg.Instance.Invoke(2, state), window.model).Item1;
		model = Program.update(ctx, null, Program.SetColorModeByIndexMsg.Instance.Invoke(1, state), model).Item1;
		var network = Program.GetNetworkRenderInputs.Instance.Invoke(Tuple.Create(model, model.dataset.Value));
		Color colorOf(string code) => network.ColorSets[network.VertexData.Single(v => v.label.StartsWith(code + ":")).colorSetId].Single();
		Assert.Contains(network.VertexData, v => v.label == "A1100: Cladding");
		Assert.Equal(colorOf("A1030"), colorOf("A1100"));
		Assert.NotEqual(colorOf("A1020"), colorOf("A1100"));
	}

	[Fact]
	public void TheSelectedNodesDetailsAreShown()
	{
		using var window = new ShellScreensTests.Window();
		var events = window.Dataset.partitioned.timeline.timelineEventNodesByPeriod[0].Events.rawArrayUnsafe;
		// A1020 finishes Wed 10 Jan 16:00
		var model = Select(window, window.model, events[1]);
		var progress = Assert.IsType<ProgressActualsEventDetails>(Program.vc.cum.Invoke(Tuple.Create(model, model.dataset.Value)));
		Assert.Equal((1, Jan1.AddDays(9).AddHours(16)), (progress.periodNumber, progress.instant));
		Assert.Equal("A1020", ((TimelineDetails.NetworkRevisionDetailActivityDataContext)Assert.Single(progress.finishedActivities)).activityView.code);
		// the schedule revision next: the handover from Thu 1 Feb 16:00, 5 days of progress to
		// Tue 6 Feb 16:00, update 2's own finish Mon 5 Feb 16:00
		model = Select(window, model, events[4]);
		var revised = Assert.IsType<ScheduleRevisedEventDetails>(model.dataset.Value.timelineState.selectedNodeDetails);
		Assert.Equal((1, 2, Jan1.AddDays(31).AddHours(16), 5.0, Jan1.AddDays(36).AddHours(16), Jan1.AddDays(35).AddHours(16)),
			(revised.periodNumber, revised.nextPeriodNumber, revised.prevTargetFinish, revised.progressDays, revised.currTargetFinish, revised.nextTargetFinish));
	}

	[Fact]
	public void TheDrawnTargetFinishIsTheSchedulesAtTheInstantInsideAnEvent()
	{
		using var window = new ShellScreensTests.Window();
		// while A1020 waits from Wed 10 Jan 08:00 to its finish at 16:00 the handover slips from Thu 1 Feb 16:00 to Fri 2 Feb 16:00
		var slip = window.Dataset.partitioned.timeline.nodesById.Values.Single(n => n.NodeType.Tag == TimelineNodeType.Tags.EngineEvent);
		DateTime drawn(DateTime at) => Select(window, window.model, slip, (int)(at - window.Dataset.partitioned.unified.schedule.baseDate).TotalMinutes)
			.dataset.Value.timelineState.renderedTargetFinish;
		Assert.Equal(Jan1.AddDays(31).AddHours(16), drawn(Jan1.AddDays(9).AddHours(8)));
		Assert.Equal(Jan1.AddDays(32).AddHours(12), drawn(Jan1.AddDays(9).AddHours(12)));
		Assert.Equal(Jan1.AddDays(32).AddHours(16), drawn(Jan1.AddDays(9).AddHours(16)));
	}

	[Fact]
	public void TheAnalysedDatasetsGanttShowsTheRowsAtItsStart()
	{
		using var folder = new DaFolder();
		var ctx = folder.Context();
		using var structured = new SemaphoreSlim(0);
		var handler = new Microsoft.FSharp.Control.FSharpHandler<Program.Msg>((_, m) => { if (m.IsUpdateGanttStructure) structured.Release(); });
		Program.externalMsgDispatched.Publish.AddHandler(handler);
		var r = PipelineTests.Run(folder, CustomizationTests.Updates.Value.loaded);
		var model = Program.update(ctx, null, Program.Msg.NewDatasetInitialized(TimeSpan.FromSeconds(1), PipelineTests.DatasetId, "DEMO", r.Item2, r.Item3, r.Item1),
			Program.initialValues(ctx).Item1).Item1;
		try
		{
			// the structure's message (another window's may come first), then its rows: every activity on Mon 8 Jan, grouped by WBS
			string[] rows;
			do
			{
				Assert.True(structured.Wait(TimeSpan.FromSeconds(30)));
				model = Program.update(ctx, null, Program.Msg.UpdateGanttStructure, model).Item1;
				var repository = (Gantt.GanttDataRepository)model.ganttController.SessionParams.Value.repository;
				rows = model.ganttController.VisibleRowIds.Select(id => repository.GetRowLabel(id).Split(' ')[0]).ToArray();
			} while (rows.Length == 0);
			Assert.Equal(Enumerable.Range(0, 10).Select(i => $"A{1000 + 10 * i}"), rows.Where(l => l.StartsWith("A")).Order());
		}
		finally
		{
			Program.externalMsgDispatched.Publish.RemoveHandler(handler);
			model.dataset.Value.ganttViewState.structureProcessor.StopProcessingRequestsAndClearQueue().Wait();
		}
	}
}
