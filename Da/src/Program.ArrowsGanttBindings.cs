/*
 * Bindings that turn UI parameters and the current app state into messages, or read values for the
 * UI, without changing any state themselves. The app state pairs the program model with the
 * dataset model that holds the Gantt view state. Parameters typed as object are pattern-matched,
 * and input of an unexpected shape becomes Msg.NoOp. Many bindings wrap an ExternalMessage for the
 * arrows analysis. The rest read or set the Gantt lock and its sort, group and filter options as
 * getter and setter pairs.
 */
using System;
using Controls;
using static Da.Arrows.View;
using Da.Shared;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace Da
{
	using AppState = System.Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>;

	public static partial class Program
	{
		/// <summary>
		/// Returns ValueNone when the parameter is not an int or any modal is open. Otherwise the
		/// int tag goes into a GoToPeriodCumAccel message.
		/// </summary>
		internal static FSharpValueOption<Msg> goToPeriodCumAccel(object param, AppState state) {
			var model = state.Item1;
			if (param is int tag && model.modalDisplay.Equals(ModalDisplay.NoModal)) {
				return FSharpValueOption<Msg>.NewValueSome(Msg.NewGoToPeriodCumAccel(tag));
			}
			return FSharpValueOption<Msg>.ValueNone;
		}

		/// <summary>
		/// The state is not read, so this always jumps to the Arrows report section.
		/// </summary>
		internal static Msg goToRelationshipLagImpacts(AppState state) {
			return Msg.NewGoToReportSection(ReportSection.Arrows);
		}

		/// <summary>
		/// As with the binding above, the state is ignored and the target is always the Simulation
		/// section.
		/// </summary>
		internal static Msg goToManagementReserveInsertion(AppState state) {
			return Msg.NewGoToReportSection(ReportSection.Simulation);
		}

		/// <summary>
		/// Yields NoOp when there is no dataset, when the Overview section is showing, or when the
		/// current period has no schedule-revised event.
		/// </summary>
		internal static Msg showRevisedScheduleOnGantt(AppState state) {
			var model = state.Item1;
			if (model.dataset.IsNone) {
				return Msg.NoOp;
			}
			var d = model.dataset.Item;
			switch (d.reportData.currentSection) {
				case ReportSection.Overview:
					return Msg.NoOp;
				default:
					// Indexes the period array directly with the report's current period, with no
					// bounds check, so it must already lie within the timeline's periods.
					var nodes = System.Array.FindAll(d.partitioned.timeline.timelineEventNodesByPeriod.rawArrayUnsafe[d.reportData.__currentPeriod].Events.rawArrayUnsafe, n => n.NodeType is TimelineNodeType.ScheduleRevisedEvent);
					if (nodes.Length == 0) {
						return Msg.NoOp;
					}
					// The period's schedule-revised event (a period has at most one).
					var node = nodes[0];
					// This is always true, because FindAll kept only schedule-revised nodes, so
					// the throw below is not reached.
					if (node.NodeType is TimelineNodeType.ScheduleRevisedEvent) {
						// Switching to the Gantt comes first in the list, then the node is
						// selected at its instant, scrolling the list to the selected
						// item.
						return Msg.NewCompoundMsg(FSharpList<Msg>.Cons(
							Msg.NewSelectScreen(Screen.Gantt),
							FSharpList<Msg>.Cons(
								Msg.NewSelectTimelineNode(FSharpValueOption<ValueTuple<FSharpValueOption<int>, bool, int, SuperListBoxSelectionOffsetMode>>.NewValueSome(
									new ValueTuple<FSharpValueOption<int>, bool, int, SuperListBoxSelectionOffsetMode>(FSharpValueOption<int>.NewValueSome(TimelineModule.getStartInstant(node)), true, node.Id, SuperListBoxSelectionOffsetMode.ToSelectedItem))),
								FSharpList<Msg>.Empty
							)
						));
					}
					throw new Exception("impossible");
			}
		}

		/// <summary>
		/// Arms are tried in order. A bare int toggles that arrow, LclArrowPositions toggles the
		/// clicked arrow, and RclArrowPositions toggles the arrows connected to it.
		/// LclExpandedRowVisibility and any other input give NoOp.
		/// </summary>
		internal static Msg onArrowClicked(object args, AppState state) {
			switch (args) {
			    case int idx:
			        return Msg.NewForwardArrowsAnalysisMessage(ExternalMessage.NewToggleArrow(idx));
			    case ArrowClickedArgs {
			        clickType: ArrowClickType.LclExpandedRowVisibility
			    }:
			        return Msg.NoOp;
			    case ArrowClickedArgs {
			        clickType: ArrowClickType.LclArrowPositions,
			        clickedArrowId: var id
			    }:
			        return Msg.NewForwardArrowsAnalysisMessage(ExternalMessage.NewToggleArrow(id));
			    case ArrowClickedArgs {
			        clickType: ArrowClickType.RclArrowPositions,
			        clickedArrowId: var id
			    }:
			        return Msg.NewForwardArrowsAnalysisMessage(ExternalMessage.NewToggleConnectedArrows(id));
				default:
					return Msg.NoOp;
			}
		}

		/// <summary>
		/// The affected ids are passed through unchanged, and the collapse flag picks between
		/// CollapseRows and ExpandRows.
		/// </summary>
		internal static Msg onRowExpandedOrCollapsed(object param, AppState state) {
			if (param is SuperListBoxItemExpandedOrCollapsedByUserArgs args) {
				return args.WasItemCollapsed
					? Msg.NewForwardArrowsAnalysisMessage(ExternalMessage.NewCollapseRows(args.AffectedIds))
					: Msg.NewForwardArrowsAnalysisMessage(ExternalMessage.NewExpandRows(args.AffectedIds));
			}
			return Msg.NoOp;
		}

		/// <summary>
		/// Reads the view model straight from the dataset model instead of producing a message.
		/// </summary>
		internal static ArrowsAnalysisVM arrowsAnalysisVm(AppState state) {
			return state.Item2.arrowsAnalysis.viewModel;
		}

		/// <summary>
		/// This uses the async forwarding message, while most other arrows bindings here use the
		/// plain forward.
		/// </summary>
		internal static Msg updateArrowsAnalysis(AppState state) {
			return Msg.NewForwardArrowsAnalysisAsyncMessage(ExternalMessage.UpdateAnalysis);
		}

		internal static Msg newScenario(AppState state) {
			return Msg.NewForwardArrowsAnalysisMessage(ExternalMessage.NewScenario);
		}

		internal static Msg deleteScenario(AppState state) {
			return Msg.NewForwardArrowsAnalysisMessage(ExternalMessage.DeleteScenario);
		}

		internal static Msg demonstratePathImpact(object param, AppState state) {
			if (param is int id) {
				return Msg.NewForwardArrowsAnalysisMessage(ExternalMessage.NewDemonstratePathImpact(id));
			}
			return Msg.NoOp;
		}

		/// <summary>
		/// A non-int parameter gives NoOp. clearExpandedPath sends the same message with ValueNone.
		/// </summary>
		internal static Msg expandPath(object param, AppState state) {
			if (param is int id) {
				return Msg.NewForwardArrowsAnalysisMessage(ExternalMessage.NewExpandPath(FSharpValueOption<int>.NewValueSome(id)));
			}
			return Msg.NoOp;
		}

		internal static Msg clearExpandedPath(AppState state) {
			return Msg.NewForwardArrowsAnalysisMessage(ExternalMessage.NewExpandPath(FSharpValueOption<int>.ValueNone));
		}

		internal static Msg resetViewportX(AppState state) {
			return Msg.NewForwardArrowsAnalysisMessage(ExternalMessage.ResetViewportX);
		}

		internal static Msg selectActivity(object args, AppState state) {
			if (args is SelectActivityArgs selectArgs) {
				return Msg.NewSelectActivity(selectArgs);
			}
			return Msg.NoOp;
		}

		internal static Msg findActivity(object args, AppState state) {
			if (args is FindActivityArgs findArgs) {
				return Msg.NewFindActivity(findArgs);
			}
			return Msg.NoOp;
		}

		/// <summary>
		/// The Gantt check comes first. For example, on the Gantt screen with no modal and the lock
		/// set to true, this returns SetGanttLock(false). On the Report screen's Arrows section
		/// with no modal, it requests an async analysis update. Any other screen, section or open
		/// modal gives NoOp.
		/// </summary>
		internal static Msg toggleGanttLockOrUpdateAnalysis(AppState state) {
			var model = state.Item1;
			var datasetModel = state.Item2;
			if (model.screen.Equals(Screen.Gantt) && model.modalDisplay.Equals(ModalDisplay.NoModal)) {
				return Msg.NewSetGanttLock(!datasetModel.ganttViewState.lockFilterSortGroup);
			}
			if (
				model.screen.Equals(Screen.Report) &&
				datasetModel.reportData.currentSection == ReportSection.Arrows &&
				model.modalDisplay.Equals(ModalDisplay.NoModal)
			) {
				return Msg.NewForwardArrowsAnalysisAsyncMessage(ExternalMessage.UpdateAnalysis);
			}
			return Msg.NoOp;
		}

		internal static bool isGanttLocked(AppState state) {
			return state.Item2.ganttViewState.lockFilterSortGroup;
		}

		internal static Msg setGanttLock(bool isLocked, AppState state) {
			return Msg.NewSetGanttLock(isLocked);
		}

		/// <summary>
		/// Returns the shared ordered array itself, the same order that selectedSortFieldIndex and
		/// setSortFieldIndex use for their indexes.
		/// </summary>
		internal static ActivitySortField[] sortFields(AppState state) {
			return Gantt.orderedSortFields;
		}

		/// <summary>
		/// F# Array.findIndex throws when nothing matches, so this never returns -1. The current
		/// sort field must be one of orderedSortFields.
		/// </summary>
		internal static int selectedSortFieldIndex(AppState state) {
			var datasetModel = state.Item2;
			return ArrayModule.FindIndex(
				FSharpFunc<ActivitySortField, bool>.FromConverter(mode => mode.Equals(datasetModel.ganttViewState.filterGroupSortOptions.sortField)),
				Gantt.orderedSortFields
			);
		}

		/// <summary>
		/// An index of -1 gives NoOp. Any other index must lie within orderedSortFields, or the
		/// array access throws.
		/// </summary>
		internal static Msg setSortFieldIndex(int idx, AppState state) {
			if (idx == -1) {
				return Msg.NoOp;
			}
			return Msg.NewSetGanttSortField(Gantt.orderedSortFields[idx]);
		}

		/// <summary>
		/// This getter and the ones below read ganttViewState.filterGroupSortOptions directly. Each
		/// matching setter only sends a message carrying the new value.
		/// </summary>
		internal static bool isSortAscending(AppState state) {
			return state.Item2.ganttViewState.filterGroupSortOptions.sortAscending;
		}

		internal static Msg setSortAscending(bool isAscending, AppState state) {
			return Msg.NewSetGanttSortFieldIsAscending(isAscending);
		}

		internal static bool isGroupedByWbs(AppState state) {
			return state.Item2.ganttViewState.filterGroupSortOptions.groupByWbs;
		}

		internal static Msg setGroupedByWbs(bool isGrouped, AppState state) {
			return Msg.NewSetGanttIsGroupedByWbs(isGrouped);
		}

		internal static bool isFilteringEnabled(AppState state) {
			return state.Item2.ganttViewState.filterGroupSortOptions.enableFiltering;
		}

		internal static Msg setFilteringEnabled(bool isEnabled, AppState state) {
			return Msg.NewSetGanttIsFilteringEnabled(isEnabled);
		}

		/// <summary>
		/// Reports whether filtering needs every filter to match rather than any one.
		/// </summary>
		internal static bool mustAllFiltersMatch(AppState state) {
			return state.Item2.ganttViewState.filterGroupSortOptions.mustMatchAllFilters;
		}

		internal static Msg setMustAllFiltersMatch(bool allMustMatch, AppState state) {
			return Msg.NewSetGanttMustAllFiltersMatch(allMustMatch);
		}
	}
}
