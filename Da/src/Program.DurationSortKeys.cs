/*
 * Supplies the function objects behind sort-key choices for three synthetic event kinds: forecast
 * duration changes, suspend/resume changes and external early-start changes. Each tuple-taking
 * closure receives a (pair, RevisionSortKeys) tuple and never reads the pair. For each slot, one
 * closure finds the position of a stored key in a shared key array. Another tests whether a stored
 * direction is Ascending. A third turns a chosen position into a ChangeRevisionSortKey message,
 * and a fourth turns an ascending flag into a ChangeRevisionSortKeyDirection message. Closures
 * without captured state are reached through one static instance per generic instantiation, while
 * the key-matching predicates capture sort keys and are built anew on each call.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using static Da.Program;

namespace Da;

public static partial class Program
{
    internal sealed partial class ForecastDurationChangedKey2Msg<T1, T2> : OptimizedClosures.FSharpFunc<int, Tuple<Tuple<T1, T2>,
        TimelineModule.RevisionSortKeys>, Msg> {
        /// <summary>
        /// Reads forecastDurationChangedKeys at position idx and wraps that key in a message for
        /// slot 2 of the forecast-duration kind. For example, idx 0 sends the array's first key,
        /// and an idx outside the array throws IndexOutOfRangeException before any message exists.
        /// </summary>
        public override Msg Invoke(int idx,
                Tuple<Tuple<T1, T2>,
                    TimelineModule.RevisionSortKeys> _arg70) {
            return Msg.NewChangeRevisionSortKey(
                SyntheticEventKind.ForecastDurationChangedKind, 2,
                Program.forecastDurationChangedKeys[idx]);
        }

        /// <summary>
        /// Holds no state, so this single instance per T1/T2 instantiation can serve every call
        /// instead of allocating a closure each time.
        /// </summary>
        internal static readonly ForecastDurationChangedKey2Msg<T1, T2> crk = new ForecastDurationChangedKey2Msg<T1, T2>();
    }

    /// <summary>
    /// Direction test over the sort keys: reads the direction half of the gas pair and yields true
    /// only for Ascending, so Descending or any other direction gives false.
    /// </summary>
    [global::System.Serializable]
    internal sealed class rn<a, b> : FSharpFunc<Tuple<Tuple<a, b>,
        TimelineModule.RevisionSortKeys>, bool> {
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal rn() {
        }

        public override bool Invoke(
                Tuple<Tuple<a, b>,
                    TimelineModule.RevisionSortKeys> tupledArg) {
            var (_, sortKeys) = tupledArg;
            // Equals on the direction value, so the result depends only on gas.Item2; gas.Item1,
            // the key, plays no part here.
            return sortKeys.gas.Item2.Equals(
                Shared.RevisionKeyDirection.Ascending);
        }

        /// <summary>
        /// Shared stateless instance; one exists per a/b instantiation of the generic class.
        /// </summary>
        internal static readonly rn<a, b> crl = new rn<a, b>();
    }

    /// <summary>
    /// Two-argument closure that maps a boolean back to a direction and emits a direction-change
    /// message for forecast-duration slot 2. It applies the inverse of rn's test: true gives
    /// Ascending and false gives Descending.
    /// </summary>
    [global::System.Serializable]
    internal sealed class ro<a, b> : OptimizedClosures.FSharpFunc<bool, Tuple<Tuple<a, b>,
        TimelineModule.RevisionSortKeys>, Msg> {
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal ro() {
        }

        /// <summary>
        /// The tuple argument is accepted only to fit the closure shape; the message is built from
        /// isAsc and fixed values alone.
        /// </summary>
        public override Msg Invoke(bool isAsc,
                Tuple<Tuple<a, b>,
                    TimelineModule.RevisionSortKeys> _arg72) {
            var revKeyKind = SyntheticEventKind.ForecastDurationChangedKind;
            // Slot 2 here matches the slot number ForecastDurationChangedKey2Msg uses, so both the
            // key message and the direction message address the same slot.
            int choiceIdx = 2;
            return Msg.NewChangeRevisionSortKeyDirection(revKeyKind,
                choiceIdx, isAsc ? Shared.RevisionKeyDirection.Ascending :
                Shared.RevisionKeyDirection.Descending);
        }

        internal static readonly ro<a, b> crm = new ro<a, b>();
    }

    /// <summary>
    /// Finds where gat's key sits in forecastDurationChangedKeys, scanning from the start with an
    /// rq predicate bound to these sort keys.
    /// </summary>
    [global::System.Serializable]
    internal sealed class rp<a, b> : FSharpFunc<Tuple<Tuple<a, b>,
        TimelineModule.RevisionSortKeys>, int> {
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal rp() {
        }

        public override int Invoke(
                Tuple<Tuple<a, b>,
                    TimelineModule.RevisionSortKeys> tupledArg) {
            var (_ , sortKeys) = tupledArg;
            // F#'s Array.findIndex returns the first matching position and throws when nothing
            // matches. A gat key absent from forecastDurationChangedKeys therefore makes this call
            // throw rather than return -1.
            return ArrayModule.FindIndex(new rq(sortKeys),
                Program.forecastDurationChangedKeys);
        }

        internal static readonly rp<a, b> crn = new rp<a, b>();
    }

    /// <summary>
    /// Equality predicate bound to one RevisionSortKeys value, matching a key equal to gat's key
    /// half. It carries captured state, so unlike the other closures it has no shared static
    /// instance.
    /// </summary>
    [global::System.Serializable]
    internal sealed class rq : FSharpFunc<Shared.RevisionKey, bool> {
        /// <summary>
        /// The captured sort keys, assigned once by the constructor and read on every Invoke.
        /// </summary>
        public TimelineModule.RevisionSortKeys r;

        [global::System.Diagnostics.DebuggerNonUserCode]
        internal rq(TimelineModule.RevisionSortKeys r) {
            this.r = r;
        }

        public override bool Invoke(Shared.RevisionKey key) {
            // The array element is the receiver of Equals, so the element type's equality decides
            // the match.
            return key.Equals(r.gat.Item1);
        }
    }

    /// <summary>
    /// Slot-3 key message for the forecast-duration kind, built from
    /// forecastDurationChangedKeys[idx]. Because rp returns positions in this same array, its
    /// result passed in here yields the very key it found.
    /// </summary>
    [global::System.Serializable]
    internal sealed class rr<a, b> : OptimizedClosures.FSharpFunc<int, Tuple<Tuple<a, b>,
        TimelineModule.RevisionSortKeys>, Msg> {
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal rr() {
        }

        public override Msg Invoke(int idx,
                Tuple<Tuple<a, b>,
                    TimelineModule.RevisionSortKeys> _arg74) {
            return Msg.NewChangeRevisionSortKey(
                SyntheticEventKind.ForecastDurationChangedKind, 3,
                Program.forecastDurationChangedKeys[idx]);
        }

        internal static readonly rr<a, b> cro = new rr<a, b>();
    }

    /// <summary>
    /// True only when gat's direction half is Ascending. gat is also the pair whose key rp and rq
    /// look up.
    /// </summary>
    [global::System.Serializable]
    internal sealed class rs<a, b> : FSharpFunc<Tuple<Tuple<a, b>,
        TimelineModule.RevisionSortKeys>, bool> {
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal rs() {
        }

        public override bool Invoke(
                Tuple<Tuple<a, b>,
                    TimelineModule.RevisionSortKeys> tupledArg) {
            var (_, sortKeys) = tupledArg;
            return sortKeys.gat.Item2.Equals(
                Shared.RevisionKeyDirection.Ascending);
        }

        internal static readonly rs<a, b> crp = new rs<a, b>();
    }

    /// <summary>
    /// Slot-3 direction message for the forecast-duration kind: true maps to Ascending, false to
    /// Descending.
    /// </summary>
    [global::System.Serializable]
    internal sealed class rt<a, b> : OptimizedClosures.FSharpFunc<bool, Tuple<Tuple<a, b>,
        TimelineModule.RevisionSortKeys>, Msg> {
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal rt() {
        }

        public override Msg Invoke(bool isAsc,
                Tuple<Tuple<a, b>,
                    TimelineModule.RevisionSortKeys> _arg76) {
            var revKeyKind = SyntheticEventKind.ForecastDurationChangedKind;
            int choiceIdx = 3;
            return Msg.NewChangeRevisionSortKeyDirection(revKeyKind,
                choiceIdx, isAsc ? Shared.RevisionKeyDirection.Ascending :
                Shared.RevisionKeyDirection.Descending);
        }

        internal static readonly rt<a, b> crq = new rt<a, b>();
    }

    /// <summary>
    /// Ignores its argument and hands back the shared activityBeforeAfterFloatLabels array itself
    /// rather than a copy. Any write into the result is seen by every other holder of that array.
    /// </summary>
    [global::System.Serializable]
    internal sealed class ru<a, b> : FSharpFunc<Tuple<Tuple<a, b>,
        TimelineModule.RevisionSortKeys>, string[]> {
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal ru() {
        }

        public override string[] Invoke(
                Tuple<Tuple<a, b>,
                    TimelineModule.RevisionSortKeys> _arg77) {
            return Program.activityBeforeAfterFloatLabels;
        }

        internal static readonly ru<a, b> crr = new ru<a, b>();
    }

    /// <summary>
    /// Position of gau's key in activityBeforeAfterFloatKeys, found through an rw predicate. For
    /// example, if the array held k0, k1, k2 and gau's key equalled k1, the result would be 1. A
    /// key found nowhere makes the call throw.
    /// </summary>
    [global::System.Serializable]
    internal sealed class rv<a, b> : FSharpFunc<Tuple<Tuple<a, b>,
        TimelineModule.RevisionSortKeys>, int> {
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal rv() {
        }

        public override int Invoke(
                Tuple<Tuple<a, b>,
                    TimelineModule.RevisionSortKeys> tupledArg) {
            var (_, sortKeys) = tupledArg;
            // A fresh rw is allocated per call because it must capture this tuple's sort keys.
            return ArrayModule.FindIndex(new rw(sortKeys),
                Program.activityBeforeAfterFloatKeys);
        }

        internal static readonly rv<a, b> crs = new rv<a, b>();
    }

    /// <summary>
    /// Predicate capturing one RevisionSortKeys value; it matches a key equal to gau's key half.
    /// </summary>
    [global::System.Serializable]
    internal sealed class rw : FSharpFunc<Shared.RevisionKey, bool> {
        public TimelineModule.RevisionSortKeys r;

        [global::System.Diagnostics.DebuggerNonUserCode]
        internal rw(TimelineModule.RevisionSortKeys r) {
            this.r = r;
        }

        public override bool Invoke(Shared.RevisionKey key) {
            return key.Equals(r.gau.Item1);
        }
    }

    /// <summary>
    /// Slot-1 key message for the suspend/resume kind, built from
    /// activityBeforeAfterFloatKeys[idx]. This kind draws from the same key array as the external
    /// early-start closures further down, and an idx out of range throws.
    /// </summary>
    [global::System.Serializable]
    internal sealed class rx<a, b> : OptimizedClosures.FSharpFunc<int, Tuple<Tuple<a, b>,
        TimelineModule.RevisionSortKeys>, Msg> {
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal rx() {
        }

        public override Msg Invoke(int idx,
                Tuple<Tuple<a, b>,
                    TimelineModule.RevisionSortKeys> _arg79) {
            return Msg.NewChangeRevisionSortKey(
                SyntheticEventKind.SuspendResumeChangedKind, 1,
                Program.activityBeforeAfterFloatKeys[idx]);
        }

        internal static readonly rx<a, b> crt = new rx<a, b>();
    }

    /// <summary>
    /// True only when gau's direction half is Ascending.
    /// </summary>
    [global::System.Serializable]
    internal sealed class ry<a, b> : FSharpFunc<Tuple<Tuple<a, b>,
        TimelineModule.RevisionSortKeys>, bool> {
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal ry() {
        }

        public override bool Invoke(
                Tuple<Tuple<a, b>,
                    TimelineModule.RevisionSortKeys> tupledArg) {
            var (_, sortKeys) = tupledArg;
            return sortKeys.gau.Item2.Equals(
                Shared.RevisionKeyDirection.Ascending);
        }

        internal static readonly ry<a, b> cru = new ry<a, b>();
    }

    /// <summary>
    /// Slot-1 direction message for the suspend/resume kind: true maps to Ascending, false to
    /// Descending.
    /// </summary>
    [global::System.Serializable]
    internal sealed class rz<a, b> : OptimizedClosures.FSharpFunc<bool, Tuple<Tuple<a, b>,
        TimelineModule.RevisionSortKeys>, Msg> {
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal rz() {
        }

        public override Msg Invoke(bool isAsc,
                Tuple<Tuple<a, b>,
                    TimelineModule.RevisionSortKeys> _arg81) {
            var revKeyKind = SyntheticEventKind.SuspendResumeChangedKind;
            int choiceIdx = 1;
            return Msg.NewChangeRevisionSortKeyDirection(revKeyKind,
                choiceIdx, isAsc ? Shared.RevisionKeyDirection.Ascending :
                Shared.RevisionKeyDirection.Descending);
        }

        internal static readonly rz<a, b> crv = new rz<a, b>();
    }

    /// <summary>
    /// Position of gav's key in activityBeforeAfterFloatKeys via an sb predicate; it throws if the
    /// key is absent.
    /// </summary>
    [global::System.Serializable]
    internal sealed class sa<a, b> : FSharpFunc<Tuple<Tuple<a, b>,
        TimelineModule.RevisionSortKeys>, int> {
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal sa() {
        }

        public override int Invoke(
                Tuple<Tuple<a, b>,
                    TimelineModule.RevisionSortKeys> tupledArg) {
            var (_, sortKeys) = tupledArg;
            return ArrayModule.FindIndex(new sb(sortKeys),
                Program.activityBeforeAfterFloatKeys);
        }

        internal static readonly sa<a, b> crw = new sa<a, b>();
    }

    /// <summary>
    /// Predicate capturing sort keys; it matches a key equal to gav's key half.
    /// </summary>
    [global::System.Serializable]
    internal sealed class sb : FSharpFunc<Shared.RevisionKey, bool> {
        public TimelineModule.RevisionSortKeys r;

        [global::System.Diagnostics.DebuggerNonUserCode]
        internal sb(TimelineModule.RevisionSortKeys r) {
            this.r = r;
        }

        public override bool Invoke(Shared.RevisionKey key) {
            return key.Equals(r.gav.Item1);
        }
    }

    /// <summary>
    /// Slot-2 key message for the suspend/resume kind, built from
    /// activityBeforeAfterFloatKeys[idx]. sa returns positions in this same array.
    /// </summary>
    [global::System.Serializable]
    internal sealed class sc<a, b> : OptimizedClosures.FSharpFunc<int, Tuple<Tuple<a, b>,
        TimelineModule.RevisionSortKeys>, Msg> {
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal sc() {
        }

        public override Msg Invoke(int idx,
                Tuple<Tuple<a, b>,
                    TimelineModule.RevisionSortKeys> _arg83) {
            return Msg.NewChangeRevisionSortKey(
                SyntheticEventKind.SuspendResumeChangedKind, 2,
                Program.activityBeforeAfterFloatKeys[idx]);
        }

        internal static readonly sc<a, b> crx = new sc<a, b>();
    }

    /// <summary>
    /// True only when gav's direction half is Ascending.
    /// </summary>
    [global::System.Serializable]
    internal sealed class sd<a, b> : FSharpFunc<Tuple<Tuple<a, b>,
        TimelineModule.RevisionSortKeys>, bool> {
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal sd() {
        }

        public override bool Invoke(
                Tuple<Tuple<a, b>,
                    TimelineModule.RevisionSortKeys> tupledArg) {
            var (_, sortKeys) = tupledArg;
            return sortKeys.gav.Item2.Equals(
                Shared.RevisionKeyDirection.Ascending);
        }

        internal static readonly sd<a, b> cry = new sd<a, b>();
    }

    /// <summary>
    /// Slot-2 direction message for the suspend/resume kind, with the same true-to-Ascending,
    /// false-to-Descending mapping as the other direction builders.
    /// </summary>
    [global::System.Serializable]
    internal sealed class se<a, b> : OptimizedClosures.FSharpFunc<bool, Tuple<Tuple<a, b>,
        TimelineModule.RevisionSortKeys>, Msg> {
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal se() {
        }

        public override Msg Invoke(bool isAsc,
                Tuple<Tuple<a, b>,
                    TimelineModule.RevisionSortKeys> _arg85) {
            var revKeyKind = SyntheticEventKind.SuspendResumeChangedKind;
            int choiceIdx = 2;
            return Msg.NewChangeRevisionSortKeyDirection(revKeyKind,
                choiceIdx, isAsc ? Shared.RevisionKeyDirection.Ascending :
                Shared.RevisionKeyDirection.Descending);
        }

        internal static readonly se<a, b> crz = new se<a, b>();
    }

    /// <summary>
    /// Returns the same shared activityBeforeAfterFloatLabels array as ru, not a copy, and ignores
    /// its argument.
    /// </summary>
    [global::System.Serializable]
    internal sealed class sf<a, b> : FSharpFunc<Tuple<Tuple<a, b>,
        TimelineModule.RevisionSortKeys>, string[]> {
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal sf() {
        }

        public override string[] Invoke(
                Tuple<Tuple<a, b>,
                    TimelineModule.RevisionSortKeys> _arg86) {
            return Program.activityBeforeAfterFloatLabels;
        }

        internal static readonly sf<a, b> csa = new sf<a, b>();
    }

    /// <summary>
    /// Position of gaw's key in activityBeforeAfterFloatKeys via an sh predicate; it throws when
    /// the key matches no element.
    /// </summary>
    [global::System.Serializable]
    internal sealed class sg<a, b> : FSharpFunc<Tuple<Tuple<a, b>,
        TimelineModule.RevisionSortKeys>, int> {
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal sg() {
        }

        public override int Invoke(
                Tuple<Tuple<a, b>,
                    TimelineModule.RevisionSortKeys> tupledArg) {
            var (_, sortKeys) = tupledArg;
            return ArrayModule.FindIndex(new sh(sortKeys),
                Program.activityBeforeAfterFloatKeys);
        }

        internal static readonly sg<a, b> csb = new sg<a, b>();
    }

    /// <summary>
    /// Predicate capturing sort keys; it matches a key equal to gaw's key half.
    /// </summary>
    [global::System.Serializable]
    internal sealed class sh : FSharpFunc<Shared.RevisionKey, bool> {
        public TimelineModule.RevisionSortKeys r;

        [global::System.Diagnostics.DebuggerNonUserCode]
        internal sh(TimelineModule.RevisionSortKeys r) {
            this.r = r;
        }

        public override bool Invoke(Shared.RevisionKey key) {
            return key.Equals(r.gaw.Item1);
        }
    }

    /// <summary>
    /// Slot-1 key message for the external early-start kind, reading activityBeforeAfterFloatKeys
    /// at idx, the array sg searches.
    /// </summary>
    [global::System.Serializable]
    internal sealed class si<a, b> : OptimizedClosures.FSharpFunc<int, Tuple<Tuple<a, b>,
        TimelineModule.RevisionSortKeys>, Msg> {
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal si() {
        }

        public override Msg Invoke(int idx,
                Tuple<Tuple<a, b>,
                    TimelineModule.RevisionSortKeys> _arg88) {
            return Msg.NewChangeRevisionSortKey(
                SyntheticEventKind.ActivityExternalEarlyStartChangedKind, 1,
                Program.activityBeforeAfterFloatKeys[idx]);
        }

        internal static readonly si<a, b> csc = new si<a, b>();
    }

    /// <summary>
    /// True only when gaw's direction half is Ascending.
    /// </summary>
    [global::System.Serializable]
    internal sealed class sj<a, b> : FSharpFunc<Tuple<Tuple<a, b>,
        TimelineModule.RevisionSortKeys>, bool> {
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal sj() {
        }

        public override bool Invoke(
                Tuple<Tuple<a, b>,
                    TimelineModule.RevisionSortKeys> tupledArg) {
            var (_, sortKeys) = tupledArg;
            return sortKeys.gaw.Item2.Equals(
                Shared.RevisionKeyDirection.Ascending);
        }

        internal static readonly sj<a, b> csd = new sj<a, b>();
    }

    /// <summary>
    /// Slot-1 direction message for the external early-start kind: true gives Ascending, false
    /// gives Descending.
    /// </summary>
    [global::System.Serializable]
    internal sealed class sk<a, b> : OptimizedClosures.FSharpFunc<bool, Tuple<Tuple<a, b>,
        TimelineModule.RevisionSortKeys>, Msg> {
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal sk() {
        }

        public override Msg Invoke(bool isAsc,
                Tuple<Tuple<a, b>,
                    TimelineModule.RevisionSortKeys> _arg90) {
            var revKeyKind =
                SyntheticEventKind.ActivityExternalEarlyStartChangedKind;
            int choiceIdx = 1;
            return Msg.NewChangeRevisionSortKeyDirection(revKeyKind,
                choiceIdx, isAsc ? Shared.RevisionKeyDirection.Ascending :
                Shared.RevisionKeyDirection.Descending);
        }

        internal static readonly sk<a, b> cse = new sk<a, b>();
    }

    /// <summary>
    /// Position of gax's key in activityBeforeAfterFloatKeys via an sn predicate, with the same
    /// throw on no match.
    /// </summary>
    [global::System.Serializable]
    internal sealed class sl<a, b> : FSharpFunc<Tuple<Tuple<a, b>,
        TimelineModule.RevisionSortKeys>, int> {
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal sl() {
        }

        public override int Invoke(
                Tuple<Tuple<a, b>,
                    TimelineModule.RevisionSortKeys> tupledArg) {
            var (_, sortKeys) = tupledArg;
            return ArrayModule.FindIndex(new sn(sortKeys),
                Program.activityBeforeAfterFloatKeys);
        }

        internal static readonly sl<a, b> csf = new sl<a, b>();
    }

    /// <summary>
    /// Predicate capturing sort keys; it matches a key equal to gax's key half.
    /// </summary>
    [global::System.Serializable]
    internal sealed class sn : FSharpFunc<Shared.RevisionKey, bool> {
        public TimelineModule.RevisionSortKeys r;

        [global::System.Diagnostics.DebuggerNonUserCode]
        internal sn(TimelineModule.RevisionSortKeys r) {
            this.r = r;
        }

        public override bool Invoke(Shared.RevisionKey key) {
            return key.Equals(r.gax.Item1);
        }
    }

    /// <summary>
    /// Slot-2 key message for the external early-start kind, built from
    /// activityBeforeAfterFloatKeys[idx]; sl's result indexes this same array.
    /// </summary>
    [global::System.Serializable]
    internal sealed class so<a, b> : OptimizedClosures.FSharpFunc<int, Tuple<Tuple<a, b>,
        TimelineModule.RevisionSortKeys>, Msg> {
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal so() {
        }

        public override Msg Invoke(int idx,
                Tuple<Tuple<a, b>,
                    TimelineModule.RevisionSortKeys> _arg92) {
            return Msg.NewChangeRevisionSortKey(
                SyntheticEventKind.ActivityExternalEarlyStartChangedKind, 2,
                Program.activityBeforeAfterFloatKeys[idx]);
        }

        internal static readonly so<a, b> csg = new so<a, b>();
    }

    /// <summary>
    /// True only when gax's direction half is Ascending.
    /// </summary>
    [global::System.Serializable]
    internal sealed class sp<a, b> : FSharpFunc<Tuple<Tuple<a, b>,
        TimelineModule.RevisionSortKeys>, bool> {
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal sp() {
        }

        public override bool Invoke(
                Tuple<Tuple<a, b>,
                    TimelineModule.RevisionSortKeys> tupledArg) {
            var (_, sortKeys) = tupledArg;
            return sortKeys.gax.Item2.Equals(
                Shared.RevisionKeyDirection.Ascending);
        }

        internal static readonly sp<a, b> csh = new sp<a, b>();
    }

    /// <summary>
    /// Slot-2 direction message for the external early-start kind: true maps to Ascending, false to
    /// Descending.
    /// </summary>
    [global::System.Serializable]
    internal sealed class sq<a, b> : OptimizedClosures.FSharpFunc<bool, Tuple<Tuple<a, b>,
        TimelineModule.RevisionSortKeys>, Msg> {
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal sq() {
        }

        public override Msg Invoke(bool isAsc,
                Tuple<Tuple<a, b>,
                    TimelineModule.RevisionSortKeys> _arg94) {
            var revKeyKind =
                SyntheticEventKind.ActivityExternalEarlyStartChangedKind;
            int choiceIdx = 2;
            return Msg.NewChangeRevisionSortKeyDirection(revKeyKind,
                choiceIdx, isAsc ? Shared.RevisionKeyDirection.Ascending :
                Shared.RevisionKeyDirection.Descending);
        }

        internal static readonly sq<a, b> csj = new sq<a, b>();
    }

    /// <summary>
    /// Ignores its argument and returns the shared activityBeforeAfterFloatKeys array itself. These
    /// are the same keys the index finders search and the key-message builders read by position.
    /// </summary>
    [global::System.Serializable]
    internal sealed class sr<a, b> : FSharpFunc<Tuple<Tuple<a, b>,
        TimelineModule.RevisionSortKeys>, Shared.RevisionKey[]> {
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal sr() {
        }

        public override Shared.RevisionKey[] Invoke(
                Tuple<Tuple<a, b>,
                    TimelineModule.RevisionSortKeys> _arg95) {
            return Program.activityBeforeAfterFloatKeys;
        }

        internal static readonly sr<a, b> csk = new sr<a, b>();
    }

    [global::System.Serializable]
    internal sealed partial class ss<a, b> : FSharpFunc<Tuple<Tuple<a, b>,
        TimelineModule.RevisionSortKeys>, int> {
        /// <summary>
        /// Parameterless internal constructor; DebuggerNonUserCode lets the debugger step over it
        /// as non-user code.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal ss() {
        }
    }
}
