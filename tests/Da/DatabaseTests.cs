/*
 * Tests the Database module, each test in its own fresh DaFolder: migrating twice, global and
 * per-dataset settings, arrowset ids, stored scenarios and the cache of parsed schedules. Each
 * test writes through one Database function and reads back through another, so a write and its
 * read are checked together. The test with the unreachable path needs no folder. Each folder is
 * disposed when its test ends, which deletes its files.
 */
using System;
using System.Linq;
using System.Threading;
using Da;
using Drarotro;
using Microsoft.Data.Sqlite;
using Microsoft.FSharp.Core;
using Xunit;

namespace Tests.Da;

public class DatabaseTests
{
	/// <summary>
	/// Period bounds a week apart, shared by the arrowset tests; one of them shifts the period a
	/// week on for its second arrowset.
	/// </summary>
	static readonly DateTime Start = new DateTime(2024, 1, 8, 8, 0, 0);
	static readonly DateTime Finish = new DateTime(2024, 1, 15, 8, 0, 0);

	[Fact]
	public void FreshFilesMigrateAndMigrateAgainWithoutLosingData()
	{
		using var folder = new DaFolder();
		// The constructor has already migrated the new files. The setting written next must
		// survive a second migration of the same files.
		Assert.True(folder.Migration.IsOk);
		Database.tryWriteGlobalSetting(folder.Metadata, "gantt columns", "a,b");

		// Migrating files that are already current must succeed and keep their rows, which the
		// setting read back afterwards shows.
		Assert.True(Database.createOrUpdateDatabases(folder.Metadata).IsOk);
		Assert.Equal("a,b", Database.tryReadGlobalSetting(folder.Metadata, "gantt columns").Value);
		using var cache = new SqliteConnection(folder.Metadata.connStrings.cache);
		cache.Open();
		using var mode = new SqliteCommand("PRAGMA journal_mode;", cache);
		Assert.Equal("wal", mode.ExecuteScalar());
	}

	[Fact]
	public void SettingsAreReadBackPerKeyAndPerDataset()
	{
		using var folder = new DaFolder();
		var md = folder.Metadata;
		var dataset = Guid.NewGuid();
		// On new files a key that was never written reads as None.
		Assert.True(Database.tryReadGlobalSetting(md, "user default encoding code page").IsNone);

		// Two writes to one key. The read below expects the later value, so a second write
		// replaces the first rather than adding a row beside it.
		Database.tryWriteGlobalSetting(md, "user default encoding code page", "1252");
		Database.tryWriteGlobalSetting(md, "user default encoding code page", "1250");
		Database.tryWriteDatasetSetting(md, dataset, "treat irregular actuals as progress", "true");

		Assert.Equal("1250", Database.tryReadGlobalSetting(md, "user default encoding code page").Value);
		Assert.Equal("true", Database.tryReadDatasetSetting(md, dataset, "treat irregular actuals as progress").Value);
		// A dataset setting is found only under its own dataset id, and it does not appear among
		// global settings with the same key.
		Assert.True(Database.tryReadDatasetSetting(md, Guid.NewGuid(), "treat irregular actuals as progress").IsNone);
		Assert.True(Database.tryReadGlobalSetting(md, "treat irregular actuals as progress").IsNone);
	}

	[Fact]
	public void AnUnreachableDatabaseReadsAsNoSetting()
	{
		// The directory does not exist. The write must not throw, and the read reports no setting
		// rather than an error.
		var md = new Types.DatabaseMetadata(new Types.ConnectionStrings("Data Source=/nonexistent/dir/main.db", "Data Source=/nonexistent/dir/cache.db"), "", "");
		Database.tryWriteGlobalSetting(md, "gantt columns", "a");
		Assert.True(Database.tryReadGlobalSetting(md, "gantt columns").IsNone);
	}

	[Fact]
	public void TheSameArrowsetGivesOneIdAndOtherArrowsAnother()
	{
		using var folder = new DaFolder();
		var dataset = Guid.NewGuid();
		var arrows = new byte[] { 1, 2, 3 };

		// The same dataset, period and arrow bytes (a new but equal array) must give the same id.
		// Changing the bytes or the period gives a new one.
		var first = Database.getOrCreateArrowset(folder.Metadata, dataset, Start, Finish, 2, arrows);
		var again = Database.getOrCreateArrowset(folder.Metadata, dataset, Start, Finish, 2, new byte[] { 1, 2, 3 });
		var other = Database.getOrCreateArrowset(folder.Metadata, dataset, Start, Finish, 2, new byte[] { 1, 2 });
		var otherPeriod = Database.getOrCreateArrowset(folder.Metadata, dataset, Finish, Finish.AddDays(7), 2, arrows);

		Assert.Equal(first, again);
		// A distinct count of 3 means that first, other and otherPeriod all differ.
		Assert.Equal(3, new[] { first, other, otherPeriod }.Distinct().Count());
	}

	[Fact]
	public void ScenariosAreStoredPerArrowsetAndTheirNamesUpdated()
	{
		using var folder = new DaFolder();
		var arrowset = Database.getOrCreateArrowset(folder.Metadata, Guid.NewGuid(), Start, Finish, 2, new byte[] { 9 });
		// The scenario is created under the arrowset. Its name and description are then replaced,
		// while its flags and arrow bytes stay.
		var id = Database.createScenario(folder.Metadata, arrowset, "Scenario 1", "", true, false, new byte[] { 0, 4 });

		Database.updateScenarioMetadata(folder.Metadata, id, "Without the late start", "excludes arrow 4");

		var stored = Assert.Single(Database.readScenarios(folder.Metadata, arrowset));
		// F# record equality compares the byte array element by element, so the stored arrows must
		// equal { 0, 4 }.
		Assert.Equal(new Database.PersistedScenario(id, "Without the late start", "excludes arrow 4", true, false, new byte[] { 0, 4 }), stored);
		// The id one past the arrowset holds no scenarios, which shows that reads are filtered by
		// arrowset.
		Assert.Empty(Database.readScenarios(folder.Metadata, arrowset + 1));
	}

	[Fact]
	public void AParsedScheduleIsReadBackFromTheCache()
	{
		using var folder = new DaFolder();
		// ValueNone passes no encoding. The first normal project of update2 is parsed, and that
		// parse is what gets cached.
		var project = XerParser.ParseProjectInfos(FSharpValueOption<System.Text.Encoding>.ValueNone, DaFolder.Xer("update2.xer")).ResultValue.normalProjects[0];
		var parsed = XerParser.ParseSchedule(CancellationToken.None, FSharpValueOption<System.Text.Encoding>.ValueNone, XerParser.Options.Default, project).ResultValue;
		var cacheId = Guid.NewGuid();
		// Before any write, the cache id finds nothing.
		Assert.True(Database.tryReadCachedParsedSchedule(folder.Metadata, project, cacheId).IsNone);

		Database.tryWriteCachedParsedSchedule(folder.Metadata, project, cacheId, parsed);
		var cached = Database.tryReadCachedParsedSchedule(folder.Metadata, project, cacheId).Value;

		// The read returns a new object built from the database. The checks that follow compare it
		// field by field: activities, relationships, data date, calendar shifts and options.
		Assert.NotSame(parsed, cached);
		var acts = cached.Schedule.Activities.rawArrayUnsafe;
		Assert.Equal(parsed.Schedule.Activities.rawArrayUnsafe.Select(a => (a.Code, a.Name, a.ActivityType)), acts.Select(a => (a.Code, a.Name, a.ActivityType)));
		Assert.Equal(parsed.Schedule.Relationships.rawArrayUnsafe.Select(r => (r.PredecessorId, r.SuccessorId, r.RelType, r.Lag)),
			cached.Schedule.Relationships.rawArrayUnsafe.Select(r => (r.PredecessorId, r.SuccessorId, r.RelType, r.Lag)));
		Assert.Equal(parsed.Schedule.ProjectInfo.DataDate, cached.Schedule.ProjectInfo.DataDate);
		Assert.Equal(parsed.Schedule.Calendars.rawArrayUnsafe[0].StandardShifts.Select(d => d.Length), cached.Schedule.Calendars.rawArrayUnsafe[0].StandardShifts.Select(d => d.Length));
		Assert.Equal(parsed.Schedule.SchedulingOptions, cached.Schedule.SchedulingOptions);
		// An unknown cache id for the same project reads nothing.
		Assert.True(Database.tryReadCachedParsedSchedule(folder.Metadata, project, Guid.NewGuid()).IsNone);
	}
}
