/*
 * Builds the Excel workbooks of the revisions report: exporterLogic writes every sheet into one
 * workbook, and exporterLogicIndividual saves an overview workbook and then one workbook a period.
 * Before any sheet is written, periodRevisionInfo sorts each period's revised activities,
 * relationships and calendars into revision tables. writePeriodSheets then gives each table that
 * has rows its own sheet, frame first and rows second, adds the longest paths sheet, and writes
 * the sidebars last, when every sheet they link to exists. Sheets link to each other through
 * HYPERLINK formulas whose sheet names follow the pattern "P<n> - <label>"; with macros on, a
 * sheet macro follows links that point back at their own cell. saveWorkbook checks the extension
 * and whether the file is held open before saving, and turns each failure into an ExportError.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using Drarotro;
using Microsoft.FSharp.Core;
using OfficeOpenXml;
using OfficeOpenXml.Drawing;
using OfficeOpenXml.Style;
using UtilFs.Collections;
using static Da.Arrows.Core;
using static Da.Report.Core;
using static Da.Report.Export.ReportUtils;
using static Da.ScheduleCaching;
using static Da.Types;
using Color = System.Drawing.Color;
using w = System.Windows;

namespace Da.Report.Export;

public static partial class Main
{
    /// <summary>The sections of a period's sheets: their tables, a sidebar tab each.</summary>
    internal static readonly RevisionTable[] ProgressSection = { RevisionTable.ProgressImpacts, RevisionTable.ProgressActivities };

    /// <summary>
    /// The order here is the order of the sidebar links, of the sheets writePeriodSidebars visits
    /// first and of the Revisions columns on the Project Overview.
    /// </summary>
    internal static readonly RevisionTable[] RevisionsSection =
    {
        RevisionTable.ActivityCalendars, RevisionTable.ActivityTypes, RevisionTable.IrregularActualStarts, RevisionTable.IrregularActualFinishes,
        RevisionTable.RemainingDurations, RevisionTable.Relationships, RevisionTable.CalendarDefinitions
    };

    /// <summary>
    /// The same name is used when the sheet is created and in the "'Project Overview'!A1" target of
    /// each sidebar's back link, so both follow any change made here.
    /// </summary>
    internal const string ProjectOverviewSheet = "Project Overview";
    /// <summary>
    /// In pixels; the sidebar sets column 1 to (220 + 8) / 7 ≈ 32.6 character units from it.
    /// </summary>
    internal const int SidebarWidth = 220;
    /// <summary>
    /// The description box's height in pixels, which addTableTitle also gets.
    /// </summary>
    internal const int DescriptionHeight = 140;

    /// <summary>
    /// The sheet macro of the .xlsm: a cell whose link points at itself names the sheet it stands
    /// for in the next cell; following the link opens that sheet.
    /// </summary>
    internal const string FollowLinkMacro =
        "Private Sub Worksheet_FollowHyperlink(ByVal Target As Hyperlink)\r\n" +
        "    Dim label As String\r\n" +
        "    label = Target.Range.Offset(0, 1).Value\r\n" +
        "    If Len(label) = 0 Then Exit Sub\r\n" +
        "    On Error Resume Next\r\n" +
        "    ThisWorkbook.Worksheets(label).Activate\r\n" +
        "End Sub\r\n";

    /// <summary>The follow-link macro in a sheet's module (its workbook has the VBA project).</summary>
    internal static void addFollowLinkMacro(ExcelWorksheet ws) => ws.CodeModule.Code = FollowLinkMacro;

    /// <summary>
    /// Every sheet of the export is added through here, so none shows grid lines; names must be
    /// unique within a workbook.
    /// </summary>
    static ExcelWorksheet sheet(ExcelPackage package, string name)
    {
        var ws = package.Workbook.Worksheets.Add(name);
        ws.View.ShowGridLines = false;
        return ws;
    }

    /// <summary>A workbook of the export: with macros on, its VBA project, whose sheets get their modules as they're added.</summary>
    internal static ExcelPackage newPackage(bool enableMacros)
    {
        var package = new ExcelPackage();
        // A sheet has a code module for addFollowLinkMacro only when the workbook has a VBA
        // project, and that macro is added only when enableMacros is set.
        if (enableMacros) package.Workbook.CreateVBAProject();
        return package;
    }

    /// <summary>
    /// Saves a workbook: the extension must be the macros' one, the folder is made where it's
    /// missing, and a file another program holds (Excel) is not written.
    /// </summary>
    internal static FSharpValueOption<ExportError> saveWorkbook(ExcelPackage package, string path, bool enableMacros)
    {
        // Lower-cased first, so "Report.XLSM" passes the macro check as ".xlsm".
        var extension = Path.GetExtension(path).ToLowerInvariant();
        // With macros on, only an .xlsm path is accepted; without them, only .xlsx, so the package
        // is never read for a wrong extension.
        if (enableMacros && extension != ".xlsm") return FSharpValueOption<ExportError>.NewValueSome(ExportError.SaveAsFailedDueToExtensionNotXLSM);
        if (!enableMacros && extension != ".xlsx") return FSharpValueOption<ExportError>.NewValueSome(ExportError.SaveAsFailedDueToExtensionNotXLSX);
        try
        {
            // GetFullPath resolves a bare file name against the current directory, so
            // GetDirectoryName gives a real folder rather than an empty string; CreateDirectory
            // does nothing where the folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
        }
        catch (Exception)
        {
            // Any failure here, such as a denied or malformed path, is reported as
            // CouldNotCreateDirectory, before the save is tried.
            return FSharpValueOption<ExportError>.NewValueSome(ExportError.CouldNotCreateDirectory);
        }
        try
        {
            // An existing file is opened with no sharing and closed at once: if another program
            // holds it open, this throws an IOException before SaveAs starts. FileMode.Open leaves
            // the file's contents as they are.
            if (File.Exists(path)) new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
            package.SaveAs(new FileInfo(path));
            // ValueNone is success; the exporters store the export's settings only on it.
            return FSharpValueOption<ExportError>.ValueNone;
        }
        catch (Exception ex)
        {
            // Every exception from the check or the save is mapped, so no exception leaves this
            // method.
            return FSharpValueOption<ExportError>.NewValueSome(saveError(ex));
        }
    }

    /// <summary>
    /// A failed save's error: a file open elsewhere (a sharing or lock violation, which EPPlus
    /// wraps twice when it can't replace the file), or another failure.
    /// </summary>
    internal static ExportError saveError(Exception ex)
    {
        // Each layer of the exception chain is checked, so an IOException nested at any depth
        // counts. For example, an outer exception wrapping another that wraps an IOException gives
        // SaveAsFailedLockedByOtherProcess.
        for (var e = ex; e != null; e = e.InnerException)
        {
            // Missing files or folders and paths that are too long are IOExceptions too, but they
            // aren't locks, so they're skipped; any other IOException is taken as the file being
            // in use.
            if (e is IOException && e is not FileNotFoundException && e is not DirectoryNotFoundException && e is not PathTooLongException)
                return ExportError.SaveAsFailedLockedByOtherProcess;
        }
        // Reached when no layer is a lock-like IOException, including a chain with no IOException
        // in it at all.
        return ExportError.SaveAsFailedUnknown;
    }

    /// <summary>A period's revisions: the activities of each table, from the at complete duration events of the period.</summary>
    internal static PeriodRevisionInfo periodRevisionInfo(PartitionedDataset partitioned, Revisions.PrecomputedMetadata metadata, PeriodData period)
    {
        // Only tables with at least one row get a key; writePeriodSheets takes a missing key to
        // mean an empty table.
        var tables = new Dictionary<RevisionTable, List<int>>();
        void add(RevisionTable table, int id)
        {
            if (!tables.TryGetValue(table, out var rows)) tables.Add(table, rows = new List<int>());
            rows.Add(id);
        }
        // Indexed by activity id; an activity with no at complete duration events has null.
        var sequences = metadata.activityAtCompleteDurationEvents.rawArrayUnsafe;
        for (var act = 0; act < sequences.Length; act++)
        {
            if (sequences[act] == null) continue;
            foreach (var e in sequences[act])
            {
                // Events of other periods are skipped: the event's Period is matched against the
                // period's diffId.
                if (e.Period != period.diffId) continue;
                // EventType is a bit set, and bit t puts the activity in RevisionTable.All[t]; for
                // example 0b101 adds it to All[0] and All[2]. Only bits 0 to 6 are read here, and
                // relationships and calendars are added below.
                for (var t = 0; t < 7; t++)
                    if (((int)e.EventType & (1 << t)) != 0) add(RevisionTable.All[t], act);
            }
        }
        // Progress rows follow the period's progress table: impactful first, the largest first.
        foreach (var table in ProgressSection)
            if (tables.TryGetValue(table, out var rows))
                rows.Sort((a, b) => System.Array.IndexOf(period.progressTableActivities, a).CompareTo(System.Array.IndexOf(period.progressTableActivities, b)));
        // Relationships the revisions added, removed or gave another lag.
        var diff = partitioned.customized.diffs.rawArrayUnsafe[period.diffId];
        // Every relationship of the unified network is checked against the period's diff, not just
        // those of revised activities.
        for (var rel = 0; rel < partitioned.unified.schedule.network.numRelationships; rel++)
        {
            // Whether the relationship exists before and after the update, read from the diff's
            // two snapshots.
            var (before, after) = (diff.pre.relationshipExists.rawArrayUnsafe[rel], diff.post.relationshipExists.rawArrayUnsafe[rel]);
            // Added or removed when the flags differ; when they match and before is true, both
            // exist, and a changed lag still counts. && binds tighter than ||, so the lag is read
            // only for relationships present in both.
            if (before != after || before && diff.pre.relationshipLag.rawArrayUnsafe[rel] != diff.post.relationshipLag.rawArrayUnsafe[rel])
                add(RevisionTable.Relationships, rel);
        }
        // Calendars the revisions redefined: a row for each week day, exception and time period revised.
        var (preVersions, postVersions) = (diff.pre.calendarVersion.rawArrayUnsafe, diff.post.calendarVersion.rawArrayUnsafe);
        // The calendar is added once per revision row, so a calendar with three revised days is
        // listed three times; the frame's row count then equals the rows writeCalendarTableRows
        // writes, and that method takes each calendar only once through Distinct.
        for (var cal = 0; cal < preVersions.Length; cal++)
            foreach (var _ in calendarRevisions(partitioned, preVersions[cal], postVersions[cal])) add(RevisionTable.CalendarDefinitions, cal);
        // The tables hold ids in the order found: activity ids ascending within each table except
        // the sorted progress ones, then relationship ids, then calendar ids.
        return new PeriodRevisionInfo(tables);
    }

    /// <summary>
    /// A calendar's revisions from one version to another, a row each: the week days whose shifts
    /// changed (kind 0, the day), the exceptions removed, modified or added (kind 1, -1, 0 or 1,
    /// the date; one removed or added set against the standard week's day) and the time periods
    /// redefined (kind 2, the hours a day, week, month or year).
    /// </summary>
    internal static List<(int kind, int index, DateTime date, WorkShift[] before, WorkShift[] after)> calendarRevisions(PartitionedDataset partitioned,
        UnifiedCalendarVersion pre, UnifiedCalendarVersion post)
    {
        // Each row is (kind, index, date, before shifts, after shifts); date is default except for
        // exceptions, and both shift arrays are null for time periods.
        var rows = new List<(int, int, DateTime, WorkShift[], WorkShift[])>();
        // The same version id on both sides means nothing was revised, and no shifts are compared.
        if (pre.id == post.id) return rows;
        var processed = partitioned.unified.schedule.calendars.processedCalendars.rawArrayUnsafe;
        // Both sides are compared through the processed calendars' source calendars, which each
        // version points to by its processedId.
        var (before, after) = (processed[pre.processedId].SourceCalendar, processed[post.processedId].SourceCalendar);
        // Shifts match only if the arrays are the same length and each pair has the same start and
        // finish minutes, in order; the length is checked first because Zip stops at the shorter
        // array.
        static bool same(WorkShift[] a, WorkShift[] b) => a.Length == b.Length && a.Zip(b).All(s => s.First.StartMinute == s.Second.StartMinute && s.First.FinishMinute == s.Second.FinishMinute);
        // Days 0 to 6 index StandardShifts; exceptions below index it by (int)DayOfWeek, where
        // Sunday is 0.
        for (var day = 0; day < 7; day++)
            if (!same(before.StandardShifts[day], after.StandardShifts[day])) rows.Add((0, day, default, before.StandardShifts[day], after.StandardShifts[day]));
        var (b, a) = (before.Exceptions, after.Exceptions);
        // Merges the two exception lists by date and so needs both sorted ascending;
        // DateTime.MaxValue stands in for an exhausted list, so the other list's dates always sort
        // first. For example, dates [d1, d5] before and [d5, d9] after give d1 removed, d5
        // compared and d9 added.
        for (int i = 0, j = 0; i < b.Length || j < a.Length;)
        {
            var (bDate, aDate) = (i < b.Length ? b[i].Date : DateTime.MaxValue, j < a.Length ? a[j].Date : DateTime.MaxValue);
            // A removed exception is set against the day the after calendar falls back to: the
            // standard shifts of its weekday.
            if (bDate < aDate) rows.Add((1, -1, bDate, b[i++].Shifts, after.StandardShifts[(int)bDate.DayOfWeek]));
            else if (aDate < bDate) rows.Add((1, 1, aDate, before.StandardShifts[(int)aDate.DayOfWeek], a[j++].Shifts));
            else
            {
                // Both lists have the date: a row (index 0) only where the shifts differ, and both
                // indexes move on either way.
                if (!same(b[i].Shifts, a[j].Shifts)) rows.Add((1, 0, aDate, b[i].Shifts, a[j].Shifts));
                (i, j) = (i + 1, j + 1);
            }
        }
        // Periods 0 to 3 are day, week, month and year through hours(); a row carries only its
        // kind and period, and the writer reads both hours itself.
        for (var period = 0; period < 4; period++)
            if (hours(pre.conversionFactors, period) != hours(post.conversionFactors, period)) rows.Add((2, period, default, null, null));
        return rows;
    }

    /// <summary>
    /// Any period other than 0, 1 or 2 gives hours per year.
    /// </summary>
    static double hours(TimeConversionFactors factors, int period) =>
        period switch { 0 => factors.HoursPerDay, 1 => factors.HoursPerWeek, 2 => factors.HoursPerMonth, _ => factors.HoursPerYear };

    /// <summary>
    /// Matches on the enum's integer value; anything other than 0 to 4 is shown as "WBS Summary".
    /// </summary>
    static string activityTypeName(ActivityType type) => (int)type switch
    {
        0 => "Task Dependent",
        1 => "Start Milestone",
        2 => "Finish Milestone",
        3 => "Resource Dependent",
        4 => "Level of Effort",
        _ => "WBS Summary"
    };

    /// <summary>
    /// Every column is centred; the number format is left unset when none is given, and Hidden is
    /// set only when true.
    /// </summary>
    static Revisions.TableHeader header(string name, double width, string numberFormat = null, bool hidden = false) => new Revisions.TableHeader
    {
        name = name,
        width = width,
        NumberFormat = numberFormat == null ? FSharpValueOption<string>.ValueNone : FSharpValueOption<string>.NewValueSome(numberFormat),
        Hidden = hidden ? FSharpValueOption<bool>.NewValueSome(true) : FSharpValueOption<bool>.ValueNone,
        HorizontalAlignment = FSharpValueOption<ExcelHorizontalAlignment>.NewValueSome(ExcelHorizontalAlignment.Center)
    };

    static FSharpValueOption<string> label(string text) => FSharpValueOption<string>.NewValueSome(text);

    /// <summary>What a table compares before and after: the at complete duration, the calendar, the type, an actual date or the remaining duration.</summary>
    static (string group, string format) comparedValue(RevisionTable table) => table.Tag switch
    {
        0 or 1 => ("At Complete Duration (days)", "#,##0.0"),
        2 => ("Calendar", null),
        3 => ("Activity Type", null),
        4 => ("Actual Start", "dd-mmm-yy hh:mm"),
        5 => ("Actual Finish", "dd-mmm-yy hh:mm"),
        6 => ("Remaining Duration (days)", "#,##0.0"),
        _ => ("Lag (days)", "#,##0.0")
    };

    /// <summary>The columns of a revision table, from column 3, in the groups of its header rows.</summary>
    internal static Tuple<FSharpValueOption<string>, Revisions.TableHeader[]>[] revisionTableHeaders(RevisionTable table, bool enableMacros)
    {
        // format is null for the tables that compare text (calendar and type), so those columns
        // get no number format.
        var (compared, format) = comparedValue(table);
        // The calendar table has no activity columns: Name, Revision and Day / Period, then Hours
        // and Shifts before and after, seven columns in all. With the table starting in column 3,
        // the name lands in column 3 and the shifts in columns 7 and 9, the columns
        // writeCalendarTableRows sizes.
        if (table.Tag == RevisionTable.CalendarDefinitions.Tag)
            return new[]
            {
                Tuple.Create(label("Calendar"), new[] { header("Name", 24), header("Revision", 24), header("Day / Period", 14) }),
                Tuple.Create(label("Before"), new[] { header("Hours", 10), header("Shifts", 16) }),
                Tuple.Create(label("After"), new[] { header("Hours", 10), header("Shifts", 16) })
            };
        // Predecessor columns 3 to 7 (ID 5, Name 6), successor columns 8 to 12 (ID 9, Name 10),
        // then the compared lag before and after; writeRevisionTableRows sizes columns 5, 6, 9 and
        // 10 by this layout.
        if (table.Tag == RevisionTable.Relationships.Tag)
            return new[]
            {
                Tuple.Create(label("Predecessor"), new[] { header("Type", 6), header("#", 5), header("ID", 12), header("Name", 30), header("Total Float", 10, "#,##0.0") }),
                Tuple.Create(label("Successor"), new[] { header("Rel.", 6), header("ID", 12), header("Name", 30), header("Total Float", 10, "#,##0.0"), header("Critical", 9) }),
                Tuple.Create(label(compared), new[] { header("Before", 10, format), header("After", 10, format) })
            };
        // Activity columns 3 to 7, compared values 8 and 9, early finishes 10 and 11, Critical 12
        // and the at complete duration group from 13, the fixed columns writeRevisionTableRows
        // writes. Each Sheet column sits just right of Previous, Next or Last, where the
        // follow-link macro reads a label with Offset(0, 1); without macros those columns are
        // hidden.
        return new[]
        {
            Tuple.Create(label("Activity"), new[] { header("Type", 6), header("#", 5), header("ID", 12), header("Name", 30), header("Total Float", 10, "#,##0.0") }),
            Tuple.Create(label(compared), new[] { header("Before", 14, format), header("After", 14, format) }),
            Tuple.Create(label("Early Finish"), new[] { header("Before", 16, "dd-mmm-yy hh:mm"), header("After", 16, "dd-mmm-yy hh:mm") }),
            Tuple.Create(FSharpValueOption<string>.ValueNone, new[] { header("Critical", 9) }),
            Tuple.Create(label("At Complete Duration (days)"), new[]
            {
                header("Previous", 10, "#,##0.0"), header("Sheet", 24, null, !enableMacros), header("Current", 10, "#,##0.0"),
                header("Next", 10, "#,##0.0"), header("Sheet", 24, null, !enableMacros), header("Last", 10, "#,##0.0"), header("Sheet", 24, null, !enableMacros)
            })
        };
    }

    /// <summary>
    /// Each entry is (heading, subheading, text); the first has empty headings and introduces the
    /// table.
    /// </summary>
    static (string, string, string)[] revisionTableDescription(RevisionTable table)
    {
        // Only the group name is used here; the format is not needed for the description.
        var (compared, _) = comparedValue(table);
        if (table.Tag == RevisionTable.CalendarDefinitions.Tag)
            return new[]
            {
                ("", "", "The calendars whose definitions the next update revised: a row for each week day whose work hours changed, each exception removed, modified or added, and each time period redefined."),
                ("Before / After", "Hours", "the work hours of the day at the half step and at the period's end; of a time period, the hours it stands for."),
                ("Before / After", "Shifts", "the day's shifts; an exception removed or added is set against the standard week's day.")
            };
        // Tags 0 and 1 are the progress tables and 7 the relationships; every other tag gets a
        // generic sentence built from its compared value. For example, tag 6 gives "The activities
        // whose remaining duration (days) the next update revised, ...".
        var first = table.Tag switch
        {
            0 => ("", "", "The activities whose at complete duration changed between the period start and the half step and that lie on the driving path to the target: a delay or a recovery that moved it."),
            1 => ("", "", "The activities whose at complete duration changed between the period start and the half step and that did not move the target."),
            7 => ("", "", "The relationships that the next update added, removed or gave another lag."),
            _ => ("", "", $"The activities whose {compared.ToLowerInvariant()} the next update revised, between the half step and the period's end.")
        };
        // The Before / After wording turns on the same Tag <= 1 test that writeRevisionTableRows
        // uses to choose its schedules.
        return new[]
        {
            first,
            ("Total Float", "", "the smaller of the start and finish float at the period start, in days; blank where the activity has finished."),
            (compared, "Before / After", table.Tag <= 1 ? "at the period start and at the half step." : "at the half step and at the period's end."),
            ("Previous / Next / Last", "At Complete Duration", "the changes before and after this one and the activity's last change, each linked to the sheet that lists it.")
        };
    }

    /// <summary>
    /// A revision table's sheet around its rows: the headers (groups on row 3, names on row 4),
    /// the title on row 2 and the description below. Gives the first column, the row after the
    /// table and the last column.
    /// </summary>
    internal static Tuple<int, int, int> writeRevisionTableFrame(ExcelWorksheet ws, PeriodData period, RevisionTable table, int numRows, bool enableMacros)
    {
        // col is passed by reference: createTableHeaders moves it past the last header column, so
        // col - 1 is the table's last column.
        var col = PeriodTableStartCol;
        // With no rows this is the first content row itself, so the description sits right under
        // the headers.
        var rowAfterTable = RevisionsTableFirstContentRow + numRows;
        // Math.Max keeps the last row from falling above the first content row for an empty table:
        // with 0 rows, rowAfterTable - 1 would be one row too high.
        Revisions.createTableHeaders(ws, ref col, Math.Max(rowAfterTable - 1, RevisionsTableFirstContentRow), revisionTableHeaders(table, enableMacros));
        // The table's visible width in pixels, about 7 per character unit; hidden columns count 0,
        // and the description is capped at 900 pixels.
        var width = Enumerable.Range(PeriodTableStartCol, col - PeriodTableStartCol).Sum(c => ws.Column(c).Hidden ? 0 : (int)(ws.Column(c).Width * 7));
        // The label becomes a name by turning dots into spaces and then spaces into hyphens; for
        // example "A.B C" becomes "A-B-C".
        Revisions.addTableDescription(ws, Math.Min(width, 900), DescriptionHeight, table.Label.Replace('.', ' ').Replace(' ', '-'), rowAfterTable, PeriodTableStartCol, col - 1, revisionTableDescription(table));
        Revisions.addTableTitle(period, ws, table.Label, numRows, PeriodTableStartCol, col - 1, rowAfterTable, DescriptionHeight);
        // Rows above the first content row and columns left of the table stay in view, which keeps
        // the headers and the sidebar visible.
        ws.View.FreezePanes(RevisionsTableFirstContentRow, PeriodTableStartCol);
        // Returns the first column, the row after the table and the last column, which
        // writePeriodSheets stores for each sheet.
        return Tuple.Create(PeriodTableStartCol, rowAfterTable, col - 1);
    }

    /// <summary>The schedules a period's rows read: its start's (cached, with floats), and the virtual ones at its start, half step and end.</summary>
    internal sealed class PeriodSchedules
    {
        /// <summary>
        /// Taken from the cache and owned by the caller: writePeriodSheets disposes it once the
        /// period's sheets are written.
        /// </summary>
        internal CachedScheduleInputsAndOutputs periodStart;
        /// <summary>
        /// start and halfStep are this period's virtual schedules; finish is the next period's
        /// start, or the final snapshot's for the last period.
        /// </summary>
        internal VirtualScheduleInputsOutputs start, halfStep, finish;
        /// <summary>
        /// The period's before (pre) and after (post) snapshots.
        /// </summary>
        internal Customization.CustomizedDiff diff;

        internal PeriodSchedules(PartitionedDataset partitioned, ScheduleInputsOutputsCache cache, int p)
        {
            var simulated = partitioned.simulated;
            var sim = simulated.simulations.rawArrayUnsafe[p];
            diff = sim.diff;
            // The cache call is given no activity and the pre snapshot's data date, so it returns
            // the period start's inputs and outputs.
            periodStart = cache.getInputsAndOutputs(partitioned.customized, new Simulation.SimulationPtr(sim, FSharpValueOption<int>.ValueNone, diff.pre.dataDate));
            start = simulated.virtualInputsAndOutputs.rawArrayUnsafe[p].periodStart;
            halfStep = simulated.virtualInputsAndOutputs.rawArrayUnsafe[p].halfStep;
            // For example, with 3 periods, p = 2 has no next entry and takes
            // finalSnapshotVirtualInputsAndOutputs.
            finish = p + 1 < simulated.virtualInputsAndOutputs.rawArrayUnsafe.Length ? simulated.virtualInputsAndOutputs.rawArrayUnsafe[p + 1].periodStart : simulated.finalSnapshotVirtualInputsAndOutputs;
        }
    }

    /// <summary>
    /// int.MaxValue marks a missing date and gives a blank cell; any other instant is minutes after
    /// baseDate, so 1440 is one day later.
    /// </summary>
    static object date(DateTime baseDate, int instant) => instant == int.MaxValue ? "" : baseDate.AddMinutes(instant);

    /// <summary>The values a revision table compares, before and after, for an activity or a relationship.</summary>
    static (object, object) comparedValues(PartitionedDataset partitioned, PeriodSchedules s, RevisionTable table, int id)
    {
        var baseDate = partitioned.unified.schedule.baseDate;
        var (pre, post) = (s.diff.pre, s.diff.post);
        // Minutes to days with the activity's own calendar in the given snapshot; for example, 960
        // minutes on an 8 hours a day calendar is 960 / 480 = 2 days.
        double days(ScheduleSnapshot snap, int act, int minutes) =>
            minutes / (snap.calendarVersion.rawArrayUnsafe[snap.activityCalendarId.rawArrayUnsafe[act]].conversionFactors.HoursPerDay * 60d);
        // Reads id from the enclosing method, so it applies only to the activity tables.
        string calendar(ScheduleSnapshot snap) =>
            Revisions.getCalendarLabel(partitioned, FSharpValueOption<int>.NewValueSome(snap.calendarVersion.rawArrayUnsafe[snap.activityCalendarId.rawArrayUnsafe[id]].calId));
        switch (table.Tag)
        {
            case 0:
            // Both progress values are read from the virtual start and half step schedules and
            // converted with the pre snapshot's calendar, since both lie before the update's
            // revisions.
            case 1:
                return (days(pre, id, Revisions.computeAtCompleteDuration(s.start.DataDate, s.start.Activities[id], s.start.Calendars)),
                    days(pre, id, Revisions.computeAtCompleteDuration(s.halfStep.DataDate, s.halfStep.Activities[id], s.halfStep.Calendars)));
            case 2: return (calendar(pre), calendar(post));
            case 3: return (activityTypeName(pre.activityType.rawArrayUnsafe[id]), activityTypeName(post.activityType.rawArrayUnsafe[id]));
            // Actual dates compare the half step with the period's end; a missing date is blank.
            case 4: return (date(baseDate, s.halfStep.Activities[id].actualStartR), date(baseDate, s.finish.Activities[id].actualStartR));
            case 5: return (date(baseDate, s.halfStep.Activities[id].actualFinishR), date(baseDate, s.finish.Activities[id].actualFinishR));
            // Each remaining duration is converted with the calendar of its own side, pre for
            // before and post for after.
            case 6: return (days(pre, id, s.halfStep.Activities[id].rd), days(post, id, s.finish.Activities[id].rd));
            default:
                // Here id is a relationship index, not an activity id.
                var rel = partitioned.unified.schedule.network.unifiedRels.rawArrayUnsafe[id];
                // The lag is converted with the successor's calendar; a relationship absent from
                // that snapshot gives a blank cell.
                object lag(ScheduleSnapshot snap) => snap.relationshipExists.rawArrayUnsafe[id] ? days(snap, rel.succActId, snap.relationshipLag.rawArrayUnsafe[id]) : "";
                return (lag(pre), lag(post));
        }
    }

    /// <summary>
    /// A revision table's rows (measured for the ID and name columns' widths), each with the
    /// values it compares, its early finishes and, for an activity, its at complete duration
    /// changes. Near-critical rows are shaded where asked.
    /// </summary>
    internal static void writeRevisionTableRows(PartitionedDataset partitioned, ReportData reportData, Revisions.PrecomputedMetadata metadata, WorkbookPaths workbookPaths,
        TextMeasurer textMeasurer, double pixelsPerCharacter, bool enableMacros, bool showNearCritical, PeriodData period, PeriodSchedules s, ExcelWorksheet ws, RevisionTable table, List<int> ids)
    {
        var network = partitioned.unified.schedule.network;
        var (pre, post) = (s.diff.pre, s.diff.post);
        // Floats, criticality and the activities' inputs come from the period start's cached
        // schedule, whatever the table.
        var outputs = s.periodStart.outputs;
        var activities = s.periodStart.inputs.activities;
        var (startFloats, finishFloats, criticality) = (outputs.backwardPass.actStartTotalFloats, outputs.backwardPass.actFinishTotalFloats, outputs.backwardPass.actWeakCriticality);
        // The near-critical threshold, compared directly with the total float below.
        var threshold = partitioned.simulated.simulationParameters.giu;
        // Shared references that the Revisions.add*Row calls read and move on, so each row starts
        // where the last one left off.
        var (row, col) = (new FSharpRef<int>(RevisionsTableFirstContentRow), new FSharpRef<int>(PeriodTableStartCol));
        // The widest ID and name texts seen so far, in pixels, raised by the row writers and used
        // to size columns after the loop.
        var (maxId, maxName, maxSuccId, maxSuccName) = (new FSharpRef<int>(0), new FSharpRef<int>(0), new FSharpRef<int>(0), new FSharpRef<int>(0));
        var isProgress = table.Tag <= 1;
        // The same bit that periodRevisionInfo tested to put the activity in this table.
        var eventType = (Revisions.AtCompleteDurationEventType)(1 << table.Tag);
        // Early finishes compare the same two moments as the table's values: start and half step
        // for progress, half step and end otherwise.
        var (beforeSchedule, afterSchedule) = isProgress ? (s.start, s.halfStep) : (s.halfStep, s.finish);
        var baseDate = partitioned.unified.schedule.baseDate;
        for (var i = 0; i < ids.Count; i++)
        {
            var id = ids[i];
            // Read before the add call, which moves row on.
            var rowNumber = row.contents;
            var (before, after) = comparedValues(partitioned, s, table, id);
            int nearCriticalAct;
            if (table.Tag == RevisionTable.Relationships.Tag)
            {
                // A relationship still present after the update is written from the post
                // snapshot's names and calendars; a removed one from the pre snapshot's.
                var relExists = post.relationshipExists.rawArrayUnsafe[id];
                if (relExists)
                    Revisions.addRelationshipRowAfter(network.activityCodes, network.activityNames, post.activityName, post.calendarVersion, post.activityCalendarId, textMeasurer, ws, activities,
                        startFloats, finishFloats, outputs.forwardPass.relDrivingDateIsActive, outputs.backwardPass.relIsDriving, criticality, network.unifiedRels, row, col, maxId, maxName, maxSuccId, maxSuccName, i + 1, id);
                else
                    Revisions.addRelationshipRowBefore(network.activityCodes, network.activityNames, pre.activityName, pre.calendarVersion, pre.activityCalendarId, textMeasurer, ws, activities,
                        startFloats, finishFloats, outputs.forwardPass.relDrivingDateIsActive, outputs.backwardPass.relIsDriving, criticality, network.unifiedRels, row, col, maxId, maxName, maxSuccId, maxSuccName, i + 1, id);
                // The lags go at col as the add call left it, which by the headers is the compared
                // group's first column.
                ws.SetValue(rowNumber, col.contents, before);
                ws.SetValue(rowNumber, col.contents + 1, after);
                // A relationship row is shaded by its successor's float.
                nearCriticalAct = network.unifiedRels.rawArrayUnsafe[id].succActId;
            }
            else
            {
                // Progress rows take names and calendars from the pre snapshot; the other tables
                // from post.
                if (isProgress)
                    Revisions.addActivityRowBefore(network.activityCodes, network.activityNames, pre.activityName, pre.calendarVersion, pre.activityCalendarId, textMeasurer, ws, activities,
                        startFloats, finishFloats, criticality, row, col, maxId, maxName, i + 1, id);
                else
                    Revisions.addActivityRowAfter(network.activityCodes, network.activityNames, post.activityName, post.calendarVersion, post.activityCalendarId, textMeasurer, ws, activities,
                        startFloats, finishFloats, criticality, row, col, maxId, maxName, i + 1, id);
                // Columns 8 to 11 are fixed by revisionTableHeaders' activity layout: compared
                // before and after, then early finish before and after.
                ws.SetValue(rowNumber, 8, before);
                ws.SetValue(rowNumber, 9, after);
                ws.SetValue(rowNumber, 10, date(baseDate, beforeSchedule.ForwardPass.ActRemEarlyFinishes.rawArrayUnsafe[id]));
                ws.SetValue(rowNumber, 11, date(baseDate, afterSchedule.ForwardPass.ActRemEarlyFinishes.rawArrayUnsafe[id]));
                // Conversion factors of the activity's calendar in the same snapshot the row was
                // written from.
                var conv = (isProgress ? pre : post).calendarVersion.rawArrayUnsafe[(isProgress ? pre : post).activityCalendarId.rawArrayUnsafe[id]].conversionFactors;
                // Column 13 is the first of the at complete duration group.
                Revisions.addAtCompleteDurationCells(enableMacros, workbookPaths, reportData, metadata, period, s.periodStart, ws, rowNumber, 13, conv, eventType, id);
                nearCriticalAct = id;
            }
            // The smaller of start and finish float; int.MaxValue on both means no float.
            var totalFloat = Math.Min(startFloats.rawArrayUnsafe[nearCriticalAct], finishFloats.rawArrayUnsafe[nearCriticalAct]);
            // Shaded only with the option on, a positive threshold, a float that exists and is at
            // most the threshold, and an activity with no actual finish. For example, a float of 3
            // against a threshold of 5 is shaded unless the activity has finished.
            if (showNearCritical && threshold > 0 && totalFloat != int.MaxValue && totalFloat <= threshold && activities.rawArrayUnsafe[nearCriticalAct].actualFinishR == int.MaxValue)
            {
                // From the table's first column up to the column before col, as the row's writers
                // left it.
                var fill = ws.Cells[rowNumber, PeriodTableStartCol, rowNumber, col.contents - 1].Style.Fill;
                fill.PatternType = ExcelFillStyle.Solid;
                fill.BackgroundColor.SetColor(Color.FromArgb(255, 242, 204));
            }
        }
        // The ID and name columns fit their widest text (pixels at the screen's scale, in Excel's characters).
        double fit(int pixels, double least) => Math.Max(least, pixels / pixelsPerCharacter + 2);
        // For example, a widest ID of 140 pixels at 7 pixels a character gives 140 / 7 + 2 = 22
        // characters, more than the least of 12.
        ws.Column(5).Width = fit(maxId.contents, 12);
        ws.Column(6).Width = fit(maxName.contents, 30);
        if (table.Tag == RevisionTable.Relationships.Tag)
        {
            // Only the relationship table has successor ID and name columns, 9 and 10.
            ws.Column(9).Width = fit(maxSuccId.contents, 12);
            ws.Column(10).Width = fit(maxSuccName.contents, 30);
        }
    }

    /// <summary>The calendar definitions table's rows, a calendar's after another's (measured for the name and shifts columns' widths).</summary>
    internal static void writeCalendarTableRows(PartitionedDataset partitioned, TextMeasurer textMeasurer, double pixelsPerCharacter, Customization.CustomizedDiff diff,
        ExcelWorksheet ws, List<int> calendarIds)
    {
        // Versions are indexed by calendar id, on each side of the period's diff.
        var (pre, post) = (diff.pre.calendarVersion, diff.post.calendarVersion);
        var (row, col) = (new FSharpRef<int>(RevisionsTableFirstContentRow), new FSharpRef<int>(PeriodTableStartCol));
        var (maxName, maxBefore, maxAfter) = (new FSharpRef<int>(0), new FSharpRef<int>(0), new FSharpRef<int>(0));
        var shiftsBuf = new StringBuilder();
        // Distinct because periodRevisionInfo lists a calendar once per revision; each calendar's
        // rows are written together.
        foreach (var cal in calendarIds.Distinct())
            foreach (var (kind, index, date, before, after) in calendarRevisions(partitioned, pre.rawArrayUnsafe[cal], post.rawArrayUnsafe[cal]))
            {
                // Kind 0 is a week day (index is its DayOfWeek), kind 1 an exception (index -1, 0
                // or 1) and kind 2 a time period, with both hours computed here.
                if (kind == 0)
                    Revisions.addWorkweekRow(textMeasurer, ws, post, shiftsBuf, TimeOnly.MinValue, row, col, maxName, maxBefore, maxAfter, (DayOfWeek)index, before, after, cal);
                else if (kind == 1)
                    Revisions.addExceptionRow(textMeasurer, ws, post, shiftsBuf, TimeOnly.MinValue, row, col, maxName, maxBefore, maxAfter, date, before, after, index, cal);
                else
                    Revisions.addTimePeriodRow(textMeasurer, ws, post, row, col, maxName, index, hours(pre.rawArrayUnsafe[cal].conversionFactors, index),
                        hours(post.rawArrayUnsafe[cal].conversionFactors, index), cal);
            }
        double fit(int pixels, double least) => Math.Max(least, pixels / pixelsPerCharacter + 2);
        // Column 3 holds the calendar names and columns 7 and 9 the shifts before and after, by
        // the calendar table's header layout.
        ws.Column(3).Width = fit(maxName.contents, 24);
        ws.Column(7).Width = fit(maxBefore.contents, 16);
        ws.Column(9).Width = fit(maxAfter.contents, 16);
    }

    static readonly Color MedGray = Color.FromArgb(128, 128, 128), MedDarkGray = Color.FromArgb(68, 68, 68);

    /// <summary>
    /// New rich-text lists each call, so the texts of one cell don't carry over to the next;
    /// totalPaths still counts every path, including those cut by maxLongestPathFragments.
    /// </summary>
    static void writePathFragments(ExcelRange cell, PeriodSummaryDrivingPathsInfo info, int maxLongestPathFragments) =>
        writeAllRevisionsTableBuilderRow(MedGray, MedDarkGray, new List<ExcelRichText>(), new List<ExcelRichText>(), info.totalPaths,
            info.pathFragments.Take(maxLongestPathFragments).ToArray()).Invoke(cell);

    /// <summary>
    /// A period's longest paths: at its start, at its half step (where asked) and at its end (the
    /// next period's start), each with its data date, target finish and path fragments.
    /// </summary>
    internal static void writeLongestPathsSheet(ExcelWorksheet ws, ReportData reportData, PeriodData period, int maxLongestPathFragments, bool includeIntermediateLPs)
    {
        // drivingPaths[0] and summaryDrivingPaths.start belong to the period start, and
        // drivingPaths[1] to the half step.
        var rows = new List<(string, DrivingPathInfo, PeriodSummaryDrivingPathsInfo)> { ("Period Start", period.drivingPaths[0], period.summaryDrivingPaths.start) };
        if (includeIntermediateLPs) rows.Add(("Half Step", period.drivingPaths[1], period.summaryDrivingPaths.halfStep));
        var periods = reportData.periods.rawArrayUnsafe;
        // The period's end is the next period's start; the last period has no Period End row.
        if (period.diffId + 1 < periods.Length)
        {
            var next = periods[period.diffId + 1];
            rows.Add(("Period End", next.drivingPaths[0], next.summaryDrivingPaths.start));
        }
        // Five columns: schedule, data date, target finish, path count and the path fragments.
        var (first, last) = (PeriodTableStartCol, PeriodTableStartCol + 4);
        ws.Cells[PathsTableMajorHeaderRow, first].Value = $"Period {period.periodNumber} | Longest Paths";
        ws.Cells[PathsTableMajorHeaderRow, first, PathsTableMajorHeaderRow, last].Merge = true;
        ws.Cells[PathsTableMajorHeaderRow, first].Style.Font.Size = 14;
        var names = new[] { ("Schedule", 14d), ("Data Date", 16d), ("Target Finish", 16d), ("Paths", 8d), ("Longest Path", 100d) };
        for (var i = 0; i < names.Length; i++)
        {
            ws.SetValue(PathsTableMajorHeaderRow + 1, first + i, names[i].Item1);
            ws.Column(first + i).Width = names[i].Item2;
        }
        CreateHeaderStyle(true, Color.FromArgb(238, 238, 238)).Invoke(ws.Cells[PathsTableMajorHeaderRow + 1, first, PathsTableMajorHeaderRow + 1, last]);
        var row = PathsTableMajorHeaderRow + 2;
        foreach (var (name, path, info) in rows)
        {
            ws.SetValue(row, first, name);
            ws.SetValue(row, first + 1, path.start);
            ws.SetValue(row, first + 2, path.finish);
            // An overflowing path count shows "many" instead of a number.
            ws.SetValue(row, first + 3, info.totalPaths.IsOverflow ? "many" : (object)info.totalPaths.Item);
            ws.Cells[row, first + 1, row, first + 2].Style.Numberformat.Format = "dd-mmm-yy hh:mm";
            writePathFragments(ws.Cells[row, first + 4], info, maxLongestPathFragments);
            // Top-aligned so the short cells line up with the first line of the wrapped paths.
            ws.Cells[row, first, row, last].Style.VerticalAlignment = ExcelVerticalAlignment.Top;
            row++;
        }
    }

    /// <summary>
    /// The sidebars of a period's sheets: each sheet's section expanded with a link to each of its
    /// tables (gray where the workbook has none), the other sections a link each. The revision
    /// sheets go first: the first of their tables is where the other sheets' Revisions tab leads.
    /// </summary>
    internal static void writePeriodSidebars(WorkbookPaths workbookPaths, PeriodData period,
        FSharpFunc<WorkbookPaths, FSharpFunc<FSharpValueOption<string>, FSharpFunc<int, FSharpFunc<PeriodData, FSharpFunc<int, FSharpFunc<int, FSharpFunc<List<(bool, ExcelShape)>, FSharpFunc<ExcelWorksheet, Unit>>>>>>>> writePeriodOverview,
        Dictionary<RevisionTable, Tuple<ExcelWorksheet, int, int, int>> worksheetInfo, ExcelWorksheet longestPaths)
    {
        // Shared by every revision sheet, so the label that addSidebarEntry records on the first
        // revision sheet is there before the progress and longest paths sheets use it.
        var firstRevisionTable = new FSharpRef<FSharpValueOption<string>>(FSharpValueOption<string>.ValueNone);
        // Section indexes: 0 progress, 1 revisions, 2 longest paths, the order the sidebar draws
        // its tabs in; only sheets that exist are visited.
        var sheets = RevisionsSection.Where(worksheetInfo.ContainsKey).Select(t => (t, 1)).Concat(ProgressSection.Where(worksheetInfo.ContainsKey).Select(t => (t, 0)));
        // The null host appended last stands for the longest paths sheet.
        foreach (var (host, sectionIdx) in sheets.Append((null, 2)))
        {
            var ws = host == null ? longestPaths : worksheetInfo[host].Item1;
            var links = new List<(bool, ExcelShape)>();
            // Only the revision sheets share the ref; the others get a fresh one, so what they
            // record doesn't reach the Revisions tab's target.
            var firstPresent = sectionIdx == 1 ? firstRevisionTable : new FSharpRef<FSharpValueOption<string>>(FSharpValueOption<string>.ValueNone);
            if (sectionIdx == 2)
                addSidebarLink(ws, "Longest Paths", 1, 1, 1, true, links, period.periodNumber);
            else
                foreach (var table in sectionIdx == 0 ? ProgressSection : RevisionsSection)
                    Revisions.addSidebarEntry(period, worksheetInfo, firstPresent, ws, host, links, table, table.Label);
            // The sidebar lines up with the title row of a revision table, or with the major
            // header row on the longest paths sheet.
            writePeriodOverview.Invoke(workbookPaths).Invoke(firstRevisionTable.contents).Invoke(host == null ? PathsTableMajorHeaderRow : RevisionsTableTitleRow)
                .Invoke(period).Invoke(sectionIdx).Invoke(SidebarWidth).Invoke(links).Invoke(ws);
        }
    }

    /// <summary>
    /// The sidebar of a period's sheet, level with its table's first row: the period and a link
    /// back to the project overview, then the Progress, Revisions and Longest Paths tabs, the
    /// sheet's own expanded with its links.
    /// </summary>
    internal static FSharpFunc<ExcelWorksheet, Unit> generateWorksheetOverviewForPeriod_(WorkbookPaths workbookPaths, FSharpValueOption<string> firstRevisionTableLabel,
        int firstTableRow, PeriodData period, int periodSectionIdx, int width, List<(bool, ExcelShape)> worksheetLinks) =>
        FuncConvert.FromAction<ExcelWorksheet>(ws =>
        {
            // Pixels to character units at 7 pixels each; for example 220 + 8 = 228 pixels is
            // about 32.6; column 2 is a narrow gap before the table.
            ws.Column(1).Width = (width + 8) / 7.0;
            ws.Column(2).Width = 2;
            var heading = ws.Cells[firstTableRow, 1];
            heading.Value = $"Period {period.periodNumber}";
            heading.Style.Font.Bold = true;
            heading.Style.Font.Size = 12;
            ws.SetValue(firstTableRow + 1, 1, $"{period.periodStart:dd-MMM-yy} to {period.periodFinish:dd-MMM-yy}");
            var back = ws.Cells[firstTableRow + 2, 1];
            var overview = $"'{ProjectOverviewSheet}'!A1";
            // One workbook links within itself; separate workbooks link to the overview file by
            // its relative path, with the sheet after "#".
            back.Hyperlink = workbookPaths.isConsolidated ? new ExcelHyperLink(overview, "[project overview]")
                : new ExcelHyperLink(workbookPaths.GetOverviewPath(WorkbookPathType.Relative) + "#" + overview, UriKind.Relative) { Display = "[project overview]" };
            back.Style.Font.UnderLine = true;
            back.Style.Font.Color.SetColor(MedDarkGray);
            var shapes = new List<ExcelShape>();
            // The tabs' top in pixels, at 20 pixels a row, starting three rows below the heading;
            // the shape writers read and move it on.
            var currentTop = new FSharpRef<int>((firstTableRow + 3) * 20);
            for (var sectionIdx = 0; sectionIdx < 3; sectionIdx++)
            {
                // Only the sheet's own section gets worksheetLinks.
                if (sectionIdx == periodSectionIdx)
                    progressPreviewSummaryImpactShape(width, worksheetLinks, ws, shapes, currentTop, sectionIdx);
                else
                    experimental(firstRevisionTableLabel, period, width, ws, shapes, currentTop, sectionIdx);
            }
            // The sidebar is there to move between sheets on screen: it isn't printed.
            foreach (var shape in shapes) shape.Print = false;
        });

    /// <summary>
    /// The Project Overview sheet: the dataset, its target and checks on top; from row 21 the
    /// periods, each with its dates, target finish, a link to its sheets, its impacts and their
    /// bars (progress darker, revisions lighter, pushes right, pulls left); where asked its
    /// revisions by table and its longest path at its start. A period with failed checks carries
    /// their messages as a comment.
    /// </summary>
    internal static void writeProjectOverviewSheet(ExcelWorksheet ws, WorkbookPaths workbookPaths, ReportData reportData, PeriodRevisionInfo[] revisions, double scale,
        int maxLongestPathFragments, bool includeProjectOverviewRevisions, bool includeProjectOverviewLPs)
    {
        var overview = reportData.overview;
        var chart = overview.projectFinishChartData;
        var periods = reportData.periods.rawArrayUnsafe;
        ws.Cells[2, 2].Value = overview.datasetName;
        ws.Cells[2, 2].Style.Font.Size = 16;
        ws.Cells[2, 2].Style.Font.Bold = true;
        // Labels go in column 2 and values in column 4, rows 4 to 9.
        var summary = new (string, object)[]
        {
            ("Analysis Target", chart.isProjectFinish ? "Project Finish" : chart.targetActivityId + " Finish"),
            ("Target Finish", chart.targetFinishes.Length > 0 ? chart.targetFinishes[^1] : ""),
            ("Snapshots", overview.totalNumSnapshots),
            ("Analysis Periods", periods.Length),
            ("Periods with Analysis Errors", overview.totalNumPeriodsWithAnalysisErrors),
            ("Snapshots with .XER Date Discrepancies", overview.totalNumSnapshotsWithXerDiscrepancies)
        };
        for (var i = 0; i < summary.Length; i++)
        {
            ws.SetValue(4 + i, 2, summary[i].Item1);
            ws.SetValue(4 + i, 4, summary[i].Item2);
        }
        // Row 5 is the Target Finish value, the only date in the summary.
        ws.Cells[5, 4].Style.Numberformat.Format = "dd-mmm-yy hh:mm";
        ws.Cells[4, 4, 9, 4].Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;

        // The groups run left to right from OverviewTableStartCol; the optional groups below add
        // columns at the end.
        var groups = new List<(string, string[])>
        {
            ("Analysis Period", new[] { "Period", "Start", "End", "Target Finish", "Sheets" }),
            ("Target Finish Impact (days)", new[] { "Progress", "Revisions", "Net", "Push / Pull" })
        };
        if (includeProjectOverviewRevisions) groups.Add(("Revisions", RevisionsSection.Select(t => t.Label).ToArray()));
        if (includeProjectOverviewLPs) groups.Add(("Longest Path", new[] { "At Period Start" }));
        var col = OverviewTableStartCol;
        foreach (var (group, names) in groups)
        {
            ws.SetValue(OverviewMajorHeaderRow, col, group);
            // Each group's name is merged across its columns on the major header row.
            ws.Cells[OverviewMajorHeaderRow, col, OverviewMajorHeaderRow, col + names.Length - 1].Merge = true;
            for (var i = 0; i < names.Length; i++) ws.SetValue(OverviewMinorHeaderRow, col + i, names[i]);
            col += names.Length;
        }
        var lastCol = col - 1;
        CreateHeaderStyle(true, Color.FromArgb(224, 224, 224)).Invoke(ws.Cells[OverviewMajorHeaderRow, OverviewTableStartCol, OverviewMajorHeaderRow, lastCol]);
        CreateHeaderStyle(true, Color.FromArgb(238, 238, 238)).Invoke(ws.Cells[OverviewMinorHeaderRow, OverviewTableStartCol, OverviewMinorHeaderRow, lastCol]);
        // Nine widths for the period and impact columns; any optional column after them is 14
        // wide, except the longest path column, which is 80.
        var widths = new[] { 8d, 11, 11, 16, 10, 10, 10, 10, 36 };
        for (var i = 0; i < widths.Length; i++) ws.Column(OverviewTableStartCol + i).Width = widths[i];
        for (var c = OverviewTableStartCol + widths.Length; c <= lastCol; c++) ws.Column(c).Width = includeProjectOverviewLPs && c == lastCol ? 80 : 14;

        // The ninth column of the table, Push / Pull, which holds the bars.
        var barsCol = OverviewTableStartCol + 8;
        var row = new FSharpRef<int>(OverviewFirstContentRow);
        foreach (var period in periods)
        {
            var r = row.contents;
            ws.SetValue(r, 2, period.periodNumber);
            ws.SetValue(r, 3, period.periodStart);
            ws.SetValue(r, 4, period.periodFinish);
            ws.SetValue(r, 5, period.targetFinishAtFinish);
            ws.Cells[r, 3, r, 4].Style.Numberformat.Format = "dd-mmm-yy";
            ws.Cells[r, 5].Style.Numberformat.Format = "dd-mmm-yy hh:mm";
            var link = ws.Cells[r, OverviewTablePeriodLinkCol];
            // Links to the period's Progress Impacts sheet, which writePeriodSheets creates even
            // when it has no rows, so the link always has a target.
            link.Formula = $"HYPERLINK(\"[{workbookPaths.GetPeriodPath(WorkbookPathType.Relative, period)}]'P{period.periodNumber} - {RevisionTable.ProgressImpacts.Label}'!A1\",\"P{period.periodNumber}\")";
            link.Style.Font.UnderLine = true;
            link.Style.Font.Color.SetColor(Color.FromArgb(5, 99, 193));
            ws.SetValue(r, 7, period.progressImpactDays);
            ws.SetValue(r, 8, period.revisionImpactDays);
            ws.SetValue(r, 9, period.netImpactDays);
            // Negative impacts keep their minus sign, and zero shows as 0.
            ws.Cells[r, 7, r, 9].Style.Numberformat.Format = "#,##0.0;-#,##0.0;0";
            var errors = overview.periodValidationErrors.rawArrayUnsafe[period.diffId];
            if (errors.numErrors > 0)
            {
                // The .XER date checks share one message, whether it is the period's start or
                // finish that differs.
                var messages = new[] { errors.progressImpactError, errors.revisionImpactError, errors.netImpactError }.Where(e => e.IsSome).Select(e => e.Value.message)
                    .Concat(new[] { errors.periodStartXerDates, errors.periodFinishXerDates }.Where(e => e.IsSome).Select(e => ".XER dates differ from the calculated ones (see the XER Validation sheet)."))
                    .ToArray();
                addRevisionsError(Color.FromArgb(255, 235, 235), Color.FromArgb(192, 0, 0), ws.Cells[r, 2], messages);
            }
            var interval = overview.projectFinishChartData.finishData.intervalValues[period.diffId];
            addPushPullBars(ws, r, barsCol, scale, interval);
            // The optional columns start right of the bars column.
            col = barsCol + 1;
            if (includeProjectOverviewRevisions)
                foreach (var table in RevisionsSection)
                    addRevisionsCount(workbookPaths, ws, period, row, revisions[period.diffId], table, table.Label, col++);
            if (includeProjectOverviewLPs)
                writePathFragments(ws.Cells[r, col], period.summaryDrivingPaths.start, maxLongestPathFragments);
            ws.Row(r).Height = 20;
            row.contents++;
        }
        // Math.Max keeps a valid range when there are no periods.
        ws.Cells[OverviewFirstContentRow, 2, Math.Max(OverviewFirstContentRow, row.contents - 1), lastCol].Style.VerticalAlignment = ExcelVerticalAlignment.Top;
        ws.View.FreezePanes(OverviewFirstContentRow, OverviewTableStartCol);
    }

    /// <summary>A period's push and pull bars: a day is scale of the half column (70 pixels a side).</summary>
    static void addPushPullBars(ExcelWorksheet ws, int row, int col, double scale, ProjectFinishIntervalValue interval)
    {
        // Pixels a day at scale 1: bars start 2 × 35 = 70 pixels into the column, pushes growing
        // right and pulls left.
        const int half = 35;
        // Progress bars are drawn first on each side, so revision bars continue from where they
        // end.
        var parts = new (int days, bool push, bool progress)[]
        {
            (interval.curPositiveDelta.primary, true, true), (interval.curPositiveDelta.secondary, true, false),
            (interval.curNegativeDelta.primary, false, true), (interval.curNegativeDelta.secondary, false, false)
        };
        var (right, left) = (2 * half, 2 * half);
        foreach (var (days, push, progress) in parts)
        {
            // For example, 2 days at scale 0.5 gives 2 × 0.5 × 35 = 35 pixels.
            var length = (int)Math.Round(days * scale * half);
            // Rounding to 0 or a negative length draws nothing.
            if (length <= 0) continue;
            // The shape name is built from the row, push or pull, and progress or revision, so
            // each bar's name differs from the others.
            var bar = ws.Drawings.AddShape($"bar-{row}-{(push ? "push" : "pull")}-{(progress ? "progress" : "revision")}", eShapeStyle.Rect);
            bar.EditAs = eEditAs.OneCell;
            bar.Border.Fill.Style = eFillStyle.NoFill;
            bar.Fill.Style = eFillStyle.SolidFill;
            bar.Fill.Color = push ? (progress ? Color.FromArgb(192, 0, 0) : Color.FromArgb(240, 150, 150)) : (progress ? Color.FromArgb(0, 128, 64) : Color.FromArgb(150, 210, 170));
            // EPPlus positions are zero-based rows and columns with pixel offsets; a pull bar
            // starts length pixels left of its edge, so it ends at that edge.
            bar.SetPosition(row - 1, 4, col - 1, push ? right : left - length);
            bar.SetSize(length, 12);
            // Moves the side's edge outward, so the next bar on that side starts where this one
            // ends.
            if (push) right += length; else left -= length;
        }
    }

    /// <summary>A sheet of the snapshots whose project or target finish differ from their .xer files' (measured for the label column).</summary>
    internal static void writeValidationSheet(PartitionedDataset partitioned, ReportData reportData, ExcelWorksheet ws, TextMeasurer textMeasurer, double pixelsPerCharacter)
    {
        // Writing starts on row 2; the writer moves row on and raises maxLabelLength.
        var row = new FSharpRef<int>(2);
        var maxLabelLength = new FSharpRef<int>(0);
        var sims = partitioned.simulated.simulations.rawArrayUnsafe;
        var errors = reportData.overview.periodValidationErrors.rawArrayUnsafe;
        for (var p = 0; p < errors.Length; p++)
        {
            // Each period's start snapshot, plus the last period's end snapshot, so each snapshot
            // is checked once.
            var snapshots = new List<(ScheduleSnapshot, FSharpValueOption<XerDateValidationError>)> { (sims[p].diff.pre, errors[p].periodStartXerDates) };
            if (p == errors.Length - 1) snapshots.Add((sims[p].diff.post, errors[p].periodFinishXerDates));
            foreach (var (snap, error) in snapshots)
                if (error.IsSome)
                    WriteXerValidationErrors(partitioned, reportData, ws, textMeasurer, row, maxLabelLength, snap.dataDate, snap.xerProject.ProjectId, snap.xerProject.ProjectName,
                        Path.GetFileName(snap.xerProject.ContainingFile), error.Value);
        }
        // At least 16 wide; otherwise the widest label in characters plus 2.
        ws.Column(2).Width = Math.Max(16, maxLabelLength.contents / pixelsPerCharacter + 2);
        ws.Column(3).Width = 18;
        ws.Column(4).Width = 18;
    }

    /// <summary>Whether a snapshot of the report differs from its .xer file.</summary>
    static bool hasXerDiscrepancies(ReportData reportData) =>
        reportData.overview.periodValidationErrors.rawArrayUnsafe.Any(e => e.periodStartXerDates.IsSome || e.periodFinishXerDates.IsSome);

    /// <summary>
    /// A period's sheets: a table a sheet for each of its revision kinds that has rows (the
    /// progress impacts always), with the follow-link macro where macros are on; its longest
    /// paths; and each sheet's sidebar.
    /// </summary>
    internal static void writePeriodSheets(ExcelPackage package, PartitionedDataset partitioned, ScheduleInputsOutputsCache inputsOutputsCache, ReportData reportData,
        Revisions.PrecomputedMetadata metadata, WorkbookPaths workbookPaths, TextMeasurer textMeasurer, double pixelsPerCharacter, bool enableMacros, bool showNearCritical,
        int maxLongestPathFragments, bool includeIntermediateLPs, PeriodRevisionInfo revisions, PeriodData period,
        FSharpFunc<WorkbookPaths, FSharpFunc<FSharpValueOption<string>, FSharpFunc<int, FSharpFunc<PeriodData, FSharpFunc<int, FSharpFunc<int, FSharpFunc<List<(bool, ExcelShape)>, FSharpFunc<ExcelWorksheet, Unit>>>>>>>> writePeriodOverview)
    {
        // Made outside the try, which then makes sure the cached start schedule is disposed even
        // when writing a sheet throws.
        var schedules = new PeriodSchedules(partitioned, inputsOutputsCache, period.diffId);
        try
        {
            var worksheetInfo = new Dictionary<RevisionTable, Tuple<ExcelWorksheet, int, int, int>>();
            foreach (var table in RevisionTable.All)
            {
                var ids = revisions.tables.TryGetValue(table, out var rows) ? rows : null;
                // Tables without rows get no sheet, except Progress Impacts, which the project
                // overview's period links always point at.
                if (ids == null && table != RevisionTable.ProgressImpacts) continue;
                ids ??= new List<int>();
                // The name follows "P<n> - <label>", the pattern of the HYPERLINK formulas that
                // point at it.
                var ws = sheet(package, $"P{period.periodNumber} - {table.Label}");
                // The frame comes first: the row writers rely on the header columns it lays out
                // and on the widths they then override.
                var frame = writeRevisionTableFrame(ws, period, table, ids.Count, enableMacros);
                if (table == RevisionTable.CalendarDefinitions)
                    writeCalendarTableRows(partitioned, textMeasurer, pixelsPerCharacter, schedules.diff, ws, ids);
                else
                    writeRevisionTableRows(partitioned, reportData, metadata, workbookPaths, textMeasurer, pixelsPerCharacter, enableMacros, showNearCritical, period, schedules, ws, table, ids);
                // The relationship and calendar tables get no macro; the other tables have the at
                // complete duration link cells.
                if (enableMacros && table != RevisionTable.Relationships && table != RevisionTable.CalendarDefinitions) addFollowLinkMacro(ws);
                // The frame's columns and row after the table go with the sheet for the sidebar
                // entries.
                worksheetInfo.Add(table, Tuple.Create(ws, frame.Item1, frame.Item2, frame.Item3));
            }
            var longestPaths = sheet(package, $"P{period.periodNumber} - Longest Paths");
            writeLongestPathsSheet(longestPaths, reportData, period, maxLongestPathFragments, includeIntermediateLPs);
            // Last, because the sidebars link to every sheet in worksheetInfo and to the longest
            // paths sheet.
            writePeriodSidebars(workbookPaths, period, writePeriodOverview, worksheetInfo, longestPaths);
        }
        finally
        {
            schedules.periodStart.Dispose();
        }
    }

    /// <summary>The overview's sheets: the Project Overview, the analysis settings and, where a snapshot differs from its .xer file, the validation.</summary>
    static void writeOverviewSheets(ExcelPackage package, CancellationToken token, PartitionedDataset partitioned, ReportData reportData, WorkbookPaths workbookPaths,
        PeriodRevisionInfo[] revisions, double scale, TextMeasurer textMeasurer, double pixelsPerCharacter, bool enableMacros, int maxLongestPathFragments,
        bool includeProjectOverviewRevisions, bool includeProjectOverviewLPs)
    {
        // Added before any period's sheets, so in one workbook the overview is the first sheet.
        writeProjectOverviewSheet(sheet(package, ProjectOverviewSheet), workbookPaths, reportData, revisions, scale, maxLongestPathFragments,
            includeProjectOverviewRevisions, includeProjectOverviewLPs);
        // The token is passed on here; the validation sheet is added only where a snapshot differs
        // from its .xer file.
        WriteSettingsSheet(partitioned, token, sheet(package, "Settings"));
        if (hasXerDiscrepancies(reportData))
            writeValidationSheet(partitioned, reportData, sheet(package, "XER Validation"), textMeasurer, pixelsPerCharacter);
    }

    /// <summary>The font the workbook's cells are in (Calibri 11), to measure their texts.</summary>
    static TextMeasurer createTextMeasurer() => new TextMeasurer(new System.Drawing.Font("Calibri", 11f));

    /// <summary>The export's choices, kept for the dataset so the export dialog opens with them next time.</summary>
    internal static void storeExportSettings(DatabaseMetadata database, Guid datasetId, ExportMode mode, bool enableMacros, bool includeProjectOverviewRevisions,
        bool includeProjectOverviewLPs, bool includeIntermediateLPs, FSharpValueOption<string> exportPrefix)
    {
        // Each value is stored as its ToString text, so a bool is stored as "True" or "False".
        void store(string key, object value) => Database.tryWriteDatasetSetting(database, datasetId, key, value.ToString());
        // The mode is stored as whether it was consolidated; only that mode's path, or the
        // separated mode's folder, is stored as well.
        store(ReportDatasetLastSuccessfulExportWasConsolidated, mode.Tag == ExportMode.Tags.Consolidated);
        store(ReportDatasetLastSuccessfulExportHadMacrosEnabled, enableMacros);
        if (mode is ExportMode.Consolidated consolidated) store(ReportDatasetLastSuccessfulExportPath, consolidated.path);
        if (mode is ExportMode.Separated separated) store(ReportDatasetLastSuccessfulExportDirectory, separated.directory);
        // Whether a prefix was used is always stored; the prefix itself only when there is one.
        store(ReportDatasetLastSuccessfulExportUsedExportPrefix, exportPrefix.IsSome);
        if (exportPrefix.IsSome) store(ReportDatasetLastSuccessfulExportPrefix, exportPrefix.Value);
        store(ReportDatasetLastSuccessfulExportIncludedIntermediateLongestPaths, includeIntermediateLPs);
        store(ReportDatasetLastSuccessfulExportIncludedProjectOverviewRevisions, includeProjectOverviewRevisions);
        store(ReportDatasetLastSuccessfulExportIncludedProjectOverviewLongestPaths, includeProjectOverviewLPs);
    }

    /// <summary>
    /// The report as one workbook at path: the overview's sheets, then each period's, then saved.
    /// Progress runs from 10 (after the metadata) to 100; a cancellation stops between periods,
    /// before anything is saved. The text is measured at the screen's scale (dpiScale); the
    /// dispatcher is the UI thread's, which nothing of the workbook needs.
    /// </summary>
    internal static FSharpValueOption<ExportError> exporterLogic(Dispatcher dispatcher, CancellationToken token, FSharpFunc<int, Unit> reportProgressPercent,
        DatabaseMetadata database, Guid datasetId, PartitionedDataset partitioned, bool showNearCritical, ScheduleInputsOutputsCache inputsOutputsCache, w.DpiScale dpiScale,
        ReportData reportData, int maxLongestPathFragments, bool enableMacros, bool includeProjectOverviewRevisions, bool includeProjectOverviewLPs, bool includeIntermediateLPs,
        FSharpValueOption<string> exportPrefix, ExportMode mode, double scale,
        FSharpFunc<WorkbookPaths, FSharpFunc<FSharpValueOption<string>, FSharpFunc<int, FSharpFunc<PeriodData, FSharpFunc<int, FSharpFunc<int, FSharpFunc<List<(bool, ExcelShape)>, FSharpFunc<ExcelWorksheet, Unit>>>>>>>> writePeriodOverview,
        Revisions.PrecomputedMetadata metadata, string path)
    {
        // A path without the macros' extension (an empty one too) is the save's error, before its folder is read.
        if (!path.EndsWith(enableMacros ? ".xlsm" : ".xlsx", StringComparison.OrdinalIgnoreCase)) return saveWorkbook(null, path, enableMacros);
        // A consolidated workbook: its folder comes from the full path, so a bare file name
        // resolves against the current directory.
        var workbookPaths = new WorkbookPaths(true, Path.GetDirectoryName(Path.GetFullPath(path)), Path.GetFileName(path), exportPrefix, enableMacros);
        var textMeasurer = createTextMeasurer();
        // 7 pixels a character unit at 100% display scale; at 150% a character is 10.5 pixels.
        var pixelsPerCharacter = 7.0 * dpiScale.DpiScaleX;
        var periods = reportData.periods.rawArrayUnsafe;
        // Every period's revisions are found first, because the overview's counts and links need
        // all of them.
        var revisions = periods.Select(p => periodRevisionInfo(partitioned, metadata, p)).ToArray();
        using var package = newPackage(enableMacros);
        writeOverviewSheets(package, token, partitioned, reportData, workbookPaths, revisions, scale, textMeasurer, pixelsPerCharacter, enableMacros, maxLongestPathFragments,
            includeProjectOverviewRevisions, includeProjectOverviewLPs);
        // 15 once the overview's sheets are written.
        reportProgressPercent.Invoke(15);
        for (var p = 0; p < periods.Length; p++)
        {
            // A cancellation returns ValueNone, like a success, but nothing is saved and no
            // settings are stored.
            if (token.IsCancellationRequested) return FSharpValueOption<ExportError>.ValueNone;
            writePeriodSheets(package, partitioned, inputsOutputsCache, reportData, metadata, workbookPaths, textMeasurer, pixelsPerCharacter, enableMacros, showNearCritical,
                maxLongestPathFragments, includeIntermediateLPs, revisions[p], periods[p], writePeriodOverview);
            // Integer arithmetic: with 4 periods the first gives 15 + 75 / 4 = 15 + 18 = 33, and
            // the last 90.
            reportProgressPercent.Invoke(15 + 75 * (p + 1) / periods.Length);
        }
        if (token.IsCancellationRequested) return FSharpValueOption<ExportError>.ValueNone;
        // Saved only after every period is written; the settings are stored only when the save
        // succeeds.
        var result = saveWorkbook(package, path, enableMacros);
        if (result.IsNone)
            storeExportSettings(database, datasetId, mode, enableMacros, includeProjectOverviewRevisions, includeProjectOverviewLPs, includeIntermediateLPs, exportPrefix);
        // 100 is reported whether or not the save succeeded.
        reportProgressPercent.Invoke(100);
        return result;
    }

    /// <summary>
    /// The report as a folder of workbooks: the project overview, then one a period (file names
    /// from the prefix and the period), each saved as it's written; the first failure ends the
    /// export. A folder that can't be made is CouldNotCreateDirectory.
    /// </summary>
    internal static FSharpValueOption<ExportError> exporterLogicIndividual(Dispatcher dispatcher, CancellationToken token, FSharpFunc<int, Unit> reportProgressPercent,
        DatabaseMetadata database, Guid datasetId, PartitionedDataset partitioned, bool showNearCritical, ScheduleInputsOutputsCache inputsOutputsCache, w.DpiScale dpiScale,
        ReportData reportData, int maxLongestPathFragments, bool enableMacros, bool includeProjectOverviewRevisions, bool includeProjectOverviewLPs, bool includeIntermediateLPs,
        FSharpValueOption<string> exportPrefix, ExportMode mode, double scale,
        FSharpFunc<WorkbookPaths, FSharpFunc<FSharpValueOption<string>, FSharpFunc<int, FSharpFunc<PeriodData, FSharpFunc<int, FSharpFunc<int, FSharpFunc<List<(bool, ExcelShape)>, FSharpFunc<ExcelWorksheet, Unit>>>>>>>> writePeriodOverview,
        Revisions.PrecomputedMetadata metadata, string directory)
    {
        try
        {
            // Made before anything is written, so a folder that can't be made costs no work.
            Directory.CreateDirectory(directory);
        }
        catch (Exception)
        {
            return FSharpValueOption<ExportError>.NewValueSome(ExportError.CouldNotCreateDirectory);
        }
        // Separate workbooks: no file name is passed; the overview's and each period's paths come
        // from the folder and the prefix.
        var workbookPaths = new WorkbookPaths(false, directory, "", exportPrefix, enableMacros);
        var textMeasurer = createTextMeasurer();
        var pixelsPerCharacter = 7.0 * dpiScale.DpiScaleX;
        var periods = reportData.periods.rawArrayUnsafe;
        var revisions = periods.Select(p => periodRevisionInfo(partitioned, metadata, p)).ToArray();
        // The overview's workbook is saved and disposed before the first period's is built.
        using (var package = newPackage(enableMacros))
        {
            writeOverviewSheets(package, token, partitioned, reportData, workbookPaths, revisions, scale, textMeasurer, pixelsPerCharacter, enableMacros, maxLongestPathFragments,
                includeProjectOverviewRevisions, includeProjectOverviewLPs);
            // Cancelling here leaves nothing saved; a cancellation later keeps the workbooks
            // already saved.
            if (token.IsCancellationRequested) return FSharpValueOption<ExportError>.ValueNone;
            var result = saveWorkbook(package, workbookPaths.GetOverviewPath(WorkbookPathType.Absolute), enableMacros);
            if (result.IsSome) return result;
        }
        reportProgressPercent.Invoke(15);
        for (var p = 0; p < periods.Length; p++)
        {
            if (token.IsCancellationRequested) return FSharpValueOption<ExportError>.ValueNone;
            // Each period has its own workbook, disposed at the end of its pass through the loop.
            using var package = newPackage(enableMacros);
            writePeriodSheets(package, partitioned, inputsOutputsCache, reportData, metadata, workbookPaths, textMeasurer, pixelsPerCharacter, enableMacros, showNearCritical,
                maxLongestPathFragments, includeIntermediateLPs, revisions[p], periods[p], writePeriodOverview);
            var result = saveWorkbook(package, workbookPaths.GetPeriodPath(WorkbookPathType.Absolute, periods[p]), enableMacros);
            if (result.IsSome) return result;
            // 85 here, so the last period reaches 100; with 4 periods the first gives 15 + 85 / 4
            // = 15 + 21 = 36.
            reportProgressPercent.Invoke(15 + 85 * (p + 1) / periods.Length);
        }
        // Reached only once every workbook has been saved.
        storeExportSettings(database, datasetId, mode, enableMacros, includeProjectOverviewRevisions, includeProjectOverviewLPs, includeIntermediateLPs, exportPrefix);
        return FSharpValueOption<ExportError>.ValueNone;
    }
}
