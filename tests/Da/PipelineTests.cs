/*
 * Runs DelayCalculation.initialPipeline over loaded updates and checks its three results: the
 * partitioned dataset (timeline and simulations), the schedule cache and the arrows analysis.
 * Pipeline builds the call with defaults, Run requires it to complete, and Weekly shares one
 * weekly run among the tests that only read it. ViewState turns a run into a view model whose
 * scenario edits are written under DatasetId in a folder's database. A later run given that id, or
 * given the previous view state, brings those scenarios back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Da;
using Da.Arrows;
using Da.Shared;
using Microsoft.FSharp.Core;
using Xunit;
using static Tests.Da.CustomizationTests;
using Tags = Da.TimelineNodeType.Tags;
using Result = System.Tuple<Da.Arrows.Core.PartitionedDataset, Da.ScheduleCaching.ScheduleInputsOutputsCache, Da.Arrows.View.ArrowsAnalysisResults>;

namespace Tests.Da;

/// <summary>
/// The analysis of the DEMO updates through initialPipeline, as the command line runs it (see
/// SimulationTests and BasicAnalysisTests for the updates): period 1 from Mon 8 to Mon 15 Jan,
/// period 2 to Mon 22 Jan.
/// </summary>
public class PipelineTests
{
	/// <summary>
	/// Collects each reported percent in order. It is the default progress sink when a test passes
	/// none.
	/// </summary>
	sealed class Percents : IProgress<DelayCalculation.CalculationProgress>
	{
		public readonly List<int> values = new();
		public void Report(DelayCalculation.CalculationProgress value) => values.Add(value.percent);
	}

	/// <summary>
	/// Maps null options to ValueNone, defaults the scheme to Weekly and the progress to a new
	/// Percents, and returns the Cancellable without unwrapping it, so that a test can see
	/// cancellation.
	/// </summary>
	static Types.Cancellable<Result> Pipeline(DaFolder folder, ScheduleCaching.LoadedDataset loaded, TimelinePartitionScheme scheme = null, CancellationToken token = default,
		IProgress<DelayCalculation.CalculationProgress> progress = null, string datasetId = null, View.ArrowsAnalysisViewState previous = null) =>
		DelayCalculation.initialPipeline(token, progress ?? new Percents(), folder.Context(), global::Da.Core.BasicAnalysis.getService(), SimulationTests.Parameters(),
			datasetId == null ? FSharpValueOption<string>.ValueNone : FSharpValueOption<string>.NewValueSome(datasetId), new global::Controls.SuperListBoxController(),
			scheme ?? TimelinePartitionScheme.Weekly, previous == null ? FSharpValueOption<View.ArrowsAnalysisViewState>.ValueNone : FSharpValueOption<View.ArrowsAnalysisViewState>.NewValueSome(previous), loaded);

	/// <summary>
	/// Fails the test unless the pipeline completed, then returns the result tuple.
	/// </summary>
	internal static Result Run(DaFolder folder, ScheduleCaching.LoadedDataset loaded, TimelinePartitionScheme scheme = null, string datasetId = null, View.ArrowsAnalysisViewState previous = null) =>
		Assert.IsType<Types.Cancellable<Result>.Complete>(Pipeline(folder, loaded, scheme, datasetId: datasetId, previous: previous)).Item;

	/// <summary>
	/// Built once, on first use, and shared. Its folder is deleted after the run, so tests that
	/// write to a database create their own folder.
	/// </summary>
	static readonly Lazy<Result> Weekly = new(() =>
	{
		using var folder = new DaFolder();
		return Run(folder, Updates.Value.loaded);
	});

	/// <summary>
	/// The activity code at an index of the unified network.
	/// </summary>
	static string Code(Result r, int act) => r.Item1.unified.schedule.network.activityCodes[act];

	/// <summary>
	/// A fixed id, so that a second run can name the same dataset whose scenarios were saved.
	/// </summary>
	internal static readonly Guid DatasetId = new("6d1c2f3e-0a4b-4c5d-8e9f-102132435465");

	/// <summary>The view state of a run, its arrowsets stored under the dataset of folder.</summary>
	internal static View.ArrowsAnalysisViewState ViewState(DaFolder folder, Result r, global::Controls.SuperGridBoxController details = null)
	{
		var schedule = r.Item1.unified.schedule;
		// One arrowset id per period result, paired by index with the simulation of the same
		// period. That simulation's diff gives the data dates before and after as minutes from the
		// base date.
		var ids = r.Item3.periodResults.rawArrayUnsafe.Select((p, i) =>
		{
			var diff = r.Item1.simulated.simulations[i].diff;
			return new View.LazyArrowsetId(schedule.baseDate.AddMinutes(diff.pre.dataDate), schedule.baseDate.AddMinutes(diff.post.dataDate),
				Core.encodeArrowset(schedule, p.arrows), DatasetId, folder.Metadata, p.arrows);
		}).ToArray();
		// The arrowset ids carry the folder's metadata, so scenario saves from this view state go
		// to that folder's database under DatasetId.
		return View.initReportForNewDataset(folder.Metadata, r.Item2, new global::Da.Views.GanttController2(), details, r.Item1.simulated, DatasetId, new UtilFs.Collections.TypedIndexArray<View.LazyArrowsetId>(ids), r.Item3);
	}

	[Fact]
	public void TheTimelineHasAPeriodForEachUpdateIntervalCutByTheScheme()
	{
		using var folder = new DaFolder();
		// The daily run needs a folder of its own, while the weekly one is shared.
		var daily = Run(folder, Updates.Value.loaded, TimelinePartitionScheme.Daily).Item1.timeline;
		var weekly = Weekly.Value.Item1.timeline;

		Assert.Equal(new[] { (At(7, 8), At(14, 8)), (At(14, 8), At(21, 8)) },
			weekly.periodRoots.rawArrayUnsafe.Select(n => (TimelineModule.getStartInstant(n), TimelineModule.getFinishInstant(n))));
		// Daily: eight intervals from Mon 8:00 to Mon 8:00; weekly: to Sunday midnight and on.
		Assert.Equal((8, 2), (daily.timelineEventNodesByPeriod[0].progressIntervals.Length, weekly.timelineEventNodesByPeriod[0].progressIntervals.Length));
	}

	[Fact]
	public void EachPeriodStartsFromItsUpdatesForwardPassFinish()
	{
		// The two period starts, followed by the final snapshot, give three forward-pass finishes,
		// one per update.
		var simulated = Weekly.Value.Item1.simulated;

		// Update 1 hands over Thu 1 Feb 16:00, update 2 Mon 5 Feb, update 3 Wed 7 Feb.
		Assert.Equal(new[] { At(31, 16), At(35, 16), At(37, 16) }, simulated.virtualInputsAndOutputs.rawArrayUnsafe.Select(p => p.periodStart)
			.Append(simulated.finalSnapshotVirtualInputsAndOutputs).Select(v => v.ForwardPass.ProjectFinish));
		// Each period's initial target finish is the forward-pass finish at its start.
		Assert.Equal(new[] { At(31, 16), At(35, 16) }, simulated.simulations.rawArrayUnsafe.Select(s => s.initialTargetFinish));
	}

	[Fact]
	public void TheGrownDurationDrivesThePathAndPeriod1sArrowsNameItADelay()
	{
		var r = Weekly.Value;
		var a1050 = r.Item1.unified.schedule.network.activityCodeToId["A1050"];
		var analysis = r.Item3.periodResults[0].report.analysis;

		// A1050 lies on a driving path.
		Assert.True(r.Item1.simulated.isActInAnyDrivingPath[a1050]);
		// Period 1 has two arrows: A1020's remaining duration and A1050's duration. Period 2 has
		// none.
		Assert.Equal(new[] { ("A1020", Core.ProgressArrowType.RemDur), ("A1050", Core.ProgressArrowType.Dur) },
			r.Item3.periodResults[0].arrows.activityArrows.rawArrayUnsafe.Select(a => (Code(r, a.actId), a.arrowType)));
		Assert.All(analysis.actArrowImpacts.rawArrayUnsafe, i => Assert.True(i.impactfulness.IsImpactful));
		Assert.Equal(At(36, 16), analysis.targetFinish);
		Assert.Empty(r.Item3.periodResults[1].arrows.activityArrows.rawArrayUnsafe);
	}

	[Fact]
	public void TheProgressAndTheRemovedRelationshipAreEventsOfPeriod1()
	{
		var events = Weekly.Value.Item1.timeline.timelineEventNodesByPeriod[0].Events.rawArrayUnsafe;

		// Filters period 1's events by tag and casts them to read the actuals.
		var actuals = events.Where(n => n.NodeType.Tag == Tags.ProgressActualsEvent).Select(n => ((TimelineNodeType.ProgressActualsEvent)n.NodeType).item).ToArray();
		Assert.Equal(new[] { "A1040" }, actuals.SelectMany(a => a.startedActivities).Select(a => Code(Weekly.Value, a)));
		Assert.Equal(new[] { "A1020" }, actuals.SelectMany(a => a.finishedActivities).Select(a => Code(Weekly.Value, a)));
		Assert.Contains(events, n => n.NodeType.Tag == Tags.DurationAdjustmentsEvent);
		// The revision closes the period: A1070->A1080 goes (and A1050's duration is revised).
		var removed = Assert.IsType<AnnotatedSyntheticEvent.AnnotatedStructureChanged>(((TimelineNodeType.ScheduleRevision)events[^1].Children.First().Children.Single().NodeType).item.@event).item;
		// The last event's first child holds a single ScheduleRevision whose event is a structure
		// change. A false isAddition makes it a removal.
		Assert.False(removed.@event.batch.isAddition);
	}

	[Fact]
	public void ACancelledTokenGivesCanceled()
	{
		using var folder = new DaFolder();
		// A token cancelled before the call gives Canceled instead of Complete.
		Assert.True(Pipeline(folder, Updates.Value.loaded, token: new CancellationToken(true)).IsCanceled);
	}

	[Fact]
	public void TheProgressRisesToTheEnd()
	{
		using var folder = new DaFolder();
		var percents = new Percents();
		Pipeline(folder, Updates.Value.loaded, progress: percents);

		// The percents start at 0 and end at 100. They never fall, since the sorted list equals
		// the reported one, and they pass through more than ten distinct values.
		Assert.Equal((0, 100), (percents.values[0], percents.values[^1]));
		Assert.Equal(percents.values.Order(), percents.values);
		Assert.True(percents.values.Distinct().Count() > 10);
	}

	[Fact]
	public void AToggledArrowIsStoredWithItsScenarioAndComesBackWithTheDataset()
	{
		using var folder = new DaFolder();
		// A new folder, so the scenario is saved to a database that this test owns.
		var view = ViewState(folder, Weekly.Value).viewModel;
		var scenario = view.PeriodVM.CurrentScenarioOrNull;

		// The default scenario without A1050's two days hands over Fri 2 Feb.
		view.ToggleArrow(1);
		// Arrow 1 was just excluded from the current scenario. The rename is persisted so that the
		// later run can read it back with the arrow.
		scenario.Name = "Without the growth";
		scenario.PersistMetadataCommand.Execute(null);
		Assert.Equal(At(32, 16), scenario.SchedulingOutputs.projectFinish);

		// Passing the dataset id lets the run read back the scenarios saved under it.
		var again = Run(folder, Updates.Value.loaded, datasetId: DatasetId.ToString());
		var stored = Assert.Single(again.Item3.periodResults[0].scenarios);
		Assert.Equal(("Without the growth", Core.ArrowId.NewActArrow(1)), (stored.name, Assert.Single(View.decodeArrowIds(stored.encodedArrowIds))));
		// Scenarios are stored per arrowset, so period 2 has none.
		Assert.Empty(again.Item3.periodResults[1].scenarios);
		// Opened again, the scenario schedules without the arrow.
		var restored = ViewState(folder, again).viewModel.PeriodVM.CurrentScenarioOrNull;
		// Rebuilt from the stored scenario, the view excludes one arrow and reaches the same
		// finish.
		Assert.Equal(("Without the growth", 1, At(32, 16)), (restored.Name, restored.NumExcludedArrows, restored.SchedulingOutputs.projectFinish));
	}

	[Fact]
	public void TheScenariosOfThePreviousViewStateAreKeptForPeriodsWithTheSameArrows()
	{
		using var folder = new DaFolder();
		var view = ViewState(folder, Weekly.Value).viewModel;
		// Adds a second scenario and toggles every arrow in it, next to the default scenario,
		// which excludes none.
		view.PeriodVM.NewScenario(false, true);
		view.ToggleAllArrows();

		// A daily rerun, given the previous view. Period 1's arrows are unchanged, so both
		// scenarios carry over, with 0 and 2 excluded arrows.
		var again = Run(folder, Updates.Value.loaded, TimelinePartitionScheme.Daily, previous: new View.ArrowsAnalysisViewState(view));
		Assert.Equal(new[] { ("Scenario 1", 0), ("Scenario 2", 2) },
			again.Item3.periodResults[0].scenarios.Select(s => (s.name, View.decodeArrowIds(s.encodedArrowIds).Count)));
	}

	[Fact]
	public void ScenariosComeAndGoAndAPathsImpactIsItsOwnScenario()
	{
		using var folder = new DaFolder();
		var period = ViewState(folder, Weekly.Value).viewModel.PeriodVM;

		// Adds a scenario for the impact of path 0 and makes it current.
		period.DemonstratePathImpact(0);
		// The path carries both arrows: alone they still hand over Tue 6 Feb.
		var impact = period.CurrentScenarioOrNull;
		Assert.Equal(("Path 1 impact", 0, At(36, 16)), (impact.Name, impact.NumExcludedArrows, impact.AnalysisReport.analysis.targetFinish));
		// Deleting removes the current scenario, which here is the path impact.
		period.DeleteScenario();
		Assert.Equal(new[] { "Scenario 1" }, period.Scenarios.Select(s => s.Name));
		// The last scenario going leaves a new default one; its number is free again.
		period.DeleteScenario();
		// The new default scenario is flagged as created by default.
		Assert.Equal(new[] { ("Scenario 1", true) }, period.Scenarios.Select(s => (s.Name, s.IsDefaultCreated)));
	}

	[Fact]
	public void AnUpdateThatTurnsALinkAroundIsAnalysedOnEachUpdatesOwnStructure()
	{
		// loop1 runs A2000 then A2010 (StructureTests), loop2 from 15 Jan the other way round:
		// the period starts on loop1's order, finishing Thu 11 Jan, and ends on loop2's, Thu 18 Jan.
		using var folder = new DaFolder();
		// Two updates give one period, and each update has its own structure.
		var r = Run(folder, folder.Load("loop1.xer", "loop2.xer"));
		var simulated = r.Item1.simulated;

		Assert.Equal((At(10, 16), At(17, 16)), (simulated.virtualInputsAndOutputs[0].periodStart.ForwardPass.ProjectFinish, simulated.finalSnapshotVirtualInputsAndOutputs.ForwardPass.ProjectFinish));
		// The structures start at snapshots 0 and 1, one from each update.
		Assert.Equal(new[] { 0, 1 }, r.Item1.analyzed.structures.rawArrayUnsafe.Select(s => s.iSnapFrom));
		// The original target finish is taken from loop1's order.
		Assert.Equal(At(10, 16), r.Item3.periodResults[0].report.analysis.originalTargetFinish);
	}
}
