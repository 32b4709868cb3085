using System;
using System.Linq;
using Da.Shared;
using UtilFs.Collections;
using UtilFsCandidates;
using Array = System.Array;

namespace Da.Arrows;

public static partial class Core
{
    static Arrow reportArrow(ProgressArrowType type, ProgressArrowFlags flags, ScheduleProgressArrow placed) =>
        new Arrow(getArrowCategory(type).Equals(ProgressArrowCategory.Start) ? ArrowAlignment.Start : ArrowAlignment.Finish, placed.x1, placed.x2,
            (flags & ProgressArrowFlags.IsContingentOnStartMode) != 0 ? ArrowContingency.OnStart
            : (flags & ProgressArrowFlags.IsContingentOnRemStartMode) != 0 ? ArrowContingency.OnRemainingStart : ArrowContingency.None,
            (flags & ProgressArrowFlags.IsIrregularActual) != 0);

    /// <summary>
    /// A period's report from its analysis. Each driving path gives a Path row (pathRowDetail: the
    /// path, the target finish its arrows drive, its number of activity rows and of impactful and
    /// near impactful arrows) and then a row for each of its activities in logic order
    /// (activityRowDetail: the activity, the row it last stood on, the rows and relationships
    /// before and after it on the path, its arrows, and whether it stands on this path only, at
    /// an end or inside a run of such activities). ganttRowDirectory lists the rows,
    /// lastActivityGanttRows the last row of each virtual activity (-1 where none), arrows each
    /// row's arrows as the schedule with the period's arrows places them (the activity's, and
    /// those of the relationship into it on the path), by alignment and length. stats counts the
    /// paths, arrows and activities (those with arrows: their most impactful one) by impact. The
    /// row buffers are rented from pool.
    /// </summary>
    public static BasicAnalysisPeriodReport compilePeriodReport<a>(IBasicAnalysisPool pool, Types.UnifiedSchedule<a> unifiedSchedule, int periodId, BasicAnalysis analysis)
    {
        var comparer = StartupCode.Arrows.Core.arrowComparer;
        var paths = analysis.pathsForBackPaths;
        var progressArrows = analysis.progressArrows;
        var placedActArrows = analysis.scheduledActualVsRem.actArrows.rawArrayUnsafe;
        var placedRelArrows = analysis.scheduledActualVsRem.relArrows.rawArrayUnsafe;
        ArrowImpactfulness impactOf(ArrowId id) => (id.IsRelArrow ? analysis.relArrowImpacts : analysis.actArrowImpacts).rawArrayUnsafe[id.Item].impactfulness;

        var numActRows = paths.Sum(p => p.activities.Length);
        var numRows = paths.Length + numActRows;
        var numArrows = paths.Sum(p => p.arrows.Length);
        var numActs = unifiedSchedule.virtualNetwork.numActivities;
        var directory = ((IArrayPool<GanttRowDirectoryInfo>)pool).Rent(Math.Max(1, numRows));
        var pathRows = ((IArrayPool<PathInfo>)pool).Rent(Math.Max(1, paths.Length));
        var actRows = ((IArrayPool<ActivityRowDetailInfo>)pool).Rent(Math.Max(1, numActRows));
        var arrows = ((IArrayPool<Arrow>)pool).Rent(Math.Max(1, numArrows));
        var lastRows = ((IArrayPool<int>)pool).Rent(Math.Max(1, numActs));
        Array.Fill(lastRows, -1, 0, numActs);
        var pathsOfAct = new int[numActs];
        foreach (var path in paths)
        {
            foreach (var act in path.activities.Span)
                pathsOfAct[act]++;
        }

        int row = 0, actRow = 0, arrowIdx = 0;
        for (var p = 0; p < paths.Length; p++)
        {
            var path = paths[p];
            var (acts, rels) = (path.activities.ToArray(), path.relationships.ToArray());
            var impactful = 0;
            var nearImpactful = 0;
            foreach (var id in path.arrows.Span)
            {
                impactful += impactOf(id).IsImpactful ? 1 : 0;
                nearImpactful += impactOf(id).IsNearImpactful ? 1 : 0;
            }
            pathRows[p] = new PathInfo(path.idx, path.drivenTargetFinish, acts.Length, impactful, nearImpactful);
            directory[row++] = new GanttRowDirectoryInfo(GanttRowType.Path, p, p);
            bool unique(int i) => i >= 0 && i < acts.Length && pathsOfAct[acts[i]] == 1;
            for (var i = 0; i < acts.Length; i++)
            {
                var first = arrowIdx;
                if (i > 0 && progressArrows.lookup.RelationshipLookup.TryGetValue(rels[i - 1], out var relRun))
                {
                    for (var k = relRun.startIdx; k < relRun.startIdx + relRun.count; k++)
                        arrows[arrowIdx++] = reportArrow(progressArrows.relationshipArrows.rawArrayUnsafe[k].arrowType, progressArrows.relationshipArrows.rawArrayUnsafe[k].Flags, placedRelArrows[k]);
                }
                if (progressArrows.lookup.ActivityLookup.TryGetValue(acts[i], out var actRun))
                {
                    for (var k = actRun.startIdx; k < actRun.startIdx + actRun.count; k++)
                        arrows[arrowIdx++] = reportArrow(progressArrows.activityArrows.rawArrayUnsafe[k].arrowType, progressArrows.activityArrows.rawArrayUnsafe[k].Flags, placedActArrows[k]);
                }
                Array.Sort(arrows, first, arrowIdx - first, comparer);
                var uniqueness = !unique(i) ? UniquenessToPath.NotUnique
                    : unique(i - 1) && unique(i + 1) ? UniquenessToPath.InteriorOfUniqueSegment
                    : UniquenessToPath.NewBoundaryOfUniqueSegment(!unique(i - 1), !unique(i + 1));
                actRows[actRow] = new ActivityRowDetailInfo(acts[i], lastRows[acts[i]], i > 0 ? row - 1 : -1, i > 0 ? rels[i - 1] : -1,
                    i < acts.Length - 1 ? row + 1 : -1, i < acts.Length - 1 ? rels[i] : -1, first, arrowIdx - first, uniqueness);
                lastRows[acts[i]] = row;
                directory[row++] = new GanttRowDirectoryInfo(GanttRowType.Activity, p, actRow++);
            }
        }

        var arrowImpacts = analysis.actArrowImpacts.rawArrayUnsafe.Concat(analysis.relArrowImpacts.rawArrayUnsafe).Select(i => i.impactfulness).ToArray();
        var actImpacts = progressArrows.lookup.ActivityLookup.Values
            .Select(run => Enumerable.Range(run.startIdx, run.count).Select(k => analysis.actArrowImpacts.rawArrayUnsafe[k].impactfulness.Tag).Min()).ToArray();
        var pathImpacts = pathRows.Take(paths.Length).ToArray();
        var stats = new ArrowsAnalysisPeriodReportStats(pathImpacts.Count(r => r.numImpactfulArrows > 0), pathImpacts.Count(r => r.numImpactfulArrows == 0 && r.numNearImpactfulArrows > 0),
            arrowImpacts.Count(i => i.IsImpactful), arrowImpacts.Count(i => i.IsNearImpactful), arrowImpacts.Count(i => i.IsNonImpactful),
            actImpacts.Count(t => t == ArrowImpactfulness.Impactful.Tag), actImpacts.Count(t => t == ArrowImpactfulness.NearImpactful.Tag), actImpacts.Count(t => t == ArrowImpactfulness.NonImpactful.Tag));

        return new BasicAnalysisPeriodReport
        {
            analysisValue = analysis,
            statsValue = stats,
            periodIdValue = periodId,
            primaryGanttRowsBuf = lastRows,
            lastActivityGanttRowsValue = new TypedIndexReadOnlyMemory<int>(lastRows.AsMemory(0, numActs)),
            ganttRowDirectoryBuf = directory,
            ganttRowDirectoryValue = new TypedIndexReadOnlyMemory<GanttRowDirectoryInfo>(directory.AsMemory(0, numRows)),
            pathRowDetailBuf = pathRows,
            pathRowDetailValue = pathRows.AsMemory(0, paths.Length),
            activityRowDetailBuf = actRows,
            activityRowDetailValue = actRows.AsMemory(0, numActRows),
            arrowsBuf = arrows,
            arrowsValue = arrows.AsMemory(0, numArrows),
        };
    }
}
