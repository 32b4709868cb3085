/*
 * Declares the Msg cases whose Is checks use tag numbers 21 through 50. They cover chart series
 * and x-axis modes, adding, removing and reordering activity time series, forwarding to the arrows
 * analysis view, report export, and Gantt selection, locking, sorting, grouping and filtering.
 * Each case that carries data is a nested positional record deriving from Msg, with a static New
 * factory typed as Msg and an Is property that compares Tag with that case's fixed number. Cases
 * without data have no nested record here; a static property returns the value held in a _unique_
 * field instead. Tag numbers rise by one per case in declaration order.
 */
namespace Da;

public static partial class Program
{
    public partial record Msg
    {
        /// <summary>
        /// Positional record, so Item is an init-only property that takes part in value equality.
        /// Record equality also compares the runtime type, so this never equals a
        /// SetCumAccelChartXAxisMode holding the same mode.
        /// </summary>
        public record SetProjectFinishChartXAxisMode(Shared.CurCumChartXAxisMode Item) : Msg
        {
        }

        /// <summary>
        /// The return type is Msg rather than the nested record, so callers hold the base type
        /// without casting. Every New factory below follows this pattern.
        /// </summary>
        public static Msg NewSetProjectFinishChartXAxisMode(Shared.CurCumChartXAxisMode item) => new SetProjectFinishChartXAxisMode(item);

        /// <summary>
        /// Reads the number from Tag rather than testing the runtime type, so this constant has to
        /// match the Tag this case reports for the two checks to agree.
        /// </summary>
        public bool IsSetProjectFinishChartXAxisMode => Tag == 21;

        public record SetCumAccelChartSeriesMode(Shared.CurCumChartSeriesMode Item) : Msg
        {
        }

        public static Msg NewSetCumAccelChartSeriesMode(Shared.CurCumChartSeriesMode item) => new SetCumAccelChartSeriesMode(item);

        public bool IsSetCumAccelChartSeriesMode => Tag == 22;

        public record SetCumAccelChartXAxisMode(Shared.CurCumChartXAxisMode Item) : Msg
        {
        }

        public static Msg NewSetCumAccelChartXAxisMode(Shared.CurCumChartXAxisMode item) => new SetCumAccelChartXAxisMode(item);

        public bool IsSetCumAccelChartXAxisMode => Tag == 23;

        public record SetProjectRemDurChartSeriesMode(Shared.CurCumChartSeriesMode Item) : Msg
        {
        }

        public static Msg NewSetProjectRemDurChartSeriesMode(Shared.CurCumChartSeriesMode item) => new SetProjectRemDurChartSeriesMode(item);

        public bool IsSetProjectRemDurChartSeriesMode => Tag == 24;

        public record SetProjectRemDurChartXAxisMode(Shared.CurCumChartXAxisMode Item) : Msg
        {
        }

        public static Msg NewSetProjectRemDurChartXAxisMode(Shared.CurCumChartXAxisMode item) => new SetProjectRemDurChartXAxisMode(item);

        public bool IsSetProjectRemDurChartXAxisMode => Tag == 25;

        /// <summary>
        /// Carries the event-args object as its payload, not individual fields, so any reorder
        /// details stay inside that object.
        /// </summary>
        public record ActivityTimeSeriesReordered(Shared.ActivityTimeSeriesReorderedEventArgs Item) : Msg
        {
        }

        public static Msg NewActivityTimeSeriesReordered(Shared.ActivityTimeSeriesReorderedEventArgs item) => new ActivityTimeSeriesReordered(item);

        public bool IsActivityTimeSeriesReordered => Tag == 26;

        public record AddActivityTimeSeries(Shared.ActivityTimeSeries Item) : Msg
        {
        }

        public static Msg NewAddActivityTimeSeries(Shared.ActivityTimeSeries item) => new AddActivityTimeSeries(item);

        public bool IsAddActivityTimeSeries => Tag == 27;

        public record RemoveActivityTimeSeries(Shared.ActivityTimeSeries Item) : Msg
        {
        }

        public static Msg NewRemoveActivityTimeSeries(Shared.ActivityTimeSeries item) => new RemoveActivityTimeSeries(item);

        public bool IsRemoveActivityTimeSeries => Tag == 28;

        /// <summary>
        /// Shares its payload type with ForwardArrowsAnalysisAsyncMessage. Only the record type and
        /// the tag, 29 versus 30, tell the two apart.
        /// </summary>
        public record ForwardArrowsAnalysisMessage(Arrows.View.ExternalMessage Item) : Msg
        {
        }

        public static Msg NewForwardArrowsAnalysisMessage(Arrows.View.ExternalMessage item) => new ForwardArrowsAnalysisMessage(item);

        public bool IsForwardArrowsAnalysisMessage => Tag == 29;

        public record ForwardArrowsAnalysisAsyncMessage(Arrows.View.ExternalMessage Item) : Msg
        {
        }

        public static Msg NewForwardArrowsAnalysisAsyncMessage(Arrows.View.ExternalMessage item) => new ForwardArrowsAnalysisAsyncMessage(item);

        public bool IsForwardArrowsAnalysisAsyncMessage => Tag == 30;

        /// <summary>
        /// Has no nested record and no payload. Each read returns the value stored in the field
        /// rather than building a new Msg.
        /// </summary>
        public static Msg CompleteArrowsAnalysisAsyncMessage => _unique_CompleteArrowsAnalysisAsyncMessage;

        public bool IsCompleteArrowsAnalysisAsyncMessage => Tag == 31;

        public static Msg LaunchReportExport => _unique_LaunchReportExport;

        public bool IsLaunchReportExport => Tag == 32;

        public static Msg ExportReport => _unique_ExportReport;

        public bool IsExportReport => Tag == 33;

        /// <summary>
        /// The payload wraps an F# value option of ExportError inside Types.Cancellable. A
        /// completed export can therefore carry either an error or ValueNone inside whatever the
        /// Cancellable holds.
        /// </summary>
        public record OnReportExportComplete(Types.Cancellable<Microsoft.FSharp.Core.FSharpValueOption<Report.Core.ExportError>> Item)
            : Msg
        {
        }

        /// <summary>
        /// Takes the nested generic payload as given and only wraps it. No unwrapping or checking
        /// happens here.
        /// </summary>
        public static Msg NewOnReportExportComplete(Types.Cancellable<Microsoft.FSharp.Core.FSharpValueOption<Report.Core.ExportError>> item) =>
            new OnReportExportComplete(item);

        public bool IsOnReportExportComplete => Tag == 34;

        public static Msg CancelReportExport => _unique_CancelReportExport;

        public bool IsCancelReportExport => Tag == 35;

        public static Msg CloseReportExport => _unique_CloseReportExport;

        public bool IsCloseReportExport => Tag == 36;

        /// <summary>
        /// Because Item is an FSharpValueOption&lt;int&gt;, this message can carry a row number or
        /// ValueNone.
        /// </summary>
        public record GanttSelectRow(Microsoft.FSharp.Core.FSharpValueOption<int> Item) : Msg
        {
        }

        public static Msg NewGanttSelectRow(Microsoft.FSharp.Core.FSharpValueOption<int> item) => new GanttSelectRow(item);

        public bool IsGanttSelectRow => Tag == 37;

        /// <summary>
        /// A payload-less case like the one below it. Each is served from its own stored instance.
        /// </summary>
        public static Msg GanttMoveSelectionDown => _unique_GanttMoveSelectionDown;

        public bool IsGanttMoveSelectionDown => Tag == 38;

        public static Msg GanttMoveSelectionUp => _unique_GanttMoveSelectionUp;

        public bool IsGanttMoveSelectionUp => Tag == 39;

        public record GanttChangeSelectedActivitySubView(Shared.SelectedActivityDetailsSubView Item) : Msg
        {
        }

        public static Msg NewGanttChangeSelectedActivitySubView(Shared.SelectedActivityDetailsSubView item) => new GanttChangeSelectedActivitySubView(item);

        public bool IsGanttChangeSelectedActivitySubView => Tag == 40;

        /// <summary>
        /// The bool payload is the whole content. SetGanttLock(true) and SetGanttLock(false) differ
        /// only by Item under record equality.
        /// </summary>
        public record SetGanttLock(bool Item) : Msg
        {
        }

        public static Msg NewSetGanttLock(bool item) => new SetGanttLock(item);

        public bool IsSetGanttLock => Tag == 41;

        /// <summary>
        /// Carries which field to sort by. The sort direction arrives separately through
        /// SetGanttSortFieldIsAscending.
        /// </summary>
        public record SetGanttSortField(Shared.ActivitySortField Item) : Msg
        {
        }

        public static Msg NewSetGanttSortField(Shared.ActivitySortField item) => new SetGanttSortField(item);

        public bool IsSetGanttSortField => Tag == 42;

        public record SetGanttSortFieldIsAscending(bool Item) : Msg
        {
        }

        public static Msg NewSetGanttSortFieldIsAscending(bool item) => new SetGanttSortFieldIsAscending(item);

        public bool IsSetGanttSortFieldIsAscending => Tag == 43;

        public record SetGanttIsGroupedByWbs(bool Item) : Msg
        {
        }

        public static Msg NewSetGanttIsGroupedByWbs(bool item) => new SetGanttIsGroupedByWbs(item);

        public bool IsSetGanttIsGroupedByWbs => Tag == 44;

        public record SetGanttIsFilteringEnabled(bool Item) : Msg
        {
        }

        public static Msg NewSetGanttIsFilteringEnabled(bool item) => new SetGanttIsFilteringEnabled(item);

        public bool IsSetGanttIsFilteringEnabled => Tag == 45;

        public record SetGanttMustAllFiltersMatch(bool Item) : Msg
        {
        }

        public static Msg NewSetGanttMustAllFiltersMatch(bool item) => new SetGanttMustAllFiltersMatch(item);

        public bool IsSetGanttMustAllFiltersMatch => Tag == 46;

        /// <summary>
        /// The only case in this group with two items. Both take part in equality, and the factory
        /// below passes them in the same order: filter first, then the flag.
        /// </summary>
        public record SetGanttFilterIsActive(Gantt.BuiltInActivityFilter Item1, bool Item2) : Msg
        {
        }

        public static Msg NewSetGanttFilterIsActive(Gantt.BuiltInActivityFilter item1, bool item2) => new SetGanttFilterIsActive(item1, item2);

        public bool IsSetGanttFilterIsActive => Tag == 47;

        public record SetGanttShowExceptionLines(bool Item) : Msg
        {
        }

        public static Msg NewSetGanttShowExceptionLines(bool item) => new SetGanttShowExceptionLines(item);

        public bool IsSetGanttShowExceptionLines => Tag == 48;

        /// <summary>
        /// A payload-less case, returned from its stored field like the other singleton messages.
        /// </summary>
        public static Msg UpdateGanttStructure => _unique_UpdateGanttStructure;

        public bool IsUpdateGanttStructure => Tag == 49;

        public static Msg GanttCollapseAll => _unique_GanttCollapseAll;

        /// <summary>
        /// Tag 50 is the highest number checked in this group.
        /// </summary>
        public bool IsGanttCollapseAll => Tag == 50;
    }
}
