using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Drarotro;
using Microsoft.FSharp.Core;
using XerTable = Drarotro.XerParsingHelpers.XerTable;

namespace Da.Streams
{
    /// <summary>
    /// Merges the .xer files of a folder into one file, or into one file per data date, so that
    /// projects exported one by one can be read together (their external relationships then link
    /// projects of the same file).
    /// </summary>
    public static partial class ScheduleMerge
    {
        public enum ScheduleMergeOutputMode
        {
            SingleFile = 0,
            ByDataDate = 1,
        }

        /// <summary>
        /// How rows of different files that share an id are told apart. Auto: rows are the same
        /// object when they agree on what names them (a project's ID and data date, a calendar's
        /// name, type and data, a WBS node's code and parent, an activity's ID, a link's ends and
        /// type, any other row's values); a row whose id another object already has takes a new
        /// id, and the rows that refer to it follow. Manual: the files come from one database and
        /// ids are kept; a row whose id is already there is the same object.
        /// In both, a project's full export wins over the stub another file holds of it.
        /// </summary>
        public enum ScheduleMergeMode
        {
            Auto = 0,
            Manual = 1,
        }

        /// <summary>The merged file in SingleFile mode.</summary>
        public static string singleFileOutputPath(string outputDir) => Path.Combine(outputDir, "merged.xer");

        /// <summary>The merged file of a data date in ByDataDate mode.</summary>
        public static string dataDateOutputPath(string outputDir, FSharpValueOption<DateTime> dataDate) =>
            Path.Combine(outputDir, dataDate.IsSome ? "merged " + dataDate.Value.ToString("yyyy-MM-dd HHmm", CultureInfo.InvariantCulture) + ".xer" : "merged (no data date).xer");

        /// <summary>The tables whose ids the merge keeps apart, in the order their rows are taken.</summary>
        internal static readonly string[] keyedTables = { "PROJECT", "CALENDAR", "PROJWBS", "TASK", "TASKPRED" };

        internal static readonly Dictionary<string, string> keyFields = new Dictionary<string, string>
        {
            { "PROJECT", "proj_id" }, { "CALENDAR", "clndr_id" }, { "PROJWBS", "wbs_id" }, { "TASK", "task_id" }, { "TASKPRED", "task_pred_id" },
        };

        /// <summary>Fields that hold the id of a keyed table's row, in any table.</summary>
        internal static readonly Dictionary<string, string> referenceFields = new Dictionary<string, string>
        {
            { "proj_id", "PROJECT" }, { "pred_proj_id", "PROJECT" }, { "clndr_id", "CALENDAR" }, { "base_clndr_id", "CALENDAR" },
            { "wbs_id", "PROJWBS" }, { "parent_wbs_id", "PROJWBS" }, { "task_id", "TASK" }, { "pred_task_id", "TASK" }, { "task_pred_id", "TASKPRED" },
        };

        /// <summary>The fields that name a keyed table's row (Auto mode); other tables' rows are named by all their values.</summary>
        internal static readonly Dictionary<string, string[]> identityFields = new Dictionary<string, string[]>
        {
            { "PROJECT", new[] { "proj_short_name", "last_recalc_date" } },
            { "CALENDAR", new[] { "clndr_name", "clndr_type", "proj_id", "clndr_data" } },
            { "PROJWBS", new[] { "proj_id", "wbs_short_name", "parent_wbs_id" } },
            { "TASK", new[] { "proj_id", "task_code" } },
            { "TASKPRED", new[] { "task_id", "pred_task_id", "pred_type" } },
        };

        /// <summary>A file as read: its header, tables, and the projects it holds as stubs.</summary>
        internal sealed class InputFile
        {
            internal readonly string path;
            internal readonly string header;
            internal readonly List<XerTable> tables;
            internal readonly HashSet<string> stubProjects = new HashSet<string>();
            internal readonly FSharpValueOption<DateTime> dataDate;
            /// <summary>Per keyed table, the file's id to the merged id.</summary>
            internal readonly Dictionary<string, Dictionary<string, string>> ids = new Dictionary<string, Dictionary<string, string>>();

            internal InputFile(string path, string header, List<XerTable> tables)
            {
                this.path = path;
                this.header = header;
                this.tables = tables;
                foreach (string table in keyedTables)
                    ids[table] = new Dictionary<string, string>();
                dataDate = FSharpValueOption<DateTime>.ValueNone;
                foreach (XerTable projects in tables.Where(t => t.name == "PROJECT"))
                {
                    foreach (string[] row in projects.rows)
                    {
                        if (projects.get(row, "export_flag") == "N")
                            stubProjects.Add(projects.get(row, "proj_id"));
                        else if (dataDate.IsNone)
                            dataDate = projects.getDate(row, "last_recalc_date");
                    }
                }
            }

            internal string mapped(string table, string id)
            {
                string merged;
                return ids[table].TryGetValue(id, out merged) ? merged : id;
            }
        }

        /// <summary>A row of the merged table: its values over the merged fields, in the terms of the file it came from (but its key).</summary>
        internal sealed class MergedRow
        {
            internal InputFile file;
            internal string[] values;
            internal bool fromStub;
        }

        internal sealed class MergedTable
        {
            internal readonly string name;
            internal readonly List<string> fields = new List<string>();
            internal readonly Dictionary<string, int> fieldIndexes = new Dictionary<string, int>(StringComparer.Ordinal);
            internal readonly List<MergedRow> rows = new List<MergedRow>();
            internal readonly Dictionary<string, MergedRow> byKey = new Dictionary<string, MergedRow>(StringComparer.Ordinal);
            internal readonly Dictionary<string, MergedRow> byIdentity = new Dictionary<string, MergedRow>(StringComparer.Ordinal);
            internal int nextId;

            internal MergedTable(string name)
            {
                this.name = name;
            }

            internal void addFields(IEnumerable<string> names)
            {
                foreach (string field in names)
                {
                    if (!fieldIndexes.ContainsKey(field))
                    {
                        fieldIndexes[field] = fields.Count;
                        fields.Add(field);
                    }
                }
            }

            internal string get(MergedRow row, string field)
            {
                int index;
                return fieldIndexes.TryGetValue(field, out index) && index < row.values.Length ? row.values[index] : "";
            }
        }

        /// <summary>The row's value of the field, a reference taken to its merged id.</summary>
        internal static string mappedValue(InputFile file, XerTable table, string[] row, string field)
        {
            string value = table.get(row, field);
            string target;
            if (value.Length == 0 || !referenceFields.TryGetValue(field, out target) || (keyFields.ContainsKey(table.name) && keyFields[table.name] == field))
                return value;
            return file.mapped(target, value);
        }

        internal static string identity(InputFile file, XerTable table, string[] row)
        {
            string[] fields;
            if (!identityFields.TryGetValue(table.name, out fields))
                fields = table.fields;
            return string.Join("\t", fields.Select(field => mappedValue(file, table, row, field)));
        }

        /// <summary>A WBS table's rows with each parent before its children.</summary>
        internal static List<string[]> parentsFirst(XerTable table)
        {
            var ids = new HashSet<string>(table.rows.Select(row => table.get(row, "wbs_id")));
            var placed = new HashSet<string>();
            var ordered = new List<string[]>();
            var left = new List<string[]>(table.rows);
            while (left.Count > 0)
            {
                int before = left.Count;
                left.RemoveAll(row =>
                {
                    string parent = table.get(row, "parent_wbs_id");
                    if (ids.Contains(parent) && !placed.Contains(parent))
                        return false;
                    ordered.Add(row);
                    placed.Add(table.get(row, "wbs_id"));
                    return true;
                });
                // A cycle of parents: its rows go as they stand.
                if (left.Count == before)
                {
                    ordered.AddRange(left);
                    left.Clear();
                }
            }
            return ordered;
        }

        internal static int idNumber(string id)
        {
            int number;
            return int.TryParse(id, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? number : 0;
        }

        /// <summary>Takes one file's rows of a table into the merged table.</summary>
        internal static void takeRows(MergedTable merged, InputFile file, XerTable table, ScheduleMergeMode mode)
        {
            merged.addFields(table.fields);
            string keyField;
            bool keyed = keyFields.TryGetValue(table.name, out keyField);
            IEnumerable<string[]> rows = table.name == "PROJWBS" ? parentsFirst(table) : table.rows;
            foreach (string[] row in rows)
            {
                var values = new string[merged.fields.Count];
                for (int i = 0; i < values.Length; i++)
                    values[i] = table.get(row, merged.fields[i]);
                var taken = new MergedRow { file = file, values = values, fromStub = file.stubProjects.Contains(table.get(row, "proj_id")) };
                MergedRow same;
                if (!keyed)
                {
                    // A row of another table is kept once however many files hold it.
                    string all = string.Join("\t", merged.fields.Select(field => mappedValue(file, table, row, field)));
                    if (!merged.byIdentity.ContainsKey(all))
                    {
                        merged.byIdentity[all] = taken;
                        merged.rows.Add(taken);
                    }
                    continue;
                }
                string key = table.get(row, keyField);
                string name = identity(file, table, row);
                if (mode == ScheduleMergeMode.Auto ? merged.byIdentity.TryGetValue(name, out same) : merged.byKey.TryGetValue(key, out same))
                {
                    string sameKey = merged.get(same, keyField);
                    file.ids[table.name][key] = sameKey;
                    if (same.fromStub && !taken.fromStub)
                    {
                        values[merged.fieldIndexes[keyField]] = sameKey;
                        same.file = file;
                        same.values = values;
                        same.fromStub = false;
                    }
                    continue;
                }
                if (merged.byKey.ContainsKey(key))
                {
                    key = (merged.nextId++).ToString(CultureInfo.InvariantCulture);
                    values[merged.fieldIndexes[keyField]] = key;
                    // A global or resource calendar keeps its name apart from the one it differs from.
                    if (table.name == "CALENDAR" && table.get(row, "clndr_type") != "CA_Project")
                        renameCalendar(merged, taken);
                }
                file.ids[table.name][table.get(row, keyField)] = key;
                merged.byKey[key] = taken;
                merged.byIdentity[name] = taken;
                merged.rows.Add(taken);
            }
        }

        internal static void renameCalendar(MergedTable merged, MergedRow calendar)
        {
            int nameIndex = merged.fieldIndexes["clndr_name"];
            string type = merged.get(calendar, "clndr_type");
            string name = calendar.values[nameIndex];
            var names = new HashSet<string>(merged.rows.Where(r => merged.get(r, "clndr_type") == type).Select(r => merged.get(r, "clndr_name")));
            for (int n = 2; names.Contains(calendar.values[nameIndex]); n++)
                calendar.values[nameIndex] = string.Format(CultureInfo.InvariantCulture, "{0} ({1})", name, n);
        }

        /// <summary>The files' tables merged: each file's ids taken to the merged ones, the tables in the order the files give them.</summary>
        internal static List<XerTable> mergeFiles(List<InputFile> files, ScheduleMergeMode mode, CancellationToken token)
        {
            var names = new List<string>();
            foreach (InputFile file in files)
            {
                foreach (XerTable table in file.tables)
                {
                    if (!names.Contains(table.name))
                        names.Add(table.name);
                }
            }
            var merged = names.ToDictionary(name => name, name => new MergedTable(name));
            foreach (string name in keyedTables.Where(merged.ContainsKey))
            {
                merged[name].nextId = 1 + files.SelectMany(f => f.tables.Where(t => t.name == name).SelectMany(t => t.rows.Select(row => idNumber(t.get(row, keyFields[name]))))).DefaultIfEmpty(0).Max();
                foreach (InputFile file in files)
                {
                    token.ThrowIfCancellationRequested();
                    foreach (XerTable table in file.tables.Where(t => t.name == name))
                        takeRows(merged[name], file, table, mode);
                }
            }
            foreach (string name in names.Where(n => !keyedTables.Contains(n)))
            {
                foreach (InputFile file in files)
                {
                    foreach (XerTable table in file.tables.Where(t => t.name == name))
                        takeRows(merged[name], file, table, mode);
                }
            }
            var output = new List<XerTable>();
            foreach (string name in names)
            {
                MergedTable table = merged[name];
                var result = new XerTable(name, table.fields.ToArray());
                string keyField;
                keyFields.TryGetValue(name, out keyField);
                foreach (MergedRow row in table.rows)
                {
                    var values = new string[table.fields.Count];
                    for (int i = 0; i < values.Length; i++)
                    {
                        string value = i < row.values.Length ? row.values[i] : "";
                        string target;
                        if (value.Length > 0 && table.fields[i] != keyField && referenceFields.TryGetValue(table.fields[i], out target))
                            value = row.file.mapped(target, value);
                        values[i] = value;
                    }
                    result.rows.Add(values);
                }
                output.Add(result);
            }
            return output;
        }

        internal static FSharpValueOption<DateTime> dataDateOf(InputFile file) => file.dataDate;

        /// <summary>
        /// Merges the .xer files of inputDir (not its subfolders), read and written in the
        /// encoding, into outputDir: one file (singleFileOutputPath) or one a data date
        /// (dataDateOutputPath; a file's data date is that of its first exported project).
        /// Throws XerCatalog.ErrorMessageException, with text for the user, when it can't.
        /// </summary>
        public static void mergeSchedules(CancellationToken token, string outputDir, string inputDir, ScheduleMergeOutputMode outputMode, ScheduleMergeMode mode, Encoding encoding)
        {
            string[] paths = XerCatalog.findXerFiles(inputDir, false);
            Array.Sort(paths, StringComparer.OrdinalIgnoreCase);
            if (paths.Length == 0)
                throw new XerCatalog.ErrorMessageException("Merge failed: the input folder does not contain any .xer files.");
            var files = new List<InputFile>();
            foreach (string path in paths)
            {
                token.ThrowIfCancellationRequested();
                FSharpResult<Tuple<string, List<XerTable>>, XerOutput.ExportScheduleError> read = XerOutput.readFile(encoding, path, token);
                if (read.IsError)
                    throw new XerCatalog.ErrorMessageException(read.ErrorValue.Tag == XerOutput.ExportScheduleError.Tags.FileInvalidFormat
                        ? "Merge failed: \"" + path + "\" is not a valid .xer file."
                        : "Merge failed: \"" + path + "\" could not be read.");
                try
                {
                    files.Add(new InputFile(path, read.ResultValue.Item1, read.ResultValue.Item2));
                }
                catch (FormatException)
                {
                    throw new XerCatalog.ErrorMessageException("Merge failed: \"" + path + "\" is not a valid .xer file.");
                }
            }
            try
            {
                Directory.CreateDirectory(outputDir);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                throw new XerCatalog.ErrorMessageException("Merge failed: the output folder could not be created.");
            }
            IEnumerable<Tuple<string, List<InputFile>>> groups = outputMode == ScheduleMergeOutputMode.SingleFile
                ? new[] { Tuple.Create(singleFileOutputPath(outputDir), files) }
                : files.GroupBy(dataDateOf).OrderBy(g => g.Key.IsSome ? g.Key.Value : DateTime.MaxValue)
                    .Select(g => Tuple.Create(dataDateOutputPath(outputDir, g.Key), g.ToList()));
            foreach (Tuple<string, List<InputFile>> group in groups)
            {
                List<XerTable> tables = mergeFiles(group.Item2, mode, token);
                token.ThrowIfCancellationRequested();
                if (XerOutput.writeFile(encoding, group.Item1, group.Item2[0].header, tables).IsError)
                    throw new XerCatalog.ErrorMessageException("Merge failed: \"" + group.Item1 + "\" could not be written.");
            }
        }
    }
}
