/*
 * Builds the customization step of the delay analysis from a structure-analyzed dataset. The
 * virtual activities of each structure are sorted, and each unified snapshot gets a virtual
 * network snapshot. Consecutive snapshots are then paired into one customized diff per period. A
 * second pass adds each period's unfinished activities, advancing progress per period between
 * reports of 0 and 100 percent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using UtilFs.Collections;

namespace Da;

public static partial class DelayCalculation
{
    /// <summary>
    /// The customization step: the snapshots the analysis runs on, the virtual network of each
    /// and one customized diff per period (from snapshot i to i + 1). No customization is chosen
    /// yet, so the snapshots are the unified ones and each diff carries the diffed events.
    /// </summary>
    public static ScheduleCaching.CustomizedDataset customizeDataset(CancellationToken token, FSharpFunc<int, Unit> reportPercent, ScheduleCaching.StructureAnalyzedDataset dataset)
    {
        // The elapsed time goes into the returned dataset, so the stopwatch starts before any
        // work.
        var stopwatch = Stopwatch.StartNew();
        reportPercent.Invoke(0);
        var unified = dataset.unified;
        var snapshots = unified.snapshots;
        var virtualNetwork = unified.schedule.virtualNetwork;
        var sortVirtualActivities = new SortVirtualActivities(virtualNetwork, unified.schedule.network.unifiedRels);
        var virtualActivityTopoOrders = new TypedIndexArray<int[]>(ArrayModule.Map(sortVirtualActivities, dataset.structures.rawArrayUnsafe));
        var virtualNetworkSnapshots = new TypedIndexArray<Types.VirtualNetworkSnapshot>(
            ArrayModule.Map(new BuildVirtualNetworkSnapshot(dataset, virtualNetwork, virtualActivityTopoOrders), snapshots.rawArrayUnsafe));

        var diffed = dataset.diffed.diffs.rawArrayUnsafe;
        var diffs = new Customization.CustomizedDiff[diffed.Length];
        for (var i = 0; i < diffed.Length; i++)
        {
            // Diff i spans snapshots i and i + 1, so there must be at least one more snapshot than
            // diffs; four snapshots give three diffs.
            diffs[i] = customizedDiff(dataset, i, snapshots.rawArrayUnsafe[i], snapshots.rawArrayUnsafe[i + 1], diffed[i]);
        }
        var fractionCompleteByPeriod = new Dictionary<int, double>();
        // Every period is seeded in the fraction table before the pass below, which reports
        // progress through it.
        ArrayModule.IterateIndexed(new InitPeriodFraction(fractionCompleteByPeriod), diffs);
        var withUnfinishedActivities = new WithUnfinishedActivities(dataset);
        for (var i = 0; i < diffs.Length; i++)
        {
            // Cancellation is checked once per period, so a cancel takes effect between periods
            // and throws away the partly replaced diffs.
            token.ThrowIfCancellationRequested();
            diffs[i] = withUnfinishedActivities.Invoke(diffs[i]);
            // Each period weighs 1.0 / diffs.Length of the progress, 0.25 with four periods, and
            // 1.0 marks period i as done.
            periodProgressReporter(reportPercent, fractionCompleteByPeriod, 1.0 / diffs.Length, i).Invoke(1.0);
        }
        reportPercent.Invoke(100);
        return new ScheduleCaching.CustomizedDataset(dataset, dataset.diffed, unified, snapshots, dataset.structuresByProject,
            virtualNetworkSnapshots, new TypedIndexArray<Customization.CustomizedDiff>(diffs), stopwatch.Elapsed);
    }

    /// <summary>
    /// The period from pre to post with the diff's progress events; its unfinished activities
    /// are filled in by WithUnfinishedActivities. The effective remaining durations are post's
    /// for activities unfinished there, else 0.
    /// </summary>
    static Customization.CustomizedDiff customizedDiff(ScheduleCaching.StructureAnalyzedDataset dataset, int periodId, Types.ScheduleSnapshot pre, Types.ScheduleSnapshot post, DiffedSnapshots diff)
    {
        var numActivities = pre.activityExists.rawArrayUnsafe.Length;
        var effective = new int[numActivities];
        var zeroRemaining = new HashSet<int>();
        for (var a = 0; a < numActivities; a++)
        {
            // An actual finish of int.MaxValue means not finished, so only activities that exist
            // unfinished in post take post's remaining duration; every other entry keeps the
            // array's default 0.
            if (post.activityExists.rawArrayUnsafe[a] && post.activityActualFinish.rawArrayUnsafe[a] == int.MaxValue)
            {
                effective[a] = post.activityRemainingDuration.rawArrayUnsafe[a];
            }
            // Notes activities that were still unfinished in pre but already had no remaining
            // duration.
            if (pre.activityExists.rawArrayUnsafe[a] && pre.activityActualFinish.rawArrayUnsafe[a] == int.MaxValue && pre.activityRemainingDuration.rawArrayUnsafe[a] == 0)
            {
                zeroRemaining.Add(a);
            }
        }
        var addedRelationshipActivities = new HashSet<int>();
        foreach (var rel in dataset.unified.schedule.network.unifiedRels.rawArrayUnsafe)
        {
            // A relationship counts as added when it exists in post but not in pre; both its
            // activities are recorded, and the set drops duplicates.
            if (post.relationshipExists.rawArrayUnsafe[rel.id] && !pre.relationshipExists.rawArrayUnsafe[rel.id])
            {
                addedRelationshipActivities.Add(rel.predActId);
                addedRelationshipActivities.Add(rel.succActId);
            }
        }
        // The structures come from pre's project id, and an empty array is passed after the
        // prospective ends.
        return new Customization.CustomizedDiff(periodId, pre, post, dataset.structuresByProject.rawArrayUnsafe[pre.projectId],
            diff.startedActivities, diff.finishedActivities, diff.irregularActivityStarts, diff.irregularActivityEnds,
            diff.irregularActivityProspectiveStarts, diff.irregularActivityProspectiveEnds, System.Array.Empty<int>(),
            new Customization.CustomizedDurations(new TypedIndexArray<int>(effective)), zeroRemaining, addedRelationshipActivities);
    }
}
