/*
 * Helpers for the Elmish update loop that turn navigation input into either a Model paired with a
 * command list or a single Msg. The tree-click handler returns the model it was given and puts a
 * message in the commands. The annotation page steppers rebuild the annotation state, network view
 * state, dataset and Model immutably, changing only the page position. The activity and
 * forward-pass helpers only choose a Msg, often a CompoundMsg that switches to the Gantt screen
 * before selecting a timeline node. Several methods read matchValue.Item without checking its tag,
 * so callers must pass a ValueSome.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using UtilFs.Collections;
using Da.Shared;

namespace Da;

    public static partial class Program
    {
        /// <summary>
        /// Maps a click on a schedule tree node to a message and returns model unchanged. The click
        /// type's tag picks the message: 2 finds the activity with focus, 3 sets the target
        /// activity view, and any other tag selects it without focus. Node tag 0 uses its own
        /// activity index and tag 1 uses its chain's last link. Tag 3 yields no commands, and any
        /// other node tag throws. matchValue must be ValueSome.
        /// </summary>
        internal static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> cjr(Model model, int nodeId, NodeClickType clickType, Annotations.DatasetModel<Gantt.GanttViewState> dataset, FSharpValueOption<ScheduleStructure.VisualStructure> matchValue, Unit unitVar)
        {
            ScheduleStructure.VisualStructure item = matchValue.Item;
            TypedIndexArray<Trees.TreeNode> treeNodes = item.tree.treeNodeByKeyIndex;
            // rawArrayUnsafe is indexed directly, so a nodeId outside the array throws
            // IndexOutOfRangeException.
            Trees.TreeNode treeNode = treeNodes.rawArrayUnsafe[nodeId];
            Trees.NodeType goi = treeNode.nodeType;
            switch (clickType.Tag)
            {
                case 2:
                    switch (goi.Tag)
                    {
                        case 0:
                            {
                                int activityIndex = ((Trees.NodeType.Activity)goi).item;
                                FindActivityArgs args = new FindActivityArgs(new int?(activityIndex));
                                args.FocusOnActivity = true;
                                // Cmd.OfFunc.result wraps the message in a one-element command
                                // list that dispatches it. The FindActivity message is therefore
                                // handled by a later update, not inside this call.
                                FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>> cmds = Elmish.Cmd.OfFunc.result<Msg>(Msg.NewFindActivity(args));
                                return new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(model, cmds);
                            }
                        case 1:
                            {
                                Trees.ChainLink[] links = ((Trees.NodeType.SimpleChain)goi).item;
                                // A chain is represented by its last link. For three links,
                                // links[2].activity is the one found. An empty links array would
                                // make the index -1 and throw.
                                FindActivityArgs args = new FindActivityArgs(new int?(links[links.Length - 1].activity));
                                args.FocusOnActivity = true;
                                FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>> cmds = Elmish.Cmd.OfFunc.result<Msg>(Msg.NewFindActivity(args));
                                return new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(model, cmds);
                            }
                        case 3:
                            // Tag 3 nodes produce Empty commands, so the click changes nothing and
                            // dispatches nothing.
                            return new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                        default:
                            // Node tag 2 and any tag not listed reach this throw for every click
                            // type.
                            throw new Exception("impossible!");
                    }
                case 3:
                    switch (goi.Tag)
                    {
                        case 0:
                            {
                                int activityIndex = ((Trees.NodeType.Activity)goi).item;
                                // This click type sends an ElementHandle looked up in the passed
                                // dataset's globalActivityViews, not a raw activity index.
                                FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>> cmds = Elmish.Cmd.OfFunc.result<Msg>(Msg.NewSetTargetActivityView(dataset.elementViews.globalActivityViews.GetActivityElementHandle(FSharpValueOption<int>.NewValueSome(activityIndex))));
                                return new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(model, cmds);
                            }
                        case 1:
                            {
                                Trees.ChainLink[] links = ((Trees.NodeType.SimpleChain)goi).item;
                                FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>> cmds = Elmish.Cmd.OfFunc.result<Msg>(Msg.NewSetTargetActivityView(dataset.elementViews.globalActivityViews.GetActivityElementHandle(FSharpValueOption<int>.NewValueSome(links[links.Length - 1].activity))));
                                return new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(model, cmds);
                            }
                        case 3:
                            return new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                        default:
                            throw new Exception("impossible!");
                    }
                default:
                    switch (goi.Tag)
                    {
                        case 0:
                            {
                                int activityIndex = ((Trees.NodeType.Activity)goi).item;
                                SelectActivityArgs args = new SelectActivityArgs(new int?(activityIndex));
                                // FocusOnActivity false selects the activity without the focus
                                // move that the FindActivity branch requests.
                                args.FocusOnActivity = false;
                                FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>> cmds = Elmish.Cmd.OfFunc.result<Msg>(Msg.NewSelectActivity(args));
                                return new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(model, cmds);
                            }
                        case 1:
                            {
                                Trees.ChainLink[] links = ((Trees.NodeType.SimpleChain)goi).item;
                                SelectActivityArgs args = new SelectActivityArgs(new int?(links[links.Length - 1].activity));
                                args.FocusOnActivity = false;
                                FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>> cmds = Elmish.Cmd.OfFunc.result<Msg>(Msg.NewSelectActivity(args));
                                return new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(model, cmds);
                            }
                        case 3:
                            return new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                        default:
                            throw new Exception("impossible!");
                    }
            }
        }

        /// <summary>
        /// Steps the annotation page back for the node in matchValue and returns a new Model with
        /// no commands. The new pageIndex is recorded per node in pageIndexByNode. The
        /// AnnotationState, NetworkViewState, DatasetModel and Model are then each rebuilt around
        /// it, with every other field passed through positionally.
        /// </summary>
        internal static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> stepAnnotationPageBack(Model model, Annotations.DatasetModel<Gantt.GanttViewState> dataset, FSharpValueOption<TimelineNodePtr> matchValue, Unit unitVar)
        {
            TimelineNodePtr item1 = matchValue.Item;
            Annotations.AnnotationState annotationState = dataset.networkViewState.annotationState;
            int num1;
            // Wraps below zero to the last index. With pages.Length 4, pageIndex 0 becomes 3 and pageIndex 2
            // becomes 1.
            if (annotationState.pageIndex - 1 < 0)
                num1 = annotationState.pages.Length - 1;
            else
                num1 = annotationState.pageIndex - 1;
            int num2 = num1;
            // Only pageIndex differs from the old state; the other fields go in constructor order.
            Annotations.AnnotationState newAnnotationState = new Annotations.AnnotationState(annotationState.showDelayAnnotations, annotationState.annotationSetId, annotationState.pages, num2, annotationState.pageIndexByNode);
            // Index 0 is never stored in pageIndexByNode. Removing the node's entry is how index 0 is
            // represented, so pageIndexByNode holds only non-zero indices.
            if (num2 == 0)
            {
                // Checking ContainsKey first means stepping to 0 for a node with no entry leaves
                // the dictionary as it is.
                if (newAnnotationState.pageIndexByNode.ContainsKey(item1.NodeId))
                    newAnnotationState.pageIndexByNode.Remove(item1.NodeId);
            }
            else
            {
                // Indexer assignment adds or overwrites, so repeated steps on the same node keep
                // only the latest index.
                newAnnotationState.pageIndexByNode[item1.NodeId] = num2;
            }
            Annotations.NetworkViewState networkView = dataset.networkViewState;
            // Only networkViewState is replaced. The arguments are positional, so any field added
            // to DatasetModel or NetworkViewState must be slotted in here in the right order.
            Annotations.DatasetModel<Gantt.GanttViewState> dataset_1 = new Annotations.DatasetModel<Gantt.GanttViewState>(dataset.datasetId, dataset.name, dataset.simulationSettings, dataset.schedule, dataset.partitioned, dataset.timelineState, dataset.cache, dataset.activityHistograms, dataset.reportData, dataset.arrowsAnalysis, new Annotations.NetworkViewState(networkView.isLegendPaneExpanded, networkView.colorMode, networkView.labelsMode, newAnnotationState, networkView.controller, networkView.chainLabels, networkView.chainFullLabels), dataset.ganttViewState, dataset.elementViews, dataset.activityFind);
            // Every Model field except dataset is passed through unchanged, and dataset becomes
            // ValueSome of the rebuilt dataset. The forward stepper builds the same Model, so a
            // change to Model's fields needs both calls updated.
            Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> tuple = new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(new Model(model.windowTitle, model.paneStates, model.ganttColumns, model.modalDisplay, FSharpValueOption<Annotations.DatasetModel<Gantt.GanttViewState>>.NewValueSome(dataset_1), model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController, model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, model.datasetManagement, model.isClosing, model.cancellation, model.calculationProgress, model.latestVersion), FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
            return tuple;
        }

        /// <summary>
        /// Forward counterpart of stepAnnotationPageBack, with the same rule that index 0 removes the node's entry
        /// from pageIndexByNode.
        /// </summary>
        internal static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> stepAnnotationPageForward(Model model, Annotations.DatasetModel<Gantt.GanttViewState> dataset, FSharpValueOption<TimelineNodePtr> matchValue, Unit unitVar)
        {
            TimelineNodePtr item = matchValue.Item;
            Annotations.AnnotationState annotationState = dataset.networkViewState.annotationState;
            // Wraps past the end back to 0. With pages.Length 4, pageIndex 3 becomes 0 and pageIndex 1 becomes
            // 2. An empty pages makes the modulo throw DivideByZeroException.
            int num = (annotationState.pageIndex + 1) % annotationState.pages.Length;
            Annotations.AnnotationState newAnnotationState = new Annotations.AnnotationState(annotationState.showDelayAnnotations, annotationState.annotationSetId, annotationState.pages, num, annotationState.pageIndexByNode);
            // With pages.Length 4 and pageIndex 3, num is 0 and the node's entry is removed. With
            // pageIndex 2, num is 3 and is stored for the node.
            if (num == 0)
            {
                if (newAnnotationState.pageIndexByNode.ContainsKey(item.NodeId))
                    newAnnotationState.pageIndexByNode.Remove(item.NodeId);
            }
            else
            {
                newAnnotationState.pageIndexByNode[item.NodeId] = num;
            }
            Annotations.NetworkViewState networkView = dataset.networkViewState;
            // Rebuilt exactly as in stepAnnotationPageBack, replacing only networkViewState.
            Annotations.DatasetModel<Gantt.GanttViewState> dataset_1 = new Annotations.DatasetModel<Gantt.GanttViewState>(dataset.datasetId, dataset.name, dataset.simulationSettings, dataset.schedule, dataset.partitioned, dataset.timelineState, dataset.cache, dataset.activityHistograms, dataset.reportData, dataset.arrowsAnalysis, new Annotations.NetworkViewState(networkView.isLegendPaneExpanded, networkView.colorMode, networkView.labelsMode, newAnnotationState, networkView.controller, networkView.chainLabels, networkView.chainFullLabels), dataset.ganttViewState, dataset.elementViews, dataset.activityFind);
            // Returns Empty commands, so the new page shows only through the updated Model.
            Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> tuple = new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(new Model(model.windowTitle, model.paneStates, model.ganttColumns, model.modalDisplay, FSharpValueOption<Annotations.DatasetModel<Gantt.GanttViewState>>.NewValueSome(dataset_1), model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController, model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, model.datasetManagement, model.isClosing, model.cancellation, model.calculationProgress, model.latestVersion), FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
            return tuple;
        }

        /// <summary>
        /// Task.Run queues the delegate built from appCtx on the thread pool. The caller gets a
        /// task at once, and the task's int result arrives when that work finishes. unitVar is not
        /// read.
        /// </summary>
        internal static System.Threading.Tasks.Task<int> sendQueuedLogs(Types.ApplicationContext appCtx, Unit unitVar0)
        {
            return System.Threading.Tasks.Task.Run<int>(new Func<int>(new Program.nh(appCtx).Invoke));
        }

        /// <summary>
        /// Returns true when exn is a Simulation.HungSimulation. For an AggregateException, it
        /// tests each inner exception with the isHungSimulation predicate and stops at the first
        /// match. A null exn fails both type tests and gives false, as does an AggregateException
        /// with no inner exceptions.
        /// </summary>
        internal static bool isHungSimulationException(Exception exn)
        {
            // The predicate is fetched before the type tests but is used only in the
            // AggregateException branch.
            FSharpFunc<Exception, bool> isHungSimulation = Program.nn.Instance;
            if (exn is Simulation.HungSimulation)
            {
                return true;
            }
            if (exn is AggregateException ae)
            {
                return SeqModule.Exists<Exception>(isHungSimulation, ae.InnerExceptions);
            }
            return false;
        }

        /// <summary>
        /// Chooses how to activate an activity depending on the m.screen tag. Tag 3 goes straight to
        /// the Gantt activity, tag 2 marks its element as the one to find, and any other tag first
        /// switches to the Gantt view.
        /// </summary>
        internal static Msg activateActivityMsg(Model m, Annotations.DatasetModel<Gantt.GanttViewState> d, ActivateActivityCommandOptions options, FSharpValueOption<int> matchValue, Unit unitVar)
        {
            // matchValue must be ValueSome. Its Item is the activity index used by every branch.
            int item = matchValue.Item;
            switch (m.screen.Tag)
            {
                case 3:
                    return Msg.NewGoToGanttActivity(FSharpValueOption<int>.NewValueSome(item), options.focusBehavior);
                case 2:
                    // The handle comes from d's globalActivityViews and is paired with the flag
                    // true. The Gantt branches pass options.focusBehavior instead.
                    return Msg.NewSetActivityToFind(FSharpValueOption<ElementHandle>.NewValueSome(d.elementViews.globalActivityViews.GetActivityElementHandle(FSharpValueOption<int>.NewValueSome(item))), true);
                default:
                    // This branch reads m.dataset, not d, so a Model with no dataset yields NoOp
                    // even though d was supplied.
                    FSharpValueOption<Annotations.DatasetModel<Gantt.GanttViewState>> dataset = m.dataset;
                    switch (dataset.Tag)
                    {
                        case 0:
                            return Msg.NoOp;
                        default:
                            Annotations.DatasetModel<Gantt.GanttViewState> item1 = dataset.Item;
                            TypedIndexArray<TimelineNode> periodRoots = item1.partitioned.timeline.periodRoots;
                            // The timeline node is the root of the current period (the report's current period), and
                            // the instant is that period's cbo.dataDate, so the Gantt opens on the
                            // period as a whole.
                            TimelineNode timelineNode = periodRoots.rawArrayUnsafe[item1.reportData.__currentPeriod];
                            TypedIndexArray<DiffedSnapshots> frj = item1.partitioned.diffed.diffs;
                            DiffedSnapshots diffedSnapshots = frj.rawArrayUnsafe[item1.reportData.__currentPeriod];
                            // The date comes from the before snapshot of the current period's
                            // diff. That diff is indexed by the same __currentPeriod as
                            // periodRoots, so both arrays must be at least that long.
                            int dataDate = diffedSnapshots.before.dataDate;
                            // The messages are consed in a fixed order. First comes SelectScreen
                            // Gantt. Next is SelectTimelineNode with the date, false, the period
                            // root's Id and Center offset. Last is GoToGanttActivity with the
                            // requested focus behavior.
                            FSharpList<Msg> cmds = FSharpList<Msg>.Cons(Msg.NewSelectScreen(Screen.Gantt), FSharpList<Msg>.Cons(Msg.NewSelectTimelineNode(FSharpValueOption<ValueTuple<FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode>>.NewValueSome(new ValueTuple<FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode>(FSharpValueOption<int>.NewValueSome(dataDate), false, timelineNode.Id, Controls.SuperListBoxSelectionOffsetMode.Center))), FSharpList<Msg>.Cons(Msg.NewGoToGanttActivity(FSharpValueOption<int>.NewValueSome(item), options.focusBehavior), FSharpList<Msg>.Empty)));
                            return Msg.NewCompoundMsg(cmds);
                    }
            }
        }

        /// <summary>
        /// Builds a message that opens the Gantt on an instant of the current period, chosen by the
        /// predicate built from mode. It returns NoOp when there is no dataset, when the report is
        /// on the Overview section, or when no instant is accepted. Unlike activateActivityMsg, it
        /// sends no activity message, only the screen switch and the timeline selection.
        /// </summary>
        internal static Msg goToForwardPassModeMsg(Model m, global::Drarotro.Scheduling.ForwardPassMode mode, Unit unitVar)
        {
            FSharpValueOption<Annotations.DatasetModel<Gantt.GanttViewState>> dataset = m.dataset;
            switch (dataset.Tag)
            {
                case 0:
                    return Msg.NoOp;
                default:
                    {
                        Annotations.DatasetModel<Gantt.GanttViewState> item = dataset.Item;
                        // The Overview section returns NoOp before __currentPeriod is read or any
                        // array is indexed.
                        switch (item.reportData.currentSection)
                        {
                            case ReportSection.Overview:
                                return Msg.NoOp;
                            default:
                                int currentPeriod = item.reportData.__currentPeriod;
                                TypedIndexArray<PeriodTimelineEventNodes> timelineEventNodesByPeriod = item.partitioned.timeline.timelineEventNodesByPeriod;
                                // TryFind returns the first accepted node in Instants order. F#
                                // represents None as null, which the next check relies on.
                                FSharpOption<TimelineNode> fsharpOption = ArrayModule.TryFind<TimelineNode>(new Program.vf(mode), timelineEventNodesByPeriod.rawArrayUnsafe[currentPeriod].Instants);
                                if (fsharpOption == null)
                                {
                                    return Msg.NoOp;
                                }
                                TimelineNode item1 = fsharpOption.Value;
                                TypedIndexArray<DiffedSnapshots> frj = item.partitioned.diffed.diffs;
                                DiffedSnapshots diffedSnapshots = frj.rawArrayUnsafe[currentPeriod];
                                // Mode tag 0 takes the after snapshot's dataDate and any other tag
                                // the before snapshot's. currentPeriod indexes both diffs and the
                                // event nodes.
                                int dataDate = (mode.Tag == 0) ? diffedSnapshots.after.dataDate : diffedSnapshots.before.dataDate;
                                // The true flag here differs from the false passed in activateActivityMsg.
                                FSharpList<Msg> cmds = FSharpList<Msg>.Cons(Msg.NewSelectScreen(Screen.Gantt), FSharpList<Msg>.Cons(Msg.NewSelectTimelineNode(FSharpValueOption<ValueTuple<FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode>>.NewValueSome(new ValueTuple<FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode>(FSharpValueOption<int>.NewValueSome(dataDate), true, item1.Id, Controls.SuperListBoxSelectionOffsetMode.Center))), FSharpList<Msg>.Empty));
                                return Msg.NewCompoundMsg(cmds);
                        }
                    }
            }
        }
    }
