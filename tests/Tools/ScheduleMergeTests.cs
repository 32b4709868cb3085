/*
 * Tests the schedule merge on the DEMO updates and on two projects that hold each other as stubs.
 * A single-file merge keeps the first project's ids and renumbers a later snapshot of the same
 * project, writes a shared calendar once, and replaces a stub with the full project while external
 * links still reach it. A by-date merge writes one file per data date. The tests also cover the
 * chosen encoding, Manual mode collapsing updates that share ids, the refusal messages, and the
 * view model's proceed command. Results are parsed back and compared through Describe, which
 * includes ids, or through Content, which goes by activity and WBS codes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Da;
using Da.Streams;
using Drarotro;
using Xunit;
using static Tests.Tools.ToolFolder;

namespace Tests.Tools;

// ScheduleMerge.mergeSchedules and the merge tool's view model, on the DEMO updates and on two
// files that hold each other's project as a stub (ext_a.xer, ext_b.xer).
public class ScheduleMergeTests
{
	/// <summary>
	/// Merge always uses UTF-8 and defaults to Auto; the encoding test calls mergeSchedules itself
	/// to pass code page 1252.
	/// </summary>
	static void Merge(string output, string input, ScheduleMerge.ScheduleMergeOutputMode outputMode, ScheduleMerge.ScheduleMergeMode mode = ScheduleMerge.ScheduleMergeMode.Auto) =>
		ScheduleMerge.mergeSchedules(CancellationToken.None, output, input, outputMode, mode, Encoding.UTF8);

	/// <summary>What a schedule holds, by activity ID rather than by the file's ids.</summary>
	static string[] Content(Schedule s) =>
		new[] { $"{s.ProjectInfo.ProjectId} '{s.ProjectInfo.ProjectName}' {s.ProjectInfo.DataDate} {s.Calendars.rawArrayUnsafe.Length} calendar(s) {s.WbsNodes.rawArrayUnsafe.Length} WBS node(s)" }
			.Concat(s.Activities.rawArrayUnsafe.Select(a => $"{a.Code} '{a.Name}' {a.ActivityType} {a.OriginalDuration} {a.RemainingDuration} {a.ActualStart} {a.ActualFinish} {a.EarlyStart} {a.EarlyFinish} wbs {s.WbsNodes[a.WbsNodeId].ShortCode}"))
			.Concat(s.Relationships.rawArrayUnsafe.Select(r => $"{s.Activities[r.PredecessorId].Code} {r.RelType} {r.Lag} {s.Activities[r.SuccessorId].Code}"))
			.ToArray();

	[Fact]
	public void Two_updates_merged_into_one_file_read_back_as_two_projects_with_their_activities()
	{
		using var folder = new ToolFolder();
		string input = folder.CopyIn("in", "update1.xer", "update2.xer");
		// The output folder is not created here: the merge creates it, and the refusal test relies
		// on a failed merge leaving it absent.
		string output = Path.Combine(folder.Dir, "out");
		Merge(output, input, ScheduleMerge.ScheduleMergeOutputMode.SingleFile);
		string merged = ScheduleMerge.singleFileOutputPath(output);
		// singleFileOutputPath names merged.xer inside the output folder, and it is the only file
		// written there.
		Assert.Equal(new[] { "merged.xer" }, Directory.GetFiles(output).Select(Path.GetFileName));
		var schedules = Schedules(merged);
		Assert.Equal(2, schedules.Length);
		var update1 = Schedules(Data("update1.xer"))[0];
		var update2 = Schedules(Data("update2.xer"))[0];
		// The first file keeps its ids; the second project, a different snapshot of DEMO, takes new ones.
		Assert.Equal(Describe(update1), Describe(schedules[0]));
		// Content names activities and WBS nodes by their codes, so it can compare the second
		// project even though its ids were renumbered.
		Assert.Equal(Content(update2), Content(schedules[1]));
		// The second project's own XerId also changed, and none of its activities reuses an XerId
		// of update1.
		Assert.NotEqual(update2.ProjectInfo.XerId, schedules[1].ProjectInfo.XerId);
		Assert.DoesNotContain(schedules[1].Activities.rawArrayUnsafe, a => update1.Activities.rawArrayUnsafe.Any(b => b.XerId == a.XerId));
		// The calendar both files share is written once.
		Assert.Single(File.ReadAllLines(merged), l => l.StartsWith("%R\t901\t"));
	}

	[Fact]
	public void By_data_date_each_date_gets_its_file()
	{
		using var folder = new ToolFolder();
		string input = folder.CopyIn("in", "update1.xer", "update2.xer", "update3.xer");
		string output = Path.Combine(folder.Dir, "out");
		Merge(output, input, ScheduleMerge.ScheduleMergeOutputMode.ByDataDate);
		var files = Directory.GetFiles(output).OrderBy(f => f).ToArray();
		// Each file is named by its schedule's data date, so the name order is the date order that
		// the zip below pairs with update1 to update3.
		Assert.Equal(new[] { "merged 2024-01-08 0800.xer", "merged 2024-01-15 0800.xer", "merged 2024-01-22 0800.xer" }, files.Select(Path.GetFileName));
		foreach (var (file, source) in files.Zip(new[] { "update1.xer", "update2.xer", "update3.xer" }))
			Assert.Equal(Describe(Schedules(Data(source))[0]), Describe(Schedules(file).Single()));
	}

	[Theory]
	[InlineData(ScheduleMerge.ScheduleMergeMode.Auto)]
	[InlineData(ScheduleMerge.ScheduleMergeMode.Manual)]
	public void A_stub_gives_way_to_the_full_project_and_its_links_reach_it(ScheduleMerge.ScheduleMergeMode mode)
	{
		using var folder = new ToolFolder();
		string input = folder.CopyIn("in", "ext_a.xer", "ext_b.xer");
		string output = Path.Combine(folder.Dir, "out");
		Merge(output, input, ScheduleMerge.ScheduleMergeOutputMode.SingleFile, mode);
		string merged = ScheduleMerge.singleFileOutputPath(output);
		// ALPHA's stub of BETA gives way to the full BETA project; GAMMA, which no file holds in
		// full, stays a stub.
		var projects = Projects(merged);
		Assert.Equal(new[] { "ALPHA", "BETA" }, projects.normalProjects.Select(p => p.ProjectId));
		Assert.Equal(new[] { "GAMMA" }, projects.externalStubProjects.Select(p => p.ProjectId));
		var alpha = Parse(projects.normalProjects[0]);
		var beta = Parse(projects.normalProjects[1]);
		Assert.Equal(new[] { "A1000", "A1010", "A1020" }, alpha.Activities.rawArrayUnsafe.Select(a => a.Code));
		// Sorted because only the set of BETA's codes is checked, not their order in the file.
		Assert.Equal(new[] { "B0990", "B1000" }, beta.Activities.rawArrayUnsafe.Select(a => a.Code).OrderBy(c => c));
		// ALPHA's install waits on BETA's energize, now a project of the same file.
		var external = alpha.ActivitiesWithExternalPredecessors[1].Single();
		Assert.Equal(("B1000", 2201), (external.externalActivityId, external.externalProjectId));
		// The link is seen from both sides: B1000 lists A1010 as its external successor.
		var succ = beta.ActivitiesWithExternalSuccessors[beta.Activities.rawArrayUnsafe.Single(a => a.Code == "B1000").Id].Single();
		Assert.Equal("A1010", succ.externalActivityId);
		// Each task and link stands once.
		string[] lines = File.ReadAllLines(merged);
		// A task or link row that both files hold is written once, not once per file.
		Assert.Single(lines, l => l.StartsWith("%R\t2300\t"));
		Assert.Single(lines, l => l.StartsWith("%R\t2603\t"));
		Assert.Single(lines, l => l.StartsWith("%R\t905\t"));
	}

	[Fact]
	public void Files_are_read_and_written_in_the_chosen_encoding()
	{
		using var folder = new ToolFolder();
		string input = folder.Sub("in");
		// The first entry of Da.Types.encodings is code page 1252, which the next line checks.
		var ansi = global::Da.Types.encodings[0].encoding;
		Assert.Equal(1252, ansi.CodePage);
		foreach (string file in new[] { "update1.xer", "update2.xer" })
			File.WriteAllText(Path.Combine(input, file), File.ReadAllText(Data(file)).Replace("Excavation", "Excavación"), ansi);
		string output = Path.Combine(folder.Dir, "out");
		ScheduleMerge.mergeSchedules(CancellationToken.None, output, input, ScheduleMerge.ScheduleMergeOutputMode.SingleFile, ScheduleMerge.ScheduleMergeMode.Auto, ansi);
		string merged = ScheduleMerge.singleFileOutputPath(output);
		byte[] bytes = File.ReadAllBytes(merged);
		// UTF-8 would write "ó" as the two bytes 0xC3 0xB3, so finding exactly two 0xF3 bytes
		// shows the merge wrote the text in 1252.
		Assert.Equal(2, Enumerable.Range(0, bytes.Length).Count(i => bytes[i] == 0xF3));
		var encoding = Microsoft.FSharp.Core.FSharpValueOption<Encoding>.NewValueSome(ansi);
		var projects = XerParser.ParseProjectInfos(encoding, merged).ResultValue.normalProjects;
		// The file is parsed back with the same encoding passed in, and every project must still
		// contain an activity named "Excavación".
		Assert.All(projects, p => Assert.Contains(XerParser.ParseSchedule(CancellationToken.None, encoding, XerParser.Options.Default, p).ResultValue.Schedule.Activities.rawArrayUnsafe, a => a.Name == "Excavación"));
	}

	[Fact]
	public void Manual_mode_keeps_the_ids_so_one_project_stands_for_both_updates()
	{
		using var folder = new ToolFolder();
		string input = folder.CopyIn("in", "update1.xer", "update2.xer");
		string output = Path.Combine(folder.Dir, "out");
		// Manual mode keeps the files' ids, so update2's rows fall on update1's project and a
		// single schedule comes back.
		Merge(output, input, ScheduleMerge.ScheduleMergeOutputMode.SingleFile, ScheduleMerge.ScheduleMergeMode.Manual);
		var schedule = Schedules(ScheduleMerge.singleFileOutputPath(output)).Single();
		// The first file's rows win; the link only update1 has stays.
		Assert.Equal(Describe(Schedules(Data("update1.xer"))[0]), Describe(schedule));
	}

	[Fact]
	public void A_folder_without_xer_files_or_with_an_unreadable_one_is_refused_with_its_message()
	{
		using var folder = new ToolFolder();
		string output = Path.Combine(folder.Dir, "out");
		// An input folder with no .xer files is refused before anything is read.
		var empty = Assert.Throws<XerCatalog.ErrorMessageException>(() => Merge(output, folder.Sub("empty"), ScheduleMerge.ScheduleMergeOutputMode.SingleFile));
		Assert.Equal("Merge failed: the input folder does not contain any .xer files.", empty.Data0);
		string input = folder.CopyIn("in", "update1.xer");
		File.WriteAllText(Path.Combine(input, "notes.xer"), "not a schedule");
		// One unreadable file refuses the whole merge, and the message names that file.
		var bad = Assert.Throws<XerCatalog.ErrorMessageException>(() => Merge(output, input, ScheduleMerge.ScheduleMergeOutputMode.SingleFile));
		Assert.Equal($"Merge failed: \"{Path.Combine(input, "notes.xer")}\" is not a valid .xer file.", bad.Data0);
		// The refusal comes before the output folder is created.
		Assert.False(Directory.Exists(output));
		// A missing input folder gives the same "Export failed" message that the external
		// relationships tool gives.
		var missing = Assert.Throws<XerCatalog.ErrorMessageException>(() => Merge(output, Path.Combine(folder.Dir, "nowhere"), ScheduleMerge.ScheduleMergeOutputMode.SingleFile));
		Assert.Equal("Export failed: could not find the specified .xers folder.", missing.Data0);
	}

	[Fact]
	public void The_tool_merges_from_its_proceed_command_and_tells_the_outcome()
	{
		using var folder = new ToolFolder();
		var vm = new DatasetManagement.ScheduleMergeVM(1);
		System.Windows.Input.ICommand proceed = vm.ProceedCommand, openExcel = vm.OpenExcelCommand;
		// Proceed stays disabled until both the input and the output folder are set.
		Assert.False(proceed.CanExecute(null));
		vm.InputDir = folder.CopyIn("in", "update1.xer", "update2.xer");
		vm.OutputDir = Path.Combine(folder.Dir, "out");
		Assert.True(proceed.CanExecute(null));
		Assert.False(openExcel.CanExecute(null));
		proceed.Execute(null);
		// Execute returns before the merge is over; waiting on pendingOperation lets the
		// assertions see the finished state.
		vm.pendingOperation.Wait();
		Assert.False(vm.ResultMessageIsError);
		string merged = ScheduleMerge.singleFileOutputPath(vm.OutputDir);
		Assert.Equal($"The schedules were merged into \"{merged}\".", vm.ResultMessage);
		Assert.Equal(100, vm.PercentComplete);
		Assert.False(vm.IsBusy);
		// Open Excel becomes available only after a merge succeeds.
		Assert.True(openExcel.CanExecute(null));
		Assert.Equal(2, Projects(merged).normalProjects.Length);

		// A second run, with ConsolidateOutput off and an unreadable file added, fails; it sets
		// the error flag and disables Open Excel again.
		vm.ConsolidateOutput = false;
		File.WriteAllText(Path.Combine(vm.InputDir, "bad.xer"), "not a schedule");
		proceed.Execute(null);
		vm.pendingOperation.Wait();
		Assert.True(vm.ResultMessageIsError);
		Assert.StartsWith("Merge failed: ", vm.ResultMessage);
		Assert.False(openExcel.CanExecute(null));
	}
}
