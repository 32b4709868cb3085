/*
 * Walks backward from a target activity over the unified network's predecessor relationships,
 * depth first, and calls g once for the target and once for each predecessor it reaches. Only
 * activities that exist in the snapshot are called or walked through, so an activity missing from
 * the snapshot also cuts off the predecessors found only through it.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace Da.Report;

/// <summary>
/// traverseActsForTarget's walk from the target: g on the target, then once on each activity the
/// snapshot holds that leads to it through predecessors.
/// </summary>
[Serializable]
internal sealed class TraverseTargetClosure<T> : FSharpFunc<Unit, Unit>
{
    /// <summary>
    /// The schedule whose network gives each activity's predecessor relationships.
    /// </summary>
    public Types.UnifiedSchedule<T> unifiedSchedule;
    public FSharpValueOption<int> targetActivityId;
    /// <summary>
    /// The snapshot that says which activities exist; the walk reads nothing else from it.
    /// </summary>
    public Types.ScheduleSnapshot snapshot;
    public FSharpFunc<int, Unit> g;

    internal TraverseTargetClosure(Types.UnifiedSchedule<T> unifiedSchedule, FSharpValueOption<int> targetActivityId, Types.ScheduleSnapshot snapshot, FSharpFunc<int, Unit> g)
    {
        this.unifiedSchedule = unifiedSchedule;
        this.targetActivityId = targetActivityId;
        this.snapshot = snapshot;
        this.g = g;
    }

    public override Unit Invoke(Unit unitVar)
    {
        var exists = snapshot.activityExists.rawArrayUnsafe;
        // The value is read without a check, so the caller must pass a target id.
        var target = targetActivityId.Item;
        // A target missing from the snapshot ends the walk at once, with no call to g.
        if (!exists[target]) return null;
        var handles = unifiedSchedule.network.unifiedPredHandles.rawArrayUnsafe;
        var rels = unifiedSchedule.network.unifiedPredRels.rawArrayUnsafe;
        // The target is marked before it's pushed, and each predecessor as it's pushed, so a cycle
        // or a predecessor shared by several paths is pushed, and passed to g, only once.
        var visited = new HashSet<int> { target };
        var stack = new Stack<int>();
        stack.Push(target);
        while (stack.Count > 0)
        {
            var act = stack.Pop();
            g.Invoke(act);
            var handle = handles[act];
            // handles[act] marks act's slice of rels: offset is its first relationship and count
            // how many there are; a count of 0 adds nothing.
            for (var i = handle.offset; i < handle.offset + handle.count; i++)
            {
                var pred = rels[i].predActId;
                if (exists[pred] && visited.Add(pred)) stack.Push(pred);
            }
        }
        return null;
    }
}
