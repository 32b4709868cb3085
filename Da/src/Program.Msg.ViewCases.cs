/*
 * Defines cases of the Msg union as nested subclasses, each passing its fixed tag number to the
 * base constructor and keeping its payload in readonly fields. A New factory builds a case, and an
 * Is property tests for it by comparing Tag, never the runtime type. The number in each base call
 * must therefore agree with the number its Is property checks. Cases without a payload are read
 * from shared _unique_ instances instead of being built. Handlers read payloads through the
 * internal fields, named item, item1 and item2, or by name where a case names them.
 */
using System;
using Microsoft.FSharp.Core;
using Da.Shared;

namespace Da;

public static partial class Program
{
    /// <summary>
    /// The cases that stood only as records (Program.MsgRecords.cs, the record form, stays out of the
    /// build) as classes of the one union, with the factories and tests of tags 21 to 50.
    /// </summary>
    public partial class Msg
    {
        /// <summary>
        /// Tag 21. The factory returns the base type Msg, so callers match on the tag or the Is
        /// property rather than holding the case class.
        /// </summary>
        public static Msg NewSetProjectFinishChartXAxisMode(CurCumChartXAxisMode item) => new SetProjectFinishChartXAxisMode(item);
        public bool IsSetProjectFinishChartXAxisMode => Tag == 21;

        /// <summary>
        /// Tags 22 and 23 carry the CumAccel chart's series mode and x-axis mode as two separate
        /// cases.
        /// </summary>
        public static Msg NewSetCumAccelChartSeriesMode(CurCumChartSeriesMode item) => new SetCumAccelChartSeriesMode(item);
        public bool IsSetCumAccelChartSeriesMode => Tag == 22;

        public static Msg NewSetCumAccelChartXAxisMode(CurCumChartXAxisMode item) => new SetCumAccelChartXAxisMode(item);
        public bool IsSetCumAccelChartXAxisMode => Tag == 23;

        /// <summary>
        /// Every payload case below follows this pattern. Its internal constructor means code
        /// outside the assembly can build it only through its New factory, and its readonly payload
        /// is set once.
        /// </summary>
        public class SetProjectRemDurChartSeriesMode : Msg
        {
            internal readonly CurCumChartSeriesMode item;

            /// <summary>
            /// base(24) fixes Tag. IsSetProjectRemDurChartSeriesMode tests for 24, so changing one
            /// number without the other makes the test miss this case.
            /// </summary>
            internal SetProjectRemDurChartSeriesMode(CurCumChartSeriesMode item) : base(24)
            {
                this.item = item;
            }
        }

        public static Msg NewSetProjectRemDurChartSeriesMode(CurCumChartSeriesMode item) => new SetProjectRemDurChartSeriesMode(item);
        public bool IsSetProjectRemDurChartSeriesMode => Tag == 24;

        /// <summary>
        /// Has the same payload type as tag 23's case; the two are told apart only by class and
        /// tag.
        /// </summary>
        public class SetProjectRemDurChartXAxisMode : Msg
        {
            internal readonly CurCumChartXAxisMode item;

            internal SetProjectRemDurChartXAxisMode(CurCumChartXAxisMode item) : base(25)
            {
                this.item = item;
            }
        }

        public static Msg NewSetProjectRemDurChartXAxisMode(CurCumChartXAxisMode item) => new SetProjectRemDurChartXAxisMode(item);
        public bool IsSetProjectRemDurChartXAxisMode => Tag == 25;

        /// <summary>
        /// Carries the reorder's event arguments as given; no series order is worked out here.
        /// </summary>
        public class ActivityTimeSeriesReordered : Msg
        {
            internal readonly ActivityTimeSeriesReorderedEventArgs item;

            internal ActivityTimeSeriesReordered(ActivityTimeSeriesReorderedEventArgs item) : base(26)
            {
                this.item = item;
            }
        }

        public static Msg NewActivityTimeSeriesReordered(ActivityTimeSeriesReorderedEventArgs item) => new ActivityTimeSeriesReordered(item);
        public bool IsActivityTimeSeriesReordered => Tag == 26;

        /// <summary>
        /// Add and remove carry the same ActivityTimeSeries type, so only tags 27 and 28 say which
        /// way the change goes.
        /// </summary>
        public class AddActivityTimeSeries : Msg
        {
            internal readonly ActivityTimeSeries item;

            internal AddActivityTimeSeries(ActivityTimeSeries item) : base(27)
            {
                this.item = item;
            }
        }

        public static Msg NewAddActivityTimeSeries(ActivityTimeSeries item) => new AddActivityTimeSeries(item);
        public bool IsAddActivityTimeSeries => Tag == 27;

        public class RemoveActivityTimeSeries : Msg
        {
            internal readonly ActivityTimeSeries item;

            internal RemoveActivityTimeSeries(ActivityTimeSeries item) : base(28)
            {
                this.item = item;
            }
        }

        public static Msg NewRemoveActivityTimeSeries(ActivityTimeSeries item) => new RemoveActivityTimeSeries(item);
        public bool IsRemoveActivityTimeSeries => Tag == 28;

        /// <summary>
        /// Tags 29 and 30 wrap the same Arrows.View.ExternalMessage payload. A handler tells them
        /// apart only by tag or case class, not by the message inside.
        /// </summary>
        public class ForwardArrowsAnalysisMessage : Msg
        {
            internal readonly Arrows.View.ExternalMessage item;

            internal ForwardArrowsAnalysisMessage(Arrows.View.ExternalMessage item) : base(29)
            {
                this.item = item;
            }
        }

        public static Msg NewForwardArrowsAnalysisMessage(Arrows.View.ExternalMessage item) => new ForwardArrowsAnalysisMessage(item);
        public bool IsForwardArrowsAnalysisMessage => Tag == 29;

        public class ForwardArrowsAnalysisAsyncMessage : Msg
        {
            internal readonly Arrows.View.ExternalMessage item;

            internal ForwardArrowsAnalysisAsyncMessage(Arrows.View.ExternalMessage item) : base(30)
            {
                this.item = item;
            }
        }

        public static Msg NewForwardArrowsAnalysisAsyncMessage(Arrows.View.ExternalMessage item) => new ForwardArrowsAnalysisAsyncMessage(item);
        public bool IsForwardArrowsAnalysisAsyncMessage => Tag == 30;

        /// <summary>
        /// Payload-free cases return one shared instance on every read, so the property allocates
        /// nothing and any two reads give the same object.
        /// </summary>
        public static Msg CompleteArrowsAnalysisAsyncMessage => _unique_CompleteArrowsAnalysisAsyncMessage;
        public bool IsCompleteArrowsAnalysisAsyncMessage => Tag == 31;

        /// <summary>
        /// LaunchReportExport (32) and ExportReport (33) are distinct shared instances, so a
        /// handler must branch on each tag separately.
        /// </summary>
        public static Msg LaunchReportExport => _unique_LaunchReportExport;
        public bool IsLaunchReportExport => Tag == 32;

        public static Msg ExportReport => _unique_ExportReport;
        public bool IsExportReport => Tag == 33;

        /// <summary>
        /// A handler must unwrap Types.Cancellable before it reaches the optional
        /// Report.Core.ExportError inside.
        /// </summary>
        public class OnReportExportComplete : Msg
        {
            internal readonly Types.Cancellable<FSharpValueOption<Report.Core.ExportError>> item;

            internal OnReportExportComplete(Types.Cancellable<FSharpValueOption<Report.Core.ExportError>> item) : base(34)
            {
                this.item = item;
            }
        }

        public static Msg NewOnReportExportComplete(Types.Cancellable<FSharpValueOption<Report.Core.ExportError>> item) => new OnReportExportComplete(item);
        public bool IsOnReportExportComplete => Tag == 34;

        /// <summary>
        /// CancelReportExport (35) and CloseReportExport (36) take the same shared-instance form.
        /// </summary>
        public static Msg CancelReportExport => _unique_CancelReportExport;
        public bool IsCancelReportExport => Tag == 35;

        public static Msg CloseReportExport => _unique_CloseReportExport;
        public bool IsCloseReportExport => Tag == 36;

        /// <summary>
        /// The payload is a value option, so ValueNone is a message of its own, distinct from
        /// selecting row 0.
        /// </summary>
        public class GanttSelectRow : Msg
        {
            internal readonly FSharpValueOption<int> item;

            internal GanttSelectRow(FSharpValueOption<int> item) : base(37)
            {
                this.item = item;
            }
        }

        public static Msg NewGanttSelectRow(FSharpValueOption<int> item) => new GanttSelectRow(item);
        public bool IsGanttSelectRow => Tag == 37;

        /// <summary>
        /// Down (38) and up (39) carry no row number.
        /// </summary>
        public static Msg GanttMoveSelectionDown => _unique_GanttMoveSelectionDown;
        public bool IsGanttMoveSelectionDown => Tag == 38;

        public static Msg GanttMoveSelectionUp => _unique_GanttMoveSelectionUp;
        public bool IsGanttMoveSelectionUp => Tag == 39;

        /// <summary>
        /// The payload has the type that changeSelectedActivitySubView takes; that method rebuilds
        /// GanttViewState with only the sub-view replaced.
        /// </summary>
        public class GanttChangeSelectedActivitySubView : Msg
        {
            internal readonly SelectedActivityDetailsSubView item;

            internal GanttChangeSelectedActivitySubView(SelectedActivityDetailsSubView item) : base(40)
            {
                this.item = item;
            }
        }

        public static Msg NewGanttChangeSelectedActivitySubView(SelectedActivityDetailsSubView item) => new GanttChangeSelectedActivitySubView(item);
        public bool IsGanttChangeSelectedActivitySubView => Tag == 40;

        /// <summary>
        /// Tags 41 to 46 each carry a lone bool for a different Gantt option. Because the payload
        /// types match, using the wrong factory sends the value to the wrong option without any
        /// compile error.
        /// </summary>
        public class SetGanttLock : Msg
        {
            internal readonly bool item;

            internal SetGanttLock(bool item) : base(41)
            {
                this.item = item;
            }
        }

        public static Msg NewSetGanttLock(bool item) => new SetGanttLock(item);
        public bool IsSetGanttLock => Tag == 41;

        public class SetGanttSortField : Msg
        {
            internal readonly ActivitySortField item;

            internal SetGanttSortField(ActivitySortField item) : base(42)
            {
                this.item = item;
            }
        }

        public static Msg NewSetGanttSortField(ActivitySortField item) => new SetGanttSortField(item);
        public bool IsSetGanttSortField => Tag == 42;

        public class SetGanttSortFieldIsAscending : Msg
        {
            internal readonly bool item;

            internal SetGanttSortFieldIsAscending(bool item) : base(43)
            {
                this.item = item;
            }
        }

        public static Msg NewSetGanttSortFieldIsAscending(bool item) => new SetGanttSortFieldIsAscending(item);
        public bool IsSetGanttSortFieldIsAscending => Tag == 43;

        public class SetGanttIsGroupedByWbs : Msg
        {
            internal readonly bool item;

            internal SetGanttIsGroupedByWbs(bool item) : base(44)
            {
                this.item = item;
            }
        }

        public static Msg NewSetGanttIsGroupedByWbs(bool item) => new SetGanttIsGroupedByWbs(item);
        public bool IsSetGanttIsGroupedByWbs => Tag == 44;

        public class SetGanttIsFilteringEnabled : Msg
        {
            internal readonly bool item;

            internal SetGanttIsFilteringEnabled(bool item) : base(45)
            {
                this.item = item;
            }
        }

        public static Msg NewSetGanttIsFilteringEnabled(bool item) => new SetGanttIsFilteringEnabled(item);
        public bool IsSetGanttIsFilteringEnabled => Tag == 45;

        public class SetGanttMustAllFiltersMatch : Msg
        {
            internal readonly bool item;

            internal SetGanttMustAllFiltersMatch(bool item) : base(46)
            {
                this.item = item;
            }
        }

        public static Msg NewSetGanttMustAllFiltersMatch(bool item) => new SetGanttMustAllFiltersMatch(item);
        public bool IsSetGanttMustAllFiltersMatch => Tag == 46;

        /// <summary>
        /// The only Gantt filter case with two values: item1 names the built-in filter and item2
        /// says whether it is active.
        /// </summary>
        public class SetGanttFilterIsActive : Msg
        {
            internal readonly Gantt.BuiltInActivityFilter item1;
            internal readonly bool item2;

            internal SetGanttFilterIsActive(Gantt.BuiltInActivityFilter item1, bool item2) : base(47)
            {
                this.item1 = item1;
                this.item2 = item2;
            }
        }

        public static Msg NewSetGanttFilterIsActive(Gantt.BuiltInActivityFilter item1, bool item2) => new SetGanttFilterIsActive(item1, item2);
        public bool IsSetGanttFilterIsActive => Tag == 47;

        public class SetGanttShowExceptionLines : Msg
        {
            internal readonly bool item;

            internal SetGanttShowExceptionLines(bool item) : base(48)
            {
                this.item = item;
            }
        }

        public static Msg NewSetGanttShowExceptionLines(bool item) => new SetGanttShowExceptionLines(item);
        public bool IsSetGanttShowExceptionLines => Tag == 48;

        /// <summary>
        /// UpdateGanttStructure (49) and GanttCollapseAll (50) carry no payload and are read from
        /// shared instances, like tag 31.
        /// </summary>
        public static Msg UpdateGanttStructure => _unique_UpdateGanttStructure;
        public bool IsUpdateGanttStructure => Tag == 49;

        public static Msg GanttCollapseAll => _unique_GanttCollapseAll;
        public bool IsGanttCollapseAll => Tag == 50;

        /// <summary>
        /// Tag 54 has the same shape as tag 34 but holds Gantt.ExportError inside
        /// Types.Cancellable, so the two export results cannot be mixed up by payload type.
        /// </summary>
        public class OnGanttExportComplete : Msg
        {
            internal readonly Types.Cancellable<FSharpValueOption<Gantt.ExportError>> item;

            internal OnGanttExportComplete(Types.Cancellable<FSharpValueOption<Gantt.ExportError>> item) : base(54)
            {
                this.item = item;
            }
        }

        /// <summary>
        /// LabelsMode (57) and ColorsMode (58) are separate types, so these two cases cannot take
        /// each other's payload.
        /// </summary>
        public class SetLabelsMode : Msg
        {
            internal readonly LabelsMode item;

            internal SetLabelsMode(LabelsMode item) : base(57)
            {
                this.item = item;
            }
        }

        public class SetColorsMode : Msg
        {
            internal readonly ColorsMode item;

            internal SetColorsMode(ColorsMode item) : base(58)
            {
                this.item = item;
            }
        }

        public class SetIsLegendPaneExpanded : Msg
        {
            internal readonly bool item;

            internal SetIsLegendPaneExpanded(bool item) : base(59)
            {
                this.item = item;
            }
        }

        /// <summary>
        /// Tag 60 carries a TimelinePartitionScheme, the same type AnalyzeDatasetTask passes as
        /// Weekly to the initial pipeline.
        /// </summary>
        public class SetPartitionScheme : Msg
        {
            internal readonly TimelinePartitionScheme item;

            internal SetPartitionScheme(TimelinePartitionScheme item) : base(60)
            {
                this.item = item;
            }
        }

        public class SetShowDelayAnnotations : Msg
        {
            internal readonly bool item;

            internal SetShowDelayAnnotations(bool item) : base(61)
            {
                this.item = item;
            }
        }

        /// <summary>
        /// Tag 62 pairs an int with a bool, read by position as item1 and item2.
        /// </summary>
        public class SetNodeExpansion : Msg
        {
            internal readonly int item1;
            internal readonly bool item2;

            internal SetNodeExpansion(int item1, bool item2) : base(62)
            {
                this.item1 = item1;
                this.item2 = item2;
            }
        }

        /// <summary>
        /// Unlike the item-named cases, tags 63 and 64 name their second field, so the open-search
        /// or focus flag is read by name.
        /// </summary>
        public class SetIsFindActive : Msg
        {
            internal readonly bool _isActive;
            internal readonly bool _openSearchAutomatically;

            internal SetIsFindActive(bool _isActive, bool _openSearchAutomatically) : base(63)
            {
                this._isActive = _isActive;
                this._openSearchAutomatically = _openSearchAutomatically;
            }
        }

        /// <summary>
        /// item1 is a value option, so ValueNone sent with a focus flag is a valid message.
        /// </summary>
        public class SetActivityToFind : Msg
        {
            internal readonly FSharpValueOption<ElementHandle> item1;
            internal readonly bool _focusOnActivity;

            internal SetActivityToFind(FSharpValueOption<ElementHandle> item1, bool _focusOnActivity) : base(64)
            {
                this.item1 = item1;
                this._focusOnActivity = _focusOnActivity;
            }
        }

        /// <summary>
        /// Tag 65 takes ElementHandle directly, unlike tag 64's value option.
        /// </summary>
        public class SetTargetActivityView : Msg
        {
            internal readonly ElementHandle item;

            internal SetTargetActivityView(ElementHandle item) : base(65)
            {
                this.item = item;
            }
        }

        /// <summary>
        /// Tag 67 carries a double, the same type as Model.nearCriticalEdit.
        /// </summary>
        public class EditNearCritical : Msg
        {
            internal readonly double item;

            internal EditNearCritical(double item) : base(67)
            {
                this.item = item;
            }
        }

        /// <summary>
        /// Carries a full PaneStates plus a setting string and one ScreenPaneState, the last two in
        /// named fields.
        /// </summary>
        public class UpdatePanes : Msg
        {
            internal readonly PaneStates item1;
            internal readonly string _setting;
            internal readonly ScreenPaneState _state;

            internal UpdatePanes(PaneStates item1, string _setting, ScreenPaneState _state) : base(74)
            {
                this.item1 = item1;
                this._setting = _setting;
                this._state = _state;
            }
        }

        /// <summary>
        /// The array goes by reference: changing its elements after sending also changes what the
        /// message holds, and what any Model given the same array holds.
        /// </summary>
        public class UpdateGanttColumns : Msg
        {
            internal readonly GanttColumn[] item;

            internal UpdateGanttColumns(GanttColumn[] item) : base(75)
            {
                this.item = item;
            }
        }
    }
}
