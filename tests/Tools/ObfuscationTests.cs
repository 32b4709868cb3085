/*
 * Tests the tool that rewrites .xer files with their names replaced: the DEMO updates must parse
 * back with the same counts, types, durations, dates and links while no original activity, WBS,
 * calendar or project name appears anywhere in the text, and one activity must get the same new
 * code in every file. Failing inputs are counted and logged, and no schedule file is written for
 * any input. A schedule cut off before its TASK table is refused with the table's name. The
 * dataset dialog writes its files into a folder beside the first dropped file. Inputs are copied
 * into a ToolFolder, and the originals are read back from the fixtures through Data.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Da;
using Drarotro;
using Tests.Da;
using Xunit;
using static Tests.Tools.ToolFolder;
using Msg = Da.DatasetManagement.Msg;

namespace Tests.Tools;

// DatasetManagement.obfuscateFiles with Drarotro.XerObfuscator, and the dialog's ObfuscateDataset.
public class ObfuscationTests
{
	/// <summary>
	/// Order matters: each output name carries the input's position (update1-0000 and so on), and
	/// the first test pairs inputs with outputs by that position.
	/// </summary>
	static readonly string[] Updates = { "update1.xer", "update2.xer", "update3.xer" };

	/// <summary>The names the DEMO updates carry: activity IDs and names, WBS codes and names, the calendar, the project.</summary>
	static string[] Names(Schedule s) =>
		s.Activities.rawArrayUnsafe.SelectMany(a => new[] { a.Code, a.Name })
			.Concat(s.WbsNodes.rawArrayUnsafe.SelectMany(w => new[] { w.ShortCode, w.Name }))
			.Concat(s.Calendars.rawArrayUnsafe.Select(c => c.Name))
			.Append(s.ProjectInfo.ProjectId).Append(s.ProjectInfo.ProjectName).Distinct().ToArray();

	/// <summary>The schedule without its names: counts, types, durations, dates and the links by position.</summary>
	static string[] Structure(Schedule s) =>
		new[] { $"{s.Activities.rawArrayUnsafe.Length} activities {s.Relationships.rawArrayUnsafe.Length} links {s.WbsNodes.rawArrayUnsafe.Length} WBS nodes {s.ProjectInfo.DataDate}" }
			.Concat(s.Activities.rawArrayUnsafe.Select(a => $"{a.ActivityType} {a.OriginalDuration} {a.RemainingDuration} {a.PhysicalPercentComplete} {a.ActualStart} {a.ActualFinish} {a.EarlyStart} {a.EarlyFinish} wbs {a.WbsNodeId} cal {a.CalendarId}"))
			.Concat(s.Relationships.rawArrayUnsafe.Select(r => $"{r.PredecessorId} {r.RelType} {r.Lag} {r.SuccessorId}"))
			.ToArray();

	[Fact]
	public void Obfuscated_updates_keep_their_structure_lose_their_names_and_agree_with_each_other()
	{
		using var folder = new ToolFolder();
		string input = folder.CopyIn("in", Updates);
		string output = folder.Sub("out");
		string[] files = Updates.Select(f => Path.Combine(input, f)).ToArray();
		// The return value is the number of files that failed; the failing-file test below gets 2
		// from the same call.
		Assert.Equal(0, DatasetManagement.obfuscateFiles(output, files));
		string[] outputs = { "update1-0000.xer", "update2-0001.xer", "update3-0002.xer" };
		// Exactly one renamed .xer per input plus the log; both sides are sorted because
		// Directory.GetFiles gives no fixed order.
		Assert.Equal(outputs.Append("obfuscation-log.txt").OrderBy(f => f), Directory.GetFiles(output).Select(Path.GetFileName).OrderBy(f => f));
		var codes = new System.Collections.Generic.List<string[]>();
		foreach (var (source, obfuscated) in Updates.Zip(outputs))
		{
			// The fixture is parsed, not the copy in the input folder; the two hold the same text.
			var before = Schedules(Data(source)).Single();
			var after = Schedules(Path.Combine(output, obfuscated)).Single();
			// Structure holds only counts, values and ids by position, so this passes only if
			// every activity and link keeps its place and its values.
			Assert.Equal(Structure(before), Structure(after));
			string text = File.ReadAllText(Path.Combine(output, obfuscated));
			// The search runs over the raw file text, so a name kept in a field the parser skips
			// still fails the test.
			Assert.All(Names(before), name => Assert.DoesNotContain(name, text));
			Assert.DoesNotContain("Administrator", text);
			// The header keeps its tab-separated fields, the user's emptied.
			Assert.Equal(File.ReadLines(Data(source)).First().Replace("\tadmin\tAdministrator\tdbxDatabaseNoName\t", "\t\t\t\t"), text.Split("\r\n")[0]);
			// An activity keeps its new ID from update to update.
			codes.Add(before.Activities.rawArrayUnsafe.Select(a => a.Code + "=" + after.Activities.rawArrayUnsafe[a.Id].Code).ToArray());
			// In each output, the project's new ID is also the short code of the first WBS node.
			Assert.Equal(after.ProjectInfo.ProjectId, after.WbsNodes.rawArrayUnsafe[0].ShortCode);
		}
		// One new ID an old one, and the other way round, across the three files.
		var pairs = codes.SelectMany(c => c).Distinct().Select(c => c.Split('=')).ToArray();
		// Each entry is an "old=new" pair, kept once however many files it appears in. If an old
		// code got two new codes, say A1000=X1 in one file and A1000=X2 in another, there would be
		// two pairs but one distinct old code, and the counts would differ.
		Assert.Equal(pairs.Length, pairs.Select(p => p[0]).Distinct().Count());
		// The same check the other way round: no two old codes share a new one.
		Assert.Equal(pairs.Length, pairs.Select(p => p[1]).Distinct().Count());
		string[] log = File.ReadAllLines(Path.Combine(output, "obfuscation-log.txt"));
		// The log holds a "gathered" line for each input, then one blank line, then a "completed"
		// line with its output path for each input; every line ends in a space.
		Assert.Equal(files.Select(f => $"fields gathered successfully: \"{f}\" ")
			.Append("")
			.Concat(files.Zip(outputs, (f, o) => $"obfuscation completed successfully: \"{f}\" -> \"{Path.Combine(output, o)}\" ")), log);
	}

	[Fact]
	public void A_file_that_is_no_schedule_or_is_missing_is_counted_and_logged_and_nothing_is_written()
	{
		using var folder = new ToolFolder();
		string input = folder.CopyIn("in", "update1.xer");
		string notes = Path.Combine(input, "notes.xer");
		File.WriteAllText(notes, "not a schedule");
		string missing = Path.Combine(input, "missing.xer");
		string output = folder.Sub("out");
		// notes.xer has no valid header and missing.xer does not exist, so two failures; update1
		// is gathered, yet the next assertion shows that nothing but the log is written.
		Assert.Equal(2, DatasetManagement.obfuscateFiles(output, new[] { Path.Combine(input, "update1.xer"), notes, missing }));
		Assert.Equal(new[] { "obfuscation-log.txt" }, Directory.GetFiles(output).Select(Path.GetFileName));
		Assert.Equal(new[]
		{
			$"fields gathered successfully: \"{Path.Combine(input, "update1.xer")}\" ",
			$"fields could not be gathered because the file had an invalid header (is this actually an .xer file?): \"{notes}\" ",
			$"fields could not be gathered because the file could not be found: \"{missing}\" ",
		}, File.ReadAllLines(Path.Combine(output, "obfuscation-log.txt")));
	}

	[Fact]
	public void A_file_without_an_activity_table_is_refused_by_name()
	{
		using var folder = new ToolFolder();
		string input = folder.Sub("in");
		string noTasks = Path.Combine(input, "no_tasks.xer");
		// Keeps every line before the TASK table's header and closes the file with %E, so TASK and
		// every table after it are gone.
		File.WriteAllLines(noTasks, File.ReadAllLines(Data("update1.xer")).TakeWhile(l => l != "%T\tTASK").Append("%E"));
		// Five empty sets are passed for the scan to fill; it stops with TableIsMissing carrying
		// the missing table's name instead of a result.
		var scan = XerObfuscator.gatherSensitiveByteStrings(CancellationToken.None, new ByteStringSet(), new ByteStringSet(), new ByteStringSet(), new ByteStringSet(), new ByteStringSet(), noTasks);
		Assert.Equal("TASK", Assert.IsType<XerObfuscator.ObfuscateScheduleError.TableIsMissing>(scan.ErrorValue).Item);
	}

	[Fact]
	public void The_dialog_obfuscates_its_included_files_beside_the_first_one()
	{
		using var folder = new ToolFolder();
		using var daFolder = new DaFolder();
		using var driver = new DialogDriver(daFolder);
		string input = folder.CopyIn("in", "update1.xer", "update2.xer");
		driver.SendAndRun(Msg.NewDropFiles(new[] { Path.Combine(input, "update1.xer"), Path.Combine(input, "update2.xer") }), 36);
		driver.Send(Msg.ObfuscateDataset);
		string outputDir = Path.Combine(input, "SDA Obfuscated Files");
		// The processing message is already set once Send returns, before the work has finished.
		Assert.Equal($"Obfuscating 2 file(s) to folder \"{outputDir}\"...", driver.Model.processingMessage.Value);
		// The completed message is handed back to the dialog by hand, and only then is the
		// processing message cleared.
		var completed = (DatasetManagement.Msg.ObfuscateDatasetCompleted)driver.RunUntil(35);
		Assert.Equal((outputDir, 0), (completed._outputDir, completed._filesWithError));
		driver.Send(completed);
		Assert.Null(driver.Model.processingMessage);
		Assert.Equal(2, Directory.GetFiles(outputDir, "*.xer").Length);
	}
}
