/*
 * Exposes an OpenProjectModel to window bindings as plain values, captions and Msg cases. Every
 * function takes a tuple whose second item is the model, and none of them reads the first item.
 * Getters only read model fields. Event handlers return a Msg describing the user's action rather
 * than changing the model themselves. The one exception is copyResults, which also writes to the
 * clipboard. Several getters gate controls on the model's error message being absent.
 */
using System;
using Microsoft.FSharp.Core;
using System.Windows.Data;
using System.Text.Json;
using System.Windows;
using System.Windows.Threading;
using Da.Shared;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp;
using Controls;
using Serilog;
using System.Windows.Controls;

namespace Da
{
    public static partial class DatasetManagement
    {
        /// <summary>
        /// Passes the validity check on to validatePaths. canOpen below runs the same check, so
        /// both bindings always agree.
        /// </summary>
        public static bool isValid<T>(Tuple<T, OpenProjectModel> args) =>
            validatePaths(args.Item2);

        public static FSharpOption<string> getErrorMessage<T>(Tuple<T, OpenProjectModel> args) =>
            args.Item2.errorMessage;

        public static int numberOfAnalysisPaths<T>(Tuple<T, OpenProjectModel> args) =>
            args.Item2.datasetCounts.numberOfAnalysisPaths;

        public static int numberOfDeconstructs<T>(Tuple<T, OpenProjectModel> args) =>
            args.Item2.datasetCounts.deconstructs.Count;

        public static int numberOfDeconstructedDatasets<T>(Tuple<T, OpenProjectModel> args) =>
            args.Item2.datasetCounts.numberOfDeconstructedDatasets;

        public static int numberOfStoredDatasets<T>(Tuple<T, OpenProjectModel> args) =>
            args.Item2.datasetCounts.numberOfStoredDatasets;

        /// <summary>
        /// Picks exactly one caption by checking conditions in a fixed priority order, so an
        /// earlier match hides every later one.
        /// </summary>
        public static OpenProjectCaption rdaCaptionText<T>(Tuple<T, OpenProjectModel> args)
        {
            var model = args.Item2;
            // With no error, zero deconstructed datasets, numberOfAnalysisPaths = 1 and
            // analysisPaths.Length = 3, the third test matches and the caption is ConvertProject.
            // With numberOfAnalysisPaths = 2 and no deconstructs or stored datasets, the chain
            // falls through to MergeLogicNetworks. If every count is zero and analysisPaths is
            // empty, the result is LoadNewProject.
            return model.errorMessage is not null
                ? OpenProjectCaption.Error
            : model.datasetCounts.numberOfDeconstructedDatasets > 0
                ? OpenProjectCaption.ReconstructLogicNetwork
            : model.datasetCounts.numberOfAnalysisPaths < 2 && model.analysisPaths.Length > 0
                ? OpenProjectCaption.ConvertProject
            : model.datasetCounts.deconstructs.Count > 0
                ? OpenProjectCaption.AnalyzeDeconstructedDatasets
            : model.datasetCounts.numberOfStoredDatasets > 0
                ? OpenProjectCaption.StoredLogic
            : model.datasetCounts.numberOfAnalysisPaths >= 2
                ? OpenProjectCaption.MergeLogicNetworks
            : OpenProjectCaption.LoadNewProject;
        }

        public static bool canOpen<T>(Tuple<T, OpenProjectModel> args) =>
            validatePaths(args.Item2);

        public static bool canEditAnalysisSetName<T>(Tuple<T, OpenProjectModel> args) =>
            args.Item2.errorMessage is null;

        public static bool canSelectStoredDataset<T>(Tuple<T, OpenProjectModel> args) =>
            args.Item2.errorMessage is null;

        public static SuperListBoxController storedDatasetsController<T>(Tuple<T, OpenProjectModel> args) =>
            args.Item2.storedDatasetsController;

        public static StoredDatasetsSearchProvider getStoredDatasetSearchProvider<T>(Tuple<T, OpenProjectModel> args) =>
            args.Item2.storedDatasetSearchProvider;

        /// <summary>
        /// Yields a removal message only when a stored dataset is selected and no error is set.
        /// Otherwise it yields ValueNone, which the binding can read as no command to run. The
        /// message carries the list index, not the dataset number.
        /// </summary>
        public static FSharpValueOption<Msg> removeSelectedStoredDataset<T>(Tuple<T, OpenProjectModel> args) =>
            args.Item2.selectedStoredDatasetIndex is { } index
            && args.Item2.errorMessage is null
                ? FSharpValueOption<Msg>.NewValueSome(Msg.NewRemoveStoredDataset(index.Value))
                : FSharpValueOption<Msg>.ValueNone;

        public static bool hasStoredDatasets<T>(Tuple<T, OpenProjectModel> args) =>
            args.Item2.storedDatasets.Length > 0;

        public static bool hasMultipleStoredDatasets<T>(Tuple<T, OpenProjectModel> args) =>
            args.Item2.storedDatasets.Length > 1;

        public static bool noStoredDatasetSelected<T>(Tuple<T, OpenProjectModel> args) =>
            args.Item2.selectedStoredDatasetIndex is null;

        /// <summary>
        /// Any key-up while creating asks to open a new dataset. In every other case it produces
        /// NoOp. The key itself is not inspected.
        /// </summary>
        public static Msg keyUpHandler<T>(bool isCreating, Tuple<T, OpenProjectModel> args) =>
            isCreating
            ? Msg.OpenNewDataset
            : Msg.NoOp;

        /// <summary>
        /// Turns the selected list index into that entry's datasetNumber. When nothing is selected
        /// it returns null, which is how F# represents None for an option.
        /// </summary>
        public static FSharpOption<int> selectedStoredDataset<T>(Tuple<T, OpenProjectModel> args) =>
            args.Item2.selectedStoredDatasetIndex is { } index
                ? FSharpOption<int>.Some(args.Item2.storedDatasets[index.Value].datasetNumber)
                : null;

        /// <summary>
        /// Works in the opposite direction to selectedStoredDataset: a dataset number opens that
        /// stored dataset, and None falls back to opening a new dataset.
        /// </summary>
        public static Msg selectedStoredDatasetChanged<T>(FSharpOption<int> id, Tuple<T, OpenProjectModel> args) =>
            id is { } datasetNumber
                ? Msg.NewOpenStoredDataset(datasetNumber.Value)
                : Msg.OpenNewDataset;

        public static string analysisSetName<T>(Tuple<T, OpenProjectModel> args) =>
            args.Item2.analysisSetName;

        public static Msg onUserChangeAnalysisSetName<T>(string name, Tuple<T, OpenProjectModel> args) =>
            Msg.NewUpdateAnalysisSetName(name);

        public static Msg requestQuickLoad<T>(Tuple<T, OpenProjectModel> m) =>
            Msg.RequestQuickLoad;

        /// <summary>
        /// True only while none of the four pending submissions (conversion, unstore, catalog
        /// export, merge) is present. It becomes false as soon as any one of them holds a value.
        /// </summary>
        public static bool isRdaReadOnCreate<T>(Tuple<T, OpenProjectModel> args) =>
            args.Item2.rdaConversionSubmit.IsNone
            && args.Item2.rdaUnstoreSubmit.IsNone
            && args.Item2.exportXerCatalogSubmit.IsNone
            && args.Item2.rdaMergeSubmit.IsNone;

        public static bool inRdaConversion<T>(Tuple<T, OpenProjectModel> args) =>
            args.Item2.rdaConversionSubmit.IsSome;

        public static FSharpValueOption<SuperListBoxItem[]> rdaConversionSubmit<T>(Tuple<T, OpenProjectModel> args) =>
            args.Item2.rdaConversionSubmit;

        public static Msg onClickRdaConvert<T>(Tuple<T, OpenProjectModel> args) =>
            Msg.SubmitRdaConversion;

        public static Msg cancelRdaConvert<T>(Tuple<T, OpenProjectModel> args) =>
            Msg.CancelRdaConversion;

        public static bool isAligningOnImport<T>(Tuple<T, OpenProjectModel> args) =>
            args.Item2.rdaUnstoreSubmit.IsSome;

        /// <summary>
        /// Despite its name, this returns the model's rdaUnstoreSubmit field. isAligningOnImport
        /// checks the same field.
        /// </summary>
        public static FSharpValueOption<SuperListBoxItem[]> rdaStoreSubmit<T>(Tuple<T, OpenProjectModel> args) =>
            args.Item2.rdaUnstoreSubmit;

        public static bool showAlignOverride<T>(Tuple<T, OpenProjectModel> args) =>
            args.Item2.hasUnalignedActivities;

        public static Msg onAlignActivitiesChecked<T>(bool align, Tuple<T, OpenProjectModel> args) =>
            Msg.NewSetShouldAlignActivities(align);

        public static Msg submitUnalignedActivities<T>(Tuple<T, OpenProjectModel> args) =>
            Msg.SubmitUnalignedActivities;

        public static Msg cancelUnalignedActivities<T>(Tuple<T, OpenProjectModel> args) =>
            Msg.CancelUnalignedActivities;

        public static bool canSelectEncoding<T>(Tuple<T, OpenProjectModel> args) =>
            args.Item2.errorMessage is null;

        public static FSharpValueOption<XerCatalog.ExportXerCatalogVM> getExportXerCatalogVM<T>(Tuple<T, OpenProjectModel> m) =>
            m.Item2.exportXerCatalogSubmit;

        public static bool canExportXerCatalog<T>(Tuple<T, OpenProjectModel> args) =>
            args.Item2.errorMessage is null;

        public static FSharpValueOption<ScheduleMergeVM> submitScheduleMerge<T>(Tuple<T, OpenProjectModel> args) =>
            args.Item2.rdaMergeSubmit;

        /// <summary>
        /// Only a string argument reaches the clipboard; any other object is silently ignored. NoOp
        /// is returned so that the copy leaves the model unchanged.
        /// </summary>
        public static Msg copyResults<T>(object text, Tuple<T, OpenProjectModel> args)
        {
            if (text is string t) Clipboard.SetText(t);
            return Msg.NoOp;
        }

        public static Msg obfuscateDataset<T>(Tuple<T, OpenProjectModel> args) =>
            Msg.ObfuscateDataset;

        /// <summary>
        /// Returns the same encodingsWithGrouping view whatever the model holds, so every window
        /// bound through this function shares its grouping and current position.
        /// </summary>
        public static ListCollectionView getEncodingsWithGrouping<T>(Tuple<T, OpenProjectModel> args) =>
            encodingsWithGrouping;
    }
}
