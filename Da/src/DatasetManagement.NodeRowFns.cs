/*
 * Supplies the per-row functions that the dialog's tree bindings call to read each opened dataset
 * node, its child nodes and its snapshots, plus two getters for rows of stored datasets. Each
 * class is a stateless F# function object, reached through one shared Instance per TState. A node
 * row's model pairs the outer state and the dialog's OpenProjectModel with one node. Folder rows
 * hand on child node rows and XER file rows hand on snapshot rows, each keyed by an id, and row
 * messages pass up unchanged. Node expansion is not kept in the model.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Da.Shared;
using Elmish.WPF;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Da;

// The row functions of the dialog's tree (DatasetManagement.RowBindings), beside those of DatasetManagement.LoadCmdClosures.
public static partial class DatasetManagement
{
  /// <summary>
  /// True when the row's node Id appears among the model's root nodes. The match is by Id, not by
  /// reference, so a rebuilt node with the same id still counts as a root. Each call scans
  /// rootNodes, so the cost grows with the number of roots.
  /// </summary>
  [Serializable]
  internal sealed class NodeIsRootFn<TState> : FSharpFunc<Tuple<Tuple<TState, OpenProjectModel>, IOpenedDatasetNode>, bool>
  {
    [DebuggerNonUserCode]
    internal NodeIsRootFn()
    {
    }
    public override bool Invoke(Tuple<Tuple<TState, OpenProjectModel>, IOpenedDatasetNode> tupledArg)
    {
      return tupledArg.Item1.Item2.rootNodes.Any(node => node.Id == tupledArg.Item2.Id);
    }
    /// <summary>
    /// The class holds no state, so one instance per TState serves every row.
    /// </summary>
    internal static readonly NodeIsRootFn<TState> Instance = new NodeIsRootFn<TState>();
  }

  /// <summary>
  /// Gives the short message of a node's error, or None when neither error map has the node's id.
  /// Each map entry is a pair: the message is its first item and the detail its second.
  /// </summary>
  [Serializable]
  internal sealed class NodeErrorFn<TState> : FSharpFunc<Tuple<Tuple<TState, OpenProjectModel>, IOpenedDatasetNode>, FSharpOption<string>>
  {
    [DebuggerNonUserCode]
    internal NodeErrorFn()
    {
    }
    public override FSharpOption<string> Invoke(Tuple<Tuple<TState, OpenProjectModel>, IOpenedDatasetNode> tupledArg)
    {
      // A storage error (the file or folder is gone or unreadable) comes before a data error.
      var model = tupledArg.Item1.Item2;
      var error = UtilFs.Option.orElse(model.dataErrors.TryFind(tupledArg.Item2.Id), model.storageErrors.TryFind(tupledArg.Item2.Id));
      // An F# None is null at runtime, so the null test is the no-error case. For a hit, only the
      // message half of the pair is returned.
      return error != null ? FSharpOption<string>.Some(error.Value.Item1) : null;
    }
    internal static readonly NodeErrorFn<TState> Instance = new NodeErrorFn<TState>();
  }

  /// <summary>
  /// Gives the detail half of the same error that NodeErrorFn picks, through the identical lookup,
  /// so a row's message and detail always come from one entry.
  /// </summary>
  [Serializable]
  internal sealed class NodeErrorDetailFn<TState> : FSharpFunc<Tuple<Tuple<TState, OpenProjectModel>, IOpenedDatasetNode>, FSharpOption<string>>
  {
    [DebuggerNonUserCode]
    internal NodeErrorDetailFn()
    {
    }
    public override FSharpOption<string> Invoke(Tuple<Tuple<TState, OpenProjectModel>, IOpenedDatasetNode> tupledArg)
    {
      var model = tupledArg.Item1.Item2;
      var error = UtilFs.Option.orElse(model.dataErrors.TryFind(tupledArg.Item2.Id), model.storageErrors.TryFind(tupledArg.Item2.Id));
      return error != null ? FSharpOption<string>.Some(error.Value.Item2) : null;
    }
    internal static readonly NodeErrorDetailFn<TState> Instance = new NodeErrorDetailFn<TState>();
  }

  /// <summary>
  /// Read side of the expansion binding, paired with SetNodeExpandedFn below.
  /// </summary>
  [Serializable]
  internal sealed class NodeIsExpandedFn<TState> : FSharpFunc<Tuple<Tuple<TState, OpenProjectModel>, IOpenedDatasetNode>, bool>
  {
    [DebuggerNonUserCode]
    internal NodeIsExpandedFn()
    {
    }
    public override bool Invoke(Tuple<Tuple<TState, OpenProjectModel>, IOpenedDatasetNode> tupledArg)
    {
      // The model keeps no expansion: the tree opens expanded and the view keeps what the user folds.
      return true;
    }
    internal static readonly NodeIsExpandedFn<TState> Instance = new NodeIsExpandedFn<TState>();
  }

  /// <summary>
  /// Write side of the expansion binding. It takes the new expanded flag first and the row model
  /// second, and answers NoOp whatever they are, so folding a node only produces NoOp.
  /// </summary>
  [Serializable]
  internal sealed class SetNodeExpandedFn<TState> : OptimizedClosures.FSharpFunc<bool, Tuple<Tuple<TState, OpenProjectModel>, IOpenedDatasetNode>, Msg>
  {
    [DebuggerNonUserCode]
    internal SetNodeExpandedFn()
    {
    }
    public override Msg Invoke(bool isExpanded, Tuple<Tuple<TState, OpenProjectModel>, IOpenedDatasetNode> tupledArg)
    {
      return Msg.NoOp;
    }
    internal static readonly SetNodeExpandedFn<TState> Instance = new SetNodeExpandedFn<TState>();
  }

  [Serializable]
  internal sealed class NodeLabelFn<TState> : FSharpFunc<Tuple<Tuple<TState, OpenProjectModel>, IOpenedDatasetNode>, string>
  {
    [DebuggerNonUserCode]
    internal NodeLabelFn()
    {
    }
    public override string Invoke(Tuple<Tuple<TState, OpenProjectModel>, IOpenedDatasetNode> tupledArg)
    {
      // Folders and XER files both show their displayPath. Any other node type throws, since only
      // these two cases are handled.
      return tupledArg.Item2 switch
      {
        OpenedFolder folder => folder.displayPath,
        OpenedXerFile xerFile => xerFile.displayPath,
        _ => throw new Exception("impossible")
      };
    }
    internal static readonly NodeLabelFn<TState> Instance = new NodeLabelFn<TState>();
  }

  [Serializable]
  internal sealed class NodeIsEmptyFn<TState> : FSharpFunc<Tuple<Tuple<TState, OpenProjectModel>, IOpenedDatasetNode>, bool>
  {
    [DebuggerNonUserCode]
    internal NodeIsEmptyFn()
    {
    }
    public override bool Invoke(Tuple<Tuple<TState, OpenProjectModel>, IOpenedDatasetNode> tupledArg)
    {
      // Example: a folder with 0 children is empty, while an XER file with 3 snapshots is not.
      // Other node types throw, as in NodeLabelFn.
      return tupledArg.Item2 switch
      {
        OpenedFolder folder => folder.children.Length == 0,
        OpenedXerFile xerFile => xerFile.snapshots.Length == 0,
        _ => throw new Exception("impossible")
      };
    }
    internal static readonly NodeIsEmptyFn<TState> Instance = new NodeIsEmptyFn<TState>();
  }

  [Serializable]
  internal sealed class NodeChildrenFn<TState> : FSharpFunc<Tuple<Tuple<TState, OpenProjectModel>, IOpenedDatasetNode>, IOpenedDatasetNode[]>
  {
    [DebuggerNonUserCode]
    internal NodeChildrenFn()
    {
    }
    public override IOpenedDatasetNode[] Invoke(Tuple<Tuple<TState, OpenProjectModel>, IOpenedDatasetNode> tupledArg)
    {
      // Only folders carry child nodes. An XER file yields the shared empty array, so its branch
      // shows only the snapshot rows from NodeSnapshotsFn.
      return tupledArg.Item2 is OpenedFolder folder ? folder.children : Array.Empty<IOpenedDatasetNode>();
    }
    internal static readonly NodeChildrenFn<TState> Instance = new NodeChildrenFn<TState>();
  }

  /// <summary>
  /// Builds a child row's model from two things: the parent row's model and one element of the
  /// array that NodeChildrenFn returns.
  /// </summary>
  [Serializable]
  internal sealed class ChildNodeModelFn<TState> : FSharpFunc<Tuple<Tuple<Tuple<TState, OpenProjectModel>, IOpenedDatasetNode>, IOpenedDatasetNode>, Tuple<Tuple<TState, OpenProjectModel>, IOpenedDatasetNode>>
  {
    [DebuggerNonUserCode]
    internal ChildNodeModelFn()
    {
    }
    public override Tuple<Tuple<TState, OpenProjectModel>, IOpenedDatasetNode> Invoke(Tuple<Tuple<Tuple<TState, OpenProjectModel>, IOpenedDatasetNode>, IOpenedDatasetNode> tupledArg)
    {
      // A child row sees the same outer model and dialog model as its parent.
      return Tuple.Create(tupledArg.Item1.Item1, tupledArg.Item2);
    }
    internal static readonly ChildNodeModelFn<TState> Instance = new ChildNodeModelFn<TState>();
  }

  [Serializable]
  internal sealed class ChildNodeIdFn<TState> : FSharpFunc<Tuple<Tuple<TState, OpenProjectModel>, IOpenedDatasetNode>, int>
  {
    [DebuggerNonUserCode]
    internal ChildNodeIdFn()
    {
    }
    /// <summary>
    /// The child's Id is the key by which Elmish.WPF matches a child row to its node across
    /// updates, so two siblings with one id could not be told apart.
    /// </summary>
    public override int Invoke(Tuple<Tuple<TState, OpenProjectModel>, IOpenedDatasetNode> tupledArg)
    {
      return tupledArg.Item2.Id;
    }
    internal static readonly ChildNodeIdFn<TState> Instance = new ChildNodeIdFn<TState>();
  }

  [Serializable]
  internal sealed class ChildNodeMsgFn : FSharpFunc<Tuple<int, Msg>, Msg>
  {
    [DebuggerNonUserCode]
    internal ChildNodeMsgFn()
    {
    }
    public override Msg Invoke(Tuple<int, Msg> tupledArg)
    {
      // A row's message goes out as it is: it names its node by id.
      return tupledArg.Item2;
    }
    internal static readonly ChildNodeMsgFn Instance = new ChildNodeMsgFn();
  }

  /// <summary>
  /// Gives child rows the same binding list as node rows, through openedDatasetNodeBindings, so
  /// folders can nest to any depth. The list is built each time this is called with unit.
  /// </summary>
  [Serializable]
  internal sealed class ChildNodeBindingsFn<TState> : FSharpFunc<Unit, FSharpList<Binding<Tuple<Tuple<TState, OpenProjectModel>, IOpenedDatasetNode>, Msg>>>
  {
    [DebuggerNonUserCode]
    internal ChildNodeBindingsFn()
    {
    }
    public override FSharpList<Binding<Tuple<Tuple<TState, OpenProjectModel>, IOpenedDatasetNode>, Msg>> Invoke(Unit tupledArg)
    {
      return openedDatasetNodeBindings<TState>();
    }
    internal static readonly ChildNodeBindingsFn<TState> Instance = new ChildNodeBindingsFn<TState>();
  }

  [Serializable]
  internal sealed class NodeSnapshotsFn<TState> : FSharpFunc<Tuple<Tuple<TState, OpenProjectModel>, IOpenedDatasetNode>, OpenedSnapshot[]>
  {
    [DebuggerNonUserCode]
    internal NodeSnapshotsFn()
    {
    }
    public override OpenedSnapshot[] Invoke(Tuple<Tuple<TState, OpenProjectModel>, IOpenedDatasetNode> tupledArg)
    {
      // Only XER files carry snapshots. A folder gives the shared empty array, so folder rows show
      // no snapshot rows.
      return tupledArg.Item2 is OpenedXerFile xerFile ? xerFile.snapshots : Array.Empty<OpenedSnapshot>();
    }
    internal static readonly NodeSnapshotsFn<TState> Instance = new NodeSnapshotsFn<TState>();
  }

  [Serializable]
  internal sealed class NodeSnapshotModelFn<TState> : FSharpFunc<Tuple<Tuple<Tuple<TState, OpenProjectModel>, IOpenedDatasetNode>, OpenedSnapshot>, Tuple<Tuple<TState, OpenProjectModel>, OpenedSnapshot>>
  {
    [DebuggerNonUserCode]
    internal NodeSnapshotModelFn()
    {
    }
    /// <summary>
    /// A snapshot row keeps the outer state and the dialog model but drops the parent node, so its
    /// bindings see only the snapshot.
    /// </summary>
    public override Tuple<Tuple<TState, OpenProjectModel>, OpenedSnapshot> Invoke(Tuple<Tuple<Tuple<TState, OpenProjectModel>, IOpenedDatasetNode>, OpenedSnapshot> tupledArg)
    {
      return Tuple.Create(tupledArg.Item1.Item1, tupledArg.Item2);
    }
    internal static readonly NodeSnapshotModelFn<TState> Instance = new NodeSnapshotModelFn<TState>();
  }

  [Serializable]
  internal sealed class NodeSnapshotIdFn<TState> : FSharpFunc<Tuple<Tuple<TState, OpenProjectModel>, OpenedSnapshot>, int>
  {
    [DebuggerNonUserCode]
    internal NodeSnapshotIdFn()
    {
    }
    /// <summary>
    /// Keys each snapshot row by the snapshot's own nodeId field.
    /// </summary>
    public override int Invoke(Tuple<Tuple<TState, OpenProjectModel>, OpenedSnapshot> tupledArg)
    {
      return tupledArg.Item2.nodeId;
    }
    internal static readonly NodeSnapshotIdFn<TState> Instance = new NodeSnapshotIdFn<TState>();
  }

  [Serializable]
  internal sealed class NodeSnapshotMsgFn : FSharpFunc<Tuple<int, Msg>, Msg>
  {
    [DebuggerNonUserCode]
    internal NodeSnapshotMsgFn()
    {
    }
    /// <summary>
    /// As in ChildNodeMsgFn, the id is dropped and the row's message goes up unchanged.
    /// </summary>
    public override Msg Invoke(Tuple<int, Msg> tupledArg)
    {
      return tupledArg.Item2;
    }
    internal static readonly NodeSnapshotMsgFn Instance = new NodeSnapshotMsgFn();
  }

  [Serializable]
  internal sealed class NodeSnapshotBindingsFn<TState> : FSharpFunc<Unit, FSharpList<Binding<Tuple<Tuple<TState, OpenProjectModel>, OpenedSnapshot>, Msg>>>
  {
    [DebuggerNonUserCode]
    internal NodeSnapshotBindingsFn()
    {
    }
    /// <summary>
    /// Each snapshot row gets its list from snapshotBindings, which is built when this is called.
    /// </summary>
    public override FSharpList<Binding<Tuple<Tuple<TState, OpenProjectModel>, OpenedSnapshot>, Msg>> Invoke(Unit tupledArg)
    {
      return snapshotBindings<TState>();
    }
    internal static readonly NodeSnapshotBindingsFn<TState> Instance = new NodeSnapshotBindingsFn<TState>();
  }

  /// <summary>
  /// Stored-dataset rows use a flatter model: the outer state paired directly with a StoredDataset,
  /// without the dialog model.
  /// </summary>
  [Serializable]
  internal sealed class StoredDatasetNameFn<TState> : FSharpFunc<Tuple<TState, StoredDataset>, string>
  {
    [DebuggerNonUserCode]
    internal StoredDatasetNameFn()
    {
    }
    public override string Invoke(Tuple<TState, StoredDataset> tupledArg)
    {
      return tupledArg.Item2.name;
    }
    internal static readonly StoredDatasetNameFn<TState> Instance = new StoredDatasetNameFn<TState>();
  }

  [Serializable]
  internal sealed class StoredDatasetLastLoadFn<TState> : FSharpFunc<Tuple<TState, StoredDataset>, DateTime>
  {
    [DebuggerNonUserCode]
    internal StoredDatasetLastLoadFn()
    {
    }
    public override DateTime Invoke(Tuple<TState, StoredDataset> tupledArg)
    {
      // The lastLoad time goes to the view as a DateTime, unformatted.
      return tupledArg.Item2.lastLoad;
    }
    internal static readonly StoredDatasetLastLoadFn<TState> Instance = new StoredDatasetLastLoadFn<TState>();
  }
}
