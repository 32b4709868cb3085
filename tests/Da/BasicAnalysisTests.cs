using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Da;
using Da.Arrows;
using Da.Shared;
using Drarotro.Scheduling;
using Microsoft.FSharp.Core;
using UtilFs.Collections;
using Xunit;
using static Tests.Da.CustomizationTests;
using BA = global::Da.Core.BasicAnalysis;

namespace Tests.Da;

/// <summary>
/// The basic analysis (Da.Core) through its service, as the pipeline calls it, on the periods of
/// the DEMO updates (ArrowsCoreTests). Period 1 runs from update 1 (data date Mon 8 Jan 08:00,
/// finish Thu 1 Feb 16:00) to update 2's progress on update 1's network (Mon 15 Jan): A1020, 16 h
/// left, finished Wed 10 Jan 16:00, a day late; A1040 started the next morning and half ran;
/// A1050's duration grew from 40 h to 56 h. The half step schedules A1040 to Tue 16, A1050 Wed 17
/// to Thu 25, A1060 Fri 26 to Fri 2 Feb, A1070 (SS 16 h) Tue 30 Jan to Fri 2 Feb, A1080 after it
/// Mon 5 to Tue 6 Feb 16:00, the handover. Working days are 08:00-16:00, Monday to Friday.
/// </summary>
public class BasicAnalysisTests
{
	static readonly FSharpFunc<int, Unit> Ignore = FuncConvert.FromAction<int>(_ => { });

	static Simulation.SimulationParameters Parameters() =>
		new(Engine.BackwardPassTarget.ProjectFinish, 0, ActivityProgressMode.DecreasesOnlyCappedToWorkingTime, false, false);

	static Core.SimulatedDataset Simulate(ScheduleCaching.CustomizedDataset d) => Core.simulatedDatasetOf(CancellationToken.None,
		new ScheduleCaching.ScheduleInputsOutputsCache(d.unified.schedule, 2, 2, 2), Parameters(), d, Simulation.simulateDataset(CancellationToken.None, Ignore, Parameters(), d), TimeSpan.Zero);

	static readonly Lazy<Core.SimulatedDataset> Simulated = new(() => Simulate(Updates.Value.customized));

	static readonly Core.IBasicAnalyzer Analyzer = BA.getService();

	static Types.UnifiedSchedule<Calendars.ProcessedCalendar> Schedule => Simulated.Value.unified.schedule;

	static Core.PeriodVirtualScheduleInputsOutputs Period(int p) => Simulated.Value.virtualInputsAndOutputs[p];

	static Core.IBasicAnalysisPool Pool() => Analyzer.GetDataSetPool(Schedule.virtualNetwork.numActivities, Schedule.virtualNetwork.numRelationships);

	static int Act(string code) => CustomizationTests.Act(Simulated.Value.customized, code);

	static string Code(int actId) => BA.getVirtActLabel(Schedule, Period(0).halfStep.Network, actId);

	static Core.ProgressArrows Arrows(int p) => Analyzer.DetermineProgressArrows(Period(p).periodStart, Period(p).halfStep);

	static (string, Core.ProgressArrowType, int, int, int, Core.ProgressArrowFlags) Describe(Core.ActivityProgressArrow a) =>
		(Code(a.actId), a.arrowType, a.x1, a.x2, a.workingTimeOffset, a.Flags);

	static Core.BasicAnalysis Analyze(Core.IBasicAnalysisPool pool, Core.ProgressArrows arrows, Engine.BackwardPassTarget target = null, params Core.ArrowId[] excluded) =>
		Analyzer.Analyze(pool, 0, Schedule, target ?? Engine.BackwardPassTarget.ProjectFinish, Period(0).periodStart, Period(0).halfStep, arrows, new HashSet<Core.ArrowId>(excluded));

	/// <summary>Period 1's arrows with hand-made activity arrows added after them.</summary>
	static Core.ProgressArrows With(params (string code, Core.ProgressArrowType type, int x1, int x2, int offset)[] added)
	{
		var arrows = Arrows(0);
		var acts = arrows.activityArrows.rawArrayUnsafe.Concat(added.Select(a => new Core.ActivityProgressArrow(Act(a.code), a.type, a.x1, a.x2, a.offset, Core.ProgressArrowFlags.None))).ToArray();
		var lookup = acts.Select((a, i) => (a.actId, i)).GroupBy(a => a.actId).ToDictionary(g => g.Key, g => new Core.ActivityProgressArrows(g.First().i, g.Count()));
		return new Core.ProgressArrows(arrows.id, new TypedIndexArray<Core.ActivityProgressArrow>(acts), arrows.relationshipArrows,
			new Core.ProgressArrowsLookup(lookup, arrows.lookup.RelationshipLookup));
	}

	static readonly Core.ArrowId LateFinish = Core.ArrowId.NewActArrow(0), GrownDuration = Core.ArrowId.NewActArrow(1);

	[Fact]
	public void TheProgressArrowsNameTheLateFinishAndTheGrownDuration()
	{
		// A1020's 16 h from Mon 8 Jan would end Tue 9 16:00; it ended a day later. A1050 starts
		// Wed 17: 40 h would end Tue 23 16:00, 56 h end Thu 25. Period 2 ran as update 2 planned.
		Assert.Equal(new[] { ("A1020", Core.ProgressArrowType.RemDur, At(8, 16), At(9, 16), 480, Core.ProgressArrowFlags.None),
			("A1050", Core.ProgressArrowType.Dur, At(22, 16), At(24, 16), 960, Core.ProgressArrowFlags.None) }, Arrows(0).activityArrows.rawArrayUnsafe.Select(Describe));
		Assert.Empty(Arrows(0).relationshipArrows.rawArrayUnsafe);
		Assert.Empty(Arrows(1).activityArrows.rawArrayUnsafe);
	}

	[Fact]
	public void EachArrowOfAPeriodThatSlippedIsImpactfulOverTheDaysItAdds()
	{
		var pool = Pool();
		var analysis = Analyze(pool, Arrows(0));

		// Thu 1 Feb to Tue 6 Feb: three working days, one from A1020 and two from A1050.
		Assert.Equal((At(31, 16), At(36, 16), true), (analysis.originalTargetFinish, analysis.targetFinish, analysis.forwardSweep));
		Assert.Equal(new[] { (true, At(8, 16), At(9, 16)), (true, At(22, 16), At(24, 16)) },
			analysis.actArrowImpacts.rawArrayUnsafe.Select(i => (i.impactfulness.IsImpactful, i.interval.Start, i.interval.Finish)));
		Assert.Equal(new[] { 480, 960 }, analysis.scheduledActualVsRem.actArrows.rawArrayUnsafe.Select(a => a.impactIntervalWorkingMins));
	}

	[Fact]
	public void AnExcludedArrowsMoveLeavesTheSchedule()
	{
		var pool = Pool();
		var arrows = Arrows(0);
		var analysis = Analyze(pool, arrows);
		int finish(params Core.ArrowId[] excluded)
		{
			var outputs = pool.RentOutputs(2, 0);
			Analyzer.Schedule(Engine.BackwardPassTarget.ProjectFinish, Period(0).periodStart, Period(0).halfStep, arrows, new HashSet<Core.ArrowId>(excluded), analysis, outputs);
			return outputs.projectFinish;
		}

		// Without A1050's two days the handover is Fri 2 Feb, without A1020's day Mon 5 Feb.
		Assert.Equal(new[] { At(36, 16), At(32, 16), At(35, 16), At(31, 16) },
			new[] { finish(), finish(GrownDuration), finish(LateFinish), finish(LateFinish, GrownDuration) });
		var withoutGrowth = Analyze(pool, arrows, null, GrownDuration);
		Assert.Equal(At(32, 16), withoutGrowth.targetFinish);
		Assert.Equal(new[] { (true, false), (false, true) }, withoutGrowth.actArrowImpacts.rawArrayUnsafe.Select(i => (i.impactfulness.IsImpactful, i.wasExcluded)));
	}

	[Fact]
	public void TheDrivingPathRunsFromTheLateFinishThroughTheGrownActivityToTheHandover()
	{
		var analysis = Analyze(Pool(), Arrows(0));

		var path = Assert.Single(analysis.pathsForBackPaths);
		Assert.Equal(new[] { "A1020", "A1040", "A1050", "A1060", "Lag: A1060 ⮞ SS ⮞ A1070", "A1070", "A1080", "A1090" }, path.activities.ToArray().Select(Code));
		Assert.Equal((At(36, 16), false, false), (path.drivenTargetFinish, path.duplicateFirstAct, path.duplicateLastAct));
		Assert.Equal(new[] { LateFinish, GrownDuration }, path.arrows.ToArray());
	}

	[Fact]
	public void AnArrowIsConnectedToTheArrowsUpstreamOfIt()
	{
		var outputs = Analyze(Pool(), Arrows(0)).scheduledActualVsRem;
		int[] connected(Core.ArrowId arrow)
		{
			var (acts, rels) = (new HashSet<int>(), new HashSet<int>());
			Analyzer.FindConnectedProgressArrows(Period(0).periodStart, Period(0).halfStep, outputs, Arrows(0), arrow, acts, rels);
			return acts.Order().ToArray();
		}

		// A1020 finishes before A1040 starts, which precedes A1050; nothing precedes A1020 in the period.
		Assert.Equal(new[] { 0, 1 }, connected(GrownDuration));
		Assert.Equal(new[] { 0 }, connected(LateFinish));
	}

	[Fact]
	public void ThePeriodReportHasARowForThePathAndOneForEachOfItsActivities()
	{
		var pool = Pool();
		var report = Core.compilePeriodReport(pool, Schedule, 0, Analyze(pool, Arrows(0)));

		Assert.Equal(new[] { (false, 0) }.Concat(Enumerable.Range(0, 8).Select(r => (true, r))), report.ganttRowDirectory.rawMemoryUnsafe.ToArray().Select(r => (r.rowType.IsActivity, r.rowDetailIdx)));
		var rows = report.activityRowDetail.ToArray();
		Assert.Equal(new[] { "A1020", "A1040", "A1050", "A1060", "Lag: A1060 ⮞ SS ⮞ A1070", "A1070", "A1080", "A1090" }, rows.Select(r => Code(r.actId)));
		// Each row links to the rows before and after it; only the first and last end the path's run.
		Assert.Equal((-1, 2, 1, 3), (rows[0].predRow, rows[0].succRow, rows[1].predRow, rows[1].succRow));
		Assert.Equal(new[] { (true, true, false), (false, false, false), (true, false, true) },
			new[] { rows[0], rows[3], rows[7] }.Select(r => (r.uniqueness.IsBoundaryOfUniqueSegment, r.uniqueness.isStart, r.uniqueness.isFinish)));
		Assert.Equal(new[] { (0, 1), (1, 0), (1, 1) }, rows.Take(3).Select(r => (r.arrowOffset, r.numArrows)));
		Assert.Equal(new[] { (ArrowAlignment.Finish, At(8, 16), At(9, 16)), (ArrowAlignment.Finish, At(22, 16), At(24, 16)) },
			report.arrows.ToArray().Select(a => (a.alignment, a.start, a.finish)));
		Assert.Equal(3, report.lastActivityGanttRows.rawMemoryUnsafe.Span[Act("A1050")]);
		Assert.Equal(new Core.ArrowsAnalysisPeriodReportStats(1, 0, 2, 0, 0, 2, 0, 0), report.stats);

		// The last holder hands the rows, schedules and path buffers back.
		report.AddRef();
		report.Release();
		Assert.True(pool.HasOutstandingRents);
		report.Release();
		Assert.False(pool.HasOutstandingRents);
	}

	[Fact]
	public void ALeftArrowInAPeriodThatSlippedHasNoImpact()
	{
		// A1070 a day shorter: it ends Thu 1 Feb, and A1080, still held by A1060's FF lag to
		// Mon 5 16:00, hands over then: a day earlier, three days later than planned.
		var analysis = Analyze(Pool(), With(("A1070", Core.ProgressArrowType.Dur, At(32, 16), At(31, 16), -480)));

		Assert.Equal((At(35, 16), true), (analysis.targetFinish, analysis.forwardSweep));
		Assert.Equal(new[] { true, true, false }, analysis.actArrowImpacts.rawArrayUnsafe.Select(i => i.impactfulness.IsImpactful));
		Assert.True(analysis.actArrowImpacts[2].interval.IsEmpty);
	}

	[Fact]
	public void ADelaysImpactKeepsTheGainsOnItsWayAndLeavesOutTheOthers()
	{
		// A1040 a day shorter ends Mon 15 Jan; the handover comes Mon 5 Feb.
		var analysis = Analyze(Pool(), With(("A1040", Core.ProgressArrowType.Dur, At(15, 16), At(14, 16), -480)));

		Assert.Equal(At(35, 16), analysis.targetFinish);
		// The gain lies before A1050's two days: they are weighed with it, where the schedule has them.
		var grown = analysis.actArrowImpacts[1];
		Assert.Equal((true, At(21, 16), At(23, 16)), (grown.impactfulness.IsImpactful, grown.interval.Start, grown.interval.Finish));
		Assert.Equal((At(21, 16), At(23, 16)), (analysis.scheduledActualVsRem.actArrows[1].x1, analysis.scheduledActualVsRem.actArrows[1].x2));
		// It lies after A1020's day, which is weighed without it: the path's delays drive Tue 6 Feb.
		Assert.Equal(At(36, 16), Assert.Single(analysis.pathsForBackPaths).drivenTargetFinish);
	}

	[Fact]
	public void AStartAheadOfItsLogicGetsARelationshipArrowThatIsTheGainOfAPeriodThatGained()
	{
		// In update 2 A1050 started Fri 12 Jan, before A1040 finished, with its 40 h left: it ends
		// Fri 19, and the handover comes Wed 31 Jan, a day early.
		using var folder = new DaFolder();
		var loaded = UnifyTests.LoadEdited(folder, ("1405	1201	1320	901	0	TT_Task	TK_NotStart	A1050	Foundations	56	56			2024-01-17 08:00	2024-01-25 16:00",
			"1405	1201	1320	901	20	TT_Task	TK_Active	A1050	Foundations	40	40	2024-01-12 08:00		2024-01-15 08:00	2024-01-19 16:00"));
		var diffed = DelayCalculation.diffDataset(false, DelayCalculation.unifyDataset(CancellationToken.None, loaded));
		var d = Simulate(DelayCalculation.customizeDataset(CancellationToken.None, Ignore, DelayCalculation.analyzeStructureOfDataset(CancellationToken.None, Ignore, diffed)));
		var (start, half) = (d.virtualInputsAndOutputs[0].periodStart, d.virtualInputsAndOutputs[0].halfStep);
		var network = d.unified.schedule.network;
		var arrows = Analyzer.DetermineProgressArrows(start, half);

		// A1040 was to finish Tue 16 Jan 16:00: A1050 ran three working days ahead of it, on the
		// relationship rather than on A1050's own start. A1050 took six days, a day more than 40 h.
		var rel = Assert.Single(arrows.relationshipArrows.rawArrayUnsafe);
		var vrel = d.unified.schedule.virtualNetwork.predRels[rel.relId];
		Assert.Equal(("A1040", "A1050", Core.ProgressArrowType.Start, At(15, 16), At(11, 8), -1440),
			(network.activityCodes[vrel.predActId], network.activityCodes[vrel.succActId], rel.arrowType, rel.x1, rel.x2, rel.workingTimeOffset));
		Assert.Equal(new[] { ("A1020", Core.ProgressArrowType.RemDur), ("A1050", Core.ProgressArrowType.Dur) },
			arrows.activityArrows.rawArrayUnsafe.Select(a => (network.activityCodes[a.actId], a.arrowType)));

		var pool = Analyzer.GetDataSetPool(d.unified.schedule.virtualNetwork.numActivities, d.unified.schedule.virtualNetwork.numRelationships);
		var analysis = Analyzer.Analyze(pool, 0, d.unified.schedule, Engine.BackwardPassTarget.ProjectFinish, start, half, arrows, new HashSet<Core.ArrowId>());
		Assert.Equal((At(31, 16), At(30, 16), false), (analysis.originalTargetFinish, analysis.targetFinish, analysis.forwardSweep));
		// Without the gain, and A1020's day before it, the handover would be Fri 2 Feb, after the
		// planned Thu 1 Feb: the gain is impactful; the delays are not weighed in a period that gained.
		Assert.True(analysis.relArrowImpacts[0].impactfulness.IsImpactful);
		Assert.All(analysis.actArrowImpacts.rawArrayUnsafe, i => Assert.True(i.impactfulness.IsNonImpactful));
		Assert.Equal(At(32, 16), Assert.Single(analysis.pathsForBackPaths).drivenTargetFinish);

		// Left out, the relationship holds A1050 to A1040's finish: it resumes Wed 17 Jan.
		var outputs = pool.RentOutputs(2, 1);
		Analyzer.Schedule(Engine.BackwardPassTarget.ProjectFinish, start, half, arrows, new HashSet<Core.ArrowId> { Core.ArrowId.NewRelArrow(0) }, analysis, outputs);
		var a1050 = network.activityCodeToId["A1050"];
		Assert.Equal((int.MaxValue, At(16, 8), At(23, 16), At(35, 16)), (outputs.actualStarts[a1050], outputs.remEarlyStarts[a1050], outputs.remEarlyFinishes[a1050], outputs.projectFinish));
	}

	[Fact]
	public void ALagOfNoughtInTheUpdateHandsOnItsPredecessorsDateAndDrawsNoArrow()
	{
		// Update 2 drops A1060->A1070's 16 h lag to nothing: in period 2 the lag activity has no
		// dates of its own, and A1070 starts with A1060, Fri 26 Jan, as update 2 planned.
		using var folder = new DaFolder();
		var loaded = UnifyTests.LoadEdited(folder, ("1508	1407	1406	1201	1201	PR_SS	16", "1508	1407	1406	1201	1201	PR_SS	0"));
		var diffed = DelayCalculation.diffDataset(false, DelayCalculation.unifyDataset(CancellationToken.None, loaded));
		var d = Simulate(DelayCalculation.customizeDataset(CancellationToken.None, Ignore, DelayCalculation.analyzeStructureOfDataset(CancellationToken.None, Ignore, diffed)));
		var (start, half) = (d.virtualInputsAndOutputs[1].periodStart, d.virtualInputsAndOutputs[1].halfStep);
		var arrows = Analyzer.DetermineProgressArrows(start, half);

		Assert.Empty(arrows.activityArrows.rawArrayUnsafe);
		var pool = Analyzer.GetDataSetPool(d.unified.schedule.virtualNetwork.numActivities, d.unified.schedule.virtualNetwork.numRelationships);
		var analysis = Analyzer.Analyze(pool, 1, d.unified.schedule, Engine.BackwardPassTarget.ProjectFinish, start, half, arrows, new HashSet<Core.ArrowId>());
		Assert.Equal((At(35, 16), At(35, 16)), (analysis.originalTargetFinish, analysis.targetFinish));
		Assert.Equal(At(25, 8), analysis.scheduledActualVsRem.remEarlyStarts[d.unified.schedule.network.activityCodeToId["A1070"]]);
	}

	[Fact]
	public void ADelayToAFinishThatDrivesNothingHasNoImpact()
	{
		// A1060 half a day longer ends Mon 5 Feb 12:00; its FF lag to A1080 then ends Tue 6
		// 12:00, before A1080's finish. A1060 drives through its start (SS to A1070) only.
		var analysis = Analyze(Pool(), With(("A1060", Core.ProgressArrowType.Dur, At(32, 16), At(35, 12), 240)));

		Assert.Equal(At(36, 16), analysis.targetFinish);
		Assert.Equal(new[] { true, true, false }, analysis.actArrowImpacts.rawArrayUnsafe.Select(i => i.impactfulness.IsImpactful));
	}

	[Fact]
	public void AnActivityTargetIsAnalyzedOnItsOwnFinish()
	{
		var target = Engine.BackwardPassTarget.NewActivity(Act("A1050"));
		var analysis = Analyze(Pool(), Arrows(0), target);

		// A1050 was to end Mon 22 Jan; both arrows drive its Thu 25 finish, and the path ends with it.
		Assert.Equal((At(21, 16), At(24, 16)), (analysis.originalTargetFinish, analysis.targetFinish));
		Assert.All(analysis.actArrowImpacts.rawArrayUnsafe, i => Assert.True(i.impactfulness.IsImpactful));
		Assert.Equal(new[] { "A1020", "A1040", "A1050" }, Assert.Single(analysis.pathsForBackPaths).activities.ToArray().Select(Code));
	}

	[Fact]
	public void APoolGenerationKeepsOrReturnsWhatWasRentedInIt()
	{
		var pool = Pool();
		var old = pool.RentOutputs(1, 1);
		using (var generation = pool.StartNewGeneration())
		{
			pool.RentActIdArray(4);
		}
		// Disposed uncommitted: the generation's rent went back, the older one stays out.
		Assert.True(pool.HasOutstandingRents);
		pool.ReturnOutputs(old);
		Assert.False(pool.HasOutstandingRents);
		Assert.Throws<InvalidOperationException>(() => pool.ReturnOutputs(old));
		pool.TryReturnOutputs(old);

		// Rented again, the returned outputs come back; clearing the old generation returns them.
		Assert.Same(old, pool.RentOutputs(1, 1));
		using (var generation = pool.StartNewGeneration())
		{
			var kept = pool.RentArrowIdArray(2);
			generation.Commit(Core.BasicAnalysisPoolGenerationCommitMode.ClearOldGen);
			pool.TryReturnOutputs(old);
			Assert.True(pool.HasOutstandingRents);
			pool.ReturnArrowIdArray(kept);
		}
		Assert.False(pool.HasOutstandingRents);
	}
}
