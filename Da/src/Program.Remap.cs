/*
 * Carries a timeline selection across a dataset rebuild and turns instant-navigation parameters
 * into selection messages. remapSelectedNode reads the old pointer's node type and, case by case,
 * searches the same period index of the new timeline for a node with matching props (instant,
 * partition minutes, batch, engine event payload, code, activity). When that fails it falls back
 * to a broader period search, the progress node at the visited instant, or the period root. The
 * sealed FSharpFunc classes are the predicates and mappers those searches pass to F# collection
 * and option functions, and the NodeTypeFilter singletons hold no state. StructureChangeHandler
 * forwards each batch to cie, which writes edge styles and visibility into arrays it shares with
 * its creator, while ckc and ckd clamp a requested instant, pick a node and return NoOp when the
 * selection would not change.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using static Da.Arrows.Core;
using Da.Shared;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Drarotro;
using Drarotro.Scheduling;
using UtilFs;
using UtilFs.Collections;
using static Drarotro.Scheduling.Engine;

namespace Da;

// Out of the build (README, "Not yet in the build"): the parts of Program.EntryPoint, Program.StartupClosures and
// Program.NavigationHelpers that call ProgramFS.TimelineNodes.cs' pickProgressNodeAtInstant and getNodeFromCurrentInstant
// (out of the build too, and calling remapSelectedNode): the two join together. The timeline
// look-ups they call stand in TimelineModule.NodeSearch.cs.
public static partial class Program
{
    // from Program.EntryPoint.cs
    /// <summary>
    /// Finds the schedule-revised node in the new timeline that matches the old selection. It tries
    /// the same period and batch first, then the first schedule-revised node at the data date, then
    /// the progress node at that instant, so a value is always returned.
    /// </summary>
    internal static FSharpValueOption<TimelineNodePtr> findScheduleRevisedNodePtr(Da.Arrows.Core.PartitionedDataset nextPartitionedDataset, int periodId, int dataDate, int batchId)
    {
        // The most specific match comes first: a schedule-revised node in the new timeline that
        // carries the same period and batch id.
        FSharpValueOption<TimelineNode> matchValue = TimelineModule.getScheduleRevisedEventNodeWithSyntheticBatchId(periodId, batchId, nextPartitionedDataset.timeline);
        TimelineNode node;
        if (matchValue.IsNone)
        {
            // No node kept that period and batch id, so any schedule-revised node at the data date
            // will do, and the first one found is taken.
            FSharpValueOption<TimelineNode> atInstant = TimelineModule.getFirstScheduleRevisedEventNodeAtInstant(dataDate, nextPartitionedDataset.timeline);
            if (atInstant.IsNone)
            {
                // The last step returns a node rather than an option, which is how the method can
                // return ValueSome on every path.
                node = pickProgressNodeAtInstant(nextPartitionedDataset.timeline, dataDate);
            }
            else
            {
                node = atInstant.Item;
            }
        }
        else
        {
            node = matchValue.Item;
        }

        // Whichever step found the node, the pointer refers to the new timeline and records
        // dataDate as its visited instant.
        return FSharpValueOption<TimelineNodePtr>.NewValueSome(new TimelineNodePtr(nextPartitionedDataset.timeline, node.Id, dataDate));
    }

    /// <summary>
    /// Narrows findScheduleRevisedNodePtr to the revision group of revisionKind under the matched
    /// revised node. Read from the inside out: find the revised node by period and batch, Bind it
    /// to its group of that kind (ValueNone when either is absent), then Map the group to a pointer
    /// at dataDate. Any ValueNone falls back to the revised node and its own fallbacks, so the
    /// result is ValueSome.
    /// </summary>
    internal static FSharpValueOption<TimelineNodePtr> findScheduleRevisionNodePtr(Da.Arrows.Core.PartitionedDataset nextPartitionedDataset, int periodId, int dataDate, int batchId, SyntheticEventKind revisionKind)
    {
        FSharpValueOption<TimelineNodePtr> matchValue = Microsoft.FSharp.Core.ValueOption.Map<TimelineNode, TimelineNodePtr>(new TimelineNodePointer(nextPartitionedDataset, dataDate), Microsoft.FSharp.Core.ValueOption.Bind<TimelineNode, TimelineNode>(new RevisionGroupNodeOfKind(revisionKind), TimelineModule.getScheduleRevisedEventNodeWithSyntheticBatchId(periodId, batchId, nextPartitionedDataset.timeline)));
        if (matchValue.IsNone)
        {
            return findScheduleRevisedNodePtr(nextPartitionedDataset, periodId, dataDate, batchId);
        }
        return matchValue;
    }

    /// <summary>
    /// Searches the new timeline's period from its root, in the order
    /// traverseExpandedFrontierForward yields, for the first node whose type passes pred. The
    /// caller gets a node rather than an option: when nothing passes, the period's last event node
    /// stands in.
    /// </summary>
    internal static TimelineNode findNodeInPeriod(Da.Arrows.Core.PartitionedDataset nextPartitionedDataset, int prevSelectedNodePeriodId, FSharpFunc<TimelineNodeType, bool> pred)
    {
        FSharpOption<TimelineNode> found = SeqModule.TryFind<TimelineNode>(new NodeTypePredicate(pred), TimelineModule.traverseExpandedFrontierForward(nextPartitionedDataset.timeline, true, true, nextPartitionedDataset.timeline.periodRoots.rawArrayUnsafe[prevSelectedNodePeriodId]));
        // prevSelectedNodePeriodId indexes the new timeline's arrays directly, so a period id must
        // name the same period in the old and new datasets.
        TimelineNode[] periodEvents = nextPartitionedDataset.timeline.timelineEventNodesByPeriod.rawArrayUnsafe[prevSelectedNodePeriodId].Events.rawArrayUnsafe;
        // getOrElse takes the fallback first and the found option second; for example, with no
        // passing node and an Events array of length 3, periodEvents[2] is returned.
        return UtilFs.Option.getOrElse<TimelineNode>(periodEvents[periodEvents.Length - 1], found);
    }

    /// <summary>
    /// Maps the selection pointer matchValue, taken from the previous dataset, to a pointer in
    /// nextPartitionedDataset's timeline. matchValue must be ValueSome, because Item is read
    /// unconditionally. The old node's period id indexes the new timeline, the new simulations and,
    /// for engine events, the old ones. Every branch returns ValueSome. The visited instant is kept
    /// in the instant, interval, revision, engine-event and default branches, and reset to the
    /// target's start instant in the actuals and duration-adjustment branches.
    /// </summary>
    internal static FSharpValueOption<TimelineNodePtr> remapSelectedNode<a>(Annotations.DatasetModel<a> prevDatasetModel, Da.Arrows.Core.PartitionedDataset nextPartitionedDataset, FSharpValueOption<TimelineNodePtr> matchValue, Unit unitVar)
    {
        var tnp = matchValue.Item;
        var node = tnp.Node;
        var periodId = TimelineModule.getPeriodId(node);
        // All targets are looked up in this new timeline, and all pointers are built against it.
        var timeline = nextPartitionedDataset.timeline;
        {
            var nodeType = node.NodeType;
            switch (nodeType.Tag)
            {
                case TimelineNodeType.Tags.TimelineInstant:
                    {
                        var props = ((TimelineNodeType.TimelineInstant)nodeType).item;
                        // An instant node matches only on its instant value, and only the period's
                        // instant nodes are searched.
                        FSharpValueOption<TimelineNode> found = UtilFs.Collections.Array.tryFindv<TimelineNode>(new MatchesTimelineInstant(props), timeline.timelineEventNodesByPeriod.rawArrayUnsafe[periodId].Instants);
                        // No instant node at that minute in the rebuilt period, so the progress
                        // node at the visited instant is used instead.
                        TimelineNode target = found.IsNone ? pickProgressNodeAtInstant(timeline, tnp.VisitedInstant) : found.Item;
                        return FSharpValueOption<TimelineNodePtr>.NewValueSome(new TimelineNodePtr(timeline, target.Id, tnp.VisitedInstant));
                    }
                case TimelineNodeType.Tags.ProgressInterval:
                    {
                        var props = ((TimelineNodeType.ProgressInterval)nodeType).item;
                        TimelineNode[] intervals = timeline.timelineEventNodesByPeriod.rawArrayUnsafe[periodId].progressIntervals;
                        // An interval matches when its start and finish instants equal the old
                        // partition's Start_Minute and Finish_Minute; for example, an old interval
                        // from 480 to 960 maps only to a new interval spanning exactly 480 to 960.
                        FSharpValueOption<TimelineNode> found = UtilFs.Collections.Array.tryFindv<TimelineNode>(new MatchesPartition(props.partition), intervals);
                        TimelineNode target = found.IsNone ? pickProgressNodeAtInstant(timeline, tnp.VisitedInstant) : found.Item;
                        return FSharpValueOption<TimelineNodePtr>.NewValueSome(new TimelineNodePtr(timeline, target.Id, tnp.VisitedInstant));
                    }
                case TimelineNodeType.Tags.ScheduleRevisedEvent:
                    {
                        var props = ((TimelineNodeType.ScheduleRevisedEvent)nodeType).item;
                        // Delegates to the three-step search with the old batch id, using the
                        // visited instant as the data date.
                        return findScheduleRevisedNodePtr(nextPartitionedDataset, periodId, tnp.VisitedInstant, props.batchId);
                    }
                case TimelineNodeType.Tags.EngineEvent:
                    {
                        var props = ((TimelineNodeType.EngineEvent)nodeType).item;
                        // The match is by payload, not by index. Through Event_idx_start, the old
                        // node's partition points at its first simulation event in the previous
                        // dataset's streamed irregular actuals for this period.
                        var prevEvents = prevDatasetModel.partitioned.simulated.simulations.rawArrayUnsafe[periodId].streamedIrregularActuals;
                        Simulation.SimulationEventDetail detail = prevEvents.rawArrayUnsafe[props.partition.Event_idx_start].detail;
                        // MatchesSimulationEventDetail casts this detail to the engine-event case
                        // without checking, so this guard has to run before the search.
                        if (detail.Tag != Simulation.SimulationEventDetail.Tags.EngineEvent)
                        {
                            throw new Exception("impossible");
                        }
                        var nextEvents = nextPartitionedDataset.simulated.simulations.rawArrayUnsafe[periodId].streamedIrregularActuals;
                        // ArrayModule.Find returns the first engine event node of the new period
                        // whose first simulation event carries an equal payload. It throws
                        // KeyNotFoundException when none does, so this branch needs a match to
                        // exist.
                        TimelineNode target = ArrayModule.Find<TimelineNode>(new MatchesSimulationEventDetail(detail, nextEvents), timeline.timelineEventNodesByPeriod.rawArrayUnsafe[periodId].EngineEvents);
                        return FSharpValueOption<TimelineNodePtr>.NewValueSome(new TimelineNodePtr(timeline, target.Id, tnp.VisitedInstant));
                    }
                case TimelineNodeType.Tags.ImproperProgressActualsEvent:
                    {
                        var props = ((TimelineNodeType.ImproperProgressActualsEvent)nodeType).item;
                        // Future-actuals events search with NodeTypeFilter2 and all others with
                        // NodeTypeFilter1. The result is the first passing node in the period's
                        // forward traversal, or otherwise the period's last event.
                        TimelineNode target = props.phase.Tag == Simulation.IrregularActualsPhase.Tags.FutureActuals
                            ? findNodeInPeriod(nextPartitionedDataset, periodId, NodeTypeFilter2.Instance)
                            : findNodeInPeriod(nextPartitionedDataset, periodId, NodeTypeFilter1.Instance);
                        // The visited instant is reset to the start of the node that was found,
                        // because the found node can differ from the old one and the old instant
                        // need not fall inside it.
                        return FSharpValueOption<TimelineNodePtr>.NewValueSome(new TimelineNodePtr(timeline, target.Id, TimelineModule.getStartInstant(target)));
                    }
                case TimelineNodeType.Tags.ProgressActualsEvent:
                    {
                        // Matches a progress actuals event in the new period whose partition
                        // starts at the same minute as the old node; for example, an old event
                        // starting at minute 1440 maps to the first new one with Start_Minute
                        // 1440.
                        TimelineNode target = findNodeInPeriod(nextPartitionedDataset, periodId, new ProgressActualsAt(TimelineModule.getStartInstant(node)));
                        return FSharpValueOption<TimelineNodePtr>.NewValueSome(new TimelineNodePtr(timeline, target.Id, TimelineModule.getStartInstant(target)));
                    }
                case TimelineNodeType.Tags.ImproperProgressActualsGroup:
                    {
                        var props = ((TimelineNodeType.ImproperProgressActualsGroup)nodeType).item;
                        TimelineNode target;
                        // The phase chooses between the 6/7 and 4/5 filter pairs, and isStarts
                        // chooses within the pair.
                        if (props.phase.Tag == Simulation.IrregularActualsPhase.Tags.FutureActuals)
                        {
                            target = props.isStarts
                                ? findNodeInPeriod(nextPartitionedDataset, periodId, NodeTypeFilter6.Instance)
                                : findNodeInPeriod(nextPartitionedDataset, periodId, NodeTypeFilter7.Instance);
                        }
                        else
                        {
                            target = props.isStarts
                                ? findNodeInPeriod(nextPartitionedDataset, periodId, NodeTypeFilter4.Instance)
                                : findNodeInPeriod(nextPartitionedDataset, periodId, NodeTypeFilter5.Instance);
                        }
                        return FSharpValueOption<TimelineNodePtr>.NewValueSome(new TimelineNodePtr(timeline, target.Id, TimelineModule.getStartInstant(target)));
                    }
                case TimelineNodeType.Tags.ImproperProgressActual:
                    {
                        var props = ((TimelineNodeType.ImproperProgressActual)nodeType).item;
                        // The phase comes from the parent node, so node.Parent must be present and
                        // must be an ImproperProgressActualsGroup.
                        TimelineNodeType parentType = node.Parent.Value.NodeType;
                        if (parentType.Tag != TimelineNodeType.Tags.ImproperProgressActualsGroup)
                        {
                            throw new Exception("impossible");
                        }
                        Simulation.IrregularActualsPhase phase = ((TimelineNodeType.ImproperProgressActualsGroup)parentType).item.phase;
                        // First finds the new group with the same phase tag and isStarts, then the
                        // child in it with the same code. In C# an F# option that is None is null,
                        // so the null checks here stand for IsNone.
                        FSharpOption<TimelineNode> group = SeqModule.TryFind<TimelineNode>(new MatchesActualsGroup(props, phase), TimelineModule.traverseExpandedFrontierForward(timeline, true, true, timeline.periodRoots.rawArrayUnsafe[periodId]));
                        FSharpOption<TimelineNode> found = group == null
                            ? null
                            : SeqModule.TryFind<TimelineNode>(new MatchesImproperProgressActual(props), group.Value.Children);
                        TimelineNode target;
                        // With no matching child, the period-level fallback is chosen as for a
                        // group: the phase picks the filter pair and the actual's isStart picks
                        // within it.
                        if (found != null)
                        {
                            target = found.Value;
                        }
                        else if (phase.Tag == Simulation.IrregularActualsPhase.Tags.FutureActuals)
                        {
                            target = findNodeInPeriod(nextPartitionedDataset, periodId, props.isStart ? NodeTypeFilter6.Instance : NodeTypeFilter7.Instance);
                        }
                        else
                        {
                            target = findNodeInPeriod(nextPartitionedDataset, periodId, props.isStart ? NodeTypeFilter4.Instance : NodeTypeFilter5.Instance);
                        }
                        return FSharpValueOption<TimelineNodePtr>.NewValueSome(new TimelineNodePtr(timeline, target.Id, TimelineModule.getStartInstant(target)));
                    }
                case TimelineNodeType.Tags.DurationAdjustment:
                    {
                        var props = ((TimelineNodeType.DurationAdjustment)nodeType).item;
                        // The first node passing NodeTypeFilter3 (tag 3 or 6) is taken as the
                        // adjustments' parent, and its children are searched for one on the same
                        // activity.
                        FSharpOption<TimelineNode> group = SeqModule.TryFind<TimelineNode>(new NodeTypePredicate(NodeTypeFilter3.Instance), TimelineModule.traverseExpandedFrontierForward(timeline, true, true, timeline.periodRoots.rawArrayUnsafe[periodId]));
                        FSharpOption<TimelineNode> found = group == null
                            ? null
                            : SeqModule.TryFind<TimelineNode>(new MatchesDurationAdjustment(props), group.Value.Children);
                        // When no child matches, findNodeInPeriod runs the same NodeTypeFilter3
                        // search. The target is then that same parent node if one exists, or
                        // otherwise the period's last event.
                        TimelineNode target = found != null
                            ? found.Value
                            : findNodeInPeriod(nextPartitionedDataset, periodId, NodeTypeFilter3.Instance);
                        return FSharpValueOption<TimelineNodePtr>.NewValueSome(new TimelineNodePtr(timeline, target.Id, TimelineModule.getStartInstant(target)));
                    }
                case TimelineNodeType.Tags.ScheduleRevisionGroup:
                    {
                        var visitedInstant = tnp.VisitedInstant;
                        // tryGetBatchId(node).Value requires the group node to carry a batch id,
                        // and the group's kind narrows the search inside that batch.
                        return findScheduleRevisionNodePtr(nextPartitionedDataset, periodId, visitedInstant, TimelineModule.tryGetBatchId(node).Value, ((TimelineNodeType.ScheduleRevisionGroup)nodeType).item.kind);
                    }
                case TimelineNodeType.Tags.ScheduleRevision:
                    {
                        var props = ((TimelineNodeType.ScheduleRevision)nodeType).item;
                        // First comes an exact search from the period root for the revision with
                        // the same cgc, and the resulting pointer keeps the visited instant.
                        FSharpValueOption<TimelineNodePtr> revised = Microsoft.FSharp.Core.ValueOption.Map<TimelineNode, TimelineNodePtr>(new TimelineNodePointer(nextPartitionedDataset, tnp.VisitedInstant), TimelineModule.getScheduleRevisionNodeWithKindAndTarget(props.cgc, timeline.periodRoots.rawArrayUnsafe[periodId]));
                        // The batch id and kind feed the group-level fallback below.
                        int batchId = TimelineModule.tryGetBatchId(node).Value;
                        SyntheticEventKind kind = AnnotatedSyntheticEventModule.getKind(props.cgc);
                        if (revised.IsSome)
                        {
                            return revised;
                        }
                        // With no exact revision, this falls back to the revision group of the
                        // same kind in the same batch, then to the revised node and its fallbacks.
                        return findScheduleRevisionNodePtr(nextPartitionedDataset, periodId, tnp.VisitedInstant, batchId, kind);
                    }
                default:
                    {
                        // Any other node type maps to its period's root in the new timeline.
                        TimelineNode root = timeline.periodRoots.rawArrayUnsafe[periodId];
                        return FSharpValueOption<TimelineNodePtr>.NewValueSome(new TimelineNodePtr(timeline, root.Id, tnp.VisitedInstant));
                    }
            }
        }
    }

    // from Program.StartupClosures.cs
		[Serializable]
		internal sealed class StructureChangeHandler : FSharpFunc<ScheduleStructure.StructureChangeBatch, Unit> {
			/// <summary>
			/// These fields hold the caller's own array and dictionary instances, so every Invoke
			/// writes into the same edge arrays the caller reads.
			/// </summary>
			public VertexData[] vertices;
			public OverlayEdgeStyle[] edgeStyles;
			public bool[] edgeVisibility;
			public Dictionary<int, Trees.ActivityGeometry> actGeoLookup;
			public Dictionary<int, Trees.RelationshipGeometry> relGeoLookup;

			[DebuggerNonUserCode]
			internal StructureChangeHandler(VertexData[] vertices, OverlayEdgeStyle[] edgeStyles, bool[] edgeVisibility, Dictionary<int, Trees.ActivityGeometry> actGeoLookup, Dictionary<int, Trees.RelationshipGeometry> relGeoLookup) {
				this.vertices = vertices;
				this.edgeStyles = edgeStyles;
				this.edgeVisibility = edgeVisibility;
				this.actGeoLookup = actGeoLookup;
				this.relGeoLookup = relGeoLookup;
			}

			/// <summary>
			/// Returns null, which is the C# form of F# unit. Batches are applied in the order they
			/// arrive, and a later batch overwrites an earlier style on a shared edge.
			/// </summary>
			public override Unit Invoke(ScheduleStructure.StructureChangeBatch batch) {
				cie(vertices, edgeStyles, edgeVisibility, this.actGeoLookup, this.relGeoLookup, batch);
				return null;
			}
		}

		/// <summary>
		/// ValueOption.Bind in findScheduleRevisionNodePtr uses this to turn a schedule-revised
		/// node into its revision group of the captured kind, or into ValueNone.
		/// </summary>
		[Serializable]
		internal sealed class RevisionGroupNodeOfKind : FSharpFunc<TimelineNode, FSharpValueOption<TimelineNode>> {
			public SyntheticEventKind revisionKind;

			[DebuggerNonUserCode]
			internal RevisionGroupNodeOfKind(SyntheticEventKind revisionKind) {
				this.revisionKind = revisionKind;
			}

			public override FSharpValueOption<TimelineNode> Invoke(TimelineNode revisionRootNode)
				=> TimelineModule.getScheduleRevisionGroupNodeOfKind(this.revisionKind, revisionRootNode);
		}

		/// <summary>
		/// Shared mapper for ValueOption.Map in findScheduleRevisionNodePtr and in the
		/// ScheduleRevision branch, wrapping a node of the new timeline in a pointer.
		/// </summary>
		[Serializable]
		internal sealed class TimelineNodePointer : FSharpFunc<TimelineNode, TimelineNodePtr> {
			public Da.Arrows.Core.PartitionedDataset nextPartitionedDataset;
			public int dataDate;

			[DebuggerNonUserCode]
			internal TimelineNodePointer(Da.Arrows.Core.PartitionedDataset nextPartitionedDataset, int dataDate) {
				this.nextPartitionedDataset = nextPartitionedDataset;
				this.dataDate = dataDate;
			}

			/// <summary>
			/// Every node mapped by one instance gets the same timeline and the same dataDate.
			/// Only Id varies per node.
			/// </summary>
			public override TimelineNodePtr Invoke(TimelineNode newNode)
				=> new TimelineNodePtr(this.nextPartitionedDataset.timeline, newNode.Id, this.dataDate);
		}

		/// <summary>
		/// Lifts a TimelineNodeType predicate to a node predicate, so that the NodeTypeFilter
		/// singletons and ProgressActualsAt can be passed to SeqModule.TryFind over nodes.
		/// </summary>
		[Serializable]
		internal sealed class NodeTypePredicate : FSharpFunc<TimelineNode, bool> {
			public FSharpFunc<TimelineNodeType, bool> pred;

			[DebuggerNonUserCode]
			internal NodeTypePredicate(FSharpFunc<TimelineNodeType, bool> pred) {
				this.pred = pred;
			}

			public override bool Invoke(TimelineNode node)
				=> this.pred.Invoke(node.NodeType);
		}

		[Serializable]
		internal sealed class MatchesTimelineInstant : FSharpFunc<TimelineNode, bool> {
			public TimelineInstantProps props;

			[DebuggerNonUserCode]
			internal MatchesTimelineInstant(TimelineInstantProps props) {
				this.props = props;
			}

			/// <summary>
			/// Only timeline-instant nodes (tag 1) can match, and only on instant. Every other field of
			/// the props is ignored.
			/// </summary>
			public override bool Invoke(TimelineNode node) {
				TimelineNodeType nodeType = node.NodeType;
				if (nodeType.Tag == 1) {
					TimelineInstantProps props2 = ((TimelineNodeType.TimelineInstant)nodeType).item;
					return this.props.instant == props2.instant;
				} else {
					return false;
				}
			}
		}

		/// <summary>
		/// Matches a node of any type by its start and finish instants; remapSelectedNode applies
		/// it only to the period's progressIntervals.
		/// </summary>
		[Serializable]
		internal sealed class MatchesPartition : FSharpFunc<TimelineNode, bool> {
			public SimulationEventPartition prevPartition;

			[DebuggerNonUserCode]
			internal MatchesPartition(SimulationEventPartition prevPartition) {
				this.prevPartition = prevPartition;
			}

			/// <summary>
			/// Both ends must match: an interval that kept its start but moved its finish, such as
			/// 480 to 900 against an old 480 to 960, fails.
			/// </summary>
			public override bool Invoke(TimelineNode node)
				=> this.prevPartition.Start_Minute == TimelineModule.getStartInstant(node) && this.prevPartition.Finish_Minute == TimelineModule.getFinishInstant(node);
		}

		/// <summary>
		/// Compares engine event payloads across datasets: detail comes from the previous dataset,
		/// and nextSimEvts is the new period's streamed irregular actuals, which the new nodes
		/// index into.
		/// </summary>
		[Serializable]
		internal sealed class MatchesSimulationEventDetail : FSharpFunc<TimelineNode, bool> {
			public Simulation.SimulationEventDetail detail;
			public TypedIndexArray<Simulation.SimulationEvent> nextSimEvts;

			[DebuggerNonUserCode]
			internal MatchesSimulationEventDetail(Simulation.SimulationEventDetail detail, TypedIndexArray<Simulation.SimulationEvent> nextSimEvts) {
				this.detail = detail;
				this.nextSimEvts = nextSimEvts;
			}

			public override bool Invoke(TimelineNode node) {
				TimelineNodeType nodeType = node.NodeType;
				if (nodeType.Tag == 4) {
					EngineEventProps engineProps = ((TimelineNodeType.EngineEvent)nodeType).item;
					// A node's partition names its first simulation event through Event_idx_start,
					// and only that event is compared.
					int simEvtId = engineProps.partition.Event_idx_start;
					TypedIndexArray<Simulation.SimulationEvent> x = this.nextSimEvts;
					Simulation.SimulationEvent rec = x.rawArrayUnsafe[simEvtId];
					// Compares the two payload arrays element by element, and a non-engine detail
					// at that index yields false. The cast of this.detail relies on the tag check
					// in remapSelectedNode.
					return rec.detail is Simulation.SimulationEventDetail.EngineEvent engineEvent && engineEvent.Item.AsSpan().SequenceEqual(((Simulation.SimulationEventDetail.EngineEvent)this.detail).Item);
				} else {
					// The search runs over the period's EngineEvents array, so only engine event
					// nodes are expected to reach here.
					throw new System.Exception("impossible");
				}
			}
		}

		/// <summary>
		/// Used for improper progress actuals events outside the future-actuals phase.
		/// </summary>
		[Serializable]
		internal sealed class NodeTypeFilter1 : FSharpFunc<TimelineNodeType, bool> {
			[DebuggerNonUserCode]
			internal NodeTypeFilter1() {
			}

			/// <summary>
			/// Tag 0 fails, a timeline instant passes unless it is a period start, and every other
			/// tag passes.
			/// </summary>
			public override bool Invoke(TimelineNodeType nodeType) {
				switch (nodeType.Tag) {
					case 0:
						return false;
					case 1: {
						TimelineInstantProps tiProps = ((TimelineNodeType.TimelineInstant)nodeType).item;
						return !tiProps.isPeriodStart;
					}
					default:
						return true;
				}
			}

			/// <summary>
			/// The filter is stateless, so one shared instance serves every call; the same holds
			/// for the other NodeTypeFilter classes.
			/// </summary>
			internal static readonly NodeTypeFilter1 Instance = new NodeTypeFilter1();
		}

		[Serializable]
		internal sealed class NodeTypeFilter2 : FSharpFunc<TimelineNodeType, bool> {
			[DebuggerNonUserCode]
			internal NodeTypeFilter2() {
			}

			/// <summary>
			/// Tags 3 and 6 always pass. Tag 5 passes only when phase has tag 1. All other tags fail.
			/// </summary>
			public override bool Invoke(TimelineNodeType nodeType) {
				switch (nodeType.Tag) {
					case 3:
					case 6:
						return true;
					case 5: {
						ImproperProgressActualsProps props = ((TimelineNodeType.ImproperProgressActualsEvent)nodeType).item;
						return props.phase.Tag == Simulation.IrregularActualsPhase.Tags.FutureActuals;
					}
					default:
						return false;
				}
			}

			internal static readonly NodeTypeFilter2 Instance = new NodeTypeFilter2();
		}

		/// <summary>
		/// Passes tags 3 and 6 only. remapSelectedNode uses it both to find a duration adjustment's
		/// parent and as that branch's fallback.
		/// </summary>
		[Serializable]
		internal sealed class NodeTypeFilter3 : FSharpFunc<TimelineNodeType, bool> {
			[DebuggerNonUserCode]
			internal NodeTypeFilter3() {
			}

			public override bool Invoke(TimelineNodeType nodeType) {
				switch (nodeType.Tag) {
					case 3:
					case 6:
						return true;
					default:
						return false;
				}
			}

			internal static readonly NodeTypeFilter3 Instance = new NodeTypeFilter3();
		}

		/// <summary>
		/// Used for groups and actuals outside the future-actuals phase whose isStarts or isStart
		/// is true.
		/// </summary>
		[Serializable]
		internal sealed class NodeTypeFilter4 : FSharpFunc<TimelineNodeType, bool> {
			[DebuggerNonUserCode]
			internal NodeTypeFilter4() {
			}

			/// <summary>
			/// This filter differs from NodeTypeFilter5 only on tag 7 groups: here a group in phase
			/// tag 0 passes when isStarts is true.
			/// </summary>
			public override bool Invoke(TimelineNodeType nodeType) {
				switch (nodeType.Tag) {
					case 1: {
						TimelineInstantProps props = ((TimelineNodeType.TimelineInstant)nodeType).item;
						return !props.isPeriodStart;
					}
					case 2:
					case 3:
					case 4:
						return true;
					case 7: {
						ImproperProgressActualsGroupProps groupProps = ((TimelineNodeType.ImproperProgressActualsGroup)nodeType).item;
						return groupProps.phase.Tag == 0 && groupProps.isStarts;
					}
					default:
						return false;
				}
			}

			internal static readonly NodeTypeFilter4 Instance = new NodeTypeFilter4();
		}

		/// <summary>
		/// Counterpart of NodeTypeFilter4, used when isStarts or isStart is false.
		/// </summary>
		[Serializable]
		internal sealed class NodeTypeFilter5 : FSharpFunc<TimelineNodeType, bool> {
			[DebuggerNonUserCode]
			internal NodeTypeFilter5() {
			}

			/// <summary>
			/// This filter differs from NodeTypeFilter4 only on tag 7 groups: here a group in phase
			/// tag 0 passes when isStarts is false.
			/// </summary>
			public override bool Invoke(TimelineNodeType nodeType) {
				switch (nodeType.Tag) {
					case 1: {
						TimelineInstantProps props = ((TimelineNodeType.TimelineInstant)nodeType).item;
						return !props.isPeriodStart;
					}
					case 2:
					case 3:
					case 4:
						return true;
					case 7: {
						ImproperProgressActualsGroupProps groupProps = ((TimelineNodeType.ImproperProgressActualsGroup)nodeType).item;
						return groupProps.phase.Tag == 0 && !groupProps.isStarts;
					}
					default:
						return false;
				}
			}

			internal static readonly NodeTypeFilter5 Instance = new NodeTypeFilter5();
		}

		/// <summary>
		/// Used for future-actuals groups and actuals whose isStarts or isStart is true.
		/// </summary>
		[Serializable]
		internal sealed class NodeTypeFilter6 : FSharpFunc<TimelineNodeType, bool> {
			[DebuggerNonUserCode]
			internal NodeTypeFilter6() {
			}

			/// <summary>
			/// Tags 3 and 6 pass, and so does any tag 7 group whose phase has tag 1, whatever its
			/// isStarts.
			/// </summary>
			public override bool Invoke(TimelineNodeType nodeType) {
				switch (nodeType.Tag) {
					case 3:
					case 6:
						return true;
					case 7: {
						ImproperProgressActualsGroupProps groupProps = ((TimelineNodeType.ImproperProgressActualsGroup)nodeType).item;
						return groupProps.phase.Tag == 1;
					}
					default:
						return false;
				}
			}

			internal static readonly NodeTypeFilter6 Instance = new NodeTypeFilter6();
		}

		/// <summary>
		/// Used for future-actuals groups and actuals whose isStarts or isStart is false.
		/// </summary>
		[Serializable]
		internal sealed class NodeTypeFilter7 : FSharpFunc<TimelineNodeType, bool> {
			[DebuggerNonUserCode]
			internal NodeTypeFilter7() {
			}

			/// <summary>
			/// This is the same as NodeTypeFilter6, except that a tag 7 group must also have isStarts
			/// false.
			/// </summary>
			public override bool Invoke(TimelineNodeType nodeType) {
				switch (nodeType.Tag) {
					case 3:
					case 6:
						return true;
					case 7: {
						ImproperProgressActualsGroupProps showSummaryGroupProps = ((TimelineNodeType.ImproperProgressActualsGroup)nodeType).item;
						return showSummaryGroupProps.phase.Tag == 1 && !showSummaryGroupProps.isStarts;
					}
					default:
						return false;
				}
			}

			internal static readonly NodeTypeFilter7 Instance = new NodeTypeFilter7();
		}

		/// <summary>
		/// The network's marks of a structure change batch: the edges of its relationships shown,
		/// highlighted where the batch adds them and suppressed where it removes them; a
		/// relationship folded into a chain's vertex has no edge to mark.
		/// </summary>
		internal static void cie(VertexData[] vertices, OverlayEdgeStyle[] edgeStyles, bool[] edgeVisibility, Dictionary<int, Trees.ActivityGeometry> actGeoLookup, Dictionary<int, Trees.RelationshipGeometry> relGeoLookup, ScheduleStructure.StructureChangeBatch batch) {
			// Every relationship id in the batch must be a key of relGeoLookup, because the
			// indexer throws KeyNotFoundException on a missing key.
			foreach (int rel in batch.relationships) {
				int edge;
				switch (relGeoLookup[rel]) {
					// Tree and non-tree edge ids both index the same two arrays, edgeStyles and
					// edgeVisibility.
					case Trees.RelationshipGeometry.TreeEdge treeEdge: edge = treeEdge.treeEdgeId; break;
					case Trees.RelationshipGeometry.NonTreeEdge nonTreeEdge: edge = nonTreeEdge.nonTreeEdgeId; break;
					default: continue;
				}
				// An addition is highlighted and a removal is suppressed; for example, a batch
				// with isAddition false marks each of its edges Suppressed.
				edgeStyles[edge] = batch.isAddition ? OverlayEdgeStyle.Highlight : OverlayEdgeStyle.Suppressed;
				// Visibility is set on in both cases, so a removed relationship stays drawn in its
				// suppressed style instead of vanishing.
				edgeVisibility[edge] = true;
			}
		}

		/// <summary>
		/// Matches on the start minute only, and the partition's finish is not compared.
		/// </summary>
		[Serializable]
		internal sealed class ProgressActualsAt : FSharpFunc<TimelineNodeType, bool> {
			public int instant;

			internal ProgressActualsAt(int instant) => this.instant = instant;

			/// <summary>The progress at the same instant.</summary>
			public override bool Invoke(TimelineNodeType nodeType)
				=> nodeType is TimelineNodeType.ProgressActualsEvent progress && progress.item.partition.Start_Minute == this.instant;
		}

		/// <summary>
		/// Only the activity is compared, so if several adjustments share an activity, TryFind
		/// returns the first in child order.
		/// </summary>
		[Serializable]
		internal sealed class MatchesDurationAdjustment : FSharpFunc<TimelineNode, bool> {
			public DurationAdjustmentProps props;

			internal MatchesDurationAdjustment(DurationAdjustmentProps props) => this.props = props;

			/// <summary>The remaining duration set on the same activity.</summary>
			public override bool Invoke(TimelineNode node)
				=> node.NodeType is TimelineNodeType.DurationAdjustment adjustment && adjustment.item.activity == this.props.activity;
		}

		[Serializable]
		internal sealed class MatchesActualsGroup : FSharpFunc<TimelineNode, bool> {
			public ImproperProgressActualProps props;
			public Simulation.IrregularActualsPhase phase;

			[DebuggerNonUserCode]
			internal MatchesActualsGroup(ImproperProgressActualProps props, Simulation.IrregularActualsPhase phase) {
				this.props = props;
				this.phase = phase;
			}

			public override bool Invoke(TimelineNode node) {
				TimelineNodeType nodeType = node.NodeType;
				if (nodeType.Tag == 7) {
					ImproperProgressActualsGroupProps groupProps = ((TimelineNodeType.ImproperProgressActualsGroup)nodeType).item;
					// A group matches only when both its phase (by structural equality) and its
					// isStarts flag agree with the captured values. Nodes of any type other than 7
					// never match.
					return groupProps.phase.Tag == this.phase.Tag && groupProps.isStarts == this.props.isStart;
				} else {
					return false;
				}
			}
		}

		[Serializable]
		internal sealed class MatchesImproperProgressActual : FSharpFunc<TimelineNode, bool> {
			public ImproperProgressActualProps props;

			[DebuggerNonUserCode]
			internal MatchesImproperProgressActual(ImproperProgressActualProps props) {
				this.props = props;
			}

			public override bool Invoke(TimelineNode node) {
				TimelineNodeType nodeType = node.NodeType;
				if (nodeType.Tag == 8) {
					ImproperProgressActualProps props2 = ((TimelineNodeType.ImproperProgressActual)nodeType).item;
					// The static String.Equals compares the codes ordinally, and two null codes
					// count as equal.
					return System.String.Equals(this.props.code, props2.code);
				} else {
					return false;
				}
			}
		}

    // from Program.NavigationHelpers.cs
        /// <summary>
        /// Turns a SetCurrentInstantParameter into a timeline node selection and keeps the list
        /// offset unchanged.
        /// </summary>
        internal static Msg ckc(object param, Annotations.DatasetModel<Gantt.GanttViewState> d, Unit unitVar)
        {
            // param must be a SetCurrentInstantParameter, or the cast throws InvalidCastException.
            SetCurrentInstantParameter param_1 = (SetCurrentInstantParameter)param;
            Tuple<TimelineNode, int> tuple;
            // When the move is restricted and a node is selected, the selection stays on that node
            // and only the instant moves, clamped to the node's span.
            if (param_1.restrictedToCurrentInterval)
            {
                FSharpValueOption<TimelineNodePtr> selectedNode = d.timelineState.selectedNode;
                switch (selectedNode.Tag)
                {
                    case 0:
                        // Tag 0 is ValueNone: with nothing selected the restriction cannot apply,
                        // so the node is looked up at the requested instant as in the unrestricted
                        // case.
                        tuple = new Tuple<TimelineNode, int>(getNodeFromCurrentInstant<Gantt.GanttViewState>(d, param_1.instant), param_1.instant);
                        break;
                    default:
                        {
                            TimelineNodePtr item = selectedNode.Item;
                            TimelineNode cgm = item.Node;
                            TimelineNode item1 = item.Node;
                            int instant = param_1.instant;
                            int val1 = TimelineModule.getStartInstant(cgm);
                            // Clamps the instant to the node's start and finish: for a node
                            // spanning 100 to 200, instant 250 gives max(250, 100) = 250 and then
                            // min(250, 200) = 200, while instant 50 gives 100.
                            int num = (instant >= val1) ? instant : val1;
                            instant = TimelineModule.getFinishInstant(cgm);
                            int num0 = (num <= instant) ? num : instant;
                            tuple = new Tuple<TimelineNode, int>(item1, num0);
                            break;
                        }
                }
            }
            else
            {
                tuple = new Tuple<TimelineNode, int>(getNodeFromCurrentInstant<Gantt.GanttViewState>(d, param_1.instant), param_1.instant);
            }
            TimelineNode timelineNode = tuple.Item1;
            int num3 = tuple.Item2;
            FSharpValueOption<TimelineNodePtr> egz_1 = d.timelineState.selectedNode;
            // Tag 1 is ValueSome. When the same node at the same instant is already selected, NoOp
            // is returned instead of a redundant selection message.
            if (egz_1.Tag == 1)
            {
                TimelineNodePtr item = egz_1.Item;
                if (item.NodeId == timelineNode.Id ? item.VisitedInstant == num3 : false)
                {
                    return Msg.NoOp;
                }
            }
            return Msg.NewSelectTimelineNode(FSharpValueOption<ValueTuple<FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode>>.NewValueSome(new ValueTuple<FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode>(FSharpValueOption<int>.NewValueSome(num3), false, timelineNode.Id, Controls.SuperListBoxSelectionOffsetMode.KeepOffset)));
        }

        /// <summary>
        /// Steps the rendered instant one day, hour or minute backward or forward and clamps the
        /// result to the Gantt session's current instant bounds. It then picks a node as ckc does,
        /// including the NoOp when nothing would change.
        /// </summary>
        internal static Msg ckd(object param, Model m, Annotations.DatasetModel<Gantt.GanttViewState> d, Unit unitVar)
        {
            MoveCurrentInstantParameter moveCurrentInstantParameter = (MoveCurrentInstantParameter)param;
            DateTime dateTime;
            if (moveCurrentInstantParameter.goBackward)
            {
                switch (moveCurrentInstantParameter.unit)
                {
                    case MoveCurrentInstantUnit.Day:
                        dateTime = d.timelineState.renderedInstant.AddDays(-1.0);
                        break;
                    case MoveCurrentInstantUnit.Hour:
                        dateTime = d.timelineState.renderedInstant.AddHours(-1.0);
                        break;
                    case MoveCurrentInstantUnit.Minute:
                        dateTime = d.timelineState.renderedInstant.AddMinutes(-1.0);
                        break;
                    default:
                        // Only the three units are handled, and any other value of the enum
                        // throws.
                        throw new Exception("impossible");
                }
            }
            else
            {
                switch (moveCurrentInstantParameter.unit)
                {
                    case MoveCurrentInstantUnit.Day:
                        dateTime = d.timelineState.renderedInstant.AddDays(1.0);
                        break;
                    case MoveCurrentInstantUnit.Hour:
                        dateTime = d.timelineState.renderedInstant.AddHours(1.0);
                        break;
                    case MoveCurrentInstantUnit.Minute:
                        dateTime = d.timelineState.renderedInstant.AddMinutes(1.0);
                        break;
                    default:
                        throw new Exception("impossible");
                }
            }
            // The shifted DateTime is converted to minutes from the schedule's base date. The call's
            // name allows the result to be negative, before the bounds clamp applies.
            int num = global::Drarotro.Scheduling.Calendars.dateTimeToMinForPotentialNegative(d.schedule.baseDate, dateTime);
            Controls.CoordinateInterval currentInstantBounds;
            // SessionParams must hold a value, and its currentInstantBounds limit the stepped
            // minute.
            Da.Views.GanttControlSessionParams value = m.ganttController.SessionParams.Value;
            currentInstantBounds = value.currentInstantBounds;
            int num1 = (int)currentInstantBounds.Start;
            int val = (int)currentInstantBounds.Finish;
            // Applies min with Finish first, then max with Start: with bounds 0 to 1440, a step to
            // -60 becomes 0 and a step to 1500 becomes 1440. If Start exceeded Finish, Start would
            // win.
            int val1 = (val <= num) ? val : num;
            int num2 = (num1 >= val1) ? num1 : val1;
            int num3 = num2;
            Tuple<TimelineNode, int> tuple_1;
            // As in ckc, with a selected node and the restriction on, the already-clamped minute
            // is clamped again to that node's span.
            if (moveCurrentInstantParameter.restrictedToCurrentInterval)
            {
                FSharpValueOption<TimelineNodePtr> selectedNode = d.timelineState.selectedNode;
                switch (selectedNode.Tag)
                {
                    case 0:
                        tuple_1 = new Tuple<TimelineNode, int>(getNodeFromCurrentInstant<Gantt.GanttViewState>(d, num3), num3);
                        break;
                    default:
                        {
                            TimelineNodePtr item = selectedNode.Item;
                            TimelineNode cgm = item.Node;
                            TimelineNode item1 = item.Node;
                            int instant = num3;
                            int val2 = TimelineModule.getStartInstant(cgm);
                            int num4 = (instant >= val2) ? instant : val2;
                            instant = TimelineModule.getFinishInstant(cgm);
                            int num5 = (num4 <= instant) ? num4 : instant;
                            tuple_1 = new Tuple<TimelineNode, int>(item1, num5);
                            break;
                        }
                }
            }
            else
            {
                tuple_1 = new Tuple<TimelineNode, int>(getNodeFromCurrentInstant<Gantt.GanttViewState>(d, num3), num3);
            }
            TimelineNode timelineNode = tuple_1.Item1;
            int num6 = tuple_1.Item2;
            FSharpValueOption<TimelineNodePtr> egz_1 = d.timelineState.selectedNode;
            // Same NoOp check as in ckc: an unchanged node and instant produce no selection
            // message.
            if (egz_1.Tag == 1)
            {
                TimelineNodePtr item = egz_1.Item;
                if (item.NodeId == timelineNode.Id ? item.VisitedInstant == num6 : false)
                {
                    return Msg.NoOp;
                }
            }
            return Msg.NewSelectTimelineNode(FSharpValueOption<ValueTuple<FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode>>.NewValueSome(new ValueTuple<FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode>(FSharpValueOption<int>.NewValueSome(num6), false, timelineNode.Id, Controls.SuperListBoxSelectionOffsetMode.KeepOffset)));
        }
}
