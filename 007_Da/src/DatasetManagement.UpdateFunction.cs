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
using Drarotro.Cs;

namespace Da;

public static partial class DatasetManagement
{
    /// <summary>
    /// Elmish update for the analysis set screen. It takes one message and the current model and
    /// returns the next model with the commands to run. dispatch is used only for close events
    /// raised by the tool VMs, outside the returned commands.
    /// </summary>
    public static Tuple<OpenProjectModel, FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>> update(Types.ApplicationContext appCtx, FSharpFunc<Msg, Microsoft.FSharp.Core.Unit> dispatch, Msg msg, OpenProjectModel model)
    {
        // While busy, only the messages allowed during busy state are handled.
        if (model.isBusy && !isBusyMsg(msg))
            return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);

        switch (msg.Tag)
        {
            case Msg.Tags.Init:
                {
                    // Dataset ids restart from 0, and only the two save debouncers are cleared
                    // here. The status text says loading, but busy is not set, so other messages
                    // are still handled while initSchedules runs.
                    nextDatasetId = 0;
                    saveStoredDatasetDebouncer.ClearIdle();
                    saveDatasetDebouncer.ClearIdle();
                    // OpenProjectModel takes all 26 fields positionally, and every branch below
                    // rebuilds it field by field. Adjacent fields of the same type swap without a
                    // compile error, for example encodingIdx and defaultEncodingIdx, or isBusy and
                    // reloadPending. Keep the order of this call.
                    return Tuple.Create(
                        new OpenProjectModel(
                            model.dbMetadata,
                            model.useHoursForDateTimeDisplay,
                            model.useCalendarDisplayTimeZone,
                            model.pageTypeViewPairs,
                            model.shouldAlignActivities,
                            model.storedDatasetCache,
                            model.info,
                            model.isOpen,
                            model.analysisSetName,
                            model.isBusy,
                            model.reloadPending,
                            FSharpOption<string>.Some("Loading analysis sets..."),
                            model.storedDatasetItems,
                            model.storedDatasets,
                            model.selectedStoredDatasetItemIdx,
                            model.datasetTabControlVM,
                            model.storedDatasetTreeViewVM,
                            model.dataset,
                            model.datasetView,
                            model.snapshotView,
                            model.xerCatalogVM,
                            model.xerCatalogEncodingIdx,
                            model.scheduleMergeVM,
                            model.scheduleMergeEncodingIdx,
                            model.encodingIdx,
                            model.defaultEncodingIdx
                            ),
                        Cmd.OfAsync.either<Microsoft.FSharp.Core.Unit, FSharpOption<OpenProjectModel>, Msg>(
                            FuncConvert.FromFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<FSharpOption<OpenProjectModel>>>(_ => initSchedules(appCtx, model)),
                            null,
                            FuncConvert.FromFunc<FSharpOption<OpenProjectModel>, Msg>(res => Msg.NewLoadAnalysisSetCompleted(res)),
                            FuncConvert.FromFunc<Exception, Msg>(e => Msg.NewLogInternalUpdateFailed(e.ToString()))
                            ));
                }

            case Msg.Tags.LoadAnalysisSetCompleted:
                return loadAnalysisSetCompleted(msg, model, null);

            case Msg.Tags.Close:
                {
                    // Each open tool is asked to close first. If either declines, the whole close
                    // is abandoned and the model is returned unchanged, before any debouncer is
                    // cancelled.
                    if (model.xerCatalogVM.IsSome)
                        if (!model.xerCatalogVM.Item.TryClose())
                            return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);

                    if (model.scheduleMergeVM.IsSome)
                        if (!model.scheduleMergeVM.Item.TryClose())
                            return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);

                    // Queued loads and opens are cancelled outright. Saves are not cancelled; they
                    // are waited for below, so a write queued just before closing is not dropped.
                    loadDatasetsDebouncer.Cancel();
                    openStoredDatasetDebouncer.Cancel();

                    // Both tasks are captured once, so the completion check and the wait below use
                    // the same pair.
                    var saveStoredDatasetTask = saveStoredDatasetDebouncer.Processing;
                    var saveDatasetTask = saveDatasetDebouncer.Processing;

                    if (saveStoredDatasetTask.IsCompleted && saveDatasetTask.IsCompleted)
                    {
                        // Nothing is left to save, so the close is sent at once.
                        return Tuple.Create(model, Cmd.OfFunc.result(Msg.NewExternal(ExternalMsg.CloseDialog)));
                    }
                    else
                    {
                        // While waiting, busy is set, so the guard at the top drops every message
                        // that isBusyMsg does not allow. The dialog closes only after both saves
                        // finish. If either save faults, Task.WhenAll rethrows and the failure
                        // message is dispatched instead of CloseDialog, so the dialog stays open.
                        return Tuple.Create(
                            new OpenProjectModel(
                                model.dbMetadata,
                                model.useHoursForDateTimeDisplay,
                                model.useCalendarDisplayTimeZone,
                                model.pageTypeViewPairs,
                                model.shouldAlignActivities,
                                model.storedDatasetCache,
                                model.info,
                                model.isOpen,
                                model.analysisSetName,
                                true,
                                model.reloadPending,
                                FSharpOption<string>.Some("Saving analysis sets..."),
                                model.storedDatasetItems,
                                model.storedDatasets,
                                model.selectedStoredDatasetItemIdx,
                                model.datasetTabControlVM,
                                model.storedDatasetTreeViewVM,
                                model.dataset,
                                model.datasetView,
                                model.snapshotView,
                                model.xerCatalogVM,
                                model.xerCatalogEncodingIdx,
                                model.scheduleMergeVM,
                                model.scheduleMergeEncodingIdx,
                                model.encodingIdx,
                                model.defaultEncodingIdx),
                                Cmd.OfAsync.either<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Msg>(
                                    FuncConvert.FromFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<Microsoft.FSharp.Core.Unit>>(_ => FSharpAsync.AwaitTask(Task.WhenAll(saveStoredDatasetTask, saveDatasetTask))),
                                    null,
                                    FuncConvert.FromFunc<Microsoft.FSharp.Core.Unit, Msg>(_ => Msg.NewExternal(ExternalMsg.CloseDialog)),
                                    FuncConvert.FromFunc<Exception, Msg>(e => Msg.NewLogInternalUpdateFailed(e.ToString()))));
                    }
                }

            // The model is left unchanged while the dialog is open. The chosen files go to
            // BrowseForFilesCompleted.
            case Msg.Tags.BrowseForFiles:
                return Tuple.Create(
                    model,
                    Cmd.OfAsync.either<Microsoft.FSharp.Core.Unit, FSharpOption<string[]>, Msg>(
                        FuncConvert.FromFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<FSharpOption<string[]>>>(_ => browseForFiles()),
                        null,
                        FuncConvert.FromFunc<FSharpOption<string[]>, Msg>(items => Msg.NewBrowseForFilesCompleted(items)),
                        FuncConvert.FromFunc<Exception, Msg>(e => Msg.NewLogInternalUpdateFailed(e.ToString()))));

            // The model is left unchanged while the dialog is open. The chosen folder, or None,
            // goes to BrowseForFolderCompleted.
            case Msg.Tags.BrowseForFolder:
                return Tuple.Create(
                    model,
                    Cmd.OfAsync.either<Microsoft.FSharp.Core.Unit, FSharpOption<string>, Msg>(
                        FuncConvert.FromFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<FSharpOption<string>>>(_ => browseForFolder()),
                        null,
                        FuncConvert.FromFunc<FSharpOption<string>, Msg>(item => Msg.NewBrowseForFolderCompleted(item)),
                        FuncConvert.FromFunc<Exception, Msg>(e => Msg.NewLogInternalUpdateFailed(e.ToString()))));

            case Msg.Tags.BrowseForFilesCompleted:
                return browseForFilesCompleted(msg, model, null);

            case Msg.Tags.BrowseForFolderCompleted:
                {
                    // In C#, a None FSharpOption is null, so null here means no folder was chosen.
                    var folderOption = ((Msg.BrowseForFolderCompleted)msg).Item;
                    if (folderOption != null)
                    {
                        var folder = folderOption.Value;
                        // The folder becomes one item of unknown type, the same shape as dropped
                        // paths, so processFiles handles both alike.
                        var items = new (string, PathType)[] { (folder, PathType.Unknown) };
                        // Only the status text is set; busy is not. processFiles receives the
                        // model from before the status was set. Its result replaces the current
                        // model in OperationCompleted, and true there persists the set's files.
                        return Tuple.Create(
                            new OpenProjectModel(
                                model.dbMetadata,
                                model.useHoursForDateTimeDisplay,
                                model.useCalendarDisplayTimeZone,
                                model.pageTypeViewPairs,
                                model.shouldAlignActivities,
                                model.storedDatasetCache,
                                model.info,
                                model.isOpen,
                                model.analysisSetName,
                                model.isBusy,
                                model.reloadPending,
                                FSharpOption<string>.Some("Processing folder..."),
                                model.storedDatasetItems,
                                model.storedDatasets,
                                model.selectedStoredDatasetItemIdx,
                                model.datasetTabControlVM,
                                model.storedDatasetTreeViewVM,
                                model.dataset,
                                model.datasetView,
                                model.snapshotView,
                                model.xerCatalogVM,
                                model.xerCatalogEncodingIdx,
                                model.scheduleMergeVM,
                                model.scheduleMergeEncodingIdx,
                                model.encodingIdx,
                                model.defaultEncodingIdx),
                                Cmd.OfAsync.either<Microsoft.FSharp.Core.Unit, OpenProjectModel, Msg>(
                                    FuncConvert.FromFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<OpenProjectModel>>(_ => processFiles(model, items)),
                                    null,
                                    FuncConvert.FromFunc<OpenProjectModel, Msg>(res => Msg.NewOperationCompleted(res, true)),
                                    FuncConvert.FromFunc<Exception, Msg>(e => Msg.NewLogInternalUpdateFailed(e.ToString()))));
                    }

                    // No folder was chosen, so nothing changes.
                    return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                }

            case Msg.Tags.DropFiles:
                {
                    var files = ((Msg.DropFiles)msg).Item;
                    // Dropped paths may be files or folders. Each is tagged Unknown and
                    // processFiles sorts it out. The status shows the count; for example, three
                    // paths give "Processing 3 file(s)/folder(s)...". An empty drop still starts
                    // processing, with a count of 0.
                    var items = files.Select(path => (path, PathType.Unknown)).ToArray();
                    return Tuple.Create(
                        new OpenProjectModel(
                            model.dbMetadata,
                            model.useHoursForDateTimeDisplay,
                            model.useCalendarDisplayTimeZone,
                            model.pageTypeViewPairs,
                            model.shouldAlignActivities,
                            model.storedDatasetCache,
                            model.info,
                            model.isOpen,
                            model.analysisSetName,
                            model.isBusy,
                            model.reloadPending,
                            FSharpOption<string>.Some($"Processing {items.Length} file(s)/folder(s)..."),
                            model.storedDatasetItems,
                            model.storedDatasets,
                            model.selectedStoredDatasetItemIdx,
                            model.datasetTabControlVM,
                            model.storedDatasetTreeViewVM,
                            model.dataset,
                            model.datasetView,
                            model.snapshotView,
                            model.xerCatalogVM,
                            model.xerCatalogEncodingIdx,
                            model.scheduleMergeVM,
                            model.scheduleMergeEncodingIdx,
                            model.encodingIdx,
                            model.defaultEncodingIdx),
                        Cmd.OfAsync.either<Microsoft.FSharp.Core.Unit, OpenProjectModel, Msg>(
                            FuncConvert.FromFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<OpenProjectModel>>(_ => processFiles(model, items)),
                            null,
                            FuncConvert.FromFunc<OpenProjectModel, Msg>(res => Msg.NewOperationCompleted(res, true)),
                            FuncConvert.FromFunc<Exception, Msg>(e => Msg.NewLogInternalUpdateFailed(e.ToString()))));
                }

            // The node and snapshot toggles below all follow one pattern. The change is applied to
            // the model and persisted through saveDatasetIfNeeded before returning, and no command
            // is issued.
            case Msg.Tags.RemoveNode:
                {
                    var id = ((Msg.RemoveNode)msg).Item;
                    var newModel = removeNode(id, model);
                    saveDatasetIfNeeded(newModel);
                    return Tuple.Create(newModel, FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                }

            case Msg.Tags.SetNodeIsActive:
                {
                    var setNode = (Msg.SetNodeIsActive)msg;
                    var isActive = setNode.Item2;
                    var id = setNode.Item1;
                    var newModel = setNodeIsActive(id, isActive, model);
                    saveDatasetIfNeeded(newModel);
                    return Tuple.Create(newModel, FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                }

            case Msg.Tags.SetSnapshotIsActive:
                {
                    var setSnapshot = (Msg.SetSnapshotIsActive)msg;
                    var active = setSnapshot.Item2;
                    var id = setSnapshot.Item1;
                    var newModel = setSnapshotIsActive(id, active, model);
                    saveDatasetIfNeeded(newModel);
                    return Tuple.Create(newModel, FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                }

            case Msg.Tags.SetAllSnapshotsAreActive:
                {
                    var active = ((Msg.SetAllSnapshotsAreActive)msg).Item;
                    var newModel = setAllSnapshotsAreActive(active, model);
                    saveDatasetIfNeeded(newModel);
                    return Tuple.Create(newModel, FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                }

            case Msg.Tags.NewAnalysisSet:
                {
                    // The queued open is cancelled so that it does not run after the reset below
                    // and fill the new, empty set.
                    openStoredDatasetDebouncer.Cancel();
                    // The new set starts unnamed and not open, with no status text.
                    // defaultEncodingIdx is passed for both encoding fields, so the working
                    // encoding returns to the default. clearDataset then drops the loaded data.
                    // The stored list and the selection index are passed through unchanged.
                    return Tuple.Create(clearDataset(new OpenProjectModel(
                                                            model.dbMetadata,
                                                            model.useHoursForDateTimeDisplay,
                                                            model.useCalendarDisplayTimeZone,
                                                            model.pageTypeViewPairs,
                                                            model.shouldAlignActivities,
                                                            model.storedDatasetCache,
                                                            model.info,
                                                            false,
                                                            "",
                                                            model.isBusy,
                                                            model.reloadPending,
                                                            null,
                                                            model.storedDatasetItems,
                                                            model.storedDatasets,
                                                            model.selectedStoredDatasetItemIdx,
                                                            model.datasetTabControlVM,
                                                            model.storedDatasetTreeViewVM,
                                                            model.dataset,
                                                            model.datasetView,
                                                            model.snapshotView,
                                                            model.xerCatalogVM,
                                                            model.xerCatalogEncodingIdx,
                                                            model.scheduleMergeVM,
                                                            model.scheduleMergeEncodingIdx,
                                                            model.defaultEncodingIdx,
                                                            model.defaultEncodingIdx)),
                                        FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                }

            case Msg.Tags.OpenStoredDataset:
                {
                    var id = ((Msg.OpenStoredDataset)msg).id;
                    // ArrayModule.FindIndex throws KeyNotFoundException when no stored set has
                    // this id, so the id must come from the current list.
                    var index = ArrayModule.FindIndex(FuncConvert.FromFunc<StoredDataset, bool>(x => x.id == id), model.storedDatasets);

                    // openAnalysisSet receives the model from before this message, and the index
                    // is passed separately. It does not depend on the selection set below.
                    var openCmd = Cmd.OfAsync.either<Microsoft.FSharp.Core.Unit, FSharpOption<OpenProjectModel>, Msg>(
                        FuncConvert.FromFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<FSharpOption<OpenProjectModel>>>(_ => openAnalysisSet(model, index)),
                        null,
                        FuncConvert.FromFunc<FSharpOption<OpenProjectModel>, Msg>(res => Msg.NewLoadAnalysisSetCompleted(res)),
                        FuncConvert.FromFunc<Exception, Msg>(e => Msg.NewLogInternalUpdateFailed(e.ToString())));

                    // Opening resets reloadPending to false, makes this set the selection, and
                    // takes the working name from the stored entry.
                    return Tuple.Create(
                        new OpenProjectModel(
                            model.dbMetadata,
                            model.useHoursForDateTimeDisplay,
                            model.useCalendarDisplayTimeZone,
                            model.pageTypeViewPairs,
                            model.shouldAlignActivities,
                            model.storedDatasetCache,
                            model.info,
                            model.isOpen,
                            model.storedDatasets[index].name,
                            model.isBusy,
                            false,
                            FSharpOption<string>.Some("Opening dataset..."),
                            model.storedDatasetItems,
                            model.storedDatasets,
                            FSharpOption<int>.Some(index),
                            model.datasetTabControlVM,
                            model.storedDatasetTreeViewVM,
                            model.dataset,
                            model.datasetView,
                            model.snapshotView,
                            model.xerCatalogVM,
                            model.xerCatalogEncodingIdx,
                            model.scheduleMergeVM,
                            model.scheduleMergeEncodingIdx,
                            model.encodingIdx,
                            model.defaultEncodingIdx),
                        openCmd);
                }

            case Msg.Tags.StoredDatasetSelectionChanged:
                {
                    // With no stored set selected there is nothing to load, and the message is
                    // ignored.
                    if (model.selectedStoredDatasetItemIdx != null)
                    {
                        // While any status text is shown, no load is started. reloadPending is set
                        // to true instead and everything else is kept.
                        if (model.statusText != null)
                        {
                            return Tuple.Create(
                                new OpenProjectModel(
                                    model.dbMetadata,
                                    model.useHoursForDateTimeDisplay,
                                    model.useCalendarDisplayTimeZone,
                                    model.pageTypeViewPairs,
                                    model.shouldAlignActivities,
                                    model.storedDatasetCache,
                                    model.info,
                                    model.isOpen,
                                    model.analysisSetName,
                                    model.isBusy,
                                    true,
                                    model.statusText,
                                    model.storedDatasetItems,
                                    model.storedDatasets,
                                    model.selectedStoredDatasetItemIdx,
                                    model.datasetTabControlVM,
                                    model.storedDatasetTreeViewVM,
                                    model.dataset,
                                    model.datasetView,
                                    model.snapshotView,
                                    model.xerCatalogVM,
                                    model.xerCatalogEncodingIdx,
                                    model.scheduleMergeVM,
                                    model.scheduleMergeEncodingIdx,
                                    model.encodingIdx,
                                    model.defaultEncodingIdx),
                                FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                        }

                        // Otherwise the load is dispatched straight away.
                        return Tuple.Create(model, Cmd.OfFunc.result(Msg.LoadDataset));
                    }

                    return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                }

            case Msg.Tags.RemoveStoredDataset:
                {
                    // The index must be in range of storedDatasets, or the lookup throws.
                    var index = ((Msg.RemoveStoredDataset)msg).Item;
                    var item = model.storedDatasets[index];
                    var text = $"Are you sure you want to remove the '{item.name}' analysis set, including all settings and customizations?";
                    // MessageBox.Show blocks until the user answers, so this update does not
                    // return and the UI waits on the box.
                    var res = MessageBox.Show(text,
                                              "Remove Analysis Set",
                                              MessageBoxButton.OKCancel,
                                              MessageBoxImage.Warning);

                    // Only OK removes the set. Cancel, or closing the box, leaves everything
                    // unchanged. On OK, busy is set, and removeAnalysisSet hands back the index
                    // that RemoveStoredDatasetCompleted then applies.
                    if (res == MessageBoxResult.OK)
                        return Tuple.Create(new OpenProjectModel(
                                                model.dbMetadata,
                                                model.useHoursForDateTimeDisplay,
                                                model.useCalendarDisplayTimeZone,
                                                model.pageTypeViewPairs,
                                                model.shouldAlignActivities,
                                                model.storedDatasetCache,
                                                model.info,
                                                model.isOpen,
                                                model.analysisSetName,
                                                true,
                                                model.reloadPending,
                                                FSharpOption<string>.Some("Removing dataset..."),
                                                model.storedDatasetItems,
                                                model.storedDatasets,
                                                model.selectedStoredDatasetItemIdx,
                                                model.datasetTabControlVM,
                                                model.storedDatasetTreeViewVM,
                                                model.dataset,
                                                model.datasetView,
                                                model.snapshotView,
                                                model.xerCatalogVM,
                                                model.xerCatalogEncodingIdx,
                                                model.scheduleMergeVM,
                                                model.scheduleMergeEncodingIdx,
                                                model.encodingIdx,
                                                model.defaultEncodingIdx),
                                            Cmd.OfAsync.either<Microsoft.FSharp.Core.Unit, int, Msg>(
                                                FuncConvert.FromFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<int>>(_ => removeAnalysisSet(appCtx, model, index)),
                                                null,
                                                FuncConvert.FromFunc<int, Msg>(removedIndex => Msg.NewRemoveStoredDatasetCompleted(removedIndex)),
                                                FuncConvert.FromFunc<Exception, Msg>(e => Msg.NewLogInternalUpdateFailed(e.ToString()))));
                    else
                        return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                }

            case Msg.Tags.RemoveStoredDatasetCompleted:
                {
                    // The index was taken from the list as it was when removal was confirmed, and
                    // it is applied to the current list. The busy flag set on confirmation is what
                    // stops other messages from reshaping storedDatasets in between, because the
                    // guard at the top lets through only messages accepted by isBusyMsg.
                    var index = ((Msg.RemoveStoredDatasetCompleted)msg).Item;
                    // Read the entry before removeAt. Its uid is needed to drop the matching tab,
                    // and after removal the same index names a different set or is out of range.
                    var removed = model.storedDatasets[index];
                    var datasets = removeAt(index, model.storedDatasets);
                    model.storedDatasetTreeViewVM.UpdateStoredDatasets(datasets);
                    model.datasetTabControlVM.Remove(removed.uid);

                    // The selection is cleared rather than kept because every index after the
                    // removed one shifts down by one. For example, removing index 1 from [A, B, C]
                    // leaves C at index 1, so a kept Some(1) would point at C.
                    return Tuple.Create(new OpenProjectModel(
                                            model.dbMetadata,
                                            model.useHoursForDateTimeDisplay,
                                            model.useCalendarDisplayTimeZone,
                                            model.pageTypeViewPairs,
                                            model.shouldAlignActivities,
                                            model.storedDatasetCache,
                                            model.info,
                                            model.isOpen,
                                            model.analysisSetName,
                                            false,
                                            model.reloadPending,
                                            null,
                                            model.storedDatasetItems,
                                            datasets,
                                            null,
                                            model.datasetTabControlVM,
                                            model.storedDatasetTreeViewVM,
                                            model.dataset,
                                            model.datasetView,
                                            model.snapshotView,
                                            model.xerCatalogVM,
                                            model.xerCatalogEncodingIdx,
                                            model.scheduleMergeVM,
                                            model.scheduleMergeEncodingIdx,
                                            model.encodingIdx,
                                            model.defaultEncodingIdx),
                                        FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                }

            case Msg.Tags.UpdateAnalysisSetName:
                {
                    var name = ((Msg.UpdateAnalysisSetName)msg).Item;
                    // With a stored set selected, the rename is saved through the debouncer, shown
                    // in the tree and tab at once, and applied to the working name.
                    if (model.selectedStoredDatasetItemIdx != null)
                    {
                        var index = model.selectedStoredDatasetItemIdx.Value;
                        var item = model.storedDatasets[index];
                        var newItem = new StoredDataset(item.id, item.uid, item.path, item.encodingIdx, name, item.description, item.created, item.modified, item.settings);

                        // The save is keyed by the set's id and not awaited. Close waits for it
                        // before the dialog goes away.
                        var cachedItem = saveStoredDatasetDebouncer.TryExecute(token => saveStoredDataset(newItem), newItem.id);
                        var newDatasets = ArrayModule.Copy(model.storedDatasets); // so we can show the change right away
                        newDatasets[index] = newItem;
                        // The tree and tab VMs take the new array and item through direct calls;
                        // the returned model does not reach them here.
                        model.storedDatasetTreeViewVM.UpdateStoredDatasets(newDatasets);
                        model.datasetTabControlVM.UpdateDataContext(newItem.uid, newItem);

                        return Tuple.Create(new OpenProjectModel(
                                                model.dbMetadata,
                                                model.useHoursForDateTimeDisplay,
                                                model.useCalendarDisplayTimeZone,
                                                model.pageTypeViewPairs,
                                                model.shouldAlignActivities,
                                                model.storedDatasetCache,
                                                model.info,
                                                model.isOpen,
                                                name,
                                                model.isBusy,
                                                model.reloadPending,
                                                model.statusText,
                                                model.storedDatasetItems,
                                                newDatasets,
                                                model.selectedStoredDatasetItemIdx,
                                                model.datasetTabControlVM,
                                                model.storedDatasetTreeViewVM,
                                                model.dataset,
                                                model.datasetView,
                                                model.snapshotView,
                                                model.xerCatalogVM,
                                                model.xerCatalogEncodingIdx,
                                                model.scheduleMergeVM,
                                                model.scheduleMergeEncodingIdx,
                                                model.encodingIdx,
                                                model.defaultEncodingIdx),
                                            FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                    }

                    // With no stored set selected, nothing is saved. The working name changes and
                    // isOpen is set to true.
                    return Tuple.Create(new OpenProjectModel(
                                            model.dbMetadata,
                                            model.useHoursForDateTimeDisplay,
                                            model.useCalendarDisplayTimeZone,
                                            model.pageTypeViewPairs,
                                            model.shouldAlignActivities,
                                            model.storedDatasetCache,
                                            model.info,
                                            true,
                                            name,
                                            model.isBusy,
                                            model.reloadPending,
                                            model.statusText,
                                            model.storedDatasetItems,
                                            model.storedDatasets,
                                            model.selectedStoredDatasetItemIdx,
                                            model.datasetTabControlVM,
                                            model.storedDatasetTreeViewVM,
                                            model.dataset,
                                            model.datasetView,
                                            model.snapshotView,
                                            model.xerCatalogVM,
                                            model.xerCatalogEncodingIdx,
                                            model.scheduleMergeVM,
                                            model.scheduleMergeEncodingIdx,
                                            model.encodingIdx,
                                            model.defaultEncodingIdx),
                                        FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                }

            case Msg.Tags.UpdateAnalysisSetEncodingIdx:
                {
                    var encodingIdx = ((Msg.UpdateAnalysisSetEncodingIdx)msg).Item;

                    // Which encoding this message changes depends on what is open: the export
                    // catalog alone, the merge tool alone, or neither, in which case it is the
                    // analysis set's own encoding.
                    if (model.xerCatalogVM.IsSome && model.scheduleMergeVM.IsNone)
                    {
                        var xerCatalogVM = model.xerCatalogVM.Item;
                        xerCatalogVM.EncodingIdx = encodingIdx;
                        // The global setting holds the encoding's code page as a decimal string,
                        // not the index into Types.encodings. encodingIdx must be a valid index
                        // into Types.encodings. If it is not, this line throws after the VM's
                        // EncodingIdx has already been set and before the model is updated.
                        Database.tryWriteGlobalSetting(model.dbMetadata, XerCatalogEncodingCodePageSetting, Types.encodings[encodingIdx].encoding.CodePage.ToString());
                        return Tuple.Create(new OpenProjectModel(
                                                model.dbMetadata,
                                                model.useHoursForDateTimeDisplay,
                                                model.useCalendarDisplayTimeZone,
                                                model.pageTypeViewPairs,
                                                model.shouldAlignActivities,
                                                model.storedDatasetCache,
                                                model.info,
                                                model.isOpen,
                                                model.analysisSetName,
                                                model.isBusy,
                                                model.reloadPending,
                                                model.statusText,
                                                model.storedDatasetItems,
                                                model.storedDatasets,
                                                model.selectedStoredDatasetItemIdx,
                                                model.datasetTabControlVM,
                                                model.storedDatasetTreeViewVM,
                                                model.dataset,
                                                model.datasetView,
                                                model.snapshotView,
                                                model.xerCatalogVM,
                                                encodingIdx,
                                                model.scheduleMergeVM,
                                                model.scheduleMergeEncodingIdx,
                                                model.encodingIdx,
                                                model.defaultEncodingIdx),
                                            FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                    }

                    if (model.xerCatalogVM.IsNone && model.scheduleMergeVM.IsSome)
                    {
                        var xerMergeVM = model.scheduleMergeVM.Item;
                        xerMergeVM.EncodingIdx = encodingIdx;
                        // Same rule as for the catalog: the code page is stored, not the index,
                        // and an invalid index throws after the VM has already been changed.
                        Database.tryWriteGlobalSetting(model.dbMetadata, ScheduleMergeEncodingCodePageSetting, Types.encodings[encodingIdx].encoding.CodePage.ToString());
                        return Tuple.Create(new OpenProjectModel(
                                                model.dbMetadata,
                                                model.useHoursForDateTimeDisplay,
                                                model.useCalendarDisplayTimeZone,
                                                model.pageTypeViewPairs,
                                                model.shouldAlignActivities,
                                                model.storedDatasetCache,
                                                model.info,
                                                model.isOpen,
                                                model.analysisSetName,
                                                model.isBusy,
                                                model.reloadPending,
                                                model.statusText,
                                                model.storedDatasetItems,
                                                model.storedDatasets,
                                                model.selectedStoredDatasetItemIdx,
                                                model.datasetTabControlVM,
                                                model.storedDatasetTreeViewVM,
                                                model.dataset,
                                                model.datasetView,
                                                model.snapshotView,
                                                model.xerCatalogVM,
                                                model.xerCatalogEncodingIdx,
                                                model.scheduleMergeVM,
                                                encodingIdx,
                                                model.encodingIdx,
                                                model.defaultEncodingIdx),
                                            FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                    }

                    if (model.xerCatalogVM.IsNone && model.scheduleMergeVM.IsNone)
                    {
                        OpenProjectModel updatedModel;
                        // With no stored set selected there is nothing to persist. Only the
                        // working encoding changes, and the files are still refreshed.
                        if (model.selectedStoredDatasetItemIdx != null)
                        {
                            var index = model.selectedStoredDatasetItemIdx.Value;
                            var item = model.storedDatasets[index];
                            // This is a positional copy of the stored set with only the encoding
                            // replaced. The argument order must match the StoredDataset
                            // constructor exactly, because several neighbouring parameters share a
                            // type.
                            var newItem = new StoredDataset(item.id, item.uid, item.path, encodingIdx, item.name, item.description, item.created, item.modified, item.settings);

                            // The save runs through the debouncer keyed by the set's id and is not
                            // awaited here. Close waits on the debouncer's Processing task before
                            // the dialog goes away.
                            var cachedItem = saveStoredDatasetDebouncer.TryExecute(token => saveStoredDataset(newItem), newItem.id);

                            var newDatasets = ArrayModule.Copy(model.storedDatasets); // so we can show the change right away
                            newDatasets[index] = newItem;
                            // The tree and tab VMs receive the new array and item through direct
                            // calls. Any path that replaces a stored set has to make the same two
                            // calls to keep the tree and tabs in step with storedDatasets.
                            model.storedDatasetTreeViewVM.UpdateStoredDatasets(newDatasets);
                            model.datasetTabControlVM.UpdateDataContext(newItem.uid, newItem);
                            updatedModel = new OpenProjectModel(
                                model.dbMetadata,
                                model.useHoursForDateTimeDisplay,
                                model.useCalendarDisplayTimeZone,
                                model.pageTypeViewPairs,
                                model.shouldAlignActivities,
                                model.storedDatasetCache,
                                model.info,
                                model.isOpen,
                                model.analysisSetName,
                                model.isBusy,
                                model.reloadPending,
                                model.statusText,
                                model.storedDatasetItems,
                                newDatasets,
                                model.selectedStoredDatasetItemIdx,
                                model.datasetTabControlVM,
                                model.storedDatasetTreeViewVM,
                                model.dataset,
                                model.datasetView,
                                model.snapshotView,
                                model.xerCatalogVM,
                                model.xerCatalogEncodingIdx,
                                model.scheduleMergeVM,
                                model.scheduleMergeEncodingIdx,
                                model.encodingIdx,
                                model.defaultEncodingIdx);
                        }
                        else
                        {
                            updatedModel = model;
                        }

                        // The new index goes into encodingIdx of the model passed to
                        // refreshAnalysisSetFiles, so the refresh reads files with the new
                        // encoding rather than the old one. Only the status text changes; busy is
                        // not set.
                        var refreshingModel = new OpenProjectModel(
                            updatedModel.dbMetadata,
                            updatedModel.useHoursForDateTimeDisplay,
                            updatedModel.useCalendarDisplayTimeZone,
                            updatedModel.pageTypeViewPairs,
                            updatedModel.shouldAlignActivities,
                            updatedModel.storedDatasetCache,
                            updatedModel.info,
                            updatedModel.isOpen,
                            updatedModel.analysisSetName,
                            updatedModel.isBusy,
                            updatedModel.reloadPending,
                            FSharpOption<string>.Some("Refreshing file(s)..."),
                            updatedModel.storedDatasetItems,
                            updatedModel.storedDatasets,
                            updatedModel.selectedStoredDatasetItemIdx,
                            updatedModel.datasetTabControlVM,
                            updatedModel.storedDatasetTreeViewVM,
                            updatedModel.dataset,
                            updatedModel.datasetView,
                            updatedModel.snapshotView,
                            updatedModel.xerCatalogVM,
                            updatedModel.xerCatalogEncodingIdx,
                            updatedModel.scheduleMergeVM,
                            updatedModel.scheduleMergeEncodingIdx,
                            encodingIdx,
                            updatedModel.defaultEncodingIdx);

                        return Tuple.Create(refreshingModel,
                                            Cmd.OfAsync.either<Microsoft.FSharp.Core.Unit, OpenProjectModel, Msg>(
                                                FuncConvert.FromFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<OpenProjectModel>>(_ => refreshAnalysisSetFiles(refreshingModel)),
                                                null,
                                                FuncConvert.FromFunc<OpenProjectModel, Msg>(res => Msg.NewOperationCompleted(res, true)),
                                                FuncConvert.FromFunc<Exception, Msg>(e => Msg.NewLogInternalUpdateFailed(e.ToString()))));
                    }

                    // Reached only when the catalog and the merge tool are both open at once. The
                    // three branches above cover the other three combinations.
                    throw new Exception("impossible");
                }

            case Msg.Tags.ReimportAnalysisSet:
                return reimportAnalysisSet(model, null);

            case Msg.Tags.LoadDataset:
                {
                    // Busy is set, so the guard holds back other messages until the read returns.
                    // The status shows the count; for example, four snapshots give "Loading 4
                    // snapshot(s)...". A successful read goes to LoadDatasetSucceeded, a reported
                    // failure to LoadDatasetFailed, and an exception to the internal failure log.
                    var snapshotsToLoad = getSnapshotsToLoad(model);
                    var opCmd = Helpers.Cmd.OfTaskResult<ScheduleCaching.LoadedDataset, ScheduleCaching.LoadFailureInfo, Msg>(
                                    FuncConvert.FromFunc<Microsoft.FSharp.Core.Unit, Task<FSharpResult<ScheduleCaching.LoadedDataset, ScheduleCaching.LoadFailureInfo>>>(_ => Database.cachedReadFiles(appCtx, snapshotsToLoad)),
                                    FuncConvert.FromFunc<ScheduleCaching.LoadedDataset, Msg>(res => Msg.NewLoadDatasetSucceeded(res)),
                                    FuncConvert.FromFunc<ScheduleCaching.LoadFailureInfo, Msg>(info => Msg.NewLoadDatasetFailed(info)),
                                    FuncConvert.FromFunc<Exception, Msg>(e => Msg.NewLogInternalUpdateFailed(e.ToString())));

                    return Tuple.Create(new OpenProjectModel(
                                            model.dbMetadata,
                                            model.useHoursForDateTimeDisplay,
                                            model.useCalendarDisplayTimeZone,
                                            model.pageTypeViewPairs,
                                            model.shouldAlignActivities,
                                            model.storedDatasetCache,
                                            model.info,
                                            model.isOpen,
                                            model.analysisSetName,
                                            true,
                                            model.reloadPending,
                                            FSharpOption<string>.Some($"Loading {snapshotsToLoad.Length} snapshot(s)..."),
                                            model.storedDatasetItems,
                                            model.storedDatasets,
                                            model.selectedStoredDatasetItemIdx,
                                            model.datasetTabControlVM,
                                            model.storedDatasetTreeViewVM,
                                            model.dataset,
                                            model.datasetView,
                                            model.snapshotView,
                                            model.xerCatalogVM,
                                            model.xerCatalogEncodingIdx,
                                            model.scheduleMergeVM,
                                            model.scheduleMergeEncodingIdx,
                                            model.encodingIdx,
                                            model.defaultEncodingIdx),
                                        opCmd);
                }

            case Msg.Tags.LoadDatasetSucceeded:
                {
                    // The model is returned unchanged, so it stays busy through this second step.
                    // loadDataset produces the stored set, a string, the loaded data and a
                    // Dictionary<int, int[]>, all passed on to LoadDatasetCompleted.
                    var ldset = ((Msg.LoadDatasetSucceeded)msg).Item;
                    return Tuple.Create(
                                model,
                                Cmd.OfAsync.either<Microsoft.FSharp.Core.Unit, Tuple<StoredDataset, string, ScheduleCaching.LoadedDataset, Dictionary<int, int[]>>, Msg>(
                                    FuncConvert.FromFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<Tuple<StoredDataset, string, ScheduleCaching.LoadedDataset, Dictionary<int, int[]>>>>(_ => loadDataset(appCtx, model, ldset)),
                                    null,
                                    FuncConvert.FromFunc<Tuple<StoredDataset, string, ScheduleCaching.LoadedDataset, Dictionary<int, int[]>>, Msg>(res => Msg.NewLoadDatasetCompleted(res)),
                                    FuncConvert.FromFunc<Exception, Msg>(e => Msg.NewLogInternalUpdateFailed(e.ToString()))));
                }

            case Msg.Tags.LoadDatasetFailed:
                {
                    // Busy is cleared but the status text is kept, so other messages are handled
                    // while the cache cleanup runs. When the cleanup finishes, OperationCompleted
                    // clears the status. false means the set's files are not saved afterwards.
                    var info = ((Msg.LoadDatasetFailed)msg).Item;
                    return Tuple.Create(
                        new OpenProjectModel(
                            model.dbMetadata,
                            model.useHoursForDateTimeDisplay,
                            model.useCalendarDisplayTimeZone,
                            model.pageTypeViewPairs,
                            model.shouldAlignActivities,
                            model.storedDatasetCache,
                            model.info,
                            model.isOpen,
                            model.analysisSetName,
                            false,
                            model.reloadPending,
                            model.statusText,
                            model.storedDatasetItems,
                            model.storedDatasets,
                            model.selectedStoredDatasetItemIdx,
                            model.datasetTabControlVM,
                            model.storedDatasetTreeViewVM,
                            model.dataset,
                            model.datasetView,
                            model.snapshotView,
                            model.xerCatalogVM,
                            model.xerCatalogEncodingIdx,
                            model.scheduleMergeVM,
                            model.scheduleMergeEncodingIdx,
                            model.encodingIdx,
                            model.defaultEncodingIdx),
                        Cmd.OfAsync.either<Microsoft.FSharp.Core.Unit, OpenProjectModel, Msg>(
                            FuncConvert.FromFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<OpenProjectModel>>(_ => clearOutdatedAnalysisSetCaches(model, info)),
                            null,
                            FuncConvert.FromFunc<OpenProjectModel, Msg>(res => Msg.NewOperationCompleted(res, false)),
                            FuncConvert.FromFunc<Exception, Msg>(e => Msg.NewLogInternalUpdateFailed(e.ToString()))));
                }

            case Msg.Tags.LoadDatasetCompleted:
                return loadDatasetCompleted(msg, model, null);

            case Msg.Tags.SetShouldAlignActivities:
                {
                    var shouldAlign = ((Msg.SetShouldAlignActivities)msg).shouldAlign;
                    return Tuple.Create(new OpenProjectModel(
                                            model.dbMetadata,
                                            model.useHoursForDateTimeDisplay,
                                            model.useCalendarDisplayTimeZone,
                                            model.pageTypeViewPairs,
                                            shouldAlign,
                                            model.storedDatasetCache,
                                            model.info,
                                            model.isOpen,
                                            model.analysisSetName,
                                            model.isBusy,
                                            model.reloadPending,
                                            model.statusText,
                                            model.storedDatasetItems,
                                            model.storedDatasets,
                                            model.selectedStoredDatasetItemIdx,
                                            model.datasetTabControlVM,
                                            model.storedDatasetTreeViewVM,
                                            model.dataset,
                                            model.datasetView,
                                            model.snapshotView,
                                            model.xerCatalogVM,
                                            model.xerCatalogEncodingIdx,
                                            model.scheduleMergeVM,
                                            model.scheduleMergeEncodingIdx,
                                            model.encodingIdx,
                                            model.defaultEncodingIdx),
                                        FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                }

            // Clears the loaded dataset and its dataset view but keeps the snapshot view.
            // ClearSelectedSnapshotView below does the reverse for the two views, and both drop
            // the dataset.
            case Msg.Tags.ClearSelectedView:
                return Tuple.Create(new OpenProjectModel(
                                        model.dbMetadata,
                                        model.useHoursForDateTimeDisplay,
                                        model.useCalendarDisplayTimeZone,
                                        model.pageTypeViewPairs,
                                        model.shouldAlignActivities,
                                        model.storedDatasetCache,
                                        model.info,
                                        model.isOpen,
                                        model.analysisSetName,
                                        model.isBusy,
                                        model.reloadPending,
                                        model.statusText,
                                        model.storedDatasetItems,
                                        model.storedDatasets,
                                        model.selectedStoredDatasetItemIdx,
                                        model.datasetTabControlVM,
                                        model.storedDatasetTreeViewVM,
                                        FSharpValueOption<Tuple<StoredDataset, string, ScheduleCaching.LoadedDataset>>.ValueNone,
                                        FSharpValueOption<Controls.SuperListBoxItem[]>.ValueNone,
                                        model.snapshotView,
                                        model.xerCatalogVM,
                                        model.xerCatalogEncodingIdx,
                                        model.scheduleMergeVM,
                                        model.scheduleMergeEncodingIdx,
                                        model.encodingIdx,
                                        model.defaultEncodingIdx),
                                    FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);

            case Msg.Tags.RefreshDatasetView:
                {
                    // Valid only with a loaded dataset. A sender must check that first, because
                    // the branch below throws.
                    if (model.dataset.IsSome)
                        return refreshDatasetView(model, model.dataset, null);

                    throw new Exception("impossible");
                }

            case Msg.Tags.ClearLoadDataset:
                return clearLoadDataset(msg, model, null);

            case Msg.Tags.ClearSelectedSnapshotView:
                return Tuple.Create(new OpenProjectModel(
                                        model.dbMetadata,
                                        model.useHoursForDateTimeDisplay,
                                        model.useCalendarDisplayTimeZone,
                                        model.pageTypeViewPairs,
                                        model.shouldAlignActivities,
                                        model.storedDatasetCache,
                                        model.info,
                                        model.isOpen,
                                        model.analysisSetName,
                                        model.isBusy,
                                        model.reloadPending,
                                        model.statusText,
                                        model.storedDatasetItems,
                                        model.storedDatasets,
                                        model.selectedStoredDatasetItemIdx,
                                        model.datasetTabControlVM,
                                        model.storedDatasetTreeViewVM,
                                        FSharpValueOption<Tuple<StoredDataset, string, ScheduleCaching.LoadedDataset>>.ValueNone,
                                        model.datasetView,
                                        FSharpValueOption<Controls.SuperListBoxItem[]>.ValueNone,
                                        model.xerCatalogVM,
                                        model.xerCatalogEncodingIdx,
                                        model.scheduleMergeVM,
                                        model.scheduleMergeEncodingIdx,
                                        model.encodingIdx,
                                        model.defaultEncodingIdx),
                                    FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);

            case Msg.Tags.SetReportToolbarConvertToUtc:
                {
                    // Every snapshot of the loaded dataset gets the current UTC time as its
                    // conversion time. DatasetLoaded is then sent again to the outer program with
                    // the same three parts.
                    if (model.dataset.IsSome)
                    {
                        var item = model.dataset.Item;
                        var ldset = item.Item3;
                        var ids = new HashSet<int>(ldset.snapshots.Select(x => x.Item1));
                        return Tuple.Create(setRdaConversionTimes(ids, FSharpValueOption<DateTime>.NewValueSome(DateTime.UtcNow), model),
                                            Cmd.OfFunc.result(Msg.NewExternal(ExternalMsg.NewDatasetLoaded(item.Item1, item.Item2, item.Item3))));
                    }

                    // Throws when no dataset is loaded.
                    throw new Exception("impossible");
                }

            case Msg.Tags.OpenXerCatalog:
                {
                    // A new catalog VM is built each time, starting from the stored catalog
                    // encoding.
                    var xerCatalogVM = new XerCatalog.ExportXerCatalogVM(model.xerCatalogEncodingIdx);
                    // The tool's own close request is routed back through update as
                    // CloseXerCatalog, so closing from inside the tool gets the same TryExit
                    // check. The handler keeps the dispatch given to this call.
                    xerCatalogVM.CloseRequested += _ => dispatch.Invoke(Msg.CloseXerCatalog);
                    return Tuple.Create(new OpenProjectModel(
                                            model.dbMetadata,
                                            model.useHoursForDateTimeDisplay,
                                            model.useCalendarDisplayTimeZone,
                                            model.pageTypeViewPairs,
                                            model.shouldAlignActivities,
                                            model.storedDatasetCache,
                                            model.info,
                                            model.isOpen,
                                            model.analysisSetName,
                                            model.isBusy,
                                            model.reloadPending,
                                            model.statusText,
                                            model.storedDatasetItems,
                                            model.storedDatasets,
                                            model.selectedStoredDatasetItemIdx,
                                            model.datasetTabControlVM,
                                            model.storedDatasetTreeViewVM,
                                            model.dataset,
                                            model.datasetView,
                                            model.snapshotView,
                                            FSharpValueOption<XerCatalog.ExportXerCatalogVM>.NewValueSome(xerCatalogVM),
                                            model.xerCatalogEncodingIdx,
                                            model.scheduleMergeVM,
                                            model.scheduleMergeEncodingIdx,
                                            model.encodingIdx,
                                            model.defaultEncodingIdx),
                                        FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                }

            case Msg.Tags.CloseXerCatalog:
                {
                    // With no catalog open, closing counts as done. If TryExit declines, the model
                    // is returned unchanged and the tool stays open.
                    var canClose = model.xerCatalogVM.IsSome ? model.xerCatalogVM.Item.TryExit() : true;
                    if (canClose)
                        return Tuple.Create(new OpenProjectModel(
                                                model.dbMetadata,
                                                model.useHoursForDateTimeDisplay,
                                                model.useCalendarDisplayTimeZone,
                                                model.pageTypeViewPairs,
                                                model.shouldAlignActivities,
                                                model.storedDatasetCache,
                                                model.info,
                                                model.isOpen,
                                                model.analysisSetName,
                                                model.isBusy,
                                                model.reloadPending,
                                                model.statusText,
                                                model.storedDatasetItems,
                                                model.storedDatasets,
                                                model.selectedStoredDatasetItemIdx,
                                                model.datasetTabControlVM,
                                                model.storedDatasetTreeViewVM,
                                                model.dataset,
                                                model.datasetView,
                                                model.snapshotView,
                                                FSharpValueOption<XerCatalog.ExportXerCatalogVM>.ValueNone,
                                                model.xerCatalogEncodingIdx,
                                                model.scheduleMergeVM,
                                                model.scheduleMergeEncodingIdx,
                                                model.encodingIdx,
                                                model.defaultEncodingIdx),
                                            FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);

                    return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                }

            case Msg.Tags.OpenScheduleMerge:
                {
                    // A new merge VM is built each time, starting from the stored merge encoding.
                    // Its close request comes back as CloseScheduleMerge.
                    var scheduleMergeVM = new ScheduleMergeVM(model.scheduleMergeEncodingIdx);
                    scheduleMergeVM.CloseRequested += _ => dispatch.Invoke(Msg.CloseScheduleMerge);
                    return Tuple.Create(new OpenProjectModel(
                                            model.dbMetadata,
                                            model.useHoursForDateTimeDisplay,
                                            model.useCalendarDisplayTimeZone,
                                            model.pageTypeViewPairs,
                                            model.shouldAlignActivities,
                                            model.storedDatasetCache,
                                            model.info,
                                            model.isOpen,
                                            model.analysisSetName,
                                            model.isBusy,
                                            model.reloadPending,
                                            model.statusText,
                                            model.storedDatasetItems,
                                            model.storedDatasets,
                                            model.selectedStoredDatasetItemIdx,
                                            model.datasetTabControlVM,
                                            model.storedDatasetTreeViewVM,
                                            model.dataset,
                                            model.datasetView,
                                            model.snapshotView,
                                            model.xerCatalogVM,
                                            model.xerCatalogEncodingIdx,
                                            FSharpValueOption<ScheduleMergeVM>.NewValueSome(scheduleMergeVM),
                                            model.scheduleMergeEncodingIdx,
                                            model.encodingIdx,
                                            model.defaultEncodingIdx),
                                        FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                }

            case Msg.Tags.CloseScheduleMerge:
                {
                    // With no merge tool open, closing counts as done. If TryExit declines, the
                    // tool stays open and the model is unchanged.
                    var canClose = model.scheduleMergeVM.IsSome ? model.scheduleMergeVM.Item.TryExit() : true;
                    if (canClose)
                        return Tuple.Create(new OpenProjectModel(
                                                model.dbMetadata,
                                                model.useHoursForDateTimeDisplay,
                                                model.useCalendarDisplayTimeZone,
                                                model.pageTypeViewPairs,
                                                model.shouldAlignActivities,
                                                model.storedDatasetCache,
                                                model.info,
                                                model.isOpen,
                                                model.analysisSetName,
                                                model.isBusy,
                                                model.reloadPending,
                                                model.statusText,
                                                model.storedDatasetItems,
                                                model.storedDatasets,
                                                model.selectedStoredDatasetItemIdx,
                                                model.datasetTabControlVM,
                                                model.storedDatasetTreeViewVM,
                                                model.dataset,
                                                model.datasetView,
                                                model.snapshotView,
                                                model.xerCatalogVM,
                                                model.xerCatalogEncodingIdx,
                                                FSharpValueOption<ScheduleMergeVM>.ValueNone,
                                                model.scheduleMergeEncodingIdx,
                                                model.encodingIdx,
                                                model.defaultEncodingIdx),
                                            FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);

                    return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                }

            case Msg.Tags.RefreshFiles:
                {
                    // With no active file paths there is nothing to refresh, and the model is
                    // returned unchanged.
                    var paths = getActiveFilePaths(model);
                    if (paths.Length > 0)
                        return refreshFiles(model, paths, null);

                    return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                }

            case Msg.Tags.OpenView:
                return openView(msg, model, null);

            case Msg.Tags.OperationCompleted:
                {
                    // The model carried by this message was built by the background operation from
                    // the model as it stood when that operation started, and it replaces the
                    // current model wholesale. A change made while the operation ran, such as a
                    // rename or a toggled snapshot, is not merged in and is lost from the model.
                    var completed = (Msg.OperationCompleted)msg;
                    var newModel = completed.Item1;
                    // Imports, folder and drop processing, and the encoding refresh pass true, so
                    // the set's file list is persisted. The cache cleanup after a failed load
                    // passes false.
                    if (completed.saveDatasetFiles)
                        saveDatasetIfNeeded(newModel);

                    // A result that still carries status text has its busy flag and status cleared
                    // together. A result with no status text is returned as it is, so its busy
                    // flag stays whatever the operation left in it.
                    if (newModel.statusText != null)
                        return Tuple.Create(new OpenProjectModel(
                                                newModel.dbMetadata,
                                                newModel.useHoursForDateTimeDisplay,
                                                newModel.useCalendarDisplayTimeZone,
                                                newModel.pageTypeViewPairs,
                                                newModel.shouldAlignActivities,
                                                newModel.storedDatasetCache,
                                                newModel.info,
                                                newModel.isOpen,
                                                newModel.analysisSetName,
                                                false,
                                                newModel.reloadPending,
                                                null,
                                                newModel.storedDatasetItems,
                                                newModel.storedDatasets,
                                                newModel.selectedStoredDatasetItemIdx,
                                                newModel.datasetTabControlVM,
                                                newModel.storedDatasetTreeViewVM,
                                                newModel.dataset,
                                                newModel.datasetView,
                                                newModel.snapshotView,
                                                newModel.xerCatalogVM,
                                                newModel.xerCatalogEncodingIdx,
                                                newModel.scheduleMergeVM,
                                                newModel.scheduleMergeEncodingIdx,
                                                newModel.encodingIdx,
                                                newModel.defaultEncodingIdx),
                                            FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);

                    return Tuple.Create(newModel, FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
                }

            case Msg.Tags.LogInternalUpdateFailed:
                return logInternalUpdateFailed(msg, model, null);

            case Msg.Tags.ToggleReportToolbarConversion:
                // This message must be handled by an outer update function; reaching this branch
                // throws.
                throw new Exception("should never handled by this update function");

            default:
                // Any message not listed above is ignored, and the model is returned unchanged.
                return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>.Empty);
        }
    }
}
