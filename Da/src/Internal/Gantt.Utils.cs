/*
 * Shared static state for the Gantt code in Da.Internal: a default sort order, a queue of critical
 * interval lists, an identity-based object set and an int flag, all hidden from debugger views.
 */
namespace Da.Internal
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using Da.Shared;

    internal static class Gantt
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly ActivitySortField[] DefaultSortFields =
        {
            ActivitySortField.ActivityId,
            ActivitySortField.TopoOrdinal,
            ActivitySortField.RemainingEarlyStart,
            ActivitySortField.RemainingEarlyFinish
        };

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Queue<List<CriticalInterval>> CriticalIntervalQueue = new();

        /// <summary>
        /// Compares by reference, so distinct objects that are equal by value are each kept.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly HashSet<object> TrackedObjects = new(ReferenceEqualityComparer.Instance);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int UsageFlag;
    }
}
