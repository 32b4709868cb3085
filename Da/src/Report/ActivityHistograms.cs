using System;
using System.Collections.Generic;
using System.Linq;
using Controls;
using Da.Shared;
using Microsoft.FSharp.Core;

namespace Da.Report;

/// <summary>The report screen's activity histograms.</summary>
public static partial class ActivityHistograms
{
    /// <summary>The histograms view: the period it shows, and the table it fills from the dataset.</summary>
    [Serializable]
    public sealed partial class ActivityHistogramsView
    {
        public ActivityHistogramsView(int currentPeriod) => this.currentPeriod = currentPeriod;

        public int currentPeriod { get; }

        internal Da.Views.ActivityHistogramsTableController table;
        internal Arrows.Core.PartitionedDataset partitioned;
        internal ScheduleCaching.ScheduleInputsOutputsCache cache;
    }

    /// <summary>The histograms of the dataset's first period, of these series, in the table; its cumulative acceleration detail in the other.</summary>
    public static ActivityHistogramsView createView(Da.Views.ActivityHistogramsTableController table, SuperGridBoxController cumAccelTable, List<ActivityTimeSeries> series,
        Arrows.Core.PartitionedDataset partitioned, ScheduleCaching.ScheduleInputsOutputsCache cache) =>
        fillTable(fillCumAccelDetail(new ActivityHistogramsView(0, series) { table = table, partitioned = partitioned, cache = cache, CumAccerDetail = new CumAccelDetail(cumAccelTable, null) }));

    /// <summary>The view on another period, its tables filled anew.</summary>
    public static ActivityHistogramsView setPeriod(ActivityHistogramsView view, int periodId) =>
        view.currentPeriod == periodId ? view
            : fillTable(fillCumAccelDetail(new ActivityHistogramsView(periodId, view.activeTimeSeries) { table = view.table, partitioned = view.partitioned, cache = view.cache,
                CumAccerDetail = view.CumAccerDetail }));

    /// <summary>
    /// The table: a row a day of the period, a column a series, counting the series' dates in the
    /// period that day: the actual starts and finishes the next update reports, the early starts
    /// and finishes of the schedule at the period's start of the activities not started or not
    /// finished then.
    /// </summary>
    internal static ActivityHistogramsView fillTable(ActivityHistogramsView view)
    {
        var sim = view.partitioned.simulated.simulations.rawArrayUnsafe[view.currentPeriod];
        var (pre, post) = (sim.diff.pre, sim.diff.post);
        var baseDate = view.partitioned.unified.schedule.baseDate;
        var first = baseDate.AddMinutes(pre.dataDate).Date;
        var numDays = (baseDate.AddMinutes(post.dataDate - 1).Date - first).Days + 1;
        using var io = view.cache.getInputsAndOutputs(view.partitioned.customized, new Simulation.SimulationPtr(sim, FSharpValueOption<int>.ValueNone, pre.dataDate));
        var acts = io.inputs.activities.rawArrayUnsafe;
        IEnumerable<int> dates(ActivityTimeSeries series) => series switch
        {
            ActivityTimeSeries.ActualStarts => Enumerable.Range(0, acts.Length).Where(a => post.activityExists.rawArrayUnsafe[a]).Select(a => post.activityActualStart.rawArrayUnsafe[a]),
            ActivityTimeSeries.ActualFinishes => Enumerable.Range(0, acts.Length).Where(a => post.activityExists.rawArrayUnsafe[a]).Select(a => post.activityActualFinish.rawArrayUnsafe[a]),
            ActivityTimeSeries.PlannedStarts => Enumerable.Range(0, acts.Length).Where(a => acts[a].exists_activityConstraint < 0 && acts[a].actualStartR == int.MaxValue)
                .Select(a => io.outputs.forwardPass.actRemEarlyStarts.rawArrayUnsafe[a]),
            _ => Enumerable.Range(0, acts.Length).Where(a => acts[a].exists_activityConstraint < 0 && !acts[a].isCompleted).Select(a => io.outputs.forwardPass.actRemEarlyFinishes.rawArrayUnsafe[a]),
        };
        var counts = view.activeTimeSeries.Select(series =>
        {
            var perDay = new int[numDays];
            foreach (var d in dates(series).Where(d => pre.dataDate <= d && d < post.dataDate)) perDay[(baseDate.AddMinutes(d).Date - first).Days]++;
            return perDay;
        }).ToArray();
        var rows = Enumerable.Range(0, numDays).Select(day => counts.Select(perDay => perDay[day].ToString()).Prepend(first.AddDays(day).ToString("ddd d-MMM-yy")).ToArray()).ToArray();
        fillGrid(view.table, view.activeTimeSeries.Select((series, i) => new SuperGridBoxColumn(i + 1, series.ToString(), null, null, 1, 90)).Prepend(new SuperGridBoxColumn(0, "Day", null, null, 0, 110)), rows);
        return view;
    }

    /// <summary>A grid filled anew: its columns, then a row (by index) for each of the rows' texts.</summary>
    static void fillGrid(SuperGridBoxController table, IEnumerable<SuperGridBoxColumn> columns, string[][] rows)
    {
        table.ClearColumns();
        table.Rows.Clear();
        table.DataSource = new TextTableDataSource(rows);
        table.AddColumns(columns);
        table.Rows.AddRange(rows.Select((_, row) => new SuperListBoxItem(row, "", null, 0, true, false, false, false, false)));
    }

    /// <summary>A grid's cells, by row and column: the day and each series' count, an activity's changes.</summary>
    internal sealed class TextTableDataSource : ISuperGridBoxDataSource
    {
        internal readonly string[][] rows;

        internal TextTableDataSource(string[][] rows) => this.rows = rows;

        public IEnumerable<SuperGridBoxCell> GetGridCells(IReadOnlyList<int> rowIds, IReadOnlyList<int> colIds) =>
            rowIds.SelectMany(row => colIds.Where(col => col < rows[row].Length).Select(col => new SuperGridBoxCell(row, col, rows[row][col])));
    }
}
