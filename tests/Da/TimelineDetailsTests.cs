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
	static readonly Lazy<Result> Analysis = new(() =>
	{
		using var folder = new DaFolder();
		return Assert.IsType<Types.Cancellable<Result>.Complete>(DelayCalculation.initialPipeline(CancellationToken.None, new Progress<DelayCalculation.CalculationProgress>(),
			folder.Context(), global::Da.Core.BasicAnalysis.getService(), SimulationTests.Parameters(), FSharpValueOption<string>.ValueNone, new global::Controls.SuperListBoxController(),
			TimelinePartitionScheme.Weekly, FSharpValueOption<global::Da.Arrows.View.ArrowsAnalysisViewState>.ValueNone, Updates.Value.loaded)).Item;
	});

	static readonly DateTime Jan1 = new(2024, 1, 1);

	static ITimelineNodeDetails Details(TimelineNode node)
	{
		var (partitioned, cache) = (Analysis.Value.Item1, Analysis.Value.Item2);
		var ptr = new TimelineNodePtr(partitioned.timeline, node.Id, TimelineModule.getStartInstant(node));
		var views = Annotations.createScheduleElementViews(partitioned.unified.frd, partitioned.customized.snapshots, Jan1.AddDays(60));
		using var inputsOutputs = cache.getInputsAndOutputs(partitioned.customized, TimelineModule.convertToSimPtr(partitioned.simulated.simulations, TimelineModule.convertToEventPtr(ptr)));
		return TimelineDetails.getForNode(cache, views, partitioned, inputsOutputs, Guid.NewGuid(), null, ptr);
	}

	static TimelineNode Event(int idx) => Analysis.Value.Item1.timeline.timelineEventNodesByPeriod[0].Events.rawArrayUnsafe[idx];

	static string Code(object row) => ((TimelineDetails.NetworkRevisionDetailActivityDataContext)row).activityView.code;

	[Fact]
	public void A_periods_details_are_its_data_dates_and_how_it_moved_the_target_finish()
	{
		var details = Assert.IsType<TimelinePeriodDetails>(Details(Analysis.Value.Item1.timeline.periodRoots[0]));
		Assert.Equal((1, Jan1.AddDays(7).AddHours(8), Jan1.AddDays(14).AddHours(8), 5.0, 0.0, 5.0, 1),
			(details.periodNumber, details.dataDate, details.nextDataDate, details.moves.pushedDays, details.moves.pulledDays, details.moves.netDays, details.revisionCount));
	}

	[Fact]
	public void A_progress_events_details_are_the_activities_started_and_finished_there()
	{
		var details = Assert.IsType<ProgressActualsEventDetails>(Details(Event(1)));
		Assert.Equal((1, Jan1.AddDays(9).AddHours(16), "", "A1020", 0.0), (details.periodNumber, details.instant, string.Join(",", details.startedActivities.Select(Code)),
			string.Join(",", details.finishedActivities.Select(Code)), details.moves.netDays));
	}

	[Fact]
	public void The_schedule_revisions_details_are_its_periods_and_the_revisions_count()
	{
		var details = Assert.IsType<ScheduleRevisedEventDetails>(Details(Event(4)));
		Assert.Equal((1, 2, Jan1.AddDays(7).AddHours(8), Jan1.AddDays(14).AddHours(8), 5.0, 0.0, 1, "Schedule Revised (1)"),
			(details.periodNumber, details.nextPeriodNumber, details.dataDate, details.nextDataDate, details.progressDays, details.revisionDays, details.revisionCount, details.reason));
		Assert.Equal(details.prevTargetFinish.AddDays(5), details.currTargetFinish);
	}
}
