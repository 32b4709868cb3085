using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Da;
using Microsoft.FSharp.Core;
using Xunit;

namespace Tests.Da;

/// <summary>
/// The customize step on the three DEMO updates (data dates Mon 8, 15 and 22 January 2024 at
/// 08:00). Instants are minutes from the base date, Mon 2024-01-01 00:00: day * 1440 + minutes
/// of the day, days counted from 1 January. See StructureTests for the updates' relationships.
/// </summary>
public class CustomizationTests
{
	internal static int At(int day, int hour) => day * 1440 + hour * 60;

	/// <summary>The loaded and the customized dataset of the updates; the reported percents.</summary>
	internal static (ScheduleCaching.LoadedDataset loaded, ScheduleCaching.CustomizedDataset customized) Customize(List<int> percents = null)
	{
		using var folder = new DaFolder();
		var loaded = folder.Load("update1.xer", "update2.xer", "update3.xer");
		return (loaded, Customize(loaded, percents));
	}

	static ScheduleCaching.CustomizedDataset Customize(ScheduleCaching.LoadedDataset loaded, List<int> percents = null)
	{
		var diffed = DelayCalculation.diffDataset(false, DelayCalculation.unifyDataset(CancellationToken.None, loaded));
		var analyzed = DelayCalculation.analyzeStructureOfDataset(CancellationToken.None, FuncConvert.FromAction<int>(_ => { }), diffed);
		return DelayCalculation.customizeDataset(CancellationToken.None, FuncConvert.FromAction<int>(p => percents?.Add(p)), analyzed);
	}

	/// <summary>The updates customized once, for the tests that only read them.</summary>
	internal static readonly Lazy<(ScheduleCaching.LoadedDataset loaded, ScheduleCaching.CustomizedDataset customized)> Updates = new(() => Customize());

	internal static int Act(ScheduleCaching.CustomizedDataset d, string code) => d.unified.schedule.network.activityCodeToId[code];

	static int[] Acts(ScheduleCaching.CustomizedDataset d, params string[] codes) => codes.Select(c => Act(d, c)).ToArray();

	[Fact]
	public void EachPeriodRunsFromOneUnifiedSnapshotToTheNextOnItsStructure()
	{
		var percents = new List<int>();
		var d = Customize(percents).customized;

		Assert.Same(d.unified.snapshots, d.snapshots);
		Assert.Equal(3, d.virtualNetworkSnapshots.rawArrayUnsafe.Length);
		Assert.Equal(new[] { 0, 1 }, d.diffs.rawArrayUnsafe.Select(diff => diff.periodId));
		Assert.All(d.diffs.rawArrayUnsafe, diff =>
		{
			Assert.Same(d.snapshots[diff.periodId], diff.pre);
			Assert.Same(d.snapshots[diff.periodId + 1], diff.post);
			Assert.Same(d.analyzed.structures[0], diff.mapping);
		});
		// The mean of the periods' fractions: none done, one of two, both, then the step's end.
		Assert.Equal(new[] { 0, 50, 100, 100 }, percents);
	}

	[Fact]
	public void APeriodCarriesTheDiffsProgressEventsAndTheActivitiesUnfinishedAtItsStart()
	{
		var d = Updates.Value.customized;
		var (first, second) = (d.diffs[0], d.diffs[1]);

		// A1040 starts Thu 11 Jan 08:00 and A1020 finishes Wed 10 Jan 16:00; then A1050 starts
		// Wed 17 Jan 08:00 and A1040 finishes Tue 16 Jan 16:00.
		Assert.Equal(new[] { (Act(d, "A1040"), At(10, 8)) }, first.activityStartedEvents.Select(e => (e.activity, e.date)));
		Assert.Equal(new[] { (Act(d, "A1020"), At(9, 16)) }, first.activityFinishedEvents.Select(e => (e.activity, e.date)));
		Assert.Equal(new[] { (Act(d, "A1050"), At(16, 8)) }, second.activityStartedEvents.Select(e => (e.activity, e.date)));
		Assert.Equal(new[] { (Act(d, "A1040"), At(15, 16)) }, second.activityFinishedEvents.Select(e => (e.activity, e.date)));
		Assert.All(d.diffs.rawArrayUnsafe, diff => Assert.Empty(diff.irregularStartEvents.Concat<object>(diff.irregularFinishEvents)
			.Concat(diff.remainingIrregularStartEvents).Concat(diff.remainingIrregularFinishEvents)));

		// Unfinished: in the pre snapshot without an actual finish. A1100 is not in update 1 yet.
		Assert.Equal(Acts(d, "A1020", "A1040", "A1050", "A1060", "A1070", "A1080", "A1090").Order(), first.unfinishedActivities);
		Assert.Equal(Acts(d, "A1040", "A1050", "A1060", "A1070", "A1080", "A1090").Order(), second.unfinishedActivities);
	}

	[Fact]
	public void TheEffectiveRemainingDurationIsThePostSnapshotsForAnActivityUnfinishedThere()
	{
		var d = Updates.Value.customized;
		int[] remaining(int period, params string[] codes) => codes.Select(c => d.diffs[period].durations.effectiveActRemainingDurations[Act(d, c)]).ToArray();

		// Update 2: A1040 has 16 h left, A1050 grew to 56 h; A1020 finished and A1100 is not there.
		Assert.Equal(new[] { 960, 3360, 2880, 1920, 960, 0, 0, 0 }, remaining(0, "A1040", "A1050", "A1060", "A1070", "A1080", "A1090", "A1020", "A1100"));
		// Update 3: A1050 has 32 h left, A1100 40 h; A1040 finished and A1070 was removed.
		Assert.Equal(new[] { 1920, 2400, 0, 0 }, remaining(1, "A1050", "A1100", "A1040", "A1070"));
		// The finish milestone is the one unfinished activity with no remaining duration.
		Assert.All(d.diffs.rawArrayUnsafe, diff => Assert.Equal(new[] { Act(d, "A1090") }, diff.zeroRemainingDurationActIdSetHash));
	}

	[Fact]
	public void TheActivitiesOfTheRelationshipsAPeriodAddsAreNamed()
	{
		var d = Updates.Value.customized;

		// Update 2 only drops A1070->A1080; update 3 adds A1060->A1100 and A1100->A1080.
		Assert.Empty(d.diffs[0].addedActivityRelationships);
		Assert.Equal(Acts(d, "A1060", "A1080", "A1100").Order(), d.diffs[1].addedActivityRelationships.Order());
	}

	static string Label(ScheduleCaching.CustomizedDataset d, int virtualAct)
	{
		var network = d.unified.schedule.network;
		var word = d.unified.schedule.virtualNetwork.activityDescriptions[virtualAct]._word;
		var rel = (word >> 24) == 1 ? network.unifiedRels[word & 0xFFFFFF] : default;
		return (word >> 24) == 1 ? $"lag {network.activityCodes[rel.predActId]}>{network.activityCodes[rel.succActId]}" : network.activityCodes[word & 0xFFFFFF];
	}

	[Fact]
	public void AVirtualNetworkSnapshotHoldsWhatItsSnapshotHasInTopologicalOrder()
	{
		var d = Updates.Value.customized;
		var snapshots = d.virtualNetworkSnapshots.rawArrayUnsafe;

		// 10 activities and the lags of A1010>A1020, A1060>A1070 and A1060>A1080 (A1060>A1100 in
		// update 3 instead of A1060>A1070); a relationship with a lag is two virtual ones.
		Assert.Equal(new[] { 13, 13, 13 }, snapshots.Select(s => s.activityIds.Length));
		Assert.Equal(new[] { 15, 14, 14 }, snapshots.Select(s => s.predRels.Length));
		Assert.DoesNotContain("A1100", snapshots[1].activityIds.Select(v => Label(d, v)));
		Assert.DoesNotContain("A1070", snapshots[2].activityIds.Select(v => Label(d, v)));
		foreach (var s in snapshots)
		{
			var position = s.activityIds.Select((v, i) => (v, i)).ToDictionary(p => p.v, p => p.i);
			var links = s.activityIds.SelectMany(v => s.GetPredecessors(v).ToArray().Select(r => (r.Id, pred: r.RelatedActId, succ: v))).ToArray();
			// Every link runs forward in the order, and the successor runs hold the same links.
			Assert.All(links, l => Assert.True(position[l.pred] < position[l.succ]));
			Assert.Equal(links.OrderBy(l => l.Id), s.activityIds.SelectMany(v => s.GetSuccessors(v).ToArray().Select(r => (r.Id, pred: v, succ: r.RelatedActId))).OrderBy(l => l.Id));
		}
		// In update 3 the final inspection follows the lag from Steel erection (FF) and Cladding.
		var a1080 = Act(d, "A1080");
		Assert.Equal(new[] { ("A1100", global::Drarotro.RelationshipType.FS), ("lag A1060>A1080", global::Drarotro.RelationshipType.FF) },
			snapshots[2].GetPredecessors(a1080).ToArray().Select(r => (Label(d, r.RelatedActId), r.RelType)).OrderBy(p => p.Item1));
		Assert.Equal(new[] { ("A1070", global::Drarotro.RelationshipType.FS), ("lag A1060>A1080", global::Drarotro.RelationshipType.FF) },
			snapshots[0].GetPredecessors(a1080).ToArray().Select(r => (Label(d, r.RelatedActId), r.RelType)).OrderBy(p => p.Item1));
	}

	[Fact]
	public void ConstraintExternalStartAndResumeActivitiesJoinOnlyTheSnapshotsThatHaveThem()
	{
		using var folder = new DaFolder();
		// Update 2 gives A1090 a Mandatory Finish on Fri 9 Feb 16:00, A1050 an external early start
		// and A1040 a suspension.
		var d = Customize(UnifyTests.LoadEdited(folder,
			("early_end_date\n", "early_end_date\tcstr_type\tcstr_date\texternal_early_start_date\tsuspend_date\tresume_date\n"),
			("Handover\t0\t0\t\t\t2024-02-05 16:00\t2024-02-05 16:00", "Handover\t0\t0\t\t\t2024-02-05 16:00\t2024-02-05 16:00\tCS_MANDFIN\t2024-02-09 16:00"),
			("2024-01-17 08:00\t2024-01-25 16:00", "2024-01-17 08:00\t2024-01-25 16:00\t\t\t2024-01-18 08:00"),
			("2024-01-15 08:00\t2024-01-16 16:00", "2024-01-15 08:00\t2024-01-16 16:00\t\t\t\t2024-01-12 16:00\t2024-01-15 08:00")));
		var descs = d.unified.schedule.virtualNetwork.activityDescriptions.rawArrayUnsafe;
		int virtualOf(Types.VirtualActivityType type, string code) => System.Array.FindIndex(descs, v => v.Type == type && v.AsActivity == Act(d, code));
		var (constraint, external, resume) = (virtualOf(Types.VirtualActivityType.Constraint, "A1090"),
			virtualOf(Types.VirtualActivityType.ExternalStart, "A1050"), virtualOf(Types.VirtualActivityType.Resume, "A1040"));

		Assert.All(new[] { constraint, external, resume }, v =>
			Assert.Equal(new[] { false, true, false }, d.virtualNetworkSnapshots.rawArrayUnsafe.Select(s => s.activityIds.Contains(v))));
		// The mandatory finish's own link (FF) is its active hard constraint; it overrides the
		// logic links from A1070 and A1080.
		var preds = d.virtualNetworkSnapshots[1].GetPredecessors(Act(d, "A1090")).ToArray();
		Assert.Equal(new[] { (constraint, global::Drarotro.RelationshipType.FF, true, false) },
			preds.Where(r => r.RelatedActId == constraint).Select(r => (r.RelatedActId, r.RelType, r.IsActiveHardConstraint, r.IsOverridenByConstraint)));
		Assert.Equal(new[] { (false, true), (false, true) }, preds.Where(r => r.RelatedActId != constraint).Select(r => (r.IsActiveHardConstraint, r.IsOverridenByConstraint)));

		// The inputs flag the suspension (1), the external early start (2) and the constraint (4);
		// the forward pass holds the handover at its mandatory finish.
		var inputs = new ScheduleCaching.ScheduleInputsOutputsCache(d.unified.schedule, 1, 1, 1).createScheduleInputs(d, 1);
		int flags(string code) => inputs.activities[Act(d, code)].hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt;
		Assert.Equal((1, 2, 4), (flags("A1040"), flags("A1050"), flags("A1090")));
		var outputs = global::Drarotro.Scheduling.Engine.createScheduleOutputs(inputs.activities.rawArrayUnsafe.Length, inputs.lags.rawArrayUnsafe.Length);
		global::Drarotro.Scheduling.Engine.forwardPass(inputs, outputs.buffers, outputs.forwardPass, false);
		Assert.Equal(At(39, 16), outputs.forwardPass.actRemEarlyFinishes[Act(d, "A1090")]);
	}
}
