using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;
using UtilFs.Collections;

namespace Da;

// The structure analysis steps of analyzeStructureOfDataset.
public static partial class DelayCalculation
{
    /// <summary>Whether the structure's relationships (relInStructure) form a cycle.</summary>
    internal static bool hasCycle(Types.UnifiedNetwork net, Stack<int> visitStates, TypedIndexArray<ScheduleCaching.VisitState> visitStateByActGlobalId, TypedIndexArray<bool> relInStructure) =>
        searchStructure(net, visitStates, visitStateByActGlobalId, relInStructure, null);

    /// <summary>Every activity of the network, in a topological order of the structure's relationships, which must have no cycle.</summary>
    internal static int[] topoSortInstances(Types.UnifiedNetwork net, Stack<int> visitStates, TypedIndexArray<ScheduleCaching.VisitState> visitStateByActGlobalId, TypedIndexArray<bool> relInStructure)
    {
        var topoOrder = new int[net.numActivities];
        if (searchStructure(net, visitStates, visitStateByActGlobalId, relInStructure, topoOrder))
        {
            throw new InvalidOperationException("The structure has a cycle.");
        }
        return topoOrder;
    }

    /// <summary>
    /// Depth-first search along the structure's successor relationships from every activity (the
    /// highest id first), on the given stack and visit states. An activity is Visiting from the
    /// moment its successors are pushed until all of them are done, so a relationship to a
    /// Visiting activity closes a cycle: the search then stops and returns true. Otherwise each
    /// activity, once done, is written into topoOrder (when given) from the end, which puts
    /// every predecessor before its successors.
    /// </summary>
    static bool searchStructure(Types.UnifiedNetwork net, Stack<int> stack, TypedIndexArray<ScheduleCaching.VisitState> visitStateByActGlobalId, TypedIndexArray<bool> relInStructure, int[] topoOrder)
    {
        var state = visitStateByActGlobalId.rawArrayUnsafe;
        System.Array.Fill(state, ScheduleCaching.VisitState.NotVisited);
        stack.Clear();
        var next = state.Length;
        for (var start = state.Length - 1; start >= 0; start--)
        {
            if (!state[start].IsNotVisited)
            {
                continue;
            }
            stack.Push(start);
            while (stack.Count > 0)
            {
                var act = stack.Peek();
                if (state[act].IsNotVisited)
                {
                    state[act] = ScheduleCaching.VisitState.Visiting;
                    var succs = net.unifiedSuccHandles.rawArrayUnsafe[act];
                    for (var i = succs.offset; i < succs.offset + succs.count; i++)
                    {
                        var rel = net.unifiedSuccRels[i];
                        if (!relInStructure.rawArrayUnsafe[rel.id])
                        {
                            continue;
                        }
                        if (state[rel.succActId].IsVisiting)
                        {
                            stack.Clear();
                            return true;
                        }
                        if (state[rel.succActId].IsNotVisited)
                        {
                            stack.Push(rel.succActId);
                        }
                    }
                }
                else
                {
                    // An activity pushed twice is done the first time it comes up; the later
                    // entry finds it Visited.
                    stack.Pop();
                    if (state[act].IsVisiting)
                    {
                        state[act] = ScheduleCaching.VisitState.Visited;
                        if (topoOrder != null)
                        {
                            topoOrder[--next] = act;
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Every activity id, ordered by where its WBS node comes in a walk of the WBS tree (a node
    /// before its children, children in their order), then by id.
    /// </summary>
    internal static int[] getGlobalIdsSortedByNodeId(TypedIndexArray<Types.UnifiedWbsNode> wbsNodes, TypedIndexArray<int> activityWbsNode)
    {
        var position = new int[wbsNodes.rawArrayUnsafe.Length];
        var next = 0;
        void walk(Types.UnifiedWbsNode node)
        {
            position[node.id] = next++;
            foreach (var child in node.children)
            {
                walk(child);
            }
        }
        foreach (var root in wbsNodes.rawArrayUnsafe.Where(node => node.parent.IsNone))
        {
            walk(root);
        }
        // An activity absent from the snapshot may carry no node: it goes last.
        var nodes = activityWbsNode.rawArrayUnsafe;
        return Enumerable.Range(0, nodes.Length)
            .OrderBy(act => (uint)nodes[act] < (uint)position.Length ? position[nodes[act]] : int.MaxValue).ToArray();
    }

    /// <summary>
    /// Builds the structure of a batch of snapshots, from its first snapshot (batch.Item1) up to
    /// iSnapEnd (exclusive): the union of their relationships gives the simple chains; the
    /// topological order (batch.Item2) gives the ordinals. Reports the batch done.
    /// </summary>
    internal static ScheduleStructure.Structure analyzeIterBatch(FSharpFunc<int, Unit> reportPercent, ScheduleCaching.DiffedDataset dataset, Types.UnifiedNetwork net, Dictionary<int, double> rawSnaps, int index, int iSnapEnd, Tuple<int, int[], FSharpValueOption<Trees.TreeifiedSchedule>> batch)
    {
        var (iSnapFrom, topoOrder, tree) = batch;
        var relInStructure = new TypedIndexArray<bool>(new bool[net.numRelationships]);
        for (var iSnap = iSnapFrom; iSnap < iSnapEnd; iSnap++)
        {
            var exists = dataset.unified.snapshots.rawArrayUnsafe[iSnap].relationshipExists.rawArrayUnsafe;
            for (var rel = 0; rel < exists.Length; rel++)
            {
                relInStructure.rawArrayUnsafe[rel] |= exists[rel];
            }
        }

        var chainIdByActivityId = new TypedIndexArray<int>(new int[net.numActivities]);
        var chains = Trees.getChains(topoOrder, relInStructure, net);
        for (var chain = 0; chain < chains.Length; chain++)
        {
            foreach (var link in chains[chain])
            {
                chainIdByActivityId.rawArrayUnsafe[link.activity] = chain;
            }
        }
        var topoOrdinals = new TypedIndexArray<int>(new int[topoOrder.Length]);
        for (var ordinal = 0; ordinal < topoOrder.Length; ordinal++)
        {
            topoOrdinals.rawArrayUnsafe[topoOrder[ordinal]] = ordinal;
        }

        lock (rawSnaps)
        {
            rawSnaps[index] = 1.0;
            reportOverallStructureProgress(reportPercent, rawSnaps, null);
        }
        return new ScheduleStructure.Structure(iSnapFrom, topoOrder, topoOrdinals, chainIdByActivityId, tree);
    }

    internal sealed partial class RelationshipCounter
    {
        /// <summary>
        /// The shallowest of the relationships' common WBS ancestor levels. For relationships that
        /// link up (a chain, a fragnet) it is the depth of the deepest WBS node that holds all
        /// their activities. The list must not be empty.
        /// </summary>
        public override int Invoke(IReadOnlyList<Types.UnifiedRel> rels) =>
            rels.Min(rel => commonAncestorLevel(globalWbsNodes, actWbsNodes, rel));
    }
}
