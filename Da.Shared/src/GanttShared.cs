using System;
using System.Collections;

namespace Da.Shared
{
    /// <summary>
    /// What the Gantt's activities are ordered by (within each WBS node when grouped): activity
    /// id (tag 0), logic order (1), remaining early start (2) or remaining early finish (3).
    /// </summary>
    [Serializable]
    public sealed class ActivitySortField
    {
        public static class Tags
        {
            public const int ActivityId = 0;
            public const int TopoOrdinal = 1;
            public const int RemainingEarlyStart = 2;
            public const int RemainingEarlyFinish = 3;
        }

        ActivitySortField(int tag) => Tag = tag;

        public int Tag { get; }

        public static ActivitySortField ActivityId { get; } = new(0);
        public static ActivitySortField TopoOrdinal { get; } = new(1);
        public static ActivitySortField RemainingEarlyStart { get; } = new(2);
        public static ActivitySortField RemainingEarlyFinish { get; } = new(3);

        /// <summary>The field's name, as the Gantt's sort field choices show it.</summary>
        public override string ToString() => Tag switch { Tags.ActivityId => "Activity ID", Tags.TopoOrdinal => "Logic order", Tags.RemainingEarlyStart => "Remaining early start", _ => "Remaining early finish" };

        public bool Equals(ActivitySortField obj, IEqualityComparer comp) => obj is not null && Tag == obj.Tag;

        public int GetHashCode(IEqualityComparer comp) => Tag;
    }

    /// <summary>The selected activity's pane: its details, its predecessors or its successors.</summary>
    public enum SelectedActivityDetailsSubView
    {
        Details,
        Predecessors,
        Successors
    }

    /// <summary>
    /// The rows the Gantt chart shows; the chart's renderer reads their bars through it.
    /// </summary>
    public interface IGanttDataRepository
    {
        /// <summary>The text of a row: an activity's code and name, or a WBS node's code and name.</summary>
        string GetRowLabel(int rowId);
    }

    /// <summary>The schedule at the Gantt's instant: its dates and its activities by status.</summary>
    [Serializable]
    public sealed class ScheduleInfoValues
    {
        public ScheduleInfoValues(DateTime dataDate, DateTime projectFinish, int numActivities, int numNotStarted, int numInProgress, int numComplete, int numCritical)
        {
            this.dataDate = dataDate;
            this.projectFinish = projectFinish;
            this.numActivities = numActivities;
            this.numNotStarted = numNotStarted;
            this.numInProgress = numInProgress;
            this.numComplete = numComplete;
            this.numCritical = numCritical;
        }

        public DateTime dataDate { get; }
        public DateTime projectFinish { get; }
        public int numActivities { get; }
        public int numNotStarted { get; }
        public int numInProgress { get; }
        public int numComplete { get; }
        public int numCritical { get; }
    }

    /// <summary>The schedule's moves since its period's start: the finish (hours) and the activities finished since.</summary>
    [Serializable]
    public sealed class ScheduleInfoTrends
    {
        public ScheduleInfoTrends(double projectFinishShiftHours, int numCompletedSincePeriodStart)
        {
            this.projectFinishShiftHours = projectFinishShiftHours;
            this.numCompletedSincePeriodStart = numCompletedSincePeriodStart;
        }

        public double projectFinishShiftHours { get; }
        public int numCompletedSincePeriodStart { get; }
    }

    /// <summary>
    /// The selected activity at the Gantt's instant. Dates it has none of are null; durations and
    /// float are in hours.
    /// </summary>
    [Serializable]
    public sealed class SelectedActivityInfoValues
    {
        public SelectedActivityInfoValues(string code, string name, string wbs, string calendar, string status, double remainingDurationHours,
            DateTime? actualStart, DateTime? actualFinish, DateTime earlyStart, DateTime earlyFinish, DateTime lateStart, DateTime lateFinish, double totalFloatHours)
        {
            this.code = code;
            this.name = name;
            this.wbs = wbs;
            this.calendar = calendar;
            this.status = status;
            this.remainingDurationHours = remainingDurationHours;
            this.actualStart = actualStart;
            this.actualFinish = actualFinish;
            this.earlyStart = earlyStart;
            this.earlyFinish = earlyFinish;
            this.lateStart = lateStart;
            this.lateFinish = lateFinish;
            this.totalFloatHours = totalFloatHours;
        }

        public string code { get; }
        public string name { get; }
        public string wbs { get; }
        public string calendar { get; }
        public string status { get; }
        public double remainingDurationHours { get; }
        public DateTime? actualStart { get; }
        public DateTime? actualFinish { get; }
        public DateTime earlyStart { get; }
        public DateTime earlyFinish { get; }
        public DateTime lateStart { get; }
        public DateTime lateFinish { get; }
        public double totalFloatHours { get; }
    }

    /// <summary>The selected activity's moves since its period's start, in hours.</summary>
    [Serializable]
    public sealed class SelectedActivityInfoTrends
    {
        public SelectedActivityInfoTrends(double earlyFinishShiftHours, double remainingDurationChangeHours, double totalFloatChangeHours)
        {
            this.earlyFinishShiftHours = earlyFinishShiftHours;
            this.remainingDurationChangeHours = remainingDurationChangeHours;
            this.totalFloatChangeHours = totalFloatChangeHours;
        }

        public double earlyFinishShiftHours { get; }
        public double remainingDurationChangeHours { get; }
        public double totalFloatChangeHours { get; }
    }

    /// <summary>The selected WBS node at the Gantt's instant: its activities and the span of their early dates.</summary>
    [Serializable]
    public sealed class SelectedWbsNodeInfoValues
    {
        public SelectedWbsNodeInfoValues(string code, string name, int numActivities, int numComplete, int numCritical, DateTime? earlyStart, DateTime? earlyFinish)
        {
            this.code = code;
            this.name = name;
            this.numActivities = numActivities;
            this.numComplete = numComplete;
            this.numCritical = numCritical;
            this.earlyStart = earlyStart;
            this.earlyFinish = earlyFinish;
        }

        public string code { get; }
        public string name { get; }
        public int numActivities { get; }
        public int numComplete { get; }
        public int numCritical { get; }
        public DateTime? earlyStart { get; }
        public DateTime? earlyFinish { get; }
    }
}
