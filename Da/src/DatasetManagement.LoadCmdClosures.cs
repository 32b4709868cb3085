/*
 * Holds the small function objects that the dataset-management update logic uses to load a
 * dataset, store it, turn each outcome into a Msg, and read values for the rows of snapshot and
 * node grids. Loading starts in StartLoadDataset, which hands a LoadDatasetWork to Task.Run so
 * that loadDataset runs on a thread-pool thread with no cancellation token. A LoadedDataset
 * becomes LoadDatasetSucceeded, a LoadFailureInfo becomes LoadDatasetFailed, and an exception
 * becomes an external ErrorOccurred message. After a load, StoreLoadedDataset builds the store
 * step and DatasetStoredMsg picks the next dialog or the DatasetLoaded message, while
 * MergeLoadErrors folds a failure's problems into the model. Closures without captured values
 * share one static Instance; the others keep their captures in public fields set by the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Da.Shared;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using static Da.Types;
using UtilFs.Collections;
using static Da.ScheduleCaching;
using ApplicationContext = Da.Types.ApplicationContext;

namespace Da{
public static partial class DatasetManagement
{
  internal sealed partial class StartLoadDataset : FSharpFunc<Unit, Task<FSharpResult<LoadedDataset, LoadFailureInfo>>>
  {
    /// <summary>
    /// The unit argument is ignored. Each call starts a new task with a fresh LoadDatasetWork,
    /// built from this closure's appCtx and snapshotsToLoad, so the load never runs on the caller's
    /// thread.
    /// </summary>
    public override Task<FSharpResult<LoadedDataset, LoadFailureInfo>> Invoke(Unit unitVar0)
    {
      // Passing the method group makes Task.Run take its Func<TResult> overload, so the task's
      // result is the FSharpResult that loadDataset returns, unwrapped.
      return Task.Run(new LoadDatasetWork(appCtx, snapshotsToLoad).Invoke);
    }
  }

  /// <summary>
  /// Carries the context and snapshot array for one load, so that Task.Run can call a parameterless
  /// Invoke.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [CompilerGenerated]
  [CompilationMapping(SourceConstructFlags.Closure)]
  internal sealed class LoadDatasetWork
  {
    public ApplicationContext appCtx;
    public SnapshotToLoad[] snapshotsToLoad;
    public LoadDatasetWork(ApplicationContext appCtx, SnapshotToLoad[] snapshotsToLoad)
    {
      this.appCtx = appCtx;
      this.snapshotsToLoad = snapshotsToLoad;
    }
    internal FSharpResult<LoadedDataset, LoadFailureInfo> Invoke()
    {
      // CancellationToken.None means nothing on this path can stop a load once it has begun. An
      // exception thrown here faults the task instead of producing a result.
      return DelayCalculation.loadDataset(appCtx, CancellationToken.None, snapshotsToLoad);
    }
  }

  /// <summary>
  /// Turns a loaded dataset into LoadDatasetSucceeded. It holds no state, so the single shared
  /// Instance serves every load.
  /// </summary>
  [Serializable]
  internal sealed class LoadSucceededMsg : FSharpFunc<LoadedDataset, Msg>
  {
    [DebuggerNonUserCode]
    internal LoadSucceededMsg()
    {
    }
    public override Msg Invoke(LoadedDataset Item)
    {
      return Msg.NewLoadDatasetSucceeded(Item);
    }
    internal static readonly LoadSucceededMsg Instance = new LoadSucceededMsg();
  }

  /// <summary>
  /// Turns the failure details into LoadDatasetFailed, the counterpart of LoadSucceededMsg.
  /// </summary>
  [Serializable]
  internal sealed class LoadFailedMsg : FSharpFunc<LoadFailureInfo, Msg>
  {
    [DebuggerNonUserCode]
    internal LoadFailedMsg()
    {
    }
    public override Msg Invoke(LoadFailureInfo Item)
    {
      return Msg.NewLoadDatasetFailed(Item);
    }
    internal static readonly LoadFailedMsg Instance = new LoadFailedMsg();
  }

  /// <summary>
  /// An exception is reported as an external ErrorOccurred message, not as LoadDatasetFailed.
  /// LoadDatasetFailed therefore only ever carries a LoadFailureInfo value.
  /// </summary>
  [Serializable]
  internal sealed class LoadErrorMsg : FSharpFunc<Exception, Msg>
  {
    [DebuggerNonUserCode]
    internal LoadErrorMsg()
    {
    }
    public override Msg Invoke(Exception exn)
    {
      return Msg.NewExternal(ExternalMsg.NewErrorOccurred(exn));
    }
    internal static readonly LoadErrorMsg Instance = new LoadErrorMsg();
  }

  /// <summary>
  /// Key selector that gives a snapshot's nodeId, used where snapshots are looked up or grouped by
  /// id.
  /// </summary>
  [Serializable]
  internal sealed class SnapshotIdOf : FSharpFunc<OpenedSnapshot, int>
  {
    [DebuggerNonUserCode]
    internal SnapshotIdOf()
    {
    }
    public override int Invoke(OpenedSnapshot snapshot)
    {
      return snapshot.nodeId;
    }
    internal static readonly SnapshotIdOf Instance = new SnapshotIdOf();
  }

  /// <summary>
  /// Chooses the message that follows storing a dataset. The unaligned-activities check wins over
  /// the conversion check. For example, with the map {3: [], 5: [12]}, entry 5 is non-empty, so the
  /// unaligned dialog is shown even if schedules with unconverted RDAs also exist.
  /// </summary>
  [Serializable]
  internal sealed class DatasetStoredMsg : FSharpFunc<Tuple<StoredDataset, string, LoadedDataset, Dictionary<int, int[]>>, Msg>
  {
    [DebuggerNonUserCode]
    internal DatasetStoredMsg()
    {
    }
    public override Msg Invoke(Tuple<StoredDataset, string, LoadedDataset, Dictionary<int, int[]>> tupledArg)
    {
      // The tuple is read in the order that StoreLoadedDataset's async produces it: stored
      // dataset, name, loaded dataset, then the map of unaligned activities.
      StoredDataset storedDataset = tupledArg.Item1;
      string name = tupledArg.Item2;
      LoadedDataset loadedDataset = tupledArg.Item3;
      Dictionary<int, int[]> unalignedActivities = tupledArg.Item4;
      // Exists stops at the first entry with a non-empty array. An empty dictionary gives false
      // and falls through to the conversion check.
      if (SeqModule.Exists(HasUnalignedActivities.Instance, unalignedActivities))
      {
        return Msg.NewShowUnalignedActivitiesDialog(storedDataset, name, loadedDataset, unalignedActivities);
      }
      // This is reached only when no snapshot has unaligned activities. A schedule with unconverted
      // resource-dependent activities routes through the conversion dialog, so DatasetLoaded is
      // sent directly only when there is none.
      if (loadedDataset.schedulesWithUnconvertedRdas.Length > 0)
      {
        return Msg.NewShowRdaConversionDialog(storedDataset, name, loadedDataset);
      }
      return Msg.NewExternal(ExternalMsg.NewDatasetLoaded(storedDataset, name, loadedDataset));
    }
    internal static readonly DatasetStoredMsg Instance = new DatasetStoredMsg();
  }

  /// <summary>
  /// Predicate over one map entry that ignores the int key and is true only when the array holds at
  /// least one element.
  /// </summary>
  [Serializable]
  internal sealed class HasUnalignedActivities : FSharpFunc<KeyValuePair<int, int[]>, bool>
  {
    [DebuggerNonUserCode]
    internal HasUnalignedActivities()
    {
    }
    public override bool Invoke(KeyValuePair<int, int[]> kvp)
    {
      return kvp.Value.Length > 0;
    }
    internal static readonly HasUnalignedActivities Instance = new HasUnalignedActivities();
  }

  /// <summary>
  /// Captures the context, the model and the loaded dataset. Invoke only builds an FSharpAsync, and
  /// nothing is stored until that async is started.
  /// </summary>
  [Serializable]
  internal sealed class StoreLoadedDataset : FSharpFunc<Unit, FSharpAsync<Tuple<StoredDataset, string, LoadedDataset, Dictionary<int, int[]>>>>
  {
    public ApplicationContext appCtx;
    public OpenProjectModel model;
    public LoadedDataset loadedDataset;
    [DebuggerNonUserCode]
    internal StoreLoadedDataset(ApplicationContext appCtx, OpenProjectModel model, LoadedDataset loadedDataset)
    {
      this.appCtx = appCtx;
      this.model = model;
      this.loadedDataset = loadedDataset;
    }
    public override FSharpAsync<Tuple<StoredDataset, string, LoadedDataset, Dictionary<int, int[]>>> Invoke(Unit x)
    {
      // The result of storeLoadedDataset is passed straight into updateOpenedDatasetAfterLoad. The
      // combined async yields the four-part tuple that DatasetStoredMsg reads.
      return updateOpenedDatasetAfterLoad(storeLoadedDataset(appCtx, model, loadedDataset, x));
    }
  }

  /// <summary>
  /// Maps an exception raised while storing to the same external ErrorOccurred message that load
  /// exceptions produce.
  /// </summary>
  [Serializable]
  internal sealed class StoreErrorMsg : FSharpFunc<Exception, Msg>
  {
    [DebuggerNonUserCode]
    internal StoreErrorMsg()
    {
    }
    public override Msg Invoke(Exception exn)
    {
      return Msg.NewExternal(ExternalMsg.NewErrorOccurred(exn));
    }
    internal static readonly StoreErrorMsg Instance = new StoreErrorMsg();
  }

  /// <summary>
  /// Captures the model and the failure details so that the merge of load errors can run later as
  /// an async step.
  /// </summary>
  [Serializable]
  internal sealed class MergeLoadErrors : FSharpFunc<Unit, FSharpAsync<OpenProjectModel>>
  {
    public OpenProjectModel model;
    public LoadFailureInfo loadFailureInfo;
    [DebuggerNonUserCode]
    internal MergeLoadErrors(OpenProjectModel model, LoadFailureInfo loadFailureInfo)
    {
      this.model = model;
      this.loadFailureInfo = loadFailureInfo;
    }
    public override FSharpAsync<OpenProjectModel> Invoke(Unit x)
    {
      // problemsByProject is used twice. mergeDataErrors runs first, at the moment Invoke is
      // called, and produces a merged model. updateOpenDatasetErrorsAsync then receives both the
      // problems and that merged model.
      return updateOpenDatasetErrorsAsync(loadFailureInfo.problemsByProject, mergeDataErrors(loadFailureInfo.problemsByProject, model));
    }
  }

  /// <summary>
  /// Maps an exception raised during the error merge to the external ErrorOccurred message.
  /// </summary>
  [Serializable]
  internal sealed class MergeErrorMsg : FSharpFunc<Exception, Msg>
  {
    [DebuggerNonUserCode]
    internal MergeErrorMsg()
    {
    }
    public override Msg Invoke(Exception exn)
    {
      return Msg.NewExternal(ExternalMsg.NewErrorOccurred(exn));
    }
    internal static readonly MergeErrorMsg Instance = new MergeErrorMsg();
  }

  /// <summary>
  /// Wraps the finished model in OperationCompleted, always with true as the flag.
  /// </summary>
  [Serializable]
  internal sealed class OperationCompletedMsg : FSharpFunc<OpenProjectModel, Msg>
  {
    [DebuggerNonUserCode]
    internal OperationCompletedMsg()
    {
    }
    public override Msg Invoke(OpenProjectModel m)
    {
      return Msg.NewOperationCompleted(m, true);
    }
    internal static readonly OperationCompletedMsg Instance = new OperationCompletedMsg();
  }

  /// <summary>
  /// Maps a pair to the node id of the snapshot to load at the pair's first item; the second item
  /// is not read. For example, (2, 7) gives snapshotsToLoad[2].snapshotNodeId.
  /// </summary>
  [Serializable]
  internal sealed class DataDateNodeIdOf : FSharpFunc<ValueTuple<int, int>, int>
  {
    public LoadedDataset loadedDataset;
    [DebuggerNonUserCode]
    internal DataDateNodeIdOf(LoadedDataset loadedDataset)
    {
      this.loadedDataset = loadedDataset;
    }
    public override int Invoke(ValueTuple<int, int> _arg4)
    {
      int snapshotIndex = _arg4.Item1;
      TypedIndexArray<SnapshotToLoad> snapshotsToLoad = loadedDataset.snapshotsToLoad;
      // The index goes straight into the raw array of the loaded dataset's snapshotsToLoad, so it
      // must be a valid position in that array.
      return snapshotsToLoad.rawArrayUnsafe[snapshotIndex].snapshotNodeId;
    }
  }

  /// <summary>
  /// Close handler for the export catalog dialog. True dispatches CancelDialog, and false
  /// dispatches CloseExportXerCatalogDialog.
  /// </summary>
  [Serializable]
  [CompilerGenerated]
  [CompilationMapping(SourceConstructFlags.Closure)]
  internal sealed class CloseExportXerCatalogHandler
  {
    public FSharpFunc<Msg, Unit> dispatch;
    public CloseExportXerCatalogHandler(FSharpFunc<Msg, Unit> dispatch)
    {
      this.dispatch = dispatch;
    }
    internal void Invoke(bool closeEntireDialog)
    {
      if (closeEntireDialog)
      {
        dispatch.Invoke(Msg.CancelDialog);
      }
      else
      {
        dispatch.Invoke(Msg.CloseExportXerCatalogDialog);
      }
    }
  }

  /// <summary>
  /// Close handler for the schedule merge dialog, with the same true and false split as the export
  /// handler but ending in CloseScheduleMergeDialog.
  /// </summary>
  [Serializable]
  [CompilerGenerated]
  [CompilationMapping(SourceConstructFlags.Closure)]
  internal sealed class CloseScheduleMergeHandler
  {
    public FSharpFunc<Msg, Unit> dispatch;
    public CloseScheduleMergeHandler(FSharpFunc<Msg, Unit> dispatch)
    {
      this.dispatch = dispatch;
    }
    internal void Invoke(bool closeEntireDialog)
    {
      if (closeEntireDialog)
      {
        dispatch.Invoke(Msg.CancelDialog);
      }
      else
      {
        dispatch.Invoke(Msg.CloseScheduleMergeDialog);
      }
    }
  }

  /// <summary>
  /// Each snapshot row accessor receives ((state, model), snapshot). None of them reads the generic
  /// state, so they fit a grid with any state type. Each closed TState gets its own static
  /// Instance.
  /// </summary>
  [Serializable]
  internal sealed class SnapshotRowId<TState> : FSharpFunc<Tuple<Tuple<TState, OpenProjectModel>, OpenedSnapshot>, int>
  {
    [DebuggerNonUserCode]
    internal SnapshotRowId()
    {
    }
    public override int Invoke(Tuple<Tuple<TState, OpenProjectModel>, OpenedSnapshot> tupledArg)
    {
      OpenedSnapshot snapshot = tupledArg.Item2;
      return snapshot.nodeId;
    }
    internal static readonly SnapshotRowId<TState> Instance = new SnapshotRowId<TState>();
  }

  /// <summary>
  /// True when the snapshot's id is in the model's nodeStats.removableNodes set.
  /// </summary>
  [Serializable]
  internal sealed class SnapshotRowIsIncluded<TState> : FSharpFunc<Tuple<Tuple<TState, OpenProjectModel>, OpenedSnapshot>, bool>
  {
    [DebuggerNonUserCode]
    internal SnapshotRowIsIncluded()
    {
    }
    public override bool Invoke(Tuple<Tuple<TState, OpenProjectModel>, OpenedSnapshot> tupledArg)
    {
      Tuple<TState, OpenProjectModel> context = tupledArg.Item1;
      OpenedSnapshot snapshot = tupledArg.Item2;
      OpenProjectModel model = context.Item2;
      // A snapshot can be removed when its own storage error says it is gone.
      return model.nodeStats.removableNodes.Contains(snapshot.nodeId);
    }
    internal static readonly SnapshotRowIsIncluded<TState> Instance = new SnapshotRowIsIncluded<TState>();
  }

  [Serializable]
  internal sealed class SnapshotRowIsInactive<TState> : FSharpFunc<Tuple<Tuple<TState, OpenProjectModel>, OpenedSnapshot>, bool>
  {
    [DebuggerNonUserCode]
    internal SnapshotRowIsInactive()
    {
    }
    public override bool Invoke(Tuple<Tuple<TState, OpenProjectModel>, OpenedSnapshot> tupledArg)
    {
      Tuple<TState, OpenProjectModel> context = tupledArg.Item1;
      OpenedSnapshot snapshot = tupledArg.Item2;
      OpenProjectModel model = context.Item2;
      // The set is inverted here: a snapshot is included when its id is absent from the
      // excluded nodes.
      return !model.inactiveNodes.Contains(snapshot.nodeId);
    }
    internal static readonly SnapshotRowIsInactive<TState> Instance = new SnapshotRowIsInactive<TState>();
  }

  /// <summary>
  /// Two-argument closure built on OptimizedClosures. The new boolean comes first and the row
  /// second, and the result is SetSnapshotIsActive for that row's nodeId.
  /// </summary>
  [Serializable]
  internal sealed class SetSnapshotRowActive<TState> : OptimizedClosures.FSharpFunc<bool, Tuple<Tuple<TState, OpenProjectModel>, OpenedSnapshot>, Msg>
  {
    [DebuggerNonUserCode]
    internal SetSnapshotRowActive()
    {
    }
    public override Msg Invoke(bool isIncluded, Tuple<Tuple<TState, OpenProjectModel>, OpenedSnapshot> tupledArg)
    {
      OpenedSnapshot snapshot = tupledArg.Item2;
      return Msg.NewSetSnapshotIsActive(snapshot.nodeId, isIncluded);
    }
    internal static readonly SetSnapshotRowActive<TState> Instance = new SetSnapshotRowActive<TState>();
  }

  /// <summary>
  /// True when the snapshot's id is in nodeStats.snapshotsWithDuplicateDataDates.
  /// </summary>
  [Serializable]
  internal sealed class SnapshotRowIsNew<TState> : FSharpFunc<Tuple<Tuple<TState, OpenProjectModel>, OpenedSnapshot>, bool>
  {
    [DebuggerNonUserCode]
    internal SnapshotRowIsNew()
    {
    }
    public override bool Invoke(Tuple<Tuple<TState, OpenProjectModel>, OpenedSnapshot> tupledArg)
    {
      Tuple<TState, OpenProjectModel> context = tupledArg.Item1;
      OpenedSnapshot snapshot = tupledArg.Item2;
      OpenProjectModel model = context.Item2;
      // A snapshot is flagged while another included snapshot has the same data date.
      return model.nodeStats.snapshotsWithDuplicateDataDates.Contains(snapshot.nodeId);
    }
    internal static readonly SnapshotRowIsNew<TState> Instance = new SnapshotRowIsNew<TState>();
  }

  /// <summary>
  /// Returns the snapshot's projectInfo unchanged for the row's project column.
  /// </summary>
  [Serializable]
  internal sealed class SnapshotRowProject<TState> : FSharpFunc<Tuple<Tuple<TState, OpenProjectModel>, OpenedSnapshot>, ProjectInfoSDA>
  {
    [DebuggerNonUserCode]
    internal SnapshotRowProject()
    {
    }
    public override ProjectInfoSDA Invoke(Tuple<Tuple<TState, OpenProjectModel>, OpenedSnapshot> tupledArg)
    {
      OpenedSnapshot snapshot = tupledArg.Item2;
      return snapshot.projectInfo;
    }
    internal static readonly SnapshotRowProject<TState> Instance = new SnapshotRowProject<TState>();
  }

  /// <summary>
  /// Gives the first string of the snapshot's error pair, or None when neither error map has the
  /// id.
  /// </summary>
  [Serializable]
  internal sealed class SnapshotRowLabel<TState> : FSharpFunc<Tuple<Tuple<TState, OpenProjectModel>, OpenedSnapshot>, FSharpOption<string>>
  {
    [DebuggerNonUserCode]
    internal SnapshotRowLabel()
    {
    }
    public override FSharpOption<string> Invoke(Tuple<Tuple<TState, OpenProjectModel>, OpenedSnapshot> tupledArg)
    {
      Tuple<TState, OpenProjectModel> context = tupledArg.Item1;
      OpenedSnapshot snapshot = tupledArg.Item2;
      OpenProjectModel model = context.Item2;
      FSharpOption<Tuple<string, string>> current = model.storageErrors.TryFind(snapshot.nodeId);
      // The storage errors, then the data errors, are searched by snapshot id. The title comes from
      // a single pair, so it always matches the detail chosen below. An id found in neither map
      // gives no error.
      FSharpOption<Tuple<string, string>> labelAndDescription = UtilFs.Option.orElse(model.dataErrors.TryFind(snapshot.nodeId), current);
      if (labelAndDescription != null)
      {
        Tuple<string, string> value = labelAndDescription.Value;
        return FSharpOption<string>.Some(value.Item1);
      }
      // A null FSharpOption is None, so the row shows no title.
      return null;
    }
    internal static readonly SnapshotRowLabel<TState> Instance = new SnapshotRowLabel<TState>();
  }

  /// <summary>
  /// Gives the second string of the same error pair that SnapshotRowLabel reads, or None.
  /// </summary>
  [Serializable]
  internal sealed class SnapshotRowDescription<TState> : FSharpFunc<Tuple<Tuple<TState, OpenProjectModel>, OpenedSnapshot>, FSharpOption<string>>
  {
    [DebuggerNonUserCode]
    internal SnapshotRowDescription()
    {
    }
    public override FSharpOption<string> Invoke(Tuple<Tuple<TState, OpenProjectModel>, OpenedSnapshot> tupledArg)
    {
      Tuple<TState, OpenProjectModel> context = tupledArg.Item1;
      OpenedSnapshot snapshot = tupledArg.Item2;
      OpenProjectModel model = context.Item2;
      FSharpOption<Tuple<string, string>> current = model.storageErrors.TryFind(snapshot.nodeId);
      // This lookup matches the title row's, so the detail always comes from the same pair as the
      // title. An id in neither map gives no detail.
      FSharpOption<Tuple<string, string>> labelAndDescription = UtilFs.Option.orElse(model.dataErrors.TryFind(snapshot.nodeId), current);
      if (labelAndDescription != null)
      {
        Tuple<string, string> value = labelAndDescription.Value;
        return FSharpOption<string>.Some(value.Item2);
      }
      // Returns None, as a null option, when the id is in neither map.
      return null;
    }
    internal static readonly SnapshotRowDescription<TState> Instance = new SnapshotRowDescription<TState>();
  }

  /// <summary>
  /// The node row accessors take an IOpenedDatasetNode instead of an OpenedSnapshot, and their ids
  /// come from the interface's Id.
  /// </summary>
  [Serializable]
  internal sealed class NodeRowId<TState> : FSharpFunc<Tuple<Tuple<TState, OpenProjectModel>, IOpenedDatasetNode>, int>
  {
    [DebuggerNonUserCode]
    internal NodeRowId()
    {
    }
    public override int Invoke(Tuple<Tuple<TState, OpenProjectModel>, IOpenedDatasetNode> tupledArg)
    {
      IOpenedDatasetNode node = tupledArg.Item2;
      return node.Id;
    }
    internal static readonly NodeRowId<TState> Instance = new NodeRowId<TState>();
  }

  /// <summary>
  /// Decides by runtime type: only an OpenedFolder counts as a folder, and any other node
  /// implementation gives false.
  /// </summary>
  [Serializable]
  internal sealed class NodeRowIsFolder<TState> : FSharpFunc<Tuple<Tuple<TState, OpenProjectModel>, IOpenedDatasetNode>, bool>
  {
    [DebuggerNonUserCode]
    internal NodeRowIsFolder()
    {
    }
    public override bool Invoke(Tuple<Tuple<TState, OpenProjectModel>, IOpenedDatasetNode> tupledArg)
    {
      IOpenedDatasetNode node = tupledArg.Item2;
      return node is OpenedFolder;
    }
    internal static readonly NodeRowIsFolder<TState> Instance = new NodeRowIsFolder<TState>();
  }

  [Serializable]
  internal sealed partial class NodeRowFilter<TState> : FSharpFunc<Tuple<Tuple<TState, OpenProjectModel>, IOpenedDatasetNode>, bool>
  {
    [DebuggerNonUserCode]
    internal NodeRowFilter()
    {
    }
    /// <summary>
    /// Like SnapshotRowIsIncluded, this looks the id up in nodeStats.removableNodes, but it works
    /// for any node type, folders included.
    /// </summary>
    public override bool Invoke(Tuple<Tuple<TState, OpenProjectModel>, IOpenedDatasetNode> tupledArg)
    {
      // Removable nodes are those the node counts marked: roots, gone files and folders, and
      // folders whose every child can go.
      return tupledArg.Item1.Item2.nodeStats.removableNodes.Contains(tupledArg.Item2.Id);
    }
    internal static readonly NodeRowFilter<TState> Instance = new NodeRowFilter<TState>();
  }
}
}
