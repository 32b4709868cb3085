/*
 * Builds the Elmish.WPF binding lists for three kinds of row: opened snapshots, opened dataset
 * tree nodes and stored datasets. Snapshot and node rows are bound to a tuple that pairs a shared
 * context (an `a` value with the `OpenProjectModel`) with the row's own item, so every row can
 * read project-wide state. Each binding is made by applying an Elmish.WPF constructor to a getter
 * instance and then invoking the result with the view property name. Node rows nest two sub-model
 * collections, so a tree of nodes and their snapshots is bound level by level.
 */
using System;
using Da.Shared;
using Elmish.WPF;
using Binding = Elmish.WPF.Binding;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using static Da.Types;

namespace Da
{
    public static partial class DatasetManagement
    {
        /// <summary>
        /// `oneWayOpt` bindings take an option, so a `None` error reaches the view as null. The
        /// `twoWay` binding sends the message built by `SetSnapshotRowActive` when the view writes
        /// `IsIncluded`, and its `None` argument adds no dispatch wrapper.
        /// </summary>
        public static FSharpList<Binding<Tuple<Tuple<a, OpenProjectModel>, OpenedSnapshot>, Msg>> snapshotBindings<a>() =>
            ListModule.OfArray(new Binding<Tuple<Tuple<a, OpenProjectModel>, OpenedSnapshot>, Msg>[]{Binding.oneWay<Tuple<Tuple<a, OpenProjectModel>, OpenedSnapshot>, int, Msg>(SnapshotRowId<a>.Instance).Invoke("Id"),Binding.oneWay<Tuple<Tuple<a, OpenProjectModel>, OpenedSnapshot>, bool, Msg>(SnapshotRowIsIncluded<a>.Instance).Invoke("IsRemovable"),Binding.twoWay<Tuple<Tuple<a, OpenProjectModel>, OpenedSnapshot>, bool, Msg>(SnapshotRowIsInactive<a>.Instance, SetSnapshotRowActive<a>.Instance, FSharpOption<FSharpFunc<FSharpFunc<Msg, Unit>, FSharpFunc<Msg, Unit>>>.None).Invoke("IsIncluded"),Binding.oneWay<Tuple<Tuple<a, OpenProjectModel>, OpenedSnapshot>, bool, Msg>(SnapshotRowIsNew<a>.Instance).Invoke("IsDuplicate"),Binding.oneWay<Tuple<Tuple<a, OpenProjectModel>, OpenedSnapshot>, ProjectInfoSDA, Msg>(SnapshotRowProject<a>.Instance).Invoke("ProjectInfo"),Binding.oneWayOpt<Tuple<Tuple<a, OpenProjectModel>, OpenedSnapshot>, string, Msg>(SnapshotRowLabel<a>.Instance).Invoke("Error"),Binding.oneWayOpt<Tuple<Tuple<a, OpenProjectModel>, OpenedSnapshot>, string, Msg>(SnapshotRowDescription<a>.Instance).Invoke("ErrorDetail")});
        /// <summary>
        /// `Children` and `Snapshots` are `subModelSeq` bindings whose items are keyed by int ids,
        /// which lets Elmish.WPF match items between updates. Each child is rebuilt as a tuple with
        /// the same shared context, so `Children` can bind with this same shape at every depth.
        /// </summary>
        public static FSharpList<Binding<Tuple<Tuple<a, OpenProjectModel>, IOpenedDatasetNode>, Msg>> openedDatasetNodeBindings<a>() =>
            ListModule.OfArray(new Binding<Tuple<Tuple<a, OpenProjectModel>, IOpenedDatasetNode>, Msg>[]{Binding.oneWay<Tuple<Tuple<a, OpenProjectModel>, IOpenedDatasetNode>, int, Msg>(NodeRowId<a>.Instance).Invoke("Id"),Binding.oneWay<Tuple<Tuple<a, OpenProjectModel>, IOpenedDatasetNode>, bool, Msg>(NodeRowIsFolder<a>.Instance).Invoke("IsFolder"),Binding.oneWay<Tuple<Tuple<a, OpenProjectModel>, IOpenedDatasetNode>, bool, Msg>(NodeRowFilter<a>.Instance).Invoke("IsRemovable"),Binding.oneWay<Tuple<Tuple<a, OpenProjectModel>, IOpenedDatasetNode>, bool, Msg>(NodeIsRootFn<a>.Instance).Invoke("IsRoot"),Binding.oneWayOpt<Tuple<Tuple<a, OpenProjectModel>, IOpenedDatasetNode>, string, Msg>(NodeErrorFn<a>.Instance).Invoke("Error"),Binding.oneWayOpt<Tuple<Tuple<a, OpenProjectModel>, IOpenedDatasetNode>, string, Msg>(NodeErrorDetailFn<a>.Instance).Invoke("ErrorDetail"),Binding.twoWay<Tuple<Tuple<a, OpenProjectModel>, IOpenedDatasetNode>, bool, Msg>(NodeIsExpandedFn<a>.Instance, SetNodeExpandedFn<a>.Instance, FSharpOption<FSharpFunc<FSharpFunc<Msg, Unit>, FSharpFunc<Msg, Unit>>>.None).Invoke("IsExpanded"),Binding.oneWay<Tuple<Tuple<a, OpenProjectModel>, IOpenedDatasetNode>, string, Msg>(NodeLabelFn<a>.Instance).Invoke("Label"),Binding.oneWay<Tuple<Tuple<a, OpenProjectModel>, IOpenedDatasetNode>, bool, Msg>(NodeIsEmptyFn<a>.Instance).Invoke("IsEmpty"),Binding.subModelSeq<Tuple<Tuple<a, OpenProjectModel>, IOpenedDatasetNode>, IOpenedDatasetNode[], IOpenedDatasetNode, Tuple<Tuple<a, OpenProjectModel>, IOpenedDatasetNode>, int, Msg, Msg>(NodeChildrenFn<a>.Instance, ChildNodeModelFn<a>.Instance, ChildNodeIdFn<a>.Instance, ChildNodeMsgFn.Instance, ChildNodeBindingsFn<a>.Instance).Invoke("Children"),Binding.subModelSeq<Tuple<Tuple<a, OpenProjectModel>, IOpenedDatasetNode>, OpenedSnapshot[], OpenedSnapshot, Tuple<Tuple<a, OpenProjectModel>, OpenedSnapshot>, int, Msg, Msg>(NodeSnapshotsFn<a>.Instance, NodeSnapshotModelFn<a>.Instance, NodeSnapshotIdFn<a>.Instance, NodeSnapshotMsgFn.Instance, NodeSnapshotBindingsFn<a>.Instance).Invoke("Snapshots")});
        /// <summary>
        /// Only one-way bindings are present, so the message type `b` stays generic and the list
        /// fits any program's `Msg`.
        /// </summary>
        public static FSharpList<Binding<Tuple<a, StoredDataset>, b>> storedDatasetBindings<a, b>() =>
            ListModule.OfArray(new Binding<Tuple<a, StoredDataset>, b>[]{Binding.oneWay<Tuple<a, StoredDataset>, string, b>(StoredDatasetNameFn<a>.Instance).Invoke("Name"),Binding.oneWay<Tuple<a, StoredDataset>, DateTime, b>(StoredDatasetLastLoadFn<a>.Instance).Invoke("LastLoad")});
    }
}
