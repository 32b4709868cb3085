using System;
using System.Collections.Generic;
using System.Diagnostics;
using Da.Arrows.Core;
using Da.Shared;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Drarotro;
using Drarotro.Scheduling;
using UtilFs.Collections;
using Color = Da.Shared.Color;

namespace Da {
	public static partial class Program {
		/// <summary>
		/// This wraps the pane-state deserializer as an F# function value. It holds no state, so
		/// the one shared Instance can be reused everywhere.
		/// </summary>
		[Serializable]
		internal sealed class ScreenPaneStateDeserializer : FSharpFunc<string, FSharpValueOption<ScreenPaneState>> {
			[DebuggerNonUserCode]
			internal ScreenPaneStateDeserializer() {
			}

			public override FSharpValueOption<ScreenPaneState> Invoke(string str)
				=> Serialization.ScreenPaneState.deserialize(str);

			internal static readonly ScreenPaneStateDeserializer Instance = new ScreenPaneStateDeserializer();
		}

		[Serializable]
		internal sealed class ScreenPaneStateDeserializer2 : FSharpFunc<string, FSharpValueOption<ScreenPaneState>> {
			[DebuggerNonUserCode]
			internal ScreenPaneStateDeserializer2() {
			}

			public override FSharpValueOption<ScreenPaneState> Invoke(string str)
				=> Serialization.ScreenPaneState.deserialize(str);

			internal static readonly ScreenPaneStateDeserializer2 Instance = new ScreenPaneStateDeserializer2();
		}

		[Serializable]
		internal sealed class ScreenPaneStateDeserializer3 : FSharpFunc<string, FSharpValueOption<ScreenPaneState>> {
			[DebuggerNonUserCode]
			internal ScreenPaneStateDeserializer3() {
			}

			public override FSharpValueOption<ScreenPaneState> Invoke(string str)
				=> Serialization.ScreenPaneState.deserialize(str);

			internal static readonly ScreenPaneStateDeserializer3 Instance = new ScreenPaneStateDeserializer3();
		}

		/// <summary>
		/// This wraps the Gantt column deserializer as an F# function value. It is stateless and
		/// shared through Instance.
		/// </summary>
		[Serializable]
		internal sealed class GanttColumnsDeserializer : FSharpFunc<string, FSharpValueOption<GanttColumn[]>> {
			[DebuggerNonUserCode]
			internal GanttColumnsDeserializer() {
			}

			public override FSharpValueOption<GanttColumn[]> Invoke(string str)
				=> Serialization.GanttColumns.deserialize(str);

			internal static readonly GanttColumnsDeserializer Instance = new GanttColumnsDeserializer();
		}

		[Serializable]
		internal sealed class InitialMessageAsync : FSharpFunc<Unit, FSharpAsync<Msg>> {
			[DebuggerNonUserCode]
			internal InitialMessageAsync() {
			}

			public override FSharpAsync<Msg> Invoke(Unit x)
				=> cic(cib(x));

			internal static readonly InitialMessageAsync Instance = new InitialMessageAsync();
		}

		[Serializable]
		internal sealed class IdentityMessage : FSharpFunc<Msg, Msg> {
			[DebuggerNonUserCode]
			internal IdentityMessage() {
			}

			/// <summary>
			/// The message is returned unchanged, for places that expect a message-mapping
			/// function.
			/// </summary>
			public override Msg Invoke(Msg x)
				=> x;

			internal static readonly IdentityMessage Instance = new IdentityMessage();
		}

		[Serializable]
		internal sealed class ErrorOccurredMessage : FSharpFunc<Exception, Msg> {
			[DebuggerNonUserCode]
			internal ErrorOccurredMessage() {
			}

			/// <summary>
			/// Any exception is turned into an ErrorOccurred message rather than being rethrown.
			/// </summary>
			public override Msg Invoke(Exception exn)
				=> Msg.NewErrorOccurred(exn);

			internal static readonly ErrorOccurredMessage Instance = new ErrorOccurredMessage();
		}

		[Serializable]
		internal sealed class ActivityGeometryId : FSharpFunc<Trees.ActivityGeometry, int> {
			[DebuggerNonUserCode]
			internal ActivityGeometryId() {
			}

			/// <summary>
			/// This projects a geometry to its gow value, for use as a key or sort value.
			/// </summary>
			public override int Invoke(Trees.ActivityGeometry geom)
				=> geom.gow;

			internal static readonly ActivityGeometryId Instance = new ActivityGeometryId();
		}

		[Serializable]
		internal sealed class ActivityGeometryId2 : FSharpFunc<Trees.ActivityGeometry, int> {
			[DebuggerNonUserCode]
			internal ActivityGeometryId2() {
			}

			public override int Invoke(Trees.ActivityGeometry geom)
				=> geom.gow;

			internal static readonly ActivityGeometryId2 Instance = new ActivityGeometryId2();
		}

		[Serializable]
		internal sealed class StructureChangeHandler : FSharpFunc<ScheduleStructure.StructureChangeBatch, Unit> {
			public VertexData[] vertices;
			public EdgeStyle[] edgeStyles;
			public bool[] edgeVisibility;
			public Dictionary<int, Trees.ActivityGeometry> actGeoLookup;
			public Dictionary<int, Trees.RelationshipGeometry> relGeoLookup;

			/// <summary>
			/// The arrays and dictionaries are stored by reference, so every batch handled here
			/// works on the caller's own instances.
			/// </summary>
			[DebuggerNonUserCode]
			internal StructureChangeHandler(VertexData[] vertices, EdgeStyle[] edgeStyles, bool[] edgeVisibility, Dictionary<int, Trees.ActivityGeometry> actGeoLookup, Dictionary<int, Trees.RelationshipGeometry> relGeoLookup) {
				this.vertices = vertices;
				this.edgeStyles = edgeStyles;
				this.edgeVisibility = edgeVisibility;
				this.actGeoLookup = actGeoLookup;
				this.relGeoLookup = relGeoLookup;
			}

			public override Unit Invoke(ScheduleStructure.StructureChangeBatch batch) {
				cie(vertices, edgeStyles, edgeVisibility, this.actGeoLookup, this.relGeoLookup, batch);
				// F# unit is represented as null in .NET, so null is the only value this can
				// return.
				return null;
			}
		}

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

		[Serializable]
		internal sealed class TimelineNodePointer : FSharpFunc<TimelineNode, TimelineNodePtr> {
			public PartitionedDataset nextPartitionedDataset;
			public int dataDate;

			[DebuggerNonUserCode]
			internal TimelineNodePointer(PartitionedDataset nextPartitionedDataset, int dataDate) {
				this.nextPartitionedDataset = nextPartitionedDataset;
				this.dataDate = dataDate;
			}

			/// <summary>
			/// Every node mapped by one instance gets the same dataset fqb and the same dataDate.
			/// Only cge varies per node.
			/// </summary>
			public override TimelineNodePtr Invoke(TimelineNode newNode)
				=> new TimelineNodePtr(this.nextPartitionedDataset.fqb, newNode.cge, this.dataDate);
		}

		[Serializable]
		internal sealed class NodeTypePredicate : FSharpFunc<TimelineNode, bool> {
			public FSharpFunc<TimelineNodeType, bool> pred;

			[DebuggerNonUserCode]
			internal NodeTypePredicate(FSharpFunc<TimelineNodeType, bool> pred) {
				this.pred = pred;
			}

			public override bool Invoke(TimelineNode node)
				=> this.pred.Invoke(node.cgf);
		}

		[Serializable]
		internal sealed class MatchesTimelineInstant : FSharpFunc<TimelineNode, bool> {
			public TimelineInstantProps props;

			[DebuggerNonUserCode]
			internal MatchesTimelineInstant(TimelineInstantProps props) {
				this.props = props;
			}

			/// <summary>
			/// Only timeline-instant nodes (tag 1) can match, and only on cdm. Every other field of
			/// the props is ignored.
			/// </summary>
			public override bool Invoke(TimelineNode node) {
				TimelineNodeType nodeType = node.cgf;
				if (nodeType.Tag == 1) {
					TimelineInstantProps props2 = ((TimelineNodeType.TimelineInstant)nodeType).item;
					return this.props.cdm == props2.cdm;
				} else {
					return false;
				}
			}
		}

		[Serializable]
		internal sealed class MatchesPartition : FSharpFunc<TimelineNode, bool> {
			public SimulationEventPartition prevPartition;

			[DebuggerNonUserCode]
			internal MatchesPartition(SimulationEventPartition prevPartition) {
				this.prevPartition = prevPartition;
			}

			/// <summary>
			/// The start and finish instants must both equal the partition's. A node that shares
			/// only one end does not match.
			/// </summary>
			public override bool Invoke(TimelineNode node)
				=> this.prevPartition.ccq == TimelineModule.getStartInstant(node) && this.prevPartition.ccr == TimelineModule.getFinishInstant(node);
		}

		[Serializable]
		internal sealed class MatchesSimulationEventDetail : FSharpFunc<TimelineNode, bool> {
			public Simulation.SimulationEventDetail detail;
			public TypedIndexArray<Simulation.SimulationEvent> nextSimEvts;

			[DebuggerNonUserCode]
			internal MatchesSimulationEventDetail(Simulation.SimulationEventDetail detail, TypedIndexArray<Simulation.SimulationEvent> nextSimEvts) {
				this.detail = detail;
				this.nextSimEvts = nextSimEvts;
			}

			/// <summary>
			/// This predicate only handles engine-event nodes (tag 4). Any other node type throws,
			/// so callers must pass only nodes already narrowed to that type.
			/// </summary>
			public override bool Invoke(TimelineNode node) {
				TimelineNodeType nodeType = node.cgf;
				if (nodeType.Tag == 4) {
					EngineEventProps engineProps = ((TimelineNodeType.EngineEvent)nodeType).item;
					int simEvtId = engineProps.ceh.ccs;
					TypedIndexArray<Simulation.SimulationEvent> x = this.nextSimEvts;
					Simulation.SimulationEvent rec = x.rawArrayUnsafe[simEvtId];
					// The simulation event is looked up in nextSimEvts by the id held on the node.
					// A match is decided by F# structural equality of its detail against the
					// captured detail.
					return rec.ghq.Equals(this.detail, LanguagePrimitives.GenericEqualityComparer);
				} else {
					throw new System.Exception("impossible");
				}
			}
		}

		[Serializable]
		internal sealed class NodeTypeFilter1 : FSharpFunc<TimelineNodeType, bool> {
			[DebuggerNonUserCode]
			internal NodeTypeFilter1() {
			}

			/// <summary>
			/// Tag 0 is always excluded. Tag 1 passes only when its cdn tag is non-zero. Every
			/// other tag passes.
			/// </summary>
			public override bool Invoke(TimelineNodeType nodeType) {
				switch (nodeType.Tag) {
					case 0:
						return false;
					case 1: {
						TimelineInstantProps tiProps = ((TimelineNodeType.TimelineInstant)nodeType).item;
						return tiProps.cdn.Tag != 0;
					}
					default:
						return true;
				}
			}

			internal static readonly NodeTypeFilter1 Instance = new NodeTypeFilter1();
		}

		[Serializable]
		internal sealed class NodeTypeFilter2 : FSharpFunc<TimelineNodeType, bool> {
			[DebuggerNonUserCode]
			internal NodeTypeFilter2() {
			}

			/// <summary>
			/// Tags 3 and 6 always pass. Tag 5 passes only when cem has tag 1. All other tags fail.
			/// </summary>
			public override bool Invoke(TimelineNodeType nodeType) {
				switch (nodeType.Tag) {
					case 3:
					case 6:
						return true;
					case 5: {
						ImproperProgressActualProps props = ((TimelineNodeType.ImproperProgressActualsEvent)nodeType).item;
						return props.cem.Tag == 1;
					}
					default:
						return false;
				}
			}

			internal static readonly NodeTypeFilter2 Instance = new NodeTypeFilter2();
		}

		[Serializable]
		internal sealed class NodeTypeFilter3 : FSharpFunc<TimelineNodeType, bool> {
			[DebuggerNonUserCode]
			internal NodeTypeFilter3() {
			}

			/// <summary>
			/// Only tags 3 and 6 pass.
			/// </summary>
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

		[Serializable]
		internal sealed class NodeTypeFilter4 : FSharpFunc<TimelineNodeType, bool> {
			[DebuggerNonUserCode]
			internal NodeTypeFilter4() {
			}

			/// <summary>
			/// This filter differs from NodeTypeFilter5 only on tag 7 groups: here a group in phase
			/// tag 0 passes when cev is true.
			/// </summary>
			public override bool Invoke(TimelineNodeType nodeType) {
				switch (nodeType.Tag) {
					case 1: {
						TimelineInstantProps props = ((TimelineNodeType.TimelineInstant)nodeType).item;
						return props.cdo;
					}
					case 2:
					case 3:
					case 4:
						return true;
					case 7: {
						ImproperProgressActualsGroupProps groupProps = ((TimelineNodeType.ImproperProgressActualsGroup)nodeType).item;
						return groupProps.ceu.Tag == 0 && groupProps.cev;
					}
					default:
						return false;
				}
			}

			internal static readonly NodeTypeFilter4 Instance = new NodeTypeFilter4();
		}

		[Serializable]
		internal sealed class NodeTypeFilter5 : FSharpFunc<TimelineNodeType, bool> {
			[DebuggerNonUserCode]
			internal NodeTypeFilter5() {
			}

			/// <summary>
			/// This filter differs from NodeTypeFilter4 only on tag 7 groups: here a group in phase
			/// tag 0 passes when cev is false.
			/// </summary>
			public override bool Invoke(TimelineNodeType nodeType) {
				switch (nodeType.Tag) {
					case 1: {
						TimelineInstantProps props = ((TimelineNodeType.TimelineInstant)nodeType).item;
						return props.cdo;
					}
					case 2:
					case 3:
					case 4:
						return true;
					case 7: {
						ImproperProgressActualsGroupProps groupProps = ((TimelineNodeType.ImproperProgressActualsGroup)nodeType).item;
						return groupProps.ceu.Tag == 0 && !groupProps.cev;
					}
					default:
						return false;
				}
			}

			internal static readonly NodeTypeFilter5 Instance = new NodeTypeFilter5();
		}

		[Serializable]
		internal sealed class NodeTypeFilter6 : FSharpFunc<TimelineNodeType, bool> {
			[DebuggerNonUserCode]
			internal NodeTypeFilter6() {
			}

			/// <summary>
			/// Tags 3 and 6 pass, and so does any tag 7 group whose phase has tag 1, whatever its
			/// cev.
			/// </summary>
			public override bool Invoke(TimelineNodeType nodeType) {
				switch (nodeType.Tag) {
					case 3:
					case 6:
						return true;
					case 7: {
						ImproperProgressActualsGroupProps groupProps = ((TimelineNodeType.ImproperProgressActualsGroup)nodeType).item;
						return groupProps.ceu.Tag == 1;
					}
					default:
						return false;
				}
			}

			internal static readonly NodeTypeFilter6 Instance = new NodeTypeFilter6();
		}

		[Serializable]
		internal sealed class NodeTypeFilter7 : FSharpFunc<TimelineNodeType, bool> {
			[DebuggerNonUserCode]
			internal NodeTypeFilter7() {
			}

			/// <summary>
			/// This is the same as NodeTypeFilter6, except that a tag 7 group must also have cev
			/// false.
			/// </summary>
			public override bool Invoke(TimelineNodeType nodeType) {
				switch (nodeType.Tag) {
					case 3:
					case 6:
						return true;
					case 7: {
						ImproperProgressActualsGroupProps showSummaryGroupProps = ((TimelineNodeType.ImproperProgressActualsGroup)nodeType).item;
						return showSummaryGroupProps.ceu.Tag == 1 && !showSummaryGroupProps.cev;
					}
					default:
						return false;
				}
			}

			internal static readonly NodeTypeFilter7 Instance = new NodeTypeFilter7();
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
				TimelineNodeType nodeType = node.cgf;
				if (nodeType.Tag == 7) {
					ImproperProgressActualsGroupProps groupProps = ((TimelineNodeType.ImproperProgressActualsGroup)nodeType).item;
					// A group matches only when both its phase (by structural equality) and its
					// cev flag agree with the captured values. Nodes of any type other than 7
					// never match.
					return groupProps.ceu.Equals(this.phase, LanguagePrimitives.GenericEqualityComparer) && groupProps.cev == this.props.cey;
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
				TimelineNodeType nodeType = node.cgf;
				if (nodeType.Tag == 8) {
					ImproperProgressActualProps props2 = ((TimelineNodeType.ImproperProgressActual)nodeType).item;
					// The static String.Equals compares ordinally and accepts null, so two nulls
					// count as a match.
					return System.String.Equals(this.props.cfd, props2.cfd);
				} else {
					return false;
				}
			}
		}
	}
}
