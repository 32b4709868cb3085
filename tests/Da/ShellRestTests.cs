/*
 * Covers three shell handlers on the analysed DEMO dataset: the SetCurrentInstantMsg callable,
 * which turns a set-instant parameter into a message that update then applies to the timeline; the
 * IsEngineEventOfMode predicate, tested against the nodes of a weekly timeline built from the
 * simulations; and the forward and backward Gantt row searches started from a selected
 * engine-event node. The Window fixture from ShellScreensTests supplies the model and its
 * temporary folder, and disposing it stops the Gantt's structure processor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Da;
using Da.Shared;
using Microsoft.FSharp.Core;
using UtilFs.Collections;
using Xunit;
using Ctl = global::Controls;
using Tags = Da.TimelineNodeType.Tags;

namespace Tests.Da;

/// <summary>
/// The shell's last pieces on the DEMO updates' analysis (weekly): the timeline's set current
/// instant command as update takes it, the engine events' forward pass mode and the search of
/// a Gantt row from the selected timeline node.
/// </summary>
public class ShellRestTests
{
	[Fact]
	public void TheSetCurrentInstantCommandSelectsTheNodeAtTheInstant()
	{
		using var window = new ShellScreensTests.Window();
		// The first progress interval of the second period (index 1).
		var interval = window.Dataset.partitioned.timeline.timelineEventNodesByPeriod[1].progressIntervals[0];
		// The assert below requires this instant, 60 past the interval's start, to select that
		// interval's node.
		var inside = TimelineModule.getStartInstant(interval) + 60;
		var msg = Program.SetCurrentInstantMsg.Instance.Invoke(new SetCurrentInstantParameter(inside, false), Tuple.Create(window.model, window.Dataset));
		var timeline = Program.update(window.folder.Context(), null, msg, window.model).Item1.dataset.Value.timelineState;
		Assert.Equal((interval.Id, inside), (timeline.selectedNode.Value.NodeId, timeline.currentEvent.Instant));
		// Given a bare instant instead of a SetCurrentInstantParameter, the same callable yields
		// the shared NoOp message.
		Assert.Same(Program.Msg.NoOp, Program.SetCurrentInstantMsg.Instance.Invoke(inside, Tuple.Create(window.model, window.Dataset)));
	}

	[Fact]
	public void TheEngineEventsAreOfTheSdaForwardPassTheSimulationRanThem()
	{
		var (d, sims) = SimulationTests.Simulated.Value;
		// Item1 of buildTimeline is the timeline itself.
		var timeline = TimelineModule.buildTimeline(CancellationToken.None, TimelinePartitionScheme.Weekly, new TypedIndexArray<Simulation.DiffSimulation>(sims), d).Item1;
		var nodes = timeline.nodesById.Values.ToArray();
		// the slip while A1020 waits (period 1)
		Assert.Single(nodes, n => n.NodeType.Tag == Tags.EngineEvent);
		// The SDA predicate keeps exactly the engine-event nodes, in the same order, and the P6
		// predicate keeps none.
		Assert.Equal(nodes.Where(n => n.NodeType.Tag == Tags.EngineEvent), nodes.Where(new Program.IsEngineEventOfMode(global::Drarotro.Scheduling.ForwardPassMode.SDA).Invoke));
		Assert.DoesNotContain(nodes, new Program.IsEngineEventOfMode(global::Drarotro.Scheduling.ForwardPassMode.P6).Invoke);
	}

	[Fact]
	public void TheRowOfTheSelectedNodesActivityIsSearchedBelowAndAboveTheRow()
	{
		using var window = new ShellScreensTests.Window();
		// the rows grouped by WBS asked for and shown
		var d = Program.onChangedGanttIsGroupedByWbs(window.folder.Context(), window.model, window.Dataset, true).Item1.dataset.Value;
		Assert.True(window.rowsUpdated.Wait(TimeSpan.FromSeconds(30)));
		// The inputs for the current timeline event are disposable; applyStructureUpdate loads the
		// processed rows into the controller the searches read.
		using (var inputs = d.cache.getInputs(d.partitioned.customized, TimelineModule.convertToSimPtr(d.partitioned.simulated.simulations, d.timelineState.currentEvent)))
			Gantt.applyStructureUpdate(window.model.ganttController, inputs.inputs, d.ganttViewState);
		var slip = d.partitioned.timeline.nodesById.Values.Single(n => n.NodeType.Tag == Tags.EngineEvent);
		// The selection value names the slip node with no instant and no viewport tracking; Item1
		// is the model the searches start from.
		var model = new Program.ii(window.model, FSharpValueOption<ValueTuple<FSharpValueOption<int>, bool, int, Ctl.SuperListBoxSelectionOffsetMode>>.NewValueSome(
			(FSharpValueOption<int>.ValueNone, false, slip.Id, Ctl.SuperListBoxSelectionOffsetMode.NoViewportTracking))).Invoke(d).Item1;
		// Runs each returned command with a dispatch that collects its messages, and requires the
		// model to come back unchanged and every message to be a GanttSelectRow.
		FSharpValueOption<int>[] rows(Tuple<Program.Model, Microsoft.FSharp.Collections.FSharpList<FSharpFunc<FSharpFunc<Program.Msg, Unit>, Unit>>> result)
		{
			Assert.Same(model, result.Item1);
			var messages = new List<Program.Msg>();
			foreach (var sub in result.Item2) sub.Invoke(FuncConvert.FromAction<Program.Msg>(messages.Add));
			return messages.Select(m => Assert.IsType<Program.Msg.GanttSelectRow>(m).item).ToArray();
		}

		var repository = (Gantt.GanttDataRepository)model.ganttController.SessionParams.Value.repository;
		// A forward search with no starting row finds a single row, that of A1020.
		var row = Assert.Single(rows(Program.searchRowIdForwardsCore(model, FSharpValueOption<int>.ValueNone))).Value;
		Assert.StartsWith("A1020 ", repository.GetRowLabel(row));
		// Searching backwards from the model's state lands on the same row.
		Assert.Equal(new[] { FSharpValueOption<int>.NewValueSome(row) }, rows(Program.searchRowIdBackwardsCore(model)));
		// Searching forwards from that row finds nothing further, so only one row matches the
		// node.
		Assert.Empty(rows(Program.searchRowIdForwardsCore(model, FSharpValueOption<int>.NewValueSome(row))));
	}
}
