using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Da.Shared
{
    /// <summary>The sections of the report screen.</summary>
    public enum ReportSection
    {
        Overview,
        Arrows,
        Simulation,
        Progress,
        Quickview,
        AccelExpl
    }

    /// <summary>What a project chart plots: each period's value or the running total.</summary>
    public enum CurCumChartSeriesMode
    {
        Current,
        Cumulative
    }

    /// <summary>What a project chart's x axis counts: data dates or period numbers.</summary>
    public enum CurCumChartXAxisMode
    {
        DataDate,
        PeriodNumber
    }

    /// <summary>
    /// What moved the target finish in a span: minutes pushed later and pulled earlier, and the net.
    /// </summary>
    [Serializable]
    public readonly struct PushPullSummary : IEquatable<PushPullSummary>, IStructuralEquatable
    {
        public PushPullSummary(int pushed, int pulled, int net)
        {
            this.pushed = pushed;
            this.pulled = pulled;
            this.net = net;
        }

        public int pushed { get; }
        public int pulled { get; }
        public int net { get; }

        public bool Equals(PushPullSummary obj) => pushed == obj.pushed && pulled == obj.pulled && net == obj.net;
        public bool Equals(object obj, IEqualityComparer comp) => obj is PushPullSummary s && Equals(s);
        public override bool Equals(object obj) => obj is PushPullSummary s && Equals(s);
        public int GetHashCode(IEqualityComparer comp) => HashCode.Combine(pushed, pulled, net);
        public override int GetHashCode() => HashCode.Combine(pushed, pulled, net);
    }

    /// <summary>The zoom of an activity timeline: the visible share of its width and height.</summary>
    [Serializable]
    public readonly struct ActivityTimelineTransform : IEquatable<ActivityTimelineTransform>, IStructuralEquatable
    {
        public ActivityTimelineTransform(double visibleStartFraction, double visibleFinishFraction, double visibleTopFraction, double visibleBottomFraction)
        {
            this.visibleStartFraction = visibleStartFraction;
            this.visibleFinishFraction = visibleFinishFraction;
            this.visibleTopFraction = visibleTopFraction;
            this.visibleBottomFraction = visibleBottomFraction;
        }

        public double visibleStartFraction { get; }
        public double visibleFinishFraction { get; }
        public double visibleTopFraction { get; }
        public double visibleBottomFraction { get; }

        public bool Equals(ActivityTimelineTransform obj) =>
            visibleStartFraction == obj.visibleStartFraction && visibleFinishFraction == obj.visibleFinishFraction
            && visibleTopFraction == obj.visibleTopFraction && visibleBottomFraction == obj.visibleBottomFraction;
        public bool Equals(object obj, IEqualityComparer comp) => obj is ActivityTimelineTransform t && Equals(t);
        public override bool Equals(object obj) => obj is ActivityTimelineTransform t && Equals(t);
        public int GetHashCode(IEqualityComparer comp) => GetHashCode();
        public override int GetHashCode() => HashCode.Combine(visibleStartFraction, visibleFinishFraction, visibleTopFraction, visibleBottomFraction);
    }

    /// <summary>A span of a timescale, with the whole days it covers where it is drawn by day.</summary>
    [Serializable]
    public readonly struct TimescaleRange : IEquatable<TimescaleRange>, IStructuralEquatable
    {
        public TimescaleRange(DateTime start, DateTime finish, (DateTime, DateTime)? daily)
        {
            this.start = start;
            this.finish = finish;
            this.daily = daily;
        }

        public DateTime start { get; }
        public DateTime finish { get; }
        public (DateTime, DateTime)? daily { get; }

        public bool Equals(TimescaleRange obj) => start == obj.start && finish == obj.finish && daily == obj.daily;
        public bool Equals(object obj, IEqualityComparer comp) => obj is TimescaleRange r && Equals(r);
        public override bool Equals(object obj) => obj is TimescaleRange r && Equals(r);
        public int GetHashCode(IEqualityComparer comp) => GetHashCode();
        public override int GetHashCode() => HashCode.Combine(start, finish, daily);
    }

    /// <summary>What a report timeline's tooltip shows: an activity and the instant under the pointer.</summary>
    [Serializable]
    public sealed class ActivityTimelineToolTipData
    {
        public ActivityTimelineToolTipData(int actId, DateTime instant)
        {
            this.actId = actId;
            this.instant = instant;
        }

        public int actId { get; }
        public DateTime instant { get; }
    }

    /// <summary>A report timeline's request for a tooltip: the row and the instant under the pointer.</summary>
    public readonly struct ActivityTimelineToolTipRequest
    {
        public ActivityTimelineToolTipRequest(int row, DateTime instant)
        {
            this.row = row;
            this.instant = instant;
        }

        public int row { get; }
        public DateTime instant { get; }
    }

    /// <summary>
    /// An activity's bar on a report timeline: its dates at the period start and at the half step.
    /// </summary>
    [Serializable]
    public readonly struct ActivityTimelineData : IEquatable<ActivityTimelineData>, IStructuralEquatable
    {
        public ActivityTimelineData(DateTime startBefore, DateTime finishBefore, DateTime startAfter, DateTime finishAfter)
        {
            this.startBefore = startBefore;
            this.finishBefore = finishBefore;
            this.startAfter = startAfter;
            this.finishAfter = finishAfter;
        }

        public DateTime startBefore { get; }
        public DateTime finishBefore { get; }
        public DateTime startAfter { get; }
        public DateTime finishAfter { get; }

        public bool Equals(ActivityTimelineData obj) =>
            startBefore == obj.startBefore && finishBefore == obj.finishBefore && startAfter == obj.startAfter && finishAfter == obj.finishAfter;
        public bool Equals(object obj, IEqualityComparer comp) => obj is ActivityTimelineData d && Equals(d);
        public override bool Equals(object obj) => obj is ActivityTimelineData d && Equals(d);
        public int GetHashCode(IEqualityComparer comp) => GetHashCode();
        public override int GetHashCode() => HashCode.Combine(startBefore, finishBefore, startAfter, finishAfter);
    }
}

namespace Da.Shared
{
    /// <summary>An entry of the report screen's table of contents: the section index it opens and its label.</summary>
    [Serializable]
    public sealed class TocItem<TId, TLabel>
    {
        public TocItem(TId id, TLabel label)
        {
            this.id = id;
            this.label = label;
        }

        public TId id { get; }
        public TLabel label { get; }
    }

    /// <summary>How the report's timelines shade their lanes; the report screen hands the Gantt's profiles on.</summary>
    [Serializable]
    public sealed class LaneShadingProfile
    {
    }
}
