using System;
using Microsoft.FSharp.Core;
using UtilFs.Collections;

namespace Da;

public static partial class TimelineModule
{
    /// <summary>
    /// The simulation point of an event pointer: the period's simulation after the pointed event
    /// node's last simulation event (none where that node begins after the pointer's instant, as
    /// the first node of a period does before its first event) with the data date at the
    /// pointer's instant.
    /// </summary>
    public static Simulation.SimulationPtr convertToSimPtr(TypedIndexArray<Simulation.DiffSimulation> simulations, TimelineEventPtr ptr)
    {
        var events = ptr.cgr.timelineEventNodesByPeriod.rawArrayUnsafe[ptr.cgs].cgj.rawArrayUnsafe;
        var simEventIdx = ptr.cgt >= 0 && ptr.cgt < events.Length && getStartInstant(events[ptr.cgt]) <= ptr.cgu
            ? FSharpValueOption<int>.NewValueSome(spanOf(events[ptr.cgt]).Event_idx_end)
            : FSharpValueOption<int>.ValueNone;
        return new Simulation.SimulationPtr(simulations.rawArrayUnsafe[ptr.cgs], simEventIdx, ptr.cgu);
    }

    /// <summary>The period root a node stands under (itself for a root).</summary>
    public static TimelineNode getRoot(TimelineNode node)
    {
        while (node.cgg.IsSome) node = node.cgg.Value;
        return node;
    }

    /// <summary>The period (its index among the simulations) of a node.</summary>
    public static int getPeriodId(TimelineNode node) => ((TimelineNodeType.TimelinePeriod)getRoot(node).cgf).item.periodId;

    /// <summary>The period's number as the screens show it: 1 for the first.</summary>
    public static int getPeriodNumber(TimelineNode node) => getPeriodId(node) + 1;
}
