/*
 * These are update handlers for an Elmish-style project-opening screen. Each takes the current
 * OpenProjectModel, and some take the incoming Msg, which they cast to the one case they expect.
 * Each returns a new model together with a list of commands. Handlers that change state rebuild
 * the immutable model through its full constructor and alter only a few arguments. The
 * dataset-loading path runs from showUnalignedActivities, which stores the dataset in
 * loadedDataset and fills the first list, to closeUnalignedActivities, which dispatches either
 * ShowRdaConversionDialog (handled by showRdaConversion) or an External DatasetLoaded. Other
 * handlers start an asynchronous add of browsed paths, persist the chosen encoding as the default,
 * and finish the dataset export job.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using static Elmish.Cmd;
namespace Da
{
    public static partial class DatasetManagement
    {
        /// <summary>
        /// Turns the result of a file browse into an asynchronous load, and shows a progress
        /// message while that load runs.
        /// </summary>
        internal static Tuple<OpenProjectModel, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> onBrowseForFilesCompleted(
              Msg msg
            , OpenProjectModel model
            , Unit unitVar)
        {
            // This is a direct cast, so any other Msg case throws InvalidCastException; only
            // BrowseForFilesCompleted may be routed here.
            Msg.BrowseForFilesCompleted browseResult = ((Msg.BrowseForFilesCompleted)msg);
            FSharpOption<string[]> selection = browseResult.item;
            // An F# option None is represented as null at runtime, so null means nothing was
            // selected.
            if (selection != null)
            {
                string[] selectedPaths = selection.Value;
                // Every path starts as Unknown; addFilesAndFolders receives them untyped.
                ValueTuple<string, PathType>[] paths = selectedPaths.Select((path) => new ValueTuple<string, PathType>(path, PathType.Unknown)).ToArray();
                // A successful load arrives as OperationCompleted, and any exception arrives as
                // an External ErrorOccurred.
                FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>> command = OfAsync.either<Unit, OpenProjectModel, Msg>(
                      FuncConvert.FromFunc<Unit, FSharpAsync<OpenProjectModel>>((_) => FSharpAsync.AwaitTask(addFilesAndFolders(paths, model)))
                    , null
                    , FuncConvert.FromFunc<OpenProjectModel, Msg>((loaded) => Msg.NewOperationCompleted(loaded, true))
                    , FuncConvert.FromFunc<Exception, Msg>((error) => Msg.NewExternal(ExternalMsg.NewErrorOccurred(error))));
                // For example, three selected paths give "Processing 3 file(s)/folder(s)...",
                // which fills the processingMessage slot; isBusy is passed through unchanged.
                string message = $"Processing {paths.Length} file(s)/folder(s)...";
                return new Tuple<OpenProjectModel, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(
                      new OpenProjectModel(model.database, model.rootNodes, model.inactiveNodes, model.nextNodeId, model.alignActivities, model.storageErrors, model.dataErrors, model.hasNameBeenEdited, model.analysisSetName, model.isBusy, model.isQuickLoadRequested, FSharpOption<string>.Some(message), model.nodeStats, model.storedDatasets, model.selectedStoredDatasetIdx, model.storedDatasetsListBoxController, model.storedDatasetsSearchProvider, model.loadedDataset, model.unalignedActivitiesItems, model.rdaConversionItems, model.exportXerCatalogVM, model.xerCatalogEncodingIdx, model.scheduleMergeVM, model.scheduleMergeEncodingIdx, model.encodingIdx, model.defaultEncodingIdx)
                    , command);
            }
            else
            {
                // When nothing was selected, the same model instance is returned with an empty
                // command list, so nothing changes on screen.
                return new Tuple<OpenProjectModel, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
            }
        }

        /// <summary>
        /// Saves the encoding index of whichever dialog is active as the user's default encoding,
        /// both in the database and in defaultEncodingIdx.
        /// </summary>
        internal static Tuple<OpenProjectModel, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> makeCurrentEncodingDefault(
              OpenProjectModel model
            , Unit unitVar)
        {
            int encodingIndex;
            FSharpValueOption<XerCatalog.ExportXerCatalogVM> exportCatalog = model.exportXerCatalogVM;
            FSharpValueOption<ScheduleMergeVM> scheduleMerge = model.scheduleMergeVM;
            // The source index depends on which dialog is open: the export catalog uses
            // xerCatalogEncodingIdx, the schedule merge uses scheduleMergeEncodingIdx, and if
            // neither is open the main encodingIdx is used.
            if (exportCatalog.IsNone)
            {
                // With no export catalog open, the merge dialog's index (scheduleMergeEncodingIdx) is used if it is
                // open, otherwise encodingIdx.
                encodingIndex = scheduleMerge.IsSome ? model.scheduleMergeEncodingIdx : model.encodingIdx;
            }
            else if (scheduleMerge.IsSome)
            {
                // Having the export catalog and the schedule merge open together is treated as an
                // invalid state, and the handler throws instead of picking one of them.
                throw new Exception("impossible");
            }
            else
            {
                encodingIndex = (model.xerCatalogEncodingIdx);
            }
            // encodingIndex must be a valid index into Types.encodings. The code page number is
            // stored as its decimal string.
            Database.tryWriteGlobalSetting(model.database, UserDefaultEncodingCodePageSetting, Types.encodings[encodingIndex].gwt.CodePage.ToString());
            // defaultEncodingIdx is set to the same index that was just written, so the model
            // agrees with the stored setting. No command follows.
            return new Tuple<OpenProjectModel, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(
                  new OpenProjectModel(model.database, model.rootNodes, model.inactiveNodes, model.nextNodeId, model.alignActivities, model.storageErrors, model.dataErrors, model.hasNameBeenEdited, model.analysisSetName, model.isBusy, model.isQuickLoadRequested, model.processingMessage, model.nodeStats, model.storedDatasets, model.selectedStoredDatasetIdx, model.storedDatasetsListBoxController, model.storedDatasetsSearchProvider, model.loadedDataset, model.unalignedActivitiesItems, model.rdaConversionItems, model.exportXerCatalogVM, model.xerCatalogEncodingIdx, model.scheduleMergeVM, model.scheduleMergeEncodingIdx, model.encodingIdx, encodingIndex)
                    , FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
        }

        /// <summary>
        /// Builds the flat list for the unaligned-activities dialog from the per-project indices
        /// carried by the message.
        /// </summary>
        internal static Tuple<OpenProjectModel, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> showUnalignedActivities(
              Msg msg
            , OpenProjectModel model
            , Unit unitVar)
        {
            Msg.ShowUnalignedActivitiesDialog dialogMsg = ((Msg.ShowUnalignedActivitiesDialog)msg);
            Dictionary<int, int[]> unalignedActivities = dialogMsg._unalignedActivities;
            StoredDataset storedDataset = dialogMsg._storedDataset;
            ScheduleCaching.LoadedDataset dataset = dialogMsg._dataset;
            string datasetName = dialogMsg._datasetName;
            // The list is flat. Each item's first argument is its position (list.Count before the
            // add), and its fourth argument marks the level: 0 for a project header, 1 for an
            // activity row and 2 for a "more" remainder.
            List<Controls.SuperListBoxItem> list = new List<Controls.SuperListBoxItem>();
            foreach (KeyValuePair<int, int[]> entry in unalignedActivities)
            {
                int unalignedCount = entry.Value.Length;
                // Projects whose index array is empty get no header and no rows.
                if (unalignedCount != 0)
                {
                    // entry.Key indexes projectInfos and schedules in parallel, and the values index that
                    // schedule's activities.
                    Types.ProjectInfoSDA proj = dataset.projectInfos.rawArrayUnsafe[entry.Key];
                    // The header tuple holds the unaligned count, then the project id, then the
                    // project name.
                    list.Add(new Controls.SuperListBoxItem(list.Count, new Tuple<int, string, string>(unalignedCount, proj.ProjectId, proj.ProjectName), (int?)null, 0, false, false, false, false, false));
                    Drarotro.Schedule schedule = dataset.schedules.rawArrayUnsafe[entry.Key];
                    int index = 0;
                    int num = 0;
                    StringBuilder additionalInfoSb = new StringBuilder();
                    // At most the first 10 indices are shown, in array order. With 14 unaligned
                    // activities, 10 rows are added and then a remainder item with 4.
                    while (index < entry.Value.Length && num < 10)
                    {
                        int activityIndex = entry.Value[index];
                        Drarotro.Activity activity = schedule.Activities.rawArrayUnsafe[activityIndex];
                        // The builder is shared across activities, so it is cleared here; without
                        // this each row's details would include the text of earlier rows.
                        _ = additionalInfoSb.Clear();
                        FSharpValueOption<DateTime> actualDate = activity.ActualStart;
                        if (actualDate.IsSome)
                        {
                            // The actual start is listed only when its minute component is
                            // non-zero; a date falling on a whole hour adds nothing.
                            if (actualDate.Item.Minute != 0)
                            {
                                _ = additionalInfoSb.Append("act. start = ").Append(actualDate.Item.ToString());
                            }
                        }
                        actualDate = activity.ActualFinish;
                        if (actualDate.IsSome)
                        {
                            if (actualDate.Item.Minute != 0)
                            {
                                // A ", " separator is added only when earlier details are already
                                // in the builder.
                                if (additionalInfoSb.Length > 0)
                                {
                                    _ = additionalInfoSb.Append(", ");
                                }

                                _ = additionalInfoSb.Append("act. finish = ").Append(actualDate.Item.ToString());
                            }
                        }

                        // Only a remaining duration that is not a whole multiple of 60 is shown;
                        // it is divided by 60 and formatted with two decimals, so 90 becomes "1.50
                        // hrs" and 120 is left out.
                        if (activity.RemainingDuration % 60.0 != 0.0)
                        {
                            if (additionalInfoSb.Length > 0)
                            {
                                _ = additionalInfoSb.Append(", ");
                            }

                            _ = additionalInfoSb.Append("rem. dur. = ").Append((activity.RemainingDuration / 60.0).ToString("N2")).Append(" hrs");
                        }

                        // When no detail applies, the third tuple element is an empty string.
                        list.Add(new Controls.SuperListBoxItem(list.Count, new Tuple<string, string, string>(activity.Code, activity.Name, additionalInfoSb.ToString()), (int?)null, 1, false, false, false, false, false));
                        num++;
                        index++;
                    }

                    // num never exceeds unalignedCount, so the remainder item appears only when
                    // rows were cut off at 10.
                    if (num < unalignedCount)
                    {
                        list.Add(new Controls.SuperListBoxItem(list.Count, unalignedCount - num, (int?)null, 2, false, false, false, false, false));
                    }
                }
            }

            // Keeps the dataset in loadedDataset so the next step can continue it, puts the list in unalignedActivitiesItems, and
            // clears isBusy and the status text.
            return new Tuple<OpenProjectModel, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(
                  new OpenProjectModel(model.database, model.rootNodes, model.inactiveNodes, model.nextNodeId, model.alignActivities, model.storageErrors, model.dataErrors, model.hasNameBeenEdited, model.analysisSetName, false, model.isQuickLoadRequested, null, model.nodeStats, model.storedDatasets, model.selectedStoredDatasetIdx, model.storedDatasetsListBoxController, model.storedDatasetsSearchProvider, FSharpValueOption<Tuple<StoredDataset, string, ScheduleCaching.LoadedDataset>>.NewValueSome(new Tuple<StoredDataset, string, ScheduleCaching.LoadedDataset>(storedDataset, datasetName, dataset)), FSharpValueOption<Controls.SuperListBoxItem[]>.NewValueSome(list.ToArray()), model.rdaConversionItems, model.exportXerCatalogVM, model.xerCatalogEncodingIdx, model.scheduleMergeVM, model.scheduleMergeEncodingIdx, model.encodingIdx, model.defaultEncodingIdx)
                , FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
        }

        /// <summary>
        /// Expects matchValue to be ValueSome; Item on ValueNone throws. Closes the
        /// unaligned-activity list. If any project still needs resource-dependent conversion (schedulesWithUnconvertedRdas
        /// non-empty), that dialog comes next. Otherwise the dataset is reported as loaded.
        /// </summary>
        internal static Tuple<OpenProjectModel, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> closeUnalignedActivities(
              OpenProjectModel model
            , FSharpValueOption<Tuple<StoredDataset, string, ScheduleCaching.LoadedDataset>> matchValue
            , Unit unitVar)
        {
            // The tuple supplies the stored dataset, its name and the loaded data, which are
            // passed unchanged into whichever message comes next.
            Tuple<StoredDataset, string, ScheduleCaching.LoadedDataset> dataset = matchValue.Item;
            ScheduleCaching.LoadedDataset loadedDataset = dataset.Item3;
            // Only unalignedActivitiesItems is reset to ValueNone. loadedDataset, isBusy and the
            // status text are carried over, and the follow-up message is dispatched at once
            // through OfFunc.result.
            return new Tuple<OpenProjectModel, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(
                  new OpenProjectModel(model.database, model.rootNodes, model.inactiveNodes, model.nextNodeId, model.alignActivities, model.storageErrors, model.dataErrors, model.hasNameBeenEdited, model.analysisSetName, model.isBusy, model.isQuickLoadRequested, model.processingMessage, model.nodeStats, model.storedDatasets, model.selectedStoredDatasetIdx, model.storedDatasetsListBoxController, model.storedDatasetsSearchProvider, model.loadedDataset, FSharpValueOption<Controls.SuperListBoxItem[]>.ValueNone, model.rdaConversionItems, model.exportXerCatalogVM, model.xerCatalogEncodingIdx, model.scheduleMergeVM, model.scheduleMergeEncodingIdx, model.encodingIdx, model.defaultEncodingIdx)
                , OfFunc.result<Msg>(loadedDataset.schedulesWithUnconvertedRdas.Length > 0
                ? Msg.NewShowRdaConversionDialog(dataset.Item1, dataset.Item2, dataset.Item3)
                : Msg.NewExternal(ExternalMsg.NewDatasetLoaded(dataset.Item1, dataset.Item2, dataset.Item3))));
        }

        /// <summary>
        /// Builds the resource-dependent conversion list for each schedulesWithUnconvertedRdas entry. The header holds the
        /// count still to add. Rows are the first 10 ResourceDependent activities found by scanning
        /// from the start of the schedule. The list goes in rdaConversionItems, and loadedDataset keeps the dataset.
        /// </summary>
        internal static Tuple<OpenProjectModel, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> showRdaConversion(
              Msg msg
            , OpenProjectModel model
            , Unit unitVar)
        {
            Msg.ShowRdaConversionDialog dialogMsg = ((Msg.ShowRdaConversionDialog)msg);
            StoredDataset storedDataset = dialogMsg._storedDataset;
            // The loaded data is read from item3, while the other two values come from the
            // underscore-named fields.
            ScheduleCaching.LoadedDataset dataset = dialogMsg.item3;
            string datasetName = dialogMsg._datasetName;
            List<Controls.SuperListBoxItem> list = new List<Controls.SuperListBoxItem>();
            // Each tuple pairs a project index, used for both projectInfos and schedules, with the
            // number of activities on that project still to add.
            foreach (ValueTuple<int, int> rdaToAdd in dataset.schedulesWithUnconvertedRdas)
            {
                int projectIndex = rdaToAdd.Item1;
                int additionalRdaCount = rdaToAdd.Item2;
                Types.ProjectInfoSDA project = dataset.projectInfos.rawArrayUnsafe[projectIndex];
                list.Add(new Controls.SuperListBoxItem(list.Count, new Tuple<int, string, string>(additionalRdaCount, project.ProjectId, project.ProjectName), (int?)null, 0, false, false, false, false, false));
                Drarotro.Schedule schedule = dataset.schedules.rawArrayUnsafe[projectIndex];
                int index = 0;
                int num = 0;
                // Activities are scanned in array order until 10 ResourceDependent ones are found
                // or the array ends. Activities of other types are skipped and do not count toward
                // the 10.
                while (index < schedule.Activities.rawArrayUnsafe.Length && num < 10)
                {
                    Drarotro.Activity activity = schedule.Activities.rawArrayUnsafe[index];
                    if (activity.ActivityType == Drarotro.ActivityType.ResourceDependent)
                    {
                        // Activity rows here carry only the code and the name; unlike the
                        // unaligned list, there is no third detail string.
                        list.Add(new Controls.SuperListBoxItem(list.Count, new Tuple<string, string>(activity.Code, activity.Name), (int?)null, 1, false, false, false, false, false));
                        num++;
                    }

                    index++;
                }

                // The remainder is additionalRdaCount minus the rows shown. For example, a count
                // of 25 gives 10 rows and then 15. A schedule that yields fewer matching
                // activities than its count also produces a remainder.
                if (num < additionalRdaCount)
                {
                    list.Add(new Controls.SuperListBoxItem(list.Count, additionalRdaCount - num, (int?)null, 2, false, false, false, false, false));
                }
            }
            // This clears isBusy and the processing text, and stores the dataset in loadedDataset.
            // unalignedActivitiesItems is passed through as it stands. No command is issued; the
            // dialog drives the next step.
            return new Tuple<OpenProjectModel, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(
                  new OpenProjectModel(model.database, model.rootNodes, model.inactiveNodes, model.nextNodeId, model.alignActivities, model.storageErrors, model.dataErrors, model.hasNameBeenEdited, model.analysisSetName, false, model.isQuickLoadRequested, null, model.nodeStats, model.storedDatasets, model.selectedStoredDatasetIdx, model.storedDatasetsListBoxController, model.storedDatasetsSearchProvider, FSharpValueOption<Tuple<StoredDataset, string, ScheduleCaching.LoadedDataset>>.NewValueSome(new Tuple<StoredDataset, string, ScheduleCaching.LoadedDataset>(storedDataset, datasetName, dataset)), model.unalignedActivitiesItems, FSharpValueOption<Controls.SuperListBoxItem[]>.NewValueSome(list.ToArray()), model.exportXerCatalogVM, model.xerCatalogEncodingIdx, model.scheduleMergeVM, model.scheduleMergeEncodingIdx, model.encodingIdx, model.defaultEncodingIdx)
                , FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
        }

        /// <summary>
        /// Reports how many files failed, pointing to the log in the output folder, then opens the
        /// folder and clears the busy flag (isBusy) and the status.
        /// </summary>
        internal static Tuple<OpenProjectModel, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> onObfuscateDatasetCompleted(
              Msg msg
            , OpenProjectModel model
            , Unit unitVar)
        {
            Msg.ObfuscateDatasetCompleted completedMsg = ((Msg.ObfuscateDatasetCompleted)msg);
            string outputDir = completedMsg._outputDir;
            int filesWithError = completedMsg._filesWithError;
            // No message is shown when every file succeeded.
            if (filesWithError > 0)
            {
                showMessage($"{filesWithError} of the files could not be obfuscated; see obfuscation-log.txt in the output folder for details");
            }

            try
            {
                // The folder path is wrapped in quotes so that paths containing spaces reach
                // explorer as a single argument. The using block disposes the Process handle at
                // once without waiting for explorer.
                using (Process process = Process.Start(new ProcessStartInfo("explorer.exe", "\"" + outputDir + "\"") { UseShellExecute = true })) { }
            }
            catch (Exception)
            {
            }

            // Because any failure to launch explorer is caught and ignored above, this reset of
            // isBusy and the status text is always reached.
            return new Tuple<OpenProjectModel, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(
                  new OpenProjectModel(model.database, model.rootNodes, model.inactiveNodes, model.nextNodeId, model.alignActivities, model.storageErrors, model.dataErrors, model.hasNameBeenEdited, model.analysisSetName, false, model.isQuickLoadRequested, null, model.nodeStats, model.storedDatasets, model.selectedStoredDatasetIdx, model.storedDatasetsListBoxController, model.storedDatasetsSearchProvider, model.loadedDataset, model.unalignedActivitiesItems, model.rdaConversionItems, model.exportXerCatalogVM, model.xerCatalogEncodingIdx, model.scheduleMergeVM, model.scheduleMergeEncodingIdx, model.encodingIdx, model.defaultEncodingIdx)
                , FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
        }
    }
}
