/*
 * Loads .xer data into the schedule model. Both public entry points read the file through
 * readFile, which keeps only the named tables. ParseProjectInfos lists projects from PROJECT and
 * PROJWBS. ParseSchedule calls readSchedule, which finds the requested project and then reads
 * options, calendars, WBS nodes, the project's tasks and finally links, each step turning file ids
 * into array indexes through dictionaries built by an earlier step. Domain failures travel as
 * ScheduleReadFailure and are unwrapped into their typed error, while other exceptions, bar
 * cancellation, become Unknown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Microsoft.FSharp.Core;
using UtilFs.Collections;
using XerTable = Drarotro.XerParsingHelpers.XerTable;

namespace Drarotro
{
    /// <summary>
    /// Reads Primavera P6 .xer exports: the list of projects in a file, and one project's schedule
    /// (PROJECT, CALENDAR, PROJWBS, TASK and TASKPRED) into the model.
    /// </summary>
    public static partial class XerParser
    {
        /// <summary>Options of a schedule parse. The reader has no settings; callers hand on Default.</summary>
        [Serializable]
        public sealed class Options
        {
            public static readonly Options Default = new Options();
        }

        /// <summary>Counts of P6 features the analysis handles only in part.</summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class AdvancedScheduleFeatureStats : IEquatable<AdvancedScheduleFeatureStats>, IStructuralEquatable
        {
            /// <summary>
            /// Number of the project's TT_Rsrc tasks, counted by readSchedule.
            /// </summary>
            internal readonly int numResourceDependentActivities;

            public AdvancedScheduleFeatureStats(int numResourceDependentActivities)
            {
                this.numResourceDependentActivities = numResourceDependentActivities;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public int NumResourceDependentActivities => numResourceDependentActivities;

            /// <summary>
            /// Equality and hashing use only the count, so two stats with the same count are equal;
            /// the hash is the count itself.
            /// </summary>
            public bool Equals(AdvancedScheduleFeatureStats obj) => obj != null && numResourceDependentActivities == obj.numResourceDependentActivities;

            public override bool Equals(object obj) => Equals(obj as AdvancedScheduleFeatureStats);

            public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as AdvancedScheduleFeatureStats);

            public override int GetHashCode() => numResourceDependentActivities;

            public int GetHashCode(IEqualityComparer comp) => numResourceDependentActivities;
        }

        /// <summary>A parsed schedule with the feature counts found while reading it.</summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class Output
        {
            /// <summary>
            /// The schedule and its stats are set once in the constructor and exposed read-only.
            /// </summary>
            internal readonly Schedule schedule;
            internal readonly AdvancedScheduleFeatureStats advancedFeatureStats;

            public Output(Schedule schedule, AdvancedScheduleFeatureStats advancedFeatureStats)
            {
                this.schedule = schedule;
                this.advancedFeatureStats = advancedFeatureStats;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public Schedule Schedule => schedule;

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public AdvancedScheduleFeatureStats AdvancedFeatureStats => advancedFeatureStats;
        }

        /// <summary>Why the project list of a file could not be read. Tags: 0 FileNotFound, 1 Unknown.</summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public abstract class ParseProjectInfosError
        {
            /// <summary>
            /// The exception behind the failure, for either case.
            /// </summary>
            internal readonly Exception item;

            internal ParseProjectInfosError(Exception item)
            {
                this.item = item;
            }

            public Exception Item => item;

            public abstract int Tag { get; }

            public static ParseProjectInfosError NewFileNotFound(Exception item) => new FileNotFound(item);

            public static ParseProjectInfosError NewUnknown(Exception item) => new Unknown(item);

            [Serializable]
            public sealed class FileNotFound : ParseProjectInfosError
            {
                internal FileNotFound(Exception item) : base(item) { }

                public override int Tag => 0;
            }

            [Serializable]
            public sealed class Unknown : ParseProjectInfosError
            {
                internal Unknown(Exception item) : base(item) { }

                public override int Tag => 1;
            }
        }

        /// <summary>
        /// Why a schedule could not be read. Tags: 0 FileNotFound, 1 BadCalendarData, 2
        /// DuplicateCalendar, 3 DefaultCalendarNotSpecified, 4 DefaultCalendarNotFound, 5 Unknown.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public abstract class ParseScheduleError : IEquatable<ParseScheduleError>, IStructuralEquatable
        {
            /// <summary>
            /// The case number, kept in the base class. IsDefaultCalendarNotSpecified and
            /// IsDefaultCalendarNotFound test it directly because those two cases have no public
            /// class.
            /// </summary>
            internal readonly int _tag;

            internal ParseScheduleError(int tag)
            {
                _tag = tag;
            }

            public int Tag => _tag;

            public bool IsDefaultCalendarNotSpecified => _tag == 3;

            public bool IsDefaultCalendarNotFound => _tag == 4;

            /// <summary>
            /// Each case exposes its payload as up to two objects, so equality and hashing are
            /// written once in the base class; missing values are null.
            /// </summary>
            internal abstract object Item1Object { get; }

            internal abstract object Item2Object { get; }

            [Serializable]
            public sealed class FileNotFound : ParseScheduleError
            {
                internal readonly Exception item;

                internal FileNotFound(Exception item) : base(0) { this.item = item; }

                public Exception Item => item;

                internal override object Item1Object => item;

                internal override object Item2Object => null;
            }

            [Serializable]
            public sealed class BadCalendarData : ParseScheduleError
            {
                internal readonly string _calendarName;
                internal readonly Exception item2;

                internal BadCalendarData(string calendarName, Exception item2) : base(1)
                {
                    _calendarName = calendarName;
                    this.item2 = item2;
                }

                /// <summary>
                /// The name of the calendar whose clndr_data could not be parsed.
                /// </summary>
                public string calendarName => _calendarName;

                public Exception Item2 => item2;

                internal override object Item1Object => _calendarName;

                internal override object Item2Object => item2;
            }

            [Serializable]
            public sealed class DuplicateCalendar : ParseScheduleError
            {
                internal readonly string item1;
                /// <summary>
                /// The calendar type, since names need to be unique only within a type.
                /// </summary>
                internal readonly CalendarType item2;

                internal DuplicateCalendar(string item1, CalendarType item2) : base(2)
                {
                    this.item1 = item1;
                    this.item2 = item2;
                }

                public string Item1 => item1;

                public CalendarType Item2 => item2;

                internal override object Item1Object => item1;

                internal override object Item2Object => item2;
            }

            /// <summary>
            /// Case class for the payload-free tags 3 and 4; one instance of each is created below
            /// and reused.
            /// </summary>
            [Serializable]
            internal sealed class _Nullary : ParseScheduleError
            {
                internal _Nullary(int tag) : base(tag) { }

                internal override object Item1Object => null;

                internal override object Item2Object => null;
            }

            [Serializable]
            public sealed class Unknown : ParseScheduleError
            {
                internal readonly Exception item;

                internal Unknown(Exception item) : base(5) { this.item = item; }

                public Exception Item => item;

                internal override object Item1Object => item;

                internal override object Item2Object => null;
            }

            /// <summary>
            /// Because these are single instances, the two payload-free errors compare equal by tag
            /// alone.
            /// </summary>
            internal static readonly ParseScheduleError _unique_DefaultCalendarNotSpecified = new _Nullary(3);

            internal static readonly ParseScheduleError _unique_DefaultCalendarNotFound = new _Nullary(4);

            /// <summary>
            /// Payload cases are built fresh on each call; the payload-free cases are properties
            /// that return the shared instances.
            /// </summary>
            public static ParseScheduleError NewFileNotFound(Exception item) => new FileNotFound(item);

            public static ParseScheduleError NewBadCalendarData(string calendarName, Exception item2) => new BadCalendarData(calendarName, item2);

            public static ParseScheduleError NewDuplicateCalendar(string item1, CalendarType item2) => new DuplicateCalendar(item1, item2);

            public static ParseScheduleError DefaultCalendarNotSpecified => _unique_DefaultCalendarNotSpecified;

            public static ParseScheduleError DefaultCalendarNotFound => _unique_DefaultCalendarNotFound;

            public static ParseScheduleError NewUnknown(Exception item) => new Unknown(item);

            /// <summary>
            /// Equal when the tags match and both payloads are equal by object.Equals, which for
            /// exception payloads means the same exception object.
            /// </summary>
            public bool Equals(ParseScheduleError obj)
            {
                return obj != null && _tag == obj._tag && Equals(Item1Object, obj.Item1Object) && Equals(Item2Object, obj.Item2Object);
            }

            public override bool Equals(object obj) => Equals(obj as ParseScheduleError);

            public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as ParseScheduleError);

            /// <summary>
            /// Hashes the three values Equals compares; the comparer overloads ignore the comparer
            /// they are given.
            /// </summary>
            public override int GetHashCode() => HashCode.Combine(_tag, Item1Object, Item2Object);

            public int GetHashCode(IEqualityComparer comp) => GetHashCode();
        }

        /// <summary>A failure found while reading a schedule, carried to the error it becomes.</summary>
        internal sealed class ScheduleReadFailure : Exception
        {
            /// <summary>
            /// The typed error that ParseSchedule returns when it catches this exception.
            /// </summary>
            internal readonly ParseScheduleError error;

            internal ScheduleReadFailure(ParseScheduleError error)
            {
                this.error = error;
            }
        }

        /// <summary>
        /// Listing projects needs only these two tables, so the file's other tables are skipped
        /// while reading.
        /// </summary>
        internal static readonly HashSet<string> projectInfoTables = new HashSet<string> { "PROJECT", "PROJWBS" };

        /// <summary>
        /// The tables readSchedule uses; any other table in the file is not kept.
        /// </summary>
        internal static readonly HashSet<string> scheduleTables = new HashSet<string> { "PROJECT", "CALENDAR", "PROJWBS", "TASK", "TASKPRED" };

        /// <summary>Reads the tables of the file, in the given encoding (UTF-8 when none; a byte order mark wins).</summary>
        internal static Dictionary<string, XerTable> readFile(FSharpValueOption<Encoding> encoding, string path, HashSet<string> tableNames, CancellationToken token)
        {
            // true lets a byte order mark override the chosen encoding; the reader is disposed
            // once the tables are read.
            using (var reader = new StreamReader(path, encoding.IsSome ? encoding.Value : Encoding.UTF8, true))
                return XerParsingHelpers.readTables(reader, tableNames, token);
        }

        internal static XerTable table(Dictionary<string, XerTable> tables, string name)
        {
            XerTable found;
            // A missing required table is treated as bad data and ends up as an Unknown error.
            if (!tables.TryGetValue(name, out found))
                throw new InvalidDataException(string.Format("The file has no {0} table", name));
            return found;
        }

        internal static int requiredInt(XerTable t, string[] row, string field)
        {
            FSharpValueOption<int> value = t.getInt(row, field);
            // When getInt yields no value, the read fails with the table and column named.
            if (value.IsNone)
                throw new InvalidDataException(string.Format("{0}.{1} is empty", t.name, field));
            return value.Value;
        }

        /// <summary>
        /// Rounds to the nearest minute, with Math.Round's default sending exact halves to the even
        /// minute: 8 hours gives 480.
        /// </summary>
        internal static int hoursToMinutes(double hours) => (int)Math.Round(hours * 60.0);

        /// <summary>
        /// The projects of the file. A project's name is the name of its root WBS node (PROJWBS
        /// row with proj_node_flag Y); export_flag N marks the stubs P6 writes for the other ends
        /// of external relationships.
        /// </summary>
        internal static ProjectInfo[] readProjectInfos(string path, Dictionary<string, XerTable> tables)
        {
            // Maps proj_id to the root node's wbs_id and name; if a project has two flagged rows,
            // the later one wins.
            var roots = new Dictionary<int, Tuple<int, string>>();
            XerTable wbs;
            // PROJWBS is optional here; without it every project gets an empty name and no root
            // node.
            if (tables.TryGetValue("PROJWBS", out wbs))
            {
                foreach (string[] row in wbs.rows)
                {
                    if (wbs.getFlag(row, "proj_node_flag"))
                        roots[requiredInt(wbs, row, "proj_id")] = Tuple.Create(requiredInt(wbs, row, "wbs_id"), wbs.get(row, "wbs_name"));
                }
            }
            // PROJECT is required; without it the read throws.
            XerTable projects = table(tables, "PROJECT");
            // One info per PROJECT row in file order; readSchedule relies on this index matching
            // the row index.
            var infos = new ProjectInfo[projects.rows.Count];
            for (int i = 0; i < infos.Length; i++)
            {
                string[] row = projects.rows[i];
                int xerId = requiredInt(projects, row, "proj_id");
                Tuple<int, string> root;
                bool hasRoot = roots.TryGetValue(xerId, out root);
                // Anything other than CT_DrivPath, an empty value included, is read as a
                // total-float limit and converted from hours to minutes: 10 hours gives 600.
                CriticalPathType criticalPathType = projects.get(row, "critical_path_type") == "CT_DrivPath"
                    ? CriticalPathType.LongestPath
                    : CriticalPathType.NewTotalFloatMinutesAtMost(hoursToMinutes(projects.getDouble(row, "critical_drtn_hr_cnt")));
                // export_flag N marks a stub, and any other value, empty included, a project
                // exported in full. An empty clndr_id leaves no default calendar.
                infos[i] = new ProjectInfo(xerId, path, projects.get(row, "proj_short_name"), hasRoot ? root.Item2 : "",
                    hasRoot ? FSharpValueOption<int>.NewValueSome(root.Item1) : FSharpValueOption<int>.ValueNone,
                    projects.getDate(row, "last_recalc_date"), projects.getDate(row, "plan_start_date"),
                    projects.getDate(row, "scd_end_date"), projects.getDate(row, "plan_end_date"),
                    projects.getInt(row, "clndr_id"), criticalPathType, projects.get(row, "export_flag") == "N");
            }
            return infos;
        }

        /// <summary>Lists the projects of an .xer file.</summary>
        public static FSharpResult<XerFileProjects, ParseProjectInfosError> ParseProjectInfos(FSharpValueOption<Encoding> encoding, string path)
        {
            try
            {
                // No cancellation token is taken, so a listing cannot be cancelled.
                ProjectInfo[] infos = readProjectInfos(path, readFile(encoding, path, projectInfoTables, CancellationToken.None));
                // Full projects and stubs go into separate arrays, each in file order.
                return FSharpResult<XerFileProjects, ParseProjectInfosError>.NewOk(
                    new XerFileProjects(System.Array.FindAll(infos, p => !p.IsExternalStub), System.Array.FindAll(infos, p => p.IsExternalStub)));
            }
            catch (Exception ex) when (ex is FileNotFoundException || ex is DirectoryNotFoundException)
            {
                return FSharpResult<XerFileProjects, ParseProjectInfosError>.NewError(ParseProjectInfosError.NewFileNotFound(ex));
            }
            catch (Exception ex)
            {
                // Every other failure, missing tables and unreadable values included, becomes
                // Unknown.
                return FSharpResult<XerFileProjects, ParseProjectInfosError>.NewError(ParseProjectInfosError.NewUnknown(ex));
            }
        }

        /// <summary>
        /// Reads the schedule of one project (projectInfo.XerId) from the file that holds it
        /// (projectInfo.ContainingFile).
        /// </summary>
        public static FSharpResult<Output, ParseScheduleError> ParseSchedule(CancellationToken token, FSharpValueOption<Encoding> encoding, Options parseOptions, ProjectInfo projectInfo)
        {
            try
            {
                Dictionary<string, XerTable> tables = readFile(encoding, projectInfo.ContainingFile, scheduleTables, token);
                // The token is checked while reading tasks, and the OperationCanceledException it
                // raises is not caught below, so it reaches the caller.
                return FSharpResult<Output, ParseScheduleError>.NewOk(readSchedule(token, projectInfo, tables));
            }
            catch (ScheduleReadFailure failure)
            {
                // This clause comes first so the typed error inside ScheduleReadFailure is
                // returned instead of being wrapped as Unknown.
                return FSharpResult<Output, ParseScheduleError>.NewError(failure.error);
            }
            catch (Exception ex) when (ex is FileNotFoundException || ex is DirectoryNotFoundException)
            {
                return FSharpResult<Output, ParseScheduleError>.NewError(ParseScheduleError.NewFileNotFound(ex));
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                // Everything else except cancellation becomes Unknown, including
                // InvalidDataException for unknown codes, empty ids and missing tables.
                return FSharpResult<Output, ParseScheduleError>.NewError(ParseScheduleError.NewUnknown(ex));
            }
        }

        internal static SchedulingOptions readSchedulingOptions(XerTable projects, string[] row)
        {
            // Progress override wins over retained logic when both flags are Y; with neither,
            // actual dates are used.
            ProgressedSchedulingMode progressMode = projects.getFlag(row, "sched_progress_override") ? ProgressedSchedulingMode.ProgressOverride
                : projects.getFlag(row, "sched_retained_logic") ? ProgressedSchedulingMode.RetainedLogic
                : ProgressedSchedulingMode.ActualDates;
            LagCalendarMode lagCalendarMode;
            string lagCalendar = projects.get(row, "sched_calendar_on_relationship_lag");
            switch (lagCalendar)
            {
                // An empty value is read as the predecessor calendar; an unrecognised code fails
                // the read.
                case "":
                case "rcal_Predecessor": lagCalendarMode = LagCalendarMode.Predecessor; break;
                case "rcal_Successor": lagCalendarMode = LagCalendarMode.Successor; break;
                case "rcal_24Hour": lagCalendarMode = LagCalendarMode.TwentyFourHour; break;
                case "rcal_ProjDefault": lagCalendarMode = LagCalendarMode.ProjectDefault; break;
                default: throw new InvalidDataException(string.Format("PROJECT.sched_calendar_on_relationship_lag: unknown value '{0}'", lagCalendar));
            }
            // A Y in sched_lag_early_start_flag makes start-to-start lags count from the early
            // start, otherwise from the actual start.
            return new SchedulingOptions(progressMode,
                projects.getFlag(row, "sched_lag_early_start_flag") ? StartToStartLagMode.EarlyStart : StartToStartLagMode.ActualStart,
                lagCalendarMode, projects.getFlag(row, "sched_use_expect_end_flag"));
        }

        internal static Output readSchedule(CancellationToken token, ProjectInfo requested, Dictionary<string, XerTable> tables)
        {
            XerTable projects = table(tables, "PROJECT");
            // The row is found by comparing proj_id text with the requested XerId; from the
            // requested info only the id and file are used here, and the rest only in the error
            // message.
            int projectRow = projects.rows.FindIndex(row => projects.get(row, "proj_id") == requested.XerId.ToString());
            if (projectRow < 0)
                throw new InvalidDataException(string.Format("Project {0} ({1}) is not in {2}", requested.ProjectId, requested.XerId, requested.ContainingFile));
            // Infos are re-read from the file and picked by row index, so the schedule carries the
            // file's values rather than those the caller passed in.
            ProjectInfo projectInfo = readProjectInfos(requested.ContainingFile, tables)[projectRow];
            int projectId = projectInfo.XerId;
            SchedulingOptions options = readSchedulingOptions(projects, projects.rows[projectRow]);

            Dictionary<int, int> calendarIds;
            // calendarIds maps clndr_id to calendar index; it resolves the default calendar here
            // and each task's calendar below.
            TypedIndexArray<Calendar> calendars = readCalendars(tables, projectId, out calendarIds);
            FSharpValueOption<int> defaultCalendarId = FSharpValueOption<int>.ValueNone;
            // A named default calendar must be one the project can use. With none named, the read
            // still succeeds unless lags are to follow the project default calendar.
            if (projectInfo.DefaultCalendarXerId.IsSome)
            {
                int index;
                if (!calendarIds.TryGetValue(projectInfo.DefaultCalendarXerId.Value, out index))
                    throw new ScheduleReadFailure(ParseScheduleError.DefaultCalendarNotFound);
                defaultCalendarId = FSharpValueOption<int>.NewValueSome(index);
            }
            else if (options.LagCalendarMode == LagCalendarMode.ProjectDefault)
            {
                throw new ScheduleReadFailure(ParseScheduleError.DefaultCalendarNotSpecified);
            }

            // PROJWBS: the project's nodes, in file order.
            var wbsNodes = new List<WbsNode>();
            // wbs_id to node index, filled in a first pass so that a parent listed after its child
            // still resolves in the second.
            var wbsIds = new Dictionary<int, int>();
            XerTable wbs = table(tables, "PROJWBS");
            // Only this project's nodes are read; a node's position in this list is its index.
            var wbsRows = wbs.rows.FindAll(row => wbs.get(row, "proj_id") == projectId.ToString());
            foreach (string[] row in wbsRows)
                wbsIds[requiredInt(wbs, row, "wbs_id")] = wbsIds.Count;
            foreach (string[] row in wbsRows)
            {
                // A parent that is not among this project's nodes leaves the node without a
                // parent.
                FSharpValueOption<int> parent = wbs.getInt(row, "parent_wbs_id");
                int parentIndex;
                // seq_num is read as a double and truncated to an int.
                wbsNodes.Add(new WbsNode(wbsNodes.Count, requiredInt(wbs, row, "wbs_id"), wbs.get(row, "wbs_name"), wbs.get(row, "wbs_short_name"),
                    parent.IsSome && wbsIds.TryGetValue(parent.Value, out parentIndex) ? FSharpValueOption<int>.NewValueSome(parentIndex) : FSharpValueOption<int>.ValueNone,
                    (int)wbs.getDouble(row, "seq_num")));
            }

            // TASK: the project's activities; the other projects' tasks are kept for external relationships.
            XerTable tasks;
            // Without a TASK table an empty table is used, so the schedule gets no activities and
            // no links.
            if (!tables.TryGetValue("TASK", out tasks))
                tasks = new XerTable("TASK", System.Array.Empty<string>());
            var activities = new List<Activity>();
            var taskRows = new Dictionary<int, string[]>();
            var activityIds = new Dictionary<int, int>();
            int numResourceDependent = 0;
            foreach (string[] row in tasks.rows)
            {
                // Every task in the file is indexed by task_id before the project filter, so
                // external links can describe tasks of other projects.
                int taskId = requiredInt(tasks, row, "task_id");
                taskRows[taskId] = row;
                if (requiredInt(tasks, row, "proj_id") != projectId)
                    continue;
                // Cancellation is checked once per task of this project.
                token.ThrowIfCancellationRequested();
                ActivityType activityType = readActivityType(tasks.get(row, "task_type"));
                if (activityType == ActivityType.ResourceDependent)
                    numResourceDependent++;
                int calendarIndex, wbsIndex;
                // The task's calendar must be one readCalendars kept, so a project calendar of
                // another project fails the read.
                if (!calendarIds.TryGetValue(requiredInt(tasks, row, "clndr_id"), out calendarIndex))
                    throw new InvalidDataException(string.Format("Activity {0}: calendar {1} is not in the file", tasks.get(row, "task_code"), tasks.get(row, "clndr_id")));
                if (!wbsIds.TryGetValue(requiredInt(tasks, row, "wbs_id"), out wbsIndex))
                    throw new InvalidDataException(string.Format("Activity {0}: WBS node {1} is not in the project", tasks.get(row, "task_code"), tasks.get(row, "wbs_id")));
                // task_id to activity index, used to resolve both ends of each link.
                activityIds[taskId] = activities.Count;
                // Durations go from hours to minutes without rounding (40 to 2400), and percent
                // complete becomes a fraction (25 to 0.25).
                activities.Add(new Activity(activities.Count, taskId, tasks.get(row, "task_code"), tasks.get(row, "task_name"), activityType,
                    calendarIndex, wbsIndex, readConstraint(tasks, row),
                    tasks.getDouble(row, "target_drtn_hr_cnt") * 60.0, tasks.getDouble(row, "remain_drtn_hr_cnt") * 60.0,
                    tasks.getDouble(row, "phys_complete_pct") / 100.0,
                    tasks.getDate(row, "act_start_date"), tasks.getDate(row, "act_end_date"),
                    tasks.getDate(row, "suspend_date"), tasks.getDate(row, "resume_date"), tasks.getDate(row, "expect_end_date"),
                    tasks.getDate(row, "external_early_start_date"), tasks.getDate(row, "early_start_date"), tasks.getDate(row, "early_end_date")));
            }

            // TASKPRED: links inside the project, and links whose other end lies in another
            // project of the file. Links to tasks that are not in the file are left out, as P6 does.
            var relationships = new List<Relationship>();
            // External links grouped by the index of this project's activity at their inner end.
            var externalPredecessors = new Dictionary<int, List<ExternalRelationship>>();
            var externalSuccessors = new Dictionary<int, List<ExternalRelationship>>();
            XerTable links;
            if (tables.TryGetValue("TASKPRED", out links))
            {
                // pred_type and lag_hr_cnt are read for every row before the ends are checked, so
                // an unknown pred_type fails the read even on a link that would be left out.
                foreach (string[] row in links.rows)
                {
                    int successor, predecessor;
                    bool hasSuccessor = activityIds.TryGetValue(requiredInt(links, row, "task_id"), out successor);
                    bool hasPredecessor = activityIds.TryGetValue(requiredInt(links, row, "pred_task_id"), out predecessor);
                    RelationshipType relType = readRelationshipType(links.get(row, "pred_type"));
                    int lag = hoursToMinutes(links.getDouble(row, "lag_hr_cnt"));
                    string[] other;
                    // With both ends in the project the link becomes an internal relationship,
                    // numbered in link order. With one end in the project and the other a task
                    // elsewhere in the file, it becomes an external predecessor or successor
                    // stored under the inner activity. Any other row, including links between two
                    // other projects, is skipped.
                    if (hasSuccessor && hasPredecessor)
                        relationships.Add(new Relationship(relationships.Count, predecessor, successor, relType, lag));
                    else if (hasSuccessor && taskRows.TryGetValue(requiredInt(links, row, "pred_task_id"), out other))
                        addExternal(externalPredecessors, successor, externalRelationship(tasks, other, links, row, relType, lag));
                    else if (hasPredecessor && taskRows.TryGetValue(requiredInt(links, row, "task_id"), out other))
                        addExternal(externalSuccessors, predecessor, externalRelationship(tasks, other, links, row, relType, lag));
                }
            }

            // Nodes, activities and relationships were built in order, so each element's own id
            // equals its position in its array.
            var schedule = new Schedule(projectInfo, options, defaultCalendarId, calendars, new TypedIndexArray<WbsNode>(wbsNodes.ToArray()),
                new TypedIndexArray<Activity>(activities.ToArray()), new TypedIndexArray<Relationship>(relationships.ToArray()),
                toArrays(externalPredecessors), toArrays(externalSuccessors));
            return new Output(schedule, new AdvancedScheduleFeatureStats(numResourceDependent));
        }

        internal static ExternalRelationship externalRelationship(XerTable tasks, string[] task, XerTable links, string[] link, RelationshipType relType, int lag)
        {
            // Far-end data comes from that task's TASK row; the link supplies the type, the lag
            // and its aref date.
            return new ExternalRelationship(requiredInt(tasks, task, "proj_id"), tasks.get(task, "task_code"), tasks.get(task, "task_name"),
                tasks.getDate(task, "restart_date"), tasks.getDate(task, "reend_date"), tasks.getDate(task, "act_start_date"), tasks.getDate(task, "act_end_date"),
                relType, lag, links.getDate(link, "aref"));
        }

        internal static void addExternal(Dictionary<int, List<ExternalRelationship>> byActivity, int activityId, ExternalRelationship relationship)
        {
            List<ExternalRelationship> list;
            // The list is created the first time an activity gets an external link.
            if (!byActivity.TryGetValue(activityId, out list))
                byActivity[activityId] = list = new List<ExternalRelationship>();
            list.Add(relationship);
        }

        internal static Dictionary<int, ExternalRelationship[]> toArrays(Dictionary<int, List<ExternalRelationship>> byActivity)
        {
            // Lists are copied into arrays for the schedule, keyed by the same activity index.
            var result = new Dictionary<int, ExternalRelationship[]>(byActivity.Count);
            foreach (KeyValuePair<int, List<ExternalRelationship>> entry in byActivity)
                result[entry.Key] = entry.Value.ToArray();
            return result;
        }

        internal static ActivityType readActivityType(string taskType)
        {
            switch (taskType)
            {
                case "TT_Task": return ActivityType.TaskDependent;
                case "TT_Rsrc": return ActivityType.ResourceDependent;
                case "TT_Mile": return ActivityType.StartMilestone;
                case "TT_FinMile": return ActivityType.FinishMilestone;
                case "TT_LOE": return ActivityType.LevelOfEffort;
                case "TT_WBS": return ActivityType.WbsSummary;
                // An unknown task type fails the whole read instead of taking a default.
                default: throw new InvalidDataException(string.Format("TASK.task_type: unknown value '{0}'", taskType));
            }
        }

        internal static RelationshipType readRelationshipType(string predType)
        {
            switch (predType)
            {
                case "PR_FS": return RelationshipType.FS;
                case "PR_SS": return RelationshipType.SS;
                case "PR_FF": return RelationshipType.FF;
                case "PR_SF": return RelationshipType.SF;
                // Likewise, any other link type fails the whole read.
                default: throw new InvalidDataException(string.Format("TASKPRED.pred_type: unknown value '{0}'", predType));
            }
        }

        /// <summary>
        /// The primary constraint (cstr_type, cstr_date) and, for an on-or-after or on-or-before
        /// primary, the opposite kind of secondary (cstr_type2, cstr_date2) as its partner.
        /// </summary>
        internal static ActivityConstraint readConstraint(XerTable tasks, string[] row)
        {
            string type = tasks.get(row, "cstr_type");
            // An empty cstr_type means as soon as possible, as does CS_ASAP; neither needs a date.
            if (type.Length == 0 || type == "CS_ASAP")
                return ActivityConstraint.AsSoonAsPossible;
            if (type == "CS_ALAP")
                return ActivityConstraint.AsLateAsPossible;
            // Every other type needs cstr_date, read before the type is checked, so an unknown
            // type with an empty date reports the empty date.
            DateTime date = constraintDate(tasks, row, "cstr_date");
            string type2 = tasks.get(row, "cstr_type2");
            switch (type)
            {
                case "CS_MSO": return ActivityConstraint.NewStartOn(date);
                case "CS_MEO": return ActivityConstraint.NewFinishOn(date);
                case "CS_MANDSTART": return ActivityConstraint.NewMandatoryStart(date);
                case "CS_MANDFIN": return ActivityConstraint.NewMandatoryFinish(date);
                case "CS_MSOA":
                case "CS_MEOA":
                {
                    EarlyDateConstraint early = type == "CS_MSOA" ? EarlyDateConstraint.NewStartOnOrAfter(date) : EarlyDateConstraint.NewFinishOnOrAfter(date);
                    FSharpValueOption<LateDateConstraint> late = FSharpValueOption<LateDateConstraint>.ValueNone;
                    // A secondary of the same kind, or any other cstr_type2, is ignored;
                    // cstr_date2 is required only when a partner is read.
                    if (type2 == "CS_MSOB" || type2 == "CS_MEOB")
                    {
                        DateTime date2 = constraintDate(tasks, row, "cstr_date2");
                        late = FSharpValueOption<LateDateConstraint>.NewValueSome(type2 == "CS_MSOB" ? LateDateConstraint.NewStartOnOrBefore(date2) : LateDateConstraint.NewFinishOnOrBefore(date2));
                    }
                    return ActivityConstraint.NewEarlyDate(new ValueTuple<EarlyDateConstraint, FSharpValueOption<LateDateConstraint>>(early, late));
                }
                case "CS_MSOB":
                case "CS_MEOB":
                {
                    LateDateConstraint late = type == "CS_MSOB" ? LateDateConstraint.NewStartOnOrBefore(date) : LateDateConstraint.NewFinishOnOrBefore(date);
                    FSharpValueOption<EarlyDateConstraint> early = FSharpValueOption<EarlyDateConstraint>.ValueNone;
                    if (type2 == "CS_MSOA" || type2 == "CS_MEOA")
                    {
                        DateTime date2 = constraintDate(tasks, row, "cstr_date2");
                        early = FSharpValueOption<EarlyDateConstraint>.NewValueSome(type2 == "CS_MSOA" ? EarlyDateConstraint.NewStartOnOrAfter(date2) : EarlyDateConstraint.NewFinishOnOrAfter(date2));
                    }
                    return ActivityConstraint.NewLateDate(new ValueTuple<LateDateConstraint, FSharpValueOption<EarlyDateConstraint>>(late, early));
                }
                default: throw new InvalidDataException(string.Format("TASK.cstr_type: unknown value '{0}'", type));
            }
        }

        internal static DateTime constraintDate(XerTable tasks, string[] row, string field)
        {
            // Used for constraint dates only, so the message names the activity's task_code.
            FSharpValueOption<DateTime> date = tasks.getDate(row, field);
            if (date.IsNone)
                throw new InvalidDataException(string.Format("Activity {0}: TASK.{1} is empty", tasks.get(row, "task_code"), field));
            return date.Value;
        }

        internal static CalendarType readCalendarType(string type)
        {
            switch (type)
            {
                case "CA_Base": return CalendarType.GLOBAL;
                case "CA_Project": return CalendarType.PROJECT;
                case "CA_Rsrc": return CalendarType.RESOURCE;
                // Called before the project filter, so a bad type on any calendar row stops the
                // read.
                default: throw new InvalidDataException(string.Format("CALENDAR.clndr_type: unknown value '{0}'", type));
            }
        }

        /// <summary>
        /// The calendars the project can use: global and resource calendars, and its own project
        /// calendars. calendarIds maps clndr_id to the index in the result.
        /// </summary>
        internal static TypedIndexArray<Calendar> readCalendars(Dictionary<string, XerTable> tables, int projectId, out Dictionary<int, int> calendarIds)
        {
            XerTable t = table(tables, "CALENDAR");
            var calendars = new List<Calendar>();
            // Names need to be unique only within a type: a global calendar and a project calendar
            // may share a name.
            var names = new HashSet<Tuple<CalendarType, string>>();
            calendarIds = new Dictionary<int, int>();
            foreach (string[] row in t.rows)
            {
                CalendarType type = readCalendarType(t.get(row, "clndr_type"));
                // Project calendars of other projects are skipped; global and resource calendars
                // are always kept.
                if (type == CalendarType.PROJECT && t.get(row, "proj_id") != projectId.ToString())
                    continue;
                string name = t.get(row, "clndr_name");
                // A second calendar with the same type and name fails the read with
                // DuplicateCalendar, even when its clndr_id differs.
                if (!names.Add(Tuple.Create(type, name)))
                    throw new ScheduleReadFailure(ParseScheduleError.NewDuplicateCalendar(name, type));
                Tuple<WorkShift[][], CalendarException[]> data;
                // Only a FormatException from the calendar text becomes BadCalendarData. The name
                // check runs first, so a duplicate is reported ahead of bad data.
                try
                {
                    data = readCalendarData(t.get(row, "clndr_data"));
                }
                catch (FormatException ex)
                {
                    throw new ScheduleReadFailure(ParseScheduleError.NewBadCalendarData(name, ex));
                }
                // The index is the calendar's position in the result; a repeated clndr_id points
                // to the later calendar.
                calendarIds[requiredInt(t, row, "clndr_id")] = calendars.Count;
                calendars.Add(new Calendar(requiredInt(t, row, "clndr_id"), name, type, data.Item1, data.Item2,
                    new TimeConversionFactors(t.getDouble(row, "day_hr_cnt"), t.getDouble(row, "week_hr_cnt"), t.getDouble(row, "month_hr_cnt"), t.getDouble(row, "year_hr_cnt"))));
            }
            return new TypedIndexArray<Calendar>(calendars.ToArray());
        }

        /// <summary>
        /// A node of CALENDAR.clndr_data, written "(0||name(parameters)(children))": parameters
        /// are "|"-separated key/value pairs such as "s|08:00|f|12:00" or "d|45380".
        /// </summary>
        internal sealed class CalendarDataNode
        {
            internal readonly string name;
            internal readonly string[] parameters;
            /// <summary>
            /// Child nodes, in the order they appear in the text.
            /// </summary>
            internal readonly List<CalendarDataNode> children = new List<CalendarDataNode>();

            internal CalendarDataNode(string name, string[] parameters)
            {
                this.name = name;
                this.parameters = parameters;
            }

            internal string parameter(string key)
            {
                // Parameters alternate key and value; keys sit at even positions, and a trailing
                // key with no value is never matched.
                for (int i = 0; i + 1 < parameters.Length; i += 2)
                {
                    if (parameters[i] == key)
                        return parameters[i + 1];
                }
                // A missing key is a FormatException, which readCalendars reports as
                // BadCalendarData.
                throw new FormatException(string.Format("'{0}' has no {1} value", name, key));
            }
        }

        internal static void skipSpace(string data, ref int pos)
        {
            // Exports separate the nodes with spaces, line breaks or DEL characters.
            while (pos < data.Length && (char.IsWhiteSpace(data[pos]) || data[pos] == '\x7f'))
                pos++;
        }

        internal static void expect(string data, ref int pos, char c)
        {
            // Consumes exactly one character; running out of text and finding another character
            // both throw FormatException, the latter with its position.
            if (pos >= data.Length)
                throw new FormatException("The calendar data ends early");
            if (data[pos] != c)
                throw new FormatException(string.Format("'{0}' expected at position {1}, found '{2}'", c, pos, data[pos]));
            pos++;
        }

        internal static string readUntil(string data, ref int pos, char c)
        {
            // Leaves pos on c itself, so the caller steps past it.
            int end = data.IndexOf(c, pos);
            if (end < 0)
                throw new FormatException("The calendar data ends early");
            string text = data.Substring(pos, end - pos);
            pos = end;
            return text;
        }

        internal static CalendarDataNode readCalendarDataNode(string data, ref int pos)
        {
            skipSpace(data, ref pos);
            expect(data, ref pos, '(');
            // The leading number, 0 in exported data, is skipped without being read.
            while (pos < data.Length && char.IsDigit(data[pos]))
                pos++;
            expect(data, ref pos, '|');
            expect(data, ref pos, '|');
            // The name runs up to the first '(' and pos++ steps over it: for (0||1()(...)) the
            // name is 1 and the parameters are empty.
            string name = readUntil(data, ref pos, '(');
            pos++;
            // Parameters run to the next ')', so a parameter value cannot contain ')'.
            string parameters = readUntil(data, ref pos, ')');
            pos++;
            // Empty parameter text gives no parameters rather than one empty string.
            var node = new CalendarDataNode(name, parameters.Length == 0 ? System.Array.Empty<string>() : parameters.Split('|'));
            expect(data, ref pos, '(');
            // Children are read until the ')' that closes the children list. If the text ends
            // inside the loop, the child reader is called and its expect throws that the data ends
            // early.
            for (skipSpace(data, ref pos); pos >= data.Length || data[pos] != ')'; skipSpace(data, ref pos))
                node.children.Add(readCalendarDataNode(data, ref pos));
            pos++;
            skipSpace(data, ref pos);
            // Whitespace may sit between the children list and the node's own closing ')'.
            expect(data, ref pos, ')');
            return node;
        }

        /// <summary>"8:00" or "08:00" as minutes from midnight.</summary>
        internal static int readTime(string text)
        {
            string[] parts = text.Split(':');
            int hours, minutes;
            // Both parts must be integers within a day: 8:30 gives 510, while 24:00 and 8:60
            // throw.
            if (parts.Length != 2 || !int.TryParse(parts[0], out hours) || !int.TryParse(parts[1], out minutes)
                || hours < 0 || hours > 23 || minutes < 0 || minutes > 59)
                throw new FormatException(string.Format("'{0}' is not a time of day", text));
            return hours * 60 + minutes;
        }

        /// <summary>The shifts under a day or an exception, sorted; a finish of 00:00 is the following midnight.</summary>
        internal static WorkShift[] readShifts(CalendarDataNode day)
        {
            var shifts = new WorkShift[day.children.Count];
            for (int i = 0; i < shifts.Length; i++)
            {
                int start = readTime(day.children[i].parameter("s"));
                int finish = readTime(day.children[i].parameter("f"));
                // A finish of 00:00 means the end of the day, so 16:00 to 00:00 becomes 960 to
                // 1440, and 00:00 to 00:00 becomes the whole day.
                if (finish == 0)
                    finish = 1440;
                // After that adjustment, any shift that does not end after it starts is rejected.
                if (finish <= start)
                    throw new FormatException(string.Format("The shift {0}-{1} ends before it starts", day.children[i].parameter("s"), day.children[i].parameter("f")));
                shifts[i] = new WorkShift(start, finish);
            }
            // Shifts are ordered by start, whatever their order in the text.
            System.Array.Sort(shifts, (a, b) => a.StartMinute.CompareTo(b.StartMinute));
            return shifts;
        }

        /// <summary>
        /// Day 0 of the calendar day numbers; day 45292 is 2024-01-01.
        /// </summary>
        internal static readonly DateTime calendarDayZero = new DateTime(1899, 12, 30);

        /// <summary>
        /// The standard week (days "1" Sunday to "7" Saturday under DaysOfWeek) and the dated
        /// exceptions (days counted from 1899-12-30 under Exceptions) of CALENDAR.clndr_data.
        /// Throws FormatException when the data cannot be read.
        /// </summary>
        internal static Tuple<WorkShift[][], CalendarException[]> readCalendarData(string data)
        {
            var week = new WorkShift[7][];
            // Days that the data does not mention stay with no shifts.
            for (int i = 0; i < 7; i++)
                week[i] = System.Array.Empty<WorkShift>();
            var exceptions = new List<CalendarException>();
            int pos = 0;
            skipSpace(data, ref pos);
            // Empty or whitespace-only data gives an all-empty week and no exceptions.
            if (pos < data.Length)
            {
                CalendarDataNode root = readCalendarDataNode(data, ref pos);
                // Only the root's name is checked; text after the root node is not read.
                if (root.name != "CalendarData")
                    throw new FormatException(string.Format("'{0}' found where CalendarData was expected", root.name));
                foreach (CalendarDataNode part in root.children)
                {
                    // Parts with any other name are ignored.
                    if (part.name == "DaysOfWeek")
                    {
                        foreach (CalendarDataNode day in part.children)
                        {
                            int dayNumber;
                            // Day 1, Sunday, goes to index 0; a day listed twice keeps its last
                            // shifts.
                            if (!int.TryParse(day.name, out dayNumber) || dayNumber < 1 || dayNumber > 7)
                                throw new FormatException(string.Format("'{0}' is not a day of the week", day.name));
                            week[dayNumber - 1] = readShifts(day);
                        }
                    }
                    else if (part.name == "Exceptions" || part.name == "HolidayOrExceptions")
                    {
                        // Both Exceptions and HolidayOrExceptions parts are read the same way.
                        foreach (CalendarDataNode exception in part.children)
                        {
                            int dayNumber;
                            if (!int.TryParse(exception.parameter("d"), out dayNumber))
                                throw new FormatException(string.Format("'{0}' is not a day number", exception.parameter("d")));
                            // The date is day zero plus d days, so d|45292 gives 2024-01-01.
                            exceptions.Add(new CalendarException(calendarDayZero.AddDays(dayNumber), readShifts(exception)));
                        }
                    }
                }
            }
            // Exceptions from all parts are sorted together by date; two exceptions on the same
            // date are both kept.
            exceptions.Sort((a, b) => a.Date.CompareTo(b.Date));
            return Tuple.Create(week, exceptions.ToArray());
        }
    }
}
