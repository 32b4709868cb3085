/*
 * Builds hover data for activity vertices in a network view: lists of predecessor vertex and edge
 * ids, a colour and text describing an activity's date constraint, and a full activity view model.
 * CreateActivityViewModel reads schedule inputs by activity id, derives start, finish and float,
 * and fills colour and label slots according to the colour mode. For the constraint mode it calls
 * ConstraintHoverInfo, whose six-slot tuple has the same shape as its own.
 * CollectPredecessorIdPairs appends to a list the caller owns. Every lookup indexes rawArrayUnsafe
 * directly, so each id must be a valid index into its array.
 */
using Microsoft.FSharp.Core;
using System;

namespace Da
{
	public static partial class Annotations
	{
		public static partial class VertexHoverData
		{
			/// <summary>
			/// Appends to predecessorIdPairs without clearing it. Children come first, then cross
			/// predecessors, each in list order. An edge is kept only when the sign bit of its
			/// relationship's packed field is set and the child vertex is not styled
			/// RedundantRelationship. The unit argument is not read.
			/// </summary>
			internal static void CollectPredecessorIdPairs(UtilFs.Collections.TypedIndexArray<Drarotro.Scheduling.RelationshipInputs> predRelationships, Da.Shared.NetworkRenderInputs networkRendering, Trees.TreeNode treeNode, System.Collections.Generic.List<Da.Shared.VertexEdgeIdPair> predecessorIdPairs, Microsoft.FSharp.Core.Unit unitVar)
			{
				System.Collections.Generic.List<Trees.TreeEdge> edges = treeNode.children;
				System.Collections.Generic.List<Trees.TreeEdge>.Enumerator enumerator = edges.GetEnumerator();

				try
				{
					while (enumerator.MoveNext())
					{
						Trees.TreeEdge edge = enumerator.Current;
						int vertexId = edge.child.key;
						int relId = edge.relationship;
						Drarotro.Scheduling.RelationshipInputs relationship = predRelationships.rawArrayUnsafe[relId];

						// int.MinValue has only the top bit set, so this mask tests that single
						// bit of the packed field and ignores the others.
						if ((relationship.exists_ignored_hasLag_unused_isFinal_relType_id & int.MinValue) != 0 && networkRendering.VertexData[vertexId].style != Da.Shared.VertexStyle.RedundantRelationship)
						{
							predecessorIdPairs.Add(new Da.Shared.VertexEdgeIdPair(vertexId, new System.Nullable<int>(edge.id)));
						}
					}
				}
				finally
				{
					enumerator.Dispose();
				}

				// Reuses both locals for the second list; the first enumerator was already
				// disposed in the finally above.
				edges = treeNode.crossPredecessors;
				enumerator = edges.GetEnumerator();

				try
				{
					while (enumerator.MoveNext())
					{
						Trees.TreeEdge edge = enumerator.Current;
						int vertexId = edge.child.key;
						int relId = edge.relationship;
						Drarotro.Scheduling.RelationshipInputs relationship = predRelationships.rawArrayUnsafe[relId];

						// Same filter as for children, so both edge kinds are judged alike.
						if ((relationship.exists_ignored_hasLag_unused_isFinal_relType_id & int.MinValue) != 0 && networkRendering.VertexData[vertexId].style != Da.Shared.VertexStyle.RedundantRelationship)
						{
							predecessorIdPairs.Add(new Da.Shared.VertexEdgeIdPair(vertexId, new System.Nullable<int>(edge.id)));
						}
					}
				}
				finally
				{
					enumerator.Dispose();
				}
			}

			/// <summary>
			/// Fills only slot 1 (colour) and slot 6 (constraint text); slots 2 to 5 are empty
			/// strings. Every date uses the format "ddd, d-MMM-yy H:mm", which gives a short day
			/// name, the day without padding, a short month, a two-digit year and a 24-hour time.
			/// </summary>
			internal static System.ValueTuple<Da.Shared.Color, string, string, string, string, string> ConstraintHoverInfo(Drarotro.Scheduling.ScheduleInputs<Types.UnifiedCalendarVersion> inputs, int actId, Microsoft.FSharp.Core.Unit unitVar)
			{
				// Any value that is not FinishOnOrBefore is cast to StartOnOrBefore, so the helper
				// expects just those two cases.
				static string LateDateText(Drarotro.LateDateConstraint late)
				{
					if (late is Drarotro.LateDateConstraint.FinishOnOrBefore finishOnOrBefore)
					{
						return "Finish On Or Before " + finishOnOrBefore.Item.ToString("ddd, d-MMM-yy H:mm");
					}

					System.DateTime lateDate = ((Drarotro.LateDateConstraint.StartOnOrBefore)late).Item;
					return "Start On Or Before " + lateDate.ToString("ddd, d-MMM-yy H:mm");
				}

				// The colour comes from the early constraint alone. The late text is appended in
				// parentheses, giving for example "Start On Or After … (and Finish On Or Before
				// …)".
				static System.ValueTuple<Da.Shared.Color, string> EarlyWithLate(Drarotro.EarlyDateConstraint early, Drarotro.LateDateConstraint late)
				{
					if (early is Drarotro.EarlyDateConstraint.FinishOnOrAfter finishOnOrAfter)
					{
						return new System.ValueTuple<Da.Shared.Color, string>(Annotations.ActivityConstraintColors.finishOnOrAfter, $"Finish On Or After {finishOnOrAfter.Item.ToString("ddd, d-MMM-yy H:mm")} (and {LateDateText(late)})");
					}

					System.DateTime earlyDate = ((Drarotro.EarlyDateConstraint.StartOnOrAfter)early).Item;
					return new System.ValueTuple<Da.Shared.Color, string>(Annotations.ActivityConstraintColors.startOnOrAfter, $"Start On Or After {earlyDate.ToString("ddd, d-MMM-yy H:mm")} (and {LateDateText(late)})");
				}

				System.ValueTuple<Da.Shared.Color, string> colorAndText;
				UtilFs.Collections.TypedIndexArray<Drarotro.ActivityConstraint> constraints = inputs.activityConstraints;
				Drarotro.ActivityConstraint constraint = constraints.rawArrayUnsafe[actId];

				// Tags 1 to 7 pick the cases below. Any other tag, including 0, falls to the As
				// Soon As Possible default.
				switch (constraint.Tag)
				{
					case 1:
					{
						System.DateTime date = ((Drarotro.ActivityConstraint.StartOn)constraint).Item;
						colorAndText = new System.ValueTuple<Da.Shared.Color, string>(Annotations.ActivityConstraintColors.startOn, "Start On " + date.ToString("ddd, d-MMM-yy H:mm"));
						break;
					}
					case 2:
					{
						System.DateTime date = ((Drarotro.ActivityConstraint.FinishOn)constraint).Item;
						colorAndText = new System.ValueTuple<Da.Shared.Color, string>(Annotations.ActivityConstraintColors.finishOn, "Finish On " + date.ToString("ddd, d-MMM-yy H:mm"));
						break;
					}
					case 3:
					{
						System.DateTime date = ((Drarotro.ActivityConstraint.MandatoryStart)constraint).Item;
						colorAndText = new System.ValueTuple<Da.Shared.Color, string>(Annotations.ActivityConstraintColors.mandatoryStartOn, "Mandatory Start On " + date.ToString("ddd, d-MMM-yy H:mm"));
						break;
					}
					case 4:
					{
						System.DateTime date = ((Drarotro.ActivityConstraint.MandatoryFinish)constraint).Item;
						colorAndText = new System.ValueTuple<Da.Shared.Color, string>(Annotations.ActivityConstraintColors.mandatoryFinishOn, "Mandatory Finish On " + date.ToString("ddd, d-MMM-yy H:mm"));
						break;
					}
					case 5:
					{
						Drarotro.ActivityConstraint.EarlyDate earlyDate = (Drarotro.ActivityConstraint.EarlyDate)constraint;
						Drarotro.EarlyDateConstraint early = earlyDate.Item.Item1;
						Microsoft.FSharp.Core.FSharpValueOption<Drarotro.LateDateConstraint> late = earlyDate.Item.Item2;

						// Cases 5 and 6 both call EarlyWithLate when the other half is present, so
						// an early-and-late pair reads the same whichever case holds it.
						if (late.IsSome)
						{
							colorAndText = EarlyWithLate(early, late.Item);
						}
						else if (early is Drarotro.EarlyDateConstraint.FinishOnOrAfter finishOnOrAfter)
						{
							colorAndText = new System.ValueTuple<Da.Shared.Color, string>(Annotations.ActivityConstraintColors.finishOnOrAfter, "Finish On Or After " + finishOnOrAfter.Item.ToString("ddd, d-MMM-yy H:mm"));
						}
						else
						{
							System.DateTime date = ((Drarotro.EarlyDateConstraint.StartOnOrAfter)early).Item;
							colorAndText = new System.ValueTuple<Da.Shared.Color, string>(Annotations.ActivityConstraintColors.startOnOrAfter, "Start On Or After " + date.ToString("ddd, d-MMM-yy H:mm"));
						}
						break;
					}
					case 6:
					{
						Drarotro.ActivityConstraint.LateDate lateDate = (Drarotro.ActivityConstraint.LateDate)constraint;
						Drarotro.LateDateConstraint late = lateDate.Item.Item1;
						Microsoft.FSharp.Core.FSharpValueOption<Drarotro.EarlyDateConstraint> early = lateDate.Item.Item2;

						if (early.IsSome)
						{
							colorAndText = EarlyWithLate(early.Item, late);
						}
						else if (late is Drarotro.LateDateConstraint.FinishOnOrBefore)
						{
							colorAndText = new System.ValueTuple<Da.Shared.Color, string>(Annotations.ActivityConstraintColors.finishOnOrBefore, LateDateText(late));
						}
						else
						{
							colorAndText = new System.ValueTuple<Da.Shared.Color, string>(Annotations.ActivityConstraintColors.startOnOrBefore, LateDateText(late));
						}
						break;
					}
					case 7:
						colorAndText = new System.ValueTuple<Da.Shared.Color, string>(Annotations.ActivityConstraintColors.alap, "As Late As Possible");
						break;
					default:
						colorAndText = new System.ValueTuple<Da.Shared.Color, string>(Annotations.ActivityConstraintColors.asap, "As Soon As Possible");
						break;
				}

				// Slot 6 carries the text that CreateActivityViewModel reads as constraintText;
				// the empty slots keep the tuple shape shared with its other modes.
				return new System.ValueTuple<Da.Shared.Color, string, string, string, string, string>(colorAndText.Item1, "", "", "", "", colorAndText.Item2);
			}

			/// <summary>
			/// Builds the hover model for one activity. The grouping mode in model.networkViewState.colorMode picks
			/// which colour and text slots are filled. Float is the smaller of the start and finish
			/// floats.
			/// </summary>
			internal static Da.Shared.ActivityViewModel CreateActivityViewModel<TGanttViewState>(Annotations.DatasetModel<TGanttViewState> model, System.DateTime baseDate, Types.UnifiedNetwork globalNetwork, Drarotro.Scheduling.ScheduleInputs<Types.UnifiedCalendarVersion> inputs, UtilFs.Collections.TypedIndexArray<int> startFloats, UtilFs.Collections.TypedIndexArray<int> finishFloats, UtilFs.Collections.TypedIndexArray<int> actRemStarts, UtilFs.Collections.TypedIndexArray<int> actRemFinishes, Da.Shared.OverlayNodeGlowStyle glowStyle, Da.Shared.OverlayEdgeStyle predEdgeStyle, int actId)
			{
				UtilFs.Collections.TypedIndexArray<Drarotro.Scheduling.ActivityInputs> activities = inputs.activities;
				Drarotro.Scheduling.ActivityInputs activity = activities.rawArrayUnsafe[actId];

				// The low three bits of predsOffset_activityType give the activity type. Type 2
				// gets no start, marked by DateTime.MaxValue. Otherwise a recorded actual start is
				// used; int.MaxValue means none is recorded, and then the remaining start is used.
				// Both are minutes after baseDate, so actualStartR = 90 yields baseDate plus 1h30.
				System.DateTime start = (((activity.predsOffset_activityType & 7) != 2) ? ((activity.actualStartR < int.MaxValue)
					? (baseDate.AddMinutes((double)activity.actualStartR))
					: (baseDate.AddMinutes((double)actRemStarts.rawArrayUnsafe[actId]))) : (System.DateTime.MaxValue));

				// Mirrors the start rule: type 1 gets no finish, otherwise the actual finish if
				// recorded, else the remaining finish.
				System.DateTime finish = (((activity.predsOffset_activityType & 7) != 1) ? ((activity.actualFinishR < int.MaxValue)
					? (baseDate.AddMinutes((double)activity.actualFinishR))
					: (baseDate.AddMinutes((double)actRemFinishes.rawArrayUnsafe[actId]))) : (System.DateTime.MaxValue));

				// The float is the smaller of the two values. For example, a start float of 480
				// and a finish float of 120 give 120.
				int totalFloat = ((startFloats.rawArrayUnsafe[actId] < finishFloats.rawArrayUnsafe[actId]) ? (startFloats.rawArrayUnsafe[actId]) : (finishFloats.rawArrayUnsafe[actId]));
				int remainingDuration = activity.rd;
				// These flags test only the raw values, not the activity type; the type is taken
				// into account when showActualStart and showActualFinish are derived below.
				bool hasActualStart = activity.actualStartR < int.MaxValue;
				bool hasActualFinish = activity.actualFinishR < int.MaxValue;

				System.ValueTuple<Da.Shared.Color, string, string, string, string, string> hoverInfo;

				switch (model.networkViewState.colorMode.Tag)
				{
					case 1:
					{
						// The WBS node is looked up twice: the activity's node first, then the
						// node its vm.colorNodeId points to, and that second node supplies the colour and
						// labels.
						WbsTrees.WbsNodeView wbsNode = model.elementViews.wbsNodeViews.rawArrayUnsafe[model.elementViews.wbsNodeViews.rawArrayUnsafe[inputs.activityWbsNodes.rawArrayUnsafe[actId]].vm.colorNodeId];

						// Colour goes in slot 1, the WBS code in slot 2 and the node name in slot
						// 3.
						hoverInfo = new System.ValueTuple<Da.Shared.Color, string, string, string, string, string>(wbsNode.vm.color, wbsNode.code, wbsNode.vm.name, "", "", "");
						break;
					}
					case 2:
					{
						// Two lookups: the activity's calendarId selects a calendar version, and
						// that version's id selects the calendar view. The view's gws colour fills
						// slot 1 and its version name fills slot 4.
						Types.CalendarView calendar = model.elementViews.calendarViews.rawArrayUnsafe[(inputs.calendarVersions.rawArrayUnsafe[activity.calendarId]).id];

						hoverInfo = new System.ValueTuple<Da.Shared.Color, string, string, string, string, string>(calendar.gws, "", "", calendar.gwr.verName, "", "");
						break;
					}
					case 3:
						// Passes null for the unit argument, which ConstraintHoverInfo does not
						// read.
						hoverInfo = Annotations.VertexHoverData.ConstraintHoverInfo(inputs, actId, null);
						break;
					case 4:
						// Modes 4 and 5 colour by the start or finish date through timeColorer,
						// with its label placed in slot 5. A MaxValue date from the type rule
						// above is passed through unchanged.
						hoverInfo = new System.ValueTuple<Da.Shared.Color, string, string, string, string, string>(model.elementViews.timeColorer.GetColor(start), "", "", "", model.elementViews.timeColorer.GetLabel(start), "");
						break;
					case 5:
						hoverInfo = new System.ValueTuple<Da.Shared.Color, string, string, string, string, string>(model.elementViews.timeColorer.GetColor(finish), "", "", "", model.elementViews.timeColorer.GetLabel(finish), "");
						break;
					default:
						// Tag 0 and any unknown mode give gray with every text slot empty.
						hoverInfo = new System.ValueTuple<Da.Shared.Color, string, string, string, string, string>(Helpers.Colors.gray, "", "", "", "", "");
						break;
				}

				Da.Shared.Color color = hoverInfo.Item1;
				string firstText = hoverInfo.Item2;
				string secondText = hoverInfo.Item3;
				string thirdText = hoverInfo.Item4;
				// Slot 5 is not copied into a local here.
				string constraintText = hoverInfo.Item6;

				bool isActivityToFind = false;
				Microsoft.FSharp.Core.FSharpValueOption<Annotations.ActivityToFind> activityToFind = model.activityFind.activityToFind;

				// Only a search target of tag 1 carries an activity id. A match also requires
				// model.activityFind.isFindActive to be true.
				if (activityToFind.IsSome && activityToFind.Item.Handle.Tag == 1)
				{
					int foundActId = activityToFind.Item.Handle.Item;
					isActivityToFind = model.activityFind.isFindActive && actId == foundActId;
				}

				// Codes are indexed by actId directly. Names go through inputs.activityNames,
				// which maps actId to an index in the global name table.
				string activityCode = globalNetwork.activityCodes.rawArrayUnsafe[actId];
				string activityName = globalNetwork.activityNames.rawArrayUnsafe[inputs.activityNames.rawArrayUnsafe[actId]];

				// An activity whose type forces MaxValue never shows an actual date, even if one
				// is recorded.
				bool showActualStart = hasActualStart && !System.DateTime.Equals(start, System.DateTime.MaxValue);
				bool showActualFinish = hasActualFinish && !System.DateTime.Equals(finish, System.DateTime.MaxValue);

				// actId is wrapped in ValueSome, so every model built here carries an activity id.
				return new Da.Shared.ActivityViewModel(Microsoft.FSharp.Core.FSharpValueOption<int>.NewValueSome(actId), activityCode, activityName, color, firstText, secondText, thirdText, constraintText, start, finish, showActualStart, showActualFinish, totalFloat, remainingDuration, glowStyle, predEdgeStyle, isActivityToFind);
			}
		}
	}
}
