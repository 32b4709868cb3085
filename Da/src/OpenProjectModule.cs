/*
 * Builds the Elmish.WPF bindings of the open-schedules window. Every binding reads the
 * OpenProjectModel from the second item of the tuple it is given, and every user action becomes a
 * Msg for the update function. Commands that change the set use cmdParamIf: they are disabled
 * unless canEdit holds and their own condition is met, such as at least one active snapshot for
 * LoadDataset. The two item lists, unaligned activities and RDA conversion, reach the view through
 * list box controllers that controllerOf caches per row array. The encoding selector shows the
 * export catalog tool's encoding if that tool is open, otherwise the merge tool's, otherwise the
 * set's own.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Controls;
using Elmish.WPF;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using static Da.DatasetManagement;
using Binding = Elmish.WPF.Binding;

namespace Da;

/// <summary>The open-schedules window's bindings (Da.Views.OpenProjectWindow binds to these names).</summary>
public static partial class OpenProjectModule
{
    /// <summary>One list box controller per list of rows, so the view keeps its rows while the list stands.</summary>
    static readonly ConditionalWeakTable<SuperListBoxItem[], SuperListBoxController> rowControllers = new ConditionalWeakTable<SuperListBoxItem[], SuperListBoxController>();

    /// <summary>
    /// Maps an optional row array to an optional controller, and ValueNone stays ValueNone. With
    /// rows, GetValue looks up the array by reference. While the model keeps the same array
    /// instance, every binding pass returns the same controller object. A new array, even with
    /// equal contents, gets a new controller. Because the table holds its keys weakly, a controller
    /// is not kept alive by the table once nothing else references its array.
    /// </summary>
    static FSharpValueOption<SuperListBoxController> controllerOf(FSharpValueOption<SuperListBoxItem[]> items) =>
        items.IsNone
            ? FSharpValueOption<SuperListBoxController>.ValueNone
            : FSharpValueOption<SuperListBoxController>.NewValueSome(rowControllers.GetValue(items.Item, rows =>
            {
                // GetValue calls this factory only the first time an array is seen, and it stores
                // the result under that array.
                var controller = new SuperListBoxController();
                // The controller takes the rows once, when it is created. Later binding passes
                // with the same array return the cached controller without calling AddRange again.
                controller.AddRange(rows);
                return controller;
            }));

    /// <summary>Nothing runs in the background and no step waits on the user.</summary>
    static bool canEdit(OpenProjectModel m) => !m.isBusy && m.processingMessage == null && m.loadedDataset.IsNone;

    /// <summary>
    /// Turns a guard into the option that cmdParamIf expects. With ValueNone, Elmish.WPF reports
    /// that the command cannot execute, so a control bound to it is disabled.
    /// </summary>
    static FSharpValueOption<Msg> msgIf(bool condition, Msg msg) =>
        condition ? FSharpValueOption<Msg>.NewValueSome(msg) : FSharpValueOption<Msg>.ValueNone;

    /// <summary>
    /// The type parameter a is the parent's half of the tuple, and no binding reads it. Each Invoke
    /// name must match a binding path in the view. Nodes and StoredDatasets key their rows by node
    /// Id and datasetNumber, so rows are matched by key across updates. A missing stored-set
    /// selection shows as -1. Setting an index of 0 or more sends OpenStoredDataset with that row's
    /// number, and -1 sends OpenNewDataset. For example, ToggleNodeIsActive on id 5, found in
    /// inactiveNodes, sends SetNodeIsActive(5, true). RequestQuickLoad checks only for a selection
    /// and isBusy, not canEdit.
    /// </summary>
    public static FSharpList<Binding<Tuple<a, OpenProjectModel>, Msg>> bindings<a>() =>
        ListModule.OfArray(new[]
        {
            Binding.subModelSeq<Tuple<a, OpenProjectModel>, Da.Shared.IOpenedDatasetNode[], Da.Shared.IOpenedDatasetNode, int, Msg>(
                FuncConvert.FromFunc((Tuple<a, OpenProjectModel> m) => m.Item2.rootNodes),
                FuncConvert.FromFunc((Da.Shared.IOpenedDatasetNode node) => node.Id),
                FuncConvert.FromFunc((Unit u) => openedDatasetNodeBindings<a>())).Invoke("Nodes"),
            Binding.subModelSeq<Tuple<a, OpenProjectModel>, StoredDataset[], StoredDataset, int, Msg>(
                FuncConvert.FromFunc((Tuple<a, OpenProjectModel> m) => m.Item2.storedDatasets),
                FuncConvert.FromFunc((StoredDataset s) => s.datasetNumber),
                FuncConvert.FromFunc((Unit u) => storedDatasetBindings<Tuple<a, OpenProjectModel>, Msg>())).Invoke("StoredDatasets"),
            // Choosing a stored set opens it; clearing the choice starts a new set.
            Binding.twoWay<Tuple<a, OpenProjectModel>, int, Msg>(
                FuncConvert.FromFunc((Tuple<a, OpenProjectModel> m) => m.Item2.selectedStoredDatasetIdx?.Value ?? -1),
                FuncConvert.FromFunc((int idx, Tuple<a, OpenProjectModel> m) =>
                    idx >= 0 ? Msg.NewOpenStoredDataset(m.Item2.storedDatasets[idx].datasetNumber) : Msg.OpenNewDataset)).Invoke("SelectedStoredDatasetIdx"),
            Binding.cmd<Tuple<a, OpenProjectModel>, Msg>(FuncConvert.FromFunc((Tuple<a, OpenProjectModel> m) => Msg.OpenNewDataset)).Invoke("OpenNewDataset"),
            Binding.cmdParamIf<Tuple<a, OpenProjectModel>, Msg>(FuncConvert.FromFunc((object p, Tuple<a, OpenProjectModel> m) =>
                msgIf(m.Item2.selectedStoredDatasetIdx != null && canEdit(m.Item2), Msg.NewRemoveStoredDataset(m.Item2.selectedStoredDatasetIdx.Value)))).Invoke("RemoveSelectedStoredDataset"),
            Binding.cmdParamIf<Tuple<a, OpenProjectModel>, Msg>(FuncConvert.FromFunc((object p, Tuple<a, OpenProjectModel> m) =>
                msgIf(m.Item2.selectedStoredDatasetIdx != null && !m.Item2.isBusy, Msg.RequestQuickLoad))).Invoke("RequestQuickLoad"),
            Binding.twoWay<Tuple<a, OpenProjectModel>, string, Msg>(
                FuncConvert.FromFunc((Tuple<a, OpenProjectModel> m) => m.Item2.analysisSetName),
                FuncConvert.FromFunc((string name, Tuple<a, OpenProjectModel> m) => Msg.NewUpdateAnalysisSetName(name))).Invoke("AnalysisSetName"),
            Binding.oneWay<Tuple<a, OpenProjectModel>, bool, Msg>(FuncConvert.FromFunc((Tuple<a, OpenProjectModel> m) => canEdit(m.Item2))).Invoke("CanEdit"),
            Binding.oneWayOpt<Tuple<a, OpenProjectModel>, string, Msg>(FuncConvert.FromFunc((Tuple<a, OpenProjectModel> m) => m.Item2.processingMessage)).Invoke("ProcessingMessage"),
            Binding.oneWay<Tuple<a, OpenProjectModel>, System.Windows.Data.ListCollectionView, Msg>(
                FuncConvert.FromFunc((Tuple<a, OpenProjectModel> m) => encodingsWithGrouping)).Invoke("EncodingsWithGrouping"),
            // While a side tool is open, the encoding is the tool's (update stores it as the tool's).
            Binding.twoWay<Tuple<a, OpenProjectModel>, int, Msg>(
                FuncConvert.FromFunc((Tuple<a, OpenProjectModel> m) => m.Item2.exportXerCatalogVM.IsSome ? m.Item2.xerCatalogEncodingIdx
                    : m.Item2.scheduleMergeVM.IsSome ? m.Item2.scheduleMergeEncodingIdx : m.Item2.encodingIdx),
                FuncConvert.FromFunc((int idx, Tuple<a, OpenProjectModel> m) => Msg.NewUpdateAnalysisSetEncodingIdx(idx))).Invoke("EncodingIdx"),
            Binding.cmd<Tuple<a, OpenProjectModel>, Msg>(FuncConvert.FromFunc((Tuple<a, OpenProjectModel> m) => Msg.MakeCurrentEncodingDefault)).Invoke("MakeCurrentEncodingDefault"),
            Binding.cmd<Tuple<a, OpenProjectModel>, Msg>(FuncConvert.FromFunc((Tuple<a, OpenProjectModel> m) => Msg.BrowseForFiles)).Invoke("BrowseForFiles"),
            Binding.cmd<Tuple<a, OpenProjectModel>, Msg>(FuncConvert.FromFunc((Tuple<a, OpenProjectModel> m) => Msg.BrowseForFolder)).Invoke("BrowseForFolder"),
            Binding.cmdParamIf<Tuple<a, OpenProjectModel>, Msg>(FuncConvert.FromFunc((object p, Tuple<a, OpenProjectModel> m) =>
                p is string[] files && canEdit(m.Item2) ? FSharpValueOption<Msg>.NewValueSome(Msg.NewDropFiles(files)) : FSharpValueOption<Msg>.ValueNone)).Invoke("DropFiles"),
            Binding.cmdParamIf<Tuple<a, OpenProjectModel>, Msg>(FuncConvert.FromFunc((object p, Tuple<a, OpenProjectModel> m) =>
                p is int id && m.Item2.nodeStats.removableNodes.Contains(id) && canEdit(m.Item2) ? FSharpValueOption<Msg>.NewValueSome(Msg.NewRemoveNode(id)) : FSharpValueOption<Msg>.ValueNone)).Invoke("RemoveNode"),
            // Includes an excluded file or folder, or excludes an included one.
            Binding.cmdParamIf<Tuple<a, OpenProjectModel>, Msg>(FuncConvert.FromFunc((object p, Tuple<a, OpenProjectModel> m) =>
                p is int id ? FSharpValueOption<Msg>.NewValueSome(Msg.NewSetNodeIsActive(id, m.Item2.inactiveNodes.Contains(id))) : FSharpValueOption<Msg>.ValueNone)).Invoke("ToggleNodeIsActive"),
            Binding.cmd<Tuple<a, OpenProjectModel>, Msg>(FuncConvert.FromFunc((Tuple<a, OpenProjectModel> m) => Msg.NewSetAllSnapshotsAreActive(true))).Invoke("IncludeAllSnapshots"),
            Binding.cmd<Tuple<a, OpenProjectModel>, Msg>(FuncConvert.FromFunc((Tuple<a, OpenProjectModel> m) => Msg.NewSetAllSnapshotsAreActive(false))).Invoke("ExcludeAllSnapshots"),
            Binding.cmdParamIf<Tuple<a, OpenProjectModel>, Msg>(FuncConvert.FromFunc((object p, Tuple<a, OpenProjectModel> m) =>
                msgIf(m.Item2.nodeStats.numActiveSnapshots > 0 && canEdit(m.Item2), Msg.LoadDataset))).Invoke("LoadDataset"),
            Binding.cmd<Tuple<a, OpenProjectModel>, Msg>(FuncConvert.FromFunc((Tuple<a, OpenProjectModel> m) => Msg.CancelDialog)).Invoke("CancelDialog"),
            Binding.oneWayOpt<Tuple<a, OpenProjectModel>, SuperListBoxController, Msg>(
                FuncConvert.FromFunc((Tuple<a, OpenProjectModel> m) => controllerOf(m.Item2.unalignedActivitiesItems))).Invoke("UnalignedActivitiesController"),
            Binding.oneWay<Tuple<a, OpenProjectModel>, bool, Msg>(FuncConvert.FromFunc((Tuple<a, OpenProjectModel> m) => m.Item2.unalignedActivitiesItems.IsSome)).Invoke("IsAligningOnImport"),
            Binding.twoWay<Tuple<a, OpenProjectModel>, bool, Msg>(
                FuncConvert.FromFunc((Tuple<a, OpenProjectModel> m) => m.Item2.alignActivities),
                FuncConvert.FromFunc((bool align, Tuple<a, OpenProjectModel> m) => Msg.NewSetShouldAlignActivities(align))).Invoke("AlignActivities"),
            Binding.cmd<Tuple<a, OpenProjectModel>, Msg>(FuncConvert.FromFunc((Tuple<a, OpenProjectModel> m) => Msg.SubmitUnalignedActivities)).Invoke("SubmitUnalignedActivities"),
            Binding.cmd<Tuple<a, OpenProjectModel>, Msg>(FuncConvert.FromFunc((Tuple<a, OpenProjectModel> m) => Msg.CancelUnalignedActivities)).Invoke("CancelUnalignedActivities"),
            Binding.oneWayOpt<Tuple<a, OpenProjectModel>, SuperListBoxController, Msg>(
                FuncConvert.FromFunc((Tuple<a, OpenProjectModel> m) => controllerOf(m.Item2.rdaConversionItems))).Invoke("RdaConversionController"),
            Binding.oneWay<Tuple<a, OpenProjectModel>, bool, Msg>(FuncConvert.FromFunc((Tuple<a, OpenProjectModel> m) => m.Item2.rdaConversionItems.IsSome)).Invoke("InRdaConversion"),
            Binding.cmd<Tuple<a, OpenProjectModel>, Msg>(FuncConvert.FromFunc((Tuple<a, OpenProjectModel> m) => Msg.SubmitRdaConversion)).Invoke("RdaConvert"),
            Binding.cmd<Tuple<a, OpenProjectModel>, Msg>(FuncConvert.FromFunc((Tuple<a, OpenProjectModel> m) => Msg.CancelRdaConversion)).Invoke("CancelRdaConvert"),
            // The side tools: one tool window at a time, each with its view model (Da.Views binds
            // its window to it); obfuscation of the set's included files.
            Binding.cmdParamIf<Tuple<a, OpenProjectModel>, Msg>(FuncConvert.FromFunc((object p, Tuple<a, OpenProjectModel> m) =>
                msgIf(canEdit(m.Item2) && m.Item2.exportXerCatalogVM.IsNone && m.Item2.scheduleMergeVM.IsNone, Msg.ShowExportXerCatalogDialog))).Invoke("ShowExportXerCatalogDialog"),
            Binding.cmdParamIf<Tuple<a, OpenProjectModel>, Msg>(FuncConvert.FromFunc((object p, Tuple<a, OpenProjectModel> m) =>
                msgIf(canEdit(m.Item2) && m.Item2.exportXerCatalogVM.IsNone && m.Item2.scheduleMergeVM.IsNone, Msg.ShowScheduleMergeDialog))).Invoke("ShowScheduleMergeDialog"),
            Binding.cmd<Tuple<a, OpenProjectModel>, Msg>(FuncConvert.FromFunc((Tuple<a, OpenProjectModel> m) => Msg.CloseExportXerCatalogDialog)).Invoke("CloseExportXerCatalogDialog"),
            Binding.cmd<Tuple<a, OpenProjectModel>, Msg>(FuncConvert.FromFunc((Tuple<a, OpenProjectModel> m) => Msg.CloseScheduleMergeDialog)).Invoke("CloseScheduleMergeDialog"),
            Binding.oneWayOpt<Tuple<a, OpenProjectModel>, XerCatalog.ExportXerCatalogVM, Msg>(
                FuncConvert.FromFunc((Tuple<a, OpenProjectModel> m) => m.Item2.exportXerCatalogVM)).Invoke("ExportXerCatalogVM"),
            Binding.oneWayOpt<Tuple<a, OpenProjectModel>, ScheduleMergeVM, Msg>(
                FuncConvert.FromFunc((Tuple<a, OpenProjectModel> m) => m.Item2.scheduleMergeVM)).Invoke("ScheduleMergeVM"),
            Binding.cmdParamIf<Tuple<a, OpenProjectModel>, Msg>(FuncConvert.FromFunc((object p, Tuple<a, OpenProjectModel> m) =>
                msgIf(canEdit(m.Item2) && m.Item2.nodeStats.numActiveSnapshots > 0, Msg.ObfuscateDataset))).Invoke("ObfuscateDataset"),
        });
}
