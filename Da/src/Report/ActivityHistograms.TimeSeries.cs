/*
 * Holds the view's series list, created empty on first use when none was given, and changes it in
 * place; each change refills the table through fillTable, so the table's columns follow the list's
 * order.
 */
using System.Collections.Generic;
using Da.Shared;

namespace Da.Report;

/// <summary>The series the histograms show, in the order shown, changed in place by the user (the table filled anew).</summary>
public static partial class ActivityHistograms
{
    public sealed partial class ActivityHistogramsView
    {
        List<ActivityTimeSeries> series;

        public ActivityHistogramsView(int currentPeriod, List<ActivityTimeSeries> series) : this(currentPeriod) => this.series = series;

        public List<ActivityTimeSeries> activeTimeSeries => series ??= new List<ActivityTimeSeries>();
    }

    public static void reorderTimeSeries(ActivityHistogramsView view, ActivityTimeSeriesReorderedEventArgs args)
    {
        var moved = view.activeTimeSeries[args.OldIndex];
        // Removing first means NewIndex counts positions in the shortened list; for example,
        // moving index 0 to 2 in [a, b, c] gives [b, c, a].
        view.activeTimeSeries.RemoveAt(args.OldIndex);
        view.activeTimeSeries.Insert(args.NewIndex, moved);
        fillTable(view);
    }

    public static void addTimeSeries(ActivityHistogramsView view, ActivityTimeSeries timeSeries)
    {
        // A series already shown is not added twice, but the table is still refilled.
        if (!view.activeTimeSeries.Contains(timeSeries)) view.activeTimeSeries.Add(timeSeries);
        fillTable(view);
    }

    public static void removeTimeSeries(ActivityHistogramsView view, ActivityTimeSeries timeSeries)
    {
        view.activeTimeSeries.Remove(timeSeries);
        fillTable(view);
    }
}
