/*
 * Declares the Msg cases whose tags run from 51 to 79, each with a matching Is property, for an
 * Elmish-style message type. Payload-free cases are exposed as static properties that read a
 * stored _unique_ field instead of constructing a new object. Cases with data get a New factory
 * that passes its arguments, in order, to the nested case class of the same name. Each Is property
 * compares Tag with one fixed integer, and no two properties here use the same value, so at most
 * one of them is true for a given Msg.
 */
using SystemMod = System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Media.Effects;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Elmish;
using UtilFs;
using Framework;
using Controls;
using EPPlus = OfficeOpenXml;
using Serilog;
using static Serilog.Log;
using Da.Shared;
using Da.Cs;
using Da.Views;
using static Da.Arrows.Core;
using static Da.Arrows.View;
using Http = System.Net.Http;
using JsonSerializer = System.Text.Json.JsonSerializer;
using Microsoft.Win32;

namespace Da
{
    public static partial class Program
    {
        /// Messages.
        public partial class Msg
        {
            /// <summary>
            /// Payload-free case: every read of this property returns whatever
            /// _unique_GanttExpandAll holds, so callers share one object rather than allocating per
            /// message.
            /// </summary>
            public static Msg GanttExpandAll =>
                _unique_GanttExpandAll;

            /// <summary>
            /// True only when Tag is 51, the value this file pairs with the expand-all case.
            /// </summary>
            public bool IsGanttExpandAll =>
                Tag == 51;

            public static Msg LaunchGanttExport =>
                _unique_LaunchGanttExport;

            public bool IsLaunchGanttExport =>
                Tag == 52;

            public static Msg ExportGantt =>
                _unique_ExportGantt;

            public bool IsExportGantt =>
                Tag == 53;

            /// <summary>
            /// Carries the export outcome wrapped in Types.Cancellable; the inner FSharpValueOption
            /// may be ValueNone as well as an ExportError.
            /// </summary>
            public static Msg NewOnGanttExportComplete(Types.Cancellable<FSharpValueOption<Gantt.ExportError>> item) =>
                new Msg.OnGanttExportComplete(item);

            /// <summary>
            /// Export cases use consecutive tags, from 52 for launching through 56 for closing.
            /// </summary>
            public bool IsOnGanttExportComplete =>
                Tag == 54;

            public static Msg CancelGanttExport =>
                _unique_CancelGanttExport;

            public bool IsCancelGanttExport =>
                Tag == 55;

            public static Msg CloseGanttExport =>
                _unique_CloseGanttExport;

            public bool IsCloseGanttExport =>
                Tag == 56;

            public static Msg NewSetLabelsMode(LabelsMode item) =>
                new Msg.SetLabelsMode(item);

            public bool IsSetLabelsMode =>
                Tag == 57;

            public static Msg NewSetColorsMode(ColorsMode item) =>
                new Msg.SetColorsMode(item);

            public bool IsSetColorsMode =>
                Tag == 58;

            public static Msg NewSetIsLegendPaneExpanded(bool item) =>
                new Msg.SetIsLegendPaneExpanded(item);

            public bool IsSetIsLegendPaneExpanded =>
                Tag == 59;

            public static Msg NewSetPartitionScheme(TimelinePartitionScheme item) =>
                new Msg.SetPartitionScheme(item);

            public bool IsSetPartitionScheme =>
                Tag == 60;

            public static Msg NewSetShowDelayAnnotations(bool item) =>
                new Msg.SetShowDelayAnnotations(item);

            public bool IsSetShowDelayAnnotations =>
                Tag == 61;

            /// <summary>
            /// The first argument is an int identifying the node and the second is the bool
            /// expansion flag; both go to the case unchanged and in this order.
            /// </summary>
            public static Msg NewSetNodeExpansion(int item1, bool item2) =>
                new Msg.SetNodeExpansion(item1, item2);

            public bool IsSetNodeExpansion =>
                Tag == 62;

            /// <summary>
            /// Both arguments are bools, so argument order matters. The first becomes the active
            /// flag and the second the automatic-search flag.
            /// </summary>
            public static Msg NewSetIsFindActive(bool _isActive, bool _openSearchAutomatically) =>
                new Msg.SetIsFindActive(_isActive, _openSearchAutomatically);

            public bool IsSetIsFindActive =>
                Tag == 63;

            /// <summary>
            /// item1 is optional: callers may pass ValueNone instead of an ElementHandle.
            /// _focusOnActivity is forwarded alongside it unchanged.
            /// </summary>
            public static Msg NewSetActivityToFind(FSharpValueOption<ElementHandle> item1, bool _focusOnActivity) =>
                new Msg.SetActivityToFind(item1, _focusOnActivity);

            public bool IsSetActivityToFind =>
                Tag == 64;

            public static Msg NewSetTargetActivityView(ElementHandle item) =>
                new Msg.SetTargetActivityView(item);

            public bool IsSetTargetActivityView =>
                Tag == 65;

            public static Msg StartNearCriticalEdit =>
                _unique_StartNearCriticalEdit;

            public bool IsStartNearCriticalEdit =>
                Tag == 66;

            /// <summary>
            /// The near-critical edit uses tags 66 to 70, running from start, edit value, cancel
            /// and submit through clear. Only this case carries data, a double.
            /// </summary>
            public static Msg NewEditNearCritical(double item) =>
                new Msg.EditNearCritical(item);

            public bool IsEditNearCritical =>
                Tag == 67;

            public static Msg CancelNearCriticalEdit =>
                _unique_CancelNearCriticalEdit;

            public bool IsCancelNearCriticalEdit =>
                Tag == 68;

            public static Msg SubmitNearCriticalEdit =>
                _unique_SubmitNearCriticalEdit;

            public bool IsSubmitNearCriticalEdit =>
                Tag == 69;

            public static Msg ClearNearCritical =>
                _unique_ClearNearCritical;

            public bool IsClearNearCritical =>
                Tag == 70;

            public static Msg OpenAnalysisSettings =>
                _unique_OpenAnalysisSettings;

            public bool IsOpenAnalysisSettings =>
                Tag == 71;

            public static Msg CloseAnalysisSettings =>
                _unique_CloseAnalysisSettings;

            public bool IsCloseAnalysisSettings =>
                Tag == 72;

            public static Msg UpdateAnalysisSettings =>
                _unique_UpdateAnalysisSettings;

            public bool IsUpdateAnalysisSettings =>
                Tag == 73;

            /// <summary>
            /// Builds the case from three values: the PaneStates, a setting name string and a
            /// ScreenPaneState, forwarded in that order.
            /// </summary>
            public static Msg NewUpdatePanes(PaneStates item1, string _setting, ScreenPaneState _state) =>
                new Msg.UpdatePanes(item1, _setting, _state);

            public bool IsUpdatePanes =>
                Tag == 74;

            public static Msg NewUpdateGanttColumns(GanttColumn[] item) =>
                new Msg.UpdateGanttColumns(item);

            public bool IsUpdateGanttColumns =>
                Tag == 75;

            /// <summary>
            /// The three reanalysis factories take the same two arguments, a PartitionedDataset and
            /// ArrowsAnalysisResults. Only the case class, and so the Tag from 76 to 78, records
            /// which change triggered the reanalysis.
            /// </summary>
            public static Msg NewReanalysisCompletedAfterTargetChanged(PartitionedDataset item1, ArrowsAnalysisResults item2) =>
                new Msg.ReanalysisCompletedAfterTargetChanged(item1, item2);

            public bool IsReanalysisCompletedAfterTargetChanged =>
                Tag == 76;

            public static Msg NewReanalysisCompletedAfterNearCriticalEdit(PartitionedDataset item1, ArrowsAnalysisResults item2) =>
                new Msg.ReanalysisCompletedAfterNearCriticalEdit(item1, item2);

            public bool IsReanalysisCompletedAfterNearCriticalEdit =>
                Tag == 77;

            /// <summary>
            /// Tag 78 separates this result from the target-change (76) and near-critical-edit (77)
            /// results, which carry the same types.
            /// </summary>
            public static Msg NewReanalysisCompletedAfterAnalysisSettingsUpdated(PartitionedDataset item1, ArrowsAnalysisResults item2) =>
                new Msg.ReanalysisCompletedAfterAnalysisSettingsUpdated(item1, item2);

            public bool IsReanalysisCompletedAfterAnalysisSettingsUpdated =>
                Tag == 78;

            /// <summary>
            /// NodeClickType comes first and the int second, in the reverse order from
            /// NewSetNodeExpansion, where the int leads.
            /// </summary>
            public static Msg NewSelectNetworkNode(NodeClickType item1, int item2) =>
                new Msg.SelectNetworkNode(item1, item2);

            /// <summary>
            /// Tag 79 is the highest value tested in this file.
            /// </summary>
            public bool IsSelectNetworkNode =>
                Tag == 79;
        }
    }
}
