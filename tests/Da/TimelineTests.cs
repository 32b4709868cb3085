using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Da;
using Da.Shared;
using UtilFs.Collections;
using Xunit;
using static Tests.Da.CustomizationTests;
using Tags = Da.TimelineNodeType.Tags;

namespace Tests.Da;

/// <summary>
/// The timeline of the DEMO updates' simulation (see SimulationTests): data dates Mon 8, 15 and
/// 22 January 08:00. In period 1 the handover slips a day while A1020 waits for its finish, Wed
/// 10 Jan 16:00; A1040 starts Thu 11 Jan 08:00; A1050's remaining duration grows from 40 to 56
/// h; A1070->A1080 goes. In period 2 A1040 finishes Tue 16 Jan 16:00, A1050 starts Wed 17 Jan
/// 08:00, and A1070 gives way to A1100. Weeks begin on Sunday (Sun 14 Jan is day 13).
/// </summary>
public class TimelineTests
{
	static readonly TimelinePartitionScheme[] Schemes = { TimelinePartitionScheme.Compressed, TimelinePartitionScheme.Daily, TimelinePartitionScheme.Weekly };

	static (Timeline timeline, TimelineAggregation.TimelineIntervalsAndInstants axis, TypedIndexArray<ReadOnlyMemory<CalendarWorkingInterval>> working) Build(
		TimelinePartitionScheme scheme, (ScheduleCaching.CustomizedDataset d, Simulation.DiffSimulation[] sims) simulated = default)
	{
		var (d, sims) = simulated.d == null ? SimulationTests.Simulated.Value : simulated;
		return TimelineModule.buildTimeline(CancellationToken.None, scheme, new TypedIndexArray<Simulation.DiffSimulation>(sims), d);
	}

	static (int, int) Span(TimelineNode node) => (TimelineModule.getStartInstant(node), TimelineModule.getFinishInstant(node));

	static (int, int)[] Intervals(Timeline timeline, int period) => timeline.timelineEventNodesByPeriod[period].progressIntervals.Select(Span).ToArray();

	static string Text(TextFragment[] fragments) => string.Concat(fragments.Select(f => f.text));

	static string Code(int activity) => SimulationTests.Simulated.Value.d.unified.schedule.network.activityCodes[activity];

	static TargetFinishStats Stats(TimelineNode node) => node.NodeType switch
	{
		TimelineNodeType.TimelinePeriod x => x.item.stats,
		TimelineNodeType.EngineEvent x => x.item.stats,
		TimelineNodeType.ProgressActualsEvent x => x.item.stats,
		TimelineNodeType.DurationAdjustmentsEvent x => x.item.stats,
		TimelineNodeType.ScheduleRevisedEvent x => x.item.stats,
		_ => throw new ArgumentException(node.NodeType.GetType().Name)
	};

	static (int, int, int, int, int) Moves(TargetFinishStats s) => (s.pushed, s.revisionPushed, s.pulled, s.revisionPulled, s.net);

	static T Item<T>(TimelineNode node) where T : TimelineNodeType => Assert.IsType<T>(node.NodeType);

	[Fact]
	public void EachUpdateIntervalIsAPeriodFromItsDataDateToTheNext()
	{
		var (timeline, axis, working) = Build(TimelinePartitionScheme.Daily);
		var roots = timeline.periodRoots.rawArrayUnsafe;

		Assert.Equal(new[] { (At(7, 8), At(14, 8)), (At(14, 8), At(21, 8)) }, roots.Select(Span));
		Assert.Equal(new[] { At(7, 8), At(14, 8), At(21, 8) }, axis.instants);
		Assert.All(roots, root =>
		{
			// The data date, the intervals end to end, the next data date.
			var spans = root.Children.Select(Span).ToArray();
			Assert.Equal(new[] { Tags.TimelineInstant, Tags.TimelineInstant }, new[] { root.Children[0], root.Children[^1] }.Select(n => n.NodeType.Tag));
			Assert.All(root.Children.Skip(1).SkipLast(1), n => Assert.Equal(Tags.ProgressInterval, n.NodeType.Tag));
			Assert.Equal((Span(root).Item1, Span(root).Item1, Span(root).Item2, Span(root).Item2), (spans[0].Item1, spans[1].Item1, spans[^2].Item2, spans[^1].Item2));
			Assert.All(spans.Skip(1).SkipLast(1).Zip(spans.Skip(2).SkipLast(1)), p => Assert.Equal(p.First.Item2, p.Second.Item1));
		});
		// The handover moves from Thu 1 Feb to Tue 6 Feb 16:00: a day by A1020's late finish,
		// four (two working days) by A1050's grown duration; nothing in period 2.
		Assert.Equal((7200, 0, 0, 0, 7200), Moves(Stats(roots[0])));
		Assert.Equal(0, Stats(roots[1]).net);
		// Each period's working time on the project's calendar: its five weekdays, 08:00 to 16:00.
		Assert.Equal(Enumerable.Range(7, 5).Select(day => (At(day, 8), At(day, 16))), working[0].ToArray().Select(w => (w.start, w.finish)));
		Assert.Equal(Enumerable.Range(14, 5).Select(day => (At(day, 8), At(day, 16))), working[1].ToArray().Select(w => (w.start, w.finish)));
	}

	[Fact]
	public void TheListBoxShowsEveryNodeInTreeOrder()
	{
		var timeline = Build(TimelinePartitionScheme.Weekly).timeline;
		var listBox = new global::Controls.SuperListBoxController();
		TimelineModule.addToListBox(listBox, timeline);

		var ids = new System.Collections.Generic.List<int>();
		listBox.CollectOrderedIds(ids);
		System.Collections.Generic.IEnumerable<int> treeOrder(TimelineNode node) => node.Children.SelectMany(treeOrder).Prepend(node.Id);
		Assert.Equal(timeline.periodRoots.rawArrayUnsafe.SelectMany(treeOrder), ids);
		Assert.Equal(timeline.nodesById.Count, ids.Count);
	}

	[Fact]
	public void TheSchemeCutsAPeriodAtEachMidnightAtEachSundayMidnightOrWhereSomethingHappens()
	{
		// Daily: Mon from 08:00, six whole days, Mon until 08:00.
		Assert.Equal(new[] { (At(7, 8), At(8, 0)) }.Concat(Enumerable.Range(8, 6).Select(day => (At(day, 0), At(day + 1, 0)))).Append((At(14, 0), At(14, 8))),
			Intervals(Build(TimelinePartitionScheme.Daily).timeline, 0));
		// Weekly: to Sun 14 Jan 00:00, then to the next data date.
		Assert.Equal(new[] { (At(7, 8), At(13, 0)), (At(13, 0), At(14, 8)) }, Intervals(Build(TimelinePartitionScheme.Weekly).timeline, 0));
		// Compressed: where the handover starts and stops slipping (Wed 00:00, A1020's finish at
		// 16:00) and where A1040 starts; in period 2 where A1040 finishes and A1050 starts.
		var (compressed, axis, _) = Build(TimelinePartitionScheme.Compressed);
		Assert.Equal(new[] { (At(7, 8), At(9, 0)), (At(9, 0), At(9, 16)), (At(9, 16), At(10, 8)), (At(10, 8), At(14, 8)) }, Intervals(compressed, 0));
		Assert.Equal(new[] { (At(14, 8), At(15, 16)), (At(15, 16), At(16, 8)), (At(16, 8), At(21, 8)) }, Intervals(compressed, 1));
		Assert.Equal(Intervals(compressed, 0).Concat(Intervals(compressed, 1)), axis.intervals.Select(i => (i.Start_Minute, i.Finish_Minute)));
	}

	[Theory]
	[InlineData(0)]
	[InlineData(1)]
	[InlineData(2)]
	public void APeriodsEventNodesFollowItsSimulationInTimeOrderUnderTheIntervalsTheyClose(int scheme)
	{
		var timeline = Build(Schemes[scheme]).timeline;
		(int, int, int, int)[] summary(int period) => timeline.timelineEventNodesByPeriod[period].Events.rawArrayUnsafe.Select(n => (n.NodeType.Tag, Span(n).Item1, Span(n).Item2, Stats(n).net)).ToArray();

		// The slip while A1020 waits, its finish, A1040's start; at the next data date A1050's
		// grown duration and the revision.
		Assert.Equal(new[] { (Tags.EngineEvent, At(9, 0), At(9, 16), 1440), (Tags.ProgressActualsEvent, At(9, 16), At(9, 16), 0), (Tags.ProgressActualsEvent, At(10, 8), At(10, 8), 0),
			(Tags.DurationAdjustmentsEvent, At(14, 8), At(14, 8), 5760), (Tags.ScheduleRevisedEvent, At(14, 8), At(14, 8), 0) }, summary(0));
		Assert.Equal(new[] { (Tags.ProgressActualsEvent, At(15, 16), At(15, 16), 0), (Tags.ProgressActualsEvent, At(16, 8), At(16, 8), 0), (Tags.ScheduleRevisedEvent, At(21, 8), At(21, 8), 0) },
			summary(1));

		var events = timeline.timelineEventNodesByPeriod[0].Events.rawArrayUnsafe;
		var (finished, started) = (Item<TimelineNodeType.ProgressActualsEvent>(events[1]).item, Item<TimelineNodeType.ProgressActualsEvent>(events[2]).item);
		string codes(int[] activities) => string.Join(",", activities.Select(Code));
		Assert.Equal(("", "A1020", "A1040", ""), (codes(finished.startedActivities), codes(finished.finishedActivities), codes(started.startedActivities), codes(started.finishedActivities)));
		var adjustments = Item<TimelineNodeType.DurationAdjustmentsEvent>(events[3]);
		Assert.Equal(3, adjustments.item.timelineEventIdx);
		Assert.Equal(new[] { ("A1050", 2400, 3360) }, events[3].Children.Select(n => Item<TimelineNodeType.DurationAdjustment>(n).item).Select(a => (a.code, a.durationBefore, a.newRemainingDuration)));

		// The engine event lies in its interval; progress at an instant in the interval the
		// instant closes; the period's end events under the next data date.
		foreach (var node in events.Take(3))
		{
			var parent = node.Parent.Value;
			Assert.Equal(Tags.ProgressInterval, parent.NodeType.Tag);
			Assert.True(Span(parent).Item1 < Span(node).Item2 && Span(node).Item2 <= Span(parent).Item2);
			Assert.True(Span(parent).Item1 <= Span(node).Item1);
		}
		Assert.All(events.Skip(3), node => Assert.Equal((Tags.TimelineInstant, At(14, 8)), (node.Parent.Value.NodeType.Tag, Span(node.Parent.Value).Item1)));
	}

	[Fact]
	public void AnEngineEventsMoveSplitsOverPartitionsByTheirShareOfItsSpan()
	{
		var s = SimulationTests.Simulated.Value.sims[0];
		int share(int from, int to) => TimelineModule.computeTargetFinishStats(s, s.initialTargetFinish, new SimulationEventPartition(from, to, 2, 2)).net;

		// The handover slips 1440 minutes over the 960 from Wed 10 Jan 00:00 to 16:00: 7 minutes
		// hold 10.5, truncated, and the rest exactly what is left.
		Assert.Equal((10, 1430, 1440), (share(At(9, 0), At(9, 0) + 7), share(At(9, 0) + 7, At(9, 16)), share(At(8, 0), At(10, 0))));
		// Events of the period's end are no progress.
		Assert.Throws<Exception>(() => TimelineModule.computeTargetFinishStats(s, 0, new SimulationEventPartition(At(14, 8), At(14, 8), 5, 5)));
	}

	[Theory]
	[InlineData(1, new[] { "Mon, 8-Jan 8:00 through end of day", "Tue, 9-Jan through end of day", "Wed, 10-Jan through end of day", "Thu, 11-Jan through end of day",
		"Fri, 12-Jan through end of day", "Sat, 13-Jan \u2006through end of week", "Sun, 14-Jan through end of day", "Mon, 15-Jan until 8:00" })]
	[InlineData(2, new[] { "Mon, 8-Jan 8:00 \u2006through end of week", "Sun, 14-Jan until Mon, 15-Jan 8:00" })]
	[InlineData(0, new[] { "Mon, 8-Jan 8:00 through Tue, 9-Jan", "Wed, 10-Jan until 16:00", "Wed, 10-Jan 16:00 until Thu, 11-Jan 8:00", "Thu, 11-Jan 8:00 until Mon, 15-Jan 8:00" })]
	public void AnIntervalReadsItsSpanOnTheDayAndWeekGrid(int scheme, string[] texts)
	{
		var culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		try
		{
			var intervals = Build(Schemes[scheme]).timeline.timelineEventNodesByPeriod[0].progressIntervals.Select(n => Item<TimelineNodeType.ProgressInterval>(n).item).ToArray();
			Assert.Equal(texts, intervals.Select(i => Text(i.description.longText)));
			// A span to the midnight closing its start's day lies in one day; a whole day, or a
			// day to the week's end, lies on the grid; a span from a midnight runs over days.
			var types = intervals.Select(i => i.durationType).ToArray();
			if (scheme == 1)
			{
				Assert.Equal(new[] { TimelineEventDurationType.Regular, TimelineEventDurationType.IrregularIrregular, TimelineEventDurationType.IrregularRegular,
					TimelineEventDurationType.Regular }, new[] { types[0], types[1], types[5], types[7] });
			}
			if (scheme == 2)
			{
				// The short text leaves the week's end out.
				Assert.Equal("Mon, 8-Jan 8:00", Text(intervals[0].description.shortText));
				Assert.Equal(TimelineEventDurationType.IrregularRegular, types[1]);
			}
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void TheRevisionsComeByKindWithTheirActivitysFloatBeforeAndAfter()
	{
		var timeline = Build(TimelinePartitionScheme.Compressed).timeline;
		TimelineNode[] revisions(int period) => timeline.timelineEventNodesByPeriod[period].Events.rawArrayUnsafe[^1].Children.First().Children.ToArray();
		bxc<int, int, StructureChangedEvent> change(TimelineNode node) =>
			Assert.IsType<AnnotatedSyntheticEvent.AnnotatedStructureChanged>(Item<TimelineNodeType.ScheduleRevision>(node).item.@event).item;

		Assert.Same(SyntheticEventKind.StructureChangedKind, Item<TimelineNodeType.ScheduleRevisionGroup>(revisions(0)[0].Parent.Value).item.kind);
		// A1070->A1080 goes; A1080 drives the handover before and after.
		var removed = change(Assert.Single(revisions(0)));
		Assert.Equal((false, 0, 0), (removed.@event.batch.isAddition, removed.beforeFloat, removed.afterFloat));
		// Update 3 drops A1070 and adds A1100: neither has a float where it is not.
		var (dropped, added) = (change(revisions(1)[0]), change(revisions(1)[1]));
		Assert.Equal((false, int.MaxValue, true, int.MaxValue), (dropped.@event.batch.isAddition, dropped.afterFloat, added.@event.batch.isAddition, added.beforeFloat));
	}

	[Fact]
	public void TheRevisionsMovesOfTheTargetFinishStandApartFromTheProgresss()
	{
		// Update 2 gives the handover a Mandatory Finish on Fri 9 Feb 16:00, which update 3 drops.
		var simulated = SimulationTests.SimulateEdited(SimulationTests.Parameters(),
			("early_end_date\n", "early_end_date\tcstr_type\tcstr_date\n"),
			("Handover\t0\t0\t\t\t2024-02-05 16:00\t2024-02-05 16:00", "Handover\t0\t0\t\t\t2024-02-05 16:00\t2024-02-05 16:00\tCS_MANDFIN\t2024-02-09 16:00"));
		var timeline = Build(TimelinePartitionScheme.Compressed, simulated).timeline;
		TimelineNode revised(int period) => timeline.timelineEventNodesByPeriod[period].Events.rawArrayUnsafe[^1];

		Assert.Equal((0, 4320, 0, 0, 4320), Moves(Stats(revised(0))));
		Assert.Equal((7200, 4320, 0, 0, 11520), Moves(Stats(timeline.periodRoots[0])));
		Assert.Equal((0, 0, 0, 5760, -5760), Moves(Stats(revised(1))));
		Assert.Equal(new[] { SyntheticEventKind.StructureChangedKind, SyntheticEventKind.ConstraintChangedKind, SyntheticEventKind.ForecastDurationChangedKind },
			revised(0).Children.Select(g => Item<TimelineNodeType.ScheduleRevisionGroup>(g).item.kind));
	}

	[Fact]
	public void AnActualBeforeTheScheduleHadItPullsTheTargetFinishAtItsInstant()
	{
		// Update 2 has A1040 start Tue 9 Jan 08:00, a day early.
		var simulated = SimulationTests.SimulateEdited(SimulationTests.Parameters(), ("A1040\tExcavation\t16\t32\t2024-01-11 08:00", "A1040\tExcavation\t16\t32\t2024-01-09 08:00"));
		var early = Build(TimelinePartitionScheme.Daily, simulated).timeline.timelineEventNodesByPeriod[0].Events.rawArrayUnsafe
			.Single(n => n.NodeType.Tag == Tags.ProgressActualsEvent && Span(n).Item1 == At(8, 8));
		var props = Item<TimelineNodeType.ProgressActualsEvent>(early).item;

		Assert.Equal(("A1040", 2, 2), (simulated.d.unified.schedule.network.activityCodes[Assert.Single(props.startedActivities)], props.partition.Event_idx_start, props.partition.Event_idx_end));
		Assert.Equal((0, 0, 1440, 0, -1440), Moves(props.stats));
		Assert.Equal((At(8, 0), At(9, 0)), Span(early.Parent.Value));
	}

	[Fact]
	public void IrregularActualsHangUnderTheDataDateTheyLieBeforeOrAfter()
	{
		// Update 2 moves A1010's finish (Wed 3 Jan) to Thu 4 Jan, and A1030's (Fri 5 Jan) to
		// Tue 16 Jan, after the period.
		var timeline = Build(TimelinePartitionScheme.Weekly, SimulationTests.SimulateEdited(SimulationTests.Parameters(irregular: true), SimulationTests.IrregularFinishes)).timeline;
		var (start, finish) = (timeline.periodRoots[0].Children[0], timeline.periodRoots[0].Children[^1]);
		(Simulation.IrregularActualsPhase, string, string, string) actuals(TimelineNode instant)
		{
			var node = instant.Children[0];
			var group = Assert.Single(node.Children);
			return (Item<TimelineNodeType.ImproperProgressActualsEvent>(node).item.phase, Text(Item<TimelineNodeType.ImproperProgressActualsEvent>(node).item.description.shortText),
				Text(Item<TimelineNodeType.ImproperProgressActualsGroup>(group).item.description.shortText),
				string.Join("; ", group.Children.Select(n => Item<TimelineNodeType.ImproperProgressActual>(n).item).Select(a => $"{a.isStart} {a.code} {a.newDate} {a.origDate}")));
		}

		// Before the period A1010's finish moves a day and A1030's is cleared; after it A1030's
		// is set.
		Assert.Equal((Simulation.IrregularActualsPhase.PastActuals, "Past Actual Date Adjustments (2)", "Actual Finishes (2)",
			$"False A1010 {At(3, 16)} {At(2, 16)}; False A1030 {int.MaxValue} {At(4, 16)}"), actuals(start));
		Assert.Equal((Simulation.IrregularActualsPhase.FutureActuals, "Future Actual Date Adjustments (1)", "Actual Finishes (1)",
			$"False A1030 {At(15, 16)} {At(4, 16)}"), actuals(finish));
		Assert.Equal(0, Item<TimelineNodeType.ImproperProgressActualsEvent>(start.Children[0]).item.timelineEventIdx);
	}

	[Fact]
	public void TheProgressIntervalsAtAnInstantAreThoseHoldingIt()
	{
		var timeline = Build(TimelinePartitionScheme.Weekly).timeline;
		var (p1, p2) = (timeline.timelineEventNodesByPeriod[0].progressIntervals, timeline.timelineEventNodesByPeriod[1].progressIntervals);
		var sunday = TimelineModule.getFinishInstant(p1[0]);
		Assert.Equal(new[] { p1[0] }, TimelineModule.getProgressIntervalNodesIntersectingInstant(sunday - 60, timeline));
		Assert.Equal(new[] { p1[0], p1[1] }, TimelineModule.getProgressIntervalNodesIntersectingInstant(sunday, timeline));
		Assert.Equal(new[] { p1[1], p2[0] }, TimelineModule.getProgressIntervalNodesIntersectingInstant(TimelineModule.getFinishInstant(p1[1]), timeline));
	}
}
