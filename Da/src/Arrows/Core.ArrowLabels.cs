using System;
using Microsoft.FSharp.Core;

namespace Da.Arrows;

public static partial class Core
{
    /// <summary>
    /// The row of newReport that shows what row shows in oldReport: a path's row the row of the
    /// path with the same index, an activity's row the activity's row on the same path, else its
    /// first row on any path; none where newReport has no such row.
    /// </summary>
    public static FSharpValueOption<int> findCorrespondingRow(int row, BasicAnalysisPeriodReport oldReport, BasicAnalysisPeriodReport newReport)
    {
        var old = oldReport.ganttRowDirectory.rawMemoryUnsafe.Span[row];
        int actOf(BasicAnalysisPeriodReport report, GanttRowDirectoryInfo info) =>
            info.rowType.IsActivity ? report.activityRowDetail.Span[info.rowDetailIdx].actId : -1;
        var act = actOf(oldReport, old);
        var rows = newReport.ganttRowDirectory.rawMemoryUnsafe.Span;
        var fallback = FSharpValueOption<int>.ValueNone;
        for (var r = 0; r < rows.Length; r++)
        {
            if (rows[r].rowType.IsActivity != old.rowType.IsActivity || actOf(newReport, rows[r]) != act) continue;
            if (rows[r].pathIdx == old.pathIdx) return FSharpValueOption<int>.NewValueSome(r);
            if (fallback.IsNone && act >= 0) fallback = FSharpValueOption<int>.NewValueSome(r);
        }
        return fallback;
    }

    /// <summary>The label of a virtual activity: its code, or what it stands for (a lag, a constraint, an external start, a resume).</summary>
    internal static string virtualActivityLabel<a>(Types.UnifiedSchedule<a> unifiedSchedule, int actId)
    {
        var network = unifiedSchedule.network;
        var word = unifiedSchedule.virtualNetwork.activityDescriptions.rawArrayUnsafe[actId]._word;
        var code = (word >> 24) == 1 ? null : network.activityCodes.rawArrayUnsafe[word & 16777215];
        switch (word >> 24)
        {
            case 0: return code;
            case 1:
                var rel = network.unifiedRels.rawArrayUnsafe[word & 16777215];
                return $"Lag: {network.activityCodes.rawArrayUnsafe[rel.predActId]} ⮞ {Helpers.printRelTypeAbbrev(rel.relType)} ⮞ {network.activityCodes.rawArrayUnsafe[rel.succActId]}";
            case 2: return "Constraint: " + code;
            case 3: return "Ext: " + code;
            case 4: return "Resume: " + code;
            default: throw new Exception("impossible");
        }
    }

    /// <summary>
    /// An arrow in a few words: the activity (or the relationship's two ends) and the arrow's
    /// type, as the list of a scenario's excluded arrows shows it.
    /// </summary>
    public static string getArrowShortDescription<a>(ProgressArrows arrows, Types.UnifiedSchedule<a> unifiedSchedule, ArrowId arrowId)
    {
        if (arrowId.IsActArrow)
        {
            var arrow = arrows.activityArrows.rawArrayUnsafe[arrowId.Item];
            return $"{virtualActivityLabel(unifiedSchedule, arrow.actId)} {arrow.arrowType}";
        }
        var relArrow = arrows.relationshipArrows.rawArrayUnsafe[arrowId.Item];
        var rel = unifiedSchedule.virtualNetwork.predRels.rawArrayUnsafe[relArrow.relId];
        return $"{virtualActivityLabel(unifiedSchedule, rel.predActId)} ⮞ {virtualActivityLabel(unifiedSchedule, rel.succActId)} {relArrow.arrowType}";
    }

    public sealed partial class Lookahead
    {
        /// <summary>The span as the look-ahead selector lists it.</summary>
        public string ToDisplayString => new[] { "2 weeks", "1 month", "2 months", "3 months", "6 months", "1 year", "2 years", "5 years" }[_tag];
    }
}
