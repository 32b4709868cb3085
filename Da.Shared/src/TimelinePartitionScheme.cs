using System;

namespace Da.Shared
{
    /// <summary>
    /// How the timeline cuts each period into progress intervals: only at the instants where
    /// something happens (tag 0), at each midnight (1) or at each Sunday midnight (2).
    /// </summary>
    [Serializable]
    public sealed class TimelinePartitionScheme
    {
        public static class Tags
        {
            public const int Compressed = 0;
            public const int Daily = 1;
            public const int Weekly = 2;
        }

        TimelinePartitionScheme(int tag) => Tag = tag;

        public int Tag { get; }

        public static TimelinePartitionScheme Compressed { get; } = new(0);
        public static TimelinePartitionScheme Daily { get; } = new(1);
        public static TimelinePartitionScheme Weekly { get; } = new(2);

        /// <summary>The case's name, as the partition scheme choices show it.</summary>
        public override string ToString() => Tag switch { Tags.Compressed => "Compressed", Tags.Daily => "Daily", _ => "Weekly" };
    }
}
