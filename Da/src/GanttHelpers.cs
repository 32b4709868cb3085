/*
 * Helpers for a Gantt view cover several jobs: translating between row ids and activity ids,
 * selecting and stepping through rows, pushing a new dataset into the detail managers after
 * reanalysis, toggling built-in filters, and naming exported schedule files. Whether a row id
 * means an activity id depends on the session repository's isUsingWbs flag. In flat mode the two
 * ids are equal. In WBS mode a row id indexes the unification tree's rowDirectory, where an actId
 * of int.MinValue marks a WBS node row rather than an activity row. Most methods take a
 * GanttViewState and return a new one that copies every field except those they change. Along the
 * way they update managers and the controller in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using static Da.Arrows.Core;
using Da.Views;
using UtilFs;
using Da.Shared;
using Controls;
using static Da.Simulation;
using Drarotro.Scheduling;
using System.Collections;

namespace Da
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class Gantt
    {
        //Setting Keys
        public const string GanttShowDelayAnnotationsSetting = "gantt show delay annotations";
        public const string GanttShowExceptionLinesSetting = "gantt show exception lines";
        public const string GanttSortFieldSetting = "gantt sort field";
        public const string GanttSortFieldIsAscendingSetting = "gantt sort field is ascending";
        public const string GanttIsGroupedByWbsSetting = "gantt is grouped by wbs";
        public const string GanttIsFilteringEnabledSetting = "gantt filtering enabled";
        public const string GanttMustMatchAllFiltersSetting = "gantt filtering must match all";
        public const string GanttBuiltInFilterDrivingPathSetting = "gantt built-in filter: driving path";
        public const string GanttBuiltInFilterDrivingPathPeriodSetting = "gantt built-in filter: any driving path in period";
        public const string GanttBuiltInFilterDrivingPathAllPeriodsSetting = "gantt built-in filter: any driving path in all periods";
        public const string GanttBuiltInFilterCriticalSetting = "gantt built-in filter: critical";
        public const string GanttBuiltInFilterNearCriticalSetting = "gantt built-in filter: near-critical";
        public const string GanttBuiltInFilterNonCriticalSetting = "gantt built-in filter: non-critical";
        public const string GanttBuiltInFilterUnstartedSetting = "gantt built-in filter: unstarted";
        public const string GanttBuiltInFilterInProgressSetting = "gantt built-in filter: in-progress";
        public const string GanttBuiltInFilterCompleteSetting = "gantt built-in filter: complete";
        public const string GanttCollapsedWbsIdsSetting = "gantt collapsed wbs ids";
        /// <summary>
        /// The keys from here down store export choices: the last directory used and which kind of
        /// export was last chosen.
        /// </summary>
        public const string GanttLastSuccessfulExportDirectory = "gantt last export directory";
        public const string GanttLastExportModeWasSelectedTimelineNode = "gantt export mode was selected timeline node";
        public const string GanttLastExportContainedPeriodStart = "gantt export period start";
        public const string GanttLastExportContainedHalfStep = "gantt export halfstep";

        /// <summary>
        /// Reads Internal.Gantt.DefaultSortFields on every access, so callers see whatever array
        /// that member holds at the time.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        public static ActivitySortField[] orderedSortFields => Internal.Gantt.DefaultSortFields;

        /// <summary>Get the activity ID from the row ID.  The activity ID may be ValueNone if
        ///          the row ID happens to correspond to a WBS node (i.e. no activity ID exists).</summary>
        public static FSharpValueOption<int> getActIdFromRowId(
            GanttController controller, GanttWbsActivityUnificationTree wbsUnificationTree, int rowId)
        {
            // Without session parameters there is no repository, so there is no way to tell which
            // id scheme the rows use, and no mapping is returned.
            if (!controller.SessionParams.HasValue)
            {
                return FSharpValueOption<int>.ValueNone;
            }

            var sessionParams = controller.SessionParams.Value;
            // The repository is cast to GanttDataRepository; a repository of any other type makes
            // the cast throw.
            var repository = (GanttDataRepository)sessionParams.repository;
            if (repository.isUsingWbs)
            {
                // rowId must be a valid index into rowDirectory, because plain array indexing
                // throws for an out-of-range value. For example, if rowDirectory[3] is a WBS node,
                // its actId is int.MinValue and ValueNone comes back.
                ActivityOrWbsNode n = wbsUnificationTree.rowDirectory.rawArrayUnsafe[rowId];
                return (n.actId == int.MinValue) ? FSharpValueOption<int>.ValueNone : FSharpValueOption<int>.NewValueSome(n.actId);
            }
            else
            {
                // In flat mode each row stands for the activity with the same number, so row 7
                // yields activity 7.
                return FSharpValueOption<int>.NewValueSome(((int)rowId));
            }
        }

        /// <summary>
        /// This is the inverse of getActIdFromRowId. In WBS mode it scans rowDirectory linearly for
        /// the first matching entry, so its cost grows with the number of rows. actId must be a
        /// valid index into scheduleInputs.activities.
        /// </summary>
        public static FSharpValueOption<int> getRowIdFromActId<T>(
            GanttController controller, GanttWbsActivityUnificationTree wbsUnificationTree, 
            ScheduleInputs<T> scheduleInputs, int actId)
        {
            if (!controller.SessionParams.HasValue)
            {
                return FSharpValueOption<int>.ValueNone;
            }

            var sessionParams = controller.SessionParams.Value;
            var repository = (GanttDataRepository)sessionParams.repository;
            if (repository.isUsingWbs)
            {
                var rows = wbsUnificationTree.rowDirectory;

                ActivityInputs activity = scheduleInputs.activities.rawArrayUnsafe[actId];

                FSharpValueOption<int> rowIndex;
                // This tests the highest bit (the int.MinValue mask) of exists_activityConstraint.
                // When that bit is set, a row matches only if it carries both this actId and the
                // WBS node that activityWbsNodes lists for the activity. Any other row with the
                // same actId is then skipped.
                if ((activity.exists_activityConstraint & int.MinValue) != 0)
                {
                    int wbsNodeId = scheduleInputs.activityWbsNodes.rawArrayUnsafe[actId];
                    // TryFindIndex gives the first index whose entry satisfies the predicate, or
                    // none. That none becomes ValueNone when no row carries the activity.
                    rowIndex = UtilFs.Option.toValueOption(
                        Microsoft.FSharp.Collections.ArrayModule.TryFindIndex(
                            FSharpFunc<ActivityOrWbsNode, bool>.FromConverter(
                                node => node.actId == actId && node.wbsNode == wbsNodeId),
                            rows.rawArrayUnsafe));
                }
                else
                {
                    // Without the bit set, the first row carrying the actId wins, whatever WBS
                    // node it sits under.
                    rowIndex = UtilFs.Option.toValueOption(
                        Microsoft.FSharp.Collections.ArrayModule.TryFindIndex(
                            FSharpFunc<ActivityOrWbsNode, bool>.FromConverter(
                                node => node.actId == actId),
                            rows.rawArrayUnsafe));
                }

                return Microsoft.FSharp.Core.ValueOption.Map(FSharpFunc<int, int>.FromConverter(i => i), rowIndex);
            }
            else
            {
                // In flat mode the activity id is returned as the row id without checking that
                // such a row exists.
                return FSharpValueOption<int>.NewValueSome(((int)actId));
            }
        }

        /// <summary>
        /// Reports false when no session exists, so callers treat an unloaded Gantt as flat.
        /// </summary>
        public static bool isGroupingByWbs(GanttController controller)
        {
            if (!controller.SessionParams.HasValue) return false;

            var sessionParams = controller.SessionParams.Value;
            var repository = (GanttDataRepository)sessionParams.repository;
            return repository.isUsingWbs;
        }

        /// <summary>
        /// Unlike the other helpers, this one reads SessionParams.Value without a HasValue check
        /// whenever a timeline pointer is given. A session must therefore exist in that case. The
        /// same viewState instance is returned on both paths; only the managers it references
        /// change.
        /// </summary>
        public static GanttViewState updateViewStateAfterReanalysis(GanttController controller,
        PartitionedDataset partitioned, FSharpValueOption<TimelineEventPtr> timelineEvtPtr, GanttViewState viewState)
        {
            // Request processing restarts before the pointer check, so it resumes even when no
            // timeline event is selected.
            viewState.structureProcessor.StartProcessingRequests();

            // With no timeline event there is no simulation pointer to give the repository and
            // managers, so they keep their previous data.
            if (timelineEvtPtr.IsNone)
            {
                return viewState;
            }
            else
            {
                // The timeline pointer is resolved against the new dataset's simulations.
                // Everything below then shares one simulation pointer.
                var simEventPtr = TimelineModule.convertToSimPtr(partitioned.simulated.simulations, timelineEvtPtr.Value);
                var repository = (GanttDataRepository)controller.SessionParams.Value.repository;
                // The repository is updated first; then each of the five managers receives the
                // same dataset and pointer.
                repository.UpdateData(partitioned, simEventPtr);
                viewState.selectedActivityDetailsManager.UpdateDataset(partitioned, simEventPtr);
                viewState.predsTableManager.UpdateDataset(partitioned, simEventPtr);
                viewState.succsTableManager.UpdateDataset(partitioned, simEventPtr);
                viewState.selectedWbsNodeDetailsManager.UpdateDataset(partitioned, simEventPtr);
                viewState.scheduleDetailsManager.UpdateDataset(partitioned, simEventPtr);

                return viewState;
            }
        }

        /// <summary>
        /// Exposes the critical-interval queue held in Internal.Gantt as a property that reads it
        /// on every access.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        public static Queue<List<CriticalInterval>> updateGanttMergeQueue => Internal.Gantt.CriticalIntervalQueue;

        /// <summary>
        /// Exposes Internal.Gantt.TrackedObjects the same way, as a set of arbitrary objects.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        public static HashSet<object> updateGanttBorrowedBuffers => Internal.Gantt.TrackedObjects;

        //Generalized row selection that discards selection offset mode when appropriate
        public static GanttViewState selectRow(
                ScheduleCaching.ScheduleInputsOutputsCache inputsOutputsCache,
                PartitionedDataset partitioned,
                SimulationPtr simEventPtr,
                GanttViewState viewState,
                GanttController ganttController,
                GanttSlimController ganttSlimController,
                SuperListBoxSelectionOffsetMode selectionOffsetMode,
                FSharpValueOption<int> rowId)
        {
            // ValueOption equality compares contents. Re-selecting the current row, or clearing
            // when nothing is selected, returns at once without touching the controller or any
            // manager.
            if (viewState.selectedRow.Equals(rowId))
            {
                return viewState;
            }
            else if (rowId.IsSome)
            {
                // In the GanttViewState constructor calls below, positions 18 to 21 are
                // selectedRow, selectedActivity, selectedActivitySubView and selectedWbsNode.
                // Keeping that order matters, because the ints would still compile if swapped.
                int r = rowId.Value;

                // Without a session the repository cannot be reached, so the selection is left
                // unchanged and the controller is not told.
                if (!ganttController.SessionParams.HasValue)
                {
                    return viewState;
                }

                var repository = (GanttDataRepository)ganttController.SessionParams.Value.repository;
                if (repository.isUsingWbs)
                {
                    var rows = viewState.wbsActivityUnificationTree.rowDirectory;
                    ActivityOrWbsNode n = rows.rawArrayUnsafe[r];
                    // This is an activity row. For example, row 3 with actId 12 gives selectedRow
                    // 3, selectedActivity 12 and selectedWbsNode ValueNone after selectActivity
                    // has run.
                    if (n.actId != int.MinValue)
                    {
                        selectActivity(inputsOutputsCache, partitioned, simEventPtr, viewState, ganttSlimController, n.actId);

                        viewState = new GanttViewState(viewState.lockFilterSortGroup, viewState.filterGroupSortOptions, viewState.structureProcessor, viewState.selectedActivityDetailsManager, viewState.predsTableManager, viewState.succsTableManager, viewState.selectedWbsNodeDetailsManager, viewState.scheduleDetailsManager, viewState.wbsActivityUnificationTree, 
                        viewState.wbsDrivingPathBufferPool, viewState.wbsDrivingPathRenderBuffers, viewState.showHistoryAnnotations, viewState.showExceptionLines, viewState.expandAllCommand, viewState.collapseAllCommand, viewState.collapsedWbsRowIds, viewState.exportVM, FSharpValueOption<int>.NewValueSome((int)r), 
                        FSharpValueOption<int>.NewValueSome(n.actId), viewState.selectedActivitySubView, FSharpValueOption<int>.ValueNone, viewState.laneShadingProfiles);
                    }
                    else
                    {
                        // This is a WBS node row. Only the WBS details manager is refreshed, and
                        // the state records the node while clearing the selected activity.
                        viewState.selectedWbsNodeDetailsManager.RefreshCurrentInfo(n.wbsNode);

                        viewState = new GanttViewState(viewState.lockFilterSortGroup, viewState.filterGroupSortOptions, viewState.structureProcessor, viewState.selectedActivityDetailsManager, viewState.predsTableManager, viewState.succsTableManager, viewState.selectedWbsNodeDetailsManager, viewState.scheduleDetailsManager, viewState.wbsActivityUnificationTree, 
                        viewState.wbsDrivingPathBufferPool, viewState.wbsDrivingPathRenderBuffers, viewState.showHistoryAnnotations, viewState.showExceptionLines, viewState.expandAllCommand, viewState.collapseAllCommand, viewState.collapsedWbsRowIds, viewState.exportVM, FSharpValueOption<int>.NewValueSome((int)r), 
                        FSharpValueOption<int>.ValueNone, viewState.selectedActivitySubView, FSharpValueOption<int>.NewValueSome(n.wbsNode), viewState.laneShadingProfiles);
                    }
                } else {
                    // In flat mode the row number is used directly as the activity id.
                    int actId = (int)r;
                    selectActivity(inputsOutputsCache, partitioned, simEventPtr, viewState, ganttSlimController, actId);

                    viewState = new GanttViewState(viewState.lockFilterSortGroup, viewState.filterGroupSortOptions, viewState.structureProcessor, viewState.selectedActivityDetailsManager, viewState.predsTableManager, viewState.succsTableManager, viewState.selectedWbsNodeDetailsManager, viewState.scheduleDetailsManager, viewState.wbsActivityUnificationTree, 
                    viewState.wbsDrivingPathBufferPool, viewState.wbsDrivingPathRenderBuffers, viewState.showHistoryAnnotations, viewState.showExceptionLines, viewState.expandAllCommand, viewState.collapseAllCommand, viewState.collapsedWbsRowIds, viewState.exportVM, FSharpValueOption<int>.NewValueSome((int)r), 
                    FSharpValueOption<int>.NewValueSome(actId), viewState.selectedActivitySubView, FSharpValueOption<int>.ValueNone, viewState.laneShadingProfiles);
                }

                // The controller's highlight is moved only after the state has been rebuilt, using
                // the caller's offset mode.
                ganttController.SelectRow(r, selectionOffsetMode, false);

                return viewState;
            }
            else
            {
                // A ValueNone row clears the controller selection with the Keep offset mode. The
                // state loses its selected row, activity and WBS node, but keeps the activity
                // sub-view.
                int? valueOrNull = null;
                ganttController.SelectRow(valueOrNull, SuperListBoxSelectionOffsetMode.Keep, false);

                return new GanttViewState(viewState.lockFilterSortGroup, viewState.filterGroupSortOptions, viewState.structureProcessor, viewState.selectedActivityDetailsManager, viewState.predsTableManager, viewState.succsTableManager, viewState.selectedWbsNodeDetailsManager, viewState.scheduleDetailsManager, viewState.wbsActivityUnificationTree, 
                viewState.wbsDrivingPathBufferPool, viewState.wbsDrivingPathRenderBuffers, viewState.showHistoryAnnotations, viewState.showExceptionLines, viewState.expandAllCommand, viewState.collapseAllCommand, viewState.collapsedWbsRowIds, viewState.exportVM, FSharpValueOption<int>.ValueNone /*selectedRowId*/, 
                FSharpValueOption<int>.ValueNone /*selectedActIdOpt*/, viewState.selectedActivitySubView, FSharpValueOption<int>.ValueNone, viewState.laneShadingProfiles);
            }
        }

        public static GanttViewState moveSelectedRowDown(
            ScheduleCaching.ScheduleInputsOutputsCache inputsOutputsCache,
            PartitionedDataset partitioned, 
            SimulationPtr simEventPtr,
            GanttViewState viewState, 
            GanttController ganttController,
            GanttSlimController ganttSlimController)
        {
            // With no selected row there is no starting point to move from.
            if (viewState.selectedRow.IsSome)
            {
                int row = viewState.selectedRow.Value;

                // At most two selectable rows below the current one are fetched, across all tree
                // nodes. Two are enough to tell whether the next row is also the last.
                var newRows = 
                    SeqModule.ToArray(SeqModule.Truncate(2,
                        ganttController.GetRowIdsDownwardAfter(row, SuperListBoxTreeMode.AllNodes, SuperListBoxSelectableMode.Selectable)));

                if (newRows.Length > 0)
                {
                    // A single result means the next row is the last selectable one, so the view
                    // scrolls to the bottom before selecting it. If rows 5 and 6 follow row 4, row
                    // 5 is selected without scrolling.
                    if (newRows.Length == 1)
                    {
                        ganttController.ScrollToBottom();
                    }

                    // Default offset mode is passed, so the controller may apply its usual scroll
                    // offset when moving the highlight.
                    return selectRow(inputsOutputsCache, partitioned, simEventPtr, viewState, ganttController, ganttSlimController,
                        SuperListBoxSelectionOffsetMode.Default, FSharpValueOption<int>.NewValueSome(newRows[0]));
                }
                else
                {
                    // The current row is already the last selectable one. The view is only
                    // scrolled to the bottom and the selection stays.
                    ganttController.ScrollToBottom();
                    return viewState;
                }
            }
            else
            {
                return viewState;
            }
        }

        public static GanttViewState moveSelectedRowUp(
            ScheduleCaching.ScheduleInputsOutputsCache inputsOutputsCache,
            PartitionedDataset partitioned, 
            SimulationPtr simEventPtr,
            GanttViewState viewState, 
            GanttController ganttController,
            GanttSlimController ganttSlimController)
        {            
            // This mirrors moveSelectedRowDown, searching upward and scrolling to the top instead
            // of the bottom.
            if (viewState.selectedRow.IsSome)
            {
                int row = viewState.selectedRow.Value;

                // Up to two selectable rows above are fetched; the first one found is the row
                // directly before the current one.
                var newRows = 
                    SeqModule.ToArray(SeqModule.Truncate(2,
                        ganttController.GetRowIdsUpwardBefore(row, SuperListBoxTreeMode.AllNodes, SuperListBoxSelectableMode.Selectable)));

                if (newRows.Length > 0)
                {
                    if (newRows.Length == 1)
                    {
                        // Only one selectable row remains above, so the view scrolls to the top
                        // while selecting it.
                        ganttController.ScrollToTop();
                    }

                    return selectRow(inputsOutputsCache, partitioned, simEventPtr, viewState, ganttController, ganttSlimController,
                        SuperListBoxSelectionOffsetMode.Default, FSharpValueOption<int>.NewValueSome(newRows[0]));
                }
                else
                {
                    // The current row is already the first selectable one, so only the scroll
                    // happens.
                    ganttController.ScrollToTop();
                    return viewState;
                }
            }
            else
            {
                return viewState;
            }
        }

        /// <summary>
        /// This also reads SessionParams.Value unchecked, so a session must exist. The structure
        /// processor receives the view state, controller, repository and schedule, with true as its
        /// final flag.
        /// </summary>
        public static void applyStructureUpdate<T>(GanttController controller, ScheduleInputs<T> schedule, 
            GanttViewState viewState)
        {
            var repository = (GanttDataRepository)controller.SessionParams.Value.repository;
            bool applied = viewState.structureProcessor.TryApplyPendingUpdate(viewState, controller, repository, schedule, true);
        }

        public static GanttViewState setFilterIsActive(Types.DatabaseMetadata database, Guid datasetId, 
            PartitionedDataset partitioned, TimelineEventPtr timelineEvtPtr, 
            BuiltInActivityFilter filter, bool isActive, GanttViewState viewState)
        {
            // Only the active filter set changes. Sort field, direction, grouping, enable flag and
            // match-all flag are carried over unchanged into the rebuilt options below.
            FilterGroupSortOptions sortOptions = viewState.filterGroupSortOptions;
            ReadOnlyHashSet<BuiltInActivityFilter> updatedBuiltInFilters;
            if (isActive)
            {
                // Add and Remove produce a new set that replaces the old one inside the new
                // options.
                updatedBuiltInFilters = sortOptions.activeFilters.Add(filter); 
            }
            else
            {
                updatedBuiltInFilters = sortOptions.activeFilters.Remove(filter);
            }
            sortOptions = new FilterGroupSortOptions(sortOptions.sortField, sortOptions.sortAscending, sortOptions.groupByWbs, sortOptions.enableFiltering, sortOptions.mustMatchAllFilters, updatedBuiltInFilters);

            // The timeline pointer is converted to a simulation pointer for this dataset. The
            // structure request then carries the updated options, so the rows get rebuilt under
            // the new filter set.
            SimulationPtr simEventPtr = TimelineModule.convertToSimPtr(partitioned.simulated.simulations, timelineEvtPtr);
            var request = new StructureRequest(true, partitioned, simEventPtr, sortOptions);
            viewState.structureProcessor.SubmitRequest(request);

            string key;
            // Each filter tag maps to its persisted settings key. Complete is handled by the
            // default branch, so any tag without its own case would also write the Complete key.
            switch (filter.Tag)
            {
                case BuiltInActivityFilter.Tags.DrivingPath:
                    key = GanttBuiltInFilterDrivingPathSetting;
                    break;
                case BuiltInActivityFilter.Tags.DrivingPathFromPeriod:
                    key = GanttBuiltInFilterDrivingPathPeriodSetting;
                    break;
                case BuiltInActivityFilter.Tags.DrivingPathFromAllPeriods:
                    key = GanttBuiltInFilterDrivingPathAllPeriodsSetting;
                    break;
                case BuiltInActivityFilter.Tags.Critical:
                    key = GanttBuiltInFilterCriticalSetting;
                    break;
                case BuiltInActivityFilter.Tags.NearCritical:
                    key = GanttBuiltInFilterNearCriticalSetting;
                    break;
                case BuiltInActivityFilter.Tags.NonCritical:
                    key = GanttBuiltInFilterNonCriticalSetting;
                    break;
                case BuiltInActivityFilter.Tags.Unstarted:
                    key = GanttBuiltInFilterUnstartedSetting;
                    break;
                case BuiltInActivityFilter.Tags.InProgress:
                    key = GanttBuiltInFilterInProgressSetting;
                    break;
                default:
                    key = GanttBuiltInFilterCompleteSetting;
                    break;
            }
            // The value is stored as lowercase "true" or "false", and it is keyed per dataset id.
            Database.tryWriteDatasetSetting(database, datasetId, key, isActive.ToString().ToLower());

            // The returned state holds the updated options and keeps every other field, including
            // the current selection.
            return new GanttViewState(viewState.lockFilterSortGroup, sortOptions, viewState.structureProcessor, viewState.selectedActivityDetailsManager, viewState.predsTableManager, viewState.succsTableManager, viewState.selectedWbsNodeDetailsManager, viewState.scheduleDetailsManager, viewState.wbsActivityUnificationTree, viewState.wbsDrivingPathBufferPool, viewState.wbsDrivingPathRenderBuffers, viewState.showHistoryAnnotations, viewState.showExceptionLines, viewState.expandAllCommand, viewState.collapseAllCommand, viewState.collapsedWbsRowIds, viewState.exportVM, viewState.selectedRow, viewState.selectedActivity, viewState.selectedActivitySubView, viewState.selectedWbsNode, viewState.laneShadingProfiles);
        }

        /// <summary>
        /// dataDate is formatted with "dd-MMM-yy" under the current culture: a two-digit day, an
        /// abbreviated month name and a two-digit year. The name ends in .xer.
        /// </summary>
        public static string getStartOfPeriodExportFileName(int periodNum, DateTime dataDate)
        {
            return "Period " + periodNum.ToString() + " Start (DD = " + dataDate.ToString("dd-MMM-yy") + ").xer";
        }

        /// <summary>
        /// The layout matches the period-start name, with "Half-Step" in place of "Start", so the
        /// two exports of one period get distinct names.
        /// </summary>
        public static string getHalfStepFileName(int periodNum, DateTime dataDate)
        {
            return "Period " + periodNum.ToString() + " Half-Step (DD = " + dataDate.ToString("dd-MMM-yy") + ").xer";
        }

        /// <summary>
        /// The name is built from the data date alone, in the same "dd-MMM-yy" form, under a fixed
        /// "Selected Timeline Entry Schedule" prefix.
        /// </summary>
        public static string getSelectedInstantFileName(int periodNum, DateTime dataDate)
        {
            return "Selected Timeline Entry Schedule (DD = " + dataDate.ToString("dd-MMM-yy") + ").xer";
        }
    }
}
