using System;

namespace Da.Shared
{
    /// <summary>The end of an activity's bar that a report arrow moves: its start or its finish.</summary>
    public enum ArrowAlignment
    {
        Start = 0,
        Finish = 1,
    }

    /// <summary>
    /// The activity state a report arrow counts under (Arrows/View.cs): always (tag 0), only
    /// while the activity's start is not in the state (1), or while it is, or for an irregular
    /// actual while the activity's end is active (2).
    /// </summary>
    [Serializable]
    public sealed class ArrowContingency
    {
        ArrowContingency(int tag) => Tag = tag;

        public int Tag { get; }

        public static ArrowContingency None { get; } = new ArrowContingency(0);
        public static ArrowContingency OnStart { get; } = new ArrowContingency(1);
        public static ArrowContingency OnRemainingStart { get; } = new ArrowContingency(2);
    }

    /// <summary>A progress arrow as a period report draws it: from start to finish on one end of a bar.</summary>
    [Serializable]
    public readonly struct Arrow
    {
        public Arrow(ArrowAlignment alignment, int start, int finish, ArrowContingency contingency, bool isIrregularActual)
        {
            this.alignment = alignment;
            this.start = start;
            this.finish = finish;
            this.contingency = contingency;
            this.isIrregularActual = isIrregularActual;
        }

        public ArrowAlignment alignment { get; }
        public int start { get; }
        public int finish { get; }
        public ArrowContingency contingency { get; }
        public bool isIrregularActual { get; }
    }

    /// <summary>
    /// A driving path's row in a period report (pooled with the report's other rows): the path,
    /// the target finish its arrows drive, how many activity rows follow it and how many of its
    /// arrows are impactful and near impactful.
    /// </summary>
    [Serializable]
    public readonly struct PathInfo
    {
        public PathInfo(int pathIdx, int drivenTargetFinish, int numActivityRows, int numImpactfulArrows, int numNearImpactfulArrows)
        {
            this.pathIdx = pathIdx;
            this.drivenTargetFinish = drivenTargetFinish;
            this.numActivityRows = numActivityRows;
            this.numImpactfulArrows = numImpactfulArrows;
            this.numNearImpactfulArrows = numNearImpactfulArrows;
        }

        public int pathIdx { get; }
        public int drivenTargetFinish { get; }
        public int numActivityRows { get; }
        public int numImpactfulArrows { get; }
        public int numNearImpactfulArrows { get; }
    }
}
