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
using Drarotro.Cs;
using ScheduleCaching;
using Activity = Drarotro.Activity;

namespace Da
{
    public static partial class DatasetManagement
    {
        internal sealed partial class TryFinallyCompensation
        {
            internal bool Invoke(
                ref ResumableStateMachine<TaskStateMachineData<OpenProjectModel>> sm)
            {
                return this.compensation.Invoke(ref sm);
            }
        }

        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [SpecialName]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class TryFinallyStep
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public ResumableCode<TaskStateMachineData<OpenProjectModel>,
                Microsoft.FSharp.Core.Unit> body;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public ResumableCode<TaskStateMachineData<OpenProjectModel>,
                Microsoft.FSharp.Core.Unit> compensation;

            public TryFinallyStep(
                ResumableCode<TaskStateMachineData<OpenProjectModel>, Microsoft.FSharp.Core.Unit> body,
                ResumableCode<TaskStateMachineData<OpenProjectModel>, Microsoft.FSharp.Core.Unit> compensation)
            {
                this.body = body;
                this.compensation = compensation;
            }

            internal bool Invoke(
                ref ResumableStateMachine<TaskStateMachineData<OpenProjectModel>> sm)
            {
                // Runs the body and then the compensation whether the body completes, fails or
                // suspends partway, so the cleanup also runs after an asynchronous resume.
                return
                    ResumableCode.TryFinallyAsyncDynamic(ref sm, this.body,
                        new ResumableCode<TaskStateMachineData<OpenProjectModel>,
                            Microsoft.FSharp.Core.Unit>(
                            new TryFinallyCompensation(this.compensation).Invoke));
            }
        }

        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [SpecialName]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class DelayStep
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Microsoft.FSharp.Core.Unit,
                    ResumableCode<TaskStateMachineData<OpenProjectModel>, OpenProjectModel>>
                generator;

            public DelayStep(
                FSharpFunc<
                        Microsoft.FSharp.Core.Unit,
                        ResumableCode<TaskStateMachineData<OpenProjectModel>, OpenProjectModel>
                    > generator)
            {
                this.generator = generator;
            }

            internal bool Invoke(
                ref ResumableStateMachine<TaskStateMachineData<OpenProjectModel>> sm)
            {
                // The generator is called with null because the F# unit value is represented as
                // null; the step it returns is built only when the state machine first runs it.
                return this.generator.Invoke(null).Invoke(ref sm);
            }
        }

        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [SpecialName]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class CombineStep
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public ResumableCode<TaskStateMachineData<OpenProjectModel>,
                    Microsoft.FSharp.Core.Unit>
                task1;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public ResumableCode<TaskStateMachineData<OpenProjectModel>, OpenProjectModel>
                task2;

            public CombineStep(
                ResumableCode<TaskStateMachineData<OpenProjectModel>, Microsoft.FSharp.Core.Unit>
                    task1,
                ResumableCode<TaskStateMachineData<OpenProjectModel>, OpenProjectModel>
                    task2)
            {
                this.task1 = task1;
                this.task2 = task2;
            }

            internal bool Invoke(
                ref ResumableStateMachine<TaskStateMachineData<OpenProjectModel>> sm)
            {
                // Runs task1 to completion before task2; if task1 suspends, task2 starts only
                // after it resumes and finishes.
                return
                    ResumableCode.CombineDynamic(ref sm, this.task1,
                        this.task2);
            }
        }

        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [SpecialName]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal static class ZeroStep
        {
            internal static bool Invoke(
                ref ResumableStateMachine<TaskStateMachineData<OpenProjectModel>> sm)
            {
                // Returning true marks the step as finished with nothing to await.
                return true;
            }
        }

        [Serializable]
        internal sealed class RefreshXersStep :
            FSharpFunc<Microsoft.FSharp.Core.Unit,
                ResumableCode<TaskStateMachineData<OpenProjectModel>, OpenProjectModel>>
        {
            public OpenProjectModel projectModel;
            public List<Tuple<int, string>> xersToRefresh;

            [DebuggerNonUserCode]
            internal RefreshXersStep(OpenProjectModel projectModel, List<Tuple<int, string>> xersToRefresh)
            {
                this.projectModel = projectModel;
                this.xersToRefresh = xersToRefresh;
            }

            /// <summary>
            /// Refreshes the listed export files against the model and passes the refreshed model
            /// on as the task result.
            /// </summary>
            public override ResumableCode<TaskStateMachineData<OpenProjectModel>, OpenProjectModel> Invoke(
                Microsoft.FSharp.Core.Unit unitVar)
            {
                var task =
                    refreshXerFiles(this.xersToRefresh,
                        this.projectModel);
                var continuation = ReturnContinuation.Instance;
                // The bind awaits the refresh task and then hands its result to the shared return
                // continuation.
                return new ResumableCode<TaskStateMachineData<OpenProjectModel>,
                        OpenProjectModel>(
                    new BindStep(task, continuation).Invoke);
            }
        }

        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [SpecialName]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class ReturnStep
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public OpenProjectModel v;

            public ReturnStep(OpenProjectModel v)
            {
                this.v = v;
            }

            internal bool Invoke(
                ref ResumableStateMachine<TaskStateMachineData<OpenProjectModel>> sm)
            {
                // Storing the value in Data.Result is what completes the task with that model.
                sm.Data.Result = this.v;
                return true;
            }
        }

        [Serializable]
        internal sealed class ReturnContinuation :
            FSharpFunc<OpenProjectModel,
                ResumableCode<TaskStateMachineData<OpenProjectModel>, OpenProjectModel>>
        {
            [DebuggerNonUserCode]
            internal ReturnContinuation()
            {
            }

            public override ResumableCode<TaskStateMachineData<OpenProjectModel>, OpenProjectModel> Invoke(
                OpenProjectModel v)
            {
                return new ResumableCode<TaskStateMachineData<OpenProjectModel>, OpenProjectModel>(
                    new ReturnStep(v).Invoke);
            }

            /// <summary>
            /// The continuation holds no state, so one shared instance serves every call.
            /// </summary>
            internal static readonly ReturnContinuation Instance = new ReturnContinuation();
        }

        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [SpecialName]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class BindStep
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Task<OpenProjectModel> task;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<OpenProjectModel,
                ResumableCode<TaskStateMachineData<OpenProjectModel>, OpenProjectModel>> continuation;

            public BindStep(
                Task<OpenProjectModel> task,
                FSharpFunc<OpenProjectModel,
                    ResumableCode<TaskStateMachineData<OpenProjectModel>, OpenProjectModel>> continuation)
            {
                this.task = task;
                this.continuation = continuation;
            }

            internal bool Invoke(
                ref ResumableStateMachine<TaskStateMachineData<OpenProjectModel>> sm)
            {
                // Awaits the task without blocking; when it is not yet complete the state machine
                // suspends here and resumes into the continuation.
                return
                    TaskBuilderExtensions.HighPriority.__n42f5c17c0795311728964aa3<
                        OpenProjectModel,
                        OpenProjectModel, OpenProjectModel>(ref sm, this.task, this.continuation);
            }
        }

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

            /// <summary>
            /// Forwards the second argument to the partially applied function, completing a
            /// two-argument string map.
            /// </summary>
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

            public override FSharpFunc<string, string> Invoke(string arg10)
            {
                // Applies the first argument now and defers the second to the returned closure.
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

            public override string Invoke(Activity act)
            {
                // Produces one bullet line per activity, for example "• [A100] Pour slab". A null
                // code or name concatenates as empty text.
                return "• [" + act.Code + "] " + act.Name;
            }

            internal static readonly FormatActivityBullet Instance = new FormatActivityBullet();
        }

        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [SpecialName]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal partial struct OpenProjectStateMachine : IAsyncStateMachine,
            IResumableStateMachine<TaskStateMachineData<OpenProjectModel>>
        {
            /// <summary>
            /// The state machine is a struct, so it must be updated by reference; a copy would lose
            /// the resumption point and the awaiter.
            /// </summary>
            public TaskStateMachineData<OpenProjectModel> Data;
            /// <summary>
            /// Records where to resume after an await completes.
            /// </summary>
            public int ResumptionPoint;
            public Tuple<SnapshotToLoad, LoadFailure>[] snapshotErrors;
            public OpenProjectModel projectModel;
            public TaskAwaiter<OpenProjectModel> awaiter;

            int IResumableStateMachine<TaskStateMachineData<OpenProjectModel>>.ResumptionPoint
            {
                get { return this.ResumptionPoint; }
            }

            TaskStateMachineData<OpenProjectModel> IResumableStateMachine<TaskStateMachineData<OpenProjectModel>>.Data
            {
                get { return this.Data; }
                set { this.Data = value; }
            }
        }

        [Serializable]
        internal sealed class ChooseParseErrorSnapshot :
            FSharpFunc<Tuple<SnapshotToLoad, LoadFailure>, FSharpOption<SnapshotToLoad>>
        {
            [DebuggerNonUserCode]
            internal ChooseParseErrorSnapshot()
            {
            }

            public override
                FSharpOption<SnapshotToLoad> Invoke(
                    Tuple<SnapshotToLoad, LoadFailure> tupledArg)
            {
                var snap = tupledArg.Item1;
                var failure = tupledArg.Item2;
                // Only a ParseError whose inner case is the first case keeps its snapshot; every
                // other failure, including other ParseError cases, is dropped by returning None.
                if (failure.Tag == 0)
                {
                    var pe = (LoadFailure.ParseError)failure;
                    if (pe.item.Tag == 0)
                    {
                        return FSharpOption<SnapshotToLoad>.Some(snap);
                    }
                }

                // Null is None for an F# option, so this drops the pair from the chosen results.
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

            public override int Invoke(SnapshotToLoad snap)
            {
                return snap.stopIdx;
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

            public override FSharpMap<int, Tuple<string, string>> Invoke(
                FSharpMap<int, Tuple<string, string>> errors, Tuple<SnapshotToLoad, LoadFailure> tupledArg)
            {
                var snap = tupledArg.Item1;
                var failure = tupledArg.Item2;
                // Errors are keyed by uptoIndex, while SnapshotStopIndex reads stopIdx; the two
                // indexes are different fields of the snapshot.
                var uptoIdx = snap.uptoIndex;
                var item = DatasetManagement.describeLoadFailure(failure);
                // Map.Add replaces any existing entry, so when two failures share an uptoIndex
                // only the later one folded in is kept.
                return errors.Add(uptoIdx, item);
            }

            internal static readonly AddLoadFailure Instance = new AddLoadFailure();
        }

        [Serializable]
        internal sealed class FindPartialHourActivities : FSharpFunc<int, ValueTuple<int, int[]>>
        {
            public LoadedDataset dataset;

            [DebuggerNonUserCode]
            internal FindPartialHourActivities(LoadedDataset dataset)
            {
                this.dataset = dataset;
            }

            /// <summary>
            /// Returns the project id with the ids of its flagged activities, so results computed
            /// apart can be stored by id afterwards. A schedule with no activities yields an empty
            /// array, not a missing entry.
            /// </summary>
            public override ValueTuple<int, int[]> Invoke(int projId)
            {
                var arr = this.dataset.prjs;
                // projId indexes straight into the raw backing array with no bounds check beyond
                // the array's own, so it must be a valid position in prjs.
                var sched = arr.rawArrayUnsafe[projId];
                var accum = new List<int>();
                var arg = sched.Activities.rawArrayUnsafe;
                for (var i = 0; i <= arg.Length - 1; ++i)
                {
                    var act = arg[i];
                    // The minute-only check catches times off the hour; seconds are not inspected,
                    // so 08:00:30 passes as whole-hour.
                    var flag = act.ActualStart.IsSome && act.ActualStart.Item.Minute != 0;
                    // An activity is flagged when its actual start, its actual finish or its
                    // remaining duration breaks a whole hour. RemainingDuration is tested modulo
                    // 60, so it is in minutes: 90 is flagged, 120 is not. A negative non-multiple
                    // such as -30 also gives a nonzero remainder and is flagged.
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

            public override Microsoft.FSharp.Core.Unit Invoke(ValueTuple<int, int[]> _arg1)
            {
                // Uses the indexer rather than Add, so a repeated project id overwrites the
                // earlier result instead of throwing.
                this.output[_arg1.Item1] = _arg1.Item2;
                return null;
            }
        }

        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed partial class ObfuscationByteStringsSet : IEquatable<ObfuscationByteStringsSet>,
            IStructuralEquatable
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal ByteStringSet _calendarName;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal ByteStringSet _taskCode;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal ByteStringSet _taskName;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal ByteStringSet _wbsShortName;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal ByteStringSet _wbsName;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public ByteStringSet calendarName
            {
                [DebuggerNonUserCode]
                get { return this._calendarName; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public ByteStringSet taskCode
            {
                [DebuggerNonUserCode]
                get { return this._taskCode; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public ByteStringSet taskName
            {
                [DebuggerNonUserCode]
                get { return this._taskName; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public ByteStringSet wbsShortName
            {
                [DebuggerNonUserCode]
                get { return this._wbsShortName; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 4)]
            public ByteStringSet wbsName
            {
                [DebuggerNonUserCode]
                get { return this._wbsName; }
            }

            /// <summary>
            /// Keeps all fields and properties of the record when trimming, so reflection-based
            /// printing and comparison still find them.
            /// </summary>
            [DynamicDependency(
                DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields |
                DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties,
                typeof(ObfuscationByteStringsSet))]
            public ObfuscationByteStringsSet(ByteStringSet calendarName, ByteStringSet taskCode,
                ByteStringSet taskName, ByteStringSet wbsShortName, ByteStringSet wbsName)
            {
                this._calendarName = calendarName;
                this._taskCode = taskCode;
                this._taskName = taskName;
                this._wbsShortName = wbsShortName;
                this._wbsName = wbsName;
            }

            public override string ToString()
            {
                // Prints every field through F# structured formatting; this can be long when the
                // sets are large.
                return
                    ExtraTopLevelOperators.PrintFormatToString(
                        new PrintfFormat<FSharpFunc<ObfuscationByteStringsSet, string>,
                            Microsoft.FSharp.Core.Unit,
                            string, string, ObfuscationByteStringsSet>("%+A")).Invoke(this);
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                // Matches the F# generated pattern; for an instance call this is never null, so
                // the branch does not return.
                if (this == null) return 0;
                var num = 0;
                // Fields are mixed in reverse declaration order with the golden-ratio constant and
                // shifts, so swapping the order of these steps changes every hash. Integer
                // overflow wraps, as this is unchecked arithmetic.
                num =
                    -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this._wbsName) +
                                   ((num << 6) + (num >> 2)));
                num =
                    -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this._wbsShortName) +
                                   ((num << 6) + (num >> 2)));
                num =
                    -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this._taskName) +
                                   ((num << 6) + (num >> 2)));
                num =
                    -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this._taskCode) +
                                   ((num << 6) + (num >> 2)));
                return -1640531527 +
                       (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this._calendarName) + ((num << 6) + (num >> 2)));
            }

            public sealed override int GetHashCode()
            {
                // Uses F# structural equality, so two sets with equal contents hash alike.
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }
        }
    }
}
