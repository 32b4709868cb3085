using System.Collections.Generic;
using System.Linq;
using Controls;
using Drarotro.Scheduling;

namespace Da.Report;

/// <summary>
/// The report's cumulative acceleration detail (the Acceleration section): for the view's period,
/// each activity's share of the acceleration chart's changes of the work left before the target.
/// </summary>
public static partial class ActivityHistograms
{
    /// <summary>
    /// The period's changes by activity (unified id, the activities changed): by progress, by the
    /// revisions, in working minutes (+ work added, - taken away), as the chart counts them
    /// (Core.collectAccelChanges); none unless the target is an activity.
    /// </summary>
    public sealed class CumAccelPeriodTotals
    {
        public CumAccelPeriodTotals(SortedDictionary<int, (long progress, long revision)> cumulativeByActivity) => CumulativeByActivity = cumulativeByActivity;

        public SortedDictionary<int, (long progress, long revision)> CumulativeByActivity { get; }
    }

    /// <summary>The detail's table and the totals of the period it shows.</summary>
    public sealed class CumAccelDetail
    {
        public CumAccelDetail(SuperGridBoxController table, CumAccelPeriodTotals cumAccelPeriodTotals) => (this.table, CumAccelPeriodTotals) = (table, cumAccelPeriodTotals);

        internal readonly SuperGridBoxController table;

        public CumAccelPeriodTotals CumAccelPeriodTotals { get; }
    }

    public sealed partial class ActivityHistogramsView
    {
        public CumAccelDetail CumAccerDetail { get; internal set; }
    }

    /// <summary>The detail of the view's period, in its table: a row an activity changed, then the period's total.</summary>
    internal static ActivityHistogramsView fillCumAccelDetail(ActivityHistogramsView view)
    {
        var network = view.partitioned.unified.schedule.network;
        var (progress, revision) = (new long[network.numActivities], new long[network.numActivities]);
        if (view.partitioned.simulated.simulationParameters.backwardPassTarget is Engine.BackwardPassTarget.Activity)
            Core.collectAccelChanges(view.partitioned, view.cache, view.currentPeriod, progress, revision);
        var byActivity = new SortedDictionary<int, (long, long)>(Enumerable.Range(0, network.numActivities).Where(a => progress[a] != 0 || revision[a] != 0)
            .ToDictionary(a => a, a => (progress[a], revision[a])));
        var table = view.CumAccerDetail.table;
        view.CumAccerDetail = new CumAccelDetail(table, new CumAccelPeriodTotals(byActivity));
        var rows = byActivity.Select(e => new[] { network.activityCodes.rawArrayUnsafe[e.Key], network.activityNames.rawArrayUnsafe[network.activityFirstNames.rawArrayUnsafe[e.Key]],
            hours(e.Value.Item1), hours(e.Value.Item2) }).Append(new[] { "Total", "", hours(byActivity.Values.Sum(v => v.Item1)), hours(byActivity.Values.Sum(v => v.Item2)) }).ToArray();
        fillGrid(table, new[] { ("Activity", 90), ("Name", 200), ("Progress (h)", 90), ("Revisions (h)", 90) }.Select((c, i) => new SuperGridBoxColumn(i, c.Item1, null, null, 0, c.Item2)), rows);
        return view;
    }

    static string hours(long minutes) => (minutes / 60d).ToString("0.##");
}
