/*
 * Checks that XerOutput writes what XerParser reads: a schedule written alone parses back
 * identical under Describe, ids included. Written over an original file, the project's rows are
 * replaced while the header, unknown tables, fields the writer does not set and other projects are
 * kept. Each kind of file failure returns its own error tag, and a failed export creates no file.
 */
using System.IO;
using System.Linq;
using System.Text;
using Drarotro;
using Microsoft.FSharp.Core;
using Xunit;
using static Tests.Tools.ToolFolder;

namespace Tests.Tools;

// XerOutput writes what XerParser reads: a schedule written and read back is the schedule read.
public class XerOutputTests
{
	/// <summary>
	/// With no original the writer builds the file from scratch; Original names a file to write
	/// over.
	/// </summary>
	static readonly FSharpValueOption<string> NoOriginal = FSharpValueOption<string>.ValueNone;

	static FSharpValueOption<string> Original(string path) => FSharpValueOption<string>.NewValueSome(path);

	[Theory]
	[InlineData("Drarotro/simple.xer")]
	[InlineData("Drarotro/two_projects.xer")]
	[InlineData("update1.xer")]
	[InlineData("update2.xer")]
	[InlineData("update3.xer")]
	public void A_schedule_written_alone_reads_back_as_read(string file)
	{
		using var folder = new ToolFolder();
		// A file with two projects is written as two files, each holding one project.
		foreach (var (schedule, i) in Schedules(Data(file)).Select((s, i) => (s, i)))
		{
			string output = Path.Combine(folder.Dir, $"out{i}.xer");
			Assert.True(XerOutput.exportSchedule(Encoding.UTF8, NoOriginal, output, schedule).IsOk);
			var written = Schedules(output);
			Assert.Single(written);
			Assert.Equal(Describe(schedule), Describe(written[0]));
		}
	}

	[Fact]
	public void Written_over_an_original_the_schedule_takes_the_projects_rows_and_the_rest_stays()
	{
		using var folder = new ToolFolder();
		// update1 with a table the writer does not know.
		string original = Path.Combine(folder.Dir, "original.xer");
		File.WriteAllLines(original, File.ReadAllLines(Data("update1.xer")).Where(l => l != "%E")
			.Concat(new[] { "%T\tRSRC", "%F\trsrc_id\trsrc_name", "%R\t77\tCrane", "%E" }));
		var update2 = Schedules(Data("update2.xer"))[0];
		string output = Path.Combine(folder.Dir, "out.xer");
		Assert.True(XerOutput.exportSchedule(Encoding.UTF8, Original(original), output, update2).IsOk);
		// Only update2 is compared; the lines below check what was kept from the original.
		Assert.Equal(Describe(update2), Describe(Schedules(output)[0]));
		string[] lines = File.ReadAllLines(output);
		// The header line is taken from the original unchanged.
		Assert.Equal(File.ReadLines(original).First(), lines[0]);
		Assert.Contains("%R\t77\tCrane", lines);
		// The link update2 no longer has (1510) is gone; the others keep their ids.
		Assert.DoesNotContain(lines, l => l.StartsWith("%R\t1510\t"));
		Assert.Contains(lines, l => l.StartsWith("%R\t1509\t1408\t1406\t"));
		// Fields the writer does not set keep the original's values.
		Assert.Contains(lines, l => l.StartsWith("%R\t901\tY\tStandard 5 Day\t"));
	}

	[Fact]
	public void Written_over_a_two_project_file_the_other_project_stays_as_it_was()
	{
		using var folder = new ToolFolder();
		var before = Schedules(Data("Drarotro/two_projects.xer"));
		string output = Path.Combine(folder.Dir, "out.xer");
		Assert.True(XerOutput.exportSchedule(Encoding.UTF8, Original(Data("Drarotro/two_projects.xer")), output, before[0]).IsOk);
		var after = Schedules(output);
		// Rewriting the first project over the two-project file leaves both projects exactly as
		// parsed before.
		Assert.Equal(before.Select(Describe), after.Select(Describe));
	}

	[Fact]
	public void Each_file_failure_is_its_error()
	{
		using var folder = new ToolFolder();
		var schedule = Schedules(Data("update1.xer"))[0];
		string output = Path.Combine(folder.Dir, "out.xer");
		string notXer = Path.Combine(folder.Dir, "notes.xer");
		File.WriteAllText(notXer, "just some text");
		// A missing original, an original that is not an .xer file, and an output folder that does
		// not exist each return their own tag instead of throwing.
		Assert.Equal(XerOutput.ExportScheduleError.Tags.FileNotFound,
			XerOutput.exportSchedule(Encoding.UTF8, Original(Path.Combine(folder.Dir, "missing.xer")), output, schedule).ErrorValue.Tag);
		Assert.Equal(XerOutput.ExportScheduleError.Tags.FileInvalidFormat,
			XerOutput.exportSchedule(Encoding.UTF8, Original(notXer), output, schedule).ErrorValue.Tag);
		Assert.Equal(XerOutput.ExportScheduleError.Tags.FileCreationFailed,
			XerOutput.exportSchedule(Encoding.UTF8, NoOriginal, Path.Combine(folder.Dir, "no such folder", "out.xer"), schedule).ErrorValue.Tag);
		// None of the failed exports left a file at the shared output path.
		Assert.False(File.Exists(output));
	}
}
