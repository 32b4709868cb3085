using System;

namespace Da.Report;

/// <summary>The report screen's activity histograms.</summary>
public static partial class ActivityHistograms
{
    /// <summary>The histograms view: the period it shows.</summary>
    [Serializable]
    public sealed partial class ActivityHistogramsView
    {
        public ActivityHistogramsView(int currentPeriod) => this.currentPeriod = currentPeriod;

        public int currentPeriod { get; }
    }

    /// <summary>The view on another period.</summary>
    public static ActivityHistogramsView setPeriod(ActivityHistogramsView view, int periodId) =>
        view.currentPeriod == periodId ? view : new ActivityHistogramsView(periodId, view.activeTimeSeries);
}
