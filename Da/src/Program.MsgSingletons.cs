/*
 * Defines part of a closed set of application messages, each identified by an integer tag.
 * Messages with no data are created once as shared static instances and handed out by static
 * properties. Messages that carry data are built on each call by New-prefixed factory methods,
 * each constructing a dedicated subtype. The Is-prefixed properties let callers test which message
 * they hold by comparing Tag with the number fixed for that case, so the numbers used in
 * constructors, factories and checks must stay in agreement.
 */
using System;
using System.Windows;
using Microsoft.Data.Sqlite;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using F = System.IO.File;
using D = System.IO.Directory;
using FI = System.IO.FileInfo;
using DI = System.IO.DirectoryInfo;
using Da.Shared; // For F# types
using Da.Views; // For Loading
using FC = Framework.Core;

namespace Da
{
    public static partial class Program
    {
        public partial class Msg : IEquatable<Program.Msg>, System.Collections.IStructuralEquatable
        {
            /// <summary>
            /// Each data-free case is allocated once here with its tag, so every read of
            /// CheckLicense returns this same object rather than a new one. Tags skipped in this
            /// list, such as 4 through 18 and 20, belong to cases that carry data, as the checks
            /// below show (IsDatasetManagement tests 4).
            /// </summary>
            internal static readonly Msg _unique_CheckLicense = new Msg(0);
            internal static readonly Msg _unique_ManageLicense = new Msg(1);
            internal static readonly Msg _unique_ChangeReportingSetting = new Msg(2);
            internal static readonly Msg _unique_OpenDataset = new Msg(3);
            internal static readonly Msg _unique_RefreshCurrentPeriodComboBoxes = new Msg(19);
            internal static readonly Msg _unique_CompleteArrowsAnalysisAsyncMessage = new Msg(31);
            internal static readonly Msg _unique_LaunchReportExport = new Msg(32);
            internal static readonly Msg _unique_ExportReport = new Msg(33);
            internal static readonly Msg _unique_CancelReportExport = new Msg(35);
            internal static readonly Msg _unique_CloseReportExport = new Msg(36);
            internal static readonly Msg _unique_GanttMoveSelectionDown = new Msg(38);
            internal static readonly Msg _unique_GanttMoveSelectionUp = new Msg(39);
            internal static readonly Msg _unique_UpdateGanttStructure = new Msg(49);
            internal static readonly Msg _unique_GanttCollapseAll = new Msg(50);
            internal static readonly Msg _unique_GanttExpandAll = new Msg(51);
            internal static readonly Msg _unique_LaunchGanttExport = new Msg(52);
            internal static readonly Msg _unique_ExportGantt = new Msg(53);
            internal static readonly Msg _unique_CancelGanttExport = new Msg(55);
            internal static readonly Msg _unique_CloseGanttExport = new Msg(56);
            internal static readonly Msg _unique_StartNearCriticalEdit = new Msg(66);
            internal static readonly Msg _unique_CancelNearCriticalEdit = new Msg(68);
            internal static readonly Msg _unique_SubmitNearCriticalEdit = new Msg(69);
            internal static readonly Msg _unique_ClearNearCritical = new Msg(70);
            internal static readonly Msg _unique_OpenAnalysisSettings = new Msg(71);
            internal static readonly Msg _unique_CloseAnalysisSettings = new Msg(72);
            internal static readonly Msg _unique_UpdateAnalysisSettings = new Msg(73);
            internal static readonly Msg _unique_PrevAnnotationPage = new Msg(81);
            internal static readonly Msg _unique_NextAnnotationPage = new Msg(82);
            internal static readonly Msg _unique_FlushLogs = new Msg(87);
            internal static readonly Msg _unique_FlushLogsCompleted = new Msg(88);
            internal static readonly Msg _unique_Exit = new Msg(89);
            internal static readonly Msg _unique_ShutDown = new Msg(90);
            internal static readonly Msg _unique_NoOp = new Msg(93);

            /// <summary>
            /// Stores the tag that identifies the case. The data-free singletons pass their own
            /// number directly, for example 93 for NoOp.
            /// </summary>
            internal Msg(int _tag) { this._tag = _tag; }

            /// <summary>
            /// Returns the cached instance, so two reads of CheckLicense give the same reference.
            /// </summary>
            public static Msg CheckLicense => _unique_CheckLicense;
            public static Msg ManageLicense => _unique_ManageLicense;
            public static Msg ChangeReportingSetting => _unique_ChangeReportingSetting;
            public static Msg OpenDataset => _unique_OpenDataset;
            /// <summary>
            /// Unlike the data-free properties, each factory call allocates a new message wrapping
            /// its argument.
            /// </summary>
            public static Msg NewDatasetManagement(Da.DatasetManagement.Msg item) => new DatasetManagement(item);
            public static Msg NewNewVersionDetected(string item) => new NewVersionDetected(item);
            public static Msg NewGoToVersionsWebpage(bool _highlightCurrentVersion) => new GoToVersionsWebpage(_highlightCurrentVersion);
            public static Msg NewGoToUrl(string _url) => new GoToUrl(_url);
            /// <summary>
            /// Bundles six results into one message, in this constructor order: a TimeSpan, a Guid,
            /// a string, a schedule cache, arrows analysis results and a partitioned dataset.
            /// </summary>
            public static Msg NewDatasetInitialized(TimeSpan item1, Guid item2, string item3, ScheduleCaching.ScheduleInputsOutputsCache item4, Da.Arrows.View.ArrowsAnalysisResults item5, Da.Arrows.Core.PartitionedDataset item6) => new DatasetInitialized(item1, item2, item3, item4, item5, item6);
            public static Msg NewCancelDatasetProcessing(Program.RestorationStep item) => new CancelDatasetProcessing(item);
            /// <summary>
            /// The payload is an optional tuple whose first element is itself optional, so a
            /// value-option None can be passed at either level. The remaining tuple elements are a
            /// bool, an int and a selection offset mode.
            /// </summary>
            public static Msg NewSelectTimelineNode(FSharpValueOption<ValueTuple<FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode>> item) => new SelectTimelineNode(item);
            public static Msg NewSelectActivity(Da.Shared.SelectActivityArgs item) => new SelectActivity(item);
            public static Msg NewFindActivity(Da.Shared.FindActivityArgs item) => new FindActivity(item);
            public static Msg NewSelectScreen(Da.Shared.Screen item) => new SelectScreen(item);
            public static Msg NewGoToReportSectionIdx(int item) => new GoToReportSectionIdx(item);
            public static Msg NewGoToReportSection(Da.Shared.ReportSection item) => new GoToReportSection(item);
            public static Msg NewGoToPeriodDetail(int item) => new GoToPeriodDetail(item);
            public static Msg NewGoToPeriodOverview(int item) => new GoToPeriodOverview(item);
            public static Msg NewGoToPeriodCumAccel(int item) => new GoToPeriodCumAccel(item);
            /// <summary>
            /// Tag 19 sits between data-carrying cases, which is why this cached instance appears
            /// among the factories. IsRefreshCurrentPeriodComboBoxes tests the same 19.
            /// </summary>
            public static Msg RefreshCurrentPeriodComboBoxes => _unique_RefreshCurrentPeriodComboBoxes;
            public static Msg NewSetProjectFinishChartSeriesMode(Da.Shared.CurCumChartSeriesMode item) => new SetProjectFinishChartSeriesMode(item);

            /// <summary>
            /// Each check reads Tag, so it is true only for the one case with that number. For
            /// example, OpenDataset is created with 3, so IsOpenDataset is true for it and every
            /// other check here is false.
            /// </summary>
            public bool IsCheckLicense => Tag == 0;
            public bool IsManageLicense => Tag == 1;
            public bool IsChangeReportingSetting => Tag == 2;
            public bool IsOpenDataset => Tag == 3;
            public bool IsDatasetManagement => Tag == 4;
            public bool IsNewVersionDetected => Tag == 5;
            public bool IsGoToVersionsWebpage => Tag == 6;
            public bool IsGoToUrl => Tag == 7;
            public bool IsDatasetInitialized => Tag == 8;
            public bool IsCancelDatasetProcessing => Tag == 9;
            public bool IsSelectTimelineNode => Tag == 10;
            public bool IsSelectActivity => Tag == 11;
            public bool IsFindActivity => Tag == 12;
            public bool IsSelectScreen => Tag == 13;
            public bool IsGoToReportSectionIdx => Tag == 14;
            public bool IsGoToReportSection => Tag == 15;
            public bool IsGoToPeriodDetail => Tag == 16;
            public bool IsGoToPeriodOverview => Tag == 17;
            public bool IsGoToPeriodCumAccel => Tag == 18;
            public bool IsRefreshCurrentPeriodComboBoxes => Tag == 19;
            /// <summary>
            /// Tag 20 is the case carrying a chart series mode, built by
            /// NewSetProjectFinishChartSeriesMode.
            /// </summary>
            public bool IsSetProjectFinishChartSeriesMode => Tag == 20;
        }
    }
}
