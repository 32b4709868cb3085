/*
 * Serves static lookup data and binding definitions for a WPF view built with Elmish.WPF.
 * getTwoPrevNodes and getTwoNextNodes do work only when the timeline state holds a selected node.
 * wbsNodeBindings defines the bindings of one work-breakdown tree node and reuses itself for every
 * level of children. The revision key arrays each come with a label array, built at type
 * initialisation by mapping revisionKeyLabel over the keys.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Controls;
using Da.Shared;
using Da.Views;
using Elmish.WPF;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Da
{
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static partial class Program
    {
        // ---------------------- static helpers --------------------
        public static ElementHandle emptyHandle => emptyElementHandle;

        /// <summary>
        /// Expression-bodied, so each read evaluates allLabelsModes again instead of keeping its
        /// own stored value; the two properties below behave the same way.
        /// </summary>
        public static LabelsMode[] labelModes => allLabelsModes;

        public static ColorsMode[] colorModes => allColorsModes;

        public static TimelinePartitionScheme[] partitionSchemes => allPartitionSchemes;

        /// <summary>
        /// Yields ValueNone when no timeline node is selected. Otherwise the up to two rows shown
        /// before the selected one in the timeline list, the nearest first.
        /// </summary>
        public static FSharpValueOption<TimelineNode[]> getTwoPrevNodes<a>(
            SuperListBoxController listBox,
            Annotations.DatasetModel<a> datasetModel
        ) {
            // ValueOption.Map calls the supplier only when selectedNode is ValueSome, passing it
            // the selected node. A ValueNone selection comes back as ValueNone and never reaches
            // listBox.
            return ValueOption.Map(new TimelineNodeSupplier1<a>(listBox, datasetModel), datasetModel.timelineState.selectedNode);
        }

        /// <summary>
        /// Mirrors getTwoPrevNodes: the up to two rows shown after the selected one, the nearest
        /// first.
        /// </summary>
        public static FSharpValueOption<TimelineNode[]> getTwoNextNodes<a>(
            SuperListBoxController listBox,
            Annotations.DatasetModel<a> datasetModel
        ) {
            // The same Map pattern as getTwoPrevNodes, with TimelineNodeSupplier2 in place of
            // TimelineNodeSupplier1.
            return ValueOption.Map(new TimelineNodeSupplier2<a>(listBox, datasetModel), datasetModel.timelineState.selectedNode);
        }

        // ---------------------- master WBS bindings --------------------
        public static FSharpList<Binding<Tuple<a, WbsTrees.WbsNodeView>, Msg>> wbsNodeBindings<a>()
        {
            // Empty tail that ends the binding list built below.
            var listNil = FSharpList<Binding<Tuple<a, WbsTrees.WbsNodeView>, Msg>>.Empty;
            // "Children" turns each child in node.children into a (parent's Item1, child) pair, so
            // the outer value of type a is carried unchanged to every depth. Children are keyed by
            // node.id, and a child's message is forwarded as is, with the id dropped. Their
            // bindings come from calling wbsNodeBindings again, inside a Unit function, so the
            // list is built only when that function is invoked.
            var listBndsChildren = FSharpList<Binding<Tuple<a, WbsTrees.WbsNodeView>, Msg>>.Cons(
                Binding.subModelSeq<Tuple<a, WbsTrees.WbsNodeView>, WbsTrees.WbsNodeView[], WbsTrees.WbsNodeView, Tuple<a, WbsTrees.WbsNodeView>, int, Msg, Msg>(
                    FSharpFunc<Tuple<a, WbsTrees.WbsNodeView>, WbsTrees.WbsNodeView[]>.FromConverter(t => t.Item2.children),
                    FSharpFunc<Tuple<Tuple<a, WbsTrees.WbsNodeView>, WbsTrees.WbsNodeView>, Tuple<a, WbsTrees.WbsNodeView>>.FromConverter(t => new Tuple<a, WbsTrees.WbsNodeView>(t.Item1.Item1, t.Item2)),
                    FSharpFunc<Tuple<a, WbsTrees.WbsNodeView>, int>.FromConverter(t => t.Item2.node.id),
                    FSharpFunc<Tuple<int, Msg>, Msg>.FromConverter(t => t.Item2),
                    FSharpFunc<Unit, FSharpList<Binding<Tuple<a, WbsTrees.WbsNodeView>, Msg>>>.FromConverter(_ => wbsNodeBindings<a>())
                ).Invoke("Children"),
                FSharpList<Binding<Tuple<a, WbsTrees.WbsNodeView>, Msg>>.Cons(
                    Binding.oneWay<Tuple<a, WbsTrees.WbsNodeView>, int, Msg>(
                        FSharpFunc<Tuple<a, WbsTrees.WbsNodeView>, int>.FromConverter(t => t.Item2.node.depth)
                    ).Invoke("Depth"),
                    listNil));
            // Binding order in the list is Code, IsExpanded, ToggleExpansionCommand, VM, Children,
            // Depth. IsExpanded reads vm.IsExpanded, and each write from the view dispatches
            // SetNodeExpansion with the node id and the new value. The toggle command sends the
            // negation of the current vm.IsExpanded, so a collapsed node (false) sends true.
            var listBndsCmds = FSharpList<Binding<Tuple<a, WbsTrees.WbsNodeView>, Msg>>.Cons(
                Binding.oneWay<Tuple<a, WbsTrees.WbsNodeView>, string, Msg>(
                    FSharpFunc<Tuple<a, WbsTrees.WbsNodeView>, string>.FromConverter(t => t.Item2.code)
                ).Invoke("Code"),
                FSharpList<Binding<Tuple<a, WbsTrees.WbsNodeView>, Msg>>.Cons(
                    Binding.twoWay<Tuple<a, WbsTrees.WbsNodeView>, bool, Msg>(
                        FSharpFunc<Tuple<a, WbsTrees.WbsNodeView>, bool>.FromConverter(t => t.Item2.vm.IsExpanded),
                        FSharpFunc<bool, FSharpFunc<Tuple<a, WbsTrees.WbsNodeView>, Msg>>.FromConverter(
                            isExpanded => FSharpFunc<Tuple<a, WbsTrees.WbsNodeView>, Msg>.FromConverter(
                                t => Msg.NewSetNodeExpansion(t.Item2.node.id, isExpanded))),
                        null
                    ).Invoke("IsExpanded"),
                    FSharpList<Binding<Tuple<a, WbsTrees.WbsNodeView>, Msg>>.Cons(
                        Binding.cmd<Tuple<a, WbsTrees.WbsNodeView>, Msg>(
                            FSharpFunc<Tuple<a, WbsTrees.WbsNodeView>, Msg>.FromConverter(t => Msg.NewSetNodeExpansion(t.Item2.node.id, !t.Item2.vm.IsExpanded)),
                            null
                        ).Invoke("ToggleExpansionCommand"),
                        FSharpList<Binding<Tuple<a, WbsTrees.WbsNodeView>, Msg>>.Cons(
                            Binding.oneWay<Tuple<a, WbsTrees.WbsNodeView>, WbsTrees.WbsNodeVM, Msg>(
                                FSharpFunc<Tuple<a, WbsTrees.WbsNodeView>, WbsTrees.WbsNodeVM>.FromConverter(t => t.Item2.vm)
                            ).Invoke("VM"),
                            listBndsChildren))));

            // The head of the list carries all six bindings, since listBndsChildren was consed on
            // as the tail.
            return listBndsCmds;
        }

        // ---------------------- section editor -------------------------
        public static RevisionKey[] networkRevisedKeys { get; } = new RevisionKey[] {
            RevisionKey.FloatBefore, RevisionKey.FloatAfter,
            RevisionKey.NumAddedActivities, RevisionKey.NumRemovedActivities,
            RevisionKey.NumAddedRelationships, RevisionKey.NumRemovedRelationships
        };

        /// <summary>
        /// Static property initialisers run in declaration order, so networkRevisedKeys is already
        /// filled here. Moving this line above it would pass null to Select, and type
        /// initialisation would throw. Labels keep key order: six keys give six labels.
        /// </summary>
        public static String[] networkRevisedKeyLabels { get; } = networkRevisedKeys.Select(revisionKeyLabel).ToArray();

        internal static RevisionKey[] networkOtherKeys { get; }

        internal static String[] networkOtherKeyLabels { get; }

        /// <summary>
        /// A single key, so the matching label array has exactly one entry.
        /// </summary>
        public static RevisionKey[] calendarDefinitionRevisedKeys { get; } = new RevisionKey[] {
            RevisionKey.NumActivitiesOnCalendarAfter
        };

        /// <summary>
        /// One label per calendar key, in the same order.
        /// </summary>
        public static String[] calendarDefinitionRevisedKeyLabels { get; } = calendarDefinitionRevisedKeys.Select(revisionKeyLabel).ToArray();

        internal static RevisionKey[] calendarDefinitionOtherKeys { get; }

        internal static String[] calendarDefinitionOtherKeyLabels { get; }

        /// <summary>
        /// Five keys. Unlike the network set, this one adds the delta, its absolute value and the
        /// activity id.
        /// </summary>
        public static RevisionKey[] forecastDurationChangedKeys { get; } = new RevisionKey[] {
            RevisionKey.FloatBefore, RevisionKey.FloatAfter,
            RevisionKey.Delta, RevisionKey.DeltaAbsValue, RevisionKey.ActivityId
        };

        /// <summary>
        /// Built by the same Select mapping, so index i of the labels names index i of
        /// forecastDurationChangedKeys.
        /// </summary>
        public static String[] forecastDurationChangedKeyLabels { get; } = forecastDurationChangedKeys.Select(revisionKeyLabel).ToArray();

        internal static RevisionKey[] forecastDurationOtherKeys { get; }

        internal static String[] forecastDurationOtherKeyLabels { get; }

        /// <summary>
        /// Three keys: float before, float after and the activity id.
        /// </summary>
        public static RevisionKey[] activityBeforeAfterFloatKeys { get; } = new RevisionKey[] {
            RevisionKey.FloatBefore, RevisionKey.FloatAfter, RevisionKey.ActivityId
        };

        /// <summary>
        /// Same key order as activityBeforeAfterFloatKeys, giving three labels.
        /// </summary>
        public static String[] activityBeforeAfterFloatLabels { get; } = activityBeforeAfterFloatKeys.Select(revisionKeyLabel).ToArray();

        internal static RevisionKey[] activityFloatOtherKeys { get; }

        internal static String[] activityFloatOtherKeyLabels { get; }

        /// <summary>
        /// The same first four keys as forecastDurationChangedKeys, without ActivityId.
        /// </summary>
        public static RevisionKey[] lagChangedKeys { get; } = new RevisionKey[] {
            RevisionKey.FloatBefore, RevisionKey.FloatAfter, RevisionKey.Delta, RevisionKey.DeltaAbsValue
        };

        /// <summary>
        /// Four labels, mapped from lagChangedKeys in order.
        /// </summary>
        public static String[] lagChangedKeyLabels { get; } = lagChangedKeys.Select(revisionKeyLabel).ToArray();

        internal static RevisionKey[] lagOtherKeys { get; }

        internal static String[] lagOtherKeyLabels { get; }
    }
}
