/*
 * Round-trips a pane's state and the Gantt's columns through their setting text, checks that
 * malformed pane or column text reads back as ValueNone, and creates the data folder twice in a
 * temporary directory to see the databases, the cache folder and a written setting survive the
 * second call.
 */
using System;
using System.IO;
using Da;
using Xunit;

namespace Tests.Da;

// The program shell's pieces that load no WPF type: the layout's text forms in the global
// settings, the data folder and its databases.
public class ShellTests
{
	[Fact]
	public void PaneStatesAndGanttColumnsReadBackFromTheirText()
	{
		var pane = new Program.ScreenPaneState(false, 212.5);
		// A collapsed pane 212.5 wide gives "collapsed;212.5", and reading that text back yields
		// an equal state.
		Assert.Equal("collapsed;212.5", Serialization.ScreenPaneState.serialize(pane));
		Assert.Equal(pane, Serialization.ScreenPaneState.deserialize(Serialization.ScreenPaneState.serialize(pane)).Item);

		var columns = new[] { new global::Da.Shared.GanttColumn("Activity ID", 80), new global::Da.Shared.GanttColumn("a=b", 1.25) };
		// The name "a=b" holds the same sign that separates name and width in "Activity ID=80"
		// below, so its round trip checks the name comes back whole.
		Assert.Equal(columns, Serialization.GanttColumns.deserialize(Serialization.GanttColumns.serialize(columns)).Item);
		// An empty column list reads back as an empty list, not as ValueNone.
		Assert.Empty(Serialization.GanttColumns.deserialize(Serialization.GanttColumns.serialize(Array.Empty<global::Da.Shared.GanttColumn>())).Item);
	}

	/// <summary>
	/// Each text fails differently: an unknown state word, a width that is not a number, and no
	/// width at all.
	/// </summary>
	[Theory]
	[InlineData("open;10")]
	[InlineData("expanded;wide")]
	[InlineData("expanded")]
	public void AnotherPaneTextIsNoState(string text) =>
		Assert.True(Serialization.ScreenPaneState.deserialize(text).IsValueNone);

	[Fact]
	public void AGanttColumnLineWithoutItsWidthMakesNoColumns() =>
		Assert.True(Serialization.GanttColumns.deserialize("Activity ID=80\nName").IsValueNone);

	[Fact]
	public void TheDataFolderIsMadeWithBothDatabasesMigrated()
	{
		// A fresh GUID-named parent keeps runs apart, and the finally block deletes that parent
		// along with "data".
		var dir = Path.Combine(Path.GetTempPath(), "da-" + Guid.NewGuid().ToString("N"), "data");
		try
		{
			var (metadata, migration) = AppSetup.createDatabases(dir);
			Assert.True(migration.IsOk);
			Assert.True(File.Exists(Path.Combine(dir, "main.db")));
			Assert.True(File.Exists(Path.Combine(dir, "cache.db")));
			Assert.True(Directory.Exists(metadata.parsedSchedulesCacheFolder));
			Database.tryWriteGlobalSetting(metadata, "timeline pane", "expanded;300");
			// a second start finds the databases in place and keeps what they hold
			Assert.True(AppSetup.createDatabases(dir).Item2.IsOk);
			Assert.Equal("expanded;300", Database.tryReadGlobalSetting(metadata, "timeline pane").Item);
		}
		finally
		{
			// Pooled SQLite connections can keep the database files open and make the delete fail,
			// so the pools are cleared first.
			Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
			Directory.Delete(Path.GetDirectoryName(dir), true);
		}
	}
}
