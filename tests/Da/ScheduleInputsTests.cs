using System;
using System.Linq;
using Da;
using Drarotro.Scheduling;
using Xunit;
using static Tests.Da.CustomizationTests;

namespace Tests.Da;

/// <summary>
/// The engine inputs of the DEMO updates' snapshots and the WBS roll-up of a calculation. The
/// calendar is Mon-Fri 08:00-16:00; see CustomizationTests for instants.
/// </summary>
public class ScheduleInputsTests
{
	static readonly ScheduleCaching.ScheduleInputsOutputsCache Cache = new(Updates.Value.customized.unified.schedule, 1, 1, 1);

	static ScheduleCalculationOutputs Calculate(ScheduleInputs<Types.UnifiedCalendarVersion> inputs)
	{
		var outputs = Engine.createScheduleOutputs(inputs.activities.rawArrayUnsafe.Length, inputs.lags.rawArrayUnsafe.Length);
		Engine.forwardPass(inputs, outputs.buffers, outputs.forwardPass, false);
		Engine.backwardPass(Engine.BackwardPassTarget.ProjectFinish, inputs, outputs.buffers, Engine.Impulse.Default, Engine.ImpulseDataModule.empty, outputs.forwardPass, outputs.backwardPass);
		return outputs;
	}

	[Theory]
	[InlineData(0)]
	[InlineData(1)]
	[InlineData(2)]
	public void TheForwardPassOnASnapshotsInputsGivesTheEarlyDatesP6Exported(int snapshot)
	{
		var (loaded, d) = Updates.Value;
		var inputs = Cache.createScheduleInputs(d, snapshot);
		var outputs = Calculate(inputs);

		var baseDate = loaded.baseDate;
		int minutes(DateTime date) => (int)(date - baseDate).TotalMinutes;
		var unfinished = loaded.schedules[snapshot].Activities.rawArrayUnsafe.Where(a => a.ActualFinish.IsNone).ToArray();
		Assert.NotEmpty(unfinished);
		Assert.All(unfinished, a => Assert.Equal((a.Code, minutes(a.EarlyStart.Value), minutes(a.EarlyFinish.Value)),
			(a.Code, outputs.forwardPass.actRemEarlyStarts[Act(d, a.Code)], outputs.forwardPass.actRemEarlyFinishes[Act(d, a.Code)])));
	}

	[Fact]
	public void WhatASnapshotLacksIsInItsSlotButDoesNotExist()
	{
		var d = Updates.Value.customized;
		var inputs = Cache.createScheduleInputs(d, 0);
		var network = d.unified.schedule.network;
		bool exists(int act) => (inputs.activities[act].exists_activityConstraint & int.MinValue) != 0;
		int rel(string pred, string succ) => network.unifiedRels.rawArrayUnsafe.Single(r => r.predActId == Act(d, pred) && r.succActId == Act(d, succ)).id;

		Assert.Equal(network.numActivities, inputs.activities.rawArrayUnsafe.Length);
		Assert.False(exists(Act(d, "A1100")));
		Assert.True(exists(Act(d, "A1070")));
		// A1080's predecessor run: A1070 (FS) and A1060 (FF, 8 h lag), then A1100, which is not
		// in update 1; the run's last entry carries the final bit.
		var run = global::Drarotro.Helpers.getActivityPredecessorRelationships(inputs, inputs.activities[Act(d, "A1080")]).ToArray();
		Assert.Equal(new[] { rel("A1060", "A1080"), rel("A1070", "A1080"), rel("A1100", "A1080") }.Order(), run.Select(r => r.id).Order());
		Assert.Equal(new[] { true }, run.Where(r => r.id == rel("A1100", "A1080")).Select(r => r.isDissolved));
		Assert.Equal(new[] { false, false }, run.Where(r => r.id != rel("A1100", "A1080")).Select(r => r.isDissolved));
		Assert.Equal(480, inputs.lags[rel("A1060", "A1080")]);
		Assert.True(run.Single(r => r.id == rel("A1060", "A1080")).hasLag);
		Assert.True(run[^1].isFinal);
		// In update 3 the removed A1070 no longer exists, its successor link neither.
		var third = Cache.createScheduleInputs(d, 2);
		Assert.Equal(0, third.activities[Act(d, "A1070")].exists_activityConstraint & int.MinValue);
		Assert.True(third.successorRelationships.Single(r => r.id == rel("A1070", "A1090")).isDissolved);
	}

	[Fact]
	public void EachActivityIsOnTheProcessedCalendarOfItsSnapshotsVersion()
	{
		var d = Updates.Value.customized;
		var inputs = Cache.createScheduleInputs(d, 1);
		var calendars = d.unified.schedule.calendars;
		var snapshot = d.snapshots[1];

		var a1050 = inputs.activities[Act(d, "A1050")];
		Assert.Equal("Standard 5 Day", inputs.calendars[a1050.calendarId].SourceCalendar.Name);
		Assert.Same(calendars.processedCalendars[snapshot.calendarVersion[a1050.calendarId].processedId], inputs.calendars[a1050.calendarId]);
		Assert.Same(snapshot.calendarVersion[a1050.calendarId], inputs.calendarVersions[a1050.calendarId]);
		Assert.Same(inputs.calendars[calendars.dummyCalendarId], inputs.calendar24hr);
		Assert.Equal(3360, a1050.rd);
		Assert.Equal(At(14, 8), inputs.dataDate);
		Assert.Same(d.analyzed.structures[inputs.structure], d.structuresByProject[1]);
		Assert.Same(d.structuresByProject[1].topoSortedActivityIds, inputs.topoSortedActivityIds);
	}

	[Fact]
	public void RewindingWritesThePeriodsFirstSnapshotIntoUsedInputs()
	{
		var d = Updates.Value.customized;
		var inputs = Cache.createScheduleInputs(d, 2);
		Cache.rewindScheduleInputs(d, 0, inputs);
		var fresh = Cache.createScheduleInputs(d, 0);

		Assert.Equal(fresh.dataDate, inputs.dataDate);
		Assert.Equal(fresh.activities.rawArrayUnsafe, inputs.activities.rawArrayUnsafe);
		Assert.Equal(fresh.predecessorRelationships.rawArrayUnsafe, inputs.predecessorRelationships.rawArrayUnsafe);
		Assert.Equal(fresh.successorRelationships, inputs.successorRelationships);
		Assert.Equal(fresh.lags.rawArrayUnsafe, inputs.lags.rawArrayUnsafe);
		Assert.Equal(fresh.remLags.rawArrayUnsafe, inputs.remLags.rawArrayUnsafe);
		Assert.Equal(fresh.activityPhysicalPercentCompletes.rawArrayUnsafe, inputs.activityPhysicalPercentCompletes.rawArrayUnsafe);
		Assert.Equal(fresh.activityWbsNodes.rawArrayUnsafe, inputs.activityWbsNodes.rawArrayUnsafe);
		Assert.Equal(fresh.calendars.rawArrayUnsafe, inputs.calendars.rawArrayUnsafe);
		Assert.Equal(fresh.calendarVersions.rawArrayUnsafe, inputs.calendarVersions.rawArrayUnsafe);
		Assert.Equal(fresh.wbsNodeExists.rawArrayUnsafe, inputs.wbsNodeExists.rawArrayUnsafe);
		Assert.Equal(fresh.structure, inputs.structure);
		Assert.Equal(Calculate(fresh).forwardPass.actRemEarlyFinishes.rawArrayUnsafe, Calculate(inputs).forwardPass.actRemEarlyFinishes.rawArrayUnsafe);
	}

	static (ScheduleCaching.CustomizedDataset d, ScheduleCaching.WbsOutputs outputs, Func<string, int> node) RollUp(int snapshot, int nearCriticalMax)
	{
		var d = Updates.Value.customized;
		var inputs = Cache.createScheduleInputs(d, snapshot);
		var wbs = d.unified.schedule.wbs;
		var wbsOutputs = ScheduleCaching.createWbsOutputs(wbs);
		ScheduleCaching.ScheduleInputsOutputsCache.calculateWbsOutputs(inputs, Calculate(inputs), wbs, nearCriticalMax, wbsOutputs);
		return (d, wbsOutputs, code => wbs.nodes.rawArrayUnsafe.Single(n => n.shortCode == code).id);
	}

	static (int, int)[] Intervals(ScheduleCaching.WbsOutputs outputs, int node) =>
		outputs.nodeDrivingPathsBuffers[node].Select(i => (i.start, i.finish)).ToArray();

	[Fact]
	public void AWbsNodeSpansItsActivitiesAndThoseOfTheNodesBelow()
	{
		var (_, outputs, node) = RollUp(0, 0);
		(int, int, int, int) span(string code) => (outputs.nodeRemStarts[node(code)], outputs.nodeRemFinishes[node(code)], outputs.nodeActualStarts[node(code)], outputs.nodeActualFinishes[node(code)]);

		// Design: A1020 remains Mon 8 Jan 08:00 - Tue 9 Jan 16:00; A1000 started Mon 1 Jan
		// 08:00 and A1010 finished Wed 3 Jan 16:00.
		Assert.Equal((At(7, 8), At(8, 16), At(0, 8), At(2, 16)), span("DES"));
		// Construction: A1040 from Wed 10 Jan to A1060's finish Tue 30 Jan; A1030 done Thu 4 -
		// Fri 5 Jan.
		Assert.Equal((At(9, 8), At(29, 16), At(3, 8), At(4, 16)), span("CON"));
		// Closeout: A1070 from Thu 25 Jan to A1090 on Thu 1 Feb 16:00, nothing actual.
		Assert.Equal((At(24, 8), At(31, 16), int.MaxValue, int.MinValue), span("CLS"));
		Assert.Equal((At(7, 8), At(31, 16), At(0, 8), At(4, 16)), span("DEMO"));
	}

	[Fact]
	public void ANodesDrivingPathIsItsNearCriticalActivitiesMergedWhereTheyOverlap()
	{
		var (_, outputs, node) = RollUp(0, 0);

		// Update 1 is critical from A1020 to A1090; the completed activities have no interval.
		Assert.Equal(new[] { (At(7, 8), At(8, 16)) }, Intervals(outputs, node("DES")));
		Assert.Equal(new[] { (At(9, 8), At(14, 16)), (At(15, 8), At(21, 16)), (At(22, 8), At(29, 16)) }, Intervals(outputs, node("CON")));
		// A1070 (Thu 25 - Tue 30 Jan); A1080 (Wed 31 Jan - Thu 1 Feb) with the milestone A1090.
		Assert.Equal(new[] { (At(24, 8), At(29, 16)), (At(30, 8), At(31, 16)) }, Intervals(outputs, node("CLS")));
		// Up at the root A1070 lies within A1060.
		Assert.Equal(new[] { (At(7, 8), At(8, 16)), (At(9, 8), At(14, 16)), (At(15, 8), At(21, 16)), (At(22, 8), At(29, 16)), (At(30, 8), At(31, 16)) },
			Intervals(outputs, node("DEMO")));
	}

	[Fact]
	public void AnActivityWithMoreFloatThanTheLimitLeavesTheDrivingPath()
	{
		// Without A1070->A1080 (update 2), Landscaping (Tue 30 Jan - Fri 2 Feb) has a day of
		// float before the handover on Mon 5 Feb 16:00; Final inspection runs Fri 2 - Mon 5 Feb.
		var (_, critical, node) = RollUp(1, 0);
		Assert.Equal(new[] { (At(32, 8), At(35, 16)) }, Intervals(critical, node("CLS")));
		Assert.Equal(new[] { (At(29, 8), At(35, 16)) }, Intervals(RollUp(1, 480).outputs, node("CLS")));
	}
}
