/*
 * Tests DelayCalculation.loadDataset: ordering updates by data date, the base date, cache ids,
 * refusing unsupported or broken schedules, and reading a second load from the parse cache.
 * Refusal pairs a loadable update with the file under test, so the single problem reported must
 * belong to that file.
 */
using System;
using System.Linq;
using System.Threading;
using Da;
using Drarotro;
using Xunit;
using static Da.ScheduleCaching;

namespace Tests.Da;

// The updates of tests/Da/Xer: data dates 2024-01-08, 01-15 and 01-22; the project starts on
// 2024-01-01 08:00 with A1000's actual start. The refusal files are update1 with one change.
public class LoadTests
{
	/// <summary>
	/// Loads update2 together with the file. The load must fail with exactly one problem, whose
	/// snapshot comes from the file, and that problem's failure is returned for the caller to
	/// match.
	/// </summary>
	static LoadFailure Refusal(DaFolder folder, string file)
	{
		var result = DelayCalculation.loadDataset(folder.Context(), CancellationToken.None, DaFolder.Snapshots("update2.xer", file));
		Assert.True(result.IsError);
		var (snapshot, failure) = Assert.Single(result.ErrorValue.problemsByProject);
		Assert.EndsWith(file, snapshot.projectInfo.ContainingFile);
		return failure;
	}

	[Fact]
	public void UpdatesLoadInDataDateOrderFromTheMidnightBeforeTheEarliestDate()
	{
		using var folder = new DaFolder();
		// The files are given out of order, and the result is sorted by data date.
		var dataset = folder.Load("update3.xer", "update1.xer", "update2.xer");

		Assert.Equal(new[] { 8, 15, 22 }, dataset.projectInfos.rawArrayUnsafe.Select(p => p.DataDate.Day));
		Assert.Equal(new[] { "update1.xer", "update2.xer", "update3.xer" },
			dataset.snapshotsToLoad.rawArrayUnsafe.Select(s => System.IO.Path.GetFileName(s.projectInfo.ContainingFile)));
		// Each update has ten activities. Only the last one is checked for A1100.
		Assert.Equal(new[] { 10, 10, 10 }, dataset.schedules.rawArrayUnsafe.Select(s => s.Activities.rawArrayUnsafe.Length));
		Assert.Contains(dataset.schedules.rawArrayUnsafe[2].Activities.rawArrayUnsafe, a => a.Code == "A1100");
		// The base date is the midnight before the earliest date, which is the project start at
		// 08:00 on the 1st.
		Assert.Equal(new DateTime(2024, 1, 1), dataset.baseDate);
		// Each snapshot gets its own cache id, and all three differ.
		Assert.Equal(3, dataset.snapshotCacheIds.rawArrayUnsafe.Distinct().Count());
		Assert.Empty(dataset.schedulesWithUnconvertedRdas);
	}

	[Fact]
	public void ACalendarWithoutWorkHoursIsRefused()
	{
		using var folder = new DaFolder();
		var failure = Assert.IsType<LoadFailure.HasCalendarWithNoWorkHours>(Refusal(folder, "no_work_hours.xer"));
		Assert.Equal("NO WORK HOURS", failure.Item.Name);
	}

	[Fact]
	public void ActualDatesIsRefusedWithItsFeatureNamedAndRetainedLogicIsAnalysed()
	{
		using var folder = new DaFolder();
		var failure = Assert.IsType<LoadFailure.UsesUnsupportedFeatures>(Refusal(folder, "actual_dates.xer"));
		// The second item of the description ends with a bullet that names the unsupported mode.
		Assert.EndsWith("• The Actual Dates progress scheduling mode", DatasetManagement.describeLoadFailure(failure).Item2);

		// A Retained Logic schedule loads and is analysed. Its two snapshots give one period.
		var loaded = folder.Load("update2.xer", "retained_logic.xer");
		Assert.Equal(ProgressedSchedulingMode.RetainedLogic, loaded.schedules.rawArrayUnsafe[0].SchedulingOptions.ProgressedSchedulingMode);
		Assert.Single(PipelineTests.Run(folder, loaded).Item3.periodResults.rawArrayUnsafe);
	}

	[Fact]
	public void ACycleIsRefusedWithItsActivities()
	{
		using var folder = new DaFolder();
		var failure = Assert.IsType<LoadFailure.HasCycle>(Refusal(folder, "cycle.xer"));
		// The codes are sorted, so the check holds whatever order the cycle is reported in.
		Assert.Equal(new[] { "A1040", "A1050" }, failure.Item.Select(a => a.Code).OrderBy(c => c));
	}

	[Fact]
	public void AnUnreadableScheduleIsRefusedWithTheParseError()
	{
		using var folder = new DaFolder();
		var failure = Assert.IsType<LoadFailure.ParseError>(Refusal(folder, "unreadable.xer"));
		// The parse error carries the name of the calendar it could not read.
		Assert.Equal("Standard 5 Day", Assert.IsType<XerParser.ParseScheduleError.BadCalendarData>(failure.Item).calendarName);
	}

	[Fact]
	public void EveryRefusedScheduleIsReported()
	{
		using var folder = new DaFolder();
		var result = DelayCalculation.loadDataset(folder.Context(), CancellationToken.None,
			DaFolder.Snapshots("cycle.xer", "update2.xer", "no_work_hours.xer"));
		// Two of the three files are refused and both are reported, but update2 is not. The tags
		// are sorted descending, so the order of the report does not matter.
		Assert.Equal(new[] { 3, 2 }, result.ErrorValue.problemsByProject.Select(p => p.Item2.Tag).OrderByDescending(t => t));
	}

	[Fact]
	public void ASecondLoadReadsTheCachedParseInsteadOfTheFile()
	{
		using var folder = new DaFolder();
		// The first load parses both files and fills the cache under their snapshot cache ids.
		var first = folder.Load("update1.xer", "update2.xer");
		// The cached parse of update2 is swapped for update3's: a load that parsed the file again
		// would not see A1100.
		var update3 = folder.Load("update3.xer").schedules.rawArrayUnsafe[0];
		// The project info and cache id of update2, which is second by data date.
		var project = global::Da.Helpers.convertToProjectInfo(first.projectInfos.rawArrayUnsafe[1]);
		var cached = Database.tryReadCachedParsedSchedule(folder.Metadata, project, first.snapshotCacheIds.rawArrayUnsafe[1]).Value;
		// Keeps the cached advanced-feature stats and replaces only the schedule.
		Database.tryWriteCachedParsedSchedule(folder.Metadata, project, first.snapshotCacheIds.rawArrayUnsafe[1],
			new XerParser.Output(update3, cached.AdvancedFeatureStats));

		var second = folder.Load("update1.xer", "update2.xer");

		// The same files give the same cache ids, so the second load finds the replaced entry.
		Assert.Equal(first.snapshotCacheIds, second.snapshotCacheIds);
		Assert.DoesNotContain(first.schedules.rawArrayUnsafe[1].Activities.rawArrayUnsafe, a => a.Code == "A1100");
		Assert.Contains(second.schedules.rawArrayUnsafe[1].Activities.rawArrayUnsafe, a => a.Code == "A1100");
	}
}
