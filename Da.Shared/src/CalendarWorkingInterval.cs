using System;

namespace Da.Shared
{
    /// <summary>A span of instants [start, finish) that a calendar works.</summary>
    [Serializable]
    public readonly struct CalendarWorkingInterval
    {
        public CalendarWorkingInterval(int start, int finish)
        {
            this.start = start;
            this.finish = finish;
        }

        public int start { get; }
        public int finish { get; }
    }
}
