/*
 * Provides helper functions and function objects for loading schedule snapshots and relating their
 * activities to a tree of WBS nodes. The static methods look up the WBS nodes of activities to
 * find a deepest common ancestor, and they build function objects that capture the two WBS arrays.
 * They also average progress into a percentage and overlay index-value changes onto a copy of a
 * snapshot buffer. UnificationActivity is a record that compares all five of its fields. The
 * nested FSharpFunc subclasses project snapshot fields, test calendars and results, wrap a curried
 * formatter, and run the load pipeline. LoadCachedSnapshot reads a cached or freshly parsed
 * schedule and validates it, while adding timings to two shared counters under locks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Drarotro;
using Drarotro.Scheduling;
using static Drarotro.XerParser;
using static Drarotro.Scheduling.EngineHelpers;
using UtilFs.Collections;

namespace Da
{
    public static partial class DelayCalculation
    {
        /// <summary>
        /// Returns the depth of the deepest WBS node shared by a relationship's predecessor and
        /// successor activities. actWbsNodes maps an activity index to an index into
        /// globalWbsNodes, so each endpoint takes two array lookups. An activity or node index
        /// outside its array throws from the raw array access. For example, if the predecessor sits
        /// under node A.B.C and the successor under A.B.D, the shared node is A.B, and its depth is
        /// returned.
        /// </summary>
        internal static int commonAncestorLevel(UtilFs.Collections.TypedIndexArray<Types.UnifiedWbsNode> globalWbsNodes, UtilFs.Collections.TypedIndexArray<int> actWbsNodes, Types.UnifiedRel succRel)
        {
            Types.UnifiedWbsNode unifiedWbsNode;
            // Resolve the predecessor first; actIdx and index are then reused for the successor.
            int actIdx = succRel.predActId;
            int index = actWbsNodes.rawArrayUnsafe[actIdx];
            unifiedWbsNode = globalWbsNodes.rawArrayUnsafe[index];
            actIdx = succRel.succActId;
            index = actWbsNodes.rawArrayUnsafe[actIdx];
            Types.UnifiedWbsNode wbsNode = globalWbsNodes.rawArrayUnsafe[index];
            return WbsTrees.getDeepestCommonAncestor(unifiedWbsNode, wbsNode).depth;
        }

        /// <summary>
        /// Captures both WBS arrays in a RelationshipCounter and returns it as a function value
        /// that maps a list of relationships to an int. The work happens only when that function is
        /// invoked, not here.
        /// </summary>
        internal static FSharpFunc<IReadOnlyList<Types.UnifiedRel>, int> relsCommonAncestorLevel(UtilFs.Collections.TypedIndexArray<Types.UnifiedWbsNode> globalWbsNodes, UtilFs.Collections.TypedIndexArray<int> actWbsNodes)
        {
            return new RelationshipCounter(globalWbsNodes, actWbsNodes);
        }

        /// <summary>
        /// Returns an ActivityWbsName closure over the same two arrays, typed as a function from an
        /// activity index to a string.
        /// </summary>
        internal static FSharpFunc<int, string> activityWbsPath(UtilFs.Collections.TypedIndexArray<Types.UnifiedWbsNode> globalWbsNodes, UtilFs.Collections.TypedIndexArray<int> actWbsNodes)
        {
            return new ActivityWbsName(globalWbsNodes, actWbsNodes);
        }

        /// <summary>
        /// Returns a ChainWbsName closure over the two arrays, typed as a function from an array of
        /// chain links to a string.
        /// </summary>
        internal static FSharpFunc<Trees.ChainLink[], string> chainWbsPath(UtilFs.Collections.TypedIndexArray<Types.UnifiedWbsNode> globalWbsNodes, UtilFs.Collections.TypedIndexArray<int> actWbsNodes)
        {
            return new ChainWbsName(globalWbsNodes, actWbsNodes);
        }

        /// <summary>
        /// Averages the per-structure values and reports the mean in the band from 80 to 100
        /// percent. A mean of 0 reports 80 and a mean of 1 reports 100.
        /// </summary>
        internal static void reportOverallStructureProgress(FSharpFunc<int, Unit> reportPercent, Dictionary<int, double> percentCompleteByStructure, Unit unitVar0)
        {
            double num;
            double num2 = 0.0;
            Dictionary<int, double>.Enumerator enumerator = percentCompleteByStructure.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    KeyValuePair<int, double> current = enumerator.Current;
                    // Only the values are summed; the structure ids in the keys play no part.
                    num2 += current.Value;
                }
            }
            finally
            {
                enumerator.Dispose();
            }
            // The mean is the sum divided by the number of entries, so every structure has equal
            // weight.
            num = num2 / percentCompleteByStructure.Count;
            // The mean is scaled by 20 and offset by 80, and the int cast truncates toward zero.
            // For example, values 0.5 and 1.0 give a mean of 0.75, then 0.75 * 20 + 80 = 95. A
            // mean of 0.76 gives 95.2, which is reported as 95.
            reportPercent.Invoke((int)(num * (100.0 - 80.0) + 80.0));
        }

        /// <summary>
        /// Returns the buffer for one facet: the previous customized snapshot's buffer with the
        /// changes applied, or the uncustomized snapshot's buffer if the facet is not customized.
        /// bufSelector chooses which array of a snapshot is meant.
        /// </summary>
        internal static TypedIndexArray<T> applyFacetChanges<T>(HashSet<SnapshotFacet> isCustomized, Types.ScheduleSnapshot prevCustomizedSnapshot, Types.ScheduleSnapshot uncustomizedSnapshot, SnapshotFacet facet, List<(int, T)> changes, FSharpFunc<Types.ScheduleSnapshot, TypedIndexArray<T>> bufSelector)
        {
            // For a facet that is not customized, changes is ignored completely and control falls
            // through to the uncustomized buffer.
            if (isCustomized.Contains(facet))
            {
                if (changes.Count == 0)
                {
                    // With no changes, the previous buffer instance itself is returned, so the
                    // caller shares it rather than getting a copy.
                    return bufSelector.Invoke(prevCustomizedSnapshot);
                }
                // Copy-on-write: the previous snapshot's array is copied in full before any write,
                // so prevCustomizedSnapshot keeps its old values.
                T[] oldArrayUnsafe = bufSelector.Invoke(prevCustomizedSnapshot).rawArrayUnsafe;
                T[] array = ArrayModule.ZeroCreate<T>(oldArrayUnsafe.Length);
                System.Array.Copy(oldArrayUnsafe, array, array.Length);
                TypedIndexArray<T> result = new TypedIndexArray<T>(array);
                // Changes are applied in list order, so for a duplicate index the last entry wins.
                // For example, a previous array [a, b, c] with changes [(1, x), (1, y)] becomes
                // [a, y, c], while the old array stays [a, b, c]. An index outside the array
                // throws.
                foreach (var tuple in changes)
                {
                    int item = tuple.Item1;
                    result.rawArrayUnsafe[item] = tuple.Item2;
                }
                return result;
            }
            return bufSelector.Invoke(uncustomizedSnapshot);
        }

        internal static FSharpFunc<double, Unit> periodProgressReporter(FSharpFunc<int, Unit> reportPercent, Dictionary<int, double> fractionCompleteByPeriod, double invNumPeriods, int periodId)
        {
            return new ReportPeriodProgress(reportPercent, fractionCompleteByPeriod, invNumPeriods, periodId);
        }

        [Serializable]
        public sealed partial class UnificationActivity : IEquatable<UnificationActivity>, IStructuralEquatable
        {
            /// <summary>
            /// Backing fields for the properties below. Only earliestActualFinish and visitState
            /// have setters; the other three are fixed once constructed.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal string codeValue;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal HashSet<string> namesValue;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public DateTime earliestActualFinishValue;
            /// <summary>
            /// Pairs of a predecessor activity and the relationship type that links it. The
            /// property is read-only, but the List itself can still be changed in place.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal List<(UnificationActivity, RelationshipType)> predecessorsValue;
            /// <summary>
            /// Settable visit state. Because it takes part in Equals and GetHashCode, changing it
            /// while the object is a key in a hashed collection changes its hash.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public ScheduleCaching.VisitState visitStateValue;
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public string code
            {
                [DebuggerNonUserCode]
                get
                {
                    return codeValue;
                }
            }
            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public HashSet<string> names
            {
                [DebuggerNonUserCode]
                get
                {
                    return namesValue;
                }
            }
            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public DateTime earliestActualFinish
            {
                [DebuggerNonUserCode]
                get
                {
                    return earliestActualFinishValue;
                }
                [DebuggerNonUserCode]
                set
                {
                    earliestActualFinishValue = value;
                }
            }
            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public List<(UnificationActivity, RelationshipType)> predecessors
            {
                [DebuggerNonUserCode]
                get
                {
                    return predecessorsValue;
                }
            }
            [CompilationMapping(SourceConstructFlags.Field, 4)]
            public ScheduleCaching.VisitState visitState
            {
                [DebuggerNonUserCode]
                get
                {
                    return visitStateValue;
                }
                [DebuggerNonUserCode]
                set
                {
                    visitStateValue = value;
                }
            }
            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(UnificationActivity))]
            public UnificationActivity(
              string code,
              HashSet<string> names,
              DateTime earliestActualFinish,
              List<(UnificationActivity, RelationshipType)> predecessors,
              ScheduleCaching.VisitState visitState)
            {
                codeValue = code;
                namesValue = names;
                earliestActualFinishValue = earliestActualFinish;
                predecessorsValue = predecessors;
                visitStateValue = visitState;
            }

            /// <summary>
            /// Formats the whole record with the F# structured "%+A" printer, so the predecessor
            /// activities in the list are printed as well.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<UnificationActivity, string>, Unit, string, string, UnificationActivity>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Folds the field hashes in reverse declaration order: visitState, predecessors,
            /// earliestActualFinish, names, then code. Each step computes constant + (fieldHash +
            /// ((acc &lt;&lt; 6) + (acc &gt;&gt; 2))), so the order of the fields changes the
            /// result.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    ref ScheduleCaching.VisitState local = ref visitStateValue;
                    int hashCode = local.GetHashCode(comp);
                    int x = hashCode;
                    // The accumulator starts at 0, so this first step reduces to -1640531527 +
                    // hashCode of the visit state.
                    num = -1640531527 + (x + ((num << 6) + (num >> 2)));
                    int num2 = num;
                    x = LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, predecessorsValue);
                    num = -1640531527 + (x + ((num2 << 6) + (num2 >> 2)));
                    x = LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, earliestActualFinishValue);
                    num2 = -1640531527 + (x + ((num << 6) + (num >> 2)));
                    x = LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, namesValue);
                    num = -1640531527 + (x + ((num2 << 6) + (num2 >> 2)));
                    // Code is folded in last with the same constant and shift mixing as the other
                    // fields, but written out in separate steps.
                    num2 = -1640531527;
                    var codeText = codeValue;
                    int num3;
                    // A null code contributes 0 instead of throwing. A non-null code uses
                    // string.GetHashCode, which in .NET Core can differ between processes.
                    if (codeText == null)
                    {
                        num3 = 0;
                    }
                    else
                    {
                        num3 = (codeText).GetHashCode();
                    }

                    x = num3;
                    num = num2 + (x + ((num << 6) + (num >> 2)));
                    return num;
                }

                return 0;
            }

            /// <summary>
            /// Uses the library's generic equality comparer, so it agrees with the comparer-taking
            /// overload when that overload receives the same comparer.
            /// </summary>
            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Compares the fields in declaration order and stops at the first mismatch: code with
            /// ordinal string equality, then names, then the date, then predecessors, then
            /// visitState. The two collection fields and visitState are compared with the supplied
            /// comparer.
            /// </summary>
            public bool Equals(UnificationActivity obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        if (string.Equals(codeValue, obj.codeValue))
                        {
                            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, namesValue, obj.namesValue))
                            {
                                if (DateTime.Equals(earliestActualFinishValue, obj.earliestActualFinishValue))
                                {
                                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, predecessorsValue, obj.predecessorsValue))
                                    {
                                        ref ScheduleCaching.VisitState local = ref visitStateValue;
                                        return local.Equals(obj.visitStateValue, comp);
                                    }

                                    return false;
                                }

                                return false;
                            }

                            return false;
                        }

                        return false;
                    }

                    return false;
                }
                else
                {
                    // Reached only when this is null, in which case two nulls count as equal.
                    return obj == null;
                }
            }

            /// <summary>
            /// A null or an object of any other type gives false without calling the typed
            /// overload.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                UnificationActivity _;
                UnificationActivity obj2 = _ = (obj as UnificationActivity);
                if (_ != null)
                {
                    return Equals(obj2, comp);
                }

                return false;
            }

            /// <summary>
            /// Same field order and short-circuiting as the comparer overload, but names and
            /// predecessors use the library's equivalence-relation generic equality, and visitState
            /// uses its own parameterless Equals.
            /// </summary>
            public bool Equals(UnificationActivity obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        if (string.Equals(codeValue, obj.codeValue))
                        {
                            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(namesValue, obj.namesValue))
                            {
                                if (DateTime.Equals(earliestActualFinishValue, obj.earliestActualFinishValue))
                                {
                                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(predecessorsValue, obj.predecessorsValue))
                                    {
                                        ref ScheduleCaching.VisitState local = ref visitStateValue;
                                        return local.Equals(obj.visitStateValue);
                                    }

                                    return false;
                                }

                                return false;
                            }

                            return false;
                        }

                        return false;
                    }

                    return false;
                }
                else
                {
                    return obj == null;
                }
            }

            /// <summary>
            /// Sealed so that derived types cannot break the agreement with GetHashCode. A null or
            /// an object of another type returns false.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                UnificationActivity _;
                UnificationActivity obj2 = _ = (obj as UnificationActivity);
                if (_ != null)
                {
                    return Equals(obj2);
                }

                return false;
            }
        }

        /// <summary>
        /// Predicate that is true when the calendar's standard shifts hold no shifts on any day. An
        /// empty StandardShifts array also yields true, because ForAll holds for no elements.
        /// </summary>
        [Serializable]
        internal sealed class CalendarHasNoWorkHours : FSharpFunc<Drarotro.Calendar, bool>
        {
            [DebuggerNonUserCode]
            internal CalendarHasNoWorkHours()
            {
            }

            public override bool Invoke(Drarotro.Calendar cal)
            {
                // For example, a calendar whose seven day arrays all have length 0 returns true,
                // while a single shift on one day makes it false.
                return ArrayModule.ForAll(DayHasNoShifts.Instance, cal.StandardShifts);
            }

            internal static readonly CalendarHasNoWorkHours Instance = new CalendarHasNoWorkHours();
        }

        /// <summary>
        /// Predicate that is true for a day whose shift array is empty. The array must not be null,
        /// because Length is read directly.
        /// </summary>
        [Serializable]
        internal sealed class DayHasNoShifts : FSharpFunc<Drarotro.WorkShift[], bool>
        {
            [DebuggerNonUserCode]
            internal DayHasNoShifts()
            {
            }

            public override bool Invoke(Drarotro.WorkShift[] dayShifts)
            {
                return dayShifts.Length == 0;
            }

            /// <summary>
            /// The type has no fields, so one static instance is reused wherever the predicate is
            /// needed.
            /// </summary>
            internal static readonly DayHasNoShifts Instance = new DayHasNoShifts();
        }

        /// <summary>
        /// Projects a snapshot to load onto the data date in its project info.
        /// </summary>
        [Serializable]
        internal sealed class SnapshotDataDate : FSharpFunc<ScheduleCaching.SnapshotToLoad, DateTime>
        {
            [DebuggerNonUserCode]
            internal SnapshotDataDate()
            {
            }

            public override DateTime Invoke(ScheduleCaching.SnapshotToLoad s)
            {
                return s.projectInfo.DataDate;
            }

            internal static readonly SnapshotDataDate Instance = new SnapshotDataDate();
        }

        /// <summary>
        /// Projects a snapshot to load onto the path of the file that contains it, taken from its
        /// project info.
        /// </summary>
        [Serializable]
        internal sealed class SnapshotFilePath : FSharpFunc<ScheduleCaching.SnapshotToLoad, string>
        {
            [DebuggerNonUserCode]
            internal SnapshotFilePath()
            {
            }

            public override string Invoke(ScheduleCaching.SnapshotToLoad s)
            {
                return s.projectInfo.ContainingFile;
            }

            internal static readonly SnapshotFilePath Instance = new SnapshotFilePath();
        }

        [Serializable]
        internal sealed partial class ReadSnapshotFile : FSharpFunc<string, Tuple<string, FileData<byte[], DateTime, long>>>
        {
            [DebuggerNonUserCode]
            internal ReadSnapshotFile()
            {
            }

            internal static readonly ReadSnapshotFile Instance = new ReadSnapshotFile();
        }

        /// <summary>
        /// Identity over file entry tuples: it returns the same tuple reference unchanged, for APIs
        /// that expect a function.
        /// </summary>
        [Serializable]
        internal sealed class IdentityFileEntry : FSharpFunc<Tuple<string, FileData<byte[], DateTime, long>>, Tuple<string, FileData<byte[], DateTime, long>>>
        {
            [DebuggerNonUserCode]
            internal IdentityFileEntry()
            {
            }

            public override Tuple<string, FileData<byte[], DateTime, long>> Invoke(Tuple<string, FileData<byte[], DateTime, long>> x)
            {
                return x;
            }

            internal static readonly IdentityFileEntry Instance = new IdentityFileEntry();
        }

        /// <summary>
        /// Reads the data date through the cache entry's wrapped snapshot.
        /// </summary>
        [Serializable]
        internal sealed class CachedSnapshotDataDate : FSharpFunc<CachedSnapshot<Guid, ScheduleCaching.SnapshotToLoad>, DateTime>
        {
            [DebuggerNonUserCode]
            internal CachedSnapshotDataDate()
            {
            }

            public override DateTime Invoke(CachedSnapshot<Guid, ScheduleCaching.SnapshotToLoad> s)
            {
                return s.snapshot.projectInfo.DataDate;
            }

            internal static readonly CachedSnapshotDataDate Instance = new CachedSnapshotDataDate();
        }

        /// <summary>
        /// Loads one cached snapshot and turns it into either a loaded schedule or the first load
        /// failure found. The steps run in order: cache lookup, parse on a miss, parse error,
        /// calendar with no work hours, Actual Dates mode, then cycle detection.
        /// </summary>
        [Serializable]
        internal sealed class LoadCachedSnapshot : FSharpFunc<CachedSnapshot<Guid, ScheduleCaching.SnapshotToLoad>, FSharpResult<LoadedSnapshot<bool, Output>, ScheduleCaching.LoadFailure>>
        {

            /// <summary>
            /// The database in this context is used for both the parsed-schedule cache read and the
            /// write-back.
            /// </summary>
            public Types.ApplicationContext appCtx;

            /// <summary>
            /// Passed only to the parser; a cache hit never looks at it.
            /// </summary>
            public CancellationToken token;

            public Options parseOptions;

            /// <summary>
            /// Running total in milliseconds of time spent in cache reads, shared by reference with
            /// the creator of this object. It does not include parsing time.
            /// </summary>
            public FSharpRef<long> totalParsedRead;

            /// <summary>
            /// Running total in milliseconds of cycle detection time. It grows only for snapshots
            /// that pass every earlier check.
            /// </summary>
            public FSharpRef<long> totalCycleDetect;

            [DebuggerNonUserCode]
            internal LoadCachedSnapshot(Types.ApplicationContext appCtx, CancellationToken token, Options parseOptions, FSharpRef<long> totalParsedRead, FSharpRef<long> totalCycleDetect)
            {
                this.appCtx = appCtx;
                this.token = token;
                this.parseOptions = parseOptions;
                this.totalParsedRead = totalParsedRead;
                this.totalCycleDetect = totalCycleDetect;
            }

            public override FSharpResult<LoadedSnapshot<bool, Output>, ScheduleCaching.LoadFailure> Invoke(CachedSnapshot<Guid, ScheduleCaching.SnapshotToLoad> s)
            {
                FSharpResult<Output, ParseScheduleError> fSharpResult;
                Stopwatch stopwatch = Stopwatch.StartNew();
                ProjectInfo projectInfo = Helpers.convertToProjectInfo(s.snapshot.projectInfo);
                // Looks up a parsed schedule by the project info and the cache entry's id;
                // ValueNone means a cache miss.
                FSharpValueOption<Output> fSharpValueOption = Database.tryReadCachedParsedSchedule(appCtx.database, projectInfo, s.cacheId);
                stopwatch.Stop();
                // The lock is taken on the shared ref cell itself, so concurrent invocations that
                // hold the same cell add to it one at a time and no increment is lost.
                lock (totalParsedRead) totalParsedRead.contents += stopwatch.ElapsedMilliseconds;
                if (fSharpValueOption.IsSome)
                {
                    fSharpResult = FSharpResult<Output, ParseScheduleError>.NewOk(fSharpValueOption.Value);
                }
                else
                {
                    // On a miss, the schedule is parsed with the file encoding recorded for the
                    // snapshot and the shared parse options.
                    fSharpResult = Drarotro.XerParser.ParseSchedule(token, FSharpValueOption<Encoding>.NewValueSome(s.snapshot.projectInfo.FileEncoding), parseOptions, projectInfo);
                    // A parse is kept, so the next load of the same file reads it back instead.
                    if (fSharpResult.IsOk) Database.tryWriteCachedParsedSchedule(appCtx.database, projectInfo, s.cacheId, fSharpResult.ResultValue);
                }

                FSharpResult<Output, ParseScheduleError> fSharpResult2 = fSharpResult;
                // A parse error is wrapped as a ParseError load failure, and no further checks
                // run.
                if (fSharpResult2.IsError)
                {
                    ParseScheduleError errorValue = fSharpResult2.ErrorValue;
                    return FSharpResult<LoadedSnapshot<bool, Output>, ScheduleCaching.LoadFailure>.NewError(ScheduleCaching.LoadFailure.NewParseError(errorValue));
                }
                Output output = fSharpResult2.ResultValue;
                // This check runs on a cached result too, because the cache stores a successful
                // parse before any of these checks. A rejected schedule is therefore rejected
                // again each time it is loaded.
                FSharpValueOption<Drarotro.Calendar> fSharpValueOption2 = tryFindCalendarWithNoWorkHours(output.Schedule);
                if (fSharpValueOption2.IsSome)
                {
                    Drarotro.Calendar calendar = fSharpValueOption2.Value;
                    return FSharpResult<LoadedSnapshot<bool, Output>, ScheduleCaching.LoadFailure>.NewError(ScheduleCaching.LoadFailure.NewHasCalendarWithNoWorkHours(calendar));
                }
                Drarotro.Schedule schedule = output.Schedule;
                // Actual Dates progress mode is rejected. The failure carries the scheduling
                // options and the advanced feature stats so the caller can report what was found.
                if (schedule.SchedulingOptions.ProgressedSchedulingMode == ProgressedSchedulingMode.ActualDates)
                {
                    return FSharpResult<LoadedSnapshot<bool, Output>, ScheduleCaching.LoadFailure>.NewError(ScheduleCaching.LoadFailure.NewUsesUnsupportedFeatures(output.Schedule.SchedulingOptions, output.AdvancedFeatureStats));
                }
                // A fresh stopwatch is used, so only DetectCycle is timed here.
                stopwatch = Stopwatch.StartNew();
                FSharpValueOption<Drarotro.Activity[]> fSharpValueOption3 = DetectCycle(output.Schedule);
                stopwatch.Stop();
                lock (totalCycleDetect) totalCycleDetect.contents += stopwatch.ElapsedMilliseconds;
                // The failure carries the activities that DetectCycle returned for the cycle it
                // found.
                if (fSharpValueOption3.IsSome)
                {
                    Drarotro.Activity[] cycle = fSharpValueOption3.Value;
                    return FSharpResult<LoadedSnapshot<bool, Output>, ScheduleCaching.LoadFailure>.NewError(ScheduleCaching.LoadFailure.NewHasCycle(cycle));
                }
                // Success pairs the snapshot's hasConvertedRdas flag with the parsed output.
                return FSharpResult<LoadedSnapshot<bool, Output>, ScheduleCaching.LoadFailure>.NewOk(new LoadedSnapshot<bool, Output>(s.snapshot.hasConvertedRdas, output));
            }
        }

        /// <summary>
        /// Identity over load results, returning the same value so it can be passed where a mapping
        /// function is required.
        /// </summary>
        [Serializable]
        internal sealed class IdentityLoadResult : FSharpFunc<FSharpResult<LoadedSnapshot<bool, Output>, ScheduleCaching.LoadFailure>, FSharpResult<LoadedSnapshot<bool, Output>, ScheduleCaching.LoadFailure>>
        {

            [DebuggerNonUserCode]
            internal IdentityLoadResult()
            {
            }

            public override FSharpResult<LoadedSnapshot<bool, Output>, ScheduleCaching.LoadFailure> Invoke(FSharpResult<LoadedSnapshot<bool, Output>, ScheduleCaching.LoadFailure> x)
            {
                return x;
            }

            internal static readonly IdentityLoadResult Instance = new IdentityLoadResult();
        }

        /// <summary>
        /// Predicate over an (index, loaded snapshot) pair; the index is ignored.
        /// </summary>
        [Serializable]
        internal sealed class HasNoUnconvertedRdas : FSharpFunc<(int, LoadedSnapshot<bool, Output>), bool>
        {
            [DebuggerNonUserCode]
            internal HasNoUnconvertedRdas()
            {
            }
            public override bool Invoke((int, LoadedSnapshot<bool, Output>) entry)
            {
                LoadedSnapshot<bool, Output> item = entry.Item2;
                // Snapshots with no resource dependent activities always pass. Otherwise the
                // snapshot passes only if it is flagged as converted. For example, 3 such
                // activities with hasConvertedRdas false give false.
                if (item.output.AdvancedFeatureStats.NumResourceDependentActivities == 0)
                {
                    return true;
                }

                return item.hasConvertedRdas;
            }

            internal static readonly HasNoUnconvertedRdas Instance = new HasNoUnconvertedRdas();
        }

        /// <summary>
        /// Last link of a wrapper chain over a curried formatter with the shape string, int,
        /// string, int to string. It forwards the final int and returns the string.
        /// </summary>
        [Serializable]
        internal sealed class FormatArg4 : FSharpFunc<int, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<int, string> inner;

            [DebuggerNonUserCode]
            internal FormatArg4(FSharpFunc<int, string> inner)
            {
                this.inner = inner;
            }

            public override string Invoke(int arg)
            {
                return inner.Invoke(arg);
            }
        }

        /// <summary>
        /// Applies the second string argument and wraps the remaining int-to-string function in
        /// FormatArg4.
        /// </summary>
        [Serializable]
        internal sealed class FormatArg3 : FSharpFunc<string, FSharpFunc<int, string>>
        {

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<int, string>> inner;

            [DebuggerNonUserCode]
            internal FormatArg3(FSharpFunc<string, FSharpFunc<int, string>> inner)
            {
                this.inner = inner;
            }

            public override FSharpFunc<int, string> Invoke(string arg)
            {
                FSharpFunc<int, string> fSharpFunc = inner.Invoke(arg);
                return new FormatArg4(fSharpFunc);
            }
        }

        /// <summary>
        /// Applies the first int argument and wraps the remaining function in FormatArg3.
        /// </summary>
        [Serializable]
        internal sealed class FormatArg2 : FSharpFunc<int, FSharpFunc<string, FSharpFunc<int, string>>>
        {

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<int, FSharpFunc<string, FSharpFunc<int, string>>> inner;

            [DebuggerNonUserCode]
            internal FormatArg2(FSharpFunc<int, FSharpFunc<string, FSharpFunc<int, string>>> inner)
            {
                this.inner = inner;
            }

            public override FSharpFunc<string, FSharpFunc<int, string>> Invoke(int arg)
            {
                FSharpFunc<string, FSharpFunc<int, string>> fSharpFunc = inner.Invoke(arg);
                return new FormatArg3(fSharpFunc);
            }
        }

        /// <summary>
        /// Entry point of the chain. FormatArg1(f).Invoke("a").Invoke(1).Invoke("b").Invoke(2)
        /// returns f applied to "a", 1, "b", 2. Each step applies inner, then wraps the partial
        /// result in the next class.
        /// </summary>
        [Serializable]
        internal sealed class FormatArg1 : FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, FSharpFunc<int, string>>>>
        {

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, FSharpFunc<int, string>>>> inner;

            [DebuggerNonUserCode]
            internal FormatArg1(FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, FSharpFunc<int, string>>>> inner)
            {
                this.inner = inner;
            }

            public override FSharpFunc<int, FSharpFunc<string, FSharpFunc<int, string>>> Invoke(string arg)
            {
                FSharpFunc<int, FSharpFunc<string, FSharpFunc<int, string>>> fSharpFunc = inner.Invoke(arg);
                return new FormatArg2(fSharpFunc);
            }
        }

        [Serializable]
        internal sealed partial class LoadedSnapshotDataDate : FSharpFunc<(int, LoadedSnapshot<bool, Output>), DateTime>
        {
            [DebuggerNonUserCode]
            internal LoadedSnapshotDataDate()
            {
            }

            internal static readonly LoadedSnapshotDataDate Instance = new LoadedSnapshotDataDate();
        }

        [Serializable]
        internal sealed partial class SortedSnapshotDataDate : FSharpFunc<(int, LoadedSnapshot<bool, Output>), DateTime>
        {
            public CachedSnapshot<Guid, ScheduleCaching.SnapshotToLoad>[] sortedSnapshots;
        }
    }
}
