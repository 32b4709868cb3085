/*
 * Extends the Msg message union with members for cases tagged 18 through 39, plus text formatting.
 * Cases that carry data are built by New* methods that wrap their arguments in a case-specific
 * subclass, while cases without data return one shared static instance each. Every Is* property
 * compares the private _tag field with a fixed integer, so each test depends on that case's
 * constructor setting the matching tag. The two formatting members render the message through F#
 * structured printing.
 */
using System.Collections.Generic;
using Microsoft.FSharp.Core;
namespace Da;

public static partial class DatasetManagement {
  public partial class Msg {
    /// <summary>
    /// Tags run consecutively here, one per case, so each Is* test must keep the number its case is
    /// built with.
    /// </summary>
    public bool IsUpdateAnalysisSetEncodingIdx => _tag == 18;
    /// <summary>
    /// A case without data hands back the same cached object on every call, so two such messages of
    /// one case are also reference-equal.
    /// </summary>
    public static Msg MakeCurrentEncodingDefault => _unique_MakeCurrentEncodingDefault;
    public bool IsMakeCurrentEncodingDefault => _tag == 19;
    public static Msg LoadDataset => _unique_LoadDataset;
    public bool IsLoadDataset => _tag == 20;
    public static Msg NewLoadDatasetSucceeded(ScheduleCaching.LoadedDataset item) => new LoadDatasetSucceeded(item);
    public bool IsLoadDatasetSucceeded => _tag == 21;
    public static Msg NewLoadDatasetFailed(ScheduleCaching.LoadFailureInfo item) => new LoadDatasetFailed(item);
    public bool IsLoadDatasetFailed => _tag == 22;
    /// <summary>
    /// The dictionary maps an int to an int array and is passed straight through; this method
    /// itself makes no copy.
    /// </summary>
    public static Msg NewShowUnalignedActivitiesDialog(StoredDataset _storedDataset, string _datasetName, ScheduleCaching.LoadedDataset _dataset, Dictionary<int, int[]> _unalignedActivities) => new ShowUnalignedActivitiesDialog(_storedDataset, _datasetName, _dataset, _unalignedActivities);
    public bool IsShowUnalignedActivitiesDialog => _tag == 23;
    public static Msg NewSetShouldAlignActivities(bool _shouldAlign) => new SetShouldAlignActivities(_shouldAlign);
    public bool IsSetShouldAlignActivities => _tag == 24;
    public static Msg CancelUnalignedActivities => _unique_CancelUnalignedActivities;
    public bool IsCancelUnalignedActivities => _tag == 25;
    public static Msg SubmitUnalignedActivities => _unique_SubmitUnalignedActivities;
    public bool IsSubmitUnalignedActivities => _tag == 26;
    public static Msg NewShowRdaConversionDialog(StoredDataset _storedDataset, string _datasetName, ScheduleCaching.LoadedDataset item3) => new ShowRdaConversionDialog(_storedDataset, _datasetName, item3);
    public bool IsShowRdaConversionDialog => _tag == 27;
    public static Msg CancelRdaConversion => _unique_CancelRdaConversion;
    public bool IsCancelRdaConversion => _tag == 28;
    public static Msg SubmitRdaConversion => _unique_SubmitRdaConversion;
    public bool IsSubmitRdaConversion => _tag == 29;
    public static Msg ShowExportXerCatalogDialog => _unique_ShowExportXerCatalogDialog;
    public bool IsShowExportXerCatalogDialog => _tag == 30;
    public static Msg CloseExportXerCatalogDialog => _unique_CloseExportXerCatalogDialog;
    public bool IsCloseExportXerCatalogDialog => _tag == 31;
    public static Msg ShowScheduleMergeDialog => _unique_ShowScheduleMergeDialog;
    public bool IsShowScheduleMergeDialog => _tag == 32;
    public static Msg CloseScheduleMergeDialog => _unique_CloseScheduleMergeDialog;
    public bool IsCloseScheduleMergeDialog => _tag == 33;
    public static Msg ObfuscateDataset => _unique_ObfuscateDataset;
    public bool IsObfuscateDataset => _tag == 34;
    public static Msg NewObfuscateDatasetCompleted(string _outputDir, int _filesWithError) => new ObfuscateDatasetCompleted(_outputDir, _filesWithError);
    public bool IsObfuscateDatasetCompleted => _tag == 35;
    public static Msg NewOperationCompleted(OpenProjectModel item1, bool _saveDatasetFiles) => new OperationCompleted(item1, _saveDatasetFiles);
    public bool IsOperationCompleted => _tag == 36;
    /// <summary>
    /// The option lets one case cover both outcomes: Some when a model is present, None otherwise.
    /// </summary>
    public static Msg NewOperationCompletedOrCanceled(FSharpOption<OpenProjectModel> item) => new OperationCompletedOrCanceled(item);
    public bool IsOperationCompletedOrCanceled => _tag == 37;
    public static Msg NewExternal(DatasetManagement.ExternalMsg item) => new External(item);
    public bool IsExternal => _tag == 38;
    /// <summary>
    /// NoOp has the highest tag in this set, 39.
    /// </summary>
    public static Msg NoOp => _unique_NoOp;
    public bool IsNoOp => _tag == 39;
    /// <summary>
    /// Builds a printf function from a format string distinct from the one in ToString, then
    /// applies it to this instance for debugger display.
    /// </summary>
    internal object __DebugDisplay() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Msg, string>>(new PrintfFormat<FSharpFunc<Msg, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
    /// <summary>
    /// %+A prints the case name with its fields in F# structured form, so the text follows
    /// whichever case this instance is.
    /// </summary>
    public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Msg, string>>(new PrintfFormat<FSharpFunc<Msg, string>, Unit, string, string, Msg>("%+A")).Invoke(this);
  }
}
