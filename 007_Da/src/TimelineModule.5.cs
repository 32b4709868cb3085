using System;
using Microsoft.FSharp.Core;
using UtilFs.Collections;

namespace Da;

/// <summary>
/// A point of the timeline the screens show: the period (cgs), the index of the last event node
/// of that period's events at or before the point (cgt; -1: none, the period's start) and the
/// instant (cgu, minutes from the schedule's base date); simEventIdx is that event node's last
/// simulation event.
/// </summary>
[Serializable]
public sealed class TimelineEventPtr
{
    internal readonly int cgs;
    internal readonly int cgt;
    internal readonly int cgu;
    internal readonly FSharpValueOption<int> simEventIdx;

    public TimelineEventPtr(int periodIdx, int eventIdx, int instant, FSharpValueOption<int> simEventIdx) =>
        (cgs, cgt, cgu, this.simEventIdx) = (periodIdx, eventIdx, instant, simEventIdx);

    public int PeriodIdx => cgs;
    public int EventIdx => cgt;
    public int Instant => cgu;
}

public static partial class TimelineModule
{
    static TimelineNode rootOf(TimelineNode node) => node.cgg.IsSome ? rootOf(node.cgg.Value) : node;

    /// <summary>
    /// The event pointer of a visited node: its period, the node itself where it is one of the
    /// period's events, else the last event starting at or before the visited instant.
    /// </summary>
    public static TimelineEventPtr convertToEventPtr(TimelineNodePtr ptr)
    {
        var timeline = ptr.timeline;
        var root = rootOf(ptr.Node);
        var period = System.Array.IndexOf(timeline.periodRoots.rawArrayUnsafe, root);
        var events = timeline.timelineEventNodesByPeriod.rawArrayUnsafe[period].cgj.rawArrayUnsafe;
        var eventIdx = System.Array.IndexOf(events, ptr.Node);
        if (eventIdx < 0)
        {
            for (var i = 0; i < events.Length && getStartInstant(events[i]) <= ptr.cgq; i++) eventIdx = i;
        }
        return new TimelineEventPtr(period, eventIdx, ptr.cgq,
            eventIdx < 0 ? FSharpValueOption<int>.ValueNone : FSharpValueOption<int>.NewValueSome(spanOf(events[eventIdx]).Event_idx_end));
    }

    /// <summary>
    /// The simulation point of an event pointer: the period's simulation after the pointed event's
    /// last simulation event (none: before any event) with the data date at the pointer's instant.
    /// </summary>
    public static Simulation.SimulationPtr convertToSimPtr(TypedIndexArray<Simulation.DiffSimulation> simulations, TimelineEventPtr ptr)
    {
        return new Simulation.SimulationPtr(simulations.rawArrayUnsafe[ptr.cgs], ptr.simEventIdx, ptr.cgu);
    }
}
