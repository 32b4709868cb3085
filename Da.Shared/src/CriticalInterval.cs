using System;

namespace Da.Shared
{
    /// <summary>A span of instants [start, finish) on a driving path.</summary>
    [Serializable]
    public readonly struct CriticalInterval
    {
        public CriticalInterval(int start, int finish)
        {
            this.start = start;
            this.finish = finish;
        }

        public int start { get; }
        public int finish { get; }
    }
}
