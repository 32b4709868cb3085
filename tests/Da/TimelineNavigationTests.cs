/*
 * Checks how the program keeps a timeline selection meaningful. Remap carries a selected node and
 * its visited instant from the window's dataset into a freshly partitioned one. The
 * current-instant handlers turn a set or moved instant into a SelectTimelineNode message that
 * names the progress interval there. Each test opens its own ShellScreensTests.Window, disposes it
 * at the end and reads its dataset, timeline state and model directly.
 */
using System.Linq;
using System.Threading;
using Da;
using Da.Shared;
using Microsoft.FSharp.Core;
using Xunit;
using Ctl = global::Controls;
using Tags = Da.TimelineNodeType.Tags;

namespace Tests.Da;

/// <summary>
/// The timeline's navigation on the DEMO updates' analysis (weekly, see TimelineTests): the
/// selected node found again in a timeline built anew, and the current instant set or moved.
/// </summary>
public class TimelineNavigationTests
{
	/// <summary>
	/// Wraps the node and instant as a ValueSome pointer on the window's current timeline and asks
	/// remapSelectedNode to locate it in next; the result's Value is the pointer into next.
	/// </summary>
	static TimelineNodePtr Remap(ShellScreensTests.Window window, global::Da.Arrows.Core.PartitionedDataset next, TimelineNode node, int instant) =>
		Program.remapSelectedNode(window.Dataset, next, FSharpValueOption<TimelineNodePtr>.NewValueSome(new TimelineNodePtr(window.Dataset.partitioned.timeline, node.Id, instant)), null).Value;

	[Fact]
	public void TheSelectedRevisionAndIntervalAreFoundInANewTimeline()
	{
		using var window = new ShellScreensTests.Window();
		var weekly = window.Dataset.partitioned.timeline;
		var revision = weekly.nodesById.Values.First(n => n.NodeType.Tag == Tags.ScheduleRevision && TimelineModule.getPeriodId(n) == 0);
		// The Daily scheme partitions the same simulation differently, so the revision is expected
		// under another id and must be matched by its content.
		var daily = DelayCalculation.partitionDataset(CancellationToken.None, new Ctl.SuperListBoxController(), TimelinePartitionScheme.Daily, window.Dataset.partitioned.simulated);
		var found = Remap(window, daily, revision, TimelineModule.getStartInstant(revision)).Node;
		Assert.NotEqual(revision.Id, found.Id);
		// Same requires the very node object held by the new timeline, not an equal one.
		Assert.Same(daily.timeline.nodesById[found.Id], found);
		Assert.Equal(((TimelineNodeType.ScheduleRevision)revision.NodeType).item.description.shortText.Select(f => f.text),
			((TimelineNodeType.ScheduleRevision)found.NodeType).item.description.shortText.Select(f => f.text));

		var interval = weekly.timelineEventNodesByPeriod[1].progressIntervals[0];
		// A second Weekly partition of the same simulation has the same layout, so the interval is
		// expected at the same period and index, with its visited instant 60 minutes in carried
		// over unchanged.
		var again = DelayCalculation.partitionDataset(CancellationToken.None, new Ctl.SuperListBoxController(), TimelinePartitionScheme.Weekly, window.Dataset.partitioned.simulated);
		var ptr = Remap(window, again, interval, TimelineModule.getStartInstant(interval) + 60);
		Assert.Equal((again.timeline.timelineEventNodesByPeriod[1].progressIntervals[0], TimelineModule.getStartInstant(interval) + 60), (ptr.Node, ptr.VisitedInstant));
	}

	[Fact]
	public void SettingOrMovingTheCurrentInstantSelectsTheNodeThere()
	{
		using var window = new ShellScreensTests.Window();
		var interval = window.Dataset.partitioned.timeline.timelineEventNodesByPeriod[0].progressIntervals[1];
		var inside = TimelineModule.getStartInstant(interval) + 60;
		// The message's payload is a tuple whose first item holds the instant and whose third
		// holds the node id.
		var set = Assert.IsType<Program.Msg.SelectTimelineNode>(Program.ckc(new SetCurrentInstantParameter(inside, false), window.Dataset, null)).item.Value;
		Assert.Equal((inside, interval.Id), (set.Item1.Value, set.Item3));

		var rendered = global::Drarotro.Scheduling.Calendars.dateTimeToMinForPotentialNegative(window.Dataset.schedule.baseDate, window.Dataset.timelineState.renderedInstant);
		// A one-day move adds 24 * 60 = 1440 minutes to the rendered instant, which is converted
		// to minutes from the base date; the node there must be a progress interval holding that
		// instant, endpoints included.
		var moved = Assert.IsType<Program.Msg.SelectTimelineNode>(Program.ckd(new MoveCurrentInstantParameter(MoveCurrentInstantUnit.Day, false, false), window.model, window.Dataset, null)).item.Value;
		var node = window.Dataset.partitioned.timeline.nodesById[moved.Item3];
		Assert.Equal(rendered + 24 * 60, moved.Item1.Value);
		Assert.Equal(Tags.ProgressInterval, node.NodeType.Tag);
		Assert.True(TimelineModule.containsInstantInclusive(rendered + 24 * 60, node));
	}
}
