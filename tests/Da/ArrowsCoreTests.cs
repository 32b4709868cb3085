using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Da;
using Da.Arrows;
using Drarotro;
using Drarotro.Scheduling;
using Microsoft.FSharp.Core;
using UtilFs.Collections;
using Xunit;
using static Tests.Da.CustomizationTests;

namespace Tests.Da;

/// <summary>
/// The arrows core on the DEMO updates (data dates Mon 8, 15 and 22 January 08:00; see
/// SimulationTests): the virtual inputs and outputs of each period, at its start and half step,
/// and of the last update; the arrowset encoding. The lag relationships are SS 480 A1010->A1020,
/// SS 960 A1060->A1070 (gone in update 3), FF 480 A1060->A1080 and, in update 3, SS 960
/// A1060->A1100.
/// </summary>
public class ArrowsCoreTests
{
	static readonly FSharpFunc<int, Unit> Ignore = FuncConvert.FromAction<int>(_ => { });

	static Simulation.SimulationParameters Parameters() =>
		new(Engine.BackwardPassTarget.ProjectFinish, 0, ActivityProgressMode.DecreasesOnlyCappedToWorkingTime, false, false);

	static Core.SimulatedDataset Simulate(ScheduleCaching.CustomizedDataset d)
	{
		var sims = Simulation.simulateDataset(CancellationToken.None, Ignore, Parameters(), d);
		return Core.simulatedDatasetOf(CancellationToken.None, new ScheduleCaching.ScheduleInputsOutputsCache(d.unified.schedule, 2, 2, 2), Parameters(), d, sims, TimeSpan.Zero);
	}

	static readonly Lazy<Core.SimulatedDataset> Simulated = new(() => Simulate(Updates.Value.customized));

	/// <summary>
	/// The engine's forward pass over the virtual network of v: each virtual activity its own
	/// row (existing where the network snapshot has it and its row says so), the snapshot's
	/// relationships with no lag of their own, in the snapshot's order.
	/// </summary>
	static ForwardPassOutput ForwardPass(Core.SimulatedDataset d, Core.VirtualScheduleInputsOutputs v)
	{
		static TypedIndexArray<T> create<T>(int length) => new(new T[length]);
		var acts = v.Activities.Select((a, u) => a with { id = u, exists_activityConstraint = a.exists_activityConstraint & int.MaxValue }).ToArray();
		var rels = new List<RelationshipInputs>();
		foreach (var u in v.Network.activityIds)
		{
			var preds = v.Network.GetPredecessors(u);
			acts[u].exists_activityConstraint |= v.Activities[u].exists_activityConstraint & int.MinValue;
			acts[u].predsOffset_activityType = ((preds.Length > 0 ? rels.Count : -1) << 3) | (v.Activities[u].predsOffset_activityType & 7);
			for (var i = 0; i < preds.Length; i++)
			{
				rels.Add(new RelationshipInputs(int.MinValue | (i == preds.Length - 1 ? 1 << 27 : 0) | ((int)preds[i].RelType << 25) | preds[i].Id, preds[i].RelatedActId));
			}
		}
		var numRels = v.Network.network.numRelationships;
		var inputs = new ScheduleInputs<int>(v.DataDate, new TypedIndexArray<ActivityInputs>(acts), create<double>(acts.Length), create<int>(acts.Length), create<int>(acts.Length),
			create<global::Drarotro.ActivityConstraint>(acts.Length), new Dictionary<int, (int, int)>(), new Dictionary<int, ExternalEarlyStartDate>(), v.Calendars, create<int>(v.Calendars.rawArrayUnsafe.Length),
			v.Calendars[d.unified.schedule.calendars.dummyCalendarId], new TypedIndexArray<RelationshipInputs>(rels.ToArray()), System.Array.Empty<RelationshipInputs>(),
			create<int>(numRels), create<int>(numRels), create<bool>(0), create<int>(0), v.DataDate, false, false, v.ignoreRetainedLogicForStartToStart, v.IsProgressOverride,
			LagCalendarMode.Predecessor, FSharpValueOption<int>.ValueNone, 0, v.Network.activityIds, new List<int>(), 0, ForwardPassMode.P6);
		var outputs = Engine.createScheduleOutputs(acts.Length, numRels);
		Engine.forwardPass(inputs, outputs.buffers, outputs.forwardPass, false);
		return outputs.forwardPass;
	}

	static int ProjectFinish(Core.SimulatedDataset d, Core.VirtualScheduleInputsOutputs v) => ForwardPass(d, v).projectFinish;

	[Fact]
	public void TheVirtualInputsOfEachPeriodAndTheLastUpdateGiveTheirSchedulesProjectFinish()
	{
		var d = Simulated.Value;

		// Update 1 hands over Thu 1 Feb 16:00, update 2 Mon 5 Feb, update 3 Wed 7 Feb.
		Assert.Equal(new[] { At(31, 16), At(35, 16) }, d.virtualInputsAndOutputs.rawArrayUnsafe.Select(p => ProjectFinish(d, p.periodStart)));
		Assert.Equal(At(37, 16), ProjectFinish(d, d.finalSnapshotVirtualInputsAndOutputs));
		Assert.Equal(new[] { At(31, 16), At(35, 16), At(37, 16) },
			d.virtualInputsAndOutputs.rawArrayUnsafe.Select(p => p.periodStart).Append(d.finalSnapshotVirtualInputsAndOutputs).Select(v => v.ForwardPass.ProjectFinish));
	}

	[Fact]
	public void TheHalfStepHoldsTheNextUpdatesProgressOnTheFirstUpdatesNetwork()
	{
		var d = Simulated.Value;

		// Update 2's progress with A1070->A1080 still in: A1050's 56 h run to Thu 25 Jan, A1070
		// to Fri 2 Feb, A1080 after it to Tue 6 Feb. Update 3's progress on update 2's network
		// (A1070 still in, no A1100): Mon 5 Feb.
		Assert.Equal(new[] { At(36, 16), At(35, 16) }, d.virtualInputsAndOutputs.rawArrayUnsafe.Select(p => ProjectFinish(d, p.halfStep)));
		Assert.All(d.virtualInputsAndOutputs.rawArrayUnsafe.Zip(d.simulations.rawArrayUnsafe), p =>
		{
			Assert.Equal(p.Second.diff.post.dataDate, p.First.halfStep.DataDate);
			Assert.Same(p.First.periodStart.Network, p.First.halfStep.Network);
		});
		var a1020 = Act(d.customized, "A1020");
		Assert.Equal((At(1, 8), int.MaxValue, 960), Progress(d.virtualInputsAndOutputs[0].periodStart.Activities[a1020]));
		Assert.Equal((At(1, 8), At(9, 16), 0), Progress(d.virtualInputsAndOutputs[0].halfStep.Activities[a1020]));
	}

	static (int start, int finish, int rd) Progress(ActivityInputs a) => (a.actualStartR, a.actualFinishR, a.rd);

	/// <summary>The virtual lag activities of v, by their relationship, with their calendar and progress.</summary>
	static (string, string, string, int, (int, int, int))[] Lags(Core.SimulatedDataset d, Core.VirtualScheduleInputsOutputs v)
	{
		var network = d.unified.schedule.network;
		return v.Network.activityIds.Where(u => d.unified.schedule.virtualNetwork.activityDescriptions[u].Type == Types.VirtualActivityType.Lag).Select(u =>
		{
			var rel = network.unifiedRels[d.unified.schedule.virtualNetwork.activityDescriptions[u].AsLag];
			return (network.activityCodes[rel.predActId], global::Da.Helpers.printRelTypeAbbrev(rel.relType), network.activityCodes[rel.succActId], v.Activities[u].calendarId, Progress(v.Activities[u]));
		}).ToArray();
	}

	[Fact]
	public void ALagActivityCarriesItsLagOnThePredecessorsCalendarAndKeepsTheDatesItHasRun()
	{
		var d = Simulated.Value;
		var standard = d.unified.snapshots[0].activityCalendarId[Act(d.customized, "A1060")];
		var (max, periods) = (int.MaxValue, d.virtualInputsAndOutputs.rawArrayUnsafe);

		// A1010 started Mon 1 Jan 08:00: its 480 minutes ran that day. A1060 has not started:
		// both its lags remain whole.
		var update1 = new[] { ("A1010", "SS", "A1020", standard, (At(0, 8), At(0, 16), 0)), ("A1060", "SS", "A1070", standard, (max, max, 960)), ("A1060", "FF", "A1080", standard, (max, max, 480)) };
		Assert.Equal(update1, Lags(d, periods[0].periodStart));
		// Compared with the period start, the lag that ran keeps its dates.
		Assert.Equal(update1, Lags(d, periods[0].halfStep));
		// Update 3 drops A1070 and adds A1100, 16 h after A1060 starts (in logic order).
		Assert.Equal(new[] { update1[0], ("A1060", "SS", "A1100", standard, (max, max, 960)), update1[2] }, Lags(d, d.finalSnapshotVirtualInputsAndOutputs));
	}

	[Fact]
	public void ALagRunningAtTheDataDateStartsWithItsPredecessorAndKeepsWhatRemains()
	{
		using var folder = new DaFolder();
		// In update 2 A1060 started Fri 12 Jan 08:00: a day of its 16 h lag to A1070 has run.
		var loaded = UnifyTests.LoadEdited(folder, ("1406	1201	1320	901	0	TT_Task	TK_NotStart	A1060	Steel erection	48	48		",
			"1406	1201	1320	901	10	TT_Task	TK_Active	A1060	Steel erection	48	48	2024-01-12 08:00	"));
		var diffed = DelayCalculation.diffDataset(false, DelayCalculation.unifyDataset(CancellationToken.None, loaded));
		var d = Simulate(DelayCalculation.customizeDataset(CancellationToken.None, Ignore, DelayCalculation.analyzeStructureOfDataset(CancellationToken.None, Ignore, diffed)));
		var start = d.virtualInputsAndOutputs[1].periodStart;

		var ss = Lags(d, start).Single(l => l.Item3 == "A1070");
		Assert.Equal((At(11, 8), int.MaxValue, 480), ss.Item5);
		// Through it the engine schedules as on the plain network: the lag ends Mon 15 Jan 16:00,
		// A1070 starts the next morning.
		var forward = ForwardPass(d, start);
		Assert.Equal((start.ForwardPass.ProjectFinish, At(15, 8)), (forward.projectFinish, forward.actRemEarlyStarts[Act(d.customized, "A1070")]));
	}

	[Fact]
	public void TheDrivingActivitiesAreThoseOfAnyPeriodsSimulation()
	{
		var d = Simulated.Value;
		var network = d.unified.schedule.network;

		// Finished activities drive nothing, and A1100 is in no period's first update.
		Assert.Equal(new[] { "A1020", "A1040", "A1050", "A1060", "A1070", "A1080", "A1090" },
			Enumerable.Range(0, network.numActivities).Where(a => d.isActInAnyDrivingPath[a]).Select(a => network.activityCodes[a]));
	}

	static Core.ProgressArrows Arrows(Core.SimulatedDataset d, params (string code, Core.ProgressArrowType type, int x1, int x2, Core.ProgressArrowFlags flags)[] arrows)
	{
		var acts = arrows.Select(a => new Core.ActivityProgressArrow(Act(d.customized, a.code), a.type, a.x1, a.x2, a.x2 - a.x1, a.flags)).ToArray();
		var rels = new[] { new Core.RelationshipProgressArrow(0, Core.ProgressArrowType.Start, 0, 60, 60, Core.ProgressArrowFlags.None) };
		return new Core.ProgressArrows(1, new TypedIndexArray<Core.ActivityProgressArrow>(acts), new TypedIndexArray<Core.RelationshipProgressArrow>(rels),
			new Core.ProgressArrowsLookup(new Dictionary<int, Core.ActivityProgressArrows>(), new Dictionary<int, Core.RelationshipProgressArrows>()));
	}

	[Fact]
	public void AnArrowsetEncodesWhichArrowsItHasAndNotWhereTheyLie()
	{
		var d = Simulated.Value;
		var schedule = d.unified.schedule;
		byte[] encode(params (string, Core.ProgressArrowType, int, int, Core.ProgressArrowFlags)[] arrows) => Core.encodeArrowset(schedule, Arrows(d, arrows));
		var (late, grown) = (("A1020", Core.ProgressArrowType.ActualDur, At(9, 16), At(10, 16), Core.ProgressArrowFlags.None),
			("A1050", Core.ProgressArrowType.RemDur, At(22, 16), At(25, 16), Core.ProgressArrowFlags.None));

		var set = encode(late, grown);
		Assert.Equal(set, encode(late, grown));
		Assert.Equal(set, encode(late, grown with { Item3 = At(23, 16), Item4 = At(24, 16) }));
		Assert.NotEqual(set, encode(grown, late));
		Assert.NotEqual(set, encode(late));
		Assert.NotEqual(set, encode(late, grown with { Item1 = "A1060" }));
		Assert.NotEqual(set, encode(late, grown with { Item2 = Core.ProgressArrowType.Dur }));
		Assert.NotEqual(set, encode(late, grown with { Item5 = Core.ProgressArrowFlags.IsIrregularActual }));
	}
}
