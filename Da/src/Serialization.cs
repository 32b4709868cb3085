/*
 * Each layout setting has a serialize and deserialize pair whose text forms read back what was
 * written. Numbers use the invariant culture and the round-trip "R" format, so a saved size or
 * width parses to the same double whatever the machine's locale. Malformed text gives ValueNone
 * rather than an exception.
 */
using System;
using System.Globalization;
using System.Linq;
using Microsoft.FSharp.Core;

namespace Da
{
    /// <summary>The global settings' text forms of the main window's layout.</summary>
    public static partial class Serialization
    {
        /// <summary>A pane's state as "expanded;size" or "collapsed;size" (invariant number).</summary>
        public static class ScreenPaneState
        {
            public static string serialize(Program.ScreenPaneState state) =>
                (state.isExpanded ? "expanded;" : "collapsed;") + state.size.ToString("R", CultureInfo.InvariantCulture);

            /// <summary>ValueNone for text in no such form.</summary>
            public static FSharpValueOption<Program.ScreenPaneState> deserialize(string text)
            {
                var parts = text.Split(';');
                // Requires exactly two parts, so "expanded;1;2" is rejected; NumberStyles.Float
                // also accepts forms such as "1e3".
                if (parts.Length == 2 && (parts[0] == "expanded" || parts[0] == "collapsed")
                    && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var size))
                    return FSharpValueOption<Program.ScreenPaneState>.NewValueSome(new Program.ScreenPaneState(parts[0] == "expanded", size));
                return FSharpValueOption<Program.ScreenPaneState>.ValueNone;
            }
        }

        /// <summary>The Gantt's columns, in order, as "id=width" lines (invariant numbers).</summary>
        public static class GanttColumns
        {
            public static string serialize(Shared.GanttColumn[] columns) =>
                string.Join("\n", columns.Select(c => c.id + "=" + c.width.ToString("R", CultureInfo.InvariantCulture)));

            /// <summary>ValueNone where a line is in no such form.</summary>
            public static FSharpValueOption<Shared.GanttColumn[]> deserialize(string text)
            {
                // Empty text means no columns, matching what serialize writes for an empty array;
                // splitting "" would give one empty line, which the '=' check would reject.
                var lines = text.Length == 0 ? Array.Empty<string>() : text.Split('\n');
                var columns = new Shared.GanttColumn[lines.Length];
                for (var i = 0; i < lines.Length; i++)
                {
                    // The last '=' splits the line, so "a=b=120" gives id "a=b" and width 120. A
                    // value of -1 (no '=') or 0 (empty id) is rejected.
                    var at = lines[i].LastIndexOf('=');
                    if (at <= 0 || !double.TryParse(lines[i].AsSpan(at + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out var width))
                        return FSharpValueOption<Shared.GanttColumn[]>.ValueNone;
                    columns[i] = new Shared.GanttColumn(lines[i].Substring(0, at), width);
                }
                return FSharpValueOption<Shared.GanttColumn[]>.NewValueSome(columns);
            }
        }
    }
}
