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
        var events = ptr.Timeline.timelineEventNodesByPeriod.rawArrayUnsafe[ptr.PeriodIdx].Events.rawArrayUnsafe;
        var simEventIdx = ptr.EventNodeIdx >= 0 && ptr.EventNodeIdx < events.Length && getStartInstant(events[ptr.EventNodeIdx]) <= ptr.Instant
            ? FSharpValueOption<int>.NewValueSome(spanOf(events[ptr.EventNodeIdx]).Event_idx_end)
            : FSharpValueOption<int>.ValueNone;
        return new Simulation.SimulationPtr(simulations.rawArrayUnsafe[ptr.PeriodIdx], simEventIdx, ptr.Instant);
    }

    /// <summary>The period root a node stands under (itself for a root).</summary>
    public static TimelineNode getRoot(TimelineNode node)
    {
        while (node.Parent.IsSome) node = node.Parent.Value;
        return node;
    }

    /// <summary>The period (its index among the simulations) of a node.</summary>
    public static int getPeriodId(TimelineNode node) => ((TimelineNodeType.TimelinePeriod)getRoot(node).NodeType).item.periodId;

    /// <summary>The period's number as the screens show it: 1 for the first.</summary>
    public static int getPeriodNumber(TimelineNode node) => getPeriodId(node) + 1;
}
