/*
 * Handles each message of the analysis-set dialog Elmish-style, returning the next
 * OpenProjectModel together with a list of commands. Slow work such as reading, opening, adding
 * files, refreshing, loading, storing and removing sets runs in async or task commands. Their
 * outcomes return as later messages, and their exceptions as External ErrorOccurred. Four
 * debouncers and nextDatasetId are static, so they outlive any single model and are shared by
 * every call. isBusy with isBusyMsg holds back messages while such a step must finish, and
 * processingMessage holds the status text. Some branches also act directly: they save through a
 * debouncer, push lists with showStoredDatasets, or ask for confirmation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System.Windows;
using Elmish;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Da;

public static partial class DatasetManagement
{
    /// <summary>
    /// Elmish update for one message. Each entry of the returned command list is a function that
    /// receives the dispatch function, and an empty FSharpList means no follow-up. The dispatch
    /// parameter itself is only passed on to updateSideTools here, and appCtx only reaches the
    /// reading, loading and storing steps. When the model is busy and isBusyMsg rejects the
    /// message, the message is dropped outright rather than queued, so a sender that needs it
    /// handled has to send it again later.
    /// </summary>
    public static Tuple<OpenProjectModel, FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>> update(Types.ApplicationContext appCtx, FSharpFunc<Msg, Microsoft.FSharp.Core.Unit> dispatch, Msg msg, OpenProjectModel model)
    {
        // While busy, only the messages allowed during busy state are handled.
        if (model.isBusy && !isBusyMsg(msg))
            return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);

        // Tag is the position of the case in the declaration of the F# union Msg, counted from 0,
        // so the numbers here follow that order exactly. Adding or reordering a case in Msg shifts
        // every later number and silently routes messages to the wrong branch. The case names in
        // the trailing comments have to be kept in step by hand.
        switch (msg.Tag)
        {
            // The stored sets are read through loadDatasetsDebouncer, and the option that its
            // TryExecute yields goes unchanged into LoadDialogCompletedOrCanceled.
            // loadStoredDatasets is given appCtx and the model as it was before this message, not
            // the one carrying the loading status. An exception during the read becomes
            // ErrorOccurred.
            case 0: // LoadDialog
                {
                    // Dataset numbers restart from 0, and only the two save debouncers are cleared
                    // here. The status text says loading, but busy is not set, so other messages
                    // are still handled while the stored sets are read.
                    nextDatasetId = 0;
                    saveStoredDatasetDebouncer.ClearIdle();
                    saveDatasetDebouncer.ClearIdle();
                    // OpenProjectModel takes all 26 fields positionally, and every branch below
                    // rebuilds it field by field. Adjacent fields of the same type swap without a
                    // compile error, for example encodingIdx and defaultEncodingIdx, or isBusy and
                    // isQuickLoadRequested. Keep the order of this call.
                    return Tuple.Create(
                        new OpenProjectModel(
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
                            FSharpOption<string>.Some("Loading analysis sets..."),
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
                            model.scheduleMergeEncodingIdx,
                            model.encodingIdx,
                            model.defaultEncodingIdx
                            ),
                        Cmd.OfAsync.either<Microsoft.FSharp.Core.Unit, FSharpOption<OpenProjectModel>, Msg>(
                            FuncConvert.FromFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<FSharpOption<OpenProjectModel>>>(_ => FSharpAsync.AwaitTask(loadDatasetsDebouncer.TryExecute(token => loadStoredDatasets(appCtx, model)))),
                            null,
                            FuncConvert.FromFunc<FSharpOption<OpenProjectModel>, Msg>(res => Msg.NewLoadDialogCompletedOrCanceled(res)),
                            FuncConvert.FromFunc<Exception, Msg>(e => Msg.NewExternal(ExternalMsg.NewErrorOccurred(e)))
                            ));
                }

            // The helper receives the whole message and unpacks the option the read produced, so
            // the handling of an empty result is decided there, not in this switch.
            case 1: // LoadDialogCompletedOrCanceled
                return updateOnLoadDialogCompletedOrCanceled(msg, model);

            // Closing happens in up to three stages. A side tool may refuse. Reads and opens in
            // flight are then cancelled. Finally, pending saves are waited for before CloseDialog
            // goes out.
            case 2: // CancelDialog
                {
                    // An open side tool that is still working keeps the dialog open.
                    var declinedByTool = updateSideTools(dispatch, msg, model);
                    // A non-null result from updateSideTools is returned as it stands and ends the
                    // cancel. Null means no tool objected, and closing goes on.
                    if (declinedByTool != null)
                        return declinedByTool;

                    // Loads and opens are cancelled, not awaited. The two save debouncers are not
                    // cancelled, so edits already handed to them are waited for before the dialog
                    // closes.
                    loadDatasetsDebouncer.Cancel();
                    openStoredDatasetDebouncer.Cancel();

                    // Each Processing task is read once, here. The command below waits on these
                    // two references and does not read Processing again.
                    var saveStoredDatasetTask = saveStoredDatasetDebouncer.Processing;
                    var saveDatasetTask = saveDatasetDebouncer.Processing;

                    // When both saves have already finished, CloseDialog is sent at once through
                    // Cmd.OfFunc.result and the model is left as it is.
                    if (saveStoredDatasetTask.IsCompleted && saveDatasetTask.IsCompleted)
                    {
                        return Tuple.Create(model, Cmd.OfFunc.result(Msg.NewExternal(ExternalMsg.CloseDialog)));
                    }
                    else
                    {
                        // Otherwise the model turns busy with a saving status, so the guard at the
                        // top drops messages that isBusyMsg rejects while Task.WhenAll waits. If
                        // either save faults, WhenAll faults too and ErrorOccurred is sent instead
                        // of CloseDialog. Nothing in this branch clears isBusy again.
                        return Tuple.Create(
                            new OpenProjectModel(
                                model.database,
                                model.rootNodes,
                                model.inactiveNodes,
                                model.nextNodeId,
                                model.alignActivities,
                                model.storageErrors,
                                model.dataErrors,
                                model.hasNameBeenEdited,
                                model.analysisSetName,
                                true,
                                model.isQuickLoadRequested,
                                FSharpOption<string>.Some("Saving analysis sets..."),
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
                                model.scheduleMergeEncodingIdx,
                                model.encodingIdx,
                                model.defaultEncodingIdx),
                                Cmd.OfAsync.either<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Msg>(
                                    FuncConvert.FromFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<Microsoft.FSharp.Core.Unit>>(_ => FSharpAsync.AwaitTask(Task.WhenAll(saveStoredDatasetTask, saveDatasetTask))),
                                    null,
                                    FuncConvert.FromFunc<Microsoft.FSharp.Core.Unit, Msg>(_ => Msg.NewExternal(ExternalMsg.CloseDialog)),
                                    FuncConvert.FromFunc<Exception, Msg>(e => Msg.NewExternal(ExternalMsg.NewErrorOccurred(e)))));
                    }
                }

            // Opening the file picker leaves the model untouched. browseForFiles yields an option
            // of paths that goes as it is into BrowseForFilesCompleted, and an exception from the
            // picker becomes ErrorOccurred.
            case 3: // BrowseForFiles
                return Tuple.Create(
                    model,
                    Cmd.OfAsync.either<Microsoft.FSharp.Core.Unit, FSharpOption<string[]>, Msg>(
                        FuncConvert.FromFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<FSharpOption<string[]>>>(_ => browseForFiles()),
                        null,
                        FuncConvert.FromFunc<FSharpOption<string[]>, Msg>(items => Msg.NewBrowseForFilesCompleted(items)),
                        FuncConvert.FromFunc<Exception, Msg>(e => Msg.NewExternal(ExternalMsg.NewErrorOccurred(e)))));

            // Same shape as BrowseForFiles, but for a single folder. The option of one path goes
            // into BrowseForFolderCompleted, and the model stays unchanged until that message
            // arrives.
            case 4: // BrowseForFolder
                return Tuple.Create(
                    model,
                    Cmd.OfAsync.either<Microsoft.FSharp.Core.Unit, FSharpOption<string>, Msg>(
                        FuncConvert.FromFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<FSharpOption<string>>>(_ => browseForFolder()),
                        null,
                        FuncConvert.FromFunc<FSharpOption<string>, Msg>(item => Msg.NewBrowseForFolderCompleted(item)),
                        FuncConvert.FromFunc<Exception, Msg>(e => Msg.NewExternal(ExternalMsg.NewErrorOccurred(e)))));

            // The picked paths are handled by onBrowseForFilesCompleted, called with the message,
            // the model and a null third argument. Its tuple is returned as it stands.
            case 5: // BrowseForFilesCompleted
                return onBrowseForFilesCompleted(msg, model, null);

            case 6: // BrowseForFolderCompleted
                {
                    // Item is an F# option, and None is represented as null in .NET. The test
                    // below is therefore the check for a picked folder, and a closed picker ends
                    // at the unchanged return further down.
                    var folderOption = ((Msg.BrowseForFolderCompleted)msg).Item;
                    if (folderOption != null)
                    {
                        // Value is read only after the null test, since None has no Value.
                        var folder = folderOption.Value;
                        // The folder becomes one item of unknown type, the same shape as dropped
                        // paths, so addFilesAndFolders handles both alike.
                        var items = new (string, PathType)[] { (folder, PathType.Unknown) };
                        // Only the status text is set; busy is not. addFilesAndFolders receives the
                        // model from before the status was set. Its result replaces the current
                        // model in OperationCompleted, and true there persists the set's files.
                        return Tuple.Create(
                            new OpenProjectModel(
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
                                FSharpOption<string>.Some("Processing folder..."),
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
                                model.scheduleMergeEncodingIdx,
                                model.encodingIdx,
                                model.defaultEncodingIdx),
                                Cmd.OfAsync.either<Microsoft.FSharp.Core.Unit, OpenProjectModel, Msg>(
                                    FuncConvert.FromFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<OpenProjectModel>>(_ => FSharpAsync.AwaitTask(addFilesAndFolders(items, model))),
                                    null,
                                    FuncConvert.FromFunc<OpenProjectModel, Msg>(res => Msg.NewOperationCompleted(res, true)),
                                    FuncConvert.FromFunc<Exception, Msg>(e => Msg.NewExternal(ExternalMsg.NewErrorOccurred(e)))));
                    }

                    // No folder was picked, so the model and its status text stay as they were and
                    // no command runs.
                    return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                }

            case 7: // DropFiles
                {
                    // Item holds the dropped paths. Select keeps their order, and duplicates are
                    // not removed here, so a path dropped twice is passed on twice.
                    var files = ((Msg.DropFiles)msg).Item;
                    // Dropped paths may be files or folders. Each is tagged Unknown and
                    // addFilesAndFolders sorts it out. The status shows the count; for example, three
                    // paths give "Processing 3 file(s)/folder(s)...". An empty drop still starts
                    // processing, with a count of 0.
                    var items = files.Select(path => (path, PathType.Unknown)).ToArray();
                    return Tuple.Create(
                        new OpenProjectModel(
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
                            FSharpOption<string>.Some($"Processing {items.Length} file(s)/folder(s)..."),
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
                            model.scheduleMergeEncodingIdx,
                            model.encodingIdx,
                            model.defaultEncodingIdx),
                        Cmd.OfAsync.either<Microsoft.FSharp.Core.Unit, OpenProjectModel, Msg>(
                            FuncConvert.FromFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<OpenProjectModel>>(_ => FSharpAsync.AwaitTask(addFilesAndFolders(items, model))),
                            null,
                            FuncConvert.FromFunc<OpenProjectModel, Msg>(res => Msg.NewOperationCompleted(res, true)),
                            FuncConvert.FromFunc<Exception, Msg>(e => Msg.NewExternal(ExternalMsg.NewErrorOccurred(e)))));
                }

            // removeNode builds the next model, and saveDatasetIfNeeded is called directly with it
            // before it is returned. Any saving therefore starts from inside update rather than
            // from a command, and the command list stays empty. The same three steps repeat in the
            // next three branches.
            case 8: // RemoveNode
                {
                    var id = ((Msg.RemoveNode)msg).Item;
                    var newModel = removeNode(id, model);
                    saveDatasetIfNeeded(newModel);
                    return Tuple.Create(newModel, FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                }

            case 9: // SetNodeIsActive
                {
                    // The message carries the node id first and the flag second, which matches the
                    // argument order of setNodeIsActive.
                    var setNode = (Msg.SetNodeIsActive)msg;
                    var isActive = setNode.Item2;
                    var id = setNode.Item1;
                    var newModel = setNodeIsActive(id, isActive, model);
                    saveDatasetIfNeeded(newModel);
                    return Tuple.Create(newModel, FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                }

            case 10: // SetSnapshotIsActive
                {
                    // As in SetNodeIsActive, the snapshot id comes first in the message and the
                    // active flag second, and setSnapshotIsActive takes them in that order.
                    var setSnapshot = (Msg.SetSnapshotIsActive)msg;
                    var active = setSnapshot.Item2;
                    var id = setSnapshot.Item1;
                    var newModel = setSnapshotIsActive(id, active, model);
                    saveDatasetIfNeeded(newModel);
                    return Tuple.Create(newModel, FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                }

            case 11: // SetAllSnapshotsAreActive
                {
                    // One flag is given for all snapshots at once. setAllSnapshotsAreActive
                    // applies it across the model, and the result is handed to saveDatasetIfNeeded
                    // the same way as a single change.
                    var active = ((Msg.SetAllSnapshotsAreActive)msg).Item;
                    var newModel = setAllSnapshotsAreActive(active, model);
                    saveDatasetIfNeeded(newModel);
                    return Tuple.Create(newModel, FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                }

            case 12: // OpenNewDataset
                {
                    // An open requested earlier is cancelled through openStoredDatasetDebouncer
                    // before the reset. Loads and saves are left running.
                    openStoredDatasetDebouncer.Cancel();
                    // The new set starts unnamed and not open, with no status text.
                    // defaultEncodingIdx is passed for both encoding fields, so the working
                    // encoding returns to the default. clearDataset then drops the loaded data.
                    // The stored list is passed through unchanged; no stored set is selected, so
                    // the new set's edits are not saved into the one open before.
                    return Tuple.Create(clearDataset(new OpenProjectModel(
                                                            model.database,
                                                            model.rootNodes,
                                                            model.inactiveNodes,
                                                            model.nextNodeId,
                                                            model.alignActivities,
                                                            model.storageErrors,
                                                            model.dataErrors,
                                                            false,
                                                            "",
                                                            model.isBusy,
                                                            model.isQuickLoadRequested,
                                                            null,
                                                            model.nodeStats,
                                                            model.storedDatasets,
                                                            null,
                                                            model.storedDatasetsListBoxController,
                                                            model.storedDatasetsSearchProvider,
                                                            model.loadedDataset,
                                                            model.unalignedActivitiesItems,
                                                            model.rdaConversionItems,
                                                            model.exportXerCatalogVM,
                                                            model.xerCatalogEncodingIdx,
                                                            model.scheduleMergeVM,
                                                            model.scheduleMergeEncodingIdx,
                                                            model.defaultEncodingIdx,
                                                            model.defaultEncodingIdx)),
                                        FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                }

            // Opening runs through openStoredDatasetDebouncer, which passes its token to
            // Persistence.loadStoredDataset. The option it yields goes into
            // OperationCompletedOrCanceled, and an exception becomes ErrorOccurred. Only the
            // status text is set, not isBusy, so other messages are still handled while the open
            // runs.
            case 13: // OpenStoredDataset
                {
                    // id is compared with datasetNumber, not with the StoredDataset id field, so
                    // the message must carry the dataset number.
                    var id = ((Msg.OpenStoredDataset)msg).id;
                    // F#'s Array.findIndex raises KeyNotFoundException when nothing matches, so
                    // the number must be present in storedDatasets. For example, entries numbered
                    // 4, 7 and 9 with id 7 give index 1. That index is used for the load, the
                    // selection and the name below.
                    var index = ArrayModule.FindIndex(FuncConvert.FromFunc<StoredDataset, bool>(x => x.datasetNumber == id), model.storedDatasets);

                    // The open receives the model from before this message, and the index
                    // is passed separately. It does not depend on the selection set below.
                    var openCmd = Cmd.OfAsync.either<Microsoft.FSharp.Core.Unit, FSharpOption<OpenProjectModel>, Msg>(
                        FuncConvert.FromFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<FSharpOption<OpenProjectModel>>>(_ => FSharpAsync.AwaitTask(openStoredDatasetDebouncer.TryExecute(token => Persistence.loadStoredDataset(index, token, model)))),
                        null,
                        FuncConvert.FromFunc<FSharpOption<OpenProjectModel>, Msg>(res => Msg.NewOperationCompletedOrCanceled(res)),
                        FuncConvert.FromFunc<Exception, Msg>(e => Msg.NewExternal(ExternalMsg.NewErrorOccurred(e))));

                    // Opening resets isQuickLoadRequested to false, makes this set the selection, and
                    // takes the working name from the stored entry.
                    return Tuple.Create(
                        new OpenProjectModel(
                            model.database,
                            model.rootNodes,
                            model.inactiveNodes,
                            model.nextNodeId,
                            model.alignActivities,
                            model.storageErrors,
                            model.dataErrors,
                            model.hasNameBeenEdited,
                            model.storedDatasets[index].name,
                            model.isBusy,
                            false,
                            FSharpOption<string>.Some("Opening dataset..."),
                            model.nodeStats,
                            model.storedDatasets,
                            FSharpOption<int>.Some(index),
                            model.storedDatasetsListBoxController,
                            model.storedDatasetsSearchProvider,
                            model.loadedDataset,
                            model.unalignedActivitiesItems,
                            model.rdaConversionItems,
                            model.exportXerCatalogVM,
                            model.xerCatalogEncodingIdx,
                            model.scheduleMergeVM,
                            model.scheduleMergeEncodingIdx,
                            model.encodingIdx,
                            model.defaultEncodingIdx),
                        openCmd);
                }

            // A quick load needs a selected stored set. With one selected and no status showing,
            // LoadDataset is sent straight away. OpenStoredDataset in this switch resets the
            // recorded request to false.
            case 14: // RequestQuickLoad
                {
                    // selectedStoredDatasetIdx is an F# option, so null here means None.
                    if (model.selectedStoredDatasetIdx != null)
                    {
                        // While any status text is shown, no load is started. isQuickLoadRequested is set
                        // to true instead and everything else is kept.
                        if (model.processingMessage != null)
                        {
                            return Tuple.Create(
                                new OpenProjectModel(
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
                                    true,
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
                                    model.scheduleMergeEncodingIdx,
                                    model.encodingIdx,
                                    model.defaultEncodingIdx),
                                FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                        }

                        // Cmd.OfFunc.result sends LoadDataset as the next message. The model is
                        // left unchanged here, since LoadDataset sets its own busy state and
                        // status.
                        return Tuple.Create(model, Cmd.OfFunc.result(Msg.LoadDataset));
                    }

                    // With no stored set selected, the request is dropped, and
                    // isQuickLoadRequested keeps whatever value it had.
                    return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                }

            // The message carries a position in storedDatasets, not a dataset number as
            // OpenStoredDataset does.
            case 15: // RemoveStoredDataset
                {
                    var index = ((Msg.RemoveStoredDataset)msg).Item;
                    // Indexing the array throws IndexOutOfRangeException when the position is
                    // outside storedDatasets, and this happens before any question is asked.
                    var item = model.storedDatasets[index];
                    // For example, an entry named Baseline gives the question: Are you sure you
                    // want to remove the 'Baseline' analysis set, including all settings and
                    // customizations?
                    var text = $"Are you sure you want to remove the '{item.name}' analysis set, including all settings and customizations?";
                    // The message box blocks until the user answers, so this update does not
                    // return and the UI waits on the box.
                    var res = confirmRemoveStoredDataset(text);

                    // If confirmed, busy and a removing status are set, and removeAnalysisSet runs
                    // on the model as it was. The index it returns comes back in
                    // RemoveStoredDatasetCompleted, and the list in the model is not touched until
                    // then. If declined, nothing changes and no command runs.
                    if (res)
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
                                                true,
                                                model.isQuickLoadRequested,
                                                FSharpOption<string>.Some("Removing dataset..."),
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
                                                model.scheduleMergeEncodingIdx,
                                                model.encodingIdx,
                                                model.defaultEncodingIdx),
                                            Cmd.OfAsync.either<Microsoft.FSharp.Core.Unit, int, Msg>(
                                                FuncConvert.FromFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<int>>(_ => FSharpAsync.AwaitTask(removeAnalysisSet(model, index))),
                                                null,
                                                FuncConvert.FromFunc<int, Msg>(removedIndex => Msg.NewRemoveStoredDatasetCompleted(removedIndex)),
                                                FuncConvert.FromFunc<Exception, Msg>(e => Msg.NewExternal(ExternalMsg.NewErrorOccurred(e)))));
                    else
                        return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                }

            case 16: // RemoveStoredDatasetCompleted
                {
                    // The index used is the one returned by removeAnalysisSet, and it is applied
                    // to the current model's list.
                    var index = ((Msg.RemoveStoredDatasetCompleted)msg).Item;
                    // removeAt builds the shorter array. showStoredDatasets then pushes it to the
                    // list and its search directly, since the returned model does not reach them.
                    var datasets = removeAt(index, model.storedDatasets);
                    showStoredDatasets(model, datasets);

                    // Busy and status are cleared, and the selection is dropped. Later entries
                    // move down by one, so removing position 1 of five moves the set at 3 to 2,
                    // and a kept index could name a different set. The working name and the loaded
                    // data are left as they were.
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
                                            false,
                                            model.isQuickLoadRequested,
                                            null,
                                            model.nodeStats,
                                            datasets,
                                            null,
                                            model.storedDatasetsListBoxController,
                                            model.storedDatasetsSearchProvider,
                                            model.loadedDataset,
                                            model.unalignedActivitiesItems,
                                            model.rdaConversionItems,
                                            model.exportXerCatalogVM,
                                            model.xerCatalogEncodingIdx,
                                            model.scheduleMergeVM,
                                            model.scheduleMergeEncodingIdx,
                                            model.encodingIdx,
                                            model.defaultEncodingIdx),
                                        FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                }

            case 17: // UpdateAnalysisSetName
                {
                    var name = ((Msg.UpdateAnalysisSetName)msg).Item;
                    // With a stored set selected, the rename is saved through the debouncer, shown
                    // in the list at once, and applied to the working name.
                    if (model.selectedStoredDatasetIdx != null)
                    {
                        // Value is read after the None check. The index has to lie within
                        // storedDatasets, or the indexing on the next line throws.
                        var index = model.selectedStoredDatasetIdx.Value;
                        var item = model.storedDatasets[index];
                        // StoredDataset takes nine fields positionally. Only the name, in fifth
                        // position, changes, and every other field is copied from the stored
                        // entry.
                        var newItem = new StoredDataset(item.id, item.datasetNumber, item.path, item.encodingIdx, name, item.firstLoad, item.lastLoad, item.createdVersion, item.migratedVersion);

                        // The save is handed to saveStoredDatasetDebouncer keyed by the set's id,
                        // and update does not wait for it to finish.
                        var cachedItem = saveStoredDatasetDebouncer.TryExecute(token => Persistence.saveStoredDataset(newItem), newItem.id);
                        // Array.Copy makes a new array that holds the same entries. The old
                        // model's array is therefore left unchanged when one slot is replaced.
                        var newDatasets = ArrayModule.Copy(model.storedDatasets); // so we can show the change right away
                        newDatasets[index] = newItem;
                        // The list and its search take the new array through a direct call; the
                        // returned model does not reach them here.
                        showStoredDatasets(model, newDatasets);

                        // hasNameBeenEdited is passed through unchanged here. Only the branch
                        // below, with no stored set selected, sets it to true.
                        return Tuple.Create(new OpenProjectModel(
                                                model.database,
                                                model.rootNodes,
                                                model.inactiveNodes,
                                                model.nextNodeId,
                                                model.alignActivities,
                                                model.storageErrors,
                                                model.dataErrors,
                                                model.hasNameBeenEdited,
                                                name,
                                                model.isBusy,
                                                model.isQuickLoadRequested,
                                                model.processingMessage,
                                                model.nodeStats,
                                                newDatasets,
                                                model.selectedStoredDatasetIdx,
                                                model.storedDatasetsListBoxController,
                                                model.storedDatasetsSearchProvider,
                                                model.loadedDataset,
                                                model.unalignedActivitiesItems,
                                                model.rdaConversionItems,
                                                model.exportXerCatalogVM,
                                                model.xerCatalogEncodingIdx,
                                                model.scheduleMergeVM,
                                                model.scheduleMergeEncodingIdx,
                                                model.encodingIdx,
                                                model.defaultEncodingIdx),
                                            FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                    }

                    // With no stored set selected, nothing is saved. The working name changes and
                    // hasNameBeenEdited is set to true.
                    return Tuple.Create(new OpenProjectModel(
                                            model.database,
                                            model.rootNodes,
                                            model.inactiveNodes,
                                            model.nextNodeId,
                                            model.alignActivities,
                                            model.storageErrors,
                                            model.dataErrors,
                                            true,
                                            name,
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
                                            model.scheduleMergeEncodingIdx,
                                            model.encodingIdx,
                                            model.defaultEncodingIdx),
                                        FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                }

            case 18: // UpdateAnalysisSetEncodingIdx
                {
                    var encodingIdx = ((Msg.UpdateAnalysisSetEncodingIdx)msg).Item;

                    // The main set's encoding changes only when both side tool view models are
                    // None. If either one is present, the whole message goes to updateSideTools
                    // instead.
                    if (model.exportXerCatalogVM.IsNone && model.scheduleMergeVM.IsNone)
                    {
                        OpenProjectModel updatedModel;
                        // With a stored set selected, the new encoding is written into a copy of
                        // its entry and saved through the debouncer, just like a rename. Without
                        // one, nothing is saved and only the working model changes.
                        if (model.selectedStoredDatasetIdx != null)
                        {
                            var index = model.selectedStoredDatasetIdx.Value;
                            var item = model.storedDatasets[index];
                            // The encoding replaces the fourth field. The name and every other
                            // field are copied from the stored entry.
                            var newItem = new StoredDataset(item.id, item.datasetNumber, item.path, encodingIdx, item.name, item.firstLoad, item.lastLoad, item.createdVersion, item.migratedVersion);

                            // The save is keyed by the set's id, as for renames, and update does
                            // not wait on it.
                            var cachedItem = saveStoredDatasetDebouncer.TryExecute(token => Persistence.saveStoredDataset(newItem), newItem.id);

                            var newDatasets = ArrayModule.Copy(model.storedDatasets); // so we can show the change right away
                            newDatasets[index] = newItem;
                            // The list and its search receive the new array through a direct call.
                            // Any path that replaces a stored set has to make the same call to keep
                            // them in step with storedDatasets.
                            showStoredDatasets(model, newDatasets);
                            updatedModel = new OpenProjectModel(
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
                                newDatasets,
                                model.selectedStoredDatasetIdx,
                                model.storedDatasetsListBoxController,
                                model.storedDatasetsSearchProvider,
                                model.loadedDataset,
                                model.unalignedActivitiesItems,
                                model.rdaConversionItems,
                                model.exportXerCatalogVM,
                                model.xerCatalogEncodingIdx,
                                model.scheduleMergeVM,
                                model.scheduleMergeEncodingIdx,
                                model.encodingIdx,
                                model.defaultEncodingIdx);
                        }
                        else
                        {
                            // No stored set is selected, so the stored list stays as it is and the
                            // refresh below starts from the incoming model.
                            updatedModel = model;
                        }

                        // The new value goes into the 25th position, the working encoding, while
                        // the default in the 26th stays as it was. Busy is not set; only the
                        // refreshing status is.
                        var refreshingModel = new OpenProjectModel(
                            updatedModel.database,
                            updatedModel.rootNodes,
                            updatedModel.inactiveNodes,
                            updatedModel.nextNodeId,
                            updatedModel.alignActivities,
                            updatedModel.storageErrors,
                            updatedModel.dataErrors,
                            updatedModel.hasNameBeenEdited,
                            updatedModel.analysisSetName,
                            updatedModel.isBusy,
                            updatedModel.isQuickLoadRequested,
                            FSharpOption<string>.Some("Refreshing file(s)..."),
                            updatedModel.nodeStats,
                            updatedModel.storedDatasets,
                            updatedModel.selectedStoredDatasetIdx,
                            updatedModel.storedDatasetsListBoxController,
                            updatedModel.storedDatasetsSearchProvider,
                            updatedModel.loadedDataset,
                            updatedModel.unalignedActivitiesItems,
                            updatedModel.rdaConversionItems,
                            updatedModel.exportXerCatalogVM,
                            updatedModel.xerCatalogEncodingIdx,
                            updatedModel.scheduleMergeVM,
                            updatedModel.scheduleMergeEncodingIdx,
                            encodingIdx,
                            updatedModel.defaultEncodingIdx);

                        // refreshAllXers receives refreshingModel, so it sees the new encoding.
                        // Its result goes to OperationCompleted with true, which calls
                        // saveDatasetIfNeeded and clears the status if the result still carries
                        // one. An exception becomes ErrorOccurred.
                        return Tuple.Create(refreshingModel,
                                            Cmd.OfAsync.either<Microsoft.FSharp.Core.Unit, OpenProjectModel, Msg>(
                                                FuncConvert.FromFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<OpenProjectModel>>(_ => FSharpAsync.AwaitTask(refreshAllXers(refreshingModel))),
                                                null,
                                                FuncConvert.FromFunc<OpenProjectModel, Msg>(res => Msg.NewOperationCompleted(res, true)),
                                                FuncConvert.FromFunc<Exception, Msg>(e => Msg.NewExternal(ExternalMsg.NewErrorOccurred(e)))));
                    }

                    // A side tool's window is open: DatasetManagement.SideTools.cs holds the
                    // branches that change the tools' encodings.
                    return updateSideTools(dispatch, msg, model);
                }

            // makeCurrentEncodingDefault receives the model and a null second argument, and its
            // tuple is the whole update result.
            case 19: // MakeCurrentEncodingDefault
                return makeCurrentEncodingDefault(model, null);

            case 20: // LoadDataset
                {
                    // Busy is set, so the guard holds back other messages until the read returns.
                    // The status shows the count; for example, four snapshots give "Loading 4
                    // snapshot(s)...". A successful read goes to LoadDatasetSucceeded, a reported
                    // failure to LoadDatasetFailed, and an exception to ErrorOccurred.
                    var snapshotsToLoad = getSnapshotsToLoad(model);
                    // With no included snapshot there is nothing to load, and nothing happens.
                    if (snapshotsToLoad.Length == 0)
                        return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                    // cachedReadFiles returns a Task, so Cmd.OfTask wraps it here rather than
                    // Cmd.OfAsync. The FSharpResult is split by IsOk. Ok values go through
                    // LoadSucceededMsg, Error values through LoadFailedMsg, and LoadErrorMsg
                    // handles an exception. The snapshot array is the one computed above, captured
                    // once.
                    var opCmd = Cmd.OfTask.either<Microsoft.FSharp.Core.Unit, FSharpResult<ScheduleCaching.LoadedDataset, ScheduleCaching.LoadFailureInfo>, Msg>(
                                    FuncConvert.FromFunc<Microsoft.FSharp.Core.Unit, Task<FSharpResult<ScheduleCaching.LoadedDataset, ScheduleCaching.LoadFailureInfo>>>(_ => Database.cachedReadFiles(appCtx, snapshotsToLoad)),
                                    null,
                                    FuncConvert.FromFunc<FSharpResult<ScheduleCaching.LoadedDataset, ScheduleCaching.LoadFailureInfo>, Msg>(res => res.IsOk ? LoadSucceededMsg.Instance.Invoke(res.ResultValue) : LoadFailedMsg.Instance.Invoke(res.ErrorValue)),
                                    LoadErrorMsg.Instance);

                    // Only busy and the status change in the model. The snapshot array is not
                    // stored in it, and the read's outcome arrives later as one of the messages
                    // above.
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
                                            true,
                                            model.isQuickLoadRequested,
                                            FSharpOption<string>.Some($"Loading {snapshotsToLoad.Length} snapshot(s)..."),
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
                                            model.scheduleMergeEncodingIdx,
                                            model.encodingIdx,
                                            model.defaultEncodingIdx),
                                        opCmd);
                }

            case 21: // LoadDatasetSucceeded
                {
                    // The model is returned unchanged, so it stays busy through this second step.
                    // Storing the set gives the stored set, its name, the loaded data and each
                    // schedule's unaligned activities, which DatasetStoredMsg routes on.
                    var ldset = ((Msg.LoadDatasetSucceeded)msg).Item;
                    // StoreLoadedDataset is built with appCtx, the model as it is now and the
                    // loaded dataset, and serves as the async function of the command. Its
                    // four-part result goes to DatasetStoredMsg, and an exception goes to
                    // StoreErrorMsg.
                    return Tuple.Create(
                                model,
                                Cmd.OfAsync.either<Microsoft.FSharp.Core.Unit, Tuple<StoredDataset, string, ScheduleCaching.LoadedDataset, Dictionary<int, int[]>>, Msg>(
                                    new StoreLoadedDataset(appCtx, model, ldset),
                                    null,
                                    DatasetStoredMsg.Instance,
                                    StoreErrorMsg.Instance));
                }

            case 22: // LoadDatasetFailed
                {
                    // Busy is cleared but the status text is kept, so other messages are handled
                    // while the failures are merged into the snapshots' errors and the files of
                    // missing ones read again. When that finishes, OperationCompleted clears the
                    // status.
                    var info = ((Msg.LoadDatasetFailed)msg).Item;
                    // MergeLoadErrors is built from the model as it was before this message, with
                    // isBusy still true, and from the failure info. Its result goes to
                    // OperationCompletedMsg, and an exception to MergeErrorMsg.
                    return Tuple.Create(
                        new OpenProjectModel(
                            model.database,
                            model.rootNodes,
                            model.inactiveNodes,
                            model.nextNodeId,
                            model.alignActivities,
                            model.storageErrors,
                            model.dataErrors,
                            model.hasNameBeenEdited,
                            model.analysisSetName,
                            false,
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
                            model.scheduleMergeEncodingIdx,
                            model.encodingIdx,
                            model.defaultEncodingIdx),
                        Cmd.OfAsync.either<Microsoft.FSharp.Core.Unit, OpenProjectModel, Msg>(
                            new MergeLoadErrors(model, info),
                            null,
                            OperationCompletedMsg.Instance,
                            MergeErrorMsg.Instance));
                }

            // showUnalignedActivities receives the message, the model and a null third argument,
            // and its tuple is returned as it stands.
            case 23: // ShowUnalignedActivitiesDialog
                return showUnalignedActivities(msg, model, null);

            case 24: // SetShouldAlignActivities
                {
                    // shouldAlign fills the fifth position, alignActivities. Nothing is saved and
                    // no command runs, so the choice is kept only in the model.
                    var shouldAlign = ((Msg.SetShouldAlignActivities)msg).shouldAlign;
                    return Tuple.Create(new OpenProjectModel(
                                            model.database,
                                            model.rootNodes,
                                            model.inactiveNodes,
                                            model.nextNodeId,
                                            shouldAlign,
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
                                            model.scheduleMergeEncodingIdx,
                                            model.encodingIdx,
                                            model.defaultEncodingIdx),
                                        FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                }

            // Clears the pending load and the unaligned-activities list but keeps the RDA list.
            // CancelRdaConversion below does the reverse for the two lists, and both drop the
            // pending load, its stored set kept listed and selected.
            case 25: // CancelUnalignedActivities
                // model is reassigned to the result of selectStoredDatasetOfPendingLoad first, so
                // the record below is built from that result rather than from the incoming model.
                model = selectStoredDatasetOfPendingLoad(model);
                // loadedDataset and unalignedActivitiesItems become ValueNone. These are struct
                // options, so the empty case is ValueNone rather than null. The RDA items are
                // passed through unchanged.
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
                                        FSharpValueOption<Tuple<StoredDataset, string, ScheduleCaching.LoadedDataset>>.ValueNone,
                                        FSharpValueOption<Controls.SuperListBoxItem[]>.ValueNone,
                                        model.rdaConversionItems,
                                        model.exportXerCatalogVM,
                                        model.xerCatalogEncodingIdx,
                                        model.scheduleMergeVM,
                                        model.scheduleMergeEncodingIdx,
                                        model.encodingIdx,
                                        model.defaultEncodingIdx),
                                    FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);

            // submitUnalignedActivities works from the model alone and returns the full update
            // result.
            case 26: // SubmitUnalignedActivities
                return submitUnalignedActivities(model);

            // showRdaConversion receives the message, the model and a null third argument,
            // mirroring ShowUnalignedActivitiesDialog.
            case 27: // ShowRdaConversionDialog
                return showRdaConversion(msg, model, null);

            case 28: // CancelRdaConversion
                // The order is the same as in CancelUnalignedActivities. The pending set is
                // reselected first, then the pending load and the RDA items are cleared while the
                // unaligned items are passed through.
                model = selectStoredDatasetOfPendingLoad(model);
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
                                        FSharpValueOption<Tuple<StoredDataset, string, ScheduleCaching.LoadedDataset>>.ValueNone,
                                        model.unalignedActivitiesItems,
                                        FSharpValueOption<Controls.SuperListBoxItem[]>.ValueNone,
                                        model.exportXerCatalogVM,
                                        model.xerCatalogEncodingIdx,
                                        model.scheduleMergeVM,
                                        model.scheduleMergeEncodingIdx,
                                        model.encodingIdx,
                                        model.defaultEncodingIdx),
                                    FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);

            case 29: // SubmitRdaConversion
                {
                    // Every snapshot of the loaded dataset whose schedule has unconverted
                    // resource-dependent activities gets the current UTC time as its conversion
                    // time, kept in the stored set. DatasetLoaded then goes to the outer program
                    // with those schedules converted.
                    if (model.loadedDataset.IsSome)
                    {
                        // Item is the pending load. It is read here as Item1, the stored set,
                        // Item2, a name, and Item3, the loaded dataset.
                        var item = model.loadedDataset.Item;
                        var ldset = item.Item3;
                        // Each schedule listed in schedulesWithUnconvertedRdas is mapped through
                        // DataDateNodeIdOf to a node id. The HashSet removes repeats, so two
                        // schedules that map to the same id count once.
                        var ids = new HashSet<int>(ArrayModule.Map(new DataDateNodeIdOf(ldset), ldset.schedulesWithUnconvertedRdas));
                        // DateTime.UtcNow is read once, so every listed id gets the same
                        // timestamp, wrapped as ValueSome.
                        var converted = setRdaConversionTimes(ids, FSharpValueOption<DateTime>.NewValueSome(DateTime.UtcNow), model);
                        // The model holding the new times is saved for the stored set, keyed by
                        // its id, and the save is not awaited.
                        saveDatasetDebouncer.TryExecute(token => Persistence.saveDataset(item.Item1, converted), item.Item1.id);
                        // The returned model drops the pending load. DatasetLoaded carries the
                        // stored set, the name, and the dataset passed through withConvertedRdas,
                        // so the outer program receives the converted schedules.
                        return Tuple.Create(withoutPendingLoad(converted),
                                            Cmd.OfFunc.result(Msg.NewExternal(ExternalMsg.NewDatasetLoaded(item.Item1, item.Item2, withConvertedRdas(ldset)))));
                    }

                    // Reached only when loadedDataset is ValueNone. The branch then throws instead
                    // of returning a model.
                    throw new Exception("impossible");
                }

            // The XER catalog and schedule merge windows (DatasetManagement.SideTools.cs).
            case 30: // ShowExportXerCatalogDialog
            case 31: // CloseExportXerCatalogDialog
            case 32: // ShowScheduleMergeDialog
            case 33: // CloseScheduleMergeDialog
                // All four messages go to updateSideTools together with dispatch, and its tuple is
                // returned as the whole update result.
                return updateSideTools(dispatch, msg, model);

            case 34: // ObfuscateDataset
                {
                    // Anonymised copies of the set's included .xer files (DatasetManagement.Obfuscation.cs).
                    var files = getActiveFilePaths(model);
                    // With no path returned there is nothing to process, so the model stays as it
                    // is and no command runs.
                    if (files.Length == 0)
                        return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                    // With one or more paths, the model and the paths are passed on with a null
                    // third argument, and that call's tuple is returned as it stands.
                    return dss(model, files, null);
                }

            case 35: // ObfuscateDatasetCompleted
                return onObfuscateDatasetCompleted(msg, model, null);

            case 36: // OperationCompleted
                {
                    var completed = (Msg.OperationCompleted)msg;
                    // Item1 becomes the new model whole, replacing the current one rather than
                    // being merged with it. Messages handled while the operation ran therefore
                    // leave no trace unless the operation's model already holds their effects.
                    var newModel = completed.Item1;
                    // saveDatasetFiles is true for the folder, drop and encoding refresh results
                    // in this switch. In that case saveDatasetIfNeeded is called on the new model
                    // before the status is cleared.
                    if (completed.saveDatasetFiles)
                        saveDatasetIfNeeded(newModel);

                    // A status text left in the result is cleared and busy is set to false. For
                    // example, a result still carrying "Refreshing file(s)..." comes back with no
                    // status and isBusy false. With no status, the model is returned untouched,
                    // isBusy included.
                    if (newModel.processingMessage != null)
                        return Tuple.Create(new OpenProjectModel(
                                                newModel.database,
                                                newModel.rootNodes,
                                                newModel.inactiveNodes,
                                                newModel.nextNodeId,
                                                newModel.alignActivities,
                                                newModel.storageErrors,
                                                newModel.dataErrors,
                                                newModel.hasNameBeenEdited,
                                                newModel.analysisSetName,
                                                false,
                                                newModel.isQuickLoadRequested,
                                                null,
                                                newModel.nodeStats,
                                                newModel.storedDatasets,
                                                newModel.selectedStoredDatasetIdx,
                                                newModel.storedDatasetsListBoxController,
                                                newModel.storedDatasetsSearchProvider,
                                                newModel.loadedDataset,
                                                newModel.unalignedActivitiesItems,
                                                newModel.rdaConversionItems,
                                                newModel.exportXerCatalogVM,
                                                newModel.xerCatalogEncodingIdx,
                                                newModel.scheduleMergeVM,
                                                newModel.scheduleMergeEncodingIdx,
                                                newModel.encodingIdx,
                                                newModel.defaultEncodingIdx),
                                            FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);

                    return Tuple.Create(newModel, FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                }

            // UpdateOnOperationCompletedOrCanceled receives the message, which carries an option
            // of a model, together with a null third argument, and returns the full update result.
            case 37: // OperationCompletedOrCanceled
                return UpdateOnOperationCompletedOrCanceled(msg, model, null);

            // External messages go to the program, which handles them before calling this update.
            case 38: // External
            // NoOp, like External, leaves the model unchanged and starts nothing.
            case 39: // NoOp
                return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);

            default:
                // Any tag outside 0 to 39 lands here and is ignored in the same way. This includes
                // a case added to Msg without its own branch, which then drops its messages
                // without any error.
                return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
        }
    }
}
