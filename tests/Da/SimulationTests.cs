using System;
using System.Linq;
using System.Threading;
using Da;
using Drarotro.Scheduling;
using Microsoft.FSharp.Core;
using Xunit;
using static Tests.Da.CustomizationTests;
using Detail = Da.Simulation.SimulationEventDetail;

namespace Tests.Da;

/// <summary>
/// The simulation step on the DEMO updates (data dates Mon 8, 15 and 22 January 08:00; see
/// CustomizationTests for instants). Update 1 has A1020 running with 16 h left and the handover
/// on Thu 1 Feb 16:00; update 2 reports A1020 finished Wed 10 Jan 16:00 and A1040 started Thu 11
/// Jan 08:00 with 16 h left, A1050 grown from 40 to 56 h and A1070->A1080 gone, handover Mon 5
/// Feb 16:00. Unless a test says otherwise, remaining durations fall a minute per working minute.
/// </summary>
public class SimulationTests
{
	static readonly FSharpFunc<int, Unit> Ignore = FuncConvert.FromAction<int>(_ => { });

	internal static Simulation.SimulationParameters Parameters(ActivityProgressMode mode = null, bool irregular = false, bool synthetic = false) =>
		new(Engine.BackwardPassTarget.ProjectFinish, 0, mode ?? ActivityProgressMode.DecreasesOnlyCappedToWorkingTime, irregular, synthetic);

	/// <summary>Load (done), unify, diff, structure, customize and simulate, as the program runs them.</summary>
	static (ScheduleCaching.CustomizedDataset d, Simulation.DiffSimulation[] sims) Simulate(ScheduleCaching.LoadedDataset loaded, Simulation.SimulationParameters parameters)
	{
		var diffed = DelayCalculation.diffDataset(parameters.TreatIrregularActualsAsProgress, DelayCalculation.unifyDataset(CancellationToken.None, loaded));
		var d = DelayCalculation.customizeDataset(CancellationToken.None, Ignore, DelayCalculation.analyzeStructureOfDataset(CancellationToken.None, Ignore, diffed));
		return (d, Simulation.simulateDataset(CancellationToken.None, Ignore, parameters, d).rawArrayUnsafe);
	}

	internal static readonly Lazy<(ScheduleCaching.CustomizedDataset d, Simulation.DiffSimulation[] sims)> Simulated = new(() => Simulate(Updates.Value.loaded, Parameters()));

	internal static (ScheduleCaching.CustomizedDataset d, Simulation.DiffSimulation[] sims) SimulateEdited(Simulation.SimulationParameters parameters, params (string, string)[] edits)
	{
		using var folder = new DaFolder();
		return Simulate(UnifyTests.LoadEdited(folder, edits), parameters);
	}

	static Simulation.SimulationEvent[] Events(Simulation.DiffSimulation s) => s.streamedIrregularActuals.rawArrayUnsafe;

	static (int tag, int go, int end, int amount)[] Summary(Simulation.DiffSimulation s) => Events(s).Select(e => (e.detail.Tag, e.go_instant, e.end_instant, e.amount)).ToArray();

	static int FinishAfter(Simulation.DiffSimulation s, int evt) => s.initialTargetFinish + Events(s).Take(evt + 1).Sum(e => e.amount);

	static Simulation.SimulationPtr Ptr(Simulation.DiffSimulation s, int evt, int instant) => new(s, FSharpValueOption<int>.NewValueSome(evt), instant);

	static Simulation.SimulationPtr AtLast(Simulation.DiffSimulation s) => Ptr(s, Events(s).Length - 1, Events(s)[^1].end_instant);

	static ScheduleCaching.ScheduleInputsOutputsCache Cache(ScheduleCaching.CustomizedDataset d) => new(d.unified.schedule, 2, 2, 2);

	static (int start, int finish, int rd) Progress(ActivityInputs a) => (a.actualStartR, a.actualFinishR, a.rd);

	[Fact]
	public void EachPeriodsEventsComeInTimeOrderWithTheNextUpdatesActualsAtTheirInstants()
	{
		var (d, sims) = Simulated.Value;
		var (irregular, mode, engine, adjustments, revision) = (Detail.Tags.IrregularActuals, Detail.Tags.ForwardPassModeChangedTo, Detail.Tags.EngineEvent,
			Detail.Tags.DurationAdjustments, Detail.Tags.ScheduleRevision);

		// Past irregular actuals and the turn to the SDA pass at the period start; the data date
		// runs to the next one, where the pass turns back, the future irregular actuals, the
		// duration adjustments and the revision follow.
		Assert.Equal(new[] { (irregular, At(7, 8), At(7, 8), 0), (mode, At(7, 8), At(7, 8), 0), (engine, At(9, 0), At(9, 16), 1440),
			(mode, At(14, 8), At(14, 8), 0), (irregular, At(14, 8), At(14, 8), 0), (adjustments, At(14, 8), At(14, 8), 5760), (revision, At(14, 8), At(14, 8), 0) }, Summary(sims[0]));
		// A1040 finishes and A1050 starts when the schedule has them: nothing moves.
		Assert.Equal(new[] { irregular, mode, mode, irregular, adjustments, revision }, Summary(sims[1]).Select(e => e.tag));
		Assert.Equal(Enumerable.Range(0, 6), Events(sims[1]).Select(e => e.evtId));

		// The reported actuals are set at their instants; none came early.
		(string, int)[] changes(Simulation.ActualChange[] c) => c.Select(x => (d.unified.schedule.network.activityCodes[x.activity], x.instant)).ToArray();
		Assert.Equal(new[] { ("A1040", At(10, 8)) }, changes(sims[0].hotSimulation.actualStartChanges));
		Assert.Equal(new[] { ("A1020", At(9, 16)) }, changes(sims[0].hotSimulation.actualFinishChanges));
		Assert.Equal(new[] { ("A1050", At(16, 8)) }, changes(sims[1].hotSimulation.actualStartChanges));
		Assert.Equal(new[] { ("A1040", At(15, 16)) }, changes(sims[1].hotSimulation.actualFinishChanges));
		Assert.All(sims, s => Assert.Empty(s.earlyActualStartChanges.Concat(s.earlyActualFinishChanges)));
		Assert.Equal((1, 3), (sims[0].sdaRangeStartInclusive, sims[0].sdaRangeEndExclusive));
	}

	[Fact]
	public void ARunningActivityConsumesAMinuteOfRemainingDurationPerWorkingMinuteDownToTheNextUpdatesValue()
	{
		var (d, sims) = Simulated.Value;
		int[] acts(params string[] codes) => codes.Select(c => Act(d, c)).ToArray();

		// A1020's 16 h run out Tue 9 Jan 16:00, a day before it finishes; A1040 runs from Thu 11
		// Jan 08:00 until its 16 h left at the next update.
		Assert.Equal(new[] { (At(7, 8), At(8, 0), acts("A1020")), (At(8, 0), At(8, 16), acts("A1020")), (At(10, 8), At(11, 0), acts("A1040")), (At(11, 0), At(11, 16), acts("A1040")) },
			sims[0].durationConsumptionSchedule.Select(c => (c.fromInstantInclusive, c.toInstantExclusive, c.actIds)));

		using var held = new Disposer();
		var cache = Cache(d);
		int rd(int evt, int instant, string code) => held.Add(cache.getInputs(d, Ptr(sims[0], evt, instant))).inputs.activities[Act(d, code)].rd;
		Assert.Equal(480, rd(1, At(8, 0), "A1020"));
		// Inside the engine event the stalled A1020 waits with nothing left; A1040 has not started.
		Assert.Equal((0, 1920), (rd(2, At(9, 12), "A1020"), rd(2, At(9, 12), "A1040")));
		Assert.Equal((1440, 960), (rd(2, At(11, 0), "A1040"), rd(2, At(13, 0), "A1040")));
	}

	[Fact]
	public void TheProjectFinishMovesByTheLateFinishTheGrownDurationAndTheNextUpdatesStructure()
	{
		var (d, sims) = Simulated.Value;
		var s = sims[0];
		var network = d.unified.schedule.network;

		// Thu 1 Feb 16:00; while A1020 waits from Wed 10 Jan 08:00 to its finish at 16:00 the
		// handover slips a day; A1050's 16 more hours take it to Tue 6 Feb; update 2's own
		// schedule, without A1070->A1080, finishes Mon 5 Feb.
		Assert.Equal(At(31, 16), s.initialTargetFinish);
		var slip = Events(s)[2];
		Assert.Equal(new[] { "A1020" }, ((Detail.EngineEvent)slip.detail).Item.Select(a => network.activityCodes[a]));
		var adjusted = ((Detail.DurationAdjustments)Events(s)[5].detail).Item;
		Assert.Equal(new[] { ("A1050", 2400, 3360) }, adjusted.Select(a => (network.activityCodes[a.activity], a.durationBefore, a.newRemainingDuration)));
		Assert.Equal((At(31, 16), At(36, 16), At(35, 16), At(36, 16)), (s.gjt, s.gju, s.gjv, s.maxProjectFinish));
		Assert.Equal(At(31, 16) + Events(s).Sum(e => e.amount), s.gju);
		var removed = Assert.Single(s.scheduleRevisions.Single().Item2.changes);
		Assert.Equal((false, "A1070", "A1080"), (removed.isAddition, network.activityCodes[network.unifiedRels[removed.relationships.Single()].predActId],
			network.activityCodes[network.unifiedRels[removed.relationships.Single()].succActId]));
		Assert.Equal(At(35, 16), sims[1].initialTargetFinish);
	}

	[Theory]
	[InlineData(0)]
	[InlineData(1)]
	[InlineData(2)]
	public void PlayingASimulationBackGivesItsTargetFinishAtEachEventAndTheNextUpdatesProgressAtTheLast(int mode)
	{
		var (d, sims) = Simulate(Updates.Value.loaded, Parameters(new[] { ActivityProgressMode.AllChanges, ActivityProgressMode.DecreasesOnly, ActivityProgressMode.DecreasesOnlyCappedToWorkingTime }[mode]));
		var cache = Cache(d);
		foreach (var s in sims)
		{
			var targetFinish = s.initialTargetFinish;
			using (var before = cache.getOutputs(d, new Simulation.SimulationPtr(s, FSharpValueOption<int>.ValueNone, s.diff.pre.dataDate)))
			{
				Assert.Equal(targetFinish, before.outputs.forwardPass.projectFinish);
			}
			foreach (var e in Events(s))
			{
				targetFinish += e.amount;
				using var outputs = cache.getOutputs(d, Ptr(s, e.evtId, e.end_instant));
				Assert.Equal(targetFinish, outputs.outputs.forwardPass.projectFinish);
			}
			using var last = cache.getInputsAndOutputs(d, AtLast(s));
			var next = cache.createScheduleInputs(d, s.diff.post.projectId);
			var shared = Enumerable.Range(0, next.activities.rawArrayUnsafe.Length).Where(a => s.diff.pre.activityExists[a] && s.diff.post.activityExists[a]).ToArray();
			Assert.Equal(shared.Select(a => Progress(next.activities[a])), shared.Select(a => Progress(last.inputs.activities[a])));
			Assert.Equal(shared.Select(a => next.activityPhysicalPercentCompletes[a]), shared.Select(a => last.inputs.activityPhysicalPercentCompletes[a]));
		}
	}

	[Fact]
	public void TheCacheSharesAPointersInputsAndGivesTheLeastRecentlyUsedUnreadOnesToNewPointers()
	{
		var (d, sims) = Simulated.Value;
		var cache = new ScheduleCaching.ScheduleInputsOutputsCache(d.unified.schedule, 1, 1, 1);
		var (a, b) = (AtLast(sims[0]), Ptr(sims[0], 2, At(9, 12)));
		bool holds(ScheduleInputs<Types.UnifiedCalendarVersion> inputs, Simulation.SimulationPtr ptr)
		{
			var fresh = cache.createInputsAtSimPtr(d, ptr);
			return (fresh.dataDate, fresh.currentForwardPassMode) == (inputs.dataDate, inputs.currentForwardPassMode) && fresh.activities.rawArrayUnsafe.SequenceEqual(inputs.activities.rawArrayUnsafe)
				&& fresh.remLags.rawArrayUnsafe.SequenceEqual(inputs.remLags.rawArrayUnsafe) && fresh.activityPhysicalPercentCompletes.rawArrayUnsafe.SequenceEqual(inputs.activityPhysicalPercentCompletes.rawArrayUnsafe);
		}

		int readers(Simulation.SimulationPtr ptr) => cache.inputsCache[cache.simPtrToKey(ptr)].Value.numReaders;

		var (x, x2) = (cache.getInputs(d, a), cache.getInputs(d, a));
		Assert.Same(x.inputs, x2.inputs);
		x.Dispose();
		x.Dispose();
		Assert.Equal(1, readers(a));
		// Unread, and at the target count, its instance goes to a new pointer, set to it.
		x2.Dispose();
		var y = cache.getInputs(d, b);
		Assert.Same(x.inputs, y.inputs);
		Assert.True(holds(y.inputs, b));
		// An instance being read is not taken: a's inputs are new, and let go once unread.
		var z = cache.getInputs(d, a);
		Assert.NotSame(y.inputs, z.inputs);
		z.Dispose();
		Assert.Equal(new[] { cache.simPtrToKey(b) }, cache.inputsCache.Keys);

		// Inputs checked out to write are the caller's; handed back, the next pointer gets them.
		y.Dispose();
		var w = cache.checkOutInputs(d, a);
		Assert.Same(y.inputs, w.inputs);
		Assert.Equal((0, 1), (cache.inputsCache.Count, cache.inputsWriteAccessCheckOuts.Count));
		w.Dispose();
		Assert.Equal((0, 1), (cache.inputsWriteAccessCheckOuts.Count, cache.inputsUnusedPool.Count));
		using var all = cache.getInputsAndOutputs(d, b);
		Assert.Same(w.inputs, all.inputs);
		Assert.True(holds(all.inputs, b));
		// Half way through A1020's late day, the handover has slipped half a day.
		Assert.Equal(At(32, 12), all.outputs.forwardPass.projectFinish);
		Assert.Equal(all.outputs.forwardPass.actRemEarlyStarts[Act(d, "A1040")], all.wbsOutputs.nodeRemStarts[d.unified.snapshots[0].activityWbsNode[Act(d, "A1040")]]);
	}

	// Update 2 moves A1010's finish (Wed 3 Jan) to Thu 4 Jan, before the period, and A1030's
	// (Fri 5 Jan) to Tue 16 Jan, after it.
	internal static readonly (string, string)[] IrregularFinishes = {
		("A1010\tSite survey\t0\t24\t2024-01-01 08:00\t2024-01-03 16:00", "A1010\tSite survey\t0\t24\t2024-01-01 08:00\t2024-01-04 16:00"),
		("A1030\tMobilize\t0\t16\t2024-01-04 08:00\t2024-01-05 16:00", "A1030\tMobilize\t0\t16\t2024-01-04 08:00\t2024-01-16 16:00") };

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void IrregularActualsAreSetBeforeAndAfterThePeriodOnlyWhenTakenAsProgress(bool irregular)
	{
		var (d, sims) = SimulateEdited(Parameters(irregular: irregular), IrregularFinishes);
		var s = sims[0];
		(string, int)[] finishes(int evt) => ((Detail.IrregularActuals)Events(s)[evt].detail).Item.irregularActualFinishes
			.Select(f => (d.unified.schedule.network.activityCodes[f.actual.activity], f.actual.instant)).ToArray();
		Assert.Equal((0, Simulation.IrregularActualsPhase.Tags.FutureActuals), (s.irregular_actuals_index, ((Detail.IrregularActuals)Events(s)[s.groupedActualsHereInclusiveLowerBound].detail).Item.dir.Tag));

		using var last = Cache(d).getInputs(d, AtLast(s));
		var (a1010, a1030) = (last.inputs.activities[Act(d, "A1010")].actualFinishR, last.inputs.activities[Act(d, "A1030")].actualFinishR);
		if (irregular)
		{
			// A1030's finish is cleared at the start and set, after the period, at its end.
			Assert.Equal(new[] { ("A1010", At(3, 16)), ("A1030", int.MaxValue) }, finishes(0));
			Assert.Equal(new[] { ("A1030", At(15, 16)) }, finishes(s.groupedActualsHereInclusiveLowerBound));
			Assert.Equal((At(3, 16), At(15, 16)), (a1010, a1030));
		}
		else
		{
			Assert.Empty(finishes(0).Concat(finishes(s.groupedActualsHereInclusiveLowerBound)));
			Assert.Equal((At(2, 16), At(4, 16)), (a1010, a1030));
		}
	}

	[Fact]
	public void AConstraintChangeIsReplayedAtTheRevision()
	{
		// Update 2 gives the handover a Mandatory Finish on Fri 9 Feb 16:00.
		var (d, sims) = SimulateEdited(Parameters(),
			("early_end_date\n", "early_end_date\tcstr_type\tcstr_date\n"),
			("Handover\t0\t0\t\t\t2024-02-05 16:00\t2024-02-05 16:00", "Handover\t0\t0\t\t\t2024-02-05 16:00\t2024-02-05 16:00\tCS_MANDFIN\t2024-02-09 16:00"));
		var handover = Act(d, "A1090");
		SyntheticEvent[] revised(Simulation.DiffSimulation s) => s.scheduleRevisions.Single().Item2.forward_synthetic_events;
		var change = Assert.IsType<SyntheticEvent.ConstraintChanged>(Assert.Single(revised(sims[0])));
		Assert.Equal(handover, change.Item.activity);

		// From Tue 6 Feb three days to the constraint, which the next update holds too; it is gone
		// in update 3.
		Assert.Equal((Detail.Tags.ScheduleRevision, 4320, At(39, 16)), (Events(sims[0])[sims[0].gjn].detail.Tag, Events(sims[0])[sims[0].gjn].amount, sims[0].gju));
		using var revisedInputs = Cache(d).getInputs(d, AtLast(sims[0]));
		var next = d.unified.snapshots[1];
		Assert.Equal((next.activityCalculationConstraint[handover] | int.MinValue, next.activityConstraint[handover]),
			(revisedInputs.inputs.activities[handover].exists_activityConstraint, revisedInputs.inputs.activityConstraints[handover]));
		Assert.Equal((-5760, At(35, 16)), (Events(sims[1])[sims[1].gjn].amount, sims[1].gju));
	}

	[Fact]
	public void AnActualBeforeTheScheduleHadItIsARecovery()
	{
		// Update 2 has A1040 start Tue 9 Jan 08:00, while A1020 runs: a day early.
		var (d, sims) = SimulateEdited(Parameters(), ("A1040\tExcavation\t16\t32\t2024-01-11 08:00", "A1040\tExcavation\t16\t32\t2024-01-09 08:00"));
		var s = sims[0];
		var recovery = Events(s)[2];
		var early = Assert.Single(((Detail.Recovery)recovery.detail).Item.earlyActuals);
		Assert.Equal((At(8, 8), -1440), (recovery.end_instant, recovery.amount));
		Assert.Equal((Act(d, "A1040"), At(9, 8), 480, true), (early.activity, early.normalDate, early.workingMinutes, early.isStart));
		Assert.Equal(new[] { (At(8, 8), Act(d, "A1040")) }, s.earlyActualStartChanges.Select(c => (c.instant, c.activity)));
		Assert.Empty(s.hotSimulation.actualStartChanges);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void AnActivityTheNextUpdateDeletesRunsAsScheduledOnlyWithSyntheticActuals(bool synthetic)
	{
		// Update 2 deletes A1040 with its links.
		var (d, sims) = SimulateEdited(Parameters(synthetic: synthetic),
			("%R\t1404\t1201\t1320\t901\t50\tTT_Task\tTK_Active\tA1040\tExcavation\t16\t32\t2024-01-11 08:00\t\t2024-01-15 08:00\t2024-01-16 16:00\n", ""),
			("%R\t1504\t1404\t1402\t1201\t1201\tPR_FS\t0\n", ""), ("%R\t1505\t1404\t1403\t1201\t1201\tPR_FS\t0\n", ""), ("%R\t1506\t1405\t1404\t1201\t1201\tPR_FS\t0\n", ""));
		var s = sims[0];
		var a1040 = Act(d, "A1040");
		if (synthetic)
		{
			// It starts when the schedule has it (marked synthetic) and runs the period out.
			Assert.Equal(new[] { (At(9, 8) | int.MinValue, a1040) }, s.hotSimulation.actualStartChanges.Select(c => (c.instant, c.activity)));
			Assert.Equal(480, s.hotSimulation.hottestState.activities[a1040].rd);
			Assert.Equal(At(31, 16), FinishAfter(s, s.sdaRangeEndExclusive));
		}
		else
		{
			// Left unstarted, it holds the handover from Thu 11 Jan.
			Assert.Empty(s.hotSimulation.actualStartChanges);
			Assert.Equal(new[] { a1040 }, Events(s).Where(e => e.go_instant >= At(10, 0)).Select(e => e.detail).OfType<Detail.EngineEvent>().SelectMany(e => e.Item).Distinct());
			Assert.Equal(At(36, 16), FinishAfter(s, s.sdaRangeEndExclusive));
		}
	}

	[Fact]
	public void UnderRetainedLogicProgressWhileLogicHoldsTheRemainingWorkIsOutOfSequence()
	{
		// Update 2 schedules progress under retained logic (no progress override); update 3 has A1050
		// start Tue 16 Jan 08:00, while A1040 runs until 16:00.
		using var folder = new DaFolder();
		string edited(string file, string old, string edit)
		{
			var path = System.IO.Path.Combine(folder.Dir, file);
			System.IO.File.WriteAllText(path, System.IO.File.ReadAllText(DaFolder.Xer(file)).Replace(old, edit));
			return path;
		}
		var loaded = DelayCalculation.loadDataset(folder.Context(), CancellationToken.None, DaFolder.Snapshots(DaFolder.Xer("update1.xer"),
			edited("update2.xer", "\tN\tY\tY\trcal_Predecessor", "\tY\tN\tY\trcal_Predecessor"),
			edited("update3.xer", "A1050\tFoundations\t32\t56\t2024-01-17 08:00", "A1050\tFoundations\t32\t56\t2024-01-16 08:00"))).ResultValue;
		var (d, sims) = Simulate(loaded, Parameters());
		var (s, a1050) = (sims[1], Act(d, "A1050"));

		// The early start moves nothing; the day's 480 minutes, all out of sequence, come off at
		// its end and take three days off the handover; from A1040's finish A1050 runs in
		// sequence to its 32 h left (Thu 18 Jan 16:00) and then holds the handover a day.
		Assert.Equal(new[] { (Detail.Tags.Recovery, At(15, 8), 0), (Detail.Tags.Recovery, At(16, 0), -4320), (Detail.Tags.EngineEvent, At(19, 0), 4320) },
			Events(s).Where(e => e.detail.Tag is Detail.Tags.Recovery or Detail.Tags.EngineEvent).Select(e => (e.detail.Tag, e.end_instant, e.amount)));
		var early = ((Detail.Recovery)Events(s)[2].detail).Item.earlyActuals.Single();
		Assert.Equal((a1050, At(16, 8), false), (early.activity, early.normalDate, early.affectsTasks));
		Assert.Equal(new[] { (At(16, 0), a1050, (short)480, true) }, s.outOfBandDurationConsumptions.Select(c => (c.iEv, c.toAct, c.minutes, c.becauseWarrantedFinishDate)));
		Assert.Equal(new[] { At(15, 16), At(16, 0), At(17, 0) }, s.durationConsumptionSchedule.Where(c => c.actIds.Contains(a1050)).Select(c => c.fromInstantInclusive));
		Assert.Equal(At(17, 16), s.durationConsumptionSchedule.Last().toInstantExclusive);
	}

	[Fact]
	public void UnderAllChangesARunningActivitysChangeIsSpreadOverItsWorkingTimeUpToItsFinish()
	{
		var (d, sims) = Simulate(Updates.Value.loaded, Parameters(ActivityProgressMode.AllChanges));
		// A1020's 960 minutes over its three working days to its finish: 320 at each day's end.
		Assert.Equal(new[] { (At(8, 0), Act(d, "A1020"), (short)320), (At(9, 0), Act(d, "A1020"), (short)320) },
			sims[0].outOfBandDurationConsumptions.Where(c => c.toAct == Act(d, "A1020")).Select(c => (c.iEv, c.toAct, c.minutes)));
		Assert.Empty(sims[0].durationConsumptionSchedule);
		// The first day's end: 480 minutes ran, 320 were done, so the handover is 160 later.
		var recovery = Events(sims[0]).First(e => e.detail.Tag == Detail.Tags.Recovery);
		Assert.Equal((At(8, 0), 1120), (recovery.end_instant, recovery.amount));
	}

	/// <summary>Disposes what it was given, in reverse.</summary>
	sealed class Disposer : IDisposable
	{
		readonly System.Collections.Generic.Stack<IDisposable> held = new();
		public T Add<T>(T x) where T : IDisposable { held.Push(x); return x; }
		public void Dispose() { while (held.Count > 0) held.Pop().Dispose(); }
	}
}
