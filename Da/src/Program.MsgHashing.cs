/*
 * Computes hash codes for Msg, a tagged union, so that values that are equal by structure also
 * hash alike. The parameterless override passes F#'s generic equality comparer to the
 * comparer-taking overload. That overload switches on the numeric tag, casts to the class for that
 * case, and folds the tag and each payload field into one int. Every branch uses the same
 * shift-and-add mixing step. Nested values that accept a comparer get the same one, so a whole
 * message tree is hashed under one policy, while tags without a branch return the bare tag number.
 */
using System;
using Microsoft.FSharp.Core;

namespace Da
{
    public static partial class Program
    {
        public partial class Msg : global::System.IEquatable<Msg>, global::System.Collections.IStructuralEquatable
        {
            /// <summary>
            /// Sealed, so no case subclass can replace it; every Msg instance hashes through the
            /// same switch, whatever its case class is.
            /// </summary>
            public sealed override int GetHashCode()
            {
                // Dictionary, HashSet and similar containers call this overload. Routing it
                // through GenericEqualityComparer gives them the same structural result that
                // callers passing that comparer get from the overload below.
                return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Comparer-aware entry point from IStructuralEquatable. The comparer travels down to
            /// payload fields that take one or that go through F#'s generic hashing. Fields checked
            /// against null below use their own GetHashCode and ignore it. If the equality rule for
            /// any case changes, its branch here must change with it, because equal messages have
            /// to produce equal hashes.
            /// </summary>
            public int GetHashCode(global::System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    var msg = this;
                    // Running hash. Each branch seeds it with the tag number before mixing in
                    // fields, so two cases carrying identical payloads still start from different
                    // values.
                    int num = 0;
                    // The tag selects the case, and each branch casts to the class for that tag.
                    // If a tag did not match the object's runtime class, the cast would throw
                    // InvalidCastException instead of returning a hash.
                    switch (msg._tag)
                    {
                    case 4:
                    {
                        var datasetManagement = (Msg.DatasetManagement)msg;
                        num = 4;
                        // Mixing step shared by every branch: shift the running value left by 6
                        // and right by 2, add both results and the field's hash, then add the
                        // fixed constant. For tag 4, (4<<6)+(4>>2) = 256+1 = 257, so the result is
                        // -1640531527 + fieldHash + 257. The sum can leave int range; in C#'s
                        // default unchecked context it wraps around. Right shift of a negative
                        // value keeps the sign.
                        num = -1640531527 + (datasetManagement.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 5:
                    {
                        var newVersionDetected = (Msg.NewVersionDetected)msg;
                        num = 5;
                        // Null-checked field: a null payload contributes 0. A non-null one uses
                        // its own GetHashCode, not comp, so the comparer has no effect on this
                        // case.
                        num = -1640531527 + (((newVersionDetected.item == null) ? 0 : ((object)newVersionDetected.item).GetHashCode()) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 6:
                    {
                        var goToVersionsWebpage = (Msg.GoToVersionsWebpage)msg;
                        num = 6;
                        // A bool contributes 1 or 0. With false: (6<<6)+(6>>2) = 384+1 = 385,
                        // giving -1640531527+385 = -1640531142. With true the result is one
                        // higher.
                        num = -1640531527 + ((goToVersionsWebpage._highlightCurrentVersion ? 1 : 0) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 7:
                    {
                        var goToUrl = (Msg.GoToUrl)msg;
                        num = 7;
                        // Same null rule as above: a null _url adds 0, and any other value adds
                        // its own GetHashCode without consulting comp.
                        num = -1640531527 + (((goToUrl._url == null) ? 0 : ((object)goToUrl._url).GetHashCode()) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 8:
                    {
                        var datasetInitialized = (Msg.DatasetInitialized)msg;
                        // Six fields are folded from item6 down to item1. Each step feeds the
                        // previous result into the shifts, so order matters: reordering these
                        // lines changes the hash of every DatasetInitialized value, and it would
                        // also have to stay in step with nothing else, since only the hash values
                        // move.
                        num = 8;
                        num = -1640531527 + (datasetInitialized.item6.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        num = -1640531527 + (datasetInitialized.item5.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        // ScheduleInputsOutputsCache, Guid and TimeSpan go through F#'s generic
                        // hashing together with comp, not through a direct GetHashCode call.
                        num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Da.ScheduleCaching.ScheduleInputsOutputsCache>(comp, datasetInitialized.item4) + ((num << 6) + (num >> 2)));
                        // The cast to object makes the null test a reference check. A null item3
                        // adds 0, and otherwise its own GetHashCode is used, ignoring comp.
                        num = -1640531527 + ((((object)datasetInitialized.item3 == null) ? 0 : ((object)datasetInitialized.item3).GetHashCode()) + ((num << 6) + (num >> 2)));
                        num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::System.Guid>(comp, datasetInitialized.item2) + ((num << 6) + (num >> 2)));
                        num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::System.TimeSpan>(comp, datasetInitialized.item1) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 9:
                    {
                        var cancelDatasetProcessing = (Msg.CancelDatasetProcessing)msg;
                        num = 9;
                        num = -1640531527 + (cancelDatasetProcessing.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 10:
                    {
                        var selectTimelineNode = (Msg.SelectTimelineNode)msg;
                        num = 10;
                        num = -1640531527 + (selectTimelineNode.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 11:
                    {
                        var selectActivity = (Msg.SelectActivity)msg;
                        num = 11;
                        // SelectActivityArgs is hashed through F#'s generic hashing with comp. Its
                        // hash therefore follows whatever structural rule that type has under the
                        // same comparer.
                        num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Da.Shared.SelectActivityArgs>(comp, selectActivity.item) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 12:
                    {
                        var findActivity = (Msg.FindActivity)msg;
                        num = 12;
                        num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Da.Shared.FindActivityArgs>(comp, findActivity.item) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 13:
                    {
                        var selectScreen = (Msg.SelectScreen)msg;
                        num = 13;
                        num = -1640531527 + (selectScreen.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 14:
                    {
                        var goToReportSectionIdx = (Msg.GoToReportSectionIdx)msg;
                        num = 14;
                        // An int payload is added directly. For item 3: (14<<6)+(14>>2) = 896+3 =
                        // 899, plus 3 is 902, and -1640531527+902 = -1640530625.
                        num = -1640531527 + (goToReportSectionIdx.item + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 15:
                    {
                        var goToReportSection = (Msg.GoToReportSection)msg;
                        num = 15;
                        // The enum is cast to its underlying integer, so two members that share a
                        // numeric value hash identically here.
                        num = -1640531527 + ((int)goToReportSection.item + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 16:
                    {
                        var goToPeriodDetail = (Msg.GoToPeriodDetail)msg;
                        num = 16;
                        // Tags 16, 17 and 18 mix their int the same way and differ only in the
                        // seed. With item 0, tag 16 gives 1024+4 = 1028 before the constant, and
                        // tag 17 gives 1088+4 = 1092. Equal payloads in neighbouring cases
                        // therefore land 64 apart.
                        num = -1640531527 + (goToPeriodDetail.item + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 17:
                    {
                        var goToPeriodOverview = (Msg.GoToPeriodOverview)msg;
                        num = 17;
                        num = -1640531527 + (goToPeriodOverview.item + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 18:
                    {
                        var goToPeriodCumAccel = (Msg.GoToPeriodCumAccel)msg;
                        num = 18;
                        num = -1640531527 + (goToPeriodCumAccel.item + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 20:
                    {
                        var setProjectFinishChartSeriesMode = (Msg.SetProjectFinishChartSeriesMode)msg;
                        num = 20;
                        // The six chart-mode branches that follow all hash their enum as its
                        // underlying int. Only the tag seed tells apart, for example, a series
                        // mode and an axis mode with the same numeric value.
                        num = -1640531527 + ((int)setProjectFinishChartSeriesMode.item + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 21:
                    {
                        var setProjectFinishChartXAxisMode = (Msg.SetProjectFinishChartXAxisMode)msg;
                        num = 21;
                        num = -1640531527 + ((int)setProjectFinishChartXAxisMode.item + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 22:
                    {
                        var setCumAccelChartSeriesMode = (Msg.SetCumAccelChartSeriesMode)msg;
                        num = 22;
                        num = -1640531527 + ((int)setCumAccelChartSeriesMode.item + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 23:
                    {
                        var setCumAccelChartXAxisMode = (Msg.SetCumAccelChartXAxisMode)msg;
                        num = 23;
                        num = -1640531527 + ((int)setCumAccelChartXAxisMode.item + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 24:
                    {
                        var setProjectRemDurChartSeriesMode = (Msg.SetProjectRemDurChartSeriesMode)msg;
                        num = 24;
                        num = -1640531527 + ((int)setProjectRemDurChartSeriesMode.item + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 25:
                    {
                        var setProjectRemDurChartXAxisMode = (Msg.SetProjectRemDurChartXAxisMode)msg;
                        num = 25;
                        num = -1640531527 + ((int)setProjectRemDurChartXAxisMode.item + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 26:
                    {
                        var activityTimeSeriesReordered = (Msg.ActivityTimeSeriesReordered)msg;
                        num = 26;
                        // The payload takes comp directly. Any nested structural value inside it
                        // is hashed under the same comparer as the outer message.
                        num = -1640531527 + (activityTimeSeriesReordered.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 27:
                    {
                        var addActivityTimeSeries = (Msg.AddActivityTimeSeries)msg;
                        num = 27;
                        // Adding and removing a time series carry the same kind of enum payload.
                        // They are kept apart only by the tag seeds 27 and 28.
                        num = -1640531527 + ((int)addActivityTimeSeries.item + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 28:
                    {
                        var removeActivityTimeSeries = (Msg.RemoveActivityTimeSeries)msg;
                        num = 28;
                        num = -1640531527 + ((int)removeActivityTimeSeries.item + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 29:
                    {
                        var forwardArrowsAnalysisMessage = (Msg.ForwardArrowsAnalysisMessage)msg;
                        num = 29;
                        // The forwarded analysis message is hashed with comp. Its contribution
                        // depends entirely on that nested value's own comparer-aware hashing.
                        num = -1640531527 + (forwardArrowsAnalysisMessage.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 30:
                    {
                        var forwardArrowsAnalysisAsyncMessage = (Msg.ForwardArrowsAnalysisAsyncMessage)msg;
                        num = 30;
                        num = -1640531527 + (forwardArrowsAnalysisAsyncMessage.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 34:
                    {
                        var onReportExportComplete = (Msg.OnReportExportComplete)msg;
                        num = 34;
                        num = -1640531527 + (onReportExportComplete.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 37:
                    {
                        var ganttSelectRow = (Msg.GanttSelectRow)msg;
                        num = 37;
                        num = -1640531527 + (ganttSelectRow.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 40:
                    {
                        var ganttChangeSelectedActivitySubView = (Msg.GanttChangeSelectedActivitySubView)msg;
                        num = 40;
                        num = -1640531527 + ((int)ganttChangeSelectedActivitySubView.item + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 41:
                    {
                        var setGanttLock = (Msg.SetGanttLock)msg;
                        num = 41;
                        // A bool payload adds 1 or 0 after tag 41 is mixed in; the other Gantt
                        // toggles that follow repeat this with their own tags.
                        num = -1640531527 + ((setGanttLock.item ? 1 : 0) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 42:
                    {
                        var setGanttSortField = (Msg.SetGanttSortField)msg;
                        num = 42;
                        num = -1640531527 + (setGanttSortField.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 43:
                    {
                        var setGanttSortFieldIsAscending = (Msg.SetGanttSortFieldIsAscending)msg;
                        num = 43;
                        num = -1640531527 + ((setGanttSortFieldIsAscending.item ? 1 : 0) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 44:
                    {
                        var setGanttIsGroupedByWbs = (Msg.SetGanttIsGroupedByWbs)msg;
                        num = 44;
                        num = -1640531527 + ((setGanttIsGroupedByWbs.item ? 1 : 0) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 45:
                    {
                        var setGanttIsFilteringEnabled = (Msg.SetGanttIsFilteringEnabled)msg;
                        num = 45;
                        num = -1640531527 + ((setGanttIsFilteringEnabled.item ? 1 : 0) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 46:
                    {
                        var setGanttMustAllFiltersMatch = (Msg.SetGanttMustAllFiltersMatch)msg;
                        num = 46;
                        num = -1640531527 + ((setGanttMustAllFiltersMatch.item ? 1 : 0) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 47:
                    {
                        var setGanttFilterIsActive = (Msg.SetGanttFilterIsActive)msg;
                        num = 47;
                        // Two fields are folded, item2 first and then item1. Because of the
                        // shifts, reordering these lines would change every result for this case.
                        num = -1640531527 + ((setGanttFilterIsActive.item2 ? 1 : 0) + ((num << 6) + (num >> 2)));
                        num = -1640531527 + (setGanttFilterIsActive.item1.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 48:
                    {
                        var setGanttShowExceptionLines = (Msg.SetGanttShowExceptionLines)msg;
                        num = 48;
                        num = -1640531527 + ((setGanttShowExceptionLines.item ? 1 : 0) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 54:
                    {
                        var onGanttExportComplete = (Msg.OnGanttExportComplete)msg;
                        num = 54;
                        num = -1640531527 + (onGanttExportComplete.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 57:
                    {
                        var setLabelsMode = (Msg.SetLabelsMode)msg;
                        num = 57;
                        num = -1640531527 + (setLabelsMode.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 58:
                    {
                        var setColorsMode = (Msg.SetColorsMode)msg;
                        num = 58;
                        num = -1640531527 + (setColorsMode.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 59:
                    {
                        var setIsLegendPaneExpanded = (Msg.SetIsLegendPaneExpanded)msg;
                        num = 59;
                        num = -1640531527 + ((setIsLegendPaneExpanded.item ? 1 : 0) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 60:
                    {
                        var setPartitionScheme = (Msg.SetPartitionScheme)msg;
                        num = 60;
                        num = -1640531527 + (setPartitionScheme.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 61:
                    {
                        var setShowDelayAnnotations = (Msg.SetShowDelayAnnotations)msg;
                        num = 61;
                        num = -1640531527 + ((setShowDelayAnnotations.item ? 1 : 0) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 62:
                    {
                        var setNodeExpansion = (Msg.SetNodeExpansion)msg;
                        num = 62;
                        num = -1640531527 + ((setNodeExpansion.item2 ? 1 : 0) + ((num << 6) + (num >> 2)));
                        // The bool is mixed first, then the int item1 is added directly to the
                        // shifted value.
                        num = -1640531527 + (setNodeExpansion.item1 + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 63:
                    {
                        var setIsFindActive = (Msg.SetIsFindActive)msg;
                        num = 63;
                        // Two bools in a fixed order, so (true, false) and (false, true) never
                        // collide. After the first step the two runs differ by 1. The second
                        // step's shifts turn that into a gap of 64 or 65, which the second bool's
                        // 0 or 1 cannot close.
                        num = -1640531527 + ((setIsFindActive._openSearchAutomatically ? 1 : 0) + ((num << 6) + (num >> 2)));
                        num = -1640531527 + ((setIsFindActive._isActive ? 1 : 0) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 64:
                    {
                        var setActivityToFind = (Msg.SetActivityToFind)msg;
                        num = 64;
                        num = -1640531527 + ((setActivityToFind._focusOnActivity ? 1 : 0) + ((num << 6) + (num >> 2)));
                        // The focus flag is mixed before item1, which is hashed with comp.
                        num = -1640531527 + (setActivityToFind.item1.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 65:
                    {
                        var setTargetActivityView = (Msg.SetTargetActivityView)msg;
                        num = 65;
                        num = -1640531527 + (setTargetActivityView.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 67:
                    {
                        var editNearCritical = (Msg.EditNearCritical)msg;
                        num = 67;
                        // The double goes through F#'s generic hashing with comp, not through
                        // direct arithmetic on its value.
                        num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, editNearCritical.item) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 74:
                    {
                        var updatePanes = (Msg.UpdatePanes)msg;
                        num = 74;
                        // Three fields, in order: _state with comp, _setting with a null check
                        // that adds 0 for null and otherwise uses its own hash, then item1 with
                        // comp.
                        num = -1640531527 + (updatePanes._state.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        num = -1640531527 + (((updatePanes._setting == null) ? 0 : ((object)updatePanes._setting).GetHashCode()) + ((num << 6) + (num >> 2)));
                        num = -1640531527 + (updatePanes.item1.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 75:
                    {
                        var updateGanttColumns = (Msg.UpdateGanttColumns)msg;
                        num = 75;
                        // The GanttColumn array is handed to F#'s generic hashing with comp, which
                        // hashes arrays by their elements rather than by reference identity.
                        num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Da.Shared.GanttColumn[]>(comp, updateGanttColumns.item) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 76:
                    {
                        var reanalysisCompletedAfterTargetChanged = (Msg.ReanalysisCompletedAfterTargetChanged)msg;
                        num = 76;
                        // The three reanalysis-completed cases share this two-field shape, folding
                        // item2 before item1. Only their tag seeds (76, 77, 78) separate equal
                        // payloads.
                        num = -1640531527 + (reanalysisCompletedAfterTargetChanged.item2.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        num = -1640531527 + (reanalysisCompletedAfterTargetChanged.item1.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 77:
                    {
                        var reanalysisCompletedAfterNearCriticalEdit = (Msg.ReanalysisCompletedAfterNearCriticalEdit)msg;
                        num = 77;
                        num = -1640531527 + (reanalysisCompletedAfterNearCriticalEdit.item2.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        num = -1640531527 + (reanalysisCompletedAfterNearCriticalEdit.item1.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 78:
                    {
                        var reanalysisCompletedAfterAnalysisSettingsUpdated = (Msg.ReanalysisCompletedAfterAnalysisSettingsUpdated)msg;
                        num = 78;
                        num = -1640531527 + (reanalysisCompletedAfterAnalysisSettingsUpdated.item2.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        num = -1640531527 + (reanalysisCompletedAfterAnalysisSettingsUpdated.item1.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 79:
                    {
                        var selectNetworkNode = (Msg.SelectNetworkNode)msg;
                        num = 79;
                        // item2 is an int added directly. item1 follows and is hashed with comp.
                        num = -1640531527 + (selectNetworkNode.item2 + ((num << 6) + (num >> 2)));
                        num = -1640531527 + (selectNetworkNode.item1.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 80:
                    {
                        var setAnnotationPages = (Msg.SetAnnotationPages)msg;
                        num = 80;
                        // The annotation page array is hashed by element through F#'s generic
                        // hashing, the same way as the column array in case 75.
                        num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Da.Shared.AnnotationPage[]>(comp, setAnnotationPages.item) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 83:
                    {
                        var goToNetworkActivity = (Msg.GoToNetworkActivity)msg;
                        num = 83;
                        num = -1640531527 + (goToNetworkActivity.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 84:
                    {
                        var goToGanttActivity = (Msg.GoToGanttActivity)msg;
                        num = 84;
                        // _focusBehvaior is mixed before item1, and both receive comp.
                        num = -1640531527 + (goToGanttActivity._focusBehvaior.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        num = -1640531527 + (goToGanttActivity.item1.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 85:
                    {
                        var changeRevisionSortKey = (Msg.ChangeRevisionSortKey)msg;
                        num = 85;
                        num = -1640531527 + (changeRevisionSortKey.item3.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        // _keyNumber is an int added as is, placed between two comparer-hashed
                        // fields. The three-step order item3, _keyNumber, item1 is repeated in
                        // case 86, so those two cases differ only by tag.
                        num = -1640531527 + (changeRevisionSortKey._keyNumber + ((num << 6) + (num >> 2)));
                        num = -1640531527 + (changeRevisionSortKey.item1.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 86:
                    {
                        var changeRevisionSortKeyDirection = (Msg.ChangeRevisionSortKeyDirection)msg;
                        num = 86;
                        num = -1640531527 + (changeRevisionSortKeyDirection.item3.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        num = -1640531527 + (changeRevisionSortKeyDirection._keyNumber + ((num << 6) + (num >> 2)));
                        num = -1640531527 + (changeRevisionSortKeyDirection.item1.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 91:
                    {
                        var errorOccurred = (Msg.ErrorOccurred)msg;
                        num = 91;
                        // The exception goes through F#'s generic hashing with comp. Its result
                        // depends on what that hashing does for the exception's runtime type.
                        num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::System.Exception>(comp, errorOccurred.item) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    case 92:
                    {
                        var compoundMsg = (Msg.CompoundMsg)msg;
                        num = 92;
                        // The message sequence is passed to F#'s generic hashing with comp, so
                        // whether its contents are hashed depends on the sequence's runtime type.
                        // If it does hash its elements, any Msg inside reaches this method again
                        // through comp.
                        num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::System.Collections.Generic.IEnumerable<Msg>>(comp, compoundMsg.item) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    }

                    // A tag with no branch above gets its own number as the hash, with no mixing
                    // and no payload. The numbering skips values such as 19 and 31. All instances
                    // sharing such a tag hash alike, which still agrees with equality because
                    // equal values share a tag.
                    return this._tag;
                }

                return 0;
            }
        }
    }
}
