/*
 * Supplies the function objects that an Elmish.WPF view binds to for two areas: a tree of WBS
 * nodes and the pickers that choose revision sort keys. Each node function receives a pair of an
 * outer value and a WbsTrees.WbsNodeView. It either reads the view's code, id, children or view
 * model for display, or builds a Msg such as SetNodeExpansion. The children mapper passes the
 * outer value down, so child rows get the same pair shape as their parent. Each sort-key function
 * reads one slot of TimelineModule.RevisionSortKeys and turns it into an index into a shared key
 * array or into an ascending flag; a picked index or flag then goes back out as a
 * ChangeRevisionSortKey or ChangeRevisionSortKeyDirection message tagged with an event kind and
 * slot number. Functions without state are shared through a static Instance, and the few that
 * capture values hold them in fields set by their constructors.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace Da
{
    using Controls;
    using Da.Shared;
    using Elmish.WPF;

    public static partial class Program
    {
        internal sealed partial class TimelineNodeSupplier1<A> : FSharpFunc<TimelineNodePtr, TimelineNode[]>
        {
            /// <summary>
            /// Stores the list box controller and dataset model on the instance for later calls;
            /// construction does nothing else.
            /// </summary>
            [DebuggerNonUserCode]
            internal TimelineNodeSupplier1(SuperListBoxController listBox, Annotations.DatasetModel<A> datasetModel)
            {
                this.listBox = listBox;
                this.datasetModel = datasetModel;
            }
        }

        [Serializable]
        internal sealed partial class TimelineNodeSupplier2<A> : FSharpFunc<TimelineNodePtr, TimelineNode[]>
        {
            /// <summary>
            /// Controller captured at construction; the field is public and writable, so any holder
            /// of the instance can replace it between calls.
            /// </summary>
            public SuperListBoxController listBox;

            /// <summary>
            /// Dataset model captured alongside the controller; the constructor assigns it from its
            /// argument as given.
            /// </summary>
            public Annotations.DatasetModel<A> datasetModel;

            [DebuggerNonUserCode]
            internal TimelineNodeSupplier2(SuperListBoxController listBox, Annotations.DatasetModel<A> datasetModel)
            {
                this.listBox = listBox;
                this.datasetModel = datasetModel;
            }
        }

        /// <summary>
        /// Gives each WBS node row its display identifier by reading the view's code; the first
        /// pair element plays no part in the result.
        /// </summary>
        [Serializable]
        internal sealed class WbsNodeIdGetter<A> : FSharpFunc<Tuple<A, WbsTrees.WbsNodeView>, string>
        {
            [DebuggerNonUserCode]
            internal WbsNodeIdGetter()
            {
            }

            public override string Invoke(Tuple<A, WbsTrees.WbsNodeView> tupledArg)
            {
                A b = tupledArg.Item1;
                WbsTrees.WbsNodeView c = tupledArg.Item2;
                return c.code;
            }

            /// <summary>
            /// One shared instance per type argument serves every call, which works because the
            /// function keeps no state of its own.
            /// </summary>
            internal static readonly WbsNodeIdGetter<A> Instance = new WbsNodeIdGetter<A>();
        }

        /// <summary>
        /// Reports whether a node row is open by reading IsExpanded from the node's view model at
        /// the moment of the call, so it always reflects the value that view model holds right
        /// then.
        /// </summary>
        [Serializable]
        internal sealed class WbsNodeIsExpandedGetter<A> : FSharpFunc<Tuple<A, WbsTrees.WbsNodeView>, bool>
        {
            [DebuggerNonUserCode]
            internal WbsNodeIsExpandedGetter()
            {
            }

            public override bool Invoke(Tuple<A, WbsTrees.WbsNodeView> tupledArg)
            {
                A b = tupledArg.Item1;
                WbsTrees.WbsNodeView c = tupledArg.Item2;
                return c.vm.IsExpanded;
            }

            internal static readonly WbsNodeIsExpandedGetter<A> Instance = new WbsNodeIsExpandedGetter<A>();
        }

        /// <summary>
        /// Two-argument setter used when the view writes the expansion flag. It does not change the
        /// view model itself; it returns a message for the update step to apply.
        /// </summary>
        [Serializable]
        internal sealed class WbsNodeIsExpandedSetter<A> : OptimizedClosures.FSharpFunc<bool, Tuple<A, WbsTrees.WbsNodeView>, Msg>
        {
            [DebuggerNonUserCode]
            internal WbsNodeIsExpandedSetter()
            {
            }

            public override Msg Invoke(bool isExpanded, Tuple<A, WbsTrees.WbsNodeView> tupledArg)
            {
                A b = tupledArg.Item1;
                WbsTrees.WbsNodeView c = tupledArg.Item2;
                // Example: writing true on the row whose node id is 7 yields SetNodeExpansion(7,
                // true); the new value is passed through unchanged.
                return Msg.NewSetNodeExpansion(c.node.id, isExpanded);
            }

            internal static readonly WbsNodeIsExpandedSetter<A> Instance = new WbsNodeIsExpandedSetter<A>();
        }

        /// <summary>
        /// Command-style handler that flips a node's open state in one step, with no value supplied
        /// by the view.
        /// </summary>
        [Serializable]
        internal sealed class WbsNodeToggleExpansion<A> : FSharpFunc<Tuple<A, WbsTrees.WbsNodeView>, Msg>
        {
            [DebuggerNonUserCode]
            internal WbsNodeToggleExpansion()
            {
            }

            public override Msg Invoke(Tuple<A, WbsTrees.WbsNodeView> tupledArg)
            {
                A b = tupledArg.Item1;
                WbsTrees.WbsNodeView c = tupledArg.Item2;
                // The inversion uses the view model's current flag. A row showing IsExpanded =
                // true for node 7 yields SetNodeExpansion(7, false), and a false flag yields true.
                return Msg.NewSetNodeExpansion(c.node.id, !c.vm.IsExpanded);
            }

            internal static readonly WbsNodeToggleExpansion<A> Instance = new WbsNodeToggleExpansion<A>();
        }

        /// <summary>
        /// Hands the node's own view model to the view as the object the row binds against.
        /// </summary>
        [Serializable]
        internal sealed class WbsNodeModelGetter<A> : FSharpFunc<Tuple<A, WbsTrees.WbsNodeView>, WbsTrees.WbsNodeVM>
        {
            [DebuggerNonUserCode]
            internal WbsNodeModelGetter()
            {
            }

            public override WbsTrees.WbsNodeVM Invoke(Tuple<A, WbsTrees.WbsNodeView> tupledArg)
            {
                A b = tupledArg.Item1;
                WbsTrees.WbsNodeView c = tupledArg.Item2;
                return c.vm;
            }

            internal static readonly WbsNodeModelGetter<A> Instance = new WbsNodeModelGetter<A>();
        }

        /// <summary>
        /// Returns the node's children array as is; the child mapper below then pairs each element
        /// with the parent's outer value.
        /// </summary>
        [Serializable]
        internal sealed class WbsNodeChildrenGetter<A> : FSharpFunc<Tuple<A, WbsTrees.WbsNodeView>, WbsTrees.WbsNodeView[]>
        {
            [DebuggerNonUserCode]
            internal WbsNodeChildrenGetter()
            {
            }

            public override WbsTrees.WbsNodeView[] Invoke(Tuple<A, WbsTrees.WbsNodeView> tupledArg)
            {
                A b = tupledArg.Item1;
                WbsTrees.WbsNodeView c = tupledArg.Item2;
                return c.children;
            }

            internal static readonly WbsNodeChildrenGetter<A> Instance = new WbsNodeChildrenGetter<A>();
        }

        /// <summary>
        /// Builds each child row's input from its parent's pair and one child view.
        /// </summary>
        [Serializable]
        internal sealed class WbsChildModelMapper<A> : FSharpFunc<Tuple<Tuple<A, WbsTrees.WbsNodeView>, WbsTrees.WbsNodeView>, Tuple<A, WbsTrees.WbsNodeView>>
        {
            [DebuggerNonUserCode]
            internal WbsChildModelMapper()
            {
            }

            public override Tuple<A, WbsTrees.WbsNodeView> Invoke(Tuple<Tuple<A, WbsTrees.WbsNodeView>, WbsTrees.WbsNodeView> tupledArg)
            {
                Tuple<A, WbsTrees.WbsNodeView> b = tupledArg.Item1;
                WbsTrees.WbsNodeView c = tupledArg.Item2;
                // Only the outer value is carried over and the parent's own view is dropped. A
                // child row therefore gets the same (A, WbsNodeView) shape as its parent, and the
                // same node functions apply at every depth. Example: parent (x, P) with child C
                // becomes (x, C).
                return new Tuple<A, WbsTrees.WbsNodeView>(b.Item1, c);
            }

            internal static readonly WbsChildModelMapper<A> Instance = new WbsChildModelMapper<A>();
        }

        /// <summary>
        /// Key for matching node rows across updates, taken from the node's integer id. Rows whose
        /// ids repeat cannot be told apart by this key.
        /// </summary>
        [Serializable]
        internal sealed class WbsNodeKeyGetter<A> : FSharpFunc<Tuple<A, WbsTrees.WbsNodeView>, int>
        {
            [DebuggerNonUserCode]
            internal WbsNodeKeyGetter()
            {
            }

            public override int Invoke(Tuple<A, WbsTrees.WbsNodeView> tupledArg)
            {
                A b = tupledArg.Item1;
                WbsTrees.WbsNodeView c = tupledArg.Item2;
                return c.node.id;
            }

            internal static readonly WbsNodeKeyGetter<A> Instance = new WbsNodeKeyGetter<A>();
        }

        /// <summary>
        /// Passes a child row's message upward unchanged and discards the int it arrives with. This
        /// works because the node messages built here, such as SetNodeExpansion, already carry the
        /// node id.
        /// </summary>
        [Serializable]
        internal sealed class ChildMsgMapper : FSharpFunc<Tuple<int, Msg>, Msg>
        {
            [DebuggerNonUserCode]
            internal ChildMsgMapper()
            {
            }

            public override Msg Invoke(Tuple<int, Msg> tupledArg)
            {
                return tupledArg.Item2;
            }

            internal static readonly ChildMsgMapper Instance = new ChildMsgMapper();
        }

        /// <summary>
        /// Produces the binding list for one node row only when it is invoked.
        /// </summary>
        [Serializable]
        internal sealed class WbsNodeBindingsThunk<A> : FSharpFunc<Unit, FSharpList<Binding<Tuple<A, WbsTrees.WbsNodeView>, Msg>>>
        {
            [DebuggerNonUserCode]
            internal WbsNodeBindingsThunk()
            {
            }

            public override FSharpList<Binding<Tuple<A, WbsTrees.WbsNodeView>, Msg>> Invoke(Unit b)
            {
                // Program.wbsNodeBindings is called afresh on each invocation rather than once.
                // The list can then serve rows of the same pair type, including child rows,
                // without being built ahead of time.
                return Program.wbsNodeBindings<A>();
            }

            internal static readonly WbsNodeBindingsThunk<A> Instance = new WbsNodeBindingsThunk<A>();
        }

        /// <summary>
        /// Stateless and shared through Instance, like the other node readers.
        /// </summary>
        [Serializable]
        internal sealed class WbsNodeSelectedChildKeyGetter<A> : FSharpFunc<Tuple<A, WbsTrees.WbsNodeView>, int>
        {
            [DebuggerNonUserCode]
            internal WbsNodeSelectedChildKeyGetter()
            {
            }

            /// <summary>
            /// Reads the child row's key, its WBS node id, in the same key space as
            /// WbsNodeKeyGetter.
            /// </summary>
            public override int Invoke(Tuple<A, WbsTrees.WbsNodeView> tupledArg)
            {
                A b = tupledArg.Item1;
                WbsTrees.WbsNodeView c = tupledArg.Item2;
                return c.node.id;
            }

            internal static readonly WbsNodeSelectedChildKeyGetter<A> Instance = new WbsNodeSelectedChildKeyGetter<A>();
        }

        /// <summary>
        /// Option labels for the network sort-key pickers. Every call returns the same
        /// Program.networkRevisedKeyLabels array whatever the input, so any change to that array
        /// shows in every binding that reads it.
        /// </summary>
        [Serializable]
        internal sealed class NetworkRevisedKeyLabelsGetter<A, B> : FSharpFunc<Tuple<Tuple<A, B>, TimelineModule.RevisionSortKeys>, string[]>
        {
            [DebuggerNonUserCode]
            internal NetworkRevisedKeyLabelsGetter()
            {
            }

            public override string[] Invoke(Tuple<Tuple<A, B>, TimelineModule.RevisionSortKeys> _arg1)
            {
                return Program.networkRevisedKeyLabels;
            }

            internal static readonly NetworkRevisedKeyLabelsGetter<A, B> Instance = new NetworkRevisedKeyLabelsGetter<A, B>();
        }

        /// <summary>
        /// Selected index for the first network sort-key picker.
        /// </summary>
        [Serializable]
        internal sealed class NetworkRevisedKey1SelectedIndex<A, B> : FSharpFunc<Tuple<Tuple<A, B>, TimelineModule.RevisionSortKeys>, int>
        {
            [DebuggerNonUserCode]
            internal NetworkRevisedKey1SelectedIndex()
            {
            }

            public override int Invoke(Tuple<Tuple<A, B>, TimelineModule.RevisionSortKeys> tupledArg)
            {
                Tuple<A, B> c = tupledArg.Item1;
                TimelineModule.RevisionSortKeys d = tupledArg.Item2;
                // Searches Program.networkRevisedKeys for the key held in NetworkKey1.
                // FSharp.Core's findIndex throws KeyNotFoundException when no element matches, so
                // the current key must be present in that array. Example: if NetworkKey1 holds the
                // key at position 2, the result is 2.
                return ArrayModule.FindIndex<RevisionKey>(((FSharpFunc<RevisionKey, bool>)new MatchesNetworkKey1(d)), Program.networkRevisedKeys);
            }

            internal static readonly NetworkRevisedKey1SelectedIndex<A, B> Instance = new NetworkRevisedKey1SelectedIndex<A, B>();
        }

        /// <summary>
        /// Predicate for the search above: it keeps the sort keys it was built with and compares
        /// each candidate against the key part of NetworkKey1.
        /// </summary>
        [Serializable]
        internal sealed class MatchesNetworkKey1 : FSharpFunc<RevisionKey, bool>
        {
            public TimelineModule.RevisionSortKeys r;

            [DebuggerNonUserCode]
            internal MatchesNetworkKey1(TimelineModule.RevisionSortKeys r)
            {
                this.r = r;
            }

            public override bool Invoke(RevisionKey key)
            {
                RevisionKey a;
                ValueTuple<RevisionKey, RevisionKeyDirection> b = r.NetworkKey1;
                a = b.Item1;
                // Only the key is compared, using F# generic structural equality. The direction in
                // the tuple's second item is ignored, so the same key sorted either way finds the
                // same index.
                return key.Equals(a, LanguagePrimitives.GenericEqualityComparer);
            }
        }

        /// <summary>
        /// Turns an index chosen in the picker back into a key change for sort slot 1 of the
        /// structure-changed event kind.
        /// </summary>
        [Serializable]
        internal sealed class NetworkRevisedKey1Selected<A, B> : OptimizedClosures.FSharpFunc<int, Tuple<Tuple<A, B>, TimelineModule.RevisionSortKeys>, Msg>
        {
            [DebuggerNonUserCode]
            internal NetworkRevisedKey1Selected()
            {
            }

            public override Msg Invoke(int idx, Tuple<Tuple<A, B>, TimelineModule.RevisionSortKeys> _arg3)
            {
                // idx is used directly as a position in Program.networkRevisedKeys, so it must
                // fall within that array; -1 or a value past the end throws
                // IndexOutOfRangeException. Example: idx 0 yields
                // ChangeRevisionSortKey(StructureChangedKind, 1, networkRevisedKeys[0]).
                return Msg.NewChangeRevisionSortKey(SyntheticEventKind.StructureChangedKind, 1, Program.networkRevisedKeys[idx]);
            }

            internal static readonly NetworkRevisedKey1Selected<A, B> Instance = new NetworkRevisedKey1Selected<A, B>();
        }

        /// <summary>
        /// Ascending checkbox state for network slot 1.
        /// </summary>
        [Serializable]
        internal sealed class NetworkRevisedKey1IsAsc<A, B> : FSharpFunc<Tuple<Tuple<A, B>, TimelineModule.RevisionSortKeys>, bool>
        {
            [DebuggerNonUserCode]
            internal NetworkRevisedKey1IsAsc()
            {
            }

            public override bool Invoke(Tuple<Tuple<A, B>, TimelineModule.RevisionSortKeys> tupledArg)
            {
                Tuple<A, B> c = tupledArg.Item1;
                TimelineModule.RevisionSortKeys d = tupledArg.Item2;
                RevisionKeyDirection e;
                ValueTuple<RevisionKey, RevisionKeyDirection> f = d.NetworkKey1;
                e = f.Item2;
                RevisionKeyDirection g = RevisionKeyDirection.Ascending;
                // True only when the stored direction equals Ascending; any other direction value
                // reads as false.
                return e.Equals(g, LanguagePrimitives.GenericEqualityComparer);
            }

            internal static readonly NetworkRevisedKey1IsAsc<A, B> Instance = new NetworkRevisedKey1IsAsc<A, B>();
        }

        /// <summary>
        /// Maps the checkbox back to a direction message for network slot 1.
        /// </summary>
        [Serializable]
        internal sealed class NetworkRevisedKey1IsAscChanged<A, B> : OptimizedClosures.FSharpFunc<bool, Tuple<Tuple<A, B>, TimelineModule.RevisionSortKeys>, Msg>
        {
            [DebuggerNonUserCode]
            internal NetworkRevisedKey1IsAscChanged()
            {
            }

            public override Msg Invoke(bool isAsc, Tuple<Tuple<A, B>, TimelineModule.RevisionSortKeys> _arg5)
            {
                SyntheticEventKind l = SyntheticEventKind.StructureChangedKind;
                int c = 1;
                SyntheticEventKind d = l;
                SyntheticEventKind m = d;
                int n = c;
                SyntheticEventKind o;
                int p;
                RevisionKeyDirection q;
                // Both branches keep the same kind and slot, and the flag picks only the
                // direction. Example: isAsc false gives
                // ChangeRevisionSortKeyDirection(StructureChangedKind, 1, Descending); true gives
                // the same with Ascending.
                if (isAsc)
                {
                    int e = n;
                    SyntheticEventKind f = m;
                    o = f;
                    p = e;
                    q = RevisionKeyDirection.Ascending;
                }
                else
                {
                    int g = n;
                    SyntheticEventKind i = m;
                    o = i;
                    p = g;
                    q = RevisionKeyDirection.Descending;
                }

                return Msg.NewChangeRevisionSortKeyDirection(o, p, q);
            }

            internal static readonly NetworkRevisedKey1IsAscChanged<A, B> Instance = new NetworkRevisedKey1IsAscChanged<A, B>();
        }

        /// <summary>
        /// Second-slot counterpart of the index reader above: it reads NetworkKey2 against the same
        /// shared key array.
        /// </summary>
        [Serializable]
        internal sealed class NetworkRevisedKey2SelectedIndex<A, B> : FSharpFunc<Tuple<Tuple<A, B>, TimelineModule.RevisionSortKeys>, int>
        {
            [DebuggerNonUserCode]
            internal NetworkRevisedKey2SelectedIndex()
            {
            }

            public override int Invoke(Tuple<Tuple<A, B>, TimelineModule.RevisionSortKeys> tupledArg)
            {
                Tuple<A, B> c = tupledArg.Item1;
                TimelineModule.RevisionSortKeys d = tupledArg.Item2;
                // The slot 1 rule holds here too: if NetworkKey2's key is absent from
                // Program.networkRevisedKeys, the search throws instead of returning a sentinel.
                return ArrayModule.FindIndex<RevisionKey>(((FSharpFunc<RevisionKey, bool>)new MatchesNetworkKey2(d)), Program.networkRevisedKeys);
            }

            internal static readonly NetworkRevisedKey2SelectedIndex<A, B> Instance = new NetworkRevisedKey2SelectedIndex<A, B>();
        }

        /// <summary>
        /// Matches candidates on the key of NetworkKey2 only, leaving its direction out.
        /// </summary>
        [Serializable]
        internal sealed class MatchesNetworkKey2 : FSharpFunc<RevisionKey, bool>
        {
            public TimelineModule.RevisionSortKeys r;

            [DebuggerNonUserCode]
            internal MatchesNetworkKey2(TimelineModule.RevisionSortKeys r)
            {
                this.r = r;
            }

            public override bool Invoke(RevisionKey key)
            {
                RevisionKey a;
                ValueTuple<RevisionKey, RevisionKeyDirection> b = this.r.NetworkKey2;
                a = b.Item1;
                return key.Equals(a, LanguagePrimitives.GenericEqualityComparer);
            }
        }

        /// <summary>
        /// The slot number 2 pairs this writer with the NetworkKey2 readers, so a pick is written
        /// to the same slot the picker displays.
        /// </summary>
        [Serializable]
        internal sealed class NetworkRevisedKey2Selected<A, B> : OptimizedClosures.FSharpFunc<int, Tuple<Tuple<A, B>, TimelineModule.RevisionSortKeys>, Msg>
        {
            [DebuggerNonUserCode]
            internal NetworkRevisedKey2Selected()
            {
            }

            public override Msg Invoke(int idx, Tuple<Tuple<A, B>, TimelineModule.RevisionSortKeys> _arg7)
            {
                // Example: idx 3 yields ChangeRevisionSortKey(StructureChangedKind, 2,
                // networkRevisedKeys[3]); an index outside the array throws.
                return Msg.NewChangeRevisionSortKey(SyntheticEventKind.StructureChangedKind, 2, Program.networkRevisedKeys[idx]);
            }

            internal static readonly NetworkRevisedKey2Selected<A, B> Instance = new NetworkRevisedKey2Selected<A, B>();
        }

        /// <summary>
        /// Ascending flag for network slot 2; it is true only for Ascending.
        /// </summary>
        [Serializable]
        internal sealed class NetworkRevisedKey2IsAsc<A, B> : FSharpFunc<Tuple<Tuple<A, B>, TimelineModule.RevisionSortKeys>, bool>
        {
            [DebuggerNonUserCode]
            internal NetworkRevisedKey2IsAsc()
            {
            }

            public override bool Invoke(Tuple<Tuple<A, B>, TimelineModule.RevisionSortKeys> tupledArg)
            {
                Tuple<A, B> c = tupledArg.Item1;
                TimelineModule.RevisionSortKeys d = tupledArg.Item2;
                RevisionKeyDirection e;
                ValueTuple<RevisionKey, RevisionKeyDirection> f = d.NetworkKey2;
                e = f.Item2;
                RevisionKeyDirection g = RevisionKeyDirection.Ascending;
                return e.Equals(g, LanguagePrimitives.GenericEqualityComparer);
            }

            internal static readonly NetworkRevisedKey2IsAsc<A, B> Instance = new NetworkRevisedKey2IsAsc<A, B>();
        }

        [Serializable]
        internal sealed class NetworkRevisedKey2IsAscChanged<A, B> : OptimizedClosures.FSharpFunc<bool, Tuple<Tuple<A, B>, TimelineModule.RevisionSortKeys>, Msg>
        {
            [DebuggerNonUserCode]
            internal NetworkRevisedKey2IsAscChanged()
            {
            }

            public override Msg Invoke(bool isAsc, Tuple<Tuple<A, B>, TimelineModule.RevisionSortKeys> _arg9)
            {
                SyntheticEventKind l = SyntheticEventKind.StructureChangedKind;
                int c = 2;
                SyntheticEventKind d = l;
                SyntheticEventKind m = d;
                int n = c;
                SyntheticEventKind o;
                int p;
                RevisionKeyDirection q;
                // The fixed kind StructureChangedKind and slot 2 go out in either branch. isAsc
                // true gives Ascending and false gives Descending.
                if (isAsc)
                {
                    int e = n;
                    SyntheticEventKind f = m;
                    o = f;
                    p = e;
                    q = RevisionKeyDirection.Ascending;
                }
                else
                {
                    int g = n;
                    SyntheticEventKind i = m;
                    o = i;
                    p = g;
                    q = RevisionKeyDirection.Descending;
                }

                return Msg.NewChangeRevisionSortKeyDirection(o, p, q);
            }

            internal static readonly NetworkRevisedKey2IsAscChanged<A, B> Instance = new NetworkRevisedKey2IsAscChanged<A, B>();
        }

        /// <summary>
        /// Third-slot index reader over the same Program.networkRevisedKeys, so all three structure
        /// pickers search one list of keys.
        /// </summary>
        [Serializable]
        internal sealed class NetworkRevisedKey3SelectedIndex<A, B> : FSharpFunc<Tuple<Tuple<A, B>, TimelineModule.RevisionSortKeys>, int>
        {
            [DebuggerNonUserCode]
            internal NetworkRevisedKey3SelectedIndex()
            {
            }

            public override int Invoke(Tuple<Tuple<A, B>, TimelineModule.RevisionSortKeys> tupledArg)
            {
                Tuple<A, B> c = tupledArg.Item1;
                TimelineModule.RevisionSortKeys d = tupledArg.Item2;
                // Throws when NetworkKey3's key is missing from the array, as with the other
                // slots.
                return ArrayModule.FindIndex<RevisionKey>(((FSharpFunc<RevisionKey, bool>)new MatchesNetworkKey3(d)), Program.networkRevisedKeys);
            }

            internal static readonly NetworkRevisedKey3SelectedIndex<A, B> Instance = new NetworkRevisedKey3SelectedIndex<A, B>();
        }

        /// <summary>
        /// Compares candidates with the key of NetworkKey3 and ignores its direction.
        /// </summary>
        [Serializable]
        internal sealed class MatchesNetworkKey3 : FSharpFunc<RevisionKey, bool>
        {
            public TimelineModule.RevisionSortKeys r;

            [DebuggerNonUserCode]
            internal MatchesNetworkKey3(TimelineModule.RevisionSortKeys r)
            {
                this.r = r;
            }

            public override bool Invoke(RevisionKey key)
            {
                RevisionKey a;
                ValueTuple<RevisionKey, RevisionKeyDirection> b = this.r.NetworkKey3;
                a = b.Item1;
                return key.Equals(a, LanguagePrimitives.GenericEqualityComparer);
            }
        }

        /// <summary>
        /// Writes a picked key into slot 3 of the structure-changed sort keys.
        /// </summary>
        [Serializable]
        internal sealed class NetworkRevisedKey3Selected<A, B> : OptimizedClosures.FSharpFunc<int, Tuple<Tuple<A, B>, TimelineModule.RevisionSortKeys>, Msg>
        {
            [DebuggerNonUserCode]
            internal NetworkRevisedKey3Selected()
            {
            }

            public override Msg Invoke(int idx, Tuple<Tuple<A, B>, TimelineModule.RevisionSortKeys> _arg11)
            {
                // Example: idx 1 yields ChangeRevisionSortKey(StructureChangedKind, 3,
                // networkRevisedKeys[1]).
                return Msg.NewChangeRevisionSortKey(SyntheticEventKind.StructureChangedKind, 3, Program.networkRevisedKeys[idx]);
            }

            internal static readonly NetworkRevisedKey3Selected<A, B> Instance = new NetworkRevisedKey3Selected<A, B>();
        }

        /// <summary>
        /// Reads NetworkKey3's direction as an ascending flag; it is false for anything but
        /// Ascending.
        /// </summary>
        [Serializable]
        internal sealed class NetworkRevisedKey3IsAsc<A, B> : FSharpFunc<Tuple<Tuple<A, B>, TimelineModule.RevisionSortKeys>, bool>
        {
            [DebuggerNonUserCode]
            internal NetworkRevisedKey3IsAsc()
            {
            }

            public override bool Invoke(Tuple<Tuple<A, B>, TimelineModule.RevisionSortKeys> tupledArg)
            {
                Tuple<A, B> c = tupledArg.Item1;
                TimelineModule.RevisionSortKeys d = tupledArg.Item2;
                RevisionKeyDirection e;
                ValueTuple<RevisionKey, RevisionKeyDirection> f = d.NetworkKey3;
                e = f.Item2;
                RevisionKeyDirection g = RevisionKeyDirection.Ascending;
                return e.Equals(g, LanguagePrimitives.GenericEqualityComparer);
            }

            internal static readonly NetworkRevisedKey3IsAsc<A, B> Instance = new NetworkRevisedKey3IsAsc<A, B>();
        }

        [Serializable]
        internal sealed class NetworkRevisedKey3IsAscChanged<A, B> : OptimizedClosures.FSharpFunc<bool, Tuple<Tuple<A, B>, TimelineModule.RevisionSortKeys>, Msg>
        {
            [DebuggerNonUserCode]
            internal NetworkRevisedKey3IsAscChanged()
            {
            }

            public override Msg Invoke(bool isAsc, Tuple<Tuple<A, B>, TimelineModule.RevisionSortKeys> _arg13)
            {
                SyntheticEventKind l = SyntheticEventKind.StructureChangedKind;
                int c = 3;
                SyntheticEventKind d = l;
                SyntheticEventKind m = d;
                int n = c;
                SyntheticEventKind o;
                int p;
                RevisionKeyDirection q;
                // Example: isAsc true gives ChangeRevisionSortKeyDirection(StructureChangedKind,
                // 3, Ascending), and false gives Descending with the same kind and slot.
                if (isAsc)
                {
                    int e = n;
                    SyntheticEventKind f = m;
                    o = f;
                    p = e;
                    q = RevisionKeyDirection.Ascending;
                }
                else
                {
                    int g = n;
                    SyntheticEventKind i = m;
                    o = i;
                    p = g;
                    q = RevisionKeyDirection.Descending;
                }

                return Msg.NewChangeRevisionSortKeyDirection(o, p, q);
            }

            internal static readonly NetworkRevisedKey3IsAscChanged<A, B> Instance = new NetworkRevisedKey3IsAscChanged<A, B>();
        }

        /// <summary>
        /// Labels for the calendar sort-key picker: the same
        /// Program.calendarDefinitionRevisedKeyLabels array on every call.
        /// </summary>
        [Serializable]
        internal sealed class CalendarDefinitionRevisedKeyLabelsGetter<A, B> : FSharpFunc<Tuple<Tuple<A, B>, TimelineModule.RevisionSortKeys>, string[]>
        {
            [DebuggerNonUserCode]
            internal CalendarDefinitionRevisedKeyLabelsGetter()
            {
            }

            public override string[] Invoke(Tuple<Tuple<A, B>, TimelineModule.RevisionSortKeys> _arg14)
            {
                return Program.calendarDefinitionRevisedKeyLabels;
            }

            internal static readonly CalendarDefinitionRevisedKeyLabelsGetter<A, B> Instance = new CalendarDefinitionRevisedKeyLabelsGetter<A, B>();
        }

        /// <summary>
        /// Index of the calendar sort key, searched in Program.calendarDefinitionRevisedKeys rather
        /// than in the network key array.
        /// </summary>
        [Serializable]
        internal sealed class CalendarDefinitionRevisedKeySelectedIndex<A, B> : FSharpFunc<Tuple<Tuple<A, B>, TimelineModule.RevisionSortKeys>, int>
        {
            [DebuggerNonUserCode]
            internal CalendarDefinitionRevisedKeySelectedIndex()
            {
            }

            public override int Invoke(Tuple<Tuple<A, B>, TimelineModule.RevisionSortKeys> tupledArg)
            {
                Tuple<A, B> c = tupledArg.Item1;
                TimelineModule.RevisionSortKeys d = tupledArg.Item2;
                // The search key is the key part of CalendarDefinitionKey1; if it is not in the
                // calendar array, findIndex throws KeyNotFoundException.
                return ArrayModule.FindIndex<RevisionKey>(((FSharpFunc<RevisionKey, bool>)new MatchesCalendarDefinitionKey(d)), Program.calendarDefinitionRevisedKeys);
            }

            internal static readonly CalendarDefinitionRevisedKeySelectedIndex<A, B> Instance = new CalendarDefinitionRevisedKeySelectedIndex<A, B>();
        }

        /// <summary>
        /// Predicate that matches the key of CalendarDefinitionKey1, with the direction excluded.
        /// </summary>
        [Serializable]
        internal sealed class MatchesCalendarDefinitionKey : FSharpFunc<RevisionKey, bool>
        {
            public TimelineModule.RevisionSortKeys r;

            [DebuggerNonUserCode]
            internal MatchesCalendarDefinitionKey(TimelineModule.RevisionSortKeys r)
            {
                this.r = r;
            }

            public override bool Invoke(RevisionKey key)
            {
                RevisionKey a;
                ValueTuple<RevisionKey, RevisionKeyDirection> b = r.CalendarDefinitionKey1;
                a = b.Item1;
                return key.Equals(a, LanguagePrimitives.GenericEqualityComparer);
            }
        }

        /// <summary>
        /// Turns a picked calendar index into a key change. Unlike the network pickers, it is
        /// tagged CalendarEditedKind and uses the single slot 1.
        /// </summary>
        [Serializable]
        internal sealed class CalendarDefinitionRevisedKeySelected<A, B> : OptimizedClosures.FSharpFunc<int, Tuple<Tuple<A, B>, TimelineModule.RevisionSortKeys>, Msg>
        {
            [DebuggerNonUserCode]
            internal CalendarDefinitionRevisedKeySelected()
            {
            }

            public override Msg Invoke(int idx, Tuple<Tuple<A, B>, TimelineModule.RevisionSortKeys> _arg16)
            {
                // Example: idx 0 yields ChangeRevisionSortKey(CalendarEditedKind, 1,
                // calendarDefinitionRevisedKeys[0]); the index must lie within that array.
                return Msg.NewChangeRevisionSortKey(SyntheticEventKind.CalendarEditedKind, 1, Program.calendarDefinitionRevisedKeys[idx]);
            }

            internal static readonly CalendarDefinitionRevisedKeySelected<A, B> Instance = new CalendarDefinitionRevisedKeySelected<A, B>();
        }

        /// <summary>
        /// Ascending flag for the calendar sort key, read from CalendarDefinitionKey1's direction.
        /// </summary>
        [Serializable]
        internal sealed class CalendarDefinitionRevisedKeyIsAsc<A, B> : FSharpFunc<Tuple<Tuple<A, B>, TimelineModule.RevisionSortKeys>, bool>
        {
            [DebuggerNonUserCode]
            internal CalendarDefinitionRevisedKeyIsAsc()
            {
            }

            public override bool Invoke(Tuple<Tuple<A, B>, TimelineModule.RevisionSortKeys> tupledArg)
            {
                Tuple<A, B> c = tupledArg.Item1;
                TimelineModule.RevisionSortKeys d = tupledArg.Item2;
                RevisionKeyDirection e;
                ValueTuple<RevisionKey, RevisionKeyDirection> f = d.CalendarDefinitionKey1;
                e = f.Item2;
                RevisionKeyDirection g = RevisionKeyDirection.Ascending;
                return e.Equals(g, LanguagePrimitives.GenericEqualityComparer);
            }

            internal static readonly CalendarDefinitionRevisedKeyIsAsc<A, B> Instance = new CalendarDefinitionRevisedKeyIsAsc<A, B>();
        }

        [Serializable]
        internal sealed class CalendarDefinitionRevisedKeyIsAscChanged<A, B> : OptimizedClosures.FSharpFunc<bool, Tuple<Tuple<A, B>, TimelineModule.RevisionSortKeys>, Msg>
        {
            [DebuggerNonUserCode]
            internal CalendarDefinitionRevisedKeyIsAscChanged()
            {
            }

            public override Msg Invoke(bool isAsc, Tuple<Tuple<A, B>, TimelineModule.RevisionSortKeys> _arg18)
            {
                SyntheticEventKind l = SyntheticEventKind.CalendarEditedKind;
                int c = 1;
                SyntheticEventKind d = l;
                SyntheticEventKind m = d;
                int n = c;
                SyntheticEventKind o;
                int p;
                RevisionKeyDirection q;
                // Kind CalendarEditedKind and slot 1 are the same in both branches; false yields
                // Descending and true yields Ascending.
                if (isAsc)
                {
                    int e = n;
                    SyntheticEventKind f = m;
                    o = f;
                    p = e;
                    q = RevisionKeyDirection.Ascending;
                }
                else
                {
                    int g = n;
                    SyntheticEventKind i = m;
                    o = i;
                    p = g;
                    q = RevisionKeyDirection.Descending;
                }

                return Msg.NewChangeRevisionSortKeyDirection(o, p, q);
            }

            internal static readonly CalendarDefinitionRevisedKeyIsAscChanged<A, B> Instance = new CalendarDefinitionRevisedKeyIsAscChanged<A, B>();
        }

        [Serializable]
        internal sealed partial class CalendarSortLabels<T1, T2> : FSharpFunc<Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys>, string[]>
        {
            /// <summary>
            /// Labels getter that ignores its input; each call returns
            /// Program.activityBeforeAfterFloatLabels.
            /// </summary>
            [DebuggerNonUserCode]
            internal CalendarSortLabels()
            {
            }

            public override string[] Invoke(Tuple<Tuple<T1, T2>, TimelineModule.RevisionSortKeys> _arg19)
            {
                return Program.activityBeforeAfterFloatLabels;
            }
        }
    }
}
