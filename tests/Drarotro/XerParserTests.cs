/*
 * Tests the XER reader in two stages: ParseProjectInfos lists a file's projects, and ParseSchedule
 * then reads one listed project's full schedule from the file recorded as its ContainingFile.
 * Fixture files beside this source supply the model values checked here. Tiny writes small
 * one-project files into a temporary folder so that each calendar and file error can be reached on
 * its own. Results are unwrapped directly from the F# Result values, so each test fixes in advance
 * whether a parse succeeds or fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Drarotro;
using Microsoft.FSharp.Core;
using Xunit;
using static Drarotro.XerParser;

namespace Tests.Drarotro;

// The .xer files under Xer/ were written by hand; the expected values below are read off them.
public class XerParserTests : IDisposable
{
	/// <summary>
	/// Passed to every parser call here, so none of them is given an encoding.
	/// </summary>
	static readonly FSharpValueOption<System.Text.Encoding> NoEncoding = FSharpValueOption<System.Text.Encoding>.ValueNone;
	/// <summary>
	/// xUnit makes a new instance for each test, so each test gets its own folder, created in the
	/// constructor and removed recursively in Dispose.
	/// </summary>
	readonly string temp = Path.Combine(Path.GetTempPath(), "xer-" + Guid.NewGuid().ToString("N"));

	public XerParserTests() => Directory.CreateDirectory(temp);

	public void Dispose() => Directory.Delete(temp, true);

	/// <summary>
	/// CallerFilePath is filled in at compile time with this source file's path, so the fixtures
	/// are found in the source tree rather than in the build output; that tree must be present when
	/// the tests run.
	/// </summary>
	static string DataFile(string name, [CallerFilePath] string here = "") => Path.Combine(Path.GetDirectoryName(here), "Xer", name);

	/// <summary>
	/// Invariant culture makes a text such as "2024-03-04 08:00" parse the same way whatever the
	/// machine's locale is.
	/// </summary>
	static DateTime D(string text) => DateTime.Parse(text, System.Globalization.CultureInfo.InvariantCulture);

	static FSharpValueOption<DateTime> Some(string text) => FSharpValueOption<DateTime>.NewValueSome(D(text));

	static readonly FSharpValueOption<DateTime> None = FSharpValueOption<DateTime>.ValueNone;

	/// <summary>
	/// Takes the success value without checking the case, so it is only for files expected to list
	/// cleanly.
	/// </summary>
	static XerFileProjects Projects(string path) => ParseProjectInfos(NoEncoding, path).ResultValue;

	/// <summary>
	/// Uses default options and no cancellation; the file is read again from the project's
	/// ContainingFile.
	/// </summary>
	static FSharpResult<Output, ParseScheduleError> Parse(ProjectInfo project) =>
		ParseSchedule(CancellationToken.None, NoEncoding, XerParser.Options.Default, project);

	/// <summary>
	/// Flattens each project to the four fields that are compared, so whole arrays can be checked
	/// in a single assertion.
	/// </summary>
	static (int, string, string, FSharpValueOption<DateTime>)[] Listed(ProjectInfo[] projects) =>
		projects.Select(p => (p.XerId, p.ProjectId, p.ProjectName, p.DataDate)).ToArray();

	// A one-project file with the given PROJECT clndr_id and lag calendar mode, calendar rows and task rows.
	string Tiny(string clndrId, string lagMode, string[] calendars, params string[] tasks)
	{
		// A fresh name for each call means several Tiny files can exist in one test's folder at
		// once.
		string path = Path.Combine(temp, Guid.NewGuid().ToString("N") + ".xer");
		// Rows follow the XER layout: %T opens a table, %F names its tab-separated fields, %R
		// gives a row and %E ends the file. The project is id 1, and its root WBS row 10 carries
		// proj_node_flag Y. Calendar rows are id, name, owning project, type and data; task rows
		// are id, project, WBS, calendar, type, code and name.
		File.WriteAllLines(path, new[] {
			"ERMHDR\t19.12",
			"%T\tPROJECT", "%F\tproj_id\tproj_short_name\tclndr_id\tsched_calendar_on_relationship_lag", $"%R\t1\tT1\t{clndrId}\t{lagMode}",
			"%T\tCALENDAR", "%F\tclndr_id\tclndr_name\tproj_id\tclndr_type\tclndr_data" }
			.Concat(calendars.Select(c => "%R\t" + c))
			.Concat(new[] { "%T\tPROJWBS", "%F\twbs_id\tproj_id\tproj_node_flag\twbs_short_name\twbs_name", "%R\t10\t1\tY\tT1\tTiny" })
			.Concat(new[] { "%T\tTASK", "%F\ttask_id\tproj_id\twbs_id\tclndr_id\ttask_type\ttask_code\ttask_name" })
			.Concat(tasks.Select(t => "%R\t" + t))
			.Append("%E"));
		return path;
	}

	/// <summary>
	/// A calendar body reused in every Tiny calendar row, so that each failure comes from the row's
	/// other fields.
	/// </summary>
	const string Week = "(0||CalendarData()((0||DaysOfWeek()((0||2()((0||0(s|08:00|f|16:00)())))))))";

	/// <summary>
	/// Lists the new file, parses its only normal project and returns the error, which the test
	/// expects to be there.
	/// </summary>
	ParseScheduleError TinyError(string clndrId, string lagMode, string[] calendars, params string[] tasks) =>
		Parse(Projects(Tiny(clndrId, lagMode, calendars, tasks)).normalProjects[0]).ErrorValue;

	[Fact]
	public void ProjectListOfEachFile()
	{
		var simple = Projects(DataFile("simple.xer"));
		Assert.Equal(new[] { (1001, "P100", "Bridge Repair", Some("2024-03-04 08:00")) }, Listed(simple.normalProjects));
		Assert.Empty(simple.externalStubProjects);
		var p100 = simple.normalProjects[0];
		// The root WBS XerId 2000 becomes model node 0 in the full parse, and calendar 501 becomes
		// model calendar 0.
		Assert.Equal((2000, 501, Some("2024-02-05 08:00"), Some("2024-04-12 17:00"), None),
			(p100.RootWbsXerId.Value, p100.DefaultCalendarXerId.Value, p100.PlannedStart, p100.CurrentFinish, p100.MustFinishBy));
		// A threshold of 480 minutes, that is 8 hours of total float.
		Assert.Equal(CriticalPathType.NewTotalFloatMinutesAtMost(480), p100.CriticalPathType);
		// The path is kept exactly as it was passed in, and ParseSchedule opens that path again
		// later.
		Assert.Equal(DataFile("simple.xer"), p100.ContainingFile);

		// export_flag N marks the stub of a project that only holds the other end of a link.
		var two = Projects(DataFile("two_projects.xer"));
		Assert.Equal(new[] { (2001, "N1", "North Tower", Some("2024-05-06 08:00")), (2002, "S1", "South Tower", Some("2024-05-13 08:00")) },
			Listed(two.normalProjects));
		Assert.Equal(new[] { (2003, "U1", "Utilities", Some("2024-04-29 08:00")) }, Listed(two.externalStubProjects));
		// The second fixture selects longest path instead of a float threshold.
		Assert.Equal(CriticalPathType.LongestPath, two.normalProjects[0].CriticalPathType);

		// The list does not read the calendars, so a broken one does not stop it.
		Assert.Equal(new[] { (1101, "B1", "Broken Calendar Test", Some("2024-03-04 08:00")) },
			Listed(Projects(DataFile("bad_calendar.xer")).normalProjects));
	}

	[Fact]
	public void FullScheduleIsReadIntoTheModel()
	{
		var output = Parse(Projects(DataFile("simple.xer")).normalProjects[0]).ResultValue;
		var s = output.Schedule;

		Assert.Equal(("P100", ProgressedSchedulingMode.ProgressOverride, StartToStartLagMode.ActualStart, LagCalendarMode.Successor, true),
			(s.ProjectInfo.ProjectId, s.SchedulingOptions.ProgressedSchedulingMode, s.SchedulingOptions.StartToStartLagMode,
			 s.SchedulingOptions.LagCalendarMode, s.SchedulingOptions.UseExpectedFinishDates));
		// The default calendar is given by its model index: 0 is calendar 501, the first entry of
		// Calendars.
		Assert.Equal(0, s.DefaultCalendarId.Value);
		Assert.Equal(1, output.AdvancedFeatureStats.NumResourceDependentActivities);

		// Calendars: the week from Sunday, exceptions sorted by date, a finish of 00:00 as 1440.
		var cals = s.Calendars.rawArrayUnsafe;
		Assert.Equal(new[] { (501, "Standard 5 Day", CalendarType.GLOBAL), (502, "Night Shift", CalendarType.PROJECT) },
			cals.Select(c => (c.XerId, c.Name, c.Type)));
		// Minutes from midnight: 480–720 is 08:00–12:00 and 780–1020 is 13:00–17:00. With seven
		// entries starting at Sunday, index 0 and index 6 are the empty weekend.
		var dayShifts = new[] { (480, 720), (780, 1020) };
		Assert.Equal(new[] { new (int, int)[0], dayShifts, dayShifts, dayShifts, dayShifts, dayShifts, new (int, int)[0] },
			cals[0].StandardShifts.Select(Shifts));
		// 9 March works only the morning shift, and 29 March has no shifts, which makes it a
		// non-working day.
		Assert.Equal(new[] { (D("2024-03-09"), new[] { (480, 720) }), (D("2024-03-29"), new (int, int)[0]) },
			cals[0].Exceptions.Select(e => (e.Date, Shifts(e.Shifts))));
		Assert.Equal(new TimeConversionFactors(8, 40, 172, 2000), cals[0].ConversionFactors);
		// 840 is 14:00 and 1440 stands for midnight at the end of the day. Saturday's 360–720 is
		// 06:00–12:00.
		var night = new[] { (840, 1440) };
		Assert.Equal(new[] { new (int, int)[0], night, night, night, night, night, new[] { (360, 720) } },
			cals[1].StandardShifts.Select(Shifts));
		Assert.Equal(new[] { D("2024-03-15") }, cals[1].Exceptions.Select(e => e.Date));
		Assert.Equal(new TimeConversionFactors(10, 56, 240, 2900), cals[1].ConversionFactors);

		// -1 stands for no parent, so only the root has none. Model ids do not follow XerId: CON,
		// 2002, gets id 1 before DES, 2001.
		Assert.Equal(new[] { (0, 2000, "P100", "Bridge Repair", -1, 0), (1, 2002, "CON", "Construction", 0, 20), (2, 2001, "DES", "Design", 0, 10) },
			s.WbsNodes.rawArrayUnsafe.Select(w => (w.Id, w.XerId, w.ShortCode, w.Name, w.ParentNodeId.IsSome ? w.ParentNodeId.Value : -1, w.SeqNum)));

		// CalendarId and WbsNodeId are model indexes. A1020 runs on calendar 1, the night shift,
		// and WbsNodeId 2 is DES. XerId 3005 gets id 3 ahead of 3004. Durations are in minutes, so
		// 960 is 16 hours, and A1010 has 1440 of 2400 left at 0.5 physical complete.
		var acts = s.Activities.rawArrayUnsafe;
		Assert.Equal(new[] {
				(0, 3001, "A1000", "Survey site", ActivityType.TaskDependent, 0, 2, 960.0, 0.0, 1.0),
				(1, 3002, "A1010", "Design deck", ActivityType.TaskDependent, 0, 2, 2400.0, 1440.0, 0.5),
				(2, 3003, "A1020", "Pour deck", ActivityType.TaskDependent, 1, 1, 1800.0, 1800.0, 0.0),
				(3, 3005, "A1025", "Cure deck", ActivityType.ResourceDependent, 0, 1, 1230.0, 1230.0, 0.0),
				(4, 3004, "A1030", "Bridge open", ActivityType.FinishMilestone, 0, 1, 0.0, 0.0, 0.0) },
			acts.Select(a => (a.Id, a.XerId, a.Code, a.Name, a.ActivityType, a.CalendarId, a.WbsNodeId, a.OriginalDuration, a.RemainingDuration, a.PhysicalPercentComplete)));
		Assert.Equal((Some("2024-02-05 08:00"), Some("2024-02-06 17:00")), (acts[0].ActualStart, acts[0].ActualFinish));
		// A1010 is started but not finished, and it carries a suspend and resume pair as well as
		// its early dates.
		Assert.Equal((Some("2024-02-07 08:00"), None, Some("2024-02-20 17:00"), Some("2024-02-26 08:00"), Some("2024-03-04 08:00"), Some("2024-03-06 17:00")),
			(acts[1].ActualStart, acts[1].ActualFinish, acts[1].SuspendDate, acts[1].ResumeDate, acts[1].EarlyStart, acts[1].EarlyFinish));
		// ExpectedFinish is read, and UseExpectedFinishDates is on for this project.
		Assert.Equal(Some("2024-03-13 20:00"), acts[2].ExpectedFinish);
		Assert.Equal(Some("2024-03-12 08:00"), acts[3].ExternalEarlyStart);

		// Constraints: a start-on-or-after primary pairs with a finish-on-or-before secondary.
		Assert.Equal(new[] {
				ActivityConstraint.AsSoonAsPossible, ActivityConstraint.AsSoonAsPossible,
				ActivityConstraint.NewEarlyDate((EarlyDateConstraint.NewStartOnOrAfter(D("2024-03-11 08:00")),
					FSharpValueOption<LateDateConstraint>.NewValueSome(LateDateConstraint.NewFinishOnOrBefore(D("2024-03-22 17:00"))))),
				ActivityConstraint.AsLateAsPossible, ActivityConstraint.NewMandatoryFinish(D("2024-04-12 17:00")) },
			acts.Select(a => a.Constraint));

		// Lags in working minutes: 8 h, 4.5 h, -2 h.
		Assert.Equal(new[] { (0, 0, 1, RelationshipType.FS, 0), (1, 1, 2, RelationshipType.SS, 480), (2, 2, 3, RelationshipType.FF, 270), (3, 3, 4, RelationshipType.SF, -120) },
			s.Relationships.rawArrayUnsafe.Select(r => (r.Id, r.PredecessorId, r.SuccessorId, r.RelType, r.Lag)));
		// Every link in this fixture stays inside the project.
		Assert.Empty(s.ActivitiesWithExternalPredecessors);
		Assert.Empty(s.ActivitiesWithExternalSuccessors);
	}

	/// <summary>
	/// Reduces shifts to start/finish minute pairs so that they can be compared by value.
	/// </summary>
	static (int, int)[] Shifts(WorkShift[] shifts) => shifts.Select(w => (w.StartMinute, w.FinishMinute)).ToArray();

	[Fact]
	public void LinksToOtherProjectsBecomeExternalRelationships()
	{
		// The list holds North first and South second; the Utilities stub is not among them.
		var projects = Projects(DataFile("two_projects.xer")).normalProjects;
		var north = Parse(projects[0]).ResultValue.Schedule;

		Assert.Equal(new[] { "N-100", "N-200" }, north.Activities.rawArrayUnsafe.Select(a => a.Code));
		// Only the link whose two ends are both North activities becomes an ordinary relationship.
		Assert.Equal(new[] { (0, 1) }, north.Relationships.rawArrayUnsafe.Select(r => (r.PredecessorId, r.SuccessorId)));
		// The South Tower's own calendar is not one of the North Tower's.
		Assert.Equal(new[] { "Standard" }, north.Calendars.rawArrayUnsafe.Select(c => c.Name));

		// Keys are North model activity ids: 1 is N-200, which has a start-to-start predecessor in
		// project 2003 (a stub) with zero lag.
		var pred = Assert.Single(Assert.Single(north.ActivitiesWithExternalPredecessors, e => e.Key == 1).Value);
		Assert.Equal((2003, "U-10", "Power on", None, Some("2024-05-17 16:00"), None, None, RelationshipType.SS, 0, Some("2024-05-17 16:00")),
			(pred.externalProjectId, pred.externalActivityId, pred.externalActivityName, pred.externalActivityRemStart, pred.externalActivityRemFinish,
			 pred.externalActivityActualStart, pred.externalActivityActualFinish, pred.relType, pred.lag, pred.relEarlyFinish));
		// Activity 0, N-100, drives S-100 in project 2002 finish-to-start with a lag of 960
		// minutes.
		var succ = Assert.Single(Assert.Single(north.ActivitiesWithExternalSuccessors, e => e.Key == 0).Value);
		Assert.Equal((2002, "S-100", Some("2024-05-13 08:00"), Some("2024-05-13 16:00"), RelationshipType.FS, 960, None),
			(succ.externalProjectId, succ.externalActivityId, succ.externalActivityRemStart, succ.externalActivityRemFinish, succ.relType, succ.lag, succ.relEarlyFinish));

		// The same link seen from the South Tower, whose lag calendar is the project default.
		var south = Parse(projects[1]).ResultValue.Schedule;
		// South holds its own Weekends calendar in addition to the shared Standard one.
		Assert.Equal(new[] { "Standard", "Weekends" }, south.Calendars.rawArrayUnsafe.Select(c => c.Name));
		Assert.Equal((LagCalendarMode.ProjectDefault, ProgressedSchedulingMode.ActualDates, 0), (south.SchedulingOptions.LagCalendarMode, south.SchedulingOptions.ProgressedSchedulingMode, south.DefaultCalendarId.Value));
		// South's activity 0 sees the same link from the other end: N-100 as its predecessor, with
		// the same 960.
		Assert.Equal(("N-100", 960), Assert.Single(south.ActivitiesWithExternalPredecessors[0]) is var r ? (r.externalActivityId, r.lag) : default);
	}

	[Fact]
	public void BrokenCalendarDataNamesTheCalendar()
	{
		// The error carries the calendar's name together with the exception raised while reading
		// its data.
		var error = Assert.IsType<ParseScheduleError.BadCalendarData>(Parse(Projects(DataFile("bad_calendar.xer")).normalProjects[0]).ErrorValue);
		Assert.Equal("Broken", error.calendarName);
		Assert.IsType<FormatException>(error.Item2);
	}

	[Fact]
	public void TwoCalendarsOfOneTypeWithOneNameAreADuplicate()
	{
		// Calendars 1 and 3 are both CA_Base and named Standard. Calendar 2, named Standard as
		// well, is CA_Project and does not count towards the duplicate.
		var error = Assert.IsType<ParseScheduleError.DuplicateCalendar>(TinyError("1", "rcal_Predecessor",
			new[] { $"1\tStandard\t\tCA_Base\t{Week}", $"2\tStandard\t1\tCA_Project\t{Week}", $"3\tStandard\t\tCA_Base\t{Week}" }));
		// CA_Base rows are reported as GLOBAL.
		Assert.Equal(("Standard", CalendarType.GLOBAL), (error.Item1, error.Item2));
	}

	[Fact]
	public void DefaultCalendarErrors()
	{
		// An empty clndr_id gives NotSpecified, while an id with no matching row gives NotFound.
		Assert.True(TinyError("", "rcal_ProjDefault", new[] { $"1\tStandard\t\tCA_Base\t{Week}" }).IsDefaultCalendarNotSpecified);
		Assert.True(TinyError("9", "rcal_Predecessor", new[] { $"1\tStandard\t\tCA_Base\t{Week}" }).IsDefaultCalendarNotFound);
		// Another project's calendar is not found either.
		Assert.True(TinyError("2", "rcal_Predecessor", new[] { $"1\tStandard\t\tCA_Base\t{Week}", $"2\tOther\t7\tCA_Project\t{Week}" }).IsDefaultCalendarNotFound);
	}

	[Fact]
	public void MissingFilesAndUnreadableFiles()
	{
		string missing = Path.Combine(temp, "missing.xer");
		Assert.IsType<ParseProjectInfosError.FileNotFound>(ParseProjectInfos(NoEncoding, missing).ErrorValue);
		// The project is listed first and its file deleted afterwards, so the schedule parse is
		// the one that fails to open it.
		var gone = Projects(Tiny("1", "rcal_Predecessor", new[] { $"1\tStandard\t\tCA_Base\t{Week}" })).normalProjects[0];
		File.Delete(gone.ContainingFile);
		Assert.IsType<ParseScheduleError.FileNotFound>(Parse(gone).ErrorValue);

		string notXer = Path.Combine(temp, "notes.txt");
		// A tab-separated file with no ERMHDR header; listing it is refused with a message that
		// names the missing header.
		File.WriteAllText(notXer, "proj_id\tproj_short_name\n1\tT1\n");
		Assert.Contains("ERMHDR", Assert.IsType<ParseProjectInfosError.Unknown>(ParseProjectInfos(NoEncoding, notXer).ErrorValue).Item.Message);

		// An activity on a calendar that is not in the file.
		var unknown = Assert.IsType<ParseScheduleError.Unknown>(TinyError("1", "rcal_Predecessor", new[] { $"1\tStandard\t\tCA_Base\t{Week}" },
			"100\t1\t10\t5\tTT_Task\tX-1\tOrphan"));
		Assert.Contains("X-1", unknown.Item.Message);
	}
}
