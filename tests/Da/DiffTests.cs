/*
 * Checks the per-period diffs that DelayCalculation.diffDataset builds from a unified dataset: the
 * actual starts and finishes each update reports, remaining durations before and after, forecast
 * revisions, and how a moved actual start is classed. Each test loads its files into its own
 * DaFolder, unifies them, then diffs. Dates are compared as minutes from the unified schedule's
 * base date.
 */
using System;
using System.Linq;
using System.Threading;
using Da;
using Xunit;

namespace Tests.Da;

// The diffs of the three updates (tests/Da/Xer): update2 reports A1020's finish (01-10 16:00) and
// A1040's start (01-11 08:00) and grows A1050; update3 reports A1040's finish (01-16 16:00) and
// A1050's start (01-17 08:00).
public class DiffTests
{
	/// <summary>
	/// Minutes from the unified base date to an hour of a January day. With a base date of midnight
	/// on the 1st, day 11 hour 8 gives 10 × 1440 + 480 = 14880.
	/// </summary>
	static int Minutes(ScheduleCaching.UnifiedDataset unified, int day, int hour) =>
		(int)(new DateTime(2024, 1, day, hour, 0, 0) - unified.schedule.baseDate).TotalMinutes;

	static ScheduleCaching.UnifiedDataset Unify(ScheduleCaching.LoadedDataset loaded) => DelayCalculation.unifyDataset(CancellationToken.None, loaded);

	[Fact]
	public void EachPeriodReportsTheNextUpdatesActualsAsTheyHappened()
	{
		using var folder = new DaFolder();
		var unified = Unify(folder.Load("update1.xer", "update2.xer", "update3.xer"));
		var id = unified.schedule.network.activityCodeToId;

		// Three updates give two diffs, with ids 0 and 1, one for each consecutive pair.
		var diffs = DelayCalculation.diffDataset(false, unified).diffs.rawArrayUnsafe;

		Assert.Equal(new[] { 0, 1 }, diffs.Select(d => d.id));
		Assert.Equal(new[] { (id["A1040"], Minutes(unified, 11, 8), false) }, diffs[0].startedActivities.Select(e => (e.activity, e.date, e.isIrregular)));
		Assert.Equal(new[] { (id["A1020"], Minutes(unified, 10, 16), false) }, diffs[0].finishedActivities.Select(e => (e.activity, e.date, e.isIrregular)));
		Assert.Equal(new[] { (id["A1050"], Minutes(unified, 17, 8)) }, diffs[1].startedActivities.Select(e => (e.activity, e.date)));
		Assert.Equal(new[] { (id["A1040"], Minutes(unified, 16, 16)) }, diffs[1].finishedActivities.Select(e => (e.activity, e.date)));
		// The growth shows first in A1050's remaining duration, read by activity id from the
		// states on each side of period 1.
		Assert.Equal((2400, 3360), (diffs[0].before.activityRemainingDuration[id["A1050"]], diffs[0].after.activityRemainingDuration[id["A1050"]]));
		Assert.Empty(diffs[0].actualStartsImproperlyChanged);
		// A1050, not started, is revised from 40 to 56 hours: a forecast revision of period 1 only.
		var forecast = Assert.Single(diffs[0].forecastDurationsChanged);
		// The previous and forecast minutes are 2400 and 3360. The original duration equals the
		// new forecast, 3360.
		Assert.Equal((id["A1050"], 2400, 3360, 3360), (forecast.activityIndex, forecast.previousDurationMinutes, forecast.forecastDurationMinutes, forecast.originalDurationMinutes));
		Assert.Empty(diffs[1].forecastDurationsChanged);
	}

	[Fact]
	public void AMovedActualStartIsProgressOnlyWhenIrregularActualsCount()
	{
		using var folder = new DaFolder();
		var unified = Unify(UnifyTests.LoadEdited(folder, ("A1010\tSite survey\t0\t24\t2024-01-01 08:00", "A1010\tSite survey\t0\t24\t2024-01-02 08:00")));
		var a1010 = unified.schedule.network.activityCodeToId["A1010"];

		// The first argument decides whether irregular actuals count as progress. Both diffs are
		// read for period 0 only.
		var strict = DelayCalculation.diffDataset(false, unified).diffs.rawArrayUnsafe[0];
		var lenient = DelayCalculation.diffDataset(true, unified).diffs.rawArrayUnsafe[0];

		// In the strict diff the moved start is reported only as an improper change, at its new
		// start of day 2, 8:00.
		var improper = Assert.Single(strict.actualStartsImproperlyChanged);
		Assert.Equal((a1010, Minutes(unified, 2, 8)), (improper.activityIdx, improper.afterStartDay.Value));
		Assert.Empty(strict.irregularActivityStarts);
		// A task's moved start is taken at its finish, 01-03 16:00, before the period.
		var irregular = Assert.Single(lenient.irregularActivityStarts);
		// Lenient diff: A1010's start is recorded as moving from day 1, 8:00 to day 3, 16:00.
		Assert.Equal((a1010, Minutes(unified, 1, 8), Minutes(unified, 3, 16)), (irregular.activity, irregular.fromDate, irregular.toDate));
		// The lenient diff still reports the improper change alongside the irregular start.
		Assert.Single(lenient.actualStartsImproperlyChanged);
	}
}
