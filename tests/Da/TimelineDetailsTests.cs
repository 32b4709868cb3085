/*
 * Runs the full initial pipeline on the DEMO updates, or on a copy of them with update 2 edited,
 * and checks what the details pane reports for periods, progress events and schedule revisions.
 * Each check builds a pointer to a timeline node, turns it into a simulation pointer, takes the
 * schedule inputs and outputs there from the analysis's cache, and asks TimelineDetails for the
 * node's details. The two analyses are static and lazy, so each pipeline runs once and every test
 * that reads it shares the result.
 */
using System;
using System.Linq;
using System.Threading;
using Da;
using Da.Shared;
using Microsoft.FSharp.Core;
using Xunit;
using static Tests.Da.CustomizationTests;
using Result = System.Tuple<Da.Arrows.Core.PartitionedDataset, Da.ScheduleCaching.ScheduleInputsOutputsCache, Da.Arrows.View.ArrowsAnalysisResults>;

namespace Tests.Da;

/// <summary>
/// The details pane on the DEMO updates' analysis (see TimelineTests): period 1 from Mon 8 Jan to
/// Mon 15 Jan 08:00, in which progress pushes the target finish 7200 minutes (5 days) later; A1020
/// finishes Wed 10 Jan 16:00; the next update removes A1070->A1080.
/// </summary>
public class TimelineDetailsTests
{
	/// <summary>
	/// Uses the same simulation parameters as SimulationTests, so the events and moves match those
	/// tests.
	/// </summary>
	static readonly Lazy<Result> Analysis = new(() => Analyse(Updates.Value.loaded));

	// Update 2 edited: Saturday mornings worked, the Closeout node renamed, a WBS node added, lags on a 24 hour calendar.
	static readonly Lazy<Result> Edited = new(() =>
	{
		using var folder = new DaFolder();
		// The folder is disposed once Analyse returns; the new %R row puts the Extras node in
		// ahead of the CLS row, with 1300 as its last field.
		return Analyse(UnifyTests.LoadEdited(folder, ("(0||7()())", "(0||7()((0||0(s|08:00|f|12:00)())))"), ("Closeout", "Closeout and handover"),
			("%R\t1330\t1201\t30\tN\tCLS", "%R\t1340\t1201\t40\tN\tEXT\tExtras\t1300\n%R\t1330\t1201\t30\tN\tCLS"), ("rcal_Predecessor", "rcal_24Hour")));
	});

	static Result Analyse(ScheduleCaching.LoadedDataset loaded)
	{
		using var folder = new DaFolder();
		// The pipeline's result must be Complete or the test fails; Item is then the partitioned
		// dataset, the cache and the view results.
		return Assert.IsType<Types.Cancellable<Result>.Complete>(DelayCalculation.initialPipeline(CancellationToken.None, new Progress<DelayCalculation.CalculationProgress>(),
			folder.Context(), global::Da.Core.BasicAnalysis.getService(), SimulationTests.Parameters(), FSharpValueOption<string>.ValueNone, new global::Controls.SuperListBoxController(),
			TimelinePartitionScheme.Weekly, FSharpValueOption<global::Da.Arrows.View.ArrowsAnalysisViewState>.ValueNone, loaded)).Item;
	}

	static readonly DateTime Jan1 = new(2024, 1, 1);

	static ITimelineNodeDetails Details(TimelineNode node) => Details(Analysis.Value, node);

	static ITimelineNodeDetails Details(Result analysis, TimelineNode node)
	{
		var (partitioned, cache) = (analysis.Item1, analysis.Item2);
		// The pointer is set at the node's start instant, so its details see the schedule as it
		// stands when the node begins.
		var ptr = new TimelineNodePtr(partitioned.timeline, node.Id, TimelineModule.getStartInstant(node));
		var views = Annotations.createScheduleElementViews(partitioned.unified.schedule, partitioned.customized.snapshots, Jan1.AddDays(60));
		// getForNode runs before the using block ends, so the details are built while this reader
		// still holds the cache's inputs and outputs.
		using var inputsOutputs = cache.getInputsAndOutputs(partitioned.customized, TimelineModule.convertToSimPtr(partitioned.simulated.simulations, TimelineModule.convertToEventPtr(ptr)));
		return TimelineDetails.getForNode(cache, views, partitioned, inputsOutputs, Guid.NewGuid(), null, ptr);
	}

	static TimelineNode Event(int idx) => Analysis.Value.Item1.timeline.timelineEventNodesByPeriod[0].Events.rawArrayUnsafe[idx];

	/// <summary>The details of period 1's first revision of a kind.</summary>
	static ITimelineNodeDetails Revision(Result analysis, SyntheticEventKind kind) => Details(analysis, analysis.Item1.timeline.timelineEventNodesByPeriod[0].Events.rawArrayUnsafe[^1].Children
		.Single(g => ((TimelineNodeType.ScheduleRevisionGroup)g.NodeType).item.kind == kind).Children.First());

	static string Code(object row) => ((TimelineDetails.NetworkRevisionDetailActivityDataContext)row).activityView.code;

	[Fact]
	public void A_periods_details_are_its_data_dates_and_how_it_moved_the_target_finish()
	{
		var details = Assert.IsType<TimelinePeriodDetails>(Details(Analysis.Value.Item1.timeline.periodRoots[0]));
		// Jan1 plus 7 days and 8 hours is Mon 8 Jan 08:00, and plus 14 days and 8 hours is the
		// next data date. Progress pushed the finish 5 days and pulled nothing, so the net move is
		// 5 days.
		Assert.Equal((1, Jan1.AddDays(7).AddHours(8), Jan1.AddDays(14).AddHours(8), 5.0, 0.0, 5.0, 1),
			(details.periodNumber, details.dataDate, details.nextDataDate, details.moves.pushedDays, details.moves.pulledDays, details.moves.netDays, details.revisionCount));
	}

	[Fact]
	public void A_progress_events_details_are_the_activities_started_and_finished_there()
	{
		var details = Assert.IsType<ProgressActualsEventDetails>(Details(Event(1)));
		// Jan1 plus 9 days and 16 hours is Wed 10 Jan 16:00: nothing starts, A1020 finishes, and
		// the finish does not move.
		Assert.Equal((1, Jan1.AddDays(9).AddHours(16), "", "A1020", 0.0), (details.periodNumber, details.instant, string.Join(",", details.startedActivities.Select(Code)),
			string.Join(",", details.finishedActivities.Select(Code)), details.moves.netDays));
	}

	[Fact]
	public void The_schedule_revisions_details_are_its_periods_and_the_revisions_count()
	{
		var details = Assert.IsType<ScheduleRevisedEventDetails>(Details(Event(4)));
		Assert.Equal((1, 2, Jan1.AddDays(7).AddHours(8), Jan1.AddDays(14).AddHours(8), 5.0, 0.0, 1, "Schedule Revised (2)"),
			(details.periodNumber, details.nextPeriodNumber, details.dataDate, details.nextDataDate, details.progressDays, details.revisionDays, details.revisionCount, details.reason));
		// The 5 days of progress and no revision days move the target finish 5 days later.
		Assert.Equal(details.prevTargetFinish.AddDays(5), details.currTargetFinish);
	}

	[Fact]
	public void An_edited_calendar_is_a_calendar_definition_revision()
	{
		var details = Assert.IsType<CalendarDefinitionRevisedDetails>(Revision(Edited.Value, SyntheticEventKind.CalendarEditedKind));
		// Saturday turning into a working day counts as one added working day, with no removed or
		// changed days and no new exceptions.
		Assert.Equal(("Standard 5 Day", 1, 0, 0, 0), (details.calendarName, details.addedWorkingDays, details.removedWorkingDays, details.changedWorkingDays, details.addedExceptions));
	}

	[Fact]
	public void A_renamed_and_an_added_WBS_node_are_revisions()
	{
		var renamed = Assert.IsType<WbsNodeNameRevisedDetails>(Revision(Edited.Value, SyntheticEventKind.WbsNodeNameChangedKind));
		Assert.Equal(("Closeout", "Closeout and handover"), (renamed.beforeName, renamed.afterName));
		var added = Assert.IsType<WbsNodeAddedOrRemovedDetails>(Revision(Edited.Value, SyntheticEventKind.WbsNodeAddedOrRemovedKind));
		Assert.Equal(("Extras", true), (added.nodeName, added.isAdded));
	}

	[Fact]
	public void A_changed_lag_calendar_is_a_scheduling_option_revision()
	{
		var details = Assert.IsType<LagCalendarModeRevisedDetails>(Revision(Edited.Value, SyntheticEventKind.SchedulingOptionChangedKind));
		Assert.Equal((global::Drarotro.LagCalendarMode.Predecessor, global::Drarotro.LagCalendarMode.TwentyFourHour), ((global::Drarotro.LagCalendarMode)details.before, (global::Drarotro.LagCalendarMode)details.after));
	}
}
