using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using UtilFs.Collections;

namespace Da;

/// <summary>
/// The network structure of a run of snapshots, and the changes of the network between two
/// snapshots. Activity and relationship ids are the unified (global) ids.
/// </summary>
public static partial class ScheduleStructure
{
    /// <summary>
    /// Activities and relationships that appear together (isAddition) or disappear together
    /// between two snapshots: a fragnet of connected activities with every relationship that
    /// touches it, or one relationship between activities present on both sides.
    /// </summary>
    [Serializable]
    public sealed class StructureChangeBatch
    {
        public StructureChangeBatch(bool isAddition, int[] activities, int[] relationships)
        {
            this.isAddition = isAddition;
            this.activities = activities;
            this.relationships = relationships;
        }

        public bool isAddition { get; }
        public int[] activities { get; }
        public int[] relationships { get; }
    }

    /// <summary>
    /// The network shared by the snapshots from iSnapFrom up to the next structure's iSnapFrom:
    /// every relationship present in one of them, without a cycle. topoSortedActivityIds holds
    /// every activity of the unified network in a topological order of those relationships, and
    /// topoOrdinals each activity's position in it. chainIdByActivityId gives each activity's
    /// simple chain (Trees.getChains). The tree is left out for large networks.
    /// </summary>
    [Serializable]
    public sealed class Structure
    {
        public Structure(int iSnapFrom, int[] topoSortedActivityIds, TypedIndexArray<int> topoOrdinals, TypedIndexArray<int> chainIdByActivityId, FSharpValueOption<Trees.TreeifiedSchedule> tree)
        {
            this.iSnapFrom = iSnapFrom;
            this.topoSortedActivityIds = topoSortedActivityIds;
            this.topoOrdinals = topoOrdinals;
            this.chainIdByActivityId = chainIdByActivityId;
            this.tree = tree;
        }

        public int iSnapFrom { get; }
        public int[] topoSortedActivityIds { get; }
        public TypedIndexArray<int> topoOrdinals { get; }
        public TypedIndexArray<int> chainIdByActivityId { get; }
        public FSharpValueOption<Trees.TreeifiedSchedule> tree { get; }
    }

    /// <summary>Marks an added batch's activities and relationships as part of the structure; a removal changes nothing.</summary>
    public static void applyBatchAdditions(StructureChangeBatch batch, TypedIndexArray<bool> actInStructure, TypedIndexArray<bool> relInStructure)
    {
        if (!batch.isAddition)
        {
            return;
        }
        foreach (var act in batch.activities)
        {
            actInStructure.rawArrayUnsafe[act] = true;
        }
        foreach (var rel in batch.relationships)
        {
            relInStructure.rawArrayUnsafe[rel] = true;
        }
    }

    /// <summary>
    /// Splits the given activities (all removed or all inserted) into fragnets: the groups that
    /// the snapshot's relationships between two of them connect. Each fragnet lists its
    /// activities in ascending order; the fragnets come in the order of their first activity in
    /// the list.
    /// </summary>
    public static int[][] getFragnets(List<int> activities, Types.UnifiedNetwork network, Types.ScheduleSnapshot snapshot)
    {
        var unassigned = new HashSet<int>(activities);
        var fragnets = new List<int[]>();
        var stack = new Stack<int>();
        var fragnet = new List<int>();
        // Joins the activity at the other end of a relationship of the snapshot to the fragnet.
        void reach(int other, int rel)
        {
            if (snapshot.relationshipExists.rawArrayUnsafe[rel] && unassigned.Remove(other))
            {
                fragnet.Add(other);
                stack.Push(other);
            }
        }
        foreach (var first in activities)
        {
            if (!unassigned.Remove(first))
            {
                continue;
            }
            fragnet.Clear();
            fragnet.Add(first);
            stack.Push(first);
            while (stack.Count > 0)
            {
                var act = stack.Pop();
                var preds = network.unifiedPredHandles.rawArrayUnsafe[act];
                for (var i = preds.offset; i < preds.offset + preds.count; i++)
                {
                    reach(network.unifiedPredRels.rawArrayUnsafe[i].predActId, network.unifiedPredRels.rawArrayUnsafe[i].id);
                }
                var succs = network.unifiedSuccHandles.rawArrayUnsafe[act];
                for (var i = succs.offset; i < succs.offset + succs.count; i++)
                {
                    reach(network.unifiedSuccRels[i].succActId, network.unifiedSuccRels[i].id);
                }
            }
            fragnet.Sort();
            fragnets.Add(fragnet.ToArray());
        }
        return fragnets.ToArray();
    }

    /// <summary>
    /// The structure changes between two snapshots, removals first: each removed fragnet (pre)
    /// with the removed relationships that touch it, then each removed relationship between
    /// activities that stay on its own; then the same for the inserted fragnets (post) and
    /// relationships. A relationship that touches a removed or inserted activity is itself
    /// removed or inserted, so every relationship lands in exactly one batch.
    /// </summary>
    public static StructureChangeBatch[] batchStructureChanges(Types.UnifiedNetwork network, int[][] post, int[][] pre, List<int> insertedRelationships, List<int> removedRelationships)
    {
        var batches = new List<StructureChangeBatch>();
        addBatches(batches, false, network, pre, removedRelationships);
        addBatches(batches, true, network, post, insertedRelationships);
        return batches.ToArray();
    }

    static void addBatches(List<StructureChangeBatch> batches, bool isAddition, Types.UnifiedNetwork network, int[][] fragnets, List<int> relationships)
    {
        var fragnetByActivity = new Dictionary<int, int>();
        var fragnetRelationships = new List<int>[fragnets.Length];
        for (var f = 0; f < fragnets.Length; f++)
        {
            fragnetRelationships[f] = new List<int>();
            foreach (var act in fragnets[f])
            {
                fragnetByActivity.Add(act, f);
            }
        }
        var lone = new List<int>();
        foreach (var relId in relationships)
        {
            var rel = network.unifiedRels.rawArrayUnsafe[relId];
            if (fragnetByActivity.TryGetValue(rel.predActId, out var f) || fragnetByActivity.TryGetValue(rel.succActId, out f))
            {
                fragnetRelationships[f].Add(relId);
            }
            else
            {
                lone.Add(relId);
            }
        }
        for (var f = 0; f < fragnets.Length; f++)
        {
            batches.Add(new StructureChangeBatch(isAddition, fragnets[f], fragnetRelationships[f].ToArray()));
        }
        foreach (var relId in lone)
        {
            batches.Add(new StructureChangeBatch(isAddition, System.Array.Empty<int>(), new[] { relId }));
        }
    }
}
