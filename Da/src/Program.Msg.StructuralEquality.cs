/*
 * Defines structural equality for Msg, a tagged union whose cases are nested types derived from
 * Msg and told apart by an integer tag. The typed overload that takes a comparer does the work. It
 * checks for nulls and requires identical tags. It then casts both operands to the case type for
 * that tag and compares that case's fields, passing the caller's IEqualityComparer down to nested
 * values. The object overload only narrows its argument to Msg and forwards it, so callers going
 * through IStructuralEquatable reach the same comparison. No state is kept between calls: the
 * result depends only on the two messages and the comparer.
 */
using System;
using System.Collections;

namespace Da;

public static partial class Program {
  public partial class Msg : IEquatable<Msg>, IStructuralEquatable {
    #region Equality
    /// <summary>
    /// Compares this message with obj case by case, feeding comp into every nested comparison so
    /// that the caller's comparer governs the whole structure. Fields are compared in three ways.
    /// Some use == directly. String fields use String.Equals, which is ordinal and treats two nulls
    /// as equal. Nested values use comp.Equals or the field's own Equals(..., comp). Example: two
    /// GoToReportSectionIdx messages holding 3 and 3 both carry tag 14, reach that arm, and 3 == 3
    /// gives true. The same message compared against a GoToReportSection (tag 15) gives false at
    /// the tag check, without entering the switch.
    /// </summary>
    public bool Equals(Msg obj, IEqualityComparer comp) {
      // The nested branches set the null rules. When obj is null the result is false, and the
      // outer else yields true only when obj is null as well. Every cast in the switch below runs
      // only after these checks have passed, so the switch never casts a null operand, and both
      // sides are known to be non-null before any field is read.
      if (this != null)
        if (obj != null) {
          // The && short-circuits, so the switch runs only when both tags match. Each arm then
          // casts this and obj to the single case type its tag denotes. This relies on every
          // instance carrying its own case's tag, because a mismatch would make the cast throw
          // InvalidCastException. Cases with several fields join them with &&, which stops at the
          // first difference. Casting to object selects the Equals(object, IEqualityComparer)
          // overload for that field. Tags with no arm, such as 19 or 31, fall to the discard and
          // count as equal once the tags agree, so none of their fields are compared.
          return _tag == obj._tag && Tag switch {
                   4 => ((Msg.DatasetManagement) this).item.Equals(((Msg.DatasetManagement) obj).item, comp),
                   
                   5 => String.Equals(((Msg.NewVersionDetected) this).item, ((Msg.NewVersionDetected) obj).item),
                   
                   6 => ((Msg.GoToVersionsWebpage) this)._highlightCurrentVersion ==
                        ((Msg.GoToVersionsWebpage) obj)._highlightCurrentVersion,
                   
                   7 => String.Equals(((Msg.GoToUrl) this)._url, ((Msg.GoToUrl) obj)._url),
                   
                   8 => comp.Equals(((Msg.DatasetInitialized) this).item1, ((Msg.DatasetInitialized) obj).item1) &&
                        comp.Equals(((Msg.DatasetInitialized) this).item2, ((Msg.DatasetInitialized) obj).item2) &&
                        String.Equals(((Msg.DatasetInitialized) this).item3, ((Msg.DatasetInitialized) obj).item3) &&
                        comp.Equals(((Msg.DatasetInitialized) this).item4, ((Msg.DatasetInitialized) obj).item4) &&
                        ((Msg.DatasetInitialized) this).item5.Equals(((Msg.DatasetInitialized) obj).item5, comp) &&
                        ((Msg.DatasetInitialized) this).item6.Equals(((Msg.DatasetInitialized) obj).item6, comp),
                   
                   9 => ((Msg.CancelDatasetProcessing) this).item.Equals(((Msg.CancelDatasetProcessing) obj).item, comp),
                   
                   10 => ((Msg.SelectTimelineNode) this).item.Equals((object) ((Msg.SelectTimelineNode) obj).item, comp),
                   
                   11 => comp.Equals(((Msg.SelectActivity) this).item, ((Msg.SelectActivity) obj).item),
                   
                   12 => comp.Equals(((Msg.FindActivity) this).item, ((Msg.FindActivity) obj).item),
                   
                   13 => ((Msg.SelectScreen) this).item.Equals((object) ((Msg.SelectScreen) obj).item, comp),
                   
                   14 => ((Msg.GoToReportSectionIdx) this).item == ((Msg.GoToReportSectionIdx) obj).item,
                   
                   15 => ((Msg.GoToReportSection) this).item == ((Msg.GoToReportSection) obj).item,
                   
                   16 => ((Msg.GoToPeriodDetail) this).item == ((Msg.GoToPeriodDetail) obj).item,
                   
                   17 => ((Msg.GoToPeriodOverview) this).item == ((Msg.GoToPeriodOverview) obj).item,
                   
                   18 => ((Msg.GoToPeriodCumAccel) this).item == ((Msg.GoToPeriodCumAccel) obj).item,
                   
                   20 => ((Msg.SetProjectFinishChartSeriesMode) this).item == ((Msg.SetProjectFinishChartSeriesMode) obj).item,
                   
                   21 => ((Msg.SetProjectFinishChartXAxisMode) this).item == ((Msg.SetProjectFinishChartXAxisMode) obj).item,
                   
                   22 => ((Msg.SetCumAccelChartSeriesMode) this).item == ((Msg.SetCumAccelChartSeriesMode) obj).item,
                   
                   23 => ((Msg.SetCumAccelChartXAxisMode) this).item == ((Msg.SetCumAccelChartXAxisMode) obj).item,
                   
                   24 => ((Msg.SetProjectRemDurChartSeriesMode) this).item == ((Msg.SetProjectRemDurChartSeriesMode) obj).item,
                   
                   25 => ((Msg.SetProjectRemDurChartXAxisMode) this).item == ((Msg.SetProjectRemDurChartXAxisMode) obj).item,
                   
                   26 => ((Msg.ActivityTimeSeriesReordered) this).item.Equals((object) ((Msg.ActivityTimeSeriesReordered) obj).item, comp),
                   
                   27 => ((Msg.AddActivityTimeSeries) this).item == ((Msg.AddActivityTimeSeries) obj).item,
                   
                   28 => ((Msg.RemoveActivityTimeSeries) this).item == ((Msg.RemoveActivityTimeSeries) obj).item,
                   
                   29 => ((Msg.ForwardArrowsAnalysisMessage) this).item.Equals(((Msg.ForwardArrowsAnalysisMessage) obj).item, comp),
                   
                   30 => ((Msg.ForwardArrowsAnalysisAsyncMessage) this).item.Equals(
                                     ((Msg.ForwardArrowsAnalysisAsyncMessage) obj).item, comp),
                   
                   34 => ((Msg.OnReportExportComplete) this).item.Equals(
                                     ((Msg.OnReportExportComplete) obj).item, comp),
                   
                   37 => ((Msg.GanttSelectRow) this).item.Equals((object) ((Msg.GanttSelectRow) obj).item, comp),
                   
                   40 => ((Msg.GanttChangeSelectedActivitySubView) this).item == ((Msg.GanttChangeSelectedActivitySubView) obj).item,
                   
                   41 => ((Msg.SetGanttLock) this).item == ((Msg.SetGanttLock) obj).item,
                   
                   42 => ((Msg.SetGanttSortField) this).item.Equals((object) ((Msg.SetGanttSortField) obj).item, comp),
                   
                   43 => ((Msg.SetGanttSortFieldIsAscending) this).item == ((Msg.SetGanttSortFieldIsAscending) obj).item,
                   
                   44 => ((Msg.SetGanttIsGroupedByWbs) this).item == ((Msg.SetGanttIsGroupedByWbs) obj).item,
                   
                   45 => ((Msg.SetGanttIsFilteringEnabled) this).item == ((Msg.SetGanttIsFilteringEnabled) obj).item,
                   
                   46 => ((Msg.SetGanttMustAllFiltersMatch) this).item == ((Msg.SetGanttMustAllFiltersMatch) obj).item,
                   
                   47 => ((Msg.SetGanttFilterIsActive) this).item1.Equals(((Msg.SetGanttFilterIsActive) obj).item1, comp) &&
                         ((Msg.SetGanttFilterIsActive) this).item2 == ((Msg.SetGanttFilterIsActive) obj).item2,
                   
                   48 => ((Msg.SetGanttShowExceptionLines) this).item == ((Msg.SetGanttShowExceptionLines) obj).item,
                   
                   54 => ((Msg.OnGanttExportComplete) this).item.Equals(((Msg.OnGanttExportComplete) obj).item, comp),
                   
                   57 => ((Msg.SetLabelsMode) this).item.Equals((object) ((Msg.SetLabelsMode) obj).item, comp),
                   
                   58 => ((Msg.SetColorsMode) this).item.Equals((object) ((Msg.SetColorsMode) obj).item, comp),
                   
                   59 => ((Msg.SetIsLegendPaneExpanded) this).item == ((Msg.SetIsLegendPaneExpanded) obj).item,
                   
                   60 => ((Msg.SetPartitionScheme) this).item.Equals((object) ((Msg.SetPartitionScheme) obj).item, comp),
                   
                   61 => ((Msg.SetShowDelayAnnotations) this).item == ((Msg.SetShowDelayAnnotations) obj).item,
                   
                   62 => ((Msg.SetNodeExpansion) this).item1 == ((Msg.SetNodeExpansion) obj).item1 &&
                         ((Msg.SetNodeExpansion) this).item2 == ((Msg.SetNodeExpansion) obj).item2,
                   
                   63 => ((Msg.SetIsFindActive) this)._isActive == ((Msg.SetIsFindActive) obj)._isActive &&
                         ((Msg.SetIsFindActive) this)._openSearchAutomatically == ((Msg.SetIsFindActive) obj)._openSearchAutomatically,
                   
                   64 => ((Msg.SetActivityToFind) this).item1.Equals((object) ((Msg.SetActivityToFind) obj).item1, comp) &&
                         ((Msg.SetActivityToFind) this)._focusOnActivity == ((Msg.SetActivityToFind) obj)._focusOnActivity,

                   65 => ((Msg.SetTargetActivityView) this).item.Equals((object) ((Msg.SetTargetActivityView) obj).item, comp),
                   
                   67 => ((Msg.EditNearCritical) this).item == ((Msg.EditNearCritical) obj).item,
                   
                   74 => ((Msg.UpdatePanes) this).item1.Equals(((Msg.UpdatePanes) obj).item1, comp) &&
                         String.Equals(((Msg.UpdatePanes) this)._setting, ((Msg.UpdatePanes) obj)._setting) &&
                         ((Msg.UpdatePanes) this)._state.Equals((object) ((Msg.UpdatePanes) obj)._state, comp),
                   
                   75 => comp.Equals(((Msg.UpdateGanttColumns) this).item, ((Msg.UpdateGanttColumns) obj).item),
                   
                   76 => ((Msg.ReanalysisCompletedAfterTargetChanged) this).item1.Equals(
                                     ((Msg.ReanalysisCompletedAfterTargetChanged) obj).item1, comp) &&
                         ((Msg.ReanalysisCompletedAfterTargetChanged) this).item2.Equals(
                                     ((Msg.ReanalysisCompletedAfterTargetChanged) obj).item2, comp),
                   
                   77 => ((Msg.ReanalysisCompletedAfterNearCriticalEdit) this).item1.Equals(
                                     ((Msg.ReanalysisCompletedAfterNearCriticalEdit) obj).item1, comp) &&
                         ((Msg.ReanalysisCompletedAfterNearCriticalEdit) this).item2.Equals(
                                     ((Msg.ReanalysisCompletedAfterNearCriticalEdit) obj).item2, comp),
                   
                   78 => ((Msg.ReanalysisCompletedAfterAnalysisSettingsUpdated) this).item1.Equals(
                                     ((Msg.ReanalysisCompletedAfterAnalysisSettingsUpdated) obj).item1, comp) &&
                         ((Msg.ReanalysisCompletedAfterAnalysisSettingsUpdated) this).item2.Equals(
                                     ((Msg.ReanalysisCompletedAfterAnalysisSettingsUpdated) obj).item2, comp),
                   
                   79 => ((Msg.SelectNetworkNode) this).item1.Equals((object) ((Msg.SelectNetworkNode) obj).item1, comp) &&
                         ((Msg.SelectNetworkNode) this).item2 == ((Msg.SelectNetworkNode) obj).item2,
                   
                   80 => comp.Equals(((Msg.SetAnnotationPages) this).item, ((Msg.SetAnnotationPages) obj).item),
                   
                   83 => ((Msg.GoToNetworkActivity) this).item.Equals((object) ((Msg.GoToNetworkActivity) obj).item, comp),
                   
                   84 => ((Msg.GoToGanttActivity) this).item1.Equals((object) ((Msg.GoToGanttActivity) obj).item1, comp) &&
                         ((Msg.GoToGanttActivity) this)._focusBehvaior.Equals((object) ((Msg.GoToGanttActivity) obj)._focusBehvaior, comp),
                   
                   85 => ((Msg.ChangeRevisionSortKey) this).item1.Equals(((Msg.ChangeRevisionSortKey) obj).item1, comp) &&
                         ((Msg.ChangeRevisionSortKey) this)._keyNumber == ((Msg.ChangeRevisionSortKey) obj)._keyNumber &&
                         ((Msg.ChangeRevisionSortKey) this).item3.Equals((object) ((Msg.ChangeRevisionSortKey) obj).item3, comp),
                   
                   86 => ((Msg.ChangeRevisionSortKeyDirection) this).item1.Equals(((Msg.ChangeRevisionSortKeyDirection) obj).item1, comp) &&
                         ((Msg.ChangeRevisionSortKeyDirection) this)._keyNumber == ((Msg.ChangeRevisionSortKeyDirection) obj)._keyNumber &&
                         ((Msg.ChangeRevisionSortKeyDirection) this).item3.Equals((object) ((Msg.ChangeRevisionSortKeyDirection) obj).item3, comp),
                   
                   91 => comp.Equals(((Msg.ErrorOccurred) this).item, ((Msg.ErrorOccurred) obj).item),
                   
                   92 => comp.Equals(((Msg.CompoundMsg) this).item, ((Msg.CompoundMsg) obj).item),
                   
                   _ => true
                 };
        }
        else
          return false;
      else
        return obj == null;
    }

    /// <summary>
    /// Entry point for IStructuralEquatable and other callers that hold the argument as object. The
    /// pattern match fails for null and for any value that is not a Msg, so both return false
    /// without reaching the typed overload. A Msg argument is forwarded with comp unchanged, giving
    /// the same result as calling the typed overload directly. Example: comparing a Msg with a
    /// string returns false. Comparing two SetGanttLock messages with equal items passes the tag
    /// check, reaches arm 41, and returns true through the == comparison of their items.
    /// </summary>
    public bool Equals(Object obj, IEqualityComparer comp) =>
      (obj is Msg _m)
        ? Equals(_m, comp)
        : false;
    #endregion
  }
}
