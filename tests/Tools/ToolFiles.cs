/*
 * Gives each tool test its own temporary folder, deleted on Dispose, copies fixture .xer files
 * into subfolders of it, and parses files back through XerParser without passing an encoding.
 * Schedules keeps only a file's normal projects and leaves stubs out. Describe turns a parsed
 * schedule into one line per project, option set, calendar, WBS node, activity and link, with ids
 * and dates, so two schedules can be compared with a single Assert.Equal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Drarotro;
using Microsoft.FSharp.Core;

namespace Tests.Tools;

/// <summary>A scratch folder for a tool's inputs and outputs, and the test data the tools read.</summary>
public sealed class ToolFolder : IDisposable
{
	/// <summary>
	/// The Dir initializer runs before this body, so the folder's path is already set when it is
	/// created.
	/// </summary>
	public ToolFolder() => Directory.CreateDirectory(Dir);

	/// <summary>
	/// The "N" format gives the GUID without dashes, and each instance gets its own folder.
	/// </summary>
	public string Dir { get; } = Path.Combine(Path.GetTempPath(), "tools-" + Guid.NewGuid().ToString("N"));

	/// <summary>
	/// CreateDirectory also succeeds when the folder exists, so the same name can be asked for
	/// again; the full path is returned.
	/// </summary>
	public string Sub(string name) => Directory.CreateDirectory(Path.Combine(Dir, name)).FullName;

	/// <summary>Copies test files (tests/Da/Xer or tests/Drarotro/Xer, "Drarotro/simple.xer") into a folder of the scratch folder.</summary>
	public string CopyIn(string folder, params string[] files)
	{
		string dir = Sub(folder);
		foreach (string file in files)
			File.Copy(Data(file), Path.Combine(dir, Path.GetFileName(file)));
		return dir;
	}

	/// <summary>
	/// CallerFilePath holds this source file's path, and two levels up is the tests folder.
	/// "update1.xer" maps to tests/Da/Xer/update1.xer, and "Drarotro/simple.xer" to
	/// tests/Drarotro/Xer/simple.xer; only the first two parts of a path with more slashes are
	/// used.
	/// </summary>
	public static string Data(string file, [CallerFilePath] string here = "") =>
		file.Contains('/') ? Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(here)), file.Split('/')[0], "Xer", file.Split('/')[1])
			: Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(here)), "Da", "Xer", file);

	public void Dispose()
	{
		// An IOException, such as a file still open, leaves the folder behind instead of failing
		// the test; other exceptions still propagate.
		try { Directory.Delete(Dir, true); }
		catch (IOException) { }
	}

	static readonly FSharpValueOption<System.Text.Encoding> NoEncoding = FSharpValueOption<System.Text.Encoding>.ValueNone;

	public static XerFileProjects Projects(string path) => XerParser.ParseProjectInfos(NoEncoding, path).ResultValue;

	/// <summary>
	/// Options.Default and no cancellation; the result is read without checking it for an error.
	/// </summary>
	public static Schedule Parse(ProjectInfo project) =>
		XerParser.ParseSchedule(CancellationToken.None, NoEncoding, XerParser.Options.Default, project).ResultValue.Schedule;

	/// <summary>The schedules of the file's projects (stubs left out).</summary>
	public static Schedule[] Schedules(string path) => Projects(path).normalProjects.Select(Parse).ToArray();

	/// <summary>
	/// A missing date prints as "-", so a missing date and a present one never compare equal.
	/// </summary>
	static string D(FSharpValueOption<DateTime> d) => d.IsSome ? d.Value.ToString("yyyy-MM-dd HH:mm") : "-";

	/// <summary>What XerParser reads of a schedule, one line an item, without the file's name.</summary>
	public static List<string> Describe(Schedule s)
	{
		var p = s.ProjectInfo;
		var lines = new List<string>
		{
			$"project {p.XerId} {p.ProjectId} '{p.ProjectName}' root {p.RootWbsXerId} dd {D(p.DataDate)} ps {D(p.PlannedStart)} cf {D(p.CurrentFinish)} mfb {D(p.MustFinishBy)} cal {p.DefaultCalendarXerId} {p.CriticalPathType.Tag}:{(p.CriticalPathType as CriticalPathType.TotalFloatMinutesAtMost)?.Item} stub {p.IsExternalStub}",
			$"options {s.SchedulingOptions.ProgressedSchedulingMode} {s.SchedulingOptions.StartToStartLagMode} {s.SchedulingOptions.LagCalendarMode} {s.SchedulingOptions.UseExpectedFinishDates} default {s.DefaultCalendarId}",
		};
		// Each weekday's shifts are joined with commas and the days with semicolons, followed by
		// the exceptions, each with its date.
		foreach (var c in s.Calendars.rawArrayUnsafe)
			lines.Add($"calendar {c.XerId} '{c.Name}' {c.Type} {c.ConversionFactors.HoursPerDay}/{c.ConversionFactors.HoursPerWeek}/{c.ConversionFactors.HoursPerMonth}/{c.ConversionFactors.HoursPerYear} week "
				+ string.Join(";", c.StandardShifts.Select(d => string.Join(",", d.Select(w => $"{w.StartMinute}-{w.FinishMinute}"))))
				+ " exceptions " + string.Join(";", c.Exceptions.Select(e => e.Date.ToString("yyyy-MM-dd") + ":" + string.Join(",", e.Shifts.Select(w => $"{w.StartMinute}-{w.FinishMinute}")))));
		foreach (var w in s.WbsNodes.rawArrayUnsafe)
			lines.Add($"wbs {w.Id} {w.XerId} {w.ShortCode} '{w.Name}' parent {w.ParentNodeId} seq {w.SeqNum}");
		foreach (var a in s.Activities.rawArrayUnsafe)
			lines.Add($"activity {a.Id} {a.XerId} {a.Code} '{a.Name}' {a.ActivityType} cal {a.CalendarId} wbs {a.WbsNodeId} cstr {Constraint(a.Constraint)} od {a.OriginalDuration} rd {a.RemainingDuration} pct {a.PhysicalPercentComplete} "
				+ $"as {D(a.ActualStart)} af {D(a.ActualFinish)} sus {D(a.SuspendDate)} res {D(a.ResumeDate)} ef {D(a.ExpectedFinish)} ees {D(a.ExternalEarlyStart)} es {D(a.EarlyStart)} efin {D(a.EarlyFinish)}");
		foreach (var r in s.Relationships.rawArrayUnsafe)
			lines.Add($"link {r.Id} {r.PredecessorId}->{r.SuccessorId} {r.RelType} {r.Lag}");
		return lines;
	}

	/// <summary>
	/// Each date is written in the sortable "s" form; an EarlyDate or LateDate constraint may carry
	/// a second date, shown as "-" when absent, and any other kind prints only its tag.
	/// </summary>
	static string Constraint(ActivityConstraint c) => c switch
	{
		ActivityConstraint.EarlyDate e => $"early {e.Item.Item1.Tag} {e.Item.Item1.Item:s} late {(e.Item.Item2.IsSome ? e.Item.Item2.Value.Tag + " " + e.Item.Item2.Value.Item.ToString("s") : "-")}",
		ActivityConstraint.LateDate l => $"late {l.Item.Item1.Tag} {l.Item.Item1.Item:s} early {(l.Item.Item2.IsSome ? l.Item.Item2.Value.Tag + " " + l.Item.Item2.Value.Item.ToString("s") : "-")}",
		ActivityConstraint.StartOn x => "so " + x.Item.ToString("s"),
		ActivityConstraint.FinishOn x => "fo " + x.Item.ToString("s"),
		ActivityConstraint.MandatoryStart x => "ms " + x.Item.ToString("s"),
		ActivityConstraint.MandatoryFinish x => "mf " + x.Item.ToString("s"),
		_ => "tag " + c.Tag,
	};
}
