using System;

namespace Da.Shared
{
    /// <summary>The main window's screens: the report (tag 0), the arrows analysis (1), the network (2), the Gantt (3).</summary>
    [Serializable]
    public sealed class Screen
    {
        Screen(int tag) => Tag = tag;

        public int Tag { get; }

        public static Screen Report { get; } = new(0);
        public static Screen ArrowsAnalysis { get; } = new(1);
        public static Screen Network { get; } = new(2);
        public static Screen Gantt { get; } = new(3);

        public bool IsReport => Tag == 0;
        public bool IsArrowsAnalysis => Tag == 1;
        public bool IsNetwork => Tag == 2;
        public bool IsGantt => Tag == 3;
    }

    /// <summary>A view's request to select an activity (none when ActId is null).</summary>
    public sealed class SelectActivityArgs
    {
        public SelectActivityArgs(int? actId) => ActId = actId;

        public int? ActId { get; }

        public bool FocusOnActivity { get; set; }
    }

    /// <summary>A view's request to find an activity (none when ActId is null).</summary>
    public sealed class FindActivityArgs
    {
        public FindActivityArgs(int? actId) => ActId = actId;

        public int? ActId { get; }

        public bool FocusOnActivity { get; set; }
    }

    /// <summary>How a network node was clicked: select (0), select keeping the view (1), find (2), make it the target (3).</summary>
    [Serializable]
    public sealed class NodeClickType
    {
        NodeClickType(int tag) => Tag = tag;

        public int Tag { get; }

        public static NodeClickType Select { get; } = new(0);
        public static NodeClickType SelectKeepView { get; } = new(1);
        public static NodeClickType Find { get; } = new(2);
        public static NodeClickType SetTarget { get; } = new(3);
    }

    /// <summary>The network view's click: the node and how it was clicked.</summary>
    public sealed class NodeClickParameters
    {
        public NodeClickParameters(int nodeId, NodeClickType clickType) => (this.nodeId, this.clickType) = (nodeId, clickType);

        public readonly int nodeId;
        public readonly NodeClickType clickType;
    }

    /// <summary>How the Gantt shows an activity it goes to: its bar zoomed into view, or only its row.</summary>
    public enum ActivityFocusBehavior
    {
        ZoomToBar,
        ScrollToRow
    }
}

namespace Da.Shared
{
    /// <summary>A series the report's activity histograms can show, a count of activities each period.</summary>
    public enum ActivityTimeSeries
    {
        ActualStarts,
        ActualFinishes,
        PlannedStarts,
        PlannedFinishes
    }

    /// <summary>The histograms' series list reordered by the user: a series moved from one place to another.</summary>
    public sealed class ActivityTimeSeriesReorderedEventArgs : EventArgs
    {
        public ActivityTimeSeriesReorderedEventArgs(int oldIndex, int newIndex) => (OldIndex, NewIndex) = (oldIndex, newIndex);

        public int OldIndex { get; }

        public int NewIndex { get; }
    }

    /// <summary>A column of the Gantt's table, in the order shown: which one and its width.</summary>
    [Serializable]
    public sealed class GanttColumn
    {
        public GanttColumn(string id, double width) => (this.id, this.width) = (id, width);

        public string id { get; }
        public double width { get; }

        public override bool Equals(object obj) => obj is GanttColumn o && o.id == id && o.width == width;

        public override int GetHashCode() => HashCode.Combine(id, width);
    }

}
