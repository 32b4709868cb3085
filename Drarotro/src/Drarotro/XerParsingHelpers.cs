using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Microsoft.FSharp.Core;

namespace Drarotro
{
    /// <summary>
    /// Reading the .xer text format: an ERMHDR header line, then tables, each a "%T" line with the
    /// table name, a "%F" line with the field names and "%R" lines with the rows, all
    /// tab-separated; "%E" ends the file.
    /// </summary>
    public static partial class XerParsingHelpers
    {
        /// <summary>
        /// A date field of an .xer row: empty, a valid date, or text that is not a date.
        /// </summary>
        [Serializable]
        public readonly struct ParsedDateTime
        {
            // 0 empty, 1 valid, 2 error
            internal readonly byte state;
            internal readonly DateTime dateTime;

            internal ParsedDateTime(byte state, DateTime dateTime)
            {
                this.state = state;
                this.dateTime = dateTime;
            }

            public bool HasValidDateTime => state == 1;

            public bool HasError => state == 2;

            public DateTime DateTime => dateTime;

            public bool Equals(object obj, System.Collections.IEqualityComparer comp) =>
                obj is ParsedDateTime other && state == other.state && dateTime == other.dateTime;
        }

        internal static readonly string[] dateFormats = { "yyyy-MM-dd HH:mm", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd" };

        /// <summary>Parses an .xer date such as "2024-03-04 08:00".</summary>
        internal static ParsedDateTime parseDateTime(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return default;
            DateTime value;
            if (DateTime.TryParseExact(text.Trim(), dateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
                return new ParsedDateTime(1, value);
            return new ParsedDateTime(2, default);
        }

        /// <summary>One table of an .xer file: its field names and its rows.</summary>
        internal sealed class XerTable
        {
            internal readonly string name;
            internal readonly string[] fields;
            internal readonly Dictionary<string, int> fieldIndexes;
            internal readonly List<string[]> rows;

            internal XerTable(string name, string[] fields)
            {
                this.name = name;
                this.fields = fields;
                this.fieldIndexes = new Dictionary<string, int>(StringComparer.Ordinal);
                for (int i = 0; i < fields.Length; i++)
                    this.fieldIndexes[fields[i]] = i;
                this.rows = new List<string[]>();
            }

            /// <summary>The row's value of the field; "" when the table has no such field.</summary>
            public string get(string[] row, string field)
            {
                int index;
                if (fieldIndexes.TryGetValue(field, out index) && index < row.Length)
                    return row[index];
                return "";
            }

            public FSharpValueOption<DateTime> getDate(string[] row, string field)
            {
                string text = get(row, field);
                ParsedDateTime parsed = parseDateTime(text);
                if (parsed.HasError)
                    throw new FormatException(string.Format("{0}.{1}: '{2}' is not a date", name, field, text));
                return parsed.HasValidDateTime ? FSharpValueOption<DateTime>.NewValueSome(parsed.DateTime) : FSharpValueOption<DateTime>.ValueNone;
            }

            public FSharpValueOption<int> getInt(string[] row, string field)
            {
                string text = get(row, field);
                if (text.Length == 0)
                    return FSharpValueOption<int>.ValueNone;
                int value;
                if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                    throw new FormatException(string.Format("{0}.{1}: '{2}' is not a whole number", name, field, text));
                return FSharpValueOption<int>.NewValueSome(value);
            }

            /// <summary>A number field; empty counts as 0.</summary>
            public double getDouble(string[] row, string field)
            {
                string text = get(row, field);
                if (text.Length == 0)
                    return 0.0;
                double value;
                if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                    throw new FormatException(string.Format("{0}.{1}: '{2}' is not a number", name, field, text));
                return value;
            }

            public bool getFlag(string[] row, string field) => get(row, field) == "Y";
        }

        /// <summary>
        /// Reads the tables of an .xer file, keeping the rows of the named tables only. Throws
        /// InvalidDataException when the text is not an .xer file.
        /// </summary>
        internal static Dictionary<string, XerTable> readTables(TextReader reader, HashSet<string> tableNames, CancellationToken token)
        {
            var tables = new Dictionary<string, XerTable>(StringComparer.Ordinal);
            string header;
            foreach (XerTable table in readTableList(reader, tableNames.Contains, token, out header))
                tables[table.name] = table;
            return tables;
        }

        /// <summary>A row of a kept table comes before the table's field names.</summary>
        internal sealed class RowBeforeFieldsException : FormatException
        {
            internal readonly string table;

            internal RowBeforeFieldsException(string table, int lineNumber)
                : base(string.Format("Line {0}: a row comes before the field names of its table", lineNumber))
            {
                this.table = table;
            }
        }

        /// <summary>
        /// The tables of an .xer file that keep (by name) selects, in file order, and the ERMHDR
        /// line. Throws InvalidDataException when the text is not an .xer file.
        /// </summary>
        internal static List<XerTable> readTableList(TextReader reader, Predicate<string> keep, CancellationToken token, out string header)
        {
            string line = reader.ReadLine();
            if (line == null || !line.StartsWith("ERMHDR", StringComparison.Ordinal))
                throw new InvalidDataException("Not an .xer file: the ERMHDR header line is missing");
            header = line;
            var tables = new List<XerTable>();
            string tableName = null;
            XerTable table = null;
            int lineNumber = 1;
            while ((line = reader.ReadLine()) != null)
            {
                lineNumber++;
                if ((lineNumber & 0xFFF) == 0)
                    token.ThrowIfCancellationRequested();
                if (line.StartsWith("%R\t", StringComparison.Ordinal))
                {
                    if (table != null)
                        table.rows.Add(line.Substring(3).Split('\t'));
                    else if (tableName == null || keep(tableName))
                        throw new RowBeforeFieldsException(tableName, lineNumber);
                }
                else if (line.StartsWith("%T\t", StringComparison.Ordinal))
                {
                    tableName = line.Substring(3).Trim();
                    table = null;
                }
                else if (line.StartsWith("%F\t", StringComparison.Ordinal))
                {
                    if (tableName == null)
                        throw new InvalidDataException(string.Format("Line {0}: field names come before any table", lineNumber));
                    if (keep(tableName))
                    {
                        table = new XerTable(tableName, line.Substring(3).Split('\t'));
                        tables.Add(table);
                    }
                }
                else if (line.StartsWith("%E", StringComparison.Ordinal))
                {
                    break;
                }
            }
            return tables;
        }
    }
}
