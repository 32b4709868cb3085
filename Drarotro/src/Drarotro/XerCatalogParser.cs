/*
 * Reads an .xer file through XerParser.readFile, asking it for the PROJECT, PROJWBS, TASK and
 * TASKPRED tables, and turns their rows into catalog records. Each public entry point passes a
 * lambda to read, which runs it on the parsed tables and turns known exceptions into a tagged
 * ParseFileCatalogError inside an FSharpResult, while cancellation still reaches the caller.
 * ParseMilestoneStrings and ParseFileCatalog add ID and name pairs to a caller's
 * ActivityStringsSet. ParseFileCatalog2 interns IDs, names and ID-tab-name pairs into three
 * ByteStringSet2 sets and keeps only their indices, with dates as minutes from the shared
 * baseDate. Project names come from projectNames, and cross-project links from TASKPRED are
 * grouped through externalsOf.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using Drarotro.Cs;
using Microsoft.FSharp.Core;
using ParsedDateTime = Drarotro.XerParsingHelpers.ParsedDateTime;
using XerTable = Drarotro.XerParsingHelpers.XerTable;

namespace Drarotro
{
    /// <summary>
    /// Quick reads of .xer files for the catalog tools: the milestones of a file's projects, the
    /// chosen activities' dates, and each project's activities and external relationships.
    /// </summary>
    public static partial class XerCatalogParser
    {
        /// <summary>Why a file could not be read. Tags: 0 FileNotFound, 1 OpenFileFailure, 2 NotAnXerFile, 3 Unknown.</summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public sealed class ParseFileCatalogError
        {
            /// <summary>
            /// tag picks the case named in the summary, and item is the exception that caused it,
            /// whose Message ToString shows for tag 2 and above.
            /// </summary>
            internal readonly int tag;
            internal readonly Exception item;

            /// <summary>
            /// read is where these errors are built here, always with a tag from 0 to 3 and the
            /// caught exception as item.
            /// </summary>
            internal ParseFileCatalogError(int tag, Exception item)
            {
                this.tag = tag;
                this.item = item;
            }

            public int Tag => tag;

            public Exception Item => item;

            /// <summary>The error as the catalog workbook shows it.</summary>
            public override string ToString()
            {
                // Tags 0 and 1 give fixed text; tag 2 and any other tag read item.Message, so
                // those cases need a non-null item.
                switch (tag)
                {
                    case 0: return "the file could not be found";
                    case 1: return "the file could not be opened";
                    case 2: return "the file is not a valid .xer file (" + item.Message + ")";
                    default: return "the file could not be read (" + item.Message + ")";
                }
            }
        }

        /// <summary>A chosen activity of a project, with its start and finish (actual, else the early dates).</summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class CatalogActivity
        {
            public readonly string activityId;
            public readonly string name;
            /// <summary>
            /// ParseFileCatalog sets this only for task_type TT_Mile, so a TT_FinMile gives false.
            /// </summary>
            public readonly bool isStartMilestone;
            /// <summary>
            /// ParseFileCatalog stores act_start_date here with startIsActual true when the row has
            /// one; otherwise it stores early_start_date, else restart_date, else ValueNone. The
            /// finish uses act_end_date, then early_end_date, then reend_date.
            /// </summary>
            public readonly FSharpValueOption<DateTime> start;
            public readonly bool startIsActual;
            public readonly FSharpValueOption<DateTime> finish;
            public readonly bool finishIsActual;

            public CatalogActivity(string activityId, string name, bool isStartMilestone, FSharpValueOption<DateTime> start, bool startIsActual,
                FSharpValueOption<DateTime> finish, bool finishIsActual)
            {
                this.activityId = activityId;
                this.name = name;
                this.isStartMilestone = isStartMilestone;
                this.start = start;
                this.startIsActual = startIsActual;
                this.finish = finish;
                this.finishIsActual = finishIsActual;
            }
        }

        /// <summary>
        /// ParseFileCatalog builds one per PROJECT row: projectId is proj_short_name, projectName
        /// is the root WBS name or an empty string, dataDate is parsed from last_recalc_date, and
        /// isExternalStub is true when export_flag is "N".
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class CatalogProject
        {
            public readonly string projectId;
            public readonly string projectName;
            public readonly ParsedDateTime dataDate;
            public readonly bool isExternalStub;
            public readonly CatalogActivity[] activities;

            public CatalogProject(string projectId, string projectName, ParsedDateTime dataDate, bool isExternalStub, CatalogActivity[] activities)
            {
                this.projectId = projectId;
                this.projectName = projectName;
                this.dataDate = dataDate;
                this.isExternalStub = isExternalStub;
                this.activities = activities;
            }
        }

        /// <summary>
        /// Holds one project for each PROJECT row, in row order.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class FileCatalog
        {
            public readonly CatalogProject[] projects;

            public FileCatalog(CatalogProject[] projects)
            {
                this.projects = projects;
            }
        }

        /// <summary>
        /// An activity of a project: its ID and name as indices into the caller's string sets, its
        /// remaining start and finish in minutes from BaseDate (int.MinValue: none), its calendar.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class CatalogActivity2
        {
            /// <summary>
            /// idIdx and nameIdx come from GetOrAdd on the caller's activityIds and activityNames
            /// sets; calId is clndr_id, or -1 when the row has none.
            /// </summary>
            public readonly int idIdx;
            public readonly int nameIdx;
            /// <summary>
            /// For example, a restart_date of 2000-01-01 01:30 gives remStart 90, and a date before
            /// baseDate gives a negative value.
            /// </summary>
            public readonly int remStart;
            public readonly int remFinish;
            public readonly int calId;

            public CatalogActivity2(int idIdx, int nameIdx, int remStart, int remFinish, int calId)
            {
                this.idIdx = idIdx;
                this.nameIdx = nameIdx;
                this.remStart = remStart;
                this.remFinish = remFinish;
                this.calId = calId;
            }
        }

        /// <summary>
        /// A relationship between an activity of the project (actIdIndex) and one of another
        /// project of the file (relatedActIdIndex), with TASKPRED's aref and arls.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class CatalogExternalRelationship
        {
            /// <summary>
            /// Both indices are activityIds indices, not positions in an activities array;
            /// actIdIndex is always the activity of the project that holds this record.
            /// </summary>
            public readonly int actIdIndex;
            public readonly int relatedActIdIndex;
            public readonly RelationshipType relType;
            /// <summary>
            /// These carry the link row's aref and arls as getDate returns them, copied into both
            /// records made for the link.
            /// </summary>
            public readonly FSharpValueOption<DateTime> relEarlyFinish;
            public readonly FSharpValueOption<DateTime> relLateStart;

            public CatalogExternalRelationship(int actIdIndex, int relatedActIdIndex, RelationshipType relType, FSharpValueOption<DateTime> relEarlyFinish,
                FSharpValueOption<DateTime> relLateStart)
            {
                this.actIdIndex = actIdIndex;
                this.relatedActIdIndex = relatedActIdIndex;
                this.relType = relType;
                this.relEarlyFinish = relEarlyFinish;
                this.relLateStart = relLateStart;
            }
        }

        /// <summary>The relationships with one other project (its proj_id): where it holds the predecessor, and where the successor.</summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class CatalogExternalProjectRelationships
        {
            /// <summary>
            /// project is the other project's proj_id parsed as an int, the same number
            /// CatalogProject2.XerId holds for that project.
            /// </summary>
            public readonly int project;
            public readonly CatalogExternalRelationship[] predRelationships;
            public readonly CatalogExternalRelationship[] succRelationships;

            public CatalogExternalProjectRelationships(int project, CatalogExternalRelationship[] predRelationships, CatalogExternalRelationship[] succRelationships)
            {
                this.project = project;
                this.predRelationships = predRelationships;
                this.succRelationships = succRelationships;
            }
        }

        /// <summary>
        /// ParseFileCatalog2 fills the fields: xerId is proj_id as an int, projectId is
        /// proj_short_name, dataDate is last_recalc_date, plannedStart is plan_start_date, and
        /// isExternalStub is true when export_flag is "N".
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class CatalogProject2
        {
            internal readonly int xerId;
            internal readonly string projectId;
            internal readonly FSharpValueOption<string> projectName;
            internal readonly ParsedDateTime dataDate;
            internal readonly ParsedDateTime plannedStart;
            internal readonly bool isExternalStub;
            /// <summary>
            /// This array and activities are filled in the same order, one entry per fully read
            /// TASK row, so entry i of each belongs to the same activity.
            /// </summary>
            internal readonly int[] activityIdNameIndices;
            internal readonly CatalogActivity2[] activities;
            internal readonly CatalogExternalProjectRelationships[] externalRelationshipProjects;

            public CatalogProject2(int xerId, string projectId, FSharpValueOption<string> projectName, ParsedDateTime dataDate, ParsedDateTime plannedStart,
                bool isExternalStub, int[] activityIdNameIndices, CatalogActivity2[] activities, CatalogExternalProjectRelationships[] externalRelationshipProjects)
            {
                this.xerId = xerId;
                this.projectId = projectId;
                this.projectName = projectName;
                this.dataDate = dataDate;
                this.plannedStart = plannedStart;
                this.isExternalStub = isExternalStub;
                this.activityIdNameIndices = activityIdNameIndices;
                this.activities = activities;
                this.externalRelationshipProjects = externalRelationshipProjects;
            }

            public int XerId => xerId;

            public string ProjectId => projectId;

            /// <summary>The name of the project's root WBS node; none when the file has no root node for it.</summary>
            public FSharpValueOption<string> ProjectName => projectName;

            public ParsedDateTime DataDate => dataDate;

            public ParsedDateTime PlannedStart => plannedStart;

            public bool IsExternalStub => isExternalStub;

            /// <summary>The (ID, name) pairs of the activities, as indices into the pairs set.</summary>
            public int[] ActivityIdNameIndices => activityIdNameIndices;

            public CatalogActivity2[] Activities => activities;

            public CatalogExternalProjectRelationships[] ExternalRelationshipProjects => externalRelationshipProjects;

            /// <summary>The date the activities' minutes count from.</summary>
            public DateTime BaseDate => baseDate;
        }

        /// <summary>A file's projects; those whose rows could not be read are counted instead.</summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class FileCatalog2
        {
            public readonly CatalogProject2[] projects;
            /// <summary>
            /// The number of distinct proj_id strings marked failed; this can include proj_ids
            /// found only on TASK rows that have no PROJECT row.
            /// </summary>
            public readonly int numFailedProjects;

            public FileCatalog2(CatalogProject2[] projects, int numFailedProjects)
            {
                this.projects = projects;
                this.numFailedProjects = numFailedProjects;
            }
        }

        /// <summary>What CatalogActivity2's minutes count from (the same for every file, so dates of different files compare).</summary>
        internal static readonly DateTime baseDate = new DateTime(2000, 1, 1);

        /// <summary>
        /// The table names passed to XerParser.readFile; every reader here looks up only these
        /// four.
        /// </summary>
        internal static readonly HashSet<string> catalogTables = new HashSet<string> { "PROJECT", "PROJWBS", "TASK", "TASKPRED" };

        /// <summary>
        /// f runs inside the try, so exceptions from the row reads map as well: a FormatException
        /// that f does not catch gives tag 2. FileNotFoundException and DirectoryNotFoundException
        /// derive from IOException, so they are tested first to get tag 0 rather than tag 1.
        /// </summary>
        internal static FSharpResult<T, ParseFileCatalogError> read<T>(CancellationToken token, Encoding encoding, string path, Func<Dictionary<string, XerTable>, T> f)
        {
            try
            {
                return FSharpResult<T, ParseFileCatalogError>.NewOk(f(XerParser.readFile(FSharpValueOption<Encoding>.NewValueSome(encoding), path, catalogTables, token)));
            }
            catch (Exception ex) when (ex is FileNotFoundException || ex is DirectoryNotFoundException)
            {
                return FSharpResult<T, ParseFileCatalogError>.NewError(new ParseFileCatalogError(0, ex));
            }
            catch (Exception ex) when (ex is InvalidDataException || ex is FormatException)
            {
                return FSharpResult<T, ParseFileCatalogError>.NewError(new ParseFileCatalogError(2, ex));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return FSharpResult<T, ParseFileCatalogError>.NewError(new ParseFileCatalogError(1, ex));
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                // OperationCanceledException, whether from readFile or from
                // ThrowIfCancellationRequested inside f, is left out of this filter and reaches
                // the caller.
                return FSharpResult<T, ParseFileCatalogError>.NewError(new ParseFileCatalogError(3, ex));
            }
        }

        /// <summary>
        /// When the table is missing, the result is an empty list and table is left null; callers
        /// only use table inside their loops, which then never run.
        /// </summary>
        internal static List<string[]> rows(Dictionary<string, XerTable> tables, string name, out XerTable table) =>
            tables.TryGetValue(name, out table) ? table.rows : new List<string[]>();

        /// <summary>Each project's root WBS name, by proj_id.</summary>
        internal static Dictionary<string, string> projectNames(Dictionary<string, XerTable> tables)
        {
            // Keyed by proj_id; when several root rows share a proj_id, the last one's wbs_name is
            // kept.
            var names = new Dictionary<string, string>();
            XerTable wbs;
            foreach (string[] row in rows(tables, "PROJWBS", out wbs))
            {
                if (wbs.getFlag(row, "proj_node_flag"))
                    names[wbs.get(row, "proj_id")] = wbs.get(row, "wbs_name");
            }
            return names;
        }

        /// <summary>
        /// Both start milestones (TT_Mile) and finish milestones (TT_FinMile) count.
        /// </summary>
        internal static bool isMilestone(string taskType) => taskType == "TT_Mile" || taskType == "TT_FinMile";

        /// <summary>
        /// Adds the (ID, name) of each milestone of the file's exported projects to the set, once
        /// a project; the number of such projects.
        /// </summary>
        public static FSharpResult<int, ParseFileCatalogError> ParseMilestoneStrings(CancellationToken token, ActivityStringsSet strings, Encoding encoding, string path) =>
            read(token, encoding, path, tables =>
            {
                XerTable projects = XerParser.table(tables, "PROJECT");
                // Any export_flag other than "N", including an empty one, counts as exported; "N"
                // is the test that marks external stubs elsewhere in this class.
                var exported = new HashSet<string>();
                foreach (string[] row in projects.rows)
                {
                    if (projects.get(row, "export_flag") != "N")
                        exported.Add(projects.get(row, "proj_id"));
                }
                // seen keys on the project as well as the ID and name, so a pair found in two
                // exported projects reaches strings.Add once for each, while repeats within one
                // project are dropped.
                var seen = new HashSet<Tuple<string, string, string>>();
                XerTable tasks;
                foreach (string[] row in rows(tables, "TASK", out tasks))
                {
                    string project = tasks.get(row, "proj_id");
                    if (exported.Contains(project) && isMilestone(tasks.get(row, "task_type")) && seen.Add(Tuple.Create(project, tasks.get(row, "task_code"), tasks.get(row, "task_name"))))
                        strings.Add(tasks.get(row, "task_code"), tasks.get(row, "task_name"));
                }
                // Counts every exported proj_id, including projects that have no milestones.
                return exported.Count;
            });

        /// <summary>
        /// Returns the first field, in argument order, that has a date; for example, with
        /// early_start_date empty and restart_date set, (early_start_date, restart_date) gives the
        /// restart date.
        /// </summary>
        internal static FSharpValueOption<DateTime> firstDate(XerTable t, string[] row, params string[] fields)
        {
            foreach (string field in fields)
            {
                FSharpValueOption<DateTime> value = t.getDate(row, field);
                if (value.IsSome)
                    return value;
            }
            return FSharpValueOption<DateTime>.ValueNone;
        }

        /// <summary>
        /// The file's projects with the chosen activities they hold (their pairs added to the
        /// strings set): each activity's start and finish, actual where it has them.
        /// </summary>
        public static FSharpResult<FileCatalog, ParseFileCatalogError> ParseFileCatalog(CancellationToken token, ActivityIdSet chosen, ActivityStringsSet strings, Encoding encoding, string path) =>
            read(token, encoding, path, tables =>
            {
                XerTable projects = XerParser.table(tables, "PROJECT");
                Dictionary<string, string> names = projectNames(tables);
                var found = new Dictionary<string, List<CatalogActivity>>();
                XerTable tasks;
                // Rows whose task_code is not chosen are skipped before the cancellation check, so
                // only chosen rows poll the token.
                foreach (string[] row in rows(tables, "TASK", out tasks))
                {
                    string code = tasks.get(row, "task_code");
                    if (!chosen.Contains(code))
                        continue;
                    token.ThrowIfCancellationRequested();
                    FSharpValueOption<DateTime> actualStart = tasks.getDate(row, "act_start_date");
                    FSharpValueOption<DateTime> actualFinish = tasks.getDate(row, "act_end_date");
                    List<CatalogActivity> list;
                    string project = tasks.get(row, "proj_id");
                    // Activities are grouped by proj_id and keep their TASK row order within each
                    // project.
                    if (!found.TryGetValue(project, out list))
                        found[project] = list = new List<CatalogActivity>();
                    list.Add(new CatalogActivity(code, tasks.get(row, "task_name"), tasks.get(row, "task_type") == "TT_Mile",
                        actualStart.IsSome ? actualStart : firstDate(tasks, row, "early_start_date", "restart_date"), actualStart.IsSome,
                        actualFinish.IsSome ? actualFinish : firstDate(tasks, row, "early_end_date", "reend_date"), actualFinish.IsSome));
                    // The pair is added even when the row's proj_id has no PROJECT row; that
                    // activity then ends up in no CatalogProject.
                    strings.Add(code, tasks.get(row, "task_name"));
                }
                var result = new List<CatalogProject>();
                // Each PROJECT row yields a project, with an empty activities array when none of
                // its tasks were chosen.
                foreach (string[] row in projects.rows)
                {
                    string project = projects.get(row, "proj_id");
                    List<CatalogActivity> list;
                    string name;
                    result.Add(new CatalogProject(projects.get(row, "proj_short_name"),
                        names.TryGetValue(project, out name) ? name : "", XerParsingHelpers.parseDateTime(projects.get(row, "last_recalc_date")),
                        projects.get(row, "export_flag") == "N", found.TryGetValue(project, out list) ? list.ToArray() : Array.Empty<CatalogActivity>()));
                }
                return new FileCatalog(result.ToArray());
            });

        internal static byte[] bytes(Encoding encoding, string value) => encoding.GetBytes(value);

        /// <summary>
        /// Math.Round rounds halves to even, so 90.5 minutes gives 90. ValueNone becomes
        /// int.MinValue, which no DateTime produces when measured from this base.
        /// </summary>
        internal static int minutes(FSharpValueOption<DateTime> date) =>
            date.IsSome ? (int)Math.Round((date.Value - baseDate).TotalMinutes) : int.MinValue;

        /// <summary>
        /// Every project of the file (stubs too) with its activities, their ID, name and (ID, name)
        /// strings added to the three sets, and its relationships with the file's other projects.
        /// A project whose rows can't be read is counted in numFailedProjects.
        /// </summary>
        public static FSharpResult<FileCatalog2, ParseFileCatalogError> ParseFileCatalog2(CancellationToken token, ByteStringSet2 activityIds, ByteStringSet2 activityNames,
            ByteStringSet2 activityIdNames, Encoding encoding, string path) =>
            read(token, encoding, path, tables =>
            {
                XerTable projects = XerParser.table(tables, "PROJECT");
                Dictionary<string, string> names = projectNames(tables);
                XerTable tasks;
                List<string[]> taskRows = rows(tables, "TASK", out tasks);
                // task_id to (proj_id, ID index).
                var taskIds = new Dictionary<string, Tuple<string, int>>();
                // activities and pairs are keyed by proj_id and created together, so
                // pairs[project] exists exactly when activities has project.
                var activities = new Dictionary<string, List<CatalogActivity2>>();
                var pairs = new Dictionary<string, List<int>>();
                var failed = new HashSet<string>();
                foreach (string[] row in taskRows)
                {
                    token.ThrowIfCancellationRequested();
                    string project = tasks.get(row, "proj_id");
                    try
                    {
                        // activityIds.GetOrAdd runs before the dates and clndr_id are read, so
                        // when a later read throws a FormatException the ID stays in the set even
                        // though the row is dropped.
                        string code = tasks.get(row, "task_code"), name = tasks.get(row, "task_name");
                        int idIdx = activityIds.GetOrAdd(bytes(encoding, code));
                        // Remaining dates prefer restart_date and reend_date, then the early
                        // dates, then the actual ones, which is the reverse of ParseFileCatalog's
                        // preference.
                        var activity = new CatalogActivity2(idIdx, activityNames.GetOrAdd(bytes(encoding, name)),
                            minutes(firstDate(tasks, row, "restart_date", "early_start_date", "act_start_date")),
                            minutes(firstDate(tasks, row, "reend_date", "early_end_date", "act_end_date")),
                            tasks.getInt(row, "clndr_id").IsSome ? tasks.getInt(row, "clndr_id").Value : -1);
                        List<CatalogActivity2> list;
                        if (!activities.TryGetValue(project, out list))
                        {
                            activities[project] = list = new List<CatalogActivity2>();
                            pairs[project] = new List<int>();
                        }
                        list.Add(activity);
                        // The pair key is the ID, a tab, then the name: "A100" and "Pour slab"
                        // give "A100\tPour slab".
                        pairs[project].Add(activityIdNames.GetOrAdd(bytes(encoding, code + "\t" + name)));
                        // Only fully read rows enter taskIds, so TASKPRED rows that touch a
                        // dropped row's task are skipped below.
                        taskIds[tasks.get(row, "task_id")] = Tuple.Create(project, idIdx);
                    }
                    catch (FormatException)
                    {
                        // A single bad row marks its whole project, which is then left out of the
                        // result and counted in numFailedProjects.
                        failed.Add(project);
                    }
                }
                // Per project, per other project: where the other holds the predecessor, and where the successor.
                var externals = new Dictionary<string, Dictionary<string, Tuple<List<CatalogExternalRelationship>, List<CatalogExternalRelationship>>>>();
                XerTable links;
                foreach (string[] row in rows(tables, "TASKPRED", out links))
                {
                    Tuple<string, int> successor, predecessor;
                    // Links whose ends are both in one project, or whose task_id or pred_task_id
                    // is not in taskIds, are skipped, so only cross-project links remain.
                    if (!taskIds.TryGetValue(links.get(row, "task_id"), out successor) || !taskIds.TryGetValue(links.get(row, "pred_task_id"), out predecessor)
                        || successor.Item1 == predecessor.Item1)
                        continue;
                    try
                    {
                        // All reads happen before either add, so a bad pred_type or date leaves no
                        // half-recorded link. Each link is stored twice: in Item1 of the
                        // successor's project, keyed by the predecessor's project, and in Item2 of
                        // the predecessor's project, keyed by the successor's project.
                        RelationshipType relType = XerParser.readRelationshipType(links.get(row, "pred_type"));
                        FSharpValueOption<DateTime> aref = links.getDate(row, "aref"), arls = links.getDate(row, "arls");
                        externalsOf(externals, successor.Item1, predecessor.Item1).Item1.Add(new CatalogExternalRelationship(successor.Item2, predecessor.Item2, relType, aref, arls));
                        externalsOf(externals, predecessor.Item1, successor.Item1).Item2.Add(new CatalogExternalRelationship(predecessor.Item2, successor.Item2, relType, aref, arls));
                    }
                    catch (Exception ex) when (ex is FormatException || ex is InvalidDataException)
                    {
                        // Only the successor's project is marked failed for a bad link.
                        failed.Add(successor.Item1);
                    }
                }
                var result = new List<CatalogProject2>();
                // All proj_ids are gathered first so that a link to a project whose PROJECT row
                // comes later can still be checked.
                var projectIds = new HashSet<string>();
                foreach (string[] row in projects.rows)
                    projectIds.Add(projects.get(row, "proj_id"));
                foreach (string[] row in projects.rows)
                {
                    string project = projects.get(row, "proj_id");
                    int xerId;
                    // A proj_id that is not an integer is also added to failed, so it counts in
                    // numFailedProjects.
                    if (failed.Contains(project) || !int.TryParse(project, NumberStyles.Integer, CultureInfo.InvariantCulture, out xerId))
                    {
                        failed.Add(project);
                        continue;
                    }
                    var projectExternals = new List<CatalogExternalProjectRelationships>();
                    Dictionary<string, Tuple<List<CatalogExternalRelationship>, List<CatalogExternalRelationship>>> byProject;
                    if (externals.TryGetValue(project, out byProject))
                    {
                        foreach (KeyValuePair<string, Tuple<List<CatalogExternalRelationship>, List<CatalogExternalRelationship>>> other in byProject)
                        {
                            int otherId;
                            // The other project is kept only if it has a PROJECT row, is not
                            // failed and has an integer proj_id. failed already holds every task
                            // and link failure at this point, and this loop only adds proj_ids
                            // that fail these same tests, so PROJECT row order does not change the
                            // result.
                            if (projectIds.Contains(other.Key) && !failed.Contains(other.Key) && int.TryParse(other.Key, NumberStyles.Integer, CultureInfo.InvariantCulture, out otherId))
                                projectExternals.Add(new CatalogExternalProjectRelationships(otherId, other.Value.Item1.ToArray(), other.Value.Item2.ToArray()));
                        }
                    }
                    // C# evaluates the arguments left to right, so activities.TryGetValue has set
                    // list, or left it null when the project has no activities, before list !=
                    // null is tested.
                    List<CatalogActivity2> list;
                    string name;
                    result.Add(new CatalogProject2(xerId, projects.get(row, "proj_short_name"),
                        names.TryGetValue(project, out name) ? FSharpValueOption<string>.NewValueSome(name) : FSharpValueOption<string>.ValueNone,
                        XerParsingHelpers.parseDateTime(projects.get(row, "last_recalc_date")), XerParsingHelpers.parseDateTime(projects.get(row, "plan_start_date")),
                        projects.get(row, "export_flag") == "N", activities.TryGetValue(project, out list) ? pairs[project].ToArray() : Array.Empty<int>(),
                        list != null ? list.ToArray() : Array.Empty<CatalogActivity2>(), projectExternals.ToArray()));
                }
                // The count comes from failed, so each failing proj_id counts once however many of
                // its rows or links failed.
                return new FileCatalog2(result.ToArray(), failed.Count);
            });

        /// <summary>
        /// Returns the pair of lists for project's links with other, creating empty ones on first
        /// use: Item1 holds links where other has the predecessor, Item2 links where other has the
        /// successor.
        /// </summary>
        internal static Tuple<List<CatalogExternalRelationship>, List<CatalogExternalRelationship>> externalsOf(
            Dictionary<string, Dictionary<string, Tuple<List<CatalogExternalRelationship>, List<CatalogExternalRelationship>>>> externals, string project, string other)
        {
            Dictionary<string, Tuple<List<CatalogExternalRelationship>, List<CatalogExternalRelationship>>> byProject;
            if (!externals.TryGetValue(project, out byProject))
                externals[project] = byProject = new Dictionary<string, Tuple<List<CatalogExternalRelationship>, List<CatalogExternalRelationship>>>();
            Tuple<List<CatalogExternalRelationship>, List<CatalogExternalRelationship>> lists;
            if (!byProject.TryGetValue(other, out lists))
                byProject[other] = lists = Tuple.Create(new List<CatalogExternalRelationship>(), new List<CatalogExternalRelationship>());
            return lists;
        }
    }
}
