/*
 * Checks that cycle detection on a packed Schedule names the activities of a closed loop by code,
 * and finds nothing in an acyclic diamond.
 */
using System;
using System.Linq;
using Drarotro;
using Drarotro.Scheduling;
using Microsoft.FSharp.Core;
using UtilFs.Collections;
using Xunit;

namespace Tests.Drarotro;

public class CycleTests
{
    private static Schedule schedule(params (int pred, int succ)[] links)
    {
        var none = FSharpValueOption<DateTime>.ValueNone;
        // Four activities with ids 0 to 3 and codes A0 to A3, each 480 minutes and as soon as
        // possible, so only the links differ between cases.
        var activities = Enumerable.Range(0, 4).Select(i => new Activity(i, 100 + i, "A" + i, "Activity " + i, ActivityType.TaskDependent, 0, 0,
            ActivityConstraint.AsSoonAsPossible, 480, 480, 0, none, none, none, none, none, none, none, none)).ToArray();
        // Each pair becomes a zero-lag FS link whose id is its position in the argument list.
        var relationships = links.Select((l, i) => new Relationship(i, l.pred, l.succ, RelationshipType.FS, 0)).ToArray();
        return new Schedule(null, null, FSharpValueOption<int>.ValueNone, TypedIndexArray<Calendar>.Empty, TypedIndexArray<WbsNode>.Empty,
            new TypedIndexArray<Activity>(activities), new TypedIndexArray<Relationship>(relationships), new(), new());
    }

    [Fact]
    public void A_cycle_is_detected_and_reported_in_link_order()
    {
        // 0 -> 1 -> 2 -> 3 -> 1: the loop is 1, 2, 3.
        var cycle = EngineHelpers.DetectCycle(schedule((0, 1), (1, 2), (2, 3), (3, 1)));
        Assert.True(cycle.IsSome);
        Assert.Equal(new[] { "A1", "A2", "A3" }, cycle.Value.Select(a => a.Code));

        // Without the closing link, and with a diamond 0 -> 1, 0 -> 2, 1 -> 3, 2 -> 3, there is none.
        Assert.True(EngineHelpers.DetectCycle(schedule((0, 1), (0, 2), (1, 3), (2, 3))).IsNone);
    }
}
