/*
 * Sorts a virtual network's activities into topological order, builds the per-snapshot view of
 * that network, and reports per-period progress, all as nested helpers of DelayCalculation.
 * SortVirtualActivities numbers every virtual activity and sorts them with
 * VirtualActivityComparer, which keys each entry on the topological ordinal of an activity plus a
 * rank for its kind. BuildVirtualNetworkSnapshot filters that order down to what one snapshot
 * contains and lays out predecessor and successor relationship runs. InitPeriodFraction seeds a
 * shared dictionary with 0.0 for each period, and ReportPeriodProgress instances later overwrite
 * their own entry under a lock and report a percent. WithUnfinishedActivities rebuilds a
 * CustomizedDiff with a new unfinished-activity list, the singleton Get classes return one field
 * of a snapshot or event, and CacheMode is a two-case union compared by tag.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using static Da.Types;

namespace Da
{
    public static partial class DelayCalculation
    {
        /// <summary>
        /// Orders two virtual activity ids by the key (topological ordinal, kind rank). The top 8
        /// bits of a descriptor's _word give its kind and the low 24 bits an index. Kinds rank 2,
        /// 3, 4, 1, 0 within one ordinal. For an activity at ordinal 7 the key is (7,0) for its
        /// kind 2 entry, (7,1) for kind 3, (7,2) for kind 4, (7,3) for a lag into it and (7,4) for
        /// the activity itself.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Closure)]
        [Serializable]
        internal sealed class VirtualActivityComparer
        {
            /// <summary>
            /// The three fields are set once by the constructor and only read by Invoke;
            /// topoOrdinals is indexed by activity id.
            /// </summary>
            public Types.VirtualNetwork virtualNetwork;
            public UtilFs.Collections.TypedIndexArray<UnifiedRel> unifiedRels;
            public UtilFs.Collections.TypedIndexArray<int> topoOrdinals;

            internal VirtualActivityComparer(Types.VirtualNetwork virtualNetwork, UtilFs.Collections.TypedIndexArray<UnifiedRel> unifiedRels, UtilFs.Collections.TypedIndexArray<int> topoOrdinals)
            {
                this.virtualNetwork = virtualNetwork;
                this.unifiedRels = unifiedRels;
                this.topoOrdinals = topoOrdinals;
            }

            internal int Invoke(int id1, int id2)
            {
                VirtualActivityDesc v = virtualNetwork.activityDescriptions.rawArrayUnsafe[id1];
                int num;
                int rawOrdinal;
                UnifiedRel unifiedRel;
                ValueTuple<int, int> item;
                // The shift keeps the sign, so a negative _word gives a negative kind and falls to
                // the default case.
                switch (v._word >> 24)
                {
                    case 0:
                        num = (v._word & 0xFFFFFF) * 1;
                        // The activity itself ranks 4, so it sorts after every other entry that
                        // shares its ordinal.
                        item = new ValueTuple<int, int>(topoOrdinals.rawArrayUnsafe[num], 4);
                        break;
                    case 1:
                        rawOrdinal = (v._word & 0xFFFFFF) * 1;
                        // For kind 1 the low 24 bits index unifiedRels rather than an activity, so
                        // the position comes from the relation's successor. The lag therefore
                        // sorts after its predecessor and just before its successor, after the
                        // successor's kind 2, 3 and 4 entries.
                        unifiedRel = unifiedRels.rawArrayUnsafe[rawOrdinal];
                        num = unifiedRel.succActId;
                        item = new ValueTuple<int, int>(topoOrdinals.rawArrayUnsafe[num], 3);
                        break;
                    case 2:
                        num = (v._word & 0xFFFFFF) * 1;
                        // Kind 2 ranks 0 and is first among the entries at its activity's ordinal.
                        item = new ValueTuple<int, int>(topoOrdinals.rawArrayUnsafe[num], 0);
                        break;
                    case 3:
                        num = (v._word & 0xFFFFFF) * 1;
                        item = new ValueTuple<int, int>(topoOrdinals.rawArrayUnsafe[num], 1);
                        break;
                    case 4:
                        num = (v._word & 0xFFFFFF) * 1;
                        item = new ValueTuple<int, int>(topoOrdinals.rawArrayUnsafe[num], 2);
                        break;
                    default:
                        // Only kinds 0 to 4 have a key; any other kind ends the sort with an
                        // exception.
                        throw new Exception("impossible");
                }
                ValueTuple<int, int> tuple = item;
                // The second descriptor goes through the same mapping; the two switches must give
                // the same ranks or the order stops being consistent.
                v = virtualNetwork.activityDescriptions.rawArrayUnsafe[id2];
                int num2;
                int rawOrdinal3;
                UnifiedRel unifiedRel2;
                ValueTuple<int, int> item2;
                switch (v._word >> 24)
                {
                    case 0:
                        num2 = (v._word & 0xFFFFFF) * 1;
                        item2 = new ValueTuple<int, int>(topoOrdinals.rawArrayUnsafe[num2], 4);
                        break;
                    case 1:
                        rawOrdinal3 = (v._word & 0xFFFFFF) * 1;
                        unifiedRel2 = unifiedRels.rawArrayUnsafe[rawOrdinal3];
                        num2 = unifiedRel2.succActId;
                        item2 = new ValueTuple<int, int>(topoOrdinals.rawArrayUnsafe[num2], 3);
                        break;
                    case 2:
                        num2 = (v._word & 0xFFFFFF) * 1;
                        item2 = new ValueTuple<int, int>(topoOrdinals.rawArrayUnsafe[num2], 0);
                        break;
                    case 3:
                        num2 = (v._word & 0xFFFFFF) * 1;
                        item2 = new ValueTuple<int, int>(topoOrdinals.rawArrayUnsafe[num2], 1);
                        break;
                    case 4:
                        num2 = (v._word & 0xFFFFFF) * 1;
                        item2 = new ValueTuple<int, int>(topoOrdinals.rawArrayUnsafe[num2], 2);
                        break;
                    default:
                        throw new Exception("impossible");
                }
                ValueTuple<int, int> tuple2 = item2;
                // ValueTuple compares Item1 first and Item2 only on a tie. Equal keys, such as two
                // lags into one successor, return 0, and Array.Sort is not stable, so their
                // relative order is unspecified.
                return tuple.CompareTo(tuple2);
            }
        }

        /// <summary>
        /// A union with two cases, UseCache (tag 0) and NoCache (tag 1). Each case is one shared
        /// instance, but equality, hashing and ordering all work from _tag.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public sealed class CacheMode : IEquatable<CacheMode>, IStructuralEquatable, IComparable<CacheMode>, IComparable, IStructuralComparable
        {
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static CacheMode UseCache
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
                [DebuggerNonUserCode]
                get
                {
                    return _unique_UseCache;
                }
            }

            /// <summary>
            /// True only for the UseCache tag.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            public bool IsUseCache => _tag == 0;

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static CacheMode NoCache
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
                [DebuggerNonUserCode]
                get
                {
                    return _unique_NoCache;
                }
            }

            /// <summary>
            /// True only for the NoCache tag.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            public bool IsNoCache => _tag == 1;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            public int Tag => _tag;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _tag;

            /// <summary>
            /// Every UseCache value is this instance.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly CacheMode _unique_UseCache = new CacheMode(0);

            /// <summary>
            /// Every NoCache value is this instance.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly CacheMode _unique_NoCache = new CacheMode(1);

            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicNestedTypes | DynamicallyAccessedMemberTypes.NonPublicNestedTypes | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CacheMode))]
            [DebuggerNonUserCode]
            internal CacheMode(int _tag)
            {
                this._tag = _tag;
            }

            [DebuggerNonUserCode]
            internal object __DebugDisplay()
            {
                // Formats with F#'s structured "%+0.8A" printing for the debugger display.
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<CacheMode, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }

            public override string ToString()
            {
                // Formats with "%+A", which prints the case name.
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<CacheMode, string>, Unit, string, string, CacheMode>("%+A")).Invoke(this);
            }

            /// <summary>
            /// A null argument sorts before any instance. Otherwise the result is the tag
            /// difference, so UseCache compared with NoCache gives 0 - 1 = -1.
            /// </summary>
            public int CompareTo(CacheMode obj)
            {
                if (this is null)
                {
                    if (obj is null)
                    {
                        return 0;
                    }
                    return -1;
                }
                if (obj is null)
                {
                    return 1;
                }
                int tag = _tag;
                int tag2 = obj._tag;
                if (tag == tag2)
                {
                    return 0;
                }
                return tag - tag2;
            }

            /// <summary>
            /// A non-CacheMode argument throws InvalidCastException at the cast; null passes the
            /// cast and compares as 1.
            /// </summary>
            public int CompareTo(object obj)
            {
                return CompareTo((CacheMode)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                // The cast runs before the null checks, so an argument of another type throws
                // here.
                CacheMode cacheMode = (CacheMode)obj;
                if (this is null)
                {
                    if (obj is null)
                    {
                        return 0;
                    }
                    return -1;
                }
                if (obj is null)
                {
                    return 1;
                }
                int tag = _tag;
                int tag2 = cacheMode._tag;
                if (tag == tag2)
                {
                    return 0;
                }
                return tag - tag2;
            }

            /// <summary>
            /// The hash is the tag itself, 0 or 1.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this is null)
                {
                    return 0;
                }
                return _tag;
            }

            public sealed override int GetHashCode()
            {
                // Delegates to the comparer overload, which gives the same tag-based hash.
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(CacheMode obj, IEqualityComparer comp)
            {
                if (this is null)
                {
                    object obj2 = obj;
                    return obj2 is null;
                }
                if (obj is null)
                {
                    return false;
                }
                return _tag == obj._tag;
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                // Null and any object of another type give false.
                if (!(obj is CacheMode cacheMode))
                {
                    return false;
                }
                return Equals(cacheMode, comp);
            }

            public bool Equals(CacheMode obj)
            {
                if (this is null)
                {
                    object obj2 = obj;
                    return obj2 is null;
                }
                if (obj is null)
                {
                    return false;
                }
                return _tag == obj._tag;
            }

            public sealed override bool Equals(object obj)
            {
                // The as-cast gives null for other types, which makes the result false.
                CacheMode cacheMode = obj as CacheMode;
                if (cacheMode is not null)
                {
                    return Equals(cacheMode);
                }
                return false;
            }
        }

        /// <summary>
        /// Adds the period index with fraction 0.0, ignoring the diff. Dictionary.Add throws on a
        /// repeated index, so each period must be seeded once. Seeding takes no lock, so it must
        /// finish before any ReportPeriodProgress for the same dictionary can run. Seeding every
        /// period first means ones that have not reported still count as 0 in the total.
        /// </summary>
        [Serializable]
        internal sealed class InitPeriodFraction : OptimizedClosures.FSharpFunc<int, Customization.CustomizedDiff, Unit>
        {
            public Dictionary<int, double> fractionCompleteByPeriod;

            [DebuggerNonUserCode]
            internal InitPeriodFraction(Dictionary<int, double> fractionCompleteByPeriod)
            {
                this.fractionCompleteByPeriod = fractionCompleteByPeriod;
            }

            public override Unit Invoke(int idx, Customization.CustomizedDiff _arg1)
            {
                fractionCompleteByPeriod.Add(idx, 0.0);
                // Null is the F# unit value.
                return null;
            }
        }

        [Serializable]
        internal sealed partial class ReportPeriodProgress : FSharpFunc<double, Unit>
        {
            /// <summary>
            /// Receives the overall percent as an int.
            /// </summary>
            public FSharpFunc<int, Unit> reportPercent;

            /// <summary>
            /// The dictionary shared by every period's reporter and by InitPeriodFraction; it is
            /// also the lock object.
            /// </summary>
            public Dictionary<int, double> fractionCompleteByPeriod;

            /// <summary>
            /// Multiplies the sum of fractions. With 4 periods it is 0.25, turning the sum into a
            /// mean.
            /// </summary>
            public double invNumPeriods;

            /// <summary>
            /// The key this reporter overwrites.
            /// </summary>
            public int periodId;

            [DebuggerNonUserCode]
            internal ReportPeriodProgress(FSharpFunc<int, Unit> reportPercent, Dictionary<int, double> fractionCompleteByPeriod, double invNumPeriods, int periodId)
            {
                this.reportPercent = reportPercent;
                this.fractionCompleteByPeriod = fractionCompleteByPeriod;
                this.invNumPeriods = invNumPeriods;
                this.periodId = periodId;
            }

            /// <summary>
            /// Records the period's fraction and reports the mean of all periods' fractions as a
            /// percent. Periods may report from several threads, so the table is locked.
            /// </summary>
            public override Unit Invoke(double fraction)
            {
                double total = 0.0;
                // Writing and summing under one lock keeps another thread's write from landing
                // mid-enumeration, which would make the foreach throw.
                lock (fractionCompleteByPeriod)
                {
                    fractionCompleteByPeriod[periodId] = fraction;
                    foreach (double f in fractionCompleteByPeriod.Values)
                    {
                        total += f;
                    }
                }
                // Called outside the lock, so the callback never runs while holding it. Example: 4
                // periods seeded with 0.0, period 2 reports 0.5, so total 0.5 * 0.25 * 100 = 12.5,
                // and the cast truncates this to 12.
                reportPercent.Invoke((int)(total * invNumPeriods * 100.0));
                return null;
            }
        }

        /// <summary>
        /// Returns the snapshot's wbsNodeName array; the class holds no state and Instance is the
        /// one shared value.
        /// </summary>
        [Serializable]
        internal sealed class GetEarlyStart : FSharpFunc<ScheduleSnapshot, UtilFs.Collections.TypedIndexArray<int>>
        {
            [DebuggerNonUserCode]
            internal GetEarlyStart()
            {
            }

            public override UtilFs.Collections.TypedIndexArray<int> Invoke(ScheduleSnapshot snapshot)
            {
                return snapshot.wbsNodeName;
            }

            internal static readonly GetEarlyStart Instance = new GetEarlyStart();
        }

        /// <summary>
        /// Returns the snapshot's calendarVersion array.
        /// </summary>
        [Serializable]
        internal sealed class GetCalendar : FSharpFunc<ScheduleSnapshot, UtilFs.Collections.TypedIndexArray<UnifiedCalendarVersion>>
        {
            [DebuggerNonUserCode]
            internal GetCalendar()
            {
            }

            public override UtilFs.Collections.TypedIndexArray<UnifiedCalendarVersion> Invoke(ScheduleSnapshot snapshot)
            {
                return snapshot.calendarVersion;
            }

            internal static readonly GetCalendar Instance = new GetCalendar();
        }

        /// <summary>
        /// Returns the snapshot's activityExists array.
        /// </summary>
        [Serializable]
        internal sealed class GetIsStarted : FSharpFunc<ScheduleSnapshot, UtilFs.Collections.TypedIndexArray<bool>>
        {
            [DebuggerNonUserCode]
            internal GetIsStarted()
            {
            }

            public override UtilFs.Collections.TypedIndexArray<bool> Invoke(ScheduleSnapshot snapshot)
            {
                return snapshot.activityExists;
            }

            internal static readonly GetIsStarted Instance = new GetIsStarted();
        }

        /// <summary>
        /// Returns the snapshot's activityCalendarId array.
        /// </summary>
        [Serializable]
        internal sealed class GetEarlyStartDate : FSharpFunc<ScheduleSnapshot, UtilFs.Collections.TypedIndexArray<int>>
        {
            [DebuggerNonUserCode]
            internal GetEarlyStartDate()
            {
            }

            public override UtilFs.Collections.TypedIndexArray<int> Invoke(ScheduleSnapshot snapshot)
            {
                return snapshot.activityCalendarId;
            }

            internal static readonly GetEarlyStartDate Instance = new GetEarlyStartDate();
        }

        /// <summary>
        /// Returns the snapshot's activityType array.
        /// </summary>
        [Serializable]
        internal sealed class GetActType : FSharpFunc<ScheduleSnapshot, UtilFs.Collections.TypedIndexArray<Drarotro.ActivityType>>
        {
            [DebuggerNonUserCode]
            internal GetActType()
            {
            }

            public override UtilFs.Collections.TypedIndexArray<Drarotro.ActivityType> Invoke(ScheduleSnapshot snapshot)
            {
                return snapshot.activityType;
            }

            internal static readonly GetActType Instance = new GetActType();
        }

        /// <summary>
        /// Returns the snapshot's activityConstraint array.
        /// </summary>
        [Serializable]
        internal sealed class GetPrimaryConstraint : FSharpFunc<ScheduleSnapshot, UtilFs.Collections.TypedIndexArray<Drarotro.ActivityConstraint>>
        {
            [DebuggerNonUserCode]
            internal GetPrimaryConstraint()
            {
            }

            public override UtilFs.Collections.TypedIndexArray<Drarotro.ActivityConstraint> Invoke(ScheduleSnapshot snapshot)
            {
                return snapshot.activityConstraint;
            }

            internal static readonly GetPrimaryConstraint Instance = new GetPrimaryConstraint();
        }

        /// <summary>
        /// Returns the snapshot's activityCalculationConstraint array.
        /// </summary>
        [Serializable]
        internal sealed class GetPrimaryConstraintDate : FSharpFunc<ScheduleSnapshot, UtilFs.Collections.TypedIndexArray<int>>
        {
            [DebuggerNonUserCode]
            internal GetPrimaryConstraintDate()
            {
            }

            public override UtilFs.Collections.TypedIndexArray<int> Invoke(ScheduleSnapshot snapshot)
            {
                return snapshot.activityCalculationConstraint;
            }

            internal static readonly GetPrimaryConstraintDate Instance = new GetPrimaryConstraintDate();
        }

        /// <summary>
        /// Returns the snapshot's activityXerFinishes array.
        /// </summary>
        [Serializable]
        internal sealed class GetEarlyFinishDate : FSharpFunc<ScheduleSnapshot, UtilFs.Collections.TypedIndexArray<int>>
        {
            [DebuggerNonUserCode]
            internal GetEarlyFinishDate()
            {
            }

            public override UtilFs.Collections.TypedIndexArray<int> Invoke(ScheduleSnapshot snapshot)
            {
                return snapshot.activityXerFinishes;
            }

            internal static readonly GetEarlyFinishDate Instance = new GetEarlyFinishDate();
        }

        /// <summary>
        /// Returns the snapshot's activityActualFinish array.
        /// </summary>
        [Serializable]
        internal sealed class GetActFinishDateMax : FSharpFunc<ScheduleSnapshot, UtilFs.Collections.TypedIndexArray<int>>
        {
            [DebuggerNonUserCode]
            internal GetActFinishDateMax()
            {
            }

            public override UtilFs.Collections.TypedIndexArray<int> Invoke(ScheduleSnapshot snapshot)
            {
                return snapshot.activityActualFinish;
            }

            internal static readonly GetActFinishDateMax Instance = new GetActFinishDateMax();
        }

        /// <summary>
        /// Returns the snapshot's activityWbsNode array.
        /// </summary>
        [Serializable]
        internal sealed class GetTotalFloat : FSharpFunc<ScheduleSnapshot, UtilFs.Collections.TypedIndexArray<int>>
        {
            [DebuggerNonUserCode]
            internal GetTotalFloat()
            {
            }

            public override UtilFs.Collections.TypedIndexArray<int> Invoke(ScheduleSnapshot snapshot)
            {
                return snapshot.activityWbsNode;
            }

            internal static readonly GetTotalFloat Instance = new GetTotalFloat();
        }

        /// <summary>
        /// Returns the snapshot's activityName array.
        /// </summary>
        [Serializable]
        internal sealed class GetFreeFloat : FSharpFunc<ScheduleSnapshot, UtilFs.Collections.TypedIndexArray<int>>
        {
            [DebuggerNonUserCode]
            internal GetFreeFloat()
            {
            }

            public override UtilFs.Collections.TypedIndexArray<int> Invoke(ScheduleSnapshot snapshot)
            {
                return snapshot.activityName;
            }

            internal static readonly GetFreeFloat Instance = new GetFreeFloat();
        }

        /// <summary>
        /// Returns the snapshot's relationshipExists array.
        /// </summary>
        [Serializable]
        internal sealed class GetIsLongest : FSharpFunc<ScheduleSnapshot, UtilFs.Collections.TypedIndexArray<bool>>
        {
            [DebuggerNonUserCode]
            internal GetIsLongest()
            {
            }

            public override UtilFs.Collections.TypedIndexArray<bool> Invoke(ScheduleSnapshot snapshot)
            {
                return snapshot.relationshipExists;
            }

            internal static readonly GetIsLongest Instance = new GetIsLongest();
        }

        /// <summary>
        /// Returns the snapshot's relationshipLag array.
        /// </summary>
        [Serializable]
        internal sealed class GetEetf : FSharpFunc<ScheduleSnapshot, UtilFs.Collections.TypedIndexArray<int>>
        {
            [DebuggerNonUserCode]
            internal GetEetf()
            {
            }

            public override UtilFs.Collections.TypedIndexArray<int> Invoke(ScheduleSnapshot snapshot)
            {
                return snapshot.relationshipLag;
            }

            internal static readonly GetEetf Instance = new GetEetf();
        }

        /// <summary>
        /// Projects a start event to its snapshotId.
        /// </summary>
        [Serializable]
        internal sealed class GetStartEventSnapshotId : FSharpFunc<ActualStartImproperlyChangedEvent, int>
        {
            [DebuggerNonUserCode]
            internal GetStartEventSnapshotId()
            {
            }

            public override int Invoke(ActualStartImproperlyChangedEvent evt)
            {
                return evt.snapshotId;
            }

            internal static readonly GetStartEventSnapshotId Instance = new GetStartEventSnapshotId();
        }

        /// <summary>
        /// Projects a finish event to its snapshotId.
        /// </summary>
        [Serializable]
        internal sealed class GetFinishEventSnapshotId : FSharpFunc<ActualFinishImproperlyChangedEvent, int>
        {
            [DebuggerNonUserCode]
            internal GetFinishEventSnapshotId()
            {
            }

            public override int Invoke(ActualFinishImproperlyChangedEvent evt)
            {
                return evt.snapshotId;
            }

            internal static readonly GetFinishEventSnapshotId Instance = new GetFinishEventSnapshotId();
        }

        /// <summary>
        /// Replaces the unfinished-activity list of a diff and copies every other field unchanged.
        /// The unfinished activities are taken from the unified (uncustomized) pre snapshot, not
        /// from diff.pre itself.
        /// </summary>
        [Serializable]
        internal sealed class WithUnfinishedActivities : FSharpFunc<Customization.CustomizedDiff, Customization.CustomizedDiff>
        {
            /// <summary>
            /// Supplies the unified snapshots, indexed by project id.
            /// </summary>
            public ScheduleCaching.StructureAnalyzedDataset dataset;

            [DebuggerNonUserCode]
            internal WithUnfinishedActivities(ScheduleCaching.StructureAnalyzedDataset dataset)
            {
                this.dataset = dataset;
            }

            public override Customization.CustomizedDiff Invoke(Customization.CustomizedDiff diff)
            {
                // These fields are read out only to be passed back unchanged to the new diff.
                int periodId = diff.periodId;
                ScheduleSnapshot pre = diff.pre;
                ScheduleSnapshot post = diff.post;
                ScheduleStructure.Structure mapping = diff.mapping;
                ActivityStartedEvent[] activityStartedEvents = diff.activityStartedEvents;
                ActivityFinishedEvent[] activityFinishedEvents = diff.activityFinishedEvents;
                ActivityIrregularStartEvent[] irregularStartEvents = diff.irregularStartEvents;
                ActivityIrregularFinishEvent[] irregularFinishEvents = diff.irregularFinishEvents;
                ActivityIrregularStartEvent[] remainingIrregularStartEvents = diff.remainingIrregularStartEvents;
                ActivityIrregularFinishEvent[] remainingIrregularFinishEvents = diff.remainingIrregularFinishEvents;
                List<int> list = new List<int>();
                // diff.pre.projectId must be a valid index into the unified snapshots.
                ScheduleSnapshot snapshot = dataset.unified.snapshots.rawArrayUnsafe[diff.pre.projectId];
                // Walks every index of activityXerFinishes. activityActualFinish must be at least
                // as long, or the read below throws.
                int num = 0;
                // An empty activityXerFinishes gives n = -1, so the loop is skipped and the list
                // stays empty.
                int n = snapshot.activityXerFinishes.rawArrayUnsafe.Length - 1;
                if (n >= num)
                {
                    int num2;
                    do
                    {
                        num2 = num * 1;
                        // An index is kept when its activityXerFinishes is below int.MaxValue and
                        // its activityActualFinish equals int.MaxValue. Example: XER finish 120
                        // with actual finish int.MaxValue is kept, while an actual finish of 118
                        // drops it. Indices are added in ascending order.
                        if (snapshot.activityXerFinishes.rawArrayUnsafe[num2] < int.MaxValue && snapshot.activityActualFinish.rawArrayUnsafe[num2] == int.MaxValue)
                        {
                            list.Add(num2);
                        }
                        num++;
                    }
                    while (num != n + 1);
                }
                // Arguments are positional, so their order must match the CustomizedDiff
                // constructor; the new list takes the slot after remainingIrregularFinishEvents.
                return new Customization.CustomizedDiff(periodId, pre, post, mapping, activityStartedEvents, activityFinishedEvents, irregularStartEvents, irregularFinishEvents, remainingIrregularStartEvents, remainingIrregularFinishEvents, list.ToArray(), diff.durations, diff.zeroRemainingDurationActIdSetHash, diff.addedActivityRelationships);
            }
        }

        /// <summary>
        /// Produces the virtual activity order for one structure. The network and relationships are
        /// fixed at construction, and the topological ordinals come from the structure passed in.
        /// </summary>
        [Serializable]
        internal sealed class SortVirtualActivities : FSharpFunc<ScheduleStructure.Structure, int[]>
        {
            public Types.VirtualNetwork virtualNetwork;

            public UtilFs.Collections.TypedIndexArray<UnifiedRel> unifiedRels;

            [DebuggerNonUserCode]
            internal SortVirtualActivities(Types.VirtualNetwork virtualNetwork, UtilFs.Collections.TypedIndexArray<UnifiedRel> unifiedRels)
            {
                this.virtualNetwork = virtualNetwork;
                this.unifiedRels = unifiedRels;
            }

            public override int[] Invoke(ScheduleStructure.Structure structure)
            {
                int num = virtualNetwork.activityDescriptions.rawArrayUnsafe.Length;
                if (num < 0)
                {
                    object[] obj = new object[3]
                    {
                        LanguagePrimitives.ErrorStrings.InputMustBeNonNegativeString,
                        "count",
                        num
                    };
                    string message = string.Format("{0}\n{1} = {2}", obj);
                    throw new ArgumentException(message, "count");
                }
                // Fills the array with 0 to n-1, one id per virtual activity; an empty network
                // gives an empty result.
                int[] array = new int[num];
                for (int i = 0; i < array.Length; i++)
                {
                    array[i] = i * 1;
                }
                int[] array2 = array;
                // Sorts the ids in place with a fresh comparer bound to this structure's
                // topoOrdinals.
                Array.Sort(array2, new Comparison<int>(new VirtualActivityComparer(virtualNetwork, unifiedRels, structure.topoOrdinals).Invoke));
                return array2;
            }
        }

        [Serializable]
        internal sealed partial class BuildVirtualNetworkSnapshot : FSharpFunc<ScheduleSnapshot, VirtualNetworkSnapshot>
        {
            /// <summary>
            /// Maps a snapshot's project to its structure, and from there to that structure's
            /// position.
            /// </summary>
            public ScheduleCaching.StructureAnalyzedDataset dataset;

            public Types.VirtualNetwork virtualNetwork;

            /// <summary>
            /// Indexed by a structure's position in dataset.structures, each entry being an order
            /// from SortVirtualActivities.
            /// </summary>
            public UtilFs.Collections.TypedIndexArray<int[]> virtualActivityTopoOrders;

            [DebuggerNonUserCode]
            internal BuildVirtualNetworkSnapshot(ScheduleCaching.StructureAnalyzedDataset dataset, Types.VirtualNetwork virtualNetwork, UtilFs.Collections.TypedIndexArray<int[]> virtualActivityTopoOrders)
            {
                this.dataset = dataset;
                this.virtualNetwork = virtualNetwork;
                this.virtualActivityTopoOrders = virtualActivityTopoOrders;
            }

            /// <summary>
            /// The virtual activities and relationships present in the snapshot: an activity or
            /// lag where its activity or relationship exists, a constraint where the activity has
            /// a dated one, an external start or resume where the activity has one. A relationship
            /// is present where both ends are and its unified relationship exists; one from a
            /// constraint only on the side (FS start, FF finish) that the constraint bears. The
            /// predecessor and successor runs follow the structure's virtual activity order.
            /// </summary>
            public override VirtualNetworkSnapshot Invoke(ScheduleSnapshot snapshot)
            {
                ScheduleStructure.Structure structure = dataset.structuresByProject.rawArrayUnsafe[snapshot.projectId];
                // Array.IndexOf gives -1 when the structure is not in dataset.structures, and the
                // array read then throws.
                int[] order = virtualActivityTopoOrders.rawArrayUnsafe[System.Array.IndexOf(dataset.structures.rawArrayUnsafe, structure)];
                VirtualActivityDesc[] descs = virtualNetwork.activityDescriptions.rawArrayUnsafe;
                bool[] actExists = snapshot.activityExists.rawArrayUnsafe;
                bool[] relExists = snapshot.relationshipExists.rawArrayUnsafe;
                int[] constraints = snapshot.activityCalculationConstraint.rawArrayUnsafe;
                // The low three bits of the calculation constraint. An activity missing from the
                // snapshot gives 0, so none of its constraint tests pass.
                int constraintCode(int act) => actExists[act] ? constraints[act] & 7 : 0;
                bool[] present = new bool[descs.Length];
                // Marks each virtual activity by its kind, using the low 24 bits as an activity or
                // relationship index as the kind requires.
                for (int v = 0; v < descs.Length; v++)
                {
                    int x = descs[v]._word & 0xFFFFFF;
                    present[v] = (descs[v]._word >> 24) switch
                    {
                        0 => actExists[x],
                        1 => relExists[x],
                        2 => constraintCode(x) is >= 1 and <= 4,
                        3 => actExists[x] && snapshot.activityExternalEarlyStarts.ContainsKey(x),
                        4 => actExists[x] && snapshot.activitySuspendResume.ContainsKey(x),
                        _ => throw new Exception("impossible"),
                    };
                }
                // Bits from the top: relationship type (26-27), a mandatory constraint's own link
                // (25), a logic link into an activity whose mandatory constraint overrides it (24),
                // then the activity at the other end.
                int word(VirtualRel rel, int relatedAct)
                {
                    // The flags depend on the successor. It is mandatory only when it is a plain
                    // activity (kind 0) with constraint code 1 or 2.
                    int succ = descs[rel.succActId]._word;
                    bool isMandatory = succ >> 24 == 0 && constraintCode(succ & 0xFFFFFF) is 1 or 2;
                    // A link counts as from a constraint when it has no global id and its
                    // predecessor is a kind 2 entry.
                    bool fromConstraint = rel.globalId < 0 && descs[rel.predActId]._word >> 24 == 2;
                    // Example: relType 1 into a mandatory activity from its own constraint, with
                    // other end 37, gives (1 << 26) | (1 << 25) | 37. relatedAct must stay below
                    // 2^24 and relType below 4, or it overlaps the flag bits.
                    return ((int)rel.relType << 26) | (isMandatory && fromConstraint ? 1 << 25 : 0) | (isMandatory && rel.globalId >= 0 ? 1 << 24 : 0) | relatedAct;
                }
                // Filtering keeps the sorted order, so activityIds is in topological order and
                // holds only present entries.
                int[] activityIds = ArrayModule.Filter(FuncConvert.FromFunc<int, bool>(v => present[v]), order);
                var predRels = new List<VirtualRelationship>();
                var predHandles = new RelsHandle[descs.Length];
                var succsOf = new List<VirtualRelationship>[descs.Length];
                foreach (int v in activityIds)
                {
                    // Each activity's predecessor run starts where the shared list currently ends.
                    int offset = predRels.Count;
                    RelsHandle handle = virtualNetwork.predHandles.rawArrayUnsafe[v];
                    for (int i = handle.offset; i < handle.offset + handle.count; i++)
                    {
                        VirtualRel rel = virtualNetwork.predRels.rawArrayUnsafe[i];
                        // A link is skipped when its predecessor is absent, or when it is a real
                        // relationship missing from the snapshot. A constraint link is also
                        // skipped when its type is not the one that constraint code calls for.
                        // Other links without a global id are kept whenever their predecessor is
                        // present.
                        if (!present[rel.predActId] || (rel.globalId >= 0 ? !relExists[rel.globalId]
                            : descs[rel.predActId]._word >> 24 == 2 && rel.relType != (constraintCode(descs[v]._word & 0xFFFFFF) is 1 or 3 ? Drarotro.RelationshipType.FS : Drarotro.RelationshipType.FF)))
                        {
                            continue;
                        }
                        // The predecessor entry stores the predecessor as the other end, and the
                        // successor entry below stores v. Both share rel.id.
                        predRels.Add(new VirtualRelationship(word(rel, rel.predActId), rel.id));
                        (succsOf[rel.predActId] ??= new List<VirtualRelationship>()).Add(new VirtualRelationship(word(rel, v), rel.id));
                    }
                    // Absent activities are never visited, so their handle stays the default.
                    predHandles[v] = new RelsHandle(offset, predRels.Count - offset);
                }
                var succRels = new List<VirtualRelationship>();
                var succHandles = new RelsHandle[descs.Length];
                foreach (int v in activityIds)
                {
                    // A second pass lays out the successor runs in the same activityIds order.
                    // Within one run, entries follow the order in which their successors were
                    // visited, so they are also in topological order.
                    succHandles[v] = new RelsHandle(succRels.Count, succsOf[v]?.Count ?? 0);
                    if (succsOf[v] != null)
                    {
                        succRels.AddRange(succsOf[v]);
                    }
                }
                // The two handle arrays are indexed by virtual activity id and cover every
                // descriptor, including absent ones.
                return new VirtualNetworkSnapshot
                {
                    succRels = succRels.ToArray(),
                    succRelHandles = new UtilFs.Collections.TypedIndexArray<RelsHandle>(succHandles),
                    predRels = predRels.ToArray(),
                    predRelHandles = new UtilFs.Collections.TypedIndexArray<RelsHandle>(predHandles),
                    network = virtualNetwork,
                    activityIds = activityIds,
                };
            }
        }
    }
}
