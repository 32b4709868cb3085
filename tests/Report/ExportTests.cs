using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Da;
using Tests.Da;
using Microsoft.FSharp.Core;
using OfficeOpenXml;
using OfficeOpenXml.Drawing;
using UtilFs.Collections;
using Xunit;
using static Tests.Report.ReportPipeline;
using Main = global::Da.Report.Export.Main;
using Revisions = global::Da.Report.Export.Revisions;
using RevisionTable = global::Da.Report.Export.ReportUtils.RevisionTable;
using WorkbookPaths = global::Da.Report.Export.WorkbookPaths;
using WorkbookPathType = global::Da.Report.Export.WorkbookPathType;
using ExportError = global::Da.Report.Core.ExportError;
using PeriodData = global::Da.Report.Core.PeriodData;

namespace Tests.Report;

/// <summary>
/// The export's writers that measure no text (Windows Forms' TextRenderer measures the revision
/// rows and the .XER validation labels; EPPlus' AutoFit, which needs the Windows desktop's
/// System.Drawing, sizes the settings sheet), on the report of the DEMO updates (CompileReportTests):
/// each writes into a workbook that is saved and read back. The file names of the separated mode
/// and each save failure's error.
/// </summary>
public class ExportTests : IDisposable
{
	readonly string dir = Path.Combine(Path.GetTempPath(), "report-" + Guid.NewGuid().ToString("N"));

	public ExportTests() => Directory.CreateDirectory(dir);

	public void Dispose() => Directory.Delete(dir, true);

	static PeriodData Period(int p) => Updates.Value.report.periods.rawArrayUnsafe[p];

	static int Act(string code) => Updates.Value.partitioned.unified.schedule.network.activityCodeToId[code];

	static readonly Lazy<Revisions.PrecomputedMetadata> Metadata =
		new(() => Revisions.precomputeTableMetadata(Updates.Value.partitioned, Updates.Value.report, Updates.Value.cache));

	WorkbookPaths Consolidated => new(true, dir, "Report.xlsx", FSharpValueOption<string>.ValueNone, false);

	/// <summary>A workbook with the sheets the writer fills, saved as path and opened again.</summary>
	ExcelPackage WriteAndReadBack(string name, Action<ExcelPackage> write, bool enableMacros = false)
	{
		var path = Path.Combine(dir, name);
		using (var package = Main.newPackage(enableMacros))
		{
			write(package);
			Assert.True(Main.saveWorkbook(package, path, enableMacros).IsNone);
		}
		return new ExcelPackage(new FileInfo(path));
	}

	/// <summary>The targets of the drawings' hyperlinks in a saved workbook.</summary>
	static string[] ShapeLinkTargets(string path)
	{
		using var zip = ZipFile.OpenRead(path);
		return zip.Entries.Where(e => e.FullName.StartsWith("xl/drawings/_rels/")).SelectMany(e =>
		{
			using var reader = new StreamReader(e.Open());
			var xml = System.Xml.Linq.XDocument.Parse(reader.ReadToEnd());
			return xml.Root.Elements().Where(r => ((string)r.Attribute("Type")).EndsWith("/hyperlink")).Select(r => (string)r.Attribute("Target"));
		}).ToArray();
	}

	static string[] Row(ExcelWorksheet ws, int row, int firstCol, int lastCol) =>
		Enumerable.Range(firstCol, lastCol - firstCol + 1).Select(c => ws.Cells[row, c].Text).ToArray();

	[Fact]
	public void TheSeparatedModeNamesTheOverviewAndAWorkbookAPeriod()
	{
		var culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		try
		{
			var alpha = FSharpValueOption<string>.NewValueSome("Alpha");
			Assert.Equal("Alpha - Project Overview.xlsx", Main.projectOverviewFileName(alpha, false));
			Assert.Equal("Project Overview.xlsm", Main.projectOverviewFileName(FSharpValueOption<string>.ValueNone, true));
			Assert.Equal("Project Overview.xlsx", Main.projectOverviewFileName(FSharpValueOption<string>.NewValueSome(""), false));
			// A period's workbook is named after its start, update 1's data date Mon 8 Jan 2024 for period 1.
			Assert.Equal("Alpha - Period 1 (Start DD = 08-Jan-24).xlsx", Main.getPeriodFileName(alpha, false, Period(0)));
			Assert.Equal("Period 2 (Start DD = 15-Jan-24).xlsm", Main.getPeriodFileName(FSharpValueOption<string>.ValueNone, true, Period(1)));

			var separated = new WorkbookPaths(false, dir, "", alpha, false);
			Assert.Equal(Path.Combine(dir, "Alpha - Period 2 (Start DD = 15-Jan-24).xlsx"), separated.GetPeriodPath(WorkbookPathType.Absolute, Period(1)));
			Assert.Equal("Alpha - Period 2 (Start DD = 15-Jan-24).xlsx", separated.GetPeriodPath(WorkbookPathType.Relative, Period(1)));
			Assert.Equal(Path.Combine(dir, "Alpha - Project Overview.xlsx"), separated.GetOverviewPath(WorkbookPathType.Absolute));
			// In one workbook every period's sheets are in it.
			Assert.Equal("Report.xlsx", Consolidated.GetPeriodPath(WorkbookPathType.Relative, Period(1)));
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void EachSaveFailureGivesItsExportError()
	{
		using var package = Main.newPackage(false);
		package.Workbook.Worksheets.Add("Project Overview");
		ExportError save(string path, bool enableMacros) => Main.saveWorkbook(package, path, enableMacros).Value;

		Assert.Equal(ExportError.SaveAsFailedDueToExtensionNotXLSM, save(Path.Combine(dir, "r.xlsx"), true));
		Assert.Equal(ExportError.SaveAsFailedDueToExtensionNotXLSX, save(Path.Combine(dir, "r.xlsm"), false));
		Assert.Equal(ExportError.SaveAsFailedDueToExtensionNotXLSX, save(Path.Combine(dir, "r.xls"), false));

		// A file stands where the folder would be made.
		File.WriteAllText(Path.Combine(dir, "file"), "");
		Assert.Equal(ExportError.CouldNotCreateDirectory, save(Path.Combine(dir, "file", "sub", "r.xlsx"), false));

		// Excel holds the file open.
		var open = Path.Combine(dir, "open.xlsx");
		File.WriteAllText(open, "before");
		using (new FileStream(open, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
			Assert.Equal(ExportError.SaveAsFailedLockedByOtherProcess, save(open, false));
		Assert.Equal("before", File.ReadAllText(open));

		// Where EPPlus can't replace a file that another program holds, it wraps the sharing
		// violation twice; a refused access is another failure.
		Assert.Equal(ExportError.SaveAsFailedLockedByOtherProcess, Main.saveError(new InvalidOperationException("Error saving file r.xlsx",
			new Exception("Error overwriting file r.xlsx", new IOException("The process cannot access the file because it is being used by another process.")))));
		Assert.Equal(ExportError.SaveAsFailedUnknown, Main.saveError(new InvalidOperationException("Error saving file r.xlsx", new UnauthorizedAccessException())));

		// A missing folder is made.
		var made = Path.Combine(dir, "new", "r.xlsx");
		Assert.True(Main.saveWorkbook(package, made, false).IsNone);
		Assert.True(File.Exists(made));
	}

	[Fact]
	public void TheProjectOverviewListsEachPeriodWithItsImpactsRevisionsAndLinks()
	{
		var (partitioned, report) = (Updates.Value.partitioned, Updates.Value.report);
		var revisions = report.periods.rawArrayUnsafe.Select(p => Main.periodRevisionInfo(partitioned, Metadata.Value, p)).ToArray();
		using var package = WriteAndReadBack("Report.xlsx", p =>
			Main.writeProjectOverviewSheet(p.Workbook.Worksheets.Add("Project Overview"), Consolidated, report, revisions, 1.0 / 3, 3, true, true));
		var ws = package.Workbook.Worksheets.Single();
		Assert.Equal("Project Overview", ws.Name);

		Assert.Equal(new[] { "Analysis Period", "Target Finish Impact (days)", "Revisions", "Longest Path" },
			new[] { 2, 7, 11, 18 }.Select(c => ws.Cells[21, c].Text));
		Assert.Equal(new[] { "Period", "Start", "End", "Target Finish", "Sheets", "Progress", "Revisions", "Net", "Push / Pull",
			"Activity Calendars", "Activity Types", "Irreg. Actual Starts", "Irreg. Actual Finishes", "Remaining Durations", "Relationships", "Calendar Definitions", "At Period Start" },
			Row(ws, 22, 2, 18));

		// Period 1: update 1 to update 2, the finish Mon 5 Feb 16:00 after three days of progress
		// and a day of revisions back.
		Assert.Equal((1.0, At(1, 8, 8), At(1, 15, 8), At(2, 5, 16)),
			(ws.Cells[24, 2].GetValue<double>(), ws.Cells[24, 3].GetValue<DateTime>(), ws.Cells[24, 4].GetValue<DateTime>(), ws.Cells[24, 5].GetValue<DateTime>()));
		Assert.Equal(new[] { 3.0, -1.0, 2.0 }, new[] { 7, 8, 9 }.Select(c => ws.Cells[24, c].GetValue<double>()));
		Assert.Equal("HYPERLINK(\"[Report.xlsx]'P1 - Progress Impacts'!A1\",\"P1\")", ws.Cells[24, 6].Formula);
		// Update 2 revised a relationship of period 1 and four of period 2; nothing else.
		Assert.Equal(new[] { "-", "-", "-", "-", "-" }, Row(ws, 24, 11, 15));
		Assert.Equal("-", ws.Cells[24, 17].Text);
		Assert.Equal("HYPERLINK(\"[Report.xlsx]'P1 - Relationships'!A1\",1)", ws.Cells[24, 16].Formula);
		Assert.Equal("HYPERLINK(\"[Report.xlsx]'P2 - Relationships'!A1\",4)", ws.Cells[25, 16].Formula);
		Assert.StartsWith("1: A1020 ", ws.Cells[24, 18].Text);
		Assert.Contains("A1090", ws.Cells[24, 18].Text);

		// Progress pushed period 1 three days, the revisions pulled it one: bars of a day a third
		// of the half column.
		Assert.Equal(new[] { "bar-24-pull-revision", "bar-24-push-progress" },
			ws.Drawings.Cast<ExcelDrawing>().Select(d => d.Name).Where(n => n.StartsWith("bar-24-")).OrderBy(n => n));
	}

	[Fact]
	public void ARevisionTableHasItsTitleGroupAndColumnHeaderRows()
	{
		using var package = WriteAndReadBack("Report.xlsx", p =>
			Assert.Equal(Tuple.Create(3, 7, 19), Main.writeRevisionTableFrame(p.Workbook.Worksheets.Add("P1 - Progress Impacts"), Period(0), RevisionTable.ProgressImpacts, 2, false)));
		var ws = package.Workbook.Worksheets["P1 - Progress Impacts"];

		Assert.Equal("Period 1 | Progress Impacts (2) [Description]", ws.Cells[2, 3].Text);
		Assert.Equal(new[] { "Activity", "At Complete Duration (days)", "Early Finish", "", "At Complete Duration (days)" },
			new[] { 3, 8, 10, 12, 13 }.Select(c => ws.Cells[3, c].Text));
		Assert.Equal(new[] { "Type", "#", "ID", "Name", "Total Float", "Before", "After", "Before ", "After ", "Critical",
			"Previous", "Sheet", "Current", "Next", "Sheet ", "Last", "Sheet  " }, Row(ws, 4, 3, 19));
		// Without macros the sheet labels stand nowhere.
		Assert.Equal(new[] { 14, 17, 19 }, Enumerable.Range(3, 17).Where(c => ws.Column(c).Hidden));
		Assert.Contains(ws.Drawings.Cast<ExcelDrawing>(), d => d.Name == "Progress-Impacts-legend");
		// Below the description, 7 rows high from two rows under the table, a link back to its first row.
		Assert.EndsWith("C5:S5", ((ExcelHyperLink)ws.Cells[17, 3].Hyperlink).ReferenceAddress);
	}

	static string Shifts(global::Drarotro.WorkShift[] shifts) =>
		string.Join(", ", shifts.Select(s => $"{s.StartMinute / 60:00}:{s.StartMinute % 60:00}-{s.FinishMinute / 60:00}:{s.FinishMinute % 60:00}"));

	[Fact]
	public void ACalendarAnUpdateRedefinedIsItsPeriodsCalendarDefinitionsTable()
	{
		// Update 2 edited: Saturday mornings worked and Mon 12 Feb a holiday; update 3 as update 1.
		using var folder = new DaFolder();
		var (cache, partitioned, report) = Run(UnifyTests.LoadEdited(folder, ("(0||7()())", "(0||7()((0||0(s|08:00|f|12:00)())))"),
			("(0||Exceptions()())", "(0||Exceptions()((0||0(d|45334)())))")));
		var revisions = report.periods.rawArrayUnsafe.Select(p => Main.periodRevisionInfo(partitioned, Revisions.precomputeTableMetadata(partitioned, report, cache), p)).ToArray();
		var standard = partitioned.unified.schedule.calendars.items.rawArrayUnsafe.Single(c => c.name == "Standard 5 Day").id;
		(int, int, DateTime, string, string)[] rows(int p)
		{
			var diff = partitioned.customized.diffs.rawArrayUnsafe[p];
			return Main.calendarRevisions(partitioned, diff.pre.calendarVersion.rawArrayUnsafe[standard], diff.post.calendarVersion.rawArrayUnsafe[standard])
				.Select(r => (r.kind, r.index, r.date, Shifts(r.before), Shifts(r.after))).ToArray();
		}
		// A row for the work week's Saturday and one for the holiday, each period: added (the
		// Monday's hours before), then removed (against the Monday's hours after).
		var holiday = new DateTime(2024, 2, 12);
		Assert.Equal(new[] { (0, 6, default(DateTime), "", "08:00-12:00"), (1, 1, holiday, "08:00-16:00", "") }, rows(0));
		Assert.Equal(new[] { (0, 6, default(DateTime), "08:00-12:00", ""), (1, -1, holiday, "", "08:00-16:00") }, rows(1));
		Assert.All(revisions, r => Assert.Equal(new[] { standard, standard }, r.tables[RevisionTable.CalendarDefinitions]));

		using var package = WriteAndReadBack("Report.xlsx", p =>
		{
			Main.writeProjectOverviewSheet(p.Workbook.Worksheets.Add("Project Overview"), Consolidated, report, revisions, 1.0 / 3, 3, true, false);
			Main.writeRevisionTableFrame(p.Workbook.Worksheets.Add("P1 - Calendar Definitions"), report.periods.rawArrayUnsafe[0], RevisionTable.CalendarDefinitions,
				revisions[0].tables[RevisionTable.CalendarDefinitions].Count, false);
		});
		var overview = package.Workbook.Worksheets["Project Overview"];
		Assert.Equal("Calendar Definitions", overview.Cells[22, 17].Text);
		Assert.Equal("HYPERLINK(\"[Report.xlsx]'P1 - Calendar Definitions'!A1\",2)", overview.Cells[24, 17].Formula);
		var ws = package.Workbook.Worksheets["P1 - Calendar Definitions"];
		Assert.Equal("Period 1 | Calendar Definitions (2) [Description]", ws.Cells[2, 3].Text);
		Assert.Equal(new[] { "Calendar", "Before", "After" }, new[] { 3, 6, 8 }.Select(c => ws.Cells[3, c].Text));
		Assert.Equal(new[] { "Name", "Revision", "Day / Period", "Hours", "Shifts", "Hours ", "Shifts " }, Row(ws, 4, 3, 9));
	}

	[Fact]
	public void AnActivitysAtCompleteDurationChangesLinkToTheirSheets()
	{
		var (partitioned, report, cache) = (Updates.Value.partitioned, Updates.Value.report, Updates.Value.cache);
		// A1050 grew from 40 h to 56 h in period 1 (impactful) and, say, by another day when
		// update 2 was revised in period 2.
		var a1050 = Act("A1050");
		var sequences = new Revisions.PeriodAtCompleteDurationEvents[partitioned.unified.schedule.network.numActivities][];
		sequences[a1050] = new[]
		{
			new Revisions.PeriodAtCompleteDurationEvents(0, Revisions.AtCompleteDurationEventType.ImpactfulProgressDelayOrRecovery, 3360, 3360),
			new Revisions.PeriodAtCompleteDurationEvents(1, Revisions.AtCompleteDurationEventType.RemDurRevision, 3360, 3840)
		};
		var metadata = new Revisions.PrecomputedMetadata(new TypedIndexArray<Revisions.PeriodAtCompleteDurationEvents[]>(sequences));
		var sim = partitioned.simulated.simulations.rawArrayUnsafe[0];
		using var periodStart = cache.getInputsAndOutputs(partitioned.customized, new Simulation.SimulationPtr(sim, FSharpValueOption<int>.ValueNone, sim.diff.pre.dataDate));
		var conv = sim.diff.pre.calendarVersion.rawArrayUnsafe[sim.diff.pre.activityCalendarId.rawArrayUnsafe[a1050]].conversionFactors;
		int write(ExcelPackage p, bool macros) => Revisions.addAtCompleteDurationCells(macros, Consolidated, report, metadata, Period(0), periodStart,
			p.Workbook.Worksheets.Add("P1 - Progress Impacts"), 5, 13, conv, Revisions.AtCompleteDurationEventType.ImpactfulProgressDelayOrRecovery, a1050);

		// With macros the changes link to themselves and name their sheet beside them: two days
		// more than at the period start (5 days of 8 h), 7 now, one more when revised in period 2.
		using (var package = WriteAndReadBack("macros.xlsx", p => Assert.Equal(20, write(p, true))))
		{
			var ws = package.Workbook.Worksheets.Single();
			Assert.Equal(new object[] { 2.0, null, 7.0, 1.0, "P2 - Remaining Durations", 1.0, "P2 - Remaining Durations" }, Enumerable.Range(13, 7).Select(c => ws.Cells[5, c].Value));
			Assert.Equal(new[] { "'P1 - Progress Impacts'!P5", "'P1 - Progress Impacts'!R5" }, new[] { 16, 18 }.Select(c => ((ExcelHyperLink)ws.Cells[5, c].Hyperlink).ReferenceAddress));
			Assert.Null(ws.Cells[5, 13].Hyperlink);
		}
		// Without, a formula links to the sheet in the period's workbook.
		using (var package = WriteAndReadBack("formulas.xlsx", p => write(p, false)))
		{
			var ws = package.Workbook.Worksheets.Single();
			Assert.Equal("HYPERLINK(\"[Report.xlsx]'P2 - Remaining Durations'!A1\",1)", ws.Cells[5, 16].Formula);
			Assert.Equal("HYPERLINK(\"[Report.xlsx]'P2 - Remaining Durations'!A1\",1)", ws.Cells[5, 18].Formula);
			Assert.Null(ws.Cells[5, 17].Value);
		}
		// Half a day more when revised: the formula keeps its decimal point where the culture writes a comma.
		sequences[a1050][1] = new Revisions.PeriodAtCompleteDurationEvents(1, Revisions.AtCompleteDurationEventType.RemDurRevision, 3360, 3600);
		var culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			using var package = WriteAndReadBack("comma.xlsx", p => write(p, false));
			Assert.Equal("HYPERLINK(\"[Report.xlsx]'P2 - Remaining Durations'!A1\",0.5)", package.Workbook.Worksheets.Single().Cells[5, 16].Formula);
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void TheLongestPathsSheetShowsThePathsAtThePeriodsStartHalfStepAndEnd()
	{
		using var package = WriteAndReadBack("Report.xlsx", p =>
			Main.writeLongestPathsSheet(p.Workbook.Worksheets.Add("P1 - Longest Paths"), Updates.Value.report, Period(0), 3, true));
		var ws = package.Workbook.Worksheets["P1 - Longest Paths"];
		Assert.Equal("Period 1 | Longest Paths", ws.Cells[2, 3].Text);
		Assert.Equal(new[] { "Schedule", "Data Date", "Target Finish", "Paths", "Longest Path" }, Row(ws, 3, 3, 7));
		Assert.Equal(new[] { ("Period Start", At(1, 8, 8), At(2, 1, 16)), ("Half Step", At(1, 15, 8), At(2, 6, 16)), ("Period End", At(1, 15, 8), At(2, 5, 16)) },
			Enumerable.Range(4, 3).Select(r => (ws.Cells[r, 3].Text, ws.Cells[r, 4].GetValue<DateTime>(), ws.Cells[r, 5].GetValue<DateTime>())));
		Assert.Equal("1: A1020 ", ws.Cells[4, 7].Text[..9]);
		Assert.DoesNotContain("A1020", ws.Cells[6, 7].Text);
	}

	[Fact]
	public void EachPeriodSheetsSidebarLinksToTheTablesTheWorkbookHolds()
	{
		var writePeriodOverview = FuncConvert.FromFunc<WorkbookPaths, FSharpValueOption<string>, int, PeriodData,
			FSharpFunc<int, FSharpFunc<int, FSharpFunc<List<(bool, ExcelShape)>, FSharpFunc<ExcelWorksheet, Unit>>>>>((paths, label, row, period) =>
				FuncConvert.FromFunc<int, int, List<(bool, ExcelShape)>, FSharpFunc<ExcelWorksheet, Unit>>((section, width, links) =>
					Main.generateWorksheetOverviewForPeriod(paths, label, row, period, section, width, links)));
		using var package = WriteAndReadBack("Report.xlsx", p =>
		{
			var info = new Dictionary<RevisionTable, Tuple<ExcelWorksheet, int, int, int>>();
			foreach (var (table, rows) in new[] { (RevisionTable.ProgressImpacts, 2), (RevisionTable.Relationships, 1) })
			{
				var ws = p.Workbook.Worksheets.Add($"P1 - {table.Label}");
				var frame = Main.writeRevisionTableFrame(ws, Period(0), table, rows, false);
				info.Add(table, Tuple.Create(ws, frame.Item1, frame.Item2, frame.Item3));
			}
			Main.writePeriodSidebars(Consolidated, Period(0), writePeriodOverview, info, p.Workbook.Worksheets.Add("P1 - Longest Paths"));
		});

		var progress = package.Workbook.Worksheets["P1 - Progress Impacts"];
		Assert.Equal(new[] { "Period 1", "08-Jan-24 to 15-Jan-24", "[project overview]" }, new[] { 2, 3, 4 }.Select(r => progress.Cells[r, 1].Text));
		Assert.Equal("'Project Overview'!A1", ((ExcelHyperLink)progress.Cells[4, 1].Hyperlink).ReferenceAddress);
		// Its own section open: its tables, the one the workbook lacks in gray; the other sections a tab each.
		var shapes = progress.Drawings.Cast<ExcelDrawing>().OfType<ExcelShape>().ToDictionary(s => s.Name, s => s.Text);
		Assert.Equal(("Progress Impacts", "Progress Activities", "Progress", "Revisions", "Longest Paths"),
			(shapes["sidebar-0"], shapes["sidebar-1"], shapes["Progress-link"], shapes["Revisions-link"], shapes["Longest Paths-link"]));
		Assert.Contains("currentSheet-square", shapes.Keys);
		// The revisions' section lists each of its tables, the calendar definitions last.
		var relationships = package.Workbook.Worksheets["P1 - Relationships"].Drawings.Cast<ExcelDrawing>().OfType<ExcelShape>().ToDictionary(s => s.Name, s => s.Text);
		Assert.Equal(("Relationships", "Calendar Definitions"), (relationships["sidebar-5"], relationships["sidebar-6"]));
		// The links: each table's sheet from the sidebars and tabs (the Revisions tab leads to the
		// first revision table), never to a sheet that isn't there.
		var targets = ShapeLinkTargets(Path.Combine(dir, "Report.xlsx"));
		Assert.Equal(new[] { "#'P1 - Longest Paths'!A1", "#'P1 - Progress Impacts'!A1", "#'P1 - Relationships'!A1" }, targets.Distinct().OrderBy(t => t));
	}

	[Fact]
	public void AnXlsmSheetFollowsItsSelfReferencingLinksThroughItsMacro()
	{
		using var package = Main.newPackage(true);
		var ws = package.Workbook.Worksheets.Add("P1 - Progress Impacts");
		Main.addFollowLinkMacro(ws);
		var modules = package.Workbook.VbaProject.Modules;
		Assert.Contains("Private Sub Worksheet_FollowHyperlink(ByVal Target As Hyperlink)", ws.CodeModule.Code);
		Assert.Contains("label = Target.Range.Offset(0, 1).Value", ws.CodeModule.Code);
		Assert.Contains("ThisWorkbook.Worksheets(label).Activate", ws.CodeModule.Code);
		// The workbook's module and the sheet's: nothing else.
		Assert.Equal(new[] { "", Main.FollowLinkMacro }, modules.Select(m => m.Code).OrderBy(c => c.Length));
	}
}
