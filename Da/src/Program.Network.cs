/*
 * Colours and labels the vertices of the schedule network view at one point of a simulation.
 * renderNetwork and RefreshWbsColors look up the visual structure for that point. Only when it
 * exists do they fetch the cached inputs and outputs, order the other snapshots, and call
 * updateVertexColors (and, for renderNetwork, updateVertexLabels) before notifying the render
 * inputs. updateVertexColors picks an FSharpFunc from activity index to Color by the colour mode
 * and hands it to applyActivityColors, which writes each activity view's colour and registers one
 * colour or colour set per vertex. Vertex i of the render inputs is always read together with tree
 * node i, so the two arrays must line up.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Drarotro;
using Drarotro.Scheduling;
using UtilFs.Collections;
using Da.Shared;
using Color = Da.Shared.Color;

namespace Da;

/// <summary>The network's colour and label modes.</summary>
public static partial class Program
{
        /// <summary>
        /// The network at a point of a period: the visual structure of the structure the period
        /// runs on, its vertices coloured and labelled by the network screen's modes from the
        /// schedule at that point; none where the structure has no tree (a large network).
        /// </summary>
        public static FSharpValueOption<ScheduleStructure.VisualStructure> renderNetwork<T>(Annotations.DatasetModel<T> dataset, Simulation.SimulationPtr simPtr)
        {
            // The structure comes from the simulation's diff mapping; when it yields none, nothing
            // is fetched or painted and the none is passed back unchanged.
            var visual = ScheduleStructure.getVisualStructure(simPtr.currentSimulation.diff.mapping);
            if (visual.IsSome)
            {
                // The inputs and outputs are disposed when this block ends, so colouring and
                // labelling must both finish inside it.
                using var inputsOutputs = dataset.cache.getInputsAndOutputs(dataset.partitioned.customized, simPtr);
                // Later periods come first, then the period's own snapshot and the earlier ones
                // from the latest back: for periodId 2 of five snapshots the order is 3, 4, 2, 1,
                // 0. It is computed once so colours and labels borrow missing values from the same
                // order.
                var others = otherSnapshots(dataset.partitioned.customized.snapshots, simPtr);
                updateVertexColors(dataset.schedule, dataset.networkViewState, dataset.elementViews, visual.Value, inputsOutputs, others);
                updateVertexLabels(dataset.schedule, dataset.networkViewState, visual.Value, inputsOutputs, others);
                // Raised only after both colours and labels are written, so listeners see one
                // complete change.
                visual.Value.networkRenderInputs.NotifyChanged();
            }
            return visual;
        }

        /// <summary>
        /// The network's vertices coloured anew (a WBS node opened or closed changes the WBS
        /// colours), at the point given, else at the timeline's current point.
        /// </summary>
        internal static void RefreshWbsColors<T>(Annotations.DatasetModel<T> dataset, FSharpOption<Simulation.SimulationPtr> at)
        {
            // A null FSharpOption is None from C#; the timeline's current event is then turned
            // into a simulation pointer over the simulated periods.
            var simPtr = at != null ? at.Value : TimelineModule.convertToSimPtr(dataset.partitioned.simulated.simulations, dataset.timelineState.currentEvent);
            var visual = ScheduleStructure.getVisualStructure(simPtr.currentSimulation.diff.mapping);
            if (visual.IsSome)
            {
                using var inputsOutputs = dataset.cache.getInputsAndOutputs(dataset.partitioned.customized, simPtr);
                // Labels are left as they are, since only colours depend on the WBS expansion.
                updateVertexColors(dataset.schedule, dataset.networkViewState, dataset.elementViews, visual.Value, inputsOutputs, otherSnapshots(dataset.partitioned.customized.snapshots, simPtr));
                visual.Value.networkRenderInputs.NotifyChanged();
            }
        }

        /// <summary>The snapshots from the period's next update on, then the earlier ones from the latest back.</summary>
        static Types.ScheduleSnapshot[] otherSnapshots(TypedIndexArray<Types.ScheduleSnapshot> snapshots, Simulation.SimulationPtr simPtr) =>
            snapshots.rawArrayUnsafe.Skip(simPtr.currentSimulation.diff.periodId + 1).Concat(snapshots.rawArrayUnsafe.Take(simPtr.currentSimulation.diff.periodId + 1).Reverse()).ToArray();

        /// <summary>
        /// Activities' names or WBS nodes at the point (atPoint); an activity the point's schedule
        /// doesn't hold takes them from the first of the other snapshots that holds it.
        /// </summary>
        static TypedIndexArray<int> heldValues(ScheduleCaching.CachedScheduleInputsAndOutputs inputsOutputs, TypedIndexArray<int> atPoint, Types.ScheduleSnapshot[] others,
            Func<Types.ScheduleSnapshot, TypedIndexArray<int>> values) =>
            new(atPoint.rawArrayUnsafe.Select((v, a) => (inputsOutputs.inputs.activities.rawArrayUnsafe[a].exists_activityConstraint & int.MinValue) != 0 ? v
                : others.FirstOrDefault(o => o.activityExists.rawArrayUnsafe[a]) is { } held ? values(held).rawArrayUnsafe[a] : v).ToArray());

        /// <summary>
        /// Colours every vertex by networkState.colorMode. The tag chooses which per-activity
        /// lookup is built from the point's inputs and outputs, and applyActivityColors applies it,
        /// replacing every colour set registered before.
        /// </summary>
        public static void updateVertexColors<TResult>(
            Types.UnifiedSchedule<TResult> unifiedSchedule, Annotations.NetworkViewState networkState,
            Annotations.ScheduleElementViews views, ScheduleStructure.VisualStructure visualStructure,
            ScheduleCaching.CachedScheduleInputsAndOutputs inputsOutputs, Types.ScheduleSnapshot[] others)

        {
            // Only the two date modes use the base date, as the origin their minute offsets are
            // added to.
            DateTime baseDate = unifiedSchedule.baseDate;
            Da.Shared.NetworkRenderInputs networkRenderInputs = visualStructure.networkRenderInputs;
            TypedIndexArray<Trees.TreeNode> treeNodeByKeyIndex = visualStructure.tree.treeNodeByKeyIndex;
            Annotations.GlobalActivityViews globalActivityViews = views.globalActivityViews;

            // Every mode repaints every vertex through applyActivityColors; only the colouring
            // strategy passed in changes. Unknown tags fall back to the default colouring.
            switch (networkState.colorMode.Tag)
            {
                case 0:
                default:
                    applyActivityColors(networkRenderInputs, treeNodeByKeyIndex,
                        globalActivityViews, Program.GrayColor.Instance);

                    break;

                case 1:

                    // heldValues keeps the point's own WBS node for an activity whose
                    // exists_activityConstraint has its top bit set. Any other activity takes the
                    // node from the first snapshot in others whose activityExists holds it, and
                    // keeps the point's value when none does.
                    TypedIndexArray<int> activityWbsNodes = heldValues(inputsOutputs, inputsOutputs.inputs.activityWbsNodes, others, o => o.activityWbsNode);
                    TypedIndexArray<WbsTrees.WbsNodeView> wbsNodeViews = views.wbsNodeViews;

                    applyActivityColors(networkRenderInputs, treeNodeByKeyIndex,
                        globalActivityViews, new Program.WbsNodeColor(activityWbsNodes, wbsNodeViews));

                    break;

                case 2:

                    // Calendar mode follows the activity's calendarId into calendarVersions and
                    // uses the view colour of that version's id.
                    TypedIndexArray<ActivityInputs> activities = inputsOutputs.inputs.activities;
                    TypedIndexArray<Types.UnifiedCalendarVersion> calendarVersions = inputsOutputs.inputs.calendarVersions;
                    TypedIndexArray<Types.CalendarView> calendarViews = views.calendarViews;

                    applyActivityColors(networkRenderInputs,
                        visualStructure.tree.treeNodeByKeyIndex, views.globalActivityViews,
                        new Program.CalendarVersionColor(
                                activities,
                                calendarVersions,
                                calendarViews));

                    break;

                case 3:

                    // Each activity's constraint tag picks a fixed colour from
                    // ActivityConstraintColors.
                    TypedIndexArray<ActivityConstraint> activityConstraints =
                            inputsOutputs.inputs.activityConstraints;

                    applyActivityColors(networkRenderInputs,
                        visualStructure.tree.treeNodeByKeyIndex, views.globalActivityViews,
                        new Program.ActivityConstraintColor(activityConstraints));

                    break;

                // Date modes colour the actual dates, else the remaining early dates of the forward
                // pass, in minutes from the base date.
                case 4:
                    // The actual start is used where one is recorded, else the remaining early
                    // start; negative minutes are painted gray.
                    Annotations.TimeColorer timeColorer = views.timeColorer;
                    TypedIndexArray<int> actRemEarlyStarts =
                        inputsOutputs.outputs.forwardPass.actRemEarlyStarts;
                    TypedIndexArray<ActivityInputs> activities1 = inputsOutputs.inputs.activities;

                    applyActivityColors(networkRenderInputs,
                            visualStructure.tree.treeNodeByKeyIndex, views.globalActivityViews,
                            new Program.ActualStartDateColor(
                                    baseDate,
                                    timeColorer,
                                    actRemEarlyStarts,
                                    activities1));

                    break;

                case 5:

                    // Reuses the variable declared in case 4: switch sections share one scope in
                    // C#, but it is not assigned on this path, so the assignment is repeated.
                    timeColorer = views.timeColorer;
                    TypedIndexArray<int> actRemEarlyFinishes =
                                inputsOutputs.outputs.forwardPass.actRemEarlyFinishes;

                    TypedIndexArray<ActivityInputs> activities2 = inputsOutputs.inputs.activities;

                    applyActivityColors(networkRenderInputs,
                            visualStructure.tree.treeNodeByKeyIndex, views.globalActivityViews,
                            new Program.ActualFinishDateColor(
                                    baseDate,
                                    timeColorer,
                                    actRemEarlyFinishes,
                                    activities2));

                    break;
            }
        }

        /// <summary>
        /// Writes one label per vertex by networkState.labelsMode: tag 0 is blank, 1 gives activity
        /// codes and 2 gives codes with names. Chains show their first and last activity, and the
        /// root shows a fixed finish label.
        /// </summary>
        public static void updateVertexLabels<TResult>(
            Types.UnifiedSchedule<TResult> unifiedSchedule, Annotations.NetworkViewState networkState,
            ScheduleStructure.VisualStructure visualStructure, 
            ScheduleCaching.CachedScheduleInputsAndOutputs inputsOutputs, Types.ScheduleSnapshot[] others)

        {
            Da.Shared.NetworkRenderInputs networkRenderInputs = visualStructure.networkRenderInputs;
            TypedIndexArray<Trees.TreeNode> treeNodeByKeyIndex = visualStructure.tree.treeNodeByKeyIndex;
            Da.Shared.VertexData[] vertexDatas = networkRenderInputs.VertexData;
            Da.Shared.LabelsMode labelsMode = networkState.labelsMode;
            TypedIndexArray<string> activityIds = unifiedSchedule.network.activityCodes;
            TypedIndexArray<string> activityNames = unifiedSchedule.network.activityNames;
            // Name indices go through heldValues, so an activity missing at this point is named
            // from another snapshot. activityNames is indexed by these indices, not by activity.
            TypedIndexArray<int> activityNameIndices = heldValues(inputsOutputs, inputsOutputs.inputs.activityNames, others, o => o.activityName);
            // Chain labels are cached on the view state across calls. Code labels are keyed by
            // first and last activity; full labels are also keyed by chain length.
            Dictionary<ValueTuple<int, int>, string> chainLabelsCache = networkState.chainLabels;
            Dictionary<ValueTuple<int, int, int>, string> chainLabelsCache2 = networkState.chainFullLabels;

            for (int i = 0; i < vertexDatas.Length; i++)
            {
                VertexData vData = vertexDatas[i];
                // Vertex i and tree node i describe the same node, so both arrays must have the
                // same order and at least as many tree nodes as vertices.
                Trees.TreeNode treeNode = treeNodeByKeyIndex.rawArrayUnsafe[i];
                Trees.NodeType tag = treeNode.nodeType;
                string label;

                switch (tag.Tag)
                {

                    case 1:
                    {
                        Trees.NodeType.SimpleChain simpleChain = (Trees.NodeType.SimpleChain)tag;

                        Trees.ChainLink[] links = simpleChain.item;
                        // A chain is labelled only by its ends, so links must hold at least one
                        // element for these reads.
                        int indexOfFirst = links[0].activity;
                        int indexOfLast = links[links.Length - 1].activity;

                        switch (labelsMode.Tag)
                        {
                            case 1:
                            {
                                ValueTuple<int, int> tuple2 = new ValueTuple<int, int>(indexOfFirst, indexOfLast);

                                // Tag 1 of a value option is ValueSome, so a cached label is
                                // reused without rebuilding the string.
                                FSharpValueOption<string> valueOption = UtilFs.General.TryGet(chainLabelsCache, tuple2);

                                if (valueOption.Tag == 1)
                                {
                                    label = valueOption.Item;
                                    break;
                                }

                                // Two links join with " and ". Longer chains show how many middle
                                // links are hidden, so five links give "first ... 3 ... last".
                                string middle = links.Length == 2
                                    ? " and "
                                    : $" ... {links.Length - 2} ... ";

                                string str3 = activityIds.rawArrayUnsafe[indexOfFirst] + middle
                                    + activityIds.rawArrayUnsafe[indexOfLast];

                                // Stored so later vertices and later calls with the same ends find
                                // it.
                                chainLabelsCache[tuple2] = str3;
                                label = str3;
                                break;
                            }

                            case 2:
                            {
                                // These are name indices, not activities; they index activityNames
                                // in the label built below.
                                int vId1 = activityNameIndices.rawArrayUnsafe[indexOfFirst];
                                int vId2 = activityNameIndices.rawArrayUnsafe[indexOfLast];
                                ValueTuple<int, int, int> valueTuple2 =
                                    new ValueTuple<int, int, int>(indexOfFirst, links.Length, indexOfLast);

                                FSharpValueOption<string> valueOption2 = UtilFs.General.TryGet(chainLabelsCache2, valueTuple2);

                                if (valueOption2.Tag == 1)
                                {
                                    label = valueOption2.Item;
                                    break;
                                }

                                string middle = links.Length == 2
                                    ? " and "
                                    : $" ... {links.Length - 2} ... ";

                                // For example, ends A1 and A4 of a four-link chain named Dig and
                                // Pour give "A1: Dig ... 2 ... A4: Pour".
                                string str14 =
                                    $"{activityIds.rawArrayUnsafe[indexOfFirst]}: {activityNames.rawArrayUnsafe[vId1]}{middle}{activityIds.rawArrayUnsafe[indexOfLast]}: {activityNames.rawArrayUnsafe[vId2]}";

                                chainLabelsCache2[valueTuple2] = str14;
                                label = str14;
                                break;
                            }

                            case 0:
                            default:
                                label = "";
                                break;
                        }
                        break;
                    }

                    case 0:
                    default:
                    {
                        // Tag 0 and any tag not matched above are read as a single activity node.
                        Trees.NodeType.Activity activity = (Trees.NodeType.Activity)tag;

                        switch (labelsMode.Tag)
                        {
                            case 1:
                                label = activityIds.rawArrayUnsafe[activity.item];
                                break;

                            case 2:
                                string idString6 = activityIds.rawArrayUnsafe[activity.item];
                                string str15 = ": ";
                                int activityNameIndex = activityNameIndices.rawArrayUnsafe[activity.item];
                                string nameString2 = activityNames.rawArrayUnsafe[activityNameIndex];

                                label = idString6 + str15 + nameString2;
                                break;

                            case 0:
                            default:
                                label = "";
                                break;
                        }
                        break;
                    }

                    // The root stands for the project's finish.
                    case 2:

                        // Root labels are fixed text and need no cache.
                        switch (labelsMode.Tag)
                        {
                            case 1:
                                label = "FIN";
                                break;

                            case 2:
                                label = "FIN: [Project Finish]";
                                break;

                            case 0:
                            default:
                                label = "";
                                break;
                        }
                        break;

                }

                // Every vertex gets a label, blank included, so text from a previous mode is
                // always overwritten.
                vData.label = label;
            }
        }

    /// <summary>
    /// Clears the registered colours, then for each vertex sets the colour of every activity it
    /// shows on that activity's view. It registers the colour or colour set the vertex is drawn
    /// with and stores the returned id in colorSetId.
    /// </summary>
    internal static void applyActivityColors(NetworkRenderInputs rendering, TypedIndexArray<Trees.TreeNode> treeNodesLookup, Annotations.GlobalActivityViews activityViews, FSharpFunc<int, Color> colorSetIdLookup)
    {
        // Colour set ids are handed out afresh on each pass, so ids from an earlier pass must not
        // be kept.
        rendering.ClearRegisteredColors();
        VertexData[] vertices = rendering.VertexData;
        for (int index = 0; index < vertices.Length; index++)
        {
            VertexData vertex = vertices[index];
            Trees.TreeNode treeNode = treeNodesLookup.rawArrayUnsafe[index];
            int colorSetId;
            var matchValue = treeNode.nodeType;
            switch (matchValue.Tag)
            {
                case Trees.NodeType.Tags.SimpleChain:
                    {
                        Trees.ChainLink[] links = ((Trees.NodeType.SimpleChain)matchValue).item;
                        foreach (var link in links)
                        {
                            // Each link's activity view gets its own colour, even though the
                            // vertex itself shows at most three.
                            activityViews.GetActivityView(FSharpValueOption<int>.NewValueSome(link.activity)).Color = colorSetIdLookup.Invoke(link.activity);
                        }

                        // The lookup is called again for the ends rather than reusing the loop's
                        // results, so it must give the same colour for the same activity.
                        Color firstLinkColor = colorSetIdLookup.Invoke(links[0].activity);
                        Color lastLinkColor = colorSetIdLookup.Invoke(links[links.Length - 1].activity);
                        // Different ends give a two-colour set running from first to last.
                        if (!firstLinkColor.Equals(lastLinkColor, LanguagePrimitives.GenericEqualityComparer))
                        {
                            colorSetId = rendering.RegisterColorSet(firstLinkColor, lastLinkColor);
                        }
                        else
                        {
                            // With equal ends, the links after the first are searched for the
                            // first colour that differs from it. For colours red, red, blue, red
                            // this finds blue and registers red, blue, red.
                            FSharpOption<Color> possiblyDifferentInteriorColor = SeqModule.TryFind<Color>(new DiffersFromFirstColor(firstLinkColor), SeqModule.Map<Trees.ChainLink, Color>(new ChainLinkColor(colorSetIdLookup), SeqModule.Skip<Trees.ChainLink>(1, links)));
                            if (possiblyDifferentInteriorColor != null)
                            {
                                Color differentInteriorColor = possiblyDifferentInteriorColor.Value;
                                colorSetId = rendering.RegisterColorSet(firstLinkColor, differentInteriorColor, lastLinkColor);
                            }
                            else
                            {
                                // All links share one colour, so the chain is drawn plain, like a
                                // single activity.
                                colorSetId = rendering.RegisterColor(firstLinkColor);
                            }
                        }
                        break;
                    }
                case Trees.NodeType.Tags.Activity:
                    {
                        var activityId = ((Trees.NodeType.Activity)matchValue).item;
                        Color color = colorSetIdLookup.Invoke(activityId);
                        activityViews.GetActivityView(FSharpValueOption<int>.NewValueSome(activityId)).Color = color;
                        colorSetId = rendering.RegisterColor(color);
                        break;
                    }
                default:
                    {
                        // Any other node type, such as the root, is drawn gray and touches no
                        // activity view.
                        colorSetId = rendering.RegisterColor(Helpers.Colors.gray);
                        break;
                    }
            }
            vertex.colorSetId = colorSetId;
        }
    }

        /// <summary>
        /// Adapts the activity lookup to chain links for the Seq.map in applyActivityColors.
        /// </summary>
        [Serializable]
        internal sealed class ChainLinkColor : FSharpFunc<Trees.ChainLink, Color> {
            public FSharpFunc<int, Color> colorSetIdLookup;

            [DebuggerNonUserCode]
            internal ChainLinkColor(FSharpFunc<int, Color> colorSetIdLookup) {
                this.colorSetIdLookup = colorSetIdLookup;
            }

            /// <summary>
            /// The colour is chosen only by the link's activity value, through the supplied lookup.
            /// </summary>
            public override Color Invoke(Trees.ChainLink chainLink)
                => colorSetIdLookup.Invoke(chainLink.activity);
        }

        /// <summary>
        /// Predicate for Seq.tryFind that is true for any colour not equal to the chain's first
        /// colour under F# generic equality.
        /// </summary>
        [Serializable]
        internal sealed class DiffersFromFirstColor : FSharpFunc<Color, bool> {
            public Color firstColor;

            [DebuggerNonUserCode]
            internal DiffersFromFirstColor(Color firstColor) {
                this.firstColor = firstColor;
            }

            public override bool Invoke(Color color)
                => !color.Equals(firstColor, LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Lookup for colour mode 0 and unknown modes; it ignores the activity and always gives
        /// gray.
        /// </summary>
        [Serializable]
        internal sealed class GrayColor : FSharpFunc<int, Color> {
            [DebuggerNonUserCode]
            internal GrayColor() {
            }

            public override Color Invoke(int actId)
                => Helpers.Colors.gray;

            /// <summary>
            /// One shared instance serves every call, since the class holds no state.
            /// </summary>
            internal static readonly GrayColor Instance = new GrayColor();
        }

        [Serializable]
        internal sealed class WbsNodeColor : FSharpFunc<int, Color> {
            /// <summary>
            /// Indexed by activity, this holds the WBS node index each activity belongs to, values
            /// borrowed from other snapshots included.
            /// </summary>
            public TypedIndexArray<int> wbsNodeIds;
            public TypedIndexArray<WbsTrees.WbsNodeView> wbsNodeViews;

            [DebuggerNonUserCode]
            internal WbsNodeColor(TypedIndexArray<int> wbsNodeIds, TypedIndexArray<WbsTrees.WbsNodeView> wbsNodeViews) {
                this.wbsNodeIds = wbsNodeIds;
                this.wbsNodeViews = wbsNodeViews;
            }

            /// <summary>
            /// Three lookups are chained: the activity id gives a WBS node id, that node the node
            /// whose colour it takes (colorNodeId, by the tree's expansion), and that node's view the colour.
            /// </summary>
            public override Color Invoke(int actId) {
                int wbsNodeId = wbsNodeIds.rawArrayUnsafe[actId];
                return wbsNodeViews.rawArrayUnsafe[wbsNodeViews.rawArrayUnsafe[wbsNodeId].vm.colorNodeId].vm.color;
            }
        }

        [Serializable]
        internal sealed class CalendarVersionColor : FSharpFunc<int, Color> {
            public TypedIndexArray<ActivityInputs> activities;
            public TypedIndexArray<Types.UnifiedCalendarVersion> calendarVersions;
            public TypedIndexArray<Types.CalendarView> calendarVersionViews;

            [DebuggerNonUserCode]
            internal CalendarVersionColor(TypedIndexArray<ActivityInputs> activities, TypedIndexArray<Types.UnifiedCalendarVersion> calendarVersions, TypedIndexArray<Types.CalendarView> calendarVersionViews) {
                this.activities = activities;
                this.calendarVersions = calendarVersions;
                this.calendarVersionViews = calendarVersionViews;
            }

            /// <summary>
            /// Three lookups are chained: activity to calendar id, calendar version to its id, then
            /// that id to a view's gws colour. Each id must lie within the next array.
            /// </summary>
            public override Color Invoke(int actId) {
                int calendarId = activities.rawArrayUnsafe[actId].calendarId;
                int collectionId = calendarVersions.rawArrayUnsafe[calendarId].id;
                return calendarVersionViews.rawArrayUnsafe[collectionId].gws;
            }
        }

        /// <summary>
        /// Maps an activity's constraint to a colour. Tags 1 to 4 and 7 each have their own colour,
        /// and tag 0 or any other unmatched tag falls to asap.
        /// </summary>
        [Serializable]
        internal sealed class ActivityConstraintColor : FSharpFunc<int, Color> {
            public TypedIndexArray<ActivityConstraint> activityConstraints;

            [DebuggerNonUserCode]
            internal ActivityConstraintColor(TypedIndexArray<ActivityConstraint> activityConstraints) {
                this.activityConstraints = activityConstraints;
            }

            public override Color Invoke(int actId) {
                ActivityConstraint constraint = this.activityConstraints.rawArrayUnsafe[actId];
                switch (constraint.Tag) {
                    case 1:
                        return Annotations.ActivityConstraintColors.startOn;
                    case 2:
                        return Annotations.ActivityConstraintColors.finishOn;
                    case 3:
                        return Annotations.ActivityConstraintColors.mandatoryStartOn;
                    case 4:
                        return Annotations.ActivityConstraintColors.mandatoryFinishOn;
                    case 5: {
                        var earlyDate = ((ActivityConstraint.EarlyDate)constraint).Item;
                        // An early-date constraint takes the finish-on-or-after colour only for
                        // FinishOnOrAfter; any other kind takes the start-on-or-after colour.
                        return earlyDate.Item1 is EarlyDateConstraint.FinishOnOrAfter
                            ? Annotations.ActivityConstraintColors.finishOnOrAfter
                            : Annotations.ActivityConstraintColors.startOnOrAfter;
                    }
                    case 6: {
                        var lateDate = ((ActivityConstraint.LateDate)constraint).Item;
                        // A late-date constraint with no paired early one is coloured by its own
                        // kind.
                        if (lateDate.Item2.IsNone) {
                            return lateDate.Item1 is LateDateConstraint.FinishOnOrBefore
                                ? Annotations.ActivityConstraintColors.finishOnOrBefore
                                : Annotations.ActivityConstraintColors.startOnOrBefore;
                        }
                        // When an early constraint is paired, the pair is coloured by its early
                        // part, so it looks the same as a plain early-date constraint of that
                        // kind.
                        return lateDate.Item2.Item is EarlyDateConstraint.FinishOnOrAfter
                            ? Annotations.ActivityConstraintColors.finishOnOrAfter
                            : Annotations.ActivityConstraintColors.startOnOrAfter;
                    }
                    case 7:
                        return Annotations.ActivityConstraintColors.alap;
                    default:
                        return Annotations.ActivityConstraintColors.asap;
                }
            }
        }

        /// <summary>
        /// Colours an activity by its start: the actual start when recorded, else the remaining
        /// early start from the forward pass, both in minutes after baseDate.
        /// </summary>
        [Serializable]
        internal sealed class ActualStartDateColor : FSharpFunc<int, Color> {
            public System.DateTime baseDate;
            public Annotations.TimeColorer timeColorer;
            public TypedIndexArray<int> actRemStarts;
            public TypedIndexArray<ActivityInputs> activities;

            [DebuggerNonUserCode]
            internal ActualStartDateColor(System.DateTime baseDate, Annotations.TimeColorer timeColorer, TypedIndexArray<int> actRemStarts, TypedIndexArray<ActivityInputs> activities) {
                this.baseDate = baseDate;
                this.timeColorer = timeColorer;
                this.actRemStarts = actRemStarts;
                this.activities = activities;
            }

            public override Color Invoke(int actId) {
                ActivityInputs act = this.activities.rawArrayUnsafe[actId];
                int dataDate;
                // Int32.MaxValue marks an actual start that is not set, so any smaller value
                // counts as recorded.
                if (act.actualStartR < System.Int32.MaxValue) {
                    dataDate = act.actualStartR;
                } else {
                    dataDate = this.actRemStarts.rawArrayUnsafe[actId];
                }

                int mins = dataDate;
                // Negative minutes give gray without asking the time colorer. Otherwise, for
                // example, 1500 minutes becomes baseDate plus one day and one hour.
                return mins < 0 ? Helpers.Colors.gray : this.timeColorer.GetColor(baseDate.AddMinutes(mins));
            }
        }

        /// <summary>
        /// Applies the same rule as ActualStartDateColor to finishes: the actual finish when it is
        /// below Int32.MaxValue, else the remaining early finish.
        /// </summary>
        [Serializable]
        internal sealed class ActualFinishDateColor : FSharpFunc<int, Color> {
            public System.DateTime baseDate;
            public Annotations.TimeColorer timeColorer;
            public TypedIndexArray<int> actRemFinishes;
            public TypedIndexArray<ActivityInputs> activities;

            [DebuggerNonUserCode]
            internal ActualFinishDateColor(System.DateTime baseDate, Annotations.TimeColorer timeColorer, TypedIndexArray<int> actRemFinishes, TypedIndexArray<ActivityInputs> activities) {
                this.baseDate = baseDate;
                this.timeColorer = timeColorer;
                this.actRemFinishes = actRemFinishes;
                this.activities = activities;
            }

            public override Color Invoke(int actId) {
                ActivityInputs act = this.activities.rawArrayUnsafe[actId];
                int dataDate;
                if (act.actualFinishR < System.Int32.MaxValue) {
                    dataDate = act.actualFinishR;
                } else {
                    dataDate = this.actRemFinishes.rawArrayUnsafe[actId];
                }

                int mins = dataDate;
                // Negative minutes are drawn gray here too, as for starts.
                return mins < 0 ? Helpers.Colors.gray : this.timeColorer.GetColor(baseDate.AddMinutes(mins));
            }
        }
}
