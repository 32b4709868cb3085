/*
 * Exercises the command-line mode of the Da application. RunTests call run exactly as Main would
 * and capture the console, checking the printed text and the exit codes for help, bad arguments
 * and a missing licence. HeadlessTests call the individual steps directly — parsing arguments,
 * reading schedules, choosing the output path and analysing — each failing by throwing
 * HeadlessFailure with an exit code and a message.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Da;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Tests.Da;
using Xunit;

namespace Tests.Headless;

/// <summary>
/// Console.SetOut and SetError change state for the whole process, so tests in this collection must
/// not run in parallel with each other.
/// </summary>
[CollectionDefinition(nameof(ConsoleCollection), DisableParallelization = true)]
public class ConsoleCollection { }

/// <summary>run as Main calls it, its output captured: the console is the process's, so these run alone.</summary>
[Collection(nameof(ConsoleCollection))]
public class RunTests
{
	/// <summary>
	/// Swaps in string writers for the console and restores the real writers in finally, even if
	/// run throws.
	/// </summary>
	static (int code, string output, string error) Run(params string[] args)
	{
		var (output, error) = (Console.Out, Console.Error);
		var (o, e) = (new StringWriter(), new StringWriter());
		Console.SetOut(o);
		Console.SetError(e);
		// global:: is needed because, inside Tests.Headless, the name Da would resolve to Tests.Da
		// first.
		try { return (global::Da.Headless.run(args), o.ToString(), e.ToString()); }
		finally { Console.SetOut(output); Console.SetError(error); }
	}

	[Fact]
	public void HelpPrintsTheUsageAndGives0()
	{
		var r = Run("--help");
		// Help goes to standard output and leaves the error stream empty.
		Assert.Equal((0, ""), (r.code, r.error));
		Assert.StartsWith("Usage: Da.App --analyze <schedule.xer> <schedule.xer>...", r.output);
	}

	[Fact]
	public void ABadArgumentPrintsItsReasonAndTheUsageAndGives1()
	{
		var r = Run("--analyze", "a.xer", "--bogus");
		// A bad argument writes nothing to standard output; its reason is followed by the usage
		// text on the error stream.
		Assert.Equal((1, ""), (r.code, r.output));
		Assert.StartsWith("unknown option '--bogus'", r.error);
		Assert.Contains(global::Da.Headless.usage, r.error);
	}

	[Fact]
	public void WithoutALicenceTheRunStopsAtTheCheckWith2()
	{
		// No licence is stored on this machine. The files don't exist: reading them would give 3.
		var dir = Directory.CreateTempSubdirectory("da-run-").FullName;
		// The existing da-headless-* folders are noted before the run, so that any new temporary
		// folder the run left behind would show up afterwards.
		var folders = Directory.GetDirectories(Path.GetTempPath(), "da-headless-*");
		try
		{
			var r = Run("--analyze", Path.Combine(dir, "a.xer"), Path.Combine(dir, "b.xer"), "--out", Path.Combine(dir, "out", "report.xlsx"));
			Assert.Equal((2, ""), (r.code, r.output));
			Assert.StartsWith("No valid licence (", r.error);
			// The licence check comes before any file is read or written, so the folder stays
			// empty.
			Assert.Empty(Directory.EnumerateFileSystemEntries(dir));
			Assert.Equal(folders, Directory.GetDirectories(Path.GetTempPath(), "da-headless-*"));
		}
		finally { Directory.Delete(dir, true); }
	}
}

/// <summary>The steps of run that need no licence and no window.</summary>
public class HeadlessTests
{
	/// <summary>
	/// Converts the paths to the F# list that readSnapshots takes.
	/// </summary>
	static FSharpList<string> Paths(params string[] paths) => ListModule.OfArray(paths);

	/// <summary>
	/// GetFullPath resolves the ".." so the paths match those the code reports in its messages.
	/// </summary>
	static string Xer(string name, [CallerFilePath] string here = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "Da", "Xer", name));

	/// <summary>
	/// HeadlessFailure carries the exit code in Data0 and the message in Data1.
	/// </summary>
	static global::Da.Headless.HeadlessFailure Fails(Action step) => Assert.Throws<global::Da.Headless.HeadlessFailure>(step);

	[Fact]
	public void TheArgumentsGiveARunHelpOrTheirError()
	{
		// Options are matched without regard to case, -o is the short form of --out, and the paths
		// keep their given order around the option.
		var run = Assert.IsType<global::Da.Headless.ParsedArgs.Run>(global::Da.Headless.parseArgs(new[] { "--ANALYZE", "b.xer", "-o", "r.xlsx", "a.xer" })).Item;
		Assert.Equal(new[] { "b.xer", "a.xer" }, run.xerPaths);
		Assert.Equal("r.xlsx", run.outputPath.Value);

		// A help flag wins over an error after it, not over one before it.
		Assert.True(global::Da.Headless.parseArgs(new[] { "--analyze", "a.xer", "/?", "--bogus" }).IsHelp);
		string Invalid(params string[] args) => Assert.IsType<global::Da.Headless.ParsedArgs.Invalid>(global::Da.Headless.parseArgs(args)).Item;
		// The path expected after --out cannot be an option. That error comes before the -h, so
		// the -h is not read as help.
		Assert.Equal("--out requires a file path", Invalid("--analyze", "a.xer", "--out", "-h"));
		Assert.Equal("unknown option '--bogus'", Invalid("--analyze", "--bogus", "-h"));
	}

	[Fact]
	public void TheSchedulesMustBeTwoProjectsWithDifferentDataDates()
	{
		var missing = Fails(() => global::Da.Headless.readSnapshots(Paths(Xer("update1.xer"), Xer("none.xer"))));
		Assert.Equal((global::Da.Headless.ExitCode.InputError, "File not found: " + Xer("none.xer")), (missing.Data0, missing.Data1));
		// The exception's Message quotes the failure text.
		Assert.Contains("\"File not found: ", missing.Message);

		// The same file twice is read once.
		var single = Fails(() => global::Da.Headless.readSnapshots(Paths(Xer("update1.xer"), Path.Combine(Xer(""), ".", "update1.xer"))));
		Assert.StartsWith("At least two schedules", single.Data1);

		// update1 and no_work_hours share the 08-Jan-24 data date, and both are listed along with
		// their file names.
		var duplicate = Fails(() => global::Da.Headless.readSnapshots(Paths(Xer("update1.xer"), Xer("update2.xer"), Xer("no_work_hours.xer"))));
		Assert.Equal("Each schedule must have a different data date. Duplicates: 08-Jan-24: [DEMO] Demo Warehouse (update1.xer), [DEMO] Demo Warehouse (no_work_hours.xer)",
			duplicate.Data1);
	}

	[Fact]
	public void TheOutputIsAnXlsmOrXlsxWhoseFolderCanBeMade()
	{
		// The files are given out of order, and the default name still runs from update1 to
		// update3.
		var snapshots = global::Da.Headless.readSnapshots(Paths(Xer("update2.xer"), Xer("update3.xer"), Xer("update1.xer")));
		// By default beside the earliest schedule, with macros.
		Assert.Equal(Tuple.Create(Xer("update1 to update3.xlsm"), true), global::Da.Headless.resolveOutputPath(snapshots, FSharpValueOption<string>.ValueNone));

		// Only .xlsm and .xlsx are accepted, so .xls is an argument error.
		var extension = Fails(() => global::Da.Headless.resolveOutputPath(snapshots, FSharpValueOption<string>.NewValueSome("report.xls")));
		Assert.Equal(global::Da.Headless.ExitCode.InvalidArguments, extension.Data0);

		// A file stands where the folder would be.
		var folder = Fails(() => global::Da.Headless.resolveOutputPath(snapshots, FSharpValueOption<string>.NewValueSome(Path.Combine(Xer("update1.xer"), "report.xlsx"))));
		Assert.Equal(global::Da.Headless.ExitCode.ExportFailed, folder.Data0);
		Assert.StartsWith("Couldn't create the output folder for ", folder.Data1);
	}

	[Fact]
	public void BehindTheCheckTheSchedulesAreLoadedAnalysedAndReported()
	{
		using var folder = new DaFolder();
		var snapshots = global::Da.Headless.readSnapshots(Paths(Xer("update3.xer"), Xer("update1.xer"), Xer("update2.xer")));
		// Only the report and the stats are checked; the first two results are ignored.
		var (_, _, report, stats) = global::Da.Headless.analyze(folder.Context(), global::Da.Core.BasicAnalysis.getService(), Guid.NewGuid(), snapshots);

		// 11 activities (A1070 goes, A1100 comes) and 14 relationships over the three updates.
		Assert.Equal((3, 3, 11, 14, 2), (stats.XerFiles, stats.Projects, stats.Activities, stats.Relationships, stats.Periods));
		// Three data dates give two periods, starting 8 and 15 January at 08:00.
		Assert.Equal(new[] { new DateTime(2024, 1, 8, 8, 0, 0), new DateTime(2024, 1, 15, 8, 0, 0) }, report.periods.rawArrayUnsafe.Select(p => p.periodStart));
	}

	[Fact]
	public void ARefusedLoadNamesTheScheduleAndGives3()
	{
		using var folder = new DaFolder();
		var snapshots = global::Da.Headless.readSnapshots(Paths(Xer("update2.xer"), Xer("no_work_hours.xer")));
		// Reading the files succeeds, and the refusal only comes while the schedules are loaded,
		// with the failing one named.
		var refused = Fails(() => global::Da.Headless.analyze(folder.Context(), global::Da.Core.BasicAnalysis.getService(), Guid.NewGuid(), snapshots));
		Assert.Equal(global::Da.Headless.ExitCode.InputError, refused.Data0);
		Assert.StartsWith("Couldn't load the schedules:" + Environment.NewLine + "[DEMO] Demo Warehouse (no_work_hours.xer): ", refused.Data1);
	}
}
