/*
 * Turns a Schedule back into .xer text. exportSchedule starts either from every table of an
 * original file, read through readFile, or from an empty list with a generated header. It then
 * builds one table each for the project, calendars, WBS nodes, tasks and links, and hands each to
 * mergeRows, which swaps the rows the schedule owns for the built ones and keeps all other rows
 * and columns. writeFile and writeTables print the result in the tab-separated %T/%F/%R layout.
 * File problems come back as ExportScheduleError values inside an FSharpResult instead of being
 * thrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using Microsoft.FSharp.Core;
using XerTable = Drarotro.XerParsingHelpers.XerTable;

namespace Drarotro
{
    /// <summary>
    /// Writes .xer files: tables as they were read (the schedule merge and the obfuscation), and a
    /// schedule as the PROJECT, CALENDAR, PROJWBS, TASK and TASKPRED rows that XerParser reads.
    /// </summary>
    public static partial class XerOutput
    {
        /// <summary>
        /// Why a schedule could not be exported. Tags: 0 FileNotFound, 1 FileOpenFailed (the
        /// original file), 2 FileCreationFailed (the exported file), 3 FileInvalidFormat (the
        /// original file is not an .xer file).
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public abstract class ExportScheduleError : IStructuralEquatable
        {
            /// <summary>
            /// The numbers the case classes return from Tag, one per case.
            /// </summary>
            public static class Tags
            {
                public const int FileNotFound = 0;
                public const int FileOpenFailed = 1;
                public const int FileCreationFailed = 2;
                public const int FileInvalidFormat = 3;
            }

            /// <summary>
            /// The exception behind the failure; every case carries one, and it takes part in
            /// equality and hashing.
            /// </summary>
            internal readonly Exception item;

            internal ExportScheduleError(Exception item)
            {
                this.item = item;
            }

            public Exception Item => item;

            public abstract int Tag { get; }

            /// <summary>
            /// Each case class is sealed and has an internal constructor, so these factories are
            /// the way code outside the assembly creates an error.
            /// </summary>
            public static ExportScheduleError NewFileNotFound(Exception item) => new FileNotFound(item);

            public static ExportScheduleError NewFileOpenFailed(Exception item) => new FileOpenFailed(item);

            public static ExportScheduleError NewFileCreationFailed(Exception item) => new FileCreationFailed(item);

            public static ExportScheduleError NewFileInvalidFormat(Exception item) => new FileInvalidFormat(item);

            [Serializable]
            public sealed class FileNotFound : ExportScheduleError
            {
                internal FileNotFound(Exception item) : base(item) { }

                public override int Tag => Tags.FileNotFound;
            }

            [Serializable]
            public sealed class FileOpenFailed : ExportScheduleError
            {
                internal FileOpenFailed(Exception item) : base(item) { }

                public override int Tag => Tags.FileOpenFailed;
            }

            [Serializable]
            public sealed class FileCreationFailed : ExportScheduleError
            {
                internal FileCreationFailed(Exception item) : base(item) { }

                public override int Tag => Tags.FileCreationFailed;
            }

            [Serializable]
            public sealed class FileInvalidFormat : ExportScheduleError
            {
                internal FileInvalidFormat(Exception item) : base(item) { }

                public override int Tag => Tags.FileInvalidFormat;
            }

            /// <summary>
            /// Two errors are equal when they are the same case and the comparer finds their
            /// exceptions equal. GetHashCode hashes the exception with the same comparer, so equal
            /// errors hash alike.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp) =>
                obj is ExportScheduleError other && Tag == other.Tag && comp.Equals(item, other.item);

            public int GetHashCode(IEqualityComparer comp) => HashCode.Combine(Tag, comp.GetHashCode(item));
        }

        /// <summary>
        /// Unit holds no value, so one Ok result is shared by every successful write.
        /// </summary>
        internal static readonly FSharpResult<Unit, ExportScheduleError> ok = FSharpResult<Unit, ExportScheduleError>.NewOk(null);

        internal static FSharpResult<Unit, ExportScheduleError> error(ExportScheduleError e) => FSharpResult<Unit, ExportScheduleError>.NewError(e);

        /// <summary>The ERMHDR line of a file written from scratch, dated with the export day.</summary>
        internal static string standardHeader(DateTime exportDate) =>
            "ERMHDR\t19.12\t" + exportDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "\tProject\t\t\t\tProject Management\tUSD";

        /// <summary>
        /// Minute-precision, invariant-culture stamp such as 2024-03-05 14:30; an absent date
        /// writes an empty field.
        /// </summary>
        internal static string date(FSharpValueOption<DateTime> value) =>
            value.IsSome ? value.Value.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) : "";

        /// <summary>
        /// The round-trip format keeps every digit the double needs and always uses a dot: 450
        /// minutes / 60 is written 7.5, and 480 / 60 is written 8.
        /// </summary>
        internal static string number(double value) => value.ToString("R", CultureInfo.InvariantCulture);

        /// <summary>
        /// Y or N, the values that the PROJECT and PROJWBS flag columns hold.
        /// </summary>
        internal static string flag(bool value) => value ? "Y" : "N";

        /// <summary>A value as a field: tabs and line breaks would end the field or the row.</summary>
        internal static string field(string value)
        {
            // A null value, such as an unset name, writes an empty field instead of failing.
            if (value == null)
                return "";
            // The string is copied only when one of the three characters is present. Each of them
            // becomes a space, so a name holding a tab is written with a space there and the row
            // keeps its column count.
            return value.IndexOfAny(new[] { '\t', '\r', '\n' }) < 0 ? value : value.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
        }

        /// <summary>
        /// The ERMHDR line, then each table's %T, %F and %R lines (a row gets a value for each
        /// field, empty where it is short), then %E.
        /// </summary>
        internal static void writeTables(TextWriter writer, string header, IEnumerable<XerTable> tables)
        {
            // Line breaks are stripped from the header so it stays the single first line; every
            // line of the output ends in CR LF.
            writer.Write(header.Replace("\r", "").Replace("\n", ""));
            writer.Write("\r\n");
            // Tables are written in list order, so a merged table appears where the original file
            // had it.
            foreach (XerTable table in tables)
            {
                writer.Write("%T\t");
                writer.Write(field(table.name));
                // %F is followed by the tab-separated field names; a table with no fields writes a
                // bare %F line.
                writer.Write("\r\n%F");
                foreach (string name in table.fields)
                {
                    writer.Write('\t');
                    writer.Write(field(name));
                }
                writer.Write("\r\n");
                foreach (string[] row in table.rows)
                {
                    writer.Write("%R");
                    // Columns follow table.fields, not the row. A shorter row gets empty trailing
                    // fields and values past the last field are not written, so every %R line has
                    // one tab per field.
                    for (int i = 0; i < table.fields.Length; i++)
                    {
                        writer.Write('\t');
                        if (i < row.Length)
                            writer.Write(field(row[i]));
                    }
                    writer.Write("\r\n");
                }
            }
            // %E closes the output after the last table, even when there are no tables.
            writer.Write("%E\r\n");
        }

        /// <summary>Writes the tables to path in the encoding; FileCreationFailed when the file can't be written.</summary>
        internal static FSharpResult<Unit, ExportScheduleError> writeFile(Encoding encoding, string path, string header, IEnumerable<XerTable> tables)
        {
            try
            {
                // append is false, so an existing file at path is overwritten. The using block
                // flushes and closes the writer before ok is returned.
                using (var writer = new StreamWriter(path, false, encoding))
                    writeTables(writer, header, tables);
                return ok;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                // Only the listed I/O, access, bad-path and unsupported-path exceptions become
                // FileCreationFailed; any other exception propagates to the caller.
                return error(ExportScheduleError.NewFileCreationFailed(ex));
            }
        }

        /// <summary>
        /// Reads every table of an .xer file with its ERMHDR line: FileNotFound, FileOpenFailed or
        /// FileInvalidFormat when it can't.
        /// </summary>
        internal static FSharpResult<Tuple<string, List<XerTable>>, ExportScheduleError> readFile(Encoding encoding, string path, CancellationToken token)
        {
            try
            {
                // A byte order mark in the file overrides the given encoding.
                using (var reader = new StreamReader(path, encoding, true))
                {
                    string header;
                    // The filter accepts every table name, so tables the schedule never touches
                    // are carried through to the output unchanged.
                    List<XerTable> tables = XerParsingHelpers.readTableList(reader, _ => true, token, out header);
                    return FSharpResult<Tuple<string, List<XerTable>>, ExportScheduleError>.NewOk(Tuple.Create(header, tables));
                }
            }
            catch (Exception ex) when (ex is FileNotFoundException || ex is DirectoryNotFoundException)
            {
                // This clause comes first because FileNotFoundException is itself an IOException;
                // otherwise the last clause would report it as FileOpenFailed.
                return FSharpResult<Tuple<string, List<XerTable>>, ExportScheduleError>.NewError(ExportScheduleError.NewFileNotFound(ex));
            }
            catch (Exception ex) when (ex is InvalidDataException || ex is FormatException)
            {
                // Parse failures from the table reader mean the original is not a readable .xer
                // file.
                return FSharpResult<Tuple<string, List<XerTable>>, ExportScheduleError>.NewError(ExportScheduleError.NewFileInvalidFormat(ex));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                return FSharpResult<Tuple<string, List<XerTable>>, ExportScheduleError>.NewError(ExportScheduleError.NewFileOpenFailed(ex));
            }
        }

        /// <summary>
        /// Writes the schedule to outputPath. With an original file, its tables are kept and the
        /// schedule's rows take the place of the project's rows there (fields the schedule does
        /// not set keep the original's values; the project's rows the schedule no longer has are
        /// left out); without one the file holds the schedule's five tables alone. External
        /// relationships are written only as the original file holds them.
        /// </summary>
        public static FSharpResult<Unit, ExportScheduleError> exportSchedule(Encoding encoding, FSharpValueOption<string> originalPath, string outputPath, Schedule schedule)
        {
            string header;
            List<XerTable> tables;
            if (originalPath.IsSome)
            {
                // No cancellation token is available here, so the read of the original cannot be
                // cancelled.
                FSharpResult<Tuple<string, List<XerTable>>, ExportScheduleError> read = readFile(encoding, originalPath.Value, CancellationToken.None);
                // A read failure is returned as it is, and nothing is written.
                if (read.IsError)
                    return error(read.ErrorValue);
                header = read.ResultValue.Item1;
                tables = read.ResultValue.Item2;
            }
            else
            {
                // Without an original, each merge below adds its table at the end, so the output
                // holds project, calendar, WBS, task and link tables in that order.
                header = standardHeader(DateTime.Today);
                tables = new List<XerTable>();
            }
            // Ids are kept as invariant-culture strings because XerTable rows hold text, so the
            // ownership tests below compare text without parsing each row.
            int projectId = schedule.ProjectInfo.XerId;
            var calendarIds = new HashSet<string>();
            foreach (Calendar calendar in schedule.Calendars.rawArrayUnsafe)
                calendarIds.Add(calendar.XerId.ToString(CultureInfo.InvariantCulture));
            var taskIds = new HashSet<string>();
            foreach (Activity activity in schedule.Activities.rawArrayUnsafe)
                taskIds.Add(activity.XerId.ToString(CultureInfo.InvariantCulture));
            string project = projectId.ToString(CultureInfo.InvariantCulture);

            // A PROJECT row is owned only when its proj_id is this project, so other projects in
            // the original keep their rows untouched.
            mergeRows(tables, projectTable(schedule), "proj_id", (t, row) => t.get(row, "proj_id") == project);
            // Calendars are owned by id rather than by project. This also covers the global and
            // resource calendars held in the schedule, while calendars it does not hold stay as
            // they are.
            mergeRows(tables, calendarTable(schedule), "clndr_id", (t, row) => calendarIds.Contains(t.get(row, "clndr_id")));
            mergeRows(tables, wbsTable(schedule), "wbs_id", (t, row) => t.get(row, "proj_id") == project);
            // The project's tasks are replaced; links whose task is gone go with it.
            mergeRows(tables, taskTable(schedule), "task_id", (t, row) => t.get(row, "proj_id") == project);
            // This is still the original TASKPRED object, because mergeRows replaces it only at
            // the link merge below. RemoveAll therefore edits the very rows relationshipTable
            // reads.
            XerTable originalLinks = tables.Find(t => t.name == "TASKPRED");
            // A link is dropped when its end inside this project names a task the schedule no
            // longer has; links between other projects are left alone.
            if (originalLinks != null)
                originalLinks.rows.RemoveAll(row =>
                    (originalLinks.get(row, "proj_id") == project && !taskIds.Contains(originalLinks.get(row, "task_id")))
                    || (originalLinks.get(row, "pred_proj_id") == project && !taskIds.Contains(originalLinks.get(row, "pred_task_id"))));
            // Owned links are those with both ends among the schedule's tasks. A link to another
            // project's task is not owned and survives unchanged, which is how external
            // relationships keep the original's form.
            mergeRows(tables, relationshipTable(schedule, originalLinks), "task_pred_id",
                (t, row) => taskIds.Contains(t.get(row, "task_id")) && taskIds.Contains(t.get(row, "pred_task_id")));
            // The header is the original's ERMHDR line when there was one, otherwise the generated
            // one.
            return writeFile(encoding, outputPath, header, tables);
        }

        /// <summary>
        /// Puts the written rows in place of the table's rows that owned selects: a row with the
        /// same key takes the written fields over its own, an owned row without one is left out,
        /// and the other written rows follow. The table's fields gain the written ones.
        /// </summary>
        internal static void mergeRows(List<XerTable> tables, XerTable written, string key, Func<XerTable, string[], bool> owned)
        {
            // Tables are matched by name. When the list has no such table, the written table is
            // appended as it is, with no merging.
            int index = tables.FindIndex(t => t.name == written.name);
            if (index < 0)
            {
                tables.Add(written);
                return;
            }
            XerTable original = tables[index];
            // The merged columns are the original's, in their order, followed by written columns
            // the original lacks: original (a, b) and written (b, c) give (a, b, c).
            var fields = new List<string>(original.fields);
            foreach (string name in written.fields)
            {
                if (!original.fieldIndexes.ContainsKey(name))
                    fields.Add(name);
            }
            var merged = new XerTable(original.name, fields.ToArray());
            // Written rows are indexed by key; if two written rows share a key, the later one is
            // the one a matching original row takes.
            var writtenRows = new Dictionary<string, string[]>();
            foreach (string[] row in written.rows)
                writtenRows[written.get(row, key)] = row;
            // Keys already placed at an original row's position. Such written rows are not
            // appended again, and a second owned original row with the same key is dropped.
            var used = new HashSet<string>();
            foreach (string[] row in original.rows)
            {
                // Each original row starts from its own value for every merged column, so fields
                // the written table lacks keep the original's data.
                var values = new string[fields.Count];
                for (int i = 0; i < values.Length; i++)
                    values[i] = original.get(row, fields[i]);
                // Rows that are not owned are copied unchanged, even when their key matches a
                // written row.
                if (owned(original, row))
                {
                    string[] writtenRow;
                    string rowKey = original.get(row, key);
                    // An owned row is left out when the schedule has no row with its key, or when
                    // an earlier owned row already took that key.
                    if (!writtenRows.TryGetValue(rowKey, out writtenRow) || !used.Add(rowKey))
                        continue;
                    // Written values are placed by column name, so the written table's field order
                    // need not match the original's.
                    for (int i = 0; i < written.fields.Length; i++)
                        values[merged.fieldIndexes[written.fields[i]]] = writtenRow[i];
                }
                merged.rows.Add(values);
            }
            // Written rows that no owned original row matched are appended, in written order,
            // after all original rows.
            foreach (string[] row in written.rows)
            {
                if (used.Contains(written.get(row, key)))
                    continue;
                var values = new string[fields.Count];
                for (int i = 0; i < values.Length; i++)
                    values[i] = written.get(row, fields[i]);
                merged.rows.Add(values);
            }
            // The merged table replaces the original in place, keeping the table's position in the
            // file.
            tables[index] = merged;
        }

        internal static XerTable table(string name, params string[] fields) => new XerTable(name, fields);

        /// <summary>
        /// Invariant culture so ids never pick up culture-specific digits or signs.
        /// </summary>
        internal static string id(int xerId) => xerId.ToString(CultureInfo.InvariantCulture);

        internal static XerTable projectTable(Schedule schedule)
        {
            ProjectInfo info = schedule.ProjectInfo;
            SchedulingOptions options = schedule.SchedulingOptions;
            // One row holding only the columns the parser reads; in a merge, the original's other
            // PROJECT columns survive.
            XerTable t = table("PROJECT", "proj_id", "proj_short_name", "clndr_id", "last_recalc_date", "plan_start_date", "scd_end_date", "plan_end_date",
                "sched_retained_logic", "sched_progress_override", "sched_lag_early_start_flag", "sched_calendar_on_relationship_lag", "sched_use_expect_end_flag",
                "critical_path_type", "critical_drtn_hr_cnt", "export_flag");
            string lagCalendar;
            // The reverse of the parser's lag-calendar mapping; Predecessor and any other value
            // write rcal_Predecessor.
            switch (options.LagCalendarMode)
            {
                case LagCalendarMode.Successor: lagCalendar = "rcal_Successor"; break;
                case LagCalendarMode.TwentyFourHour: lagCalendar = "rcal_24Hour"; break;
                case LagCalendarMode.ProjectDefault: lagCalendar = "rcal_ProjDefault"; break;
                default: lagCalendar = "rcal_Predecessor"; break;
            }
            // Null unless the critical path is defined by total float. The longest-path case
            // writes CT_DrivPath with an empty threshold.
            var totalFloat = info.CriticalPathType as CriticalPathType.TotalFloatMinutesAtMost;
            // The progress mode becomes two flags: RetainedLogic sets only the first,
            // ProgressOverride only the second, and ActualDates neither. The float threshold goes
            // from minutes to hours (600 becomes 10), an unset default calendar leaves clndr_id
            // empty, and export_flag is N for an external stub.
            t.rows.Add(new[]
            {
                id(info.XerId), info.ProjectId, info.DefaultCalendarXerId.IsSome ? id(info.DefaultCalendarXerId.Value) : "",
                date(info.DataDate), date(info.PlannedStart), date(info.CurrentFinish), date(info.MustFinishBy),
                flag(options.ProgressedSchedulingMode == ProgressedSchedulingMode.RetainedLogic),
                flag(options.ProgressedSchedulingMode == ProgressedSchedulingMode.ProgressOverride),
                flag(options.StartToStartLagMode == StartToStartLagMode.EarlyStart), lagCalendar, flag(options.UseExpectedFinishDates),
                totalFloat == null ? "CT_DrivPath" : "CT_TotFloat", totalFloat == null ? "" : number(totalFloat.Item / 60.0),
                flag(!info.IsExternalStub),
            });
            return t;
        }

        internal static XerTable calendarTable(Schedule schedule)
        {
            XerTable t = table("CALENDAR", "clndr_id", "clndr_name", "proj_id", "clndr_type", "day_hr_cnt", "week_hr_cnt", "month_hr_cnt", "year_hr_cnt", "clndr_data");
            foreach (Calendar c in schedule.Calendars.rawArrayUnsafe)
            {
                // Any type other than PROJECT or RESOURCE is written as CA_Base, the global type.
                string type = c.Type == CalendarType.PROJECT ? "CA_Project" : c.Type == CalendarType.RESOURCE ? "CA_Rsrc" : "CA_Base";
                TimeConversionFactors f = c.ConversionFactors;
                // proj_id is filled only for project calendars, with this project's id; global and
                // resource calendars carry none.
                t.rows.Add(new[]
                {
                    id(c.XerId), c.Name, c.Type == CalendarType.PROJECT ? id(schedule.ProjectInfo.XerId) : "", type,
                    number(f.HoursPerDay), number(f.HoursPerWeek), number(f.HoursPerMonth), number(f.HoursPerYear), calendarData(c),
                });
            }
            return t;
        }

        /// <summary>
        /// Hours wrap at 24, so a finish of 1440 minutes, the following midnight, is written 00:00;
        /// 510 gives 08:30.
        /// </summary>
        internal static string time(int minute) => string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}", minute / 60 % 24, minute % 60);

        internal static void shifts(StringBuilder data, WorkShift[] shifts)
        {
            // Each shift is a child node numbered from 0 with s and f parameters, e.g.
            // (0||0(s|08:00|f|12:00)()) for the first shift.
            for (int i = 0; i < shifts.Length; i++)
                data.Append("(0||").Append(i).Append("(s|").Append(time(shifts[i].StartMinute)).Append("|f|").Append(time(shifts[i].FinishMinute)).Append(")())");
        }

        /// <summary>
        /// CALENDAR.clndr_data: the standard week under DaysOfWeek (days "1" Sunday to "7"
        /// Saturday) and the exceptions (days counted from 1899-12-30) under Exceptions; a shift
        /// ending at midnight is written 00:00.
        /// </summary>
        internal static string calendarData(Calendar calendar)
        {
            // Builds the nested node text that readCalendarData parses: a CalendarData root whose
            // children list holds the week node and the exceptions node.
            var data = new StringBuilder("(0||CalendarData()((0||DaysOfWeek()(");
            for (int day = 0; day < 7; day++)
            {
                // StandardShifts is indexed from 0 for Sunday, so index day is written as node day
                // + 1.
                data.Append("(0||").Append(day + 1).Append("()(");
                shifts(data, calendar.StandardShifts[day]);
                data.Append("))");
            }
            data.Append("))(0||Exceptions()(");
            for (int i = 0; i < calendar.Exceptions.Length; i++)
            {
                CalendarException exception = calendar.Exceptions[i];
                // The exception's time of day is dropped before the day count is taken: 2024-01-01
                // is written d|45292.
                data.Append("(0||").Append(i).Append("(d|").Append((int)(exception.Date.Date - XerParser.calendarDayZero).TotalDays).Append(")(");
                shifts(data, exception.Shifts);
                data.Append("))");
            }
            // Closes the Exceptions children and node, then the root's children list and the root
            // node itself.
            return data.Append("))))").ToString();
        }

        internal static XerTable wbsTable(Schedule schedule)
        {
            XerTable t = table("PROJWBS", "wbs_id", "proj_id", "seq_num", "proj_node_flag", "wbs_short_name", "wbs_name", "parent_wbs_id");
            // Only the node whose XerId equals the project's RootWbsXerId gets proj_node_flag Y.
            FSharpValueOption<int> root = schedule.ProjectInfo.RootWbsXerId;
            foreach (WbsNode node in schedule.WbsNodes.rawArrayUnsafe)
            {
                // ParentNodeId is an index into the schedule's WbsNodes, so it is turned back into
                // that node's XerId. A node without a parent writes an empty parent_wbs_id.
                t.rows.Add(new[]
                {
                    id(node.XerId), id(schedule.ProjectInfo.XerId), id(node.SeqNum), flag(root.IsSome && root.Value == node.XerId), node.ShortCode, node.Name,
                    node.ParentNodeId.IsSome ? id(schedule.WbsNodes[node.ParentNodeId.Value].XerId) : "",
                });
            }
            return t;
        }

        internal static string taskType(ActivityType type)
        {
            switch (type)
            {
                case ActivityType.ResourceDependent: return "TT_Rsrc";
                case ActivityType.StartMilestone: return "TT_Mile";
                case ActivityType.FinishMilestone: return "TT_FinMile";
                case ActivityType.LevelOfEffort: return "TT_LOE";
                case ActivityType.WbsSummary: return "TT_WBS";
                // TaskDependent, and any other value, writes TT_Task.
                default: return "TT_Task";
            }
        }

        /// <summary>
        /// Every early constraint other than finish-on-or-after writes start-on-or-after; late()
        /// does the same with finish-on-or-before.
        /// </summary>
        internal static string early(EarlyDateConstraint constraint) => constraint is EarlyDateConstraint.FinishOnOrAfter ? "CS_MEOA" : "CS_MSOA";

        internal static string late(LateDateConstraint constraint) => constraint is LateDateConstraint.FinishOnOrBefore ? "CS_MEOB" : "CS_MSOB";

        /// <summary>TASK.cstr_type, cstr_date, cstr_type2 and cstr_date2 of the constraint.</summary>
        internal static string[] constraint(ActivityConstraint constraint)
        {
            FSharpValueOption<DateTime> none = FSharpValueOption<DateTime>.ValueNone;
            // Constraint dates are always set, so each is wrapped as a present value for date().
            Func<DateTime, string> at = d => date(FSharpValueOption<DateTime>.NewValueSome(d));
            switch (constraint)
            {
                case ActivityConstraint.StartOn c: return new[] { "CS_MSO", at(c.Item), "", "" };
                case ActivityConstraint.FinishOn c: return new[] { "CS_MEO", at(c.Item), "", "" };
                case ActivityConstraint.MandatoryStart c: return new[] { "CS_MANDSTART", at(c.Item), "", "" };
                case ActivityConstraint.MandatoryFinish c: return new[] { "CS_MANDFIN", at(c.Item), "", "" };
                // The early date is the primary. Its optional late partner fills cstr_type2 and
                // cstr_date2, which stay empty when there is none.
                case ActivityConstraint.EarlyDate c:
                    return new[] { early(c.Item.Item1), at(c.Item.Item1.Item), c.Item.Item2.IsSome ? late(c.Item.Item2.Value) : "", c.Item.Item2.IsSome ? at(c.Item.Item2.Value.Item) : "" };
                // Mirror of the early case, with the late date as the primary.
                case ActivityConstraint.LateDate c:
                    return new[] { late(c.Item.Item1), at(c.Item.Item1.Item), c.Item.Item2.IsSome ? early(c.Item.Item2.Value) : "", c.Item.Item2.IsSome ? at(c.Item.Item2.Value.Item) : "" };
                default:
                    // AsLateAsPossible writes CS_ALAP. The remaining case, as soon as possible,
                    // writes an empty cstr_type, which readConstraint reads back as
                    // AsSoonAsPossible.
                    return new[] { constraint.Equals(ActivityConstraint.AsLateAsPossible) ? "CS_ALAP" : "", "", "", "" };
            }
        }

        internal static XerTable taskTable(Schedule schedule)
        {
            // Only the columns the parser reads; other columns of an original TASK row are kept by
            // the merge.
            XerTable t = table("TASK", "task_id", "proj_id", "wbs_id", "clndr_id", "phys_complete_pct", "task_type", "status_code", "task_code", "task_name",
                "cstr_type", "cstr_date", "cstr_type2", "cstr_date2", "remain_drtn_hr_cnt", "target_drtn_hr_cnt", "act_start_date", "act_end_date",
                "suspend_date", "resume_date", "expect_end_date", "external_early_start_date", "early_start_date", "early_end_date");
            foreach (Activity a in schedule.Activities.rawArrayUnsafe)
            {
                // The four values land in cstr_type, cstr_date, cstr_type2 and cstr_date2, in that
                // order.
                string[] c = constraint(a.Constraint);
                // WBS node and calendar are held as indexes and written as their XerIds. Percent
                // goes from a fraction to a percentage (0.25 to 25) and durations from minutes to
                // hours (2400 to 40). An actual finish means complete; otherwise an actual start
                // means active.
                t.rows.Add(new[]
                {
                    id(a.XerId), id(schedule.ProjectInfo.XerId), id(schedule.WbsNodes[a.WbsNodeId].XerId), id(schedule.Calendars[a.CalendarId].XerId),
                    number(a.PhysicalPercentComplete * 100.0), taskType(a.ActivityType),
                    a.ActualFinish.IsSome ? "TK_Complete" : a.ActualStart.IsSome ? "TK_Active" : "TK_NotStart", a.Code, a.Name,
                    c[0], c[1], c[2], c[3], number(a.RemainingDuration / 60.0), number(a.OriginalDuration / 60.0),
                    date(a.ActualStart), date(a.ActualFinish), date(a.SuspendDate), date(a.ResumeDate), date(a.ExpectedFinish),
                    date(a.ExternalEarlyStart), date(a.EarlyStart), date(a.EarlyFinish),
                });
            }
            return t;
        }

        internal static string predType(RelationshipType type)
        {
            switch (type)
            {
                case RelationshipType.SS: return "PR_SS";
                case RelationshipType.FF: return "PR_FF";
                case RelationshipType.SF: return "PR_SF";
                // FS and any unlisted type write PR_FS.
                default: return "PR_FS";
            }
        }

        /// <summary>
        /// The schedule's links; a link the original file holds (same predecessor and successor)
        /// keeps its task_pred_id, a new one takes the next free id.
        /// </summary>
        internal static XerTable relationshipTable(Schedule schedule, XerTable original)
        {
            XerTable t = table("TASKPRED", "task_pred_id", "task_id", "pred_task_id", "proj_id", "pred_proj_id", "pred_type", "lag_hr_cnt");
            // Keyed by (pred_task_id, task_id) as text, the same pair the schedule's links produce
            // below.
            var ids = new Dictionary<Tuple<string, string>, string>();
            // nextId ends one past the largest integer task_pred_id among the remaining original
            // rows: ids 3, 7 and a non-number give 8. Ids that are not integers are still reused
            // but do not raise nextId.
            int nextId = 1;
            if (original != null)
            {
                foreach (string[] row in original.rows)
                {
                    // If the original lists the same pair twice, the later row's id is used.
                    ids[Tuple.Create(original.get(row, "pred_task_id"), original.get(row, "task_id"))] = original.get(row, "task_pred_id");
                    int rowId;
                    if (int.TryParse(original.get(row, "task_pred_id"), NumberStyles.Integer, CultureInfo.InvariantCulture, out rowId) && rowId >= nextId)
                        nextId = rowId + 1;
                }
            }
            string project = id(schedule.ProjectInfo.XerId);
            foreach (Relationship r in schedule.Relationships.rawArrayUnsafe)
            {
                // Relationship ends are activity indexes, turned back into TASK ids.
                string pred = id(schedule.Activities[r.PredecessorId].XerId);
                string succ = id(schedule.Activities[r.SuccessorId].XerId);
                string rowId;
                // A new link takes nextId and advances it, so two new links get consecutive ids, 8
                // then 9 in the example above.
                if (!ids.TryGetValue(Tuple.Create(pred, succ), out rowId))
                    rowId = id(nextId++);
                // Both proj_id and pred_proj_id are this project, because the schedule's links
                // join only its own activities; lag goes from minutes to hours.
                t.rows.Add(new[] { rowId, succ, pred, project, project, predType(r.RelType), number(r.Lag / 60.0) });
            }
            return t;
        }
    }
}
