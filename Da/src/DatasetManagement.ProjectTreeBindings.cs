/*
 * Builds the Elmish.WPF binding lists for an opened project's dataset tree and for stored
 * datasets. xerFileOpenedBindings is the root: it derives busy and edit flags from
 * OpenProjectModel.RunningTask, exposes the drop and remove commands, and opens a sub-model
 * sequence over the project's top-level nodes. openedDatasetNodeBindings binds each node, recurses
 * into folder contents and hands XER file snapshots to snapshotBindings. Every nested row carries
 * the same (TBindingModel, OpenProjectModel) pair, so selection, exclusion and path lookups at any
 * depth read the one shared project model. Messages from child rows pass upward unchanged.
 */
using Da.Shared;
using Elmish.WPF;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.Linq;

namespace Da
{
  public static partial class DatasetManagement
  {
    /// <summary>
    /// Bindings for one tree node, whose model is ((outer model, project), node); TBindingModel is
    /// carried along but never read here. The recursion into child nodes goes through a FuncConvert
    /// thunk, so a nested list is built only when a child sub-model sequence asks for it, not
    /// eagerly when this list is built.
    /// </summary>
    static FSharpList<Binding<Tuple<Tuple<TBindingModel, OpenProjectModel>, IOpenedDatasetNode>, Msg>> openedDatasetNodeBindings<TBindingModel>() =>
      ListModule.OfArray(
        new[]
        {
          Binding.oneWay<Tuple<Tuple<TBindingModel, OpenProjectModel>, IOpenedDatasetNode>, bool, Msg>(
            FuncConvert.FromFunc(
              (Tuple<Tuple<TBindingModel, OpenProjectModel>, IOpenedDatasetNode> tupledArg) =>
              {
                (Tuple<TBindingModel, OpenProjectModel> tup, IOpenedDatasetNode dsn) = tupledArg;
                OpenProjectModel opm = tup.Item2;

                // A node counts as selected only when its Id is in the project selection's
                // NodeIds.
                return opm.Selection.NodeIds.Contains(dsn.Id);
              }))
          .Invoke("IsSelected"),

          Binding.oneWay<Tuple<Tuple<TBindingModel, OpenProjectModel>, IOpenedDatasetNode>, bool, Msg>(
            FuncConvert.FromFunc(
              (Tuple<Tuple<TBindingModel, OpenProjectModel>, IOpenedDatasetNode> tupledArg) =>
              {
                (Tuple<TBindingModel, OpenProjectModel> tup, IOpenedDatasetNode dsn) = tupledArg;
                OpenProjectModel opm = tup.Item2;

                // True only when a top-level entry of the project's Nodes has this node's Id; the
                // match is by Id alone, not by reference.
                return opm.Nodes.Any(x => x.Id == dsn.Id);
              }))
          .Invoke("IsRootNode"),

          Binding.oneWayOpt<Tuple<Tuple<TBindingModel, OpenProjectModel>, IOpenedDatasetNode>, string, Msg>(
            FuncConvert.FromFunc(
              (Tuple<Tuple<TBindingModel, OpenProjectModel>, IOpenedDatasetNode> tupledArg) =>
              {
                (Tuple<TBindingModel, OpenProjectModel> tup, IOpenedDatasetNode dsn) = tupledArg;
                OpenProjectModel opm = tup.Item2;

                // Looks the node Id up in both path maps and merges the two options with
                // UtilFs.Option.orElse. The first string of the resulting pair feeds _Path here,
                // and the second feeds _Timestamp below, which repeats the same lookup.
                FSharpOption<Tuple<string, string>> pathWithTimestamp =
                  UtilFs.Option.orElse(
                    opm.PathsWithTimestampsWithoutFile.TryFind(dsn.Id),
                    opm.PathsWithTimestampsFromFiles.TryFind(dsn.Id));

                // An F# None arrives in C# as null, so a missing entry maps to null, which
                // oneWayOpt treats as None; otherwise Item1 is wrapped in Some.
                return
                  pathWithTimestamp == null
                  ? null
                  : FSharpOption<string>.Some(pathWithTimestamp.Value.Item1);
              }))
          .Invoke("_Path"),

          Binding.oneWayOpt<Tuple<Tuple<TBindingModel, OpenProjectModel>, IOpenedDatasetNode>, string, Msg>(
            FuncConvert.FromFunc(
              (Tuple<Tuple<TBindingModel, OpenProjectModel>, IOpenedDatasetNode> tupledArg) =>
              {
                (Tuple<TBindingModel, OpenProjectModel> tup, IOpenedDatasetNode dsn) = tupledArg;
                OpenProjectModel opm = tup.Item2;

                FSharpOption<Tuple<string, string>> pathWithTimestamp =
                  UtilFs.Option.orElse(
                    opm.PathsWithTimestampsWithoutFile.TryFind(dsn.Id),
                    opm.PathsWithTimestampsFromFiles.TryFind(dsn.Id));

                return
                  pathWithTimestamp == null
                  ? null
                  : FSharpOption<string>.Some(pathWithTimestamp.Value.Item2);
              }))
          .Invoke("_Timestamp"),

          Binding.twoWay(
            FuncConvert.FromFunc(
              (Tuple<Tuple<TBindingModel, OpenProjectModel>, IOpenedDatasetNode> tupledArg) =>
              {
                (Tuple<TBindingModel, OpenProjectModel> tup, IOpenedDatasetNode dsn) = tupledArg;
                OpenProjectModel opm = tup.Item2;

                // Inclusion is the inverse of membership in ExcludedNodeIds, so a node is included
                // unless its Id is listed. Toggling the value does not change the set here; it
                // sends SetNodeIsActive with the node Id and the new value.
                return !opm.ExcludedNodeIds.Contains(dsn.Id);
              }),
            FuncConvert.FromFunc(
              (bool isIncluded, Tuple<Tuple<TBindingModel, OpenProjectModel>, IOpenedDatasetNode> tupledArg) =>
                Msg.NewSetNodeIsActive(tupledArg.Item2.Id, isIncluded)))
          .Invoke("_IsIncluded"),

          Binding.oneWay<Tuple<Tuple<TBindingModel, OpenProjectModel>, IOpenedDatasetNode>, string, Msg>(
            FuncConvert.FromFunc(
              (Tuple<Tuple<TBindingModel, OpenProjectModel>, IOpenedDatasetNode> tupledArg) =>
              {
                IOpenedDatasetNode dsn = tupledArg.Item2;

                // Only OpenedXerFile and OpenedFolder carry a Title; any other node kind shows an
                // empty string.
                return dsn is OpenedXerFile ox
                  ? ox.Title
                  : dsn is OpenedFolder of
                  ? of.Title
                  : "";
              }))
          .Invoke("_Title"),

          Binding.oneWay<Tuple<Tuple<TBindingModel, OpenProjectModel>, IOpenedDatasetNode>, bool, Msg>(
            FuncConvert.FromFunc(
              (Tuple<Tuple<TBindingModel, OpenProjectModel>, IOpenedDatasetNode> tupledArg) =>
              {
                (Tuple<TBindingModel, OpenProjectModel> tup, IOpenedDatasetNode dsn) = tupledArg;
                OpenProjectModel opm = tup.Item2;

                // A folder is missing when it has no contents and no entry in
                // PathsWithTimestampsFromFiles. An XER file is missing when it has no snapshots
                // and no such entry. For example, an empty folder whose Id has a file-based path
                // is not missing. Any other node kind gives false.
                return
                dsn is OpenedFolder of
                ? of.Contents.Length == 0 && !opm.PathsWithTimestampsFromFiles.ContainsKey(of.Id)
                : dsn is OpenedXerFile ox && ox.Snapshots.Length == 0 && !opm.PathsWithTimestampsFromFiles.ContainsKey(ox.Id);
              }))
          .Invoke("IsMissing"),

          Binding.subModelSeq(
            FuncConvert.FromFunc(
              (Tuple<Tuple<TBindingModel, OpenProjectModel>, IOpenedDatasetNode> tupledArg) =>
                tupledArg.Item2 is OpenedFolder of
                ? of.Contents
                : Array.Empty<IOpenedDatasetNode>()),
            FuncConvert.FromFunc(
              (Tuple<Tuple<Tuple<TBindingModel, OpenProjectModel>, IOpenedDatasetNode>, IOpenedDatasetNode> tupledArg) =>
                new Tuple<Tuple<TBindingModel, OpenProjectModel>, IOpenedDatasetNode>(tupledArg.Item1.Item1, tupledArg.Item2)),
            FuncConvert.FromFunc(
              (Tuple<Tuple<TBindingModel, OpenProjectModel>, IOpenedDatasetNode> tupledArg) => tupledArg.Item2.Id),
            FuncConvert.FromFunc(
              (Tuple<int, Msg> tupledArg) => tupledArg.Item2),
            FuncConvert.FromFunc(
              () => openedDatasetNodeBindings<TBindingModel>()))
          .Invoke("_OpenedProjectSubNodes"),

          Binding.subModelSeq(
            FuncConvert.FromFunc(
              (Tuple<Tuple<TBindingModel, OpenProjectModel>, IOpenedDatasetNode> tupledArg) =>
                tupledArg.Item2 is OpenedXerFile ox
                ? ox.Snapshots
                : Array.Empty<OpenedSnapshot>()),
            FuncConvert.FromFunc(
              (Tuple<Tuple<Tuple<TBindingModel, OpenProjectModel>, IOpenedDatasetNode>, OpenedSnapshot> tupledArg) =>
              {
                // Turns ((pair, parent), snapshot) into (pair, snapshot) by dropping the parent
                // node, as the child-node sequence above also does. Each snapshot row is keyed by
                // its SyncPoint, and its messages pass up without the int key.
                Tuple<TBindingModel, OpenProjectModel> x = tupledArg.Item1.Item1;

                return new Tuple<Tuple<TBindingModel, OpenProjectModel>, OpenedSnapshot>(x, tupledArg.Item2);
              }),
            FuncConvert.FromFunc(
              (Tuple<Tuple<TBindingModel, OpenProjectModel>, OpenedSnapshot> tupledArg) => tupledArg.Item2.SyncPoint),
            FuncConvert.FromFunc(
              (Tuple<int, Msg> tupledArg) => tupledArg.Item2),
            FuncConvert.FromFunc(
              () => snapshotBindings<TBindingModel>()))
          .Invoke("Snapshots"),
        });

    /// <summary>
    /// Flat bindings for a stored dataset row, read straight from StoredDataset's Path and
    /// Timestamp; the TBindingModel half of the pair is ignored.
    /// </summary>
    static FSharpList<Binding<Tuple<TBindingModel, StoredDataset>, Msg>> storedDatasetBindings<TBindingModel>() =>
      ListModule.OfArray(
        new[]
        {
          Binding.oneWay<Tuple<TBindingModel, StoredDataset>, string, Msg>(
            FuncConvert.FromFunc(
              (Tuple<TBindingModel, StoredDataset> tupledArg) => tupledArg.Item2.Path))
          .Invoke("Path"),

          Binding.oneWay<Tuple<TBindingModel, StoredDataset>, DateTime, Msg>(
            FuncConvert.FromFunc(
              (Tuple<TBindingModel, StoredDataset> tupledArg) => tupledArg.Item2.Timestamp))
          .Invoke("Timestamp"),
        });

    /// <summary>
    /// Root bindings for the opened project. IsBusy is true while RunningTask is set, and
    /// CanOpenFiles, AllowDrop and CanEditNodes are its exact inverse. DropFiles yields a message
    /// only when no task is running and the parameter is a string[]; RemoveNode yields one only
    /// when no task is running and the parameter is an int node Id. In every other case they return
    /// ValueNone, which leaves the command unable to execute. _Datasetnodes keys top-level nodes by
    /// Id, so Elmish.WPF can match rows by Id when the Nodes array changes.
    /// </summary>
    static FSharpList<Binding<Tuple<TBindingModel, OpenProjectModel>, Msg>> xerFileOpenedBindings<TBindingModel>() =>
      ListModule.OfArray(
        new[]
        {
          Binding.oneWay<Tuple<TBindingModel, OpenProjectModel>, bool, Msg>(
            FuncConvert.FromFunc(
              (Tuple<TBindingModel, OpenProjectModel> tup) => tup.Item2.RunningTask != null))
          .Invoke("IsBusy"),

          Binding.oneWay<Tuple<TBindingModel, OpenProjectModel>, bool, Msg>(
            FuncConvert.FromFunc(
              (Tuple<TBindingModel, OpenProjectModel> tup) => tup.Item2.IsReadOnly))
          .Invoke("IsReadOnly"),

          Binding.oneWay<Tuple<TBindingModel, OpenProjectModel>, bool, Msg>(
            FuncConvert.FromFunc(
              (Tuple<TBindingModel, OpenProjectModel> tup) => tup.Item2.RunningTask == null))
          .Invoke("CanOpenFiles"),

          Binding.oneWay<Tuple<TBindingModel, OpenProjectModel>, bool, Msg>(
            FuncConvert.FromFunc(
              (Tuple<TBindingModel, OpenProjectModel> tup) => tup.Item2.RunningTask == null))
          .Invoke("AllowDrop"),

          Binding.oneWay<Tuple<TBindingModel, OpenProjectModel>, bool, Msg>(
            FuncConvert.FromFunc(
              (Tuple<TBindingModel, OpenProjectModel> tup) => tup.Item2.RunningTask == null))
          .Invoke("CanEditNodes"),

          Binding.cmdParamIf(
            FuncConvert.FromFunc(
              (object param, Tuple<TBindingModel, OpenProjectModel> tup) =>
                param is string[] paths && tup.Item2.RunningTask == null
                ? FSharpValueOption<Msg>.NewValueSome(Msg.NewDropFiles(paths))
                : FSharpValueOption<Msg>.ValueNone))
          .Invoke("DropFiles"),

          Binding.subModelSeq(
            FuncConvert.FromFunc(
              (Tuple<TBindingModel, OpenProjectModel> tup) => tup.Item2.Nodes),
            FuncConvert.FromFunc(
              (IOpenedDatasetNode node) => node.Id),
            FuncConvert.FromFunc(
              () => openedDatasetNodeBindings<TBindingModel>()))
          .Invoke("_Datasetnodes"),

          Binding.oneWay<Tuple<TBindingModel, OpenProjectModel>, bool, Msg>(
            FuncConvert.FromFunc(
              (Tuple<TBindingModel, OpenProjectModel> tup) => tup.Item2.Nodes.Length > 0))
          .Invoke("HasNodes"),

          Binding.cmdParamIf(
            FuncConvert.FromFunc(
              (object param, Tuple<TBindingModel, OpenProjectModel> tup) =>
                param is int nodeId && tup.Item2.RunningTask == null
                ? FSharpValueOption<Msg>.NewValueSome(Msg.NewRemoveNode(nodeId))
                : FSharpValueOption<Msg>.ValueNone))
          .Invoke("RemoveNode"),
        });
  }
}
