/*
 * Runs the unify step over the three update files and checks the unified dataset. It covers one
 * global activity per code, the union of relationships with per-snapshot existence and lags, and
 * snapshot values in minutes from the base date. It also covers calendars and WBS merged across
 * updates, and the virtual network built for calculation. Load parses each file's single normal
 * project and loads the snapshots in the order given, and Unify runs unifyDataset on the result.
 * LoadEdited writes an edited update 2 into the test's own DaFolder, so tests can inject renames,
 * a reversed link, constraints or off-hour values.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Da;
using Drarotro;
using Microsoft.FSharp.Core;
using Xunit;

namespace Tests.Da;

/// <summary>
/// The unify step on the DEMO updates. The base date is Mon 2024-01-01 00:00 (the earliest actual
/// start), so an instant is (days since then) * 1440 + minutes of the day.
/// </summary>
public class UnifyTests
{
	/// <summary>
	/// Read in this order, their index is the snapshot index used by every per-snapshot assert.
	/// </summary>
	static readonly string[] Updates = { "update1.xer", "update2.xer", "update3.xer" };

	// Global ids: an activity comes after its predecessors, so A1100 (added in update 3) precedes A1080.
	const int A1010 = 1, A1020 = 2, A1040 = 4, A1050 = 5, A1060 = 6, A1070 = 7, A1100 = 8, A1080 = 9, A1090 = 10;

	/// <summary>
	/// Each path becomes a SnapshotToLoad whose first argument is its position, decoded with the
	/// first entry of Types.encodings; Single makes a file with other than one normal project
	/// throw.
	/// </summary>
	static ScheduleCaching.LoadedDataset Load(DaFolder folder, params string[] paths)
	{
		var snapshots = paths.Select((path, i) =>
		{
			var projects = XerParser.ParseProjectInfos(FSharpValueOption<Encoding>.NewValueSome(Types.encodings[0].encoding), path).ResultValue;
			return new ScheduleCaching.SnapshotToLoad(i, 0, global::Da.Helpers.convertToProjectInfoSDA(projects, projects.normalProjects.Single()), true);
		}).ToArray();
		return DelayCalculation.loadDataset(folder.Context(), CancellationToken.None, snapshots).ResultValue;
	}

	/// <summary>The three updates, update 2 edited by the (old, new) text pairs.</summary>
	internal static ScheduleCaching.LoadedDataset LoadEdited(DaFolder folder, params (string, string)[] edits)
	{
		// The text is always read from the shared update2.xer, so each call's edits start from the
		// unedited file.
		var text = File.ReadAllText(DaFolder.Xer("update2.xer"));
		foreach (var (old, edited) in edits)
		{
			// Each old text must occur, so an edit that no longer matches fails here instead of
			// silently leaving update 2 unchanged; Replace changes every occurrence, and later
			// pairs act on the text after earlier ones.
			Assert.Contains(old, text);
			text = text.Replace(old, edited);
		}
		// The copy keeps the name update2.xer but lives in this test's folder, while updates 1 and
		// 3 still come from the shared files.
		var path = Path.Combine(folder.Dir, "update2.xer");
		File.WriteAllText(path, text);
		return Load(folder, DaFolder.Xer("update1.xer"), path, DaFolder.Xer("update3.xer"));
	}

	static ScheduleCaching.UnifiedDataset Unify(ScheduleCaching.LoadedDataset loaded) => DelayCalculation.unifyDataset(CancellationToken.None, loaded);

	static ScheduleCaching.UnifiedDataset UnifyUpdates(DaFolder folder) => Unify(Load(folder, Updates.Select(u => DaFolder.Xer(u)).ToArray()));

	/// <summary>
	/// Projects one value per snapshot in snapshot order, so each array lines up with Updates.
	/// </summary>
	static T[] PerSnapshot<T>(ScheduleCaching.UnifiedDataset unified, Func<Types.ScheduleSnapshot, T> f) => unified.snapshots.rawArrayUnsafe.Select(f).ToArray();

	[Fact]
	public void ActivitiesAreOnePerCodeInLogicOrder()
	{
		using var folder = new DaFolder();
		var unified = UnifyUpdates(folder);
		var network = unified.schedule.network;

		// Eleven codes from all three updates, each once, although A1070 and A1100 never exist in
		// the same snapshot.
		Assert.Equal(new[] { "A1000", "A1010", "A1020", "A1030", "A1040", "A1050", "A1060", "A1070", "A1100", "A1080", "A1090" }, network.activityCodes.rawArrayUnsafe);
		Assert.Equal(A1100, network.activityCodeToId["A1100"]);
		Assert.Equal(new[] { true, true, false }, PerSnapshot(unified, s => s.activityExists[A1070]));
		Assert.Equal(new[] { false, false, true }, PerSnapshot(unified, s => s.activityExists[A1100]));
		// Update 3 lists A1000..A1060, A1100, A1080, A1090.
		Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6, A1100, A1080, A1090 }, unified.activityIdMappings[2].rawArrayUnsafe);
		Assert.Equal(new[] { 0, 1, 2 }, PerSnapshot(unified, s => s.projectId));
	}

	[Fact]
	public void RelationshipsAreTheUnionWithTheirLagsPerSnapshot()
	{
		using var folder = new DaFolder();
		var unified = UnifyUpdates(folder);
		var network = unified.schedule.network;
		// Finds a unified relationship by its endpoints and type; Single throws unless exactly one
		// matches.
		int rel(int pred, int succ, RelationshipType type) =>
			network.unifiedRels.rawArrayUnsafe.Single(r => r.predActId == pred && r.succActId == succ && r.relType == type).id;

		// 12 links in update 1, A1070->A1080 gone in update 2, A1060->A1100 and A1100->A1080 new in update 3.
		Assert.Equal(14, network.numRelationships);
		Assert.Equal(new[] { true, false, false }, PerSnapshot(unified, s => s.relationshipExists[rel(A1070, A1080, RelationshipType.FS)]));
		Assert.Equal(new[] { false, false, true }, PerSnapshot(unified, s => s.relationshipExists[rel(A1100, A1080, RelationshipType.FS)]));
		// Lags are held per snapshot in minutes: 480 is one 08:00 to 16:00 working day.
		Assert.Equal(new[] { 480, 480, 480 }, PerSnapshot(unified, s => s.relationshipLag[rel(A1010, A1020, RelationshipType.SS)]));
		// A link absent from a snapshot reads a lag of 0 there; update 3's 960 is two working
		// days.
		Assert.Equal(new[] { 0, 0, 960 }, PerSnapshot(unified, s => s.relationshipLag[rel(A1060, A1100, RelationshipType.SS)]));
		// A1080's predecessors are one block; A1060's successors are found through the successor slices.
		var preds = network.unifiedPredHandles[A1080];
		// The handle's offset and count slice A1080's block out of unifiedPredRels.
		Assert.Equal(new[] { A1060, A1070, A1100 }, network.unifiedPredRels.rawArrayUnsafe.Skip(preds.offset).Take(preds.count).Select(r => r.predActId));
		var succs = network.unifiedSuccHandles[A1060];
		// Compared after ordering, so only the set of A1060's successors is checked.
		Assert.Equal(new[] { A1070, A1100, A1080 }, network.unifiedSuccRels.Skip(succs.offset).Take(succs.count).Select(r => r.succActId).Order());
		// unifiedRelIdToSuccRelIdx must lead every relationship id back to the same relationship
		// inside unifiedSuccRels.
		Assert.All(network.unifiedRels.rawArrayUnsafe, r => Assert.Equal(r.id, network.unifiedSuccRels[network.unifiedRelIdToSuccRelIdx[r.id]].id));
	}

	[Fact]
	public void SnapshotsHoldDurationsAndActualsInMinutesFromTheBaseDate()
	{
		using var folder = new DaFolder();
		var unified = UnifyUpdates(folder);

		Assert.Equal(new DateTime(2024, 1, 1), unified.schedule.baseDate);
		// Data dates are 08:00 on days 7, 14 and 21, e.g. 7 * 1440 + 480 = 10560.
		Assert.Equal(new[] { 7 * 1440 + 480, 14 * 1440 + 480, 21 * 1440 + 480 }, PerSnapshot(unified, s => s.dataDate));
		Assert.Equal(new[] { 2400, 3360, 3360 }, PerSnapshot(unified, s => s.activityOriginalDuration[A1050]));
		// Original duration stays at 3360 in update 3 while remaining drops to 1920 as work
		// progresses.
		Assert.Equal(new[] { 2400, 3360, 1920 }, PerSnapshot(unified, s => s.activityRemainingDuration[A1050]));
		Assert.Equal(new[] { 1440 + 480, 1440 + 480, 1440 + 480 }, PerSnapshot(unified, s => s.activityActualStart[A1020]));
		// int.MaxValue marks an actual not yet recorded in that snapshot.
		Assert.Equal(new[] { int.MaxValue, 9 * 1440 + 960, 9 * 1440 + 960 }, PerSnapshot(unified, s => s.activityActualFinish[A1020]));
		Assert.Equal(new[] { int.MaxValue, 10 * 1440 + 480, 10 * 1440 + 480 }, PerSnapshot(unified, s => s.activityActualStart[A1040]));
		Assert.Equal(new[] { int.MaxValue, int.MaxValue, 15 * 1440 + 960 }, PerSnapshot(unified, s => s.activityActualFinish[A1040]));
		Assert.Equal(int.MaxValue, unified.snapshots[2].activityActualStart[A1070]);
		Assert.Equal(new[] { 0.6, 1.0, 1.0 }, PerSnapshot(unified, s => s.activityPhysicalPercentComplete[A1020]));
		// Project finishes on days 31, 35 and 37 at 16:00 show the handover slipping across
		// updates.
		Assert.Equal(new[] { 31 * 1440 + 960, 35 * 1440 + 960, 37 * 1440 + 960 }, PerSnapshot(unified, s => s.xerProjectFinish.Value));
		// Without alignment requested, no snapshot lists aligned activities.
		Assert.All(unified.snapshots.rawArrayUnsafe, s => Assert.True(s.ignoreExternalRelationships && s.alignedActivities.Length == 0));
	}

	[Fact]
	public void CalendarsAndWbsAreUnifiedByNameAndCode()
	{
		using var folder = new DaFolder();
		var unified = UnifyUpdates(folder);
		var calendars = unified.schedule.calendars;
		var wbs = unified.schedule.wbs;

		// One base calendar with one version in every update, and the internal one that works every minute.
		Assert.Equal(new[] { "Standard 5 Day", DelayCalculation.dummyCalendarName }, calendars.items.rawArrayUnsafe.Select(c => c.name));
		Assert.Equal(Types.UnifiedCalendarType.Internal, calendars.items[calendars.dummyCalendarId].calType);
		Assert.Equal(new[] { 0, 0, 0 }, calendars.items[0].versions.rawArrayUnsafe);
		Assert.All(unified.snapshots.rawArrayUnsafe, s => Assert.Equal(new[] { 0, 1 }, s.calendarVersion.rawArrayUnsafe.Select(v => v.id)));
		Assert.All(unified.snapshots.rawArrayUnsafe, s => Assert.All(s.activityCalendarId.rawArrayUnsafe, id => Assert.Equal(0, id)));
		// Working minutes over day 0 through a version's processed calendar: 480 for the 5-day
		// calendar, the full 1440 for the internal one.
		int workInFirstDay(int version) => calendars.processedCalendars[calendars.versions[version].processedId].GetWorkingMinutesBetween(0, 1440);
		Assert.Equal(480, workInFirstDay(0));
		Assert.Equal(1440, workInFirstDay(1));

		// The root, then its children by name.
		Assert.Equal(new[] { "*", "*\u200b.CLS", "*\u200b.CON", "*\u200b.DES" }, wbs.nodes.rawArrayUnsafe.Select(n => n.fullCode));
		Assert.Equal(new[] { "Demo Warehouse", "Closeout", "Construction", "Design" }, wbs.nodes.rawArrayUnsafe.Select(n => wbs.names[n.name]));
		Assert.Equal(new[] { 0, 1, 1, 1 }, wbs.nodes.rawArrayUnsafe.Select(n => n.depth));
		// activityWbsNode holds an index into wbs.nodes.
		Assert.Equal(new[] { 3, 2, 1 }, new[] { A1010, A1040, A1080 }.Select(a => unified.snapshots[0].activityWbsNode[a]));
		Assert.All(unified.snapshots.rawArrayUnsafe, s => Assert.Equal(new[] { true, true, true, true }, s.wbsNodeExists.rawArrayUnsafe));
	}

	[Fact]
	public void AnActivityRenamedInOneUpdateKeepsEveryName()
	{
		using var folder = new DaFolder();
		// Renaming A1050 in update 2 adds a name but no activity, since activities unify by code.
		var unified = Unify(LoadEdited(folder, ("Foundations", "Foundations and slab")));
		var network = unified.schedule.network;

		var names = PerSnapshot(unified, s => s.activityName[A1050]);
		Assert.Equal(new[] { "Foundations", "Foundations and slab", "Foundations" }, names.Select(n => network.activityNames[n]));
		// The name shared by updates 1 and 3 is one entry in activityNames, and activityFirstNames
		// keeps the first snapshot's.
		Assert.Equal(names[0], names[2]);
		Assert.Equal(names[0], network.activityFirstNames[A1050]);
		Assert.Equal(11, network.numActivities);
	}

	[Fact]
	public void ALinkThatOnlyTheUnionMakesCircularIsResolvedAtTheEnd()
	{
		using var folder = new DaFolder();
		// Update 2 reverses A1040->A1050: A1050 is then a predecessor of A1040 that depends on it.
		var unified = Unify(LoadEdited(folder, ("%R\t1506\t1405\t1404", "%R\t1506\t1404\t1405")));
		var network = unified.schedule.network;
		int a1040 = network.activityCodeToId["A1040"], a1050 = network.activityCodeToId["A1050"];

		// With the reversed link A1050 precedes A1040 in the union, so their global ids swap
		// against the constants: A1050 gets 4 and A1040 gets 5.
		Assert.Equal((4, 5), (a1050, a1040));
		var forward = network.unifiedRels.rawArrayUnsafe.Single(r => r.predActId == a1040 && r.succActId == a1050);
		var backward = network.unifiedRels.rawArrayUnsafe.Single(r => r.predActId == a1050 && r.succActId == a1040);
		Assert.Equal(new[] { true, false, true }, PerSnapshot(unified, s => s.relationshipExists[forward.id]));
		Assert.Equal(new[] { false, true, false }, PerSnapshot(unified, s => s.relationshipExists[backward.id]));
		Assert.Equal(forward.id, network.unifiedPredHandles[a1050].offset);
	}

	[Fact]
	public void AligningRoundsOffHourActualsAndRemainingDurations()
	{
		using var folder = new DaFolder();
		// The edit puts A1040's start at 08:20 and its remaining duration at 16.25 h, i.e. 10 *
		// 1440 + 500 and 975 minutes.
		var loaded = LoadEdited(folder, ("Excavation\t16\t32\t2024-01-11 08:00", "Excavation\t16.25\t32\t2024-01-11 08:20"));
		var asGiven = Unify(loaded);
		// The same loaded dataset rebuilt with every field copied except the one argument set to
		// true, so only that flag differs between the two unify runs.
		var aligned = Unify(new ScheduleCaching.LoadedDataset(loaded.snapshotsToLoad, loaded.projectInfos, loaded.snapshotCacheIds, loaded.schedules,
			loaded.schedulesWithConvertedRdas, loaded.schedulesWithUnconvertedRdas, true, loaded.baseDate, loaded.datasetIdForCalloutPersistence, loaded.time));

		Assert.False(asGiven.snapshotsWereAligned);
		Assert.Equal((10 * 1440 + 500, 975), (asGiven.snapshots[1].activityActualStart[A1040], asGiven.snapshots[1].activityRemainingDuration[A1040]));
		Assert.True(aligned.snapshotsWereAligned);
		// Aligned, both values land on the hour: 08:20 becomes 08:00 and 975 becomes 960.
		Assert.Equal((10 * 1440 + 480, 960), (aligned.snapshots[1].activityActualStart[A1040], aligned.snapshots[1].activityRemainingDuration[A1040]));
		// Only update 2's A1040 gets an entry, recording the new start and remaining duration and
		// no actual finish.
		var entry = Assert.Single(aligned.snapshots[1].alignedActivities);
		Assert.Equal((A1040, 10 * 1440 + 480, false, 960), (entry.activity, entry.actualStart.Value, entry.actualFinish.IsSome, entry.remainingDuration.Value));
		Assert.Empty(aligned.snapshots[0].alignedActivities);
		Assert.Empty(aligned.snapshots[2].alignedActivities);
	}

	[Fact]
	public void TheVirtualNetworkAddsLagConstraintExternalStartAndResumeActivities()
	{
		using var folder = new DaFolder();
		// Update 2 gives A1090 a Finish On constraint, A1050 an external early start and A1040 a suspension.
		var unified = Unify(LoadEdited(folder,
			("early_end_date\n", "early_end_date\tcstr_type\tcstr_date\texternal_early_start_date\tsuspend_date\tresume_date\n"),
			("Handover\t0\t0\t\t\t2024-02-05 16:00\t2024-02-05 16:00", "Handover\t0\t0\t\t\t2024-02-05 16:00\t2024-02-05 16:00\tCS_MEO\t2024-02-09 16:00"),
			("2024-01-17 08:00\t2024-01-25 16:00", "2024-01-17 08:00\t2024-01-25 16:00\t\t\t2024-01-18 08:00"),
			("2024-01-15 08:00\t2024-01-16 16:00", "2024-01-15 08:00\t2024-01-16 16:00\t\t\t\t2024-01-12 16:00\t2024-01-15 08:00")));
		var s = unified.snapshots[1];
		// The constraint packs the date, Fri 9 Feb 16:00 as day 39, shifted left 3 bits with 4 in
		// the low 3 bits.
		Assert.Equal(((39 * 1440 + 960) << 3) | 4, s.activityCalculationConstraint[A1090]);
		// Update 1 has no constraint column, and 0 is what it holds.
		Assert.Equal(0, unified.snapshots[0].activityCalculationConstraint[A1090]);
		Assert.Equal((17 * 1440 + 480, true), (s.activityExternalEarlyStarts[A1050].Date, s.activityExternalEarlyStarts[A1050].IsExplicit));
		Assert.Equal(17 * 1440 + 480, s.activityExplicitExternalEarlyStarts[A1050]);
		// Suspended Fri 12 Jan 16:00 and resumed Mon 15 Jan 08:00, as days 11 and 14.
		Assert.Equal((11 * 1440 + 960, 14 * 1440 + 480), s.activitySuspendResume[A1040]);

		var vn = unified.schedule.virtualNetwork;
		var kinds = vn.activityDescriptions.rawArrayUnsafe.Select(d => (d.Type, d.AsActivity)).ToArray();
		// The 11 activities, a lag activity for each of the 4 lagged links, then per activity.
		var rel = unified.schedule.network.unifiedRels.rawArrayUnsafe;
		// Virtual activities 0 to 10 are the real ones by id; 11 to 14 are lag activities whose
		// AsActivity is an index into unifiedRels; 15 to 17 are the extras.
		Assert.Equal(Enumerable.Range(0, 11).Select(a => (Types.VirtualActivityType.Activity, a)), kinds.Take(11));
		Assert.Equal(new[] { (A1010, A1020), (A1060, A1070), (A1060, A1100), (A1060, A1080) }, kinds.Skip(11).Take(4).Select(k => (rel[k.AsActivity].predActId, rel[k.AsActivity].succActId)));
		Assert.Equal(new[] { (Types.VirtualActivityType.Resume, A1040), (Types.VirtualActivityType.ExternalStart, A1050), (Types.VirtualActivityType.Constraint, A1090) }, kinds.Skip(15));
		// 18 = 11 + 4 + 3 activities; 21 relationships, with each lagged link split in two through
		// its lag activity.
		Assert.Equal((18, 21), (vn.numActivities, vn.numRelationships));
		Types.VirtualRel[] predsOf(int v) => vn.predRels.rawArrayUnsafe.Skip(vn.predHandles[v].offset).Take(vn.predHandles[v].count).ToArray();
		// SS with a lag: from A1010's start into the lag, then from the lag's finish to A1020's start.
		Assert.Equal((A1010, RelationshipType.SS), (predsOf(11).Single().predActId, predsOf(11).Single().relType));
		// The lag's outgoing link keeps the original relationship's id as globalId.
		Assert.Equal((11, RelationshipType.FS, rel[kinds[11].AsActivity].id), (predsOf(A1020).Single().predActId, predsOf(A1020).Single().relType, predsOf(A1020).Single().globalId));
		// FF with a lag: from A1060's finish into the lag, and from the lag's finish to A1080's finish.
		Assert.Equal(new[] { (14, RelationshipType.FF), (A1070, RelationshipType.FS), (A1100, RelationshipType.FS) }, predsOf(A1080).Select(r => (r.predActId, r.relType)));
		Assert.Equal((A1060, RelationshipType.FS), (predsOf(14).Single().predActId, predsOf(14).Single().relType));
		// The constraint activity's link into A1090 has globalId -1, having no unified
		// relationship behind it.
		Assert.Equal((17, RelationshipType.FF, -1), (predsOf(A1090).Last().predActId, predsOf(A1090).Last().relType, predsOf(A1090).Last().globalId));
		Assert.Contains((16, RelationshipType.FS), predsOf(A1050).Select(r => (r.predActId, r.relType)));
		Assert.Contains((15, RelationshipType.FS), predsOf(A1040).Select(r => (r.predActId, r.relType)));
		// Virtual relationship ids run 0 to 20 in the order of predRels.
		Assert.Equal(Enumerable.Range(0, 21), vn.predRels.rawArrayUnsafe.Select(r => r.id));
	}

	[Fact]
	public void ResourceDependentActivitiesOfAConvertedScheduleAreListedAsMigrated()
	{
		using var folder = new DaFolder();
		// Changing A1050's task type in update 2 makes it resource dependent in that snapshot
		// only.
		var unified = Unify(LoadEdited(folder, ("TT_Task\tTK_NotStart\tA1050", "TT_Rsrc\tTK_NotStart\tA1050")));

		Assert.Equal(new[] { 0, 1, 0 }, PerSnapshot(unified, s => s.migratedResourceDependentActivities.Length));
		Assert.Equal(A1050, unified.snapshots[1].migratedResourceDependentActivities.Single());
		Assert.Equal(ActivityType.ResourceDependent, unified.snapshots[1].activityType[A1050]);
	}
}
