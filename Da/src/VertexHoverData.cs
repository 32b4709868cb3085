/*
 * Builds hover view data for tree vertices. BuildActivityChain turns a simple-chain tree node into
 * an activity chain view model. For each activity it picks a glow from its schedule dates and
 * actual finish, and an edge style from the linking relationship and the weak criticality of both
 * ends. It then reverses the order. SuccessorPairCollector is an F# function object applied to
 * tree edges that appends vertex and edge id pairs to a list the caller supplies.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Drarotro.Scheduling;
using UtilFs.Collections;
using Da.Shared;
using static Da.Shared.VertexViewModel;

namespace Da
{
    public static partial class Annotations
    {
        public static partial class VertexHoverData
        {
            internal static VertexViewModel BuildActivityChain<TGanttViewState>(DatasetModel<TGanttViewState> model,
                DateTime baseDate, Types.UnifiedNetwork globalNetwork, TypedIndexArray<Types.UnifiedRel> globalRels,
                ScheduleInputs<Types.UnifiedCalendarVersion> inputs, TypedIndexArray<int> earlyStarts, TypedIndexArray<int> earlyFinishes,
                TypedIndexArray<WeakCriticality> actWeakCriticality, TypedIndexArray<int> actRemStarts,
                TypedIndexArray<int> actRemFinishes, Trees.NodeType nodeType, Unit unit)
            {
                // The cast throws InvalidCastException for any node type other than SimpleChain;
                // the null check that follows guards the chain's link array.
                var chain = ((Trees.NodeType.SimpleChain)nodeType).Item;
                if (chain == null) throw new ArgumentNullException("array");
                var act = new Da.Shared.ActivityViewModel[chain.Length];
                for (int i = 0; i < act.Length; ++i)
                {
                    var link = chain[i];
                    var actInps = inputs.activities.rawArrayUnsafe[link.activity];
                    var es = earlyStarts.rawArrayUnsafe[link.activity];
                    var ef = earlyFinishes.rawArrayUnsafe[link.activity];
                    // min is the earlier of early start and early finish; for example, es 5 and ef
                    // 3 give 3.
                    int min;
                    if (es < ef) { min = es; }
                    else { min = ef; }
                    int remaining;
                    // An activity with an actual finish below Int32.MaxValue is treated as having
                    // unlimited remaining time, so it keeps the Default glow whatever its dates.
                    if (actInps.actualFinishR < Int32.MaxValue)
                    {
                        remaining = (Int32.MaxValue);
                    }
                    else { remaining = min; }
                    OverlayNodeGlowStyle glow;
                    // Without an actual finish, a minimum of 0 or less desaturates the node: es 0
                    // and ef 4 give min 0 and Desaturate, while es 2 and ef 4 give Default.
                    if (remaining <= 0)
                    {
                        glow = (OverlayNodeGlowStyle.Desaturate);
                    }
                    else
                    {
                        glow = (OverlayNodeGlowStyle.Default);
                    }
                    OverlayEdgeStyle edgeStyle;
                    var style = link.relationship;
                    // A link with no relationship has its edge suppressed, without any criticality
                    // lookup.
                    if (style.IsSome)
                    {
                        var rel = globalRels.rawArrayUnsafe[style.Value];
                        var actEss = actWeakCriticality.rawArrayUnsafe[rel.predActId];
                        // Mask 12 tests bits 2 and 3 of the criticality data. Data is chosen only
                        // when either bit is set on both the predecessor and the successor
                        // activity; for example, values 4 and 8 qualify, while 4 and 1 give
                        // Highlight.
                        if (((actEss.data & 12) != 0) &&
                            (((actWeakCriticality.rawArrayUnsafe[rel.succActId].data & 12) != 0)))
                        {
                            edgeStyle = (OverlayEdgeStyle.Data);
                        }
                        else
                        {
                            edgeStyle = (OverlayEdgeStyle.Highlight);
                        }
                    }
                    else
                    {
                        edgeStyle = (OverlayEdgeStyle.Suppressed);
                    }
                    act[i] = CreateActivityViewModel(model, baseDate, globalNetwork, inputs,
                        earlyStarts, earlyFinishes, actRemStarts, actRemFinishes,
                        glow, edgeStyle, link.activity);
                }
                // The view models are built in chain order and then reversed, so the returned
                // chain lists the links from last to first.
                System.Array.Reverse(act);
                return NewActivityChainViewModel(new Da.Shared.ActivityChainViewModel(act));
            }

            /// <summary>Collects the successor vertex and edge id pair of a tree edge.</summary>
            internal sealed class SuccessorPairCollector : FSharpFunc<Trees.TreeEdge, Unit>
            {
                /// <summary>
                /// All four fields are set by the constructor; successorIdPairs is the caller's
                /// list, which Invoke appends to in place.
                /// </summary>
                public TypedIndexArray<RelationshipInputs> predRelationships;
                public ScheduleStructure.VisualStructure visual;
                public NetworkRenderInputs networkRendering;
                public List<VertexEdgeIdPair> successorIdPairs;

                internal SuccessorPairCollector(TypedIndexArray<RelationshipInputs> _predRelationships, ScheduleStructure.VisualStructure _visual,
                    NetworkRenderInputs _networkRendering, List<VertexEdgeIdPair> _successorIdPairs)
                {
                    this.predRelationships = _predRelationships;
                    this.visual = _visual;
                    this.networkRendering = _networkRendering;
                    this.successorIdPairs = _successorIdPairs;
                }

                /// <summary>
                /// Skips an edge whose relationship has the sign bit clear. Otherwise it records
                /// the target vertex with the edge id, unless that vertex is a Summary. An edge
                /// with a negative id records the root's vertex with no edge id.
                /// </summary>
                public override Unit Invoke(Trees.TreeEdge parentEdge)
                {
                    // A negative relationship index skips the sign-bit test and goes straight to
                    // the edge id check.
                    if (parentEdge.relationship >= 0)
                    {
                        var rel = predRelationships.rawArrayUnsafe[parentEdge.relationship];
                        // int.MinValue masks only the sign bit of the packed relationship word.
                        if ((rel.exists_ignored_hasLag_unused_isFinal_relType_id & int.MinValue) == 0)
                        {
                            return null;
                        }
                    }
                    if (parentEdge.id >= 0)
                    {
                        // The vertex recorded is the key of the edge's parent node.
                        var vertexId = parentEdge.parent.key;
                        if (networkRendering.VertexData[vertexId].style != VertexStyle.Summary)
                        {
                            successorIdPairs.Add(new VertexEdgeIdPair(vertexId, parentEdge.id));
                        }
                        // Returns null as the F# Unit value, whether or not a pair was added.
                        return null;
                    }
                    // A negative edge id falls back to the key of the node at index 0 of
                    // treeNodeByKeyIndex, paired with a null edge id; this entry skips the Summary
                    // check.
                    successorIdPairs.Add(new VertexEdgeIdPair(visual.tree.treeNodeByKeyIndex.rawArrayUnsafe[0].key, null));
                    return null;
                }
            }
        }
    }
}
