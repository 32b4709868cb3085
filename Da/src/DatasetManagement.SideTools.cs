// The side tools' part of DatasetManagement.update (the XER catalog and schedule merge windows
// and their encodings), taken out of DatasetManagement.UpdateFunction, whose tags 2, 18 and 30-33
// come here.
using System;
using Elmish;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Da;

public static partial class DatasetManagement
{
    /// <summary>
    /// Handles the messages for the XER catalog export and schedule merge windows and returns the
    /// next model with an Elmish command list. Every branch here returns an empty list, so these
    /// messages never start further work. Tags 30 to 33, 18 and 2 are matched. Any other tag, and
    /// tag 18 when it has no single target, falls to the final return with the model unchanged. Tag
    /// 2 can instead return null, which the caller must tell apart from a tuple before reading its
    /// items.
    /// </summary>
    internal static Tuple<OpenProjectModel, FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>> updateSideTools(FSharpFunc<Msg, Microsoft.FSharp.Core.Unit> dispatch, Msg msg, OpenProjectModel model)
    {
        // Tag is the union case number of msg, so each case label must match the position of its
        // Msg case; the cast in tag 18 relies on this.
        switch (msg.Tag)
        {
            // Opening the catalog window always builds a new VM and stores it as ValueSome,
            // replacing whatever the slot held. The remembered xerCatalogEncodingIdx is left as it
            // is.
            case 30: // ShowExportXerCatalogDialog
                {
                    // The VM starts from the remembered catalog encoding index. Tag 18 keeps that
                    // index current while this window is the only one open, so reopening shows the
                    // last choice.
                    var xerCatalogVM = new XerCatalog.ExportXerCatalogVM(model.xerCatalogEncodingIdx);
                    // The handler receives dispatch, so a CloseRequested event from the VM has a
                    // route back into this update loop without the VM being given the model.
                    xerCatalogVM.CloseRequested += new CloseExportXerCatalogHandler(dispatch).Invoke;
                    // The model is immutable, so a new one is built with every field copied and
                    // only the exportXerCatalogVM argument changed. The schedule merge slot is
                    // carried over, so both windows can be open at once.
                    return Tuple.Create(new OpenProjectModel(
                                            model.database,
                                            model.rootNodes,
                                            model.inactiveNodes,
                                            model.nextNodeId,
                                            model.alignActivities,
                                            model.storageErrors,
                                            model.dataErrors,
                                            model.hasNameBeenEdited,
                                            model.analysisSetName,
                                            model.isBusy,
                                            model.isQuickLoadRequested,
                                            model.processingMessage,
                                            model.nodeStats,
                                            model.storedDatasets,
                                            model.selectedStoredDatasetIdx,
                                            model.storedDatasetsListBoxController,
                                            model.storedDatasetsSearchProvider,
                                            model.loadedDataset,
                                            model.unalignedActivitiesItems,
                                            model.rdaConversionItems,
                                            FSharpValueOption<XerCatalog.ExportXerCatalogVM>.NewValueSome(xerCatalogVM),
                                            model.xerCatalogEncodingIdx,
                                            model.scheduleMergeVM,
                                            model.scheduleMergeEncodingIdx,
                                            model.encodingIdx,
                                            model.defaultEncodingIdx),
                                        FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                }

            // Closing asks the VM through TryExit whether it may go; a false answer keeps the
            // window and the model as they were. With no VM stored, canClose is true and the slot
            // is simply set to ValueNone again, so a repeated close does nothing more.
            case 31: // CloseExportXerCatalogDialog
                {
                    // Item is read only behind the IsSome check, because ValueNone carries no VM
                    // to ask.
                    var canClose = model.exportXerCatalogVM.IsSome ? model.exportXerCatalogVM.Item.TryExit() : true;
                    // On success the VM slot becomes ValueNone while xerCatalogEncodingIdx is
                    // kept, so the next tag 30 seeds its new VM with the same encoding.
                    if (canClose)
                        return Tuple.Create(new OpenProjectModel(
                                                model.database,
                                                model.rootNodes,
                                                model.inactiveNodes,
                                                model.nextNodeId,
                                                model.alignActivities,
                                                model.storageErrors,
                                                model.dataErrors,
                                                model.hasNameBeenEdited,
                                                model.analysisSetName,
                                                model.isBusy,
                                                model.isQuickLoadRequested,
                                                model.processingMessage,
                                                model.nodeStats,
                                                model.storedDatasets,
                                                model.selectedStoredDatasetIdx,
                                                model.storedDatasetsListBoxController,
                                                model.storedDatasetsSearchProvider,
                                                model.loadedDataset,
                                                model.unalignedActivitiesItems,
                                                model.rdaConversionItems,
                                                FSharpValueOption<XerCatalog.ExportXerCatalogVM>.ValueNone,
                                                model.xerCatalogEncodingIdx,
                                                model.scheduleMergeVM,
                                                model.scheduleMergeEncodingIdx,
                                                model.encodingIdx,
                                                model.defaultEncodingIdx),
                                            FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);

                    // The close was refused, so the same model instance comes back, still holding
                    // the VM, and no command is issued.
                    return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                }

            // Schedule merge counterpart of tag 30, with its own VM slot and its own remembered
            // encoding index, scheduleMergeEncodingIdx.
            case 32: // ShowScheduleMergeDialog
                {
                    // Seeded from scheduleMergeEncodingIdx, which tag 18 updates only while this
                    // window is the sole one open.
                    var scheduleMergeVM = new ScheduleMergeVM(model.scheduleMergeEncodingIdx);
                    // The wiring matches the catalog window's, using the merge window's handler
                    // type.
                    scheduleMergeVM.CloseRequested += new CloseScheduleMergeHandler(dispatch).Invoke;
                    // Only the scheduleMergeVM argument changes. exportXerCatalogVM is copied, so
                    // an open catalog window stays in place. With both windows open, tag 18 then
                    // changes neither of them.
                    return Tuple.Create(new OpenProjectModel(
                                            model.database,
                                            model.rootNodes,
                                            model.inactiveNodes,
                                            model.nextNodeId,
                                            model.alignActivities,
                                            model.storageErrors,
                                            model.dataErrors,
                                            model.hasNameBeenEdited,
                                            model.analysisSetName,
                                            model.isBusy,
                                            model.isQuickLoadRequested,
                                            model.processingMessage,
                                            model.nodeStats,
                                            model.storedDatasets,
                                            model.selectedStoredDatasetIdx,
                                            model.storedDatasetsListBoxController,
                                            model.storedDatasetsSearchProvider,
                                            model.loadedDataset,
                                            model.unalignedActivitiesItems,
                                            model.rdaConversionItems,
                                            model.exportXerCatalogVM,
                                            model.xerCatalogEncodingIdx,
                                            FSharpValueOption<ScheduleMergeVM>.NewValueSome(scheduleMergeVM),
                                            model.scheduleMergeEncodingIdx,
                                            model.encodingIdx,
                                            model.defaultEncodingIdx),
                                        FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                }

            // Mirror of tag 31 for the merge window: TryExit decides, and a missing VM counts as
            // closable.
            case 33: // CloseScheduleMergeDialog
                {
                    var canClose = model.scheduleMergeVM.IsSome ? model.scheduleMergeVM.Item.TryExit() : true;
                    // Clearing the slot keeps scheduleMergeEncodingIdx for the next open.
                    if (canClose)
                        return Tuple.Create(new OpenProjectModel(
                                                model.database,
                                                model.rootNodes,
                                                model.inactiveNodes,
                                                model.nextNodeId,
                                                model.alignActivities,
                                                model.storageErrors,
                                                model.dataErrors,
                                                model.hasNameBeenEdited,
                                                model.analysisSetName,
                                                model.isBusy,
                                                model.isQuickLoadRequested,
                                                model.processingMessage,
                                                model.nodeStats,
                                                model.storedDatasets,
                                                model.selectedStoredDatasetIdx,
                                                model.storedDatasetsListBoxController,
                                                model.storedDatasetsSearchProvider,
                                                model.loadedDataset,
                                                model.unalignedActivitiesItems,
                                                model.rdaConversionItems,
                                                model.exportXerCatalogVM,
                                                model.xerCatalogEncodingIdx,
                                                FSharpValueOption<ScheduleMergeVM>.ValueNone,
                                                model.scheduleMergeEncodingIdx,
                                                model.encodingIdx,
                                                model.defaultEncodingIdx),
                                            FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);

                    // TryExit said no, so the window stays and the model is returned as it was.
                    return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                }

            // An encoding choice goes to whichever side tool is open alone. Example: the catalog
            // window is open, the merge window is closed and index 3 is chosen. The catalog VM's
            // EncodingIdx becomes 3, the code page of Types.encodings[3] is written under
            // XerCatalogEncodingCodePageSetting, and xerCatalogEncodingIdx becomes 3. With both
            // windows open, or neither, no branch matches and the model, the VMs and the stored
            // settings are all left alone.
            case 18: // UpdateAnalysisSetEncodingIdx
                {
                    // The cast holds because tag 18 is this case. The index is not range-checked
                    // here; a value outside Types.encodings fails at the lookup below.
                    var encodingIdx = ((Msg.UpdateAnalysisSetEncodingIdx)msg).Item;
                    if (model.exportXerCatalogVM.IsSome && model.scheduleMergeVM.IsNone)
                    {
                        var xerCatalogVM = model.exportXerCatalogVM.Item;
                        // The VM is changed in place through its setter. The same VM object is
                        // then carried into the new model, so the open window follows the new
                        // encoding without being rebuilt.
                        xerCatalogVM.EncodingIdx = encodingIdx;
                        // The stored setting is the encoding's code page number as text, such as
                        // "1252", not the list index, so its meaning does not depend on the order
                        // of Types.encodings. Whatever tryWriteGlobalSetting returns is not used,
                        // and the model update below goes ahead either way.
                        Database.tryWriteGlobalSetting(model.database, XerCatalogEncodingCodePageSetting, Types.encodings[encodingIdx].encoding.CodePage.ToString());
                        // Only xerCatalogEncodingIdx takes the new index. scheduleMergeEncodingIdx
                        // is untouched, so the two tools keep separate encodings.
                        return Tuple.Create(new OpenProjectModel(
                                                model.database,
                                                model.rootNodes,
                                                model.inactiveNodes,
                                                model.nextNodeId,
                                                model.alignActivities,
                                                model.storageErrors,
                                                model.dataErrors,
                                                model.hasNameBeenEdited,
                                                model.analysisSetName,
                                                model.isBusy,
                                                model.isQuickLoadRequested,
                                                model.processingMessage,
                                                model.nodeStats,
                                                model.storedDatasets,
                                                model.selectedStoredDatasetIdx,
                                                model.storedDatasetsListBoxController,
                                                model.storedDatasetsSearchProvider,
                                                model.loadedDataset,
                                                model.unalignedActivitiesItems,
                                                model.rdaConversionItems,
                                                model.exportXerCatalogVM,
                                                encodingIdx,
                                                model.scheduleMergeVM,
                                                model.scheduleMergeEncodingIdx,
                                                model.encodingIdx,
                                                model.defaultEncodingIdx),
                                            FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                    }

                    // Merge-only case, the mirror of the branch above, writing under
                    // ScheduleMergeEncodingCodePageSetting.
                    if (model.exportXerCatalogVM.IsNone && model.scheduleMergeVM.IsSome)
                    {
                        // xerMergeVM holds the schedule merge VM. Its EncodingIdx is set in place,
                        // so the open merge window follows the choice.
                        var xerMergeVM = model.scheduleMergeVM.Item;
                        xerMergeVM.EncodingIdx = encodingIdx;
                        // The code page is stored as text, as for the catalog, but under the merge
                        // tool's own setting name.
                        Database.tryWriteGlobalSetting(model.database, ScheduleMergeEncodingCodePageSetting, Types.encodings[encodingIdx].encoding.CodePage.ToString());
                        // Here scheduleMergeEncodingIdx takes the new index and
                        // xerCatalogEncodingIdx is kept.
                        return Tuple.Create(new OpenProjectModel(
                                                model.database,
                                                model.rootNodes,
                                                model.inactiveNodes,
                                                model.nextNodeId,
                                                model.alignActivities,
                                                model.storageErrors,
                                                model.dataErrors,
                                                model.hasNameBeenEdited,
                                                model.analysisSetName,
                                                model.isBusy,
                                                model.isQuickLoadRequested,
                                                model.processingMessage,
                                                model.nodeStats,
                                                model.storedDatasets,
                                                model.selectedStoredDatasetIdx,
                                                model.storedDatasetsListBoxController,
                                                model.storedDatasetsSearchProvider,
                                                model.loadedDataset,
                                                model.unalignedActivitiesItems,
                                                model.rdaConversionItems,
                                                model.exportXerCatalogVM,
                                                model.xerCatalogEncodingIdx,
                                                model.scheduleMergeVM,
                                                encodingIdx,
                                                model.encodingIdx,
                                                model.defaultEncodingIdx),
                                            FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                    }

                    // Both windows are open, or neither, so the switch is left and the model is
                    // returned unchanged at the end.
                    break;
                }
            // Cancel asks each open side tool to close, catalog first, then merge, and the first
            // refusal returns the model unchanged. A merge VM is therefore not asked when the
            // catalog VM refuses. A catalog VM that agreed has still been asked even if the merge
            // VM then refuses. The VM slots are not cleared in this case.
            case 2: // CancelDialog
                {
                    // A cancel calls TryClose, not the TryExit used by tags 31 and 33.
                    if (model.exportXerCatalogVM.IsSome)
                        if (!model.exportXerCatalogVM.Item.TryClose())
                            return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);

                    // Reached only when the catalog VM agreed or no catalog VM was open.
                    if (model.scheduleMergeVM.IsSome)
                        if (!model.scheduleMergeVM.Item.TryClose())
                            return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);

                    // null: every open tool let go, and the dialog's own close goes on.
                    return null;
                }
        }
        // Fallback for unmatched tags and for tag 18 with no single target: the same model and an
        // empty command list.
        return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
    }
}
