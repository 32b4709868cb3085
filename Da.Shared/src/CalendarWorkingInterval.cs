using System;

namespace Da.Shared
{
    /// <summary>A stretch of working time [start, finish) of a calendar, in minutes from the dataset's base date.</summary>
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
