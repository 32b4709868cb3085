using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;

namespace Da{
    // Out of the build (README, "Not yet in the build"): Program.fsx.cs's searches of a Gantt row
    // from the selected timeline node; nothing calls them and the searches they run
    // (searchRowIdCore, searchFromNodeBackwards) stand nowhere.
    public static partial class Program{
        /// <summary>
        /// With no selected timeline node there is no starting point, so the search does nothing
        /// and returns the model unchanged.
        /// </summary>
        public static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> searchRowIdForwardsCore(Model model, FSharpValueOption<int> rowId) => Gantt.View.Execution.executeCommandWithSelectedDataset(model, FuncConvert.FromFunc((DatasetModel<Gantt.GanttViewState> dataset) =>{
            var timelineNodePtrOption = dataset.Timeline.SelectedNode;
            if (timelineNodePtrOption.IsNone) {
                return Tuple.Create<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
            }

            return searchRowIdCore(model, rowId, dataset, timelineNodePtrOption, null);
        }));

        /// <summary>
        /// Same guard as the forward search: the backward search also needs a selected node to
        /// start from.
        /// </summary>
        public static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> searchRowIdBackwardsCore(Model model) => Gantt.View.Execution.executeCommandWithSelectedDataset(model, FuncConvert.FromFunc((DatasetModel<Gantt.GanttViewState> dataset) =>{
            var timelineNodePtrOption = dataset.Timeline.SelectedNode;
            if (timelineNodePtrOption.IsNone) {
                return Tuple.Create<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
            }

            return searchFromNodeBackwards(model, dataset, timelineNodePtrOption, null);
        }));
    }
}
