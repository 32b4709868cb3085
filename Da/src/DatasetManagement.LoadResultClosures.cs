/*
 * Provides F# function objects used in dataset loading: string mapping, activity bullet text,
 * picking and recording failed snapshot loads, and a per-project scan for activities with
 * partial-hour timing. The string-mapping pair composes so that a curried two-string function is
 * applied one argument at a time. ChooseParseErrorSnapshot, SnapshotStopIndex and AddLoadFailure
 * each consume or inspect SnapshotToLoad values, with AddLoadFailure folding failures into an
 * immutable map. FindPartialHourActivities returns a (project index, activity ids) pair, the same
 * shape StoreProjectResult writes into its captured dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using static Da.ScheduleCaching;
using Activity = Drarotro.Activity;

namespace Da
{
    public static partial class DatasetManagement
    {
        /// <summary>
        /// Wraps another one-argument string function and forwards each call to it unchanged.
        /// </summary>
        [Serializable]
        internal sealed class StringMapClosure : FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> clo2;

            [DebuggerNonUserCode]
            internal StringMapClosure(FSharpFunc<string, string> clo2)
            {
                this.clo2 = clo2;
            }

            public override string Invoke(string arg20)
            {
                return clo2.Invoke(arg20);
            }
        }

        [Serializable]
        internal sealed class CurriedStringMapClosure : FSharpFunc<string, FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, string>> clo1;

            [DebuggerNonUserCode]
            internal CurriedStringMapClosure(FSharpFunc<string, FSharpFunc<string, string>> clo1)
            {
                this.clo1 = clo1;
            }

            /// <summary>
            /// Applies only the first argument now and returns a function waiting for the second,
            /// so invoking with a then b yields clo1(a)(b).
            /// </summary>
            public override FSharpFunc<string, string> Invoke(string arg10)
            {
                var clo2 = this.clo1.Invoke(arg10);
                return new StringMapClosure(clo2);
            }
        }

        [Serializable]
        internal sealed class FormatActivityBullet : FSharpFunc<Activity, string>
        {
            [DebuggerNonUserCode]
            internal FormatActivityBullet()
            {
            }

            /// <summary>
            /// For an activity with Code A100 and Name Pour slab this yields "• [A100] Pour slab".
            /// </summary>
            public override string Invoke(Activity act)
            {
                return "• [" + act.Code + "] " + act.Name;
            }

            internal static readonly FormatActivityBullet Instance = new FormatActivityBullet();
        }

        [Serializable]
        internal sealed class ChooseParseErrorSnapshot :
            FSharpFunc<Tuple<SnapshotToLoad, LoadFailure>, FSharpOption<SnapshotToLoad>>
        {
            [DebuggerNonUserCode]
            internal ChooseParseErrorSnapshot()
            {
            }

            /// <summary>
            /// Selects a snapshot only when its failure is the ParseError case and that error's
            /// inner item is its own first case; every other failure is dropped.
            /// </summary>
            public override
                FSharpOption<SnapshotToLoad> Invoke(
                    Tuple<SnapshotToLoad, LoadFailure> tupledArg)
            {
                var snap = tupledArg.Item1;
                var failure = tupledArg.Item2;
                // Tag 0 is the ParseError case, which is what makes the cast below valid.
                if (failure.Tag == 0)
                {
                    var pe = (LoadFailure.ParseError)failure;
                    if (pe.item.Tag == 0)
                    {
                        return FSharpOption<SnapshotToLoad>.Some(snap);
                    }
                }

                // A null FSharpOption is F#'s None, which tells a choose-style caller to skip this
                // pair.
                return null;
            }

            internal static readonly ChooseParseErrorSnapshot Instance = new ChooseParseErrorSnapshot();
        }

        [Serializable]
        internal sealed class SnapshotStopIndex : FSharpFunc<SnapshotToLoad, int>
        {
            [DebuggerNonUserCode]
            internal SnapshotStopIndex()
            {
            }

            /// <summary>
            /// Returns the file's node id, which can differ from the snapshotNodeId that
            /// AddLoadFailure uses as its key.
            /// </summary>
            public override int Invoke(SnapshotToLoad snap)
            {
                return snap.xerNodeId;
            }

            internal static readonly SnapshotStopIndex Instance = new SnapshotStopIndex();
        }

        [Serializable]
        internal sealed class AddLoadFailure : OptimizedClosures.FSharpFunc<FSharpMap<int, Tuple<string, string>>,
            Tuple<SnapshotToLoad, LoadFailure>, FSharpMap<int, Tuple<string, string>>>
        {
            [DebuggerNonUserCode]
            internal AddLoadFailure()
            {
            }

            /// <summary>
            /// This is a fold step: the accumulated map comes first and one (snapshot, failure)
            /// pair second, and an F# Map is immutable, so a new map is returned each time.
            /// </summary>
            public override FSharpMap<int, Tuple<string, string>> Invoke(
                FSharpMap<int, Tuple<string, string>> errors, Tuple<SnapshotToLoad, LoadFailure> tupledArg)
            {
                var snap = tupledArg.Item1;
                var failure = tupledArg.Item2;
                // Errors are keyed by the snapshot's node id, while SnapshotStopIndex reads its
                // file's node id.
                var uptoIdx = snap.snapshotNodeId;
                // Turns the failure into the pair of strings stored in the map.
                var item = DatasetManagement.describeLoadFailure(failure);
                // Map.Add replaces any existing entry, so when two failures share a snapshot
                // only the later one folded in is kept.
                return errors.Add(uptoIdx, item);
            }

            internal static readonly AddLoadFailure Instance = new AddLoadFailure();
        }

        /// <summary>
        /// Holds the loaded dataset so it can be invoked once per project index, returning that
        /// index with the ids of activities whose timing is not on whole hours.
        /// </summary>
        [Serializable]
        internal sealed class FindPartialHourActivities : FSharpFunc<int, ValueTuple<int, int[]>>
        {
            public LoadedDataset dataset;

            [DebuggerNonUserCode]
            internal FindPartialHourActivities(LoadedDataset dataset)
            {
                this.dataset = dataset;
            }

            public override ValueTuple<int, int[]> Invoke(int projId)
            {
                var arr = this.dataset.schedules;
                // projId indexes straight into the raw backing array with no bounds check beyond
                // the array's own, so it must be a valid position in schedules.
                var sched = arr.rawArrayUnsafe[projId];
                var accum = new List<int>();
                var arg = sched.Activities.rawArrayUnsafe;
                // Ids are added in the activities' array order, and a project with no matching
                // activities yields an empty array.
                for (var i = 0; i <= arg.Length - 1; ++i)
                {
                    var act = arg[i];
                    var flag = act.ActualStart.IsSome && act.ActualStart.Item.Minute != 0;
                    // An activity matches if its actual start or finish has a nonzero minute, or
                    // its remaining duration is not a multiple of 60. For example, 90 leaves a
                    // remainder of 30 and matches, 120 does not, and -30 matches because C# keeps
                    // the sign of the remainder.
                    if (flag || (act.ActualFinish.IsSome && act.ActualFinish.Item.Minute != 0) || (act.RemainingDuration % 60 != 0))
                    {
                        accum.Add(act.Id);
                    }
                }

                return new ValueTuple<int, int[]>(projId, accum.ToArray());
            }
        }

        [Serializable]
        internal sealed class StoreProjectResult :
            FSharpFunc<ValueTuple<int, int[]>, Microsoft.FSharp.Core.Unit>
        {
            public Dictionary<int, int[]> output;

            [DebuggerNonUserCode]
            internal StoreProjectResult(Dictionary<int, int[]> output)
            {
                this.output = output;
            }

            /// <summary>
            /// The indexer overwrites any earlier entry for the same project instead of throwing as
            /// Dictionary.Add would, so the last result stored for an index wins.
            /// </summary>
            public override Microsoft.FSharp.Core.Unit Invoke(ValueTuple<int, int[]> _arg1)
            {
                this.output[_arg1.Item1] = _arg1.Item2;
                // Null is F#'s unit value; the call is made only for its effect on the dictionary.
                return null;
            }
        }

    }
}
