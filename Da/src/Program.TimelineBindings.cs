/*
 * Supplies the function objects that the timeline view's Elmish.WPF bindings use to read display
 * values from the model and to turn view input back into Msg values. Most take a state tuple,
 * either (model, dataset) or ((model, dataset), RevisionSortKeys), and return a value to show;
 * others take a view value plus that state and return a Msg. The sort-key closures come in getter
 * and setter pairs per slot: gbe, gbf and gbg are read as a selected key index and an ascending
 * flag, and written back as slots 1, 2 and 3. Index getters and setters share lagChangedKeys and
 * partitionSchemes, so an index only means the same entry while both sides use the same array.
 * Lookahead registration fills three shared collections that have to be filled together.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Elmish;
using Elmish.WPF;
using System.Collections.Concurrent;
using Microsoft.FSharp.Reflection;
using static Microsoft.FSharp.Core.LanguagePrimitives;
using Controls;
using Da;
using Da.Shared;
using Microsoft.FSharp.Quotations;

namespace Da
{
    public static partial class Program
    {
        internal sealed partial class ty<a, b> : OptimizedClosures.FSharpFunc<bool, Tuple<Tuple<a, b>, TimelineModule.RevisionSortKeys>, Msg>
        {
            /// <summary>
            /// Turns the ascending flag from the view into a direction message for sort slot 2,
            /// tagged with ActivityNameChangedKind; the state argument is not read. true gives
            /// Ascending and false gives Descending.
            /// </summary>
            public override Msg Invoke(bool isAsc, Tuple<Tuple<a, b>, TimelineModule.RevisionSortKeys> state)
            {
                Da.Shared.RevisionKeyDirection direction = isAsc ? Da.Shared.RevisionKeyDirection.Ascending : Da.Shared.RevisionKeyDirection.Descending;
                return Program.Msg.NewChangeRevisionSortKeyDirection(SyntheticEventKind.ActivityNameChangedKind, 2, direction);
            }

            /// <summary>
            /// Holds no fields, so one shared instance serves every use; the other static instances
            /// below rely on the same fact.
            /// </summary>
            internal static readonly ty<a, b> ctl = new ty<a, b>();
        }

        [System.Serializable]
        internal sealed class tz<TModel, TDataset> : FSharpFunc<Tuple<Tuple<TModel, TDataset>, TimelineModule.RevisionSortKeys>, string[]>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal tz()
            {
            }

            /// <summary>
            /// Returns the same lagChangedKeyLabels array whatever the state. Label positions line
            /// up with the indexes that ua, uf and uk compute over lagChangedKeys, so the two
            /// arrays must keep the same order and length.
            /// </summary>
            public override string[] Invoke(Tuple<Tuple<TModel, TDataset>, TimelineModule.RevisionSortKeys> state)
            {
                return Program.lagChangedKeyLabels;
            }

            internal static readonly tz<TModel, TDataset> ctm = new tz<TModel, TDataset>();
        }

        [System.Serializable]
        internal sealed class ua<TModel, TDataset> : FSharpFunc<Tuple<Tuple<TModel, TDataset>, TimelineModule.RevisionSortKeys>, int>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal ua()
            {
            }

            /// <summary>
            /// Finds where the key selected in slot gbe sits in lagChangedKeys. F#'s
            /// Array.findIndex raises KeyNotFoundException when nothing matches, so the selected
            /// key must be one of lagChangedKeys. With lagChangedKeys [K0, K1, K2] and gbe holding
            /// (K1, Ascending), the result is 1.
            /// </summary>
            public override int Invoke(Tuple<Tuple<TModel, TDataset>, TimelineModule.RevisionSortKeys> tupledArg)
            {
                TimelineModule.RevisionSortKeys sortKeys = tupledArg.Item2;
                // A new ub is allocated per call because the predicate has to capture this call's
                // sortKeys.
                return ArrayModule.FindIndex<Da.Shared.RevisionKey>(new ub(sortKeys), Program.lagChangedKeys);
            }

            internal static readonly ua<TModel, TDataset> ctn = new ua<TModel, TDataset>();
        }

        [System.Serializable]
        internal sealed class ub : FSharpFunc<Da.Shared.RevisionKey, bool>
        {
            /// <summary>
            /// Sort keys captured from the caller; only gbe's key is read.
            /// </summary>
            public TimelineModule.RevisionSortKeys sortKeys;

            [System.Diagnostics.DebuggerNonUserCode]
            internal ub(TimelineModule.RevisionSortKeys sortKeys)
            {
                this.sortKeys = sortKeys;
            }

            public override bool Invoke(Da.Shared.RevisionKey key)
            {
                // gbe pairs a key (Item1) with its direction (Item2). Only the key is compared, so
                // the direction has no effect on which index is found.
                Da.Shared.RevisionKey selectedKey = sortKeys.gbe.Item1;
                // F#'s generic equality comparer gives structural equality for F# union and record
                // types, not reference identity.
                return key.Equals(selectedKey, GenericEqualityComparer);
            }
        }

        [System.Serializable]
        internal sealed class uc<TModel, TDataset> : OptimizedClosures.FSharpFunc<int, Tuple<Tuple<TModel, TDataset>, TimelineModule.RevisionSortKeys>, Msg>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal uc()
            {
            }

            /// <summary>
            /// Maps a position chosen in the view back to a key and sends it for slot 1, the slot
            /// that ua reads from gbe. idx is used directly as an array index, so it has to lie
            /// inside lagChangedKeys; -1 would throw IndexOutOfRangeException.
            /// </summary>
            public override Msg Invoke(int idx, Tuple<Tuple<TModel, TDataset>, TimelineModule.RevisionSortKeys> state)
            {
                return Program.Msg.NewChangeRevisionSortKey(SyntheticEventKind.LagChangedKind, 1, Program.lagChangedKeys[idx]);
            }

            internal static readonly uc<TModel, TDataset> cto = new uc<TModel, TDataset>();
        }

        [System.Serializable]
        internal sealed class ud<TModel, TDataset> : FSharpFunc<Tuple<Tuple<TModel, TDataset>, TimelineModule.RevisionSortKeys>, bool>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal ud()
            {
            }

            /// <summary>
            /// Reports whether slot gbe is sorted ascending; any other direction reads as false.
            /// </summary>
            public override bool Invoke(Tuple<Tuple<TModel, TDataset>, TimelineModule.RevisionSortKeys> tupledArg)
            {
                TimelineModule.RevisionSortKeys sortKeys = tupledArg.Item2;
                Da.Shared.RevisionKeyDirection direction = sortKeys.gbe.Item2;
                return direction.Equals(Da.Shared.RevisionKeyDirection.Ascending, GenericEqualityComparer);
            }

            internal static readonly ud<TModel, TDataset> ctp = new ud<TModel, TDataset>();
        }

        [System.Serializable]
        internal sealed class ue<TModel, TDataset> : OptimizedClosures.FSharpFunc<bool, Tuple<Tuple<TModel, TDataset>, TimelineModule.RevisionSortKeys>, Msg>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal ue()
            {
            }

            /// <summary>
            /// Writes the flag back for slot 1 with LagChangedKind. ud reads the same slot, so
            /// sending true produces Ascending, which ud then reads back as true.
            /// </summary>
            public override Msg Invoke(bool isAsc, Tuple<Tuple<TModel, TDataset>, TimelineModule.RevisionSortKeys> state)
            {
                Da.Shared.RevisionKeyDirection direction = isAsc ? Da.Shared.RevisionKeyDirection.Ascending : Da.Shared.RevisionKeyDirection.Descending;
                return Program.Msg.NewChangeRevisionSortKeyDirection(SyntheticEventKind.LagChangedKind, 1, direction);
            }

            internal static readonly ue<TModel, TDataset> ctq = new ue<TModel, TDataset>();
        }

        [System.Serializable]
        internal sealed class uf<TModel, TDataset> : FSharpFunc<Tuple<Tuple<TModel, TDataset>, TimelineModule.RevisionSortKeys>, int>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal uf()
            {
            }

            /// <summary>
            /// Same lookup as ua, but over slot gbf, which uh writes as slot 2; the matched key
            /// must likewise be present in lagChangedKeys or findIndex throws.
            /// </summary>
            public override int Invoke(Tuple<Tuple<TModel, TDataset>, TimelineModule.RevisionSortKeys> tupledArg)
            {
                TimelineModule.RevisionSortKeys sortKeys = tupledArg.Item2;
                return ArrayModule.FindIndex<Da.Shared.RevisionKey>(new ug(sortKeys), Program.lagChangedKeys);
            }

            internal static readonly uf<TModel, TDataset> ctr = new uf<TModel, TDataset>();
        }

        [System.Serializable]
        internal sealed class ug : FSharpFunc<Da.Shared.RevisionKey, bool>
        {
            public TimelineModule.RevisionSortKeys sortKeys;

            [System.Diagnostics.DebuggerNonUserCode]
            internal ug(TimelineModule.RevisionSortKeys sortKeys)
            {
                this.sortKeys = sortKeys;
            }

            public override bool Invoke(Da.Shared.RevisionKey key)
            {
                // Only gbf's key is compared; its direction is ignored.
                Da.Shared.RevisionKey selectedKey = sortKeys.gbf.Item1;
                return key.Equals(selectedKey, GenericEqualityComparer);
            }
        }

        [System.Serializable]
        internal sealed class uh<TModel, TDataset> : OptimizedClosures.FSharpFunc<int, Tuple<Tuple<TModel, TDataset>, TimelineModule.RevisionSortKeys>, Msg>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal uh()
            {
            }

            /// <summary>
            /// Slot 2 counterpart of uc: idx must be a valid index into lagChangedKeys, and the key
            /// at that position is sent for the slot that uf reads.
            /// </summary>
            public override Msg Invoke(int idx, Tuple<Tuple<TModel, TDataset>, TimelineModule.RevisionSortKeys> state)
            {
                return Program.Msg.NewChangeRevisionSortKey(SyntheticEventKind.LagChangedKind, 2, Program.lagChangedKeys[idx]);
            }

            internal static readonly uh<TModel, TDataset> ctt = new uh<TModel, TDataset>();
        }

        [System.Serializable]
        internal sealed class ui<TModel, TDataset> : FSharpFunc<Tuple<Tuple<TModel, TDataset>, TimelineModule.RevisionSortKeys>, bool>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal ui()
            {
            }

            /// <summary>
            /// Reads the ascending flag of slot gbf, the slot uj writes.
            /// </summary>
            public override bool Invoke(Tuple<Tuple<TModel, TDataset>, TimelineModule.RevisionSortKeys> tupledArg)
            {
                TimelineModule.RevisionSortKeys sortKeys = tupledArg.Item2;
                Da.Shared.RevisionKeyDirection direction = sortKeys.gbf.Item2;
                return direction.Equals(Da.Shared.RevisionKeyDirection.Ascending, GenericEqualityComparer);
            }

            internal static readonly ui<TModel, TDataset> ctu = new ui<TModel, TDataset>();
        }

        [System.Serializable]
        internal sealed class uj<TModel, TDataset> : OptimizedClosures.FSharpFunc<bool, Tuple<Tuple<TModel, TDataset>, TimelineModule.RevisionSortKeys>, Msg>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal uj()
            {
            }

            /// <summary>
            /// Writes the direction for slot 2 with LagChangedKind; true gives Ascending, false
            /// Descending.
            /// </summary>
            public override Msg Invoke(bool isAsc, Tuple<Tuple<TModel, TDataset>, TimelineModule.RevisionSortKeys> state)
            {
                Da.Shared.RevisionKeyDirection direction = isAsc ? Da.Shared.RevisionKeyDirection.Ascending : Da.Shared.RevisionKeyDirection.Descending;
                return Program.Msg.NewChangeRevisionSortKeyDirection(SyntheticEventKind.LagChangedKind, 2, direction);
            }

            internal static readonly uj<TModel, TDataset> ctv = new uj<TModel, TDataset>();
        }

        [System.Serializable]
        internal sealed class uk<TModel, TDataset> : FSharpFunc<Tuple<Tuple<TModel, TDataset>, TimelineModule.RevisionSortKeys>, int>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal uk()
            {
            }

            /// <summary>
            /// Same lookup as ua over slot gbg, which um writes as slot 3.
            /// </summary>
            public override int Invoke(Tuple<Tuple<TModel, TDataset>, TimelineModule.RevisionSortKeys> tupledArg)
            {
                TimelineModule.RevisionSortKeys sortKeys = tupledArg.Item2;
                return ArrayModule.FindIndex<Da.Shared.RevisionKey>(new ul(sortKeys), Program.lagChangedKeys);
            }

            internal static readonly uk<TModel, TDataset> ctw = new uk<TModel, TDataset>();
        }

        [System.Serializable]
        internal sealed class ul : FSharpFunc<Da.Shared.RevisionKey, bool>
        {
            public TimelineModule.RevisionSortKeys sortKeys;

            [System.Diagnostics.DebuggerNonUserCode]
            internal ul(TimelineModule.RevisionSortKeys sortKeys)
            {
                this.sortKeys = sortKeys;
            }

            public override bool Invoke(Da.Shared.RevisionKey key)
            {
                // Only gbg's key is compared, so two entries differing only in direction match the
                // same index.
                Da.Shared.RevisionKey selectedKey = sortKeys.gbg.Item1;
                return key.Equals(selectedKey, GenericEqualityComparer);
            }
        }

        [System.Serializable]
        internal sealed class um<TModel, TDataset> : OptimizedClosures.FSharpFunc<int, Tuple<Tuple<TModel, TDataset>, TimelineModule.RevisionSortKeys>, Msg>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal um()
            {
            }

            /// <summary>
            /// Slot 3 counterpart of uc; the index must lie inside lagChangedKeys.
            /// </summary>
            public override Msg Invoke(int idx, Tuple<Tuple<TModel, TDataset>, TimelineModule.RevisionSortKeys> state)
            {
                return Msg.NewChangeRevisionSortKey(SyntheticEventKind.LagChangedKind, 3, Program.lagChangedKeys[idx]);
            }

            internal static readonly um<TModel, TDataset> ctx = new um<TModel, TDataset>();
        }

        [System.Serializable]
        internal sealed class un<TModel, TDataset> : FSharpFunc<Tuple<Tuple<TModel, TDataset>, TimelineModule.RevisionSortKeys>, bool>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal un()
            {
            }

            /// <summary>
            /// Reads the ascending flag of slot gbg, the slot uo writes.
            /// </summary>
            public override bool Invoke(Tuple<Tuple<TModel, TDataset>, TimelineModule.RevisionSortKeys> tupledArg)
            {
                TimelineModule.RevisionSortKeys sortKeys = tupledArg.Item2;
                Da.Shared.RevisionKeyDirection direction = sortKeys.gbg.Item2;
                return direction.Equals(Da.Shared.RevisionKeyDirection.Ascending, GenericEqualityComparer);
            }

            internal static readonly un<TModel, TDataset> cty = new un<TModel, TDataset>();
        }

        [System.Serializable]
        internal sealed class uo<TModel, TDataset> : OptimizedClosures.FSharpFunc<bool, Tuple<Tuple<TModel, TDataset>, TimelineModule.RevisionSortKeys>, Msg>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal uo()
            {
            }

            /// <summary>
            /// Writes the direction for slot 3; with isAsc false the message carries Descending.
            /// </summary>
            public override Msg Invoke(bool isAsc, Tuple<Tuple<TModel, TDataset>, TimelineModule.RevisionSortKeys> state)
            {
                Da.Shared.RevisionKeyDirection direction = isAsc ? Da.Shared.RevisionKeyDirection.Ascending : Da.Shared.RevisionKeyDirection.Descending;
                return Program.Msg.NewChangeRevisionSortKeyDirection(SyntheticEventKind.LagChangedKind, 3, direction);
            }

            internal static readonly uo<TModel, TDataset> ctz = new uo<TModel, TDataset>();
        }

        [System.Serializable]
        internal sealed class up : OptimizedClosures.FSharpFunc<int, Da.Arrows.Core.Lookahead, Unit>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal up()
            {
            }

            /// <summary>
            /// idx is stored exactly as passed and is not checked against the size of
            /// lookaheadList, so index and list position only agree if the caller passes
            /// consecutive positions from zero.
            /// </summary>
            public override Unit Invoke(int idx, Da.Arrows.Core.Lookahead lookahead)
            {
                // Each lookahead is added to three collections at once: the plain list, its
                // ToString text and its position idx. All three have to stay in step. Registering
                // the same lookahead twice may fail on Add, depending on what lookaheadToString and lookaheadToIndex are.
                Program.lookaheadList.Add(lookahead);
                Program.lookaheadToString.Add(lookahead, lookahead.ToString());
                Program.lookaheadToIndex.Add(lookahead, idx);
                // F# represents unit as null, so null is the unit result.
                return null;
            }

            internal static readonly up cua = new up();
        }

        [System.Serializable]
        internal sealed class uq : FSharpFunc<Tuple<Model, Annotations.DatasetModel<Gantt.GanttViewState>>, System.DateTime>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal uq()
            {
            }

            /// <summary>
            /// Passes renderedInstant from the dataset's timeline state through unchanged; the
            /// model half of the tuple is not read.
            /// </summary>
            public override System.DateTime Invoke(Tuple<Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
            {
                Annotations.DatasetModel<Gantt.GanttViewState> dataset = tupledArg.Item2;
                return dataset.timelineState.renderedInstant;
            }

            internal static readonly uq cub = new uq();
        }

        [System.Serializable]
        internal sealed class ur : FSharpFunc<Tuple<Model, Annotations.DatasetModel<Gantt.GanttViewState>>, System.DateTime>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal ur()
            {
            }

            /// <summary>
            /// Passes renderedTargetFinish through unchanged, read the same way as uq reads
            /// renderedInstant.
            /// </summary>
            public override System.DateTime Invoke(Tuple<Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
            {
                Annotations.DatasetModel<Gantt.GanttViewState> dataset = tupledArg.Item2;
                return dataset.timelineState.renderedTargetFinish;
            }

            internal static readonly ur cuc = new ur();
        }

        [System.Serializable]
        internal sealed class us : FSharpFunc<Tuple<Model, Annotations.DatasetModel<Gantt.GanttViewState>>, double>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal us()
            {
            }

            public override double Invoke(Tuple<Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
            {
                Annotations.DatasetModel<Gantt.GanttViewState> dataset = tupledArg.Item2;
                // A zero size would make the double division return positive infinity, so zero
                // falls back to 1.
                if (dataset.partitioned.timeline.maxPushPullSize == 0)
                {
                    return 1d;
                }
                // maxPushPullSize 4 gives 0.25 and 1 gives 1, so the result stays at or below 1
                // while the size is at least 1.
                return 1d / dataset.partitioned.timeline.maxPushPullSize;
            }

            internal static readonly us cud = new us();
        }

        [System.Serializable]
        internal sealed class ut : FSharpFunc<Tuple<Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Da.Shared.TimelinePartitionScheme[]>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal ut()
            {
            }

            /// <summary>
            /// The scheme list is fixed; uu's index and uw's lookup both count positions in this
            /// same array.
            /// </summary>
            public override Da.Shared.TimelinePartitionScheme[] Invoke(Tuple<Model, Annotations.DatasetModel<Gantt.GanttViewState>> state)
            {
                return Program.partitionSchemes;
            }

            internal static readonly ut cue = new ut();
        }

        [System.Serializable]
        internal sealed class uu : FSharpFunc<Tuple<Model, Annotations.DatasetModel<Gantt.GanttViewState>>, int>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal uu()
            {
            }

            /// <summary>
            /// Finds the position of the dataset's current partition scheme in partitionSchemes.
            /// Array.findIndex throws KeyNotFoundException if that scheme is not in the array. With
            /// schemes [S0, S1] and current S1, the result is 1.
            /// </summary>
            public override int Invoke(Tuple<Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
            {
                Annotations.DatasetModel<Gantt.GanttViewState> dataset = tupledArg.Item2;
                return ArrayModule.FindIndex<Da.Shared.TimelinePartitionScheme>(new uv(dataset), Program.partitionSchemes);
            }

            internal static readonly uu cuf = new uu();
        }

        [System.Serializable]
        internal sealed class uv : FSharpFunc<Da.Shared.TimelinePartitionScheme, bool>
        {
            public Annotations.DatasetModel<Gantt.GanttViewState> dataset;

            [System.Diagnostics.DebuggerNonUserCode]
            internal uv(Annotations.DatasetModel<Gantt.GanttViewState> dataset)
            {
                this.dataset = dataset;
            }

            public override bool Invoke(Da.Shared.TimelinePartitionScheme mode)
            {
                // Each candidate scheme is compared structurally with the scheme the dataset's
                // partitioned timeline currently uses.
                Da.Shared.TimelinePartitionScheme current = dataset.partitioned.timeline.partitionScheme;
                return mode.Equals(current, GenericEqualityComparer);
            }
        }

        [System.Serializable]
        internal sealed class uw : OptimizedClosures.FSharpFunc<int, Tuple<Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Msg>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal uw()
            {
            }

            /// <summary>
            /// -1 gives NoOp instead of indexing into the array; any other idx has to lie inside
            /// partitionSchemes. idx 2 sends SetPartitionScheme(partitionSchemes[2]).
            /// </summary>
            public override Msg Invoke(int idx, Tuple<Model, Annotations.DatasetModel<Gantt.GanttViewState>> state)
            {
                if (idx == -1)
                {
                    return Msg.NoOp;
                }
                return Msg.NewSetPartitionScheme(Program.partitionSchemes[idx]);
            }

            internal static readonly uw cug = new uw();
        }

        [System.Serializable]
        internal sealed class ux : FSharpFunc<Tuple<Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Msg>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal ux()
            {
            }

            /// <summary>
            /// Moves the selection one node back. It asks getTwoPrevNodes for nodes before the
            /// current one, selects the first of them centred, and scrolls to the top when there is
            /// at most one to go.
            /// </summary>
            public override Msg Invoke(Tuple<Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
            {
                Model model = tupledArg.Item1;
                Annotations.DatasetModel<Gantt.GanttViewState> dataset = tupledArg.Item2;
                FSharpValueOption<TimelineNode[]> prevNodes = Program.getTwoPrevNodes<Gantt.GanttViewState>(model.timelineController, dataset);
                // Tag 1 is ValueSome; ValueNone goes straight to the scroll-to-top fallback.
                if (prevNodes.Tag == 1)
                {
                    TimelineNode[] nodes = prevNodes.Item;
                    if (nodes.Length > 0)
                    {
                        // Only one node back means nothing further lies before it, so the view is
                        // scrolled to the top and the node is still selected.
                        if (nodes.Length == 1)
                        {
                            model.timelineController.ScrollToTop();
                        }
                        // The first returned node is the one selected, centred in the list. With
                        // the array [A, B], A's Id is the target and B only shows that the list
                        // has more to go.
                        return Msg.NewSelectTimelineNode(FSharpValueOption<ValueTuple<FSharpValueOption<int>, bool, int, SuperListBoxSelectionOffsetMode>>.NewValueSome(new ValueTuple<FSharpValueOption<int>, bool, int, SuperListBoxSelectionOffsetMode>(FSharpValueOption<int>.ValueNone, false, nodes[0].Id, SuperListBoxSelectionOffsetMode.Center)));
                    }
                }
                // Reached for ValueNone or an empty array: there is nothing to select, so only the
                // scroll happens and update receives NoOp.
                model.timelineController.ScrollToTop();
                return Msg.NoOp;
            }

            internal static readonly ux cuh = new ux();
        }

        [System.Serializable]
        internal sealed class uy : FSharpFunc<Tuple<Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Msg>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal uy()
            {
            }

            /// <summary>
            /// Mirror of ux going forward. It selects the first node that getTwoNextNodes returns,
            /// centred, and scrolls to the bottom when there is at most one left.
            /// </summary>
            public override Msg Invoke(Tuple<Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
            {
                Model model = tupledArg.Item1;
                Annotations.DatasetModel<Gantt.GanttViewState> dataset = tupledArg.Item2;
                FSharpValueOption<TimelineNode[]> nextNodes = Program.getTwoNextNodes<Gantt.GanttViewState>(model.timelineController, dataset);
                if (nextNodes.Tag == 1)
                {
                    TimelineNode[] nodes = nextNodes.Item;
                    if (nodes.Length > 0)
                    {
                        if (nodes.Length == 1)
                        {
                            // A single next node means it is the last one, so the view is also
                            // scrolled to the bottom while the node is selected.
                            model.timelineController.ScrollToBottom();
                        }
                        // As in ux, only nodes[0].Id is selected; a second node just marks that
                        // more follow.
                        return Msg.NewSelectTimelineNode(FSharpValueOption<ValueTuple<FSharpValueOption<int>, bool, int, SuperListBoxSelectionOffsetMode>>.NewValueSome(new ValueTuple<FSharpValueOption<int>, bool, int, SuperListBoxSelectionOffsetMode>(FSharpValueOption<int>.ValueNone, false, nodes[0].Id, SuperListBoxSelectionOffsetMode.Center)));
                    }
                }
                // Reached for ValueNone or an empty array: only the scroll happens and no
                // selection message is sent.
                model.timelineController.ScrollToBottom();
                return Msg.NoOp;
            }

            internal static readonly uy cui = new uy();
        }

        [System.Serializable]
        internal sealed class uz : FSharpFunc<Tuple<Model, Annotations.DatasetModel<Gantt.GanttViewState>>, TimelineModule.RevisionSortKeys>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal uz()
            {
            }

            /// <summary>
            /// Reads revisionSortKeys from the dataset's timeline state. Its result has the type of
            /// the second item in the state that va's bindings receive.
            /// </summary>
            public override TimelineModule.RevisionSortKeys Invoke(Tuple<Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
            {
                Annotations.DatasetModel<Gantt.GanttViewState> dataset = tupledArg.Item2;
                return dataset.timelineState.revisionSortKeys;
            }

            internal static readonly uz cuj = new uz();
        }

        [System.Serializable]
        internal sealed class va : FSharpFunc<Unit, FSharpList<Binding<Tuple<Tuple<Model, Annotations.DatasetModel<Gantt.GanttViewState>>, TimelineModule.RevisionSortKeys>, Msg>>>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal va()
            {
            }

            /// <summary>
            /// Builds the sort-key binding list for this Model and dataset type on each call; the
            /// unit argument only triggers construction.
            /// </summary>
            public override FSharpList<Binding<Tuple<Tuple<Model, Annotations.DatasetModel<Gantt.GanttViewState>>, TimelineModule.RevisionSortKeys>, Msg>> Invoke(Unit unit)
            {
                return Program.revisionSortKeyBindings<Model, Annotations.DatasetModel<Gantt.GanttViewState>>();
            }

            internal static readonly va cuk = new va();
        }

        [System.Serializable]
        internal sealed class vb : FSharpFunc<Tuple<Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Shared.GeometryCalloutData>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal vb()
            {
            }

            /// <summary>
            /// Reads the callout data of the selected node's details, falling back to
            /// GeometryCalloutDataModule.empty.
            /// </summary>
            public override Shared.GeometryCalloutData Invoke(Tuple<Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
            {
                Annotations.DatasetModel<Gantt.GanttViewState> dataset = tupledArg.Item2;
                FSharpValueOption<Shared.GeometryCalloutData> calloutData = dataset.timelineState.selectedNodeDetails.CalloutData;
                // Tag other than 0 is ValueSome, so the stored callout data is returned as is.
                if (calloutData.Tag != 0)
                {
                    return calloutData.Item;
                }
                // The view gets the empty callout value rather than no value when the selected
                // node carries none.
                return Shared.GeometryCalloutDataModule.empty;
            }

            internal static readonly vb cul = new vb();
        }

        [System.Serializable]
        internal sealed class vc : FSharpFunc<Tuple<Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Shared.ITimelineNodeDetails>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal vc()
            {
            }

            /// <summary>
            /// No fallback is applied here, unlike vb; the selected node details are returned
            /// exactly as the timeline state holds them.
            /// </summary>
            public override Shared.ITimelineNodeDetails Invoke(Tuple<Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
            {
                Annotations.DatasetModel<Gantt.GanttViewState> dataset = tupledArg.Item2;
                // The whole selectedNodeDetails value is exposed as node details. vb reads CalloutData from this
                // same value.
                return dataset.timelineState.selectedNodeDetails;
            }

            internal static readonly vc cum = new vc();
        }

        [System.Serializable]
        internal sealed partial class ActivateActivityCommand : OptimizedClosures.FSharpFunc<object, Tuple<Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Msg>
        {
            /// <summary>
            /// Per its base type, takes a command parameter as object together with the (model,
            /// dataset) state and produces a Msg; the constructor does no work.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            internal ActivateActivityCommand()
            {
            }
        }
    }
}
