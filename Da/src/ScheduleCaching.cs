/*
 * Defines the records that carry schedule data through successive processing stages (loaded,
 * unified, diffed, structure-analysed, customized), where later-stage records hold references to
 * earlier ones, and gives most of them field-by-field equality and hashing. LoadFailure is a
 * four-case tagged type describing why a load failed, and LoadFailureInfo pairs each failing
 * snapshot with its failure. ScheduleInputsOutputsCache keeps three caches: schedule inputs,
 * calculation outputs and WBS outputs. Each cache has a dictionary that points into a recency
 * list, a pool of spare instances and a target count. Its helpers build or reuse inputs by
 * rewinding and playing back a simulation, then run a forward pass followed by a backward pass.
 * The small Cached* holders pair a cached object with a callback that receives the holder when it
 * is disposed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Da.Shared;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Drarotro;
using Drarotro.Scheduling;
using UtilFs.Collections;
using static Drarotro.Scheduling.Engine;
using static UtilFs.General;
using Activity = Drarotro.Activity;
using AdvancedScheduleFeatureStats = Drarotro.XerParser.AdvancedScheduleFeatureStats;
using ParseScheduleError = Drarotro.XerParser.ParseScheduleError;
using ProcessedCalendar = Drarotro.Scheduling.Calendars.ProcessedCalendar;
using Unit = Microsoft.FSharp.Core.Unit;

namespace Da;

public static partial class ScheduleCaching
{
    /// <summary>
    /// Allocates a fresh WbsOutputs whose per-node arrays all have the same length as
    /// unifiedWbs.nodes. For example, a WBS with 4 nodes yields four int arrays of length 4 and
    /// four separate empty lists. The result starts out with no computed values, so it is ready to
    /// be filled by calculateWbsOutputs.
    /// </summary>
    public static WbsOutputs createWbsOutputs(Types.UnifiedWbs unifiedWbs)
    {
        // Start arrays begin at int.MaxValue and finish arrays at int.MinValue. These are the
        // identity values for a minimum and for a maximum respectively, so any real value replaces
        // them. A node that never receives a value keeps the sentinel, so callers can detect it by
        // comparing against these extremes.
        var node_remStarts = new TypedIndexArray<int>(ArrayModule.Create(unifiedWbs.nodes.rawArrayUnsafe.Length, int.MaxValue));
        var node_remFinishes = new TypedIndexArray<int>(ArrayModule.Create(unifiedWbs.nodes.rawArrayUnsafe.Length, int.MinValue));
        var node_actualStarts = new TypedIndexArray<int>(ArrayModule.Create(unifiedWbs.nodes.rawArrayUnsafe.Length, int.MaxValue));
        var node_actualFinishes = new TypedIndexArray<int>(ArrayModule.Create(unifiedWbs.nodes.rawArrayUnsafe.Length, int.MinValue));
        // ArrayModule.Initialize calls the converter once per index, so each node gets its own
        // List instance. ArrayModule.Create with a single list would put the same reference in
        // every slot, and adding an interval to one node would then show up under all of them.
        var node_drivingPathsBuffers =
            new TypedIndexArray<List<CriticalInterval>>(
                ArrayModule.Initialize(unifiedWbs.nodes.rawArrayUnsafe.Length,
                                       FSharpFunc<int, List<CriticalInterval>>.FromConverter(_ => new List<CriticalInterval>())));
        // The last argument is one extra empty list, the temporary driving-paths buffer. It is
        // separate from the per-node buffers and shared by the whole WbsOutputs.
        return new WbsOutputs(node_remStarts,
                              node_remFinishes,
                              node_actualStarts,
                              node_actualFinishes,
                              node_drivingPathsBuffers,
                              new List<CriticalInterval>());
    }

    /// <summary>
    /// Walks the list from First and returns the first node for which f returns true, wrapped in
    /// VSome, or VNone if nothing matches. The predicate receives the node itself rather than its
    /// value, so it can inspect neighbours through Next or Previous. An empty list returns VNone
    /// without calling f.
    /// </summary>
    internal static FSharpValueOption<LinkedListNode<T>> tryFindNode<T>([InlineIfLambda] FSharpFunc<LinkedListNode<T>, bool> f, LinkedList<T> list)
    {
        var keepLooping = true;
        var node = list.First;
        // On a match the loop breaks with node still pointing at the matching node. Without a
        // match, node.Next eventually yields null and the loop ends. The null test afterwards is
        // therefore enough to tell the two outcomes apart.
        while (keepLooping && node != null)
        {
            if (f.Invoke(node))
            {
                keepLooping = false;
                break;
            }
            node = node.Next;
        }
        // Here node is null exactly when no node satisfied f, either because the list was empty or
        // because the walk ran past Last.
        if (!(node != null)) return VNone<LinkedListNode<T>>();
        return VSome(node);
    }

    /// <summary>
    /// Structural equality for LoadFailure that honours the supplied comparer. The instance method
    /// LoadFailure.Equals(LoadFailure, IEqualityComparer) calls it only after checking that obj is
    /// not null, and unitVar carries no information. The result is true only when both values are
    /// the same case with equal payloads.
    /// </summary>
    internal static bool loadFailureEqualsWithComparer(LoadFailure @this, LoadFailure obj, IEqualityComparer comp, Unit unitVar)
    {
        // Tags are compared before any cast, so by the switch both values are known to be the same
        // case and the paired casts below target the same subclass.
        if (@this._tag != obj._tag) return false;

        switch (@this.Tag)
        {
            // Tag 1 is UsesUnsupportedFeatures. Both payload parts must match, and item2 is
            // compared only if item1 is equal.
            case 1:
            {
                var features = (LoadFailure.UsesUnsupportedFeatures)@this;
                var otherFeatures = (LoadFailure.UsesUnsupportedFeatures)obj;
                if (features.item1.Equals((object)otherFeatures.item1, comp))
                    return features.item2.Equals((object)otherFeatures.item2, comp);
                return false;
            }
            case 2:
            {
                var calendarFailure = (LoadFailure.HasCalendarWithNoWorkHours)@this;
                var otherCalendarFailure = (LoadFailure.HasCalendarWithNoWorkHours)obj;
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, calendarFailure.item, otherCalendarFailure.item);
            }
            case 3:
            {
                var cycle = (LoadFailure.HasCycle)@this;
                var otherCycle = (LoadFailure.HasCycle)obj;
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, cycle.item, otherCycle.item);
            }
            // The default branch covers tag 0, ParseError. Tags 1 to 3 are handled above, and the
            // constructors shown only ever produce tags 0 to 3.
            default:
            {
                var parseError = (LoadFailure.ParseError)@this;
                var otherParseError = (LoadFailure.ParseError)obj;
                return parseError.item.Equals((object)otherParseError.item, comp);
            }
        }
    }

    /// <summary>
    /// Folds all ten LoadedDataset fields into one int. It starts from 0 and takes the fields in
    /// reverse order of declaration, from _time back to _snapshotsToLoad. Each step computes h = C
    /// + (x + ((h &lt;&lt; 6) + (h &gt;&gt; 2))), where C is the fixed constant in the code and x
    /// is the field's hash. Traced from h = 0, the first step gives just C + hash(_time).
    /// Arithmetic wraps on overflow in the default unchecked context, and &gt;&gt; is a
    /// sign-preserving shift.
    /// </summary>
    internal static int loadedDatasetHash(IEqualityComparer comp, LoadedDataset @this, Unit unitVar)
    {
        var hash = 0;
        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, @this._time) + ((hash << 6) + (hash >> 2)));
        var calloutId = @this._datasetIdForCalloutPersistence;
        // A null callout id contributes 0. It is the one string field, and it is hashed with
        // string.GetHashCode rather than through the comparer.
        var calloutIdHash = calloutId == null ? 0 : calloutId.GetHashCode();
        hash = -1640531527 + (calloutIdHash + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, @this._baseDate) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + ((@this._shouldAlignActivities ? 1 : 0) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, @this._schedulesWithUnconvertedRdas) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, @this._schedulesWithConvertedRdas) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, @this._schedules) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, @this._snapshotCacheIds) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, @this._projectInfos) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, @this._snapshotsToLoad) + ((hash << 6) + (hash >> 2)));
        return hash;
    }

    /// <summary>
    /// Compares every LoadedDataset field except _snapshotsToLoad, using the supplied comparer for
    /// the structured fields. Its caller, LoadedDataset.Equals(LoadedDataset, IEqualityComparer),
    /// compares _snapshotsToLoad itself before calling here, so the pair together covers all ten
    /// fields. Evaluation short-circuits at the first difference.
    /// </summary>
    internal static bool loadedDatasetEqualsWithComparer(LoadedDataset @this, LoadedDataset obj, IEqualityComparer comp, Unit unitVar)
    {
        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, @this._projectInfos, obj._projectInfos)
               && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, @this._snapshotCacheIds, obj._snapshotCacheIds)
               && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, @this._schedules, obj._schedules)
               && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, @this._schedulesWithConvertedRdas, obj._schedulesWithConvertedRdas)
               && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, @this._schedulesWithUnconvertedRdas, obj._schedulesWithUnconvertedRdas)
               && @this._shouldAlignActivities == obj._shouldAlignActivities
               && DateTime.Equals(@this._baseDate, obj._baseDate)
               && string.Equals(@this._datasetIdForCalloutPersistence, obj._datasetIdForCalloutPersistence)
               && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, @this._time, obj._time);
    }

    /// <summary>
    /// Plain Equals counterpart of the comparer-based check, and unlike it this one also covers
    /// _snapshotsToLoad. It uses GenericEqualityERIntrinsic, the equivalence-relation form of F#
    /// generic equality, under which a floating NaN equals itself as Object.Equals requires. Dates
    /// use DateTime.Equals and the id uses ordinal string.Equals, where two nulls are equal.
    /// </summary>
    internal static bool loadedDatasetEquals(LoadedDataset @this, LoadedDataset obj, Unit unitVar)
    {
        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(@this._snapshotsToLoad, obj._snapshotsToLoad)
               && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(@this._projectInfos, obj._projectInfos)
               && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(@this._snapshotCacheIds, obj._snapshotCacheIds)
               && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(@this._schedules, obj._schedules)
               && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(@this._schedulesWithConvertedRdas, obj._schedulesWithConvertedRdas)
               && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(@this._schedulesWithUnconvertedRdas, obj._schedulesWithUnconvertedRdas)
               && @this._shouldAlignActivities == obj._shouldAlignActivities
               && DateTime.Equals(@this._baseDate, obj._baseDate)
               && string.Equals(@this._datasetIdForCalloutPersistence, obj._datasetIdForCalloutPersistence)
               && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(@this._time, obj._time);
    }

    /// <summary>
    /// Looks up the processed calendar for a calendar version by using calVersion.processedId as a
    /// direct index into the schedule's processedCalendars array. There is no bounds or presence
    /// check beyond the array's own, so an id outside the array throws IndexOutOfRangeException.
    /// </summary>
    internal static ProcessedCalendar processedCalendarOf(Types.UnifiedSchedule<ProcessedCalendar> schedule, Types.UnifiedCalendarVersion calVersion)
    {
        return schedule.calendars.processedCalendars.rawArrayUnsafe[calVersion.processedId];
    }

    /// <summary>
    /// A three-valued marker whose only data is its tag: 0 NotVisited, 1 Visiting, 2 Visited.
    /// Equality, ordering and hashing all reduce to that tag, so values order NotVisited &lt;
    /// Visiting &lt; Visited.
    /// </summary>
    [Serializable]
    public struct VisitState : IEquatable<VisitState>, IStructuralEquatable, IComparable<VisitState>, IComparable, IStructuralComparable
    {
        internal int _tag;

        /// <summary>
        /// Each static property builds a new struct from its tag. Because equality is by tag alone,
        /// two independently obtained NotVisited values compare equal.
        /// </summary>
        public static VisitState NotVisited => new(0);

        public bool IsNotVisited => Tag == 0;

        public static VisitState Visiting => new(1);

        public bool IsVisiting => Tag == 1;

        public static VisitState Visited => new(2);

        public bool IsVisited => Tag == 2;

        internal VisitState(int _tag)
        {
            this._tag = _tag;
        }

        public int Tag => _tag;

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<VisitState, string>>(
                    new PrintfFormat<FSharpFunc<VisitState, string>, Unit, string, string, VisitState>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Returns the raw tag difference, not just -1, 0 or 1. For example,
        /// Visited.CompareTo(NotVisited) is 2 - 0 = 2 and Visiting.CompareTo(Visited) is -1.
        /// Callers should test only the sign. With tags limited to 0 to 2 the subtraction cannot
        /// overflow.
        /// </summary>
        public int CompareTo(VisitState obj)
        {
            var tag1 = this._tag;
            var objTag = obj._tag;
            if (tag1 == objTag) return 0;

            return tag1 - objTag;
        }

        /// <summary>
        /// Unboxes obj directly. Passing another type throws InvalidCastException, and passing null
        /// throws NullReferenceException, because unboxing null to a value type fails.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo((VisitState)obj);
        }

        public int CompareTo(object obj, IComparer comp)
        {
            var objTag = ((VisitState)obj)._tag;
            var tag = this._tag;
            if (tag == objTag) return 0;
            return tag - objTag;
        }

        /// <summary>
        /// The hash is the tag itself (0, 1 or 2), which is consistent with tag-only equality. The
        /// comparer argument is ignored.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            return this._tag;
        }

        public override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(VisitState obj, IEqualityComparer comp)
        {
            return this._tag == obj._tag;
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            return obj is VisitState b && Equals(b, comp);
        }

        public bool Equals(VisitState obj)
        {
            return this._tag == obj._tag;
        }

        public override bool Equals(object obj)
        {
            return obj is VisitState state && Equals(state);
        }
    }

    /// <summary>
    /// An immutable start-and-length pair that describes a slice of some larger array. It orders by
    /// start index first and then by length, and two refs are equal only when both numbers match.
    /// </summary>
    [Serializable]
    public readonly struct SubArrayRef : IEquatable<SubArrayRef>, IStructuralEquatable, IComparable<SubArrayRef>, IComparable, IStructuralComparable
    {
        internal readonly int _startIdx;
        internal readonly int _length;

        public int startIdx => _startIdx;

        public int length => _length;

        public SubArrayRef(int startIdx, int length)
        {
            _startIdx = startIdx;
            _length = length;
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<SubArrayRef, string>>(
                    new PrintfFormat<FSharpFunc<SubArrayRef, string>, Unit, string, string, SubArrayRef>("%+A")).Invoke(this);
        }

        /// <summary>
        /// (a &gt; b ? 1 : 0) - (a &lt; b ? 1 : 0) yields exactly -1, 0 or 1. Subtracting the ints
        /// directly could overflow, for example int.MinValue - 1, and report the wrong sign. Length
        /// is consulted only when the starts are equal, so (2, 9) sorts before (3, 1).
        /// </summary>
        public int CompareTo(SubArrayRef obj)
        {
            var startComparison = (_startIdx > obj._startIdx ? 1 : 0) - (_startIdx < obj._startIdx ? 1 : 0);
            if (startComparison != 0) return startComparison;
            return (_length > obj._length ? 1 : 0) - (_length < obj._length ? 1 : 0);
        }

        public int CompareTo(object obj)
        {
            return CompareTo((SubArrayRef)obj);
        }

        public int CompareTo(object obj, IComparer comp)
        {
            var other = (SubArrayRef)obj;
            var startComparison = (_startIdx > other._startIdx ? 1 : 0) - (_startIdx < other._startIdx ? 1 : 0);
            if (startComparison != 0) return startComparison;
            return (_length > other._length ? 1 : 0) - (_length < other._length ? 1 : 0);
        }

        /// <summary>
        /// Combines length first and then start with the same mixing step used elsewhere here. For
        /// (start 3, length 5) the first step gives h = C + 5, and the second gives C + (3 + ((h
        /// &lt;&lt; 6) + (h &gt;&gt; 2))), where C is the fixed constant shown. Swapping start and
        /// length therefore generally changes the hash.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            var hash = 0;
            hash = -1640531527 + (_length + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (_startIdx + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        public override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(SubArrayRef obj, IEqualityComparer comp)
        {
            return _startIdx == obj._startIdx && _length == obj._length;
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            return obj is SubArrayRef other && Equals(other, comp);
        }

        public bool Equals(SubArrayRef obj)
        {
            return _startIdx == obj._startIdx && _length == obj._length;
        }

        public override bool Equals(object obj)
        {
            return obj is SubArrayRef other && Equals(other);
        }
    }

    [Serializable]
    public sealed partial class SnapshotToLoad : IEquatable<SnapshotToLoad>, IStructuralEquatable
    {
        /// <summary>
        /// One snapshot that a load is asked to read: the XER node id, the snapshot node id, its
        /// project info, and whether it has converted Rdas. Equality and hashing cover all four
        /// fields, and instances are never equal to null.
        /// </summary>
        internal int _xerNodeId;
        internal int _snapshotNodeId;
        internal Types.ProjectInfoSDA _projectInfo;
        internal bool _hasConvertedRdas;

        public int xerNodeId => _xerNodeId;

        public int snapshotNodeId => _snapshotNodeId;

        public Types.ProjectInfoSDA projectInfo => _projectInfo;

        public bool hasConvertedRdas => _hasConvertedRdas;

        public SnapshotToLoad(int xerNodeId, int snapshotNodeId, Types.ProjectInfoSDA projectInfo, bool hasConvertedRdas)
        {
            this._xerNodeId = xerNodeId;
            this._snapshotNodeId = snapshotNodeId;
            this._projectInfo = projectInfo;
            this._hasConvertedRdas = hasConvertedRdas;
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<SnapshotToLoad, string>>(
                    new PrintfFormat<FSharpFunc<SnapshotToLoad, string>, Unit, string, string, SnapshotToLoad>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Mixes the fields in reverse declaration order (flag, project info, snapshot node id, XER
        /// node id) with the shared step h = C + (x + ((h &lt;&lt; 6) + (h &gt;&gt; 2))). The flag
        /// contributes 1 or 0. Project info is hashed through the comparer-aware GetHashCode.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            var hashCode = 0;
            hashCode = -1640531527 + ((_hasConvertedRdas ? 1 : 0) + ((hashCode << 6) + (hashCode >> 2)));
            hashCode = -1640531527 + (_projectInfo.GetHashCode(comp) + ((hashCode << 6) + (hashCode >> 2)));
            hashCode = -1640531527 + (_snapshotNodeId + ((hashCode << 6) + (hashCode >> 2)));
            hashCode = -1640531527 + (_xerNodeId + ((hashCode << 6) + (hashCode >> 2)));
            return hashCode;
        }

        public override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Nested checks stop at the first field that differs, comparing XER node id, then snapshot
        /// node id, then project info with the comparer, then the flag. A null obj returns false
        /// rather than throwing.
        /// </summary>
        public bool Equals(SnapshotToLoad obj, IEqualityComparer comp)
        {
            if (obj != null)
            {
                if (this._xerNodeId == obj._xerNodeId)
                {
                    if (this._snapshotNodeId == obj._snapshotNodeId)
                    {
                        if (this._projectInfo.Equals(obj._projectInfo, comp)) return this._hasConvertedRdas == obj._hasConvertedRdas;
                        return false;
                    }

                    return false;
                }

                return false;
            }

            return false;
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            return obj is SnapshotToLoad other && Equals(other, comp);
        }

        public bool Equals(SnapshotToLoad obj)
        {
            if (obj != null)
            {
                if (this._xerNodeId == obj._xerNodeId)
                {
                    if (this._snapshotNodeId == obj._snapshotNodeId)
                    {
                        if (this._projectInfo.Equals(obj._projectInfo)) return this._hasConvertedRdas == obj._hasConvertedRdas;
                        return false;
                    }

                    return false;
                }

                return false;
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            return obj is SnapshotToLoad b && Equals(b);
        }
    }

    /// <summary>
    /// A tagged failure with four cases, each a nested subclass that passes its tag to the base
    /// constructor: 0 ParseError, 1 UsesUnsupportedFeatures, 2 HasCalendarWithNoWorkHours, 3
    /// HasCycle. The New* factories are the public way to build a case because the constructors are
    /// internal, and the Is* properties test the tag.
    /// </summary>
    [Serializable]
    public abstract class LoadFailure : IEquatable<LoadFailure>, IStructuralEquatable
    {
        internal readonly int _tag;

        internal LoadFailure(int _tag)
        {
            this._tag = _tag;
        }

        public static LoadFailure NewParseError(ParseScheduleError item)
        {
            return new ParseError(item);
        }

        public bool IsParseError => Tag == 0;

        public static LoadFailure NewUsesUnsupportedFeatures(SchedulingOptions item1, AdvancedScheduleFeatureStats item2)
        {
            return new UsesUnsupportedFeatures(item1, item2);
        }

        public bool IsUsesUnsupportedFeatures => Tag == 1;

        public static LoadFailure NewHasCalendarWithNoWorkHours(Calendar item)
        {
            return new HasCalendarWithNoWorkHours(item);
        }

        public bool IsHasCalendarWithNoWorkHours => Tag == 2;

        public static LoadFailure NewHasCycle(Activity[] item)
        {
            return new HasCycle(item);
        }

        public bool IsHasCycle => Tag == 3;

        public int Tag => _tag;

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<LoadFailure, string>>(
                    new PrintfFormat<FSharpFunc<LoadFailure, string>, Unit, string, string, LoadFailure>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Each case seeds the hash with its own tag before mixing in its payload. This keeps
        /// different cases apart even when their payloads hash alike. For UsesUnsupportedFeatures,
        /// item2 is mixed before item1, the reverse of their declaration.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            int hashCode;
            switch (this.Tag)
            {
                case 1:
                {
                    var unsupportedFeatures = (UsesUnsupportedFeatures)this;
                    hashCode = 1;
                    hashCode = -1640531527 + (unsupportedFeatures.item2.GetHashCode(comp) + ((hashCode << 6) + (hashCode >> 2)));
                    hashCode = -1640531527 + (unsupportedFeatures.item1.GetHashCode(comp) + ((hashCode << 6) + (hashCode >> 2)));
                    return hashCode;
                }
                case 2:
                {
                    var calendarWithNoWorkHours = (HasCalendarWithNoWorkHours)this;
                    hashCode = 2;
                    hashCode = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, calendarWithNoWorkHours.item) + ((hashCode << 6) + (hashCode >> 2)));
                    return hashCode;
                }
                case 3:
                {
                    var hasCycle = (HasCycle)this;
                    hashCode = 3;
                    hashCode = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, hasCycle.item) + ((hashCode << 6) + (hashCode >> 2)));
                    return hashCode;
                }
                default:
                {
                    var parseError = (ParseError)this;
                    hashCode = 0;
                    hashCode = -1640531527 + (parseError.item.GetHashCode(comp) + ((hashCode << 6) + (hashCode >> 2)));
                    return hashCode;
                }
            }
        }

        /// <summary>
        /// Sealed in the abstract base, so none of the four case subclasses can replace the hash or
        /// equality. All cases share the tag-dispatching logic here.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Null yields false. Otherwise the comparison goes to the shared static helper in
        /// ScheduleCaching, which checks tags and then compares payloads case by case.
        /// </summary>
        public bool Equals(LoadFailure obj, IEqualityComparer comp)
        {
            if (obj != null)
                return ScheduleCaching.loadFailureEqualsWithComparer(this, obj, comp, null);
            return false;
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            return obj is LoadFailure b && Equals(b, comp);
        }

        /// <summary>
        /// Mirrors the comparer-based helper case by case, but uses default Equals and the
        /// equivalence-relation equality (NaN equals NaN). Different tags fall through to return
        /// false.
        /// </summary>
        public bool Equals(LoadFailure obj)
        {
            if (obj != null)
            {
                if (this._tag == obj._tag)
                    switch (this.Tag)
                    {
                        case 1:
                        {
                            var features = (UsesUnsupportedFeatures)this;
                            var otherFeatures = (UsesUnsupportedFeatures)obj;
                            if (features.item1.Equals(otherFeatures.item1)) return features.item2.Equals(otherFeatures.item2);
                            return false;
                        }
                        case 2:
                        {
                            var calendarWithNoWorkHours = (HasCalendarWithNoWorkHours)this;
                            var otherCalendarWithNoWorkHours = (HasCalendarWithNoWorkHours)obj;
                            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(calendarWithNoWorkHours.item, otherCalendarWithNoWorkHours.item);
                        }
                        case 3:
                        {
                            var hasCycle = (HasCycle)this;
                            var otherHasCycle = (HasCycle)obj;
                            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(hasCycle.item, otherHasCycle.item);
                        }
                        default:
                        {
                            var parseError = (ParseError)this;
                            var otherParseError = (ParseError)obj;
                            return parseError.item.Equals(otherParseError.item);
                        }
                    }

                return false;
            }

            return false;
        }

        public sealed override bool Equals(object obj)
        {
            return obj is LoadFailure b && Equals(b);
        }

        /// <summary>
        /// Case 0, which wraps the parser's error value. Equality and hashing use that value's own
        /// comparer-aware members.
        /// </summary>
        [Serializable]
        public class ParseError : LoadFailure
        {
            internal readonly ParseScheduleError item;

            internal ParseError(ParseScheduleError item) : base(0)
            {
                this.item = item;
            }

            public ParseScheduleError Item => this.item;
        }

        /// <summary>
        /// Case 1: the scheduling options in force together with the statistics of advanced
        /// features found. Both must match for two failures to be equal.
        /// </summary>
        [Serializable]
        public class UsesUnsupportedFeatures : LoadFailure
        {
            internal readonly SchedulingOptions item1;

            internal readonly AdvancedScheduleFeatureStats item2;

            internal UsesUnsupportedFeatures(SchedulingOptions item1, AdvancedScheduleFeatureStats item2) : base(1)
            {
                this.item1 = item1;
                this.item2 = item2;
            }

            public SchedulingOptions Item1 => this.item1;

            public AdvancedScheduleFeatureStats Item2 => this.item2;
        }

        /// <summary>
        /// Case 2, which carries the calendar that has no work hours.
        /// </summary>
        [Serializable]
        public class HasCalendarWithNoWorkHours : LoadFailure
        {
            internal readonly Calendar item;

            internal HasCalendarWithNoWorkHours(Calendar item) : base(2)
            {
                this.item = item;
            }

            public Calendar Item => this.item;
        }

        /// <summary>
        /// Case 3, which carries an array of activities. Equality and hashing go through F# generic
        /// equality, which compares arrays element by element, so two separately built arrays with
        /// equal activities make equal failures.
        /// </summary>
        [Serializable]
        public class HasCycle : LoadFailure
        {
            internal readonly Activity[] item;

            internal HasCycle(Activity[] item) : base(3)
            {
                this.item = item;
            }

            public Activity[] Item => this.item;
        }
    }

    /// <summary>
    /// Collects the load failures as (snapshot, failure) pairs. Hashing and equality go through F#
    /// generic equality on the array, which compares lengths and then each tuple element by element
    /// rather than by array reference.
    /// </summary>
    [Serializable]
    public sealed class LoadFailureInfo : IEquatable<LoadFailureInfo>, IStructuralEquatable
    {
        internal Tuple<SnapshotToLoad, LoadFailure>[] _problemsByProject;

        public LoadFailureInfo(Tuple<SnapshotToLoad, LoadFailure>[] problemsByProject)
        {
            this._problemsByProject = problemsByProject;
        }

        public Tuple<SnapshotToLoad, LoadFailure>[] problemsByProject => _problemsByProject;

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<LoadFailureInfo, string>>(
                    new PrintfFormat<FSharpFunc<LoadFailureInfo, string>, Unit, string, string, LoadFailureInfo>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Seeds from 0 and mixes in the array's structural hash once with the shared step, giving
        /// C + arrayHash, where C is the fixed constant.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            var hashCode = 0;
            hashCode = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _problemsByProject) + ((hashCode << 6) + (hashCode >> 2)));
            return hashCode;
        }

        public override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Null gives false. Two infos with distinct arrays but the same pairs in the same order
        /// are equal, while a different order makes them unequal.
        /// </summary>
        public bool Equals(LoadFailureInfo obj, IEqualityComparer comp)
        {
            if (obj != null)
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this._problemsByProject, obj._problemsByProject);
            return false;
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            return obj is LoadFailureInfo failureInfo && Equals(failureInfo, comp);
        }

        public bool Equals(LoadFailureInfo obj)
        {
            if (obj != null)
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this._problemsByProject, obj._problemsByProject);
            return false;
        }

        public override bool Equals(object obj)
        {
            return obj is LoadFailureInfo failureInfo && Equals(failureInfo);
        }
    }

    /// <summary>
    /// Result of loading a set of snapshots: what was requested, per-snapshot project infos, cache
    /// ids and parsed schedules, two arrays of int pairs split by whether their Rdas were
    /// converted, an alignment flag, a base date, an optional id string and a TimeSpan. Equality
    /// covers every field through the static helpers above.
    /// </summary>
    [Serializable]
    public sealed class LoadedDataset : IEquatable<LoadedDataset>, IStructuralEquatable
    {
        internal TypedIndexArray<SnapshotToLoad> _snapshotsToLoad;
        internal TypedIndexArray<Types.ProjectInfoSDA> _projectInfos;
        internal TypedIndexArray<Guid> _snapshotCacheIds;
        internal TypedIndexArray<Schedule> _schedules;
        internal ValueTuple<int, int>[] _schedulesWithConvertedRdas;
        internal ValueTuple<int, int>[] _schedulesWithUnconvertedRdas;
        internal bool _shouldAlignActivities;
        internal DateTime _baseDate;
        internal string _datasetIdForCalloutPersistence;
        internal TimeSpan _time;

        public LoadedDataset(TypedIndexArray<SnapshotToLoad> snapshotsToLoad,
                             TypedIndexArray<Types.ProjectInfoSDA> projectInfos,
                             TypedIndexArray<Guid> snapshotCacheIds,
                             TypedIndexArray<Schedule> schedules,
                             (int, int)[] schedulesWithConvertedRdas,
                             (int, int)[] schedulesWithUnconvertedRdas,
                             bool shouldAlignActivities,
                             DateTime baseDate,
                             string datasetIdForCalloutPersistence,
                             TimeSpan time)
        {
            this._snapshotsToLoad = snapshotsToLoad;
            this._projectInfos = projectInfos;
            this._snapshotCacheIds = snapshotCacheIds;
            this._schedules = schedules;
            this._schedulesWithConvertedRdas = schedulesWithConvertedRdas;
            this._schedulesWithUnconvertedRdas = schedulesWithUnconvertedRdas;
            this._shouldAlignActivities = shouldAlignActivities;
            this._baseDate = baseDate;
            this._datasetIdForCalloutPersistence = datasetIdForCalloutPersistence;
            this._time = time;
        }

        public TypedIndexArray<SnapshotToLoad> snapshotsToLoad => _snapshotsToLoad;

        public TypedIndexArray<Types.ProjectInfoSDA> projectInfos => _projectInfos;

        public TypedIndexArray<Guid> snapshotCacheIds => _snapshotCacheIds;

        public TypedIndexArray<Schedule> schedules => _schedules;

        public ValueTuple<int, int>[] schedulesWithConvertedRdas => _schedulesWithConvertedRdas;

        public ValueTuple<int, int>[] schedulesWithUnconvertedRdas => _schedulesWithUnconvertedRdas;

        public bool shouldAlignActivities => _shouldAlignActivities;

        public DateTime baseDate => _baseDate;

        public string datasetIdForCalloutPersistence => _datasetIdForCalloutPersistence;

        public TimeSpan time => _time;

        /// <summary>
        /// Delegates to loadedDatasetHash, which folds all ten fields. This keeps the hash
        /// consistent with the equality helpers, which together also cover all ten.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            return loadedDatasetHash(comp, this, null);
        }

        public override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// _snapshotsToLoad is compared here first, and only if it matches are the remaining nine
        /// fields compared by loadedDatasetEqualsWithComparer.
        /// </summary>
        public bool Equals(LoadedDataset obj, IEqualityComparer comp)
        {
            if (obj != null)
            {
                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this._snapshotsToLoad, obj._snapshotsToLoad))
                    return loadedDatasetEqualsWithComparer(this, obj, comp, null);
                return false;
            }

            return false;
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            return obj is LoadedDataset dataset && Equals(dataset, comp);
        }

        /// <summary>
        /// Returns a fixed label instead of formatting the fields, so printing a dataset does not
        /// walk its schedules.
        /// </summary>
        public override string ToString()
        {
            return "[LoadedDataset]";
        }

        public bool Equals(LoadedDataset obj)
        {
            if (obj != null) return loadedDatasetEquals(this, obj, null);
            return false;
        }

        public override bool Equals(object obj)
        {
            return obj is LoadedDataset dataset && Equals(dataset);
        }
    }

    [Serializable]
    public sealed partial class UnifiedDataset : IEquatable<UnifiedDataset>, IStructuralEquatable
    {
        /// <summary>
        /// The unified stage: one schedule with processed calendars, the per-snapshot data, whether
        /// snapshots were aligned, an int array per snapshot for activity ids, and a TimeSpan.
        /// Every field takes part in equality and hashing.
        /// </summary>
        internal Types.UnifiedSchedule<ProcessedCalendar> _schedule;
        internal TypedIndexArray<Types.ScheduleSnapshot> _snapshots;
        internal bool _snapshotsWereAligned;
        internal TypedIndexArray<TypedIndexArray<int>> _activityIdMappings;
        internal TimeSpan _time;

        public UnifiedDataset(Types.UnifiedSchedule<ProcessedCalendar> schedule,
                              TypedIndexArray<Types.ScheduleSnapshot> snapshots,
                              bool snapshotsWereAligned,
                              TypedIndexArray<TypedIndexArray<int>> activityIdMappings,
                              TimeSpan time)
        {
            this._schedule = schedule;
            this._snapshots = snapshots;
            this._snapshotsWereAligned = snapshotsWereAligned;
            this._activityIdMappings = activityIdMappings;
            this._time = time;
        }

        public Types.UnifiedSchedule<ProcessedCalendar> schedule => _schedule;

        public TypedIndexArray<Types.ScheduleSnapshot> snapshots => _snapshots;

        public bool snapshotsWereAligned => _snapshotsWereAligned;

        public TypedIndexArray<TypedIndexArray<int>> activityIdMappings => _activityIdMappings;

        public TimeSpan time => _time;

        /// <summary>
        /// Mixes fields in reverse declaration order, starting with _time and ending with the
        /// schedule's own comparer-aware hash. Because it hashes the whole schedule and every
        /// snapshot, its cost grows with the size of the data.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            var hashCode = 0;
            hashCode = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _time) + ((hashCode << 6) + (hashCode >> 2)));
            hashCode = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _activityIdMappings) + ((hashCode << 6) + (hashCode >> 2)));
            hashCode = -1640531527 + ((_snapshotsWereAligned ? 1 : 0) + ((hashCode << 6) + (hashCode >> 2)));
            hashCode = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _snapshots) + ((hashCode << 6) + (hashCode >> 2)));
            hashCode = -1640531527 + (_schedule.GetHashCode(comp) + ((hashCode << 6) + (hashCode >> 2)));
            return hashCode;
        }

        public override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Nested checks in declaration order stop at the first mismatch: schedule, snapshots,
        /// aligned flag, id mappings, time. Null returns false.
        /// </summary>
        public bool Equals(UnifiedDataset obj, IEqualityComparer comp)
        {
            if (obj != null)
            {
                if (this._schedule.Equals(obj._schedule, comp))
                {
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this._snapshots, obj._snapshots))
                    {
                        if (this._snapshotsWereAligned == obj._snapshotsWereAligned)
                        {
                            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this._activityIdMappings, obj._activityIdMappings))
                                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this._time, obj._time);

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

        public bool Equals(object obj, IEqualityComparer comp)
        {
            return obj is UnifiedDataset dataset && Equals(dataset, comp);
        }

        public override string ToString()
        {
            return "[UnifiedDataset]";
        }

        /// <summary>
        /// The plain variant calls the schedule's default Equals and uses equivalence-relation
        /// equality for the remaining fields. A null obj returns false.
        /// </summary>
        public bool Equals(UnifiedDataset obj)
        {
            if (obj != null)
            {
                if (this._schedule.Equals(obj._schedule))
                {
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this._snapshots, obj._snapshots))
                    {
                        if (this._snapshotsWereAligned == obj._snapshotsWereAligned)
                        {
                            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this._activityIdMappings, obj._activityIdMappings))
                                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this._time, obj._time);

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

        public override bool Equals(object obj)
        {
            return obj is UnifiedDataset dataset && Equals(dataset);
        }
    }

    /// <summary>
    /// The diff stage: the UnifiedDataset it was computed from, one DiffedSnapshots per entry of
    /// diffs, and a TimeSpan. Hashing and equality reach into the unified dataset, so _unified must
    /// not be null when either is called.
    /// </summary>
    [Serializable]
    public sealed class DiffedDataset : IEquatable<DiffedDataset>, IStructuralEquatable
    {
        internal UnifiedDataset _unified;
        internal TypedIndexArray<DiffedSnapshots> _diffs;
        internal TimeSpan _time;

        public DiffedDataset(UnifiedDataset unified, TypedIndexArray<DiffedSnapshots> diffs, TimeSpan time)
        {
            this._unified = unified;
            this._diffs = diffs;
            this._time = time;
        }

        public UnifiedDataset unified => _unified;

        public TypedIndexArray<DiffedSnapshots> diffs => _diffs;

        public TimeSpan time => _time;

        /// <summary>
        /// Mixes _time, then _diffs, then the nested UnifiedDataset hash, so computing this hash
        /// also computes the full unified hash.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            var hashCode = 0;
            hashCode = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _time) + ((hashCode << 6) + (hashCode >> 2)));
            hashCode = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _diffs) + ((hashCode << 6) + (hashCode >> 2)));
            hashCode = -1640531527 + (_unified.GetHashCode(comp) + ((hashCode << 6) + (hashCode >> 2)));
            return hashCode;
        }

        public override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// The unified dataset is compared first, then diffs, then time. A null obj returns false.
        /// </summary>
        public bool Equals(DiffedDataset obj, IEqualityComparer comp)
        {
            if (obj != null)
            {
                if (this._unified.Equals(obj._unified, comp))
                {
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this._diffs, obj._diffs))
                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this._time, obj._time);

                    return false;
                }

                return false;
            }

            return false;
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            return obj is DiffedDataset dataset && Equals(dataset, comp);
        }

        public override string ToString()
        {
            return "[DiffedDataset]";
        }

        public bool Equals(DiffedDataset obj)
        {
            if (obj != null)
            {
                if (this._unified.Equals(obj._unified))
                {
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this._diffs, obj._diffs))
                        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this._time, obj._time);

                    return false;
                }

                return false;
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            return obj is DiffedDataset dataset && Equals(dataset);
        }
    }

    /// <summary>
    /// The structure-analysis stage: the diffed dataset, the unified dataset, two arrays of
    /// ScheduleStructure.Structure and a TimeSpan. The diffed dataset already holds a unified
    /// dataset of its own, so equality checks both references' contents one after the other.
    /// </summary>
    [Serializable]
    public sealed class StructureAnalyzedDataset : IEquatable<StructureAnalyzedDataset>, IStructuralEquatable
    {
        internal DiffedDataset _diffed;
        internal UnifiedDataset _unified;
        internal TypedIndexArray<ScheduleStructure.Structure> _structures;
        internal TypedIndexArray<ScheduleStructure.Structure> _structuresByProject;
        internal TimeSpan _time;

        public StructureAnalyzedDataset(DiffedDataset diffed,
                                        UnifiedDataset unified,
                                        TypedIndexArray<ScheduleStructure.Structure> structures,
                                        TypedIndexArray<ScheduleStructure.Structure> structuresByProject,
                                        TimeSpan time)
        {
            this._diffed = diffed;
            this._unified = unified;
            this._structures = structures;
            this._structuresByProject = structuresByProject;
            this._time = time;
        }

        public DiffedDataset diffed => this._diffed;

        public UnifiedDataset unified => this._unified;

        public TypedIndexArray<ScheduleStructure.Structure> structures => this._structures;

        public TypedIndexArray<ScheduleStructure.Structure> structuresByProject => _structuresByProject;

        public TimeSpan time => _time;

        /// <summary>
        /// Mixes _time, _structuresByProject, _structures, the unified hash and then the diffed
        /// hash. The diffed hash itself rehashes its nested unified dataset.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            var hashCode = 0;
            hashCode = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _time) + ((hashCode << 6) + (hashCode >> 2)));
            hashCode = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _structuresByProject) + ((hashCode << 6) + (hashCode >> 2)));
            hashCode = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _structures) + ((hashCode << 6) + (hashCode >> 2)));
            hashCode = -1640531527 + (_unified.GetHashCode(comp) + ((hashCode << 6) + (hashCode >> 2)));
            hashCode = -1640531527 + (_diffed.GetHashCode(comp) + ((hashCode << 6) + (hashCode >> 2)));
            return hashCode;
        }

        public override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Comparison order: diffed, unified, structures, structures by project, time, stopping at
        /// the first mismatch. Null returns false.
        /// </summary>
        public bool Equals(StructureAnalyzedDataset obj, IEqualityComparer comp)
        {
            if (obj != null)
            {
                if (this._diffed.Equals(obj._diffed, comp))
                {
                    if (this._unified.Equals(obj._unified, comp))
                    {
                        if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this._structures, obj._structures))
                        {
                            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this._structuresByProject, obj._structuresByProject))
                                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this._time, obj._time);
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

        public bool Equals(object obj, IEqualityComparer comp)
        {
            return obj is StructureAnalyzedDataset dataset && Equals(dataset, comp);
        }

        public override string ToString()
        {
            return "[StructureAnalyzedDataset]";
        }

        public bool Equals(StructureAnalyzedDataset obj)
        {
            if (obj != null)
            {
                if (this._diffed.Equals(obj._diffed))
                {
                    if (this._unified.Equals(obj._unified))
                    {
                        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this._structures, obj._structures))
                        {
                            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this._structuresByProject, obj._structuresByProject))
                                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this._time, obj._time);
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

        public override bool Equals(object obj)
        {
            return obj is StructureAnalyzedDataset dataset && Equals(dataset);
        }
    }

    /// <summary>
    /// The final stage, which gathers the analysed, diffed and unified datasets together with
    /// snapshots, per-project structures, virtual network snapshots and customized diffs. It is
    /// marked ReferenceEquality and overrides no equality members, so two instances are equal only
    /// if they are the same object.
    /// </summary>
    [Serializable]
    [ReferenceEquality]
    public sealed class CustomizedDataset
    {
        internal StructureAnalyzedDataset _analyzed;
        internal DiffedDataset _diffed;
        internal UnifiedDataset _unified;
        internal TypedIndexArray<Types.ScheduleSnapshot> _snapshots;
        internal TypedIndexArray<ScheduleStructure.Structure> _structuresByProject;
        internal TypedIndexArray<Types.VirtualNetworkSnapshot> _virtualNetworkSnapshots;
        internal TypedIndexArray<Customization.CustomizedDiff> _diffs;
        internal TimeSpan _time;

        public CustomizedDataset(StructureAnalyzedDataset analyzed,
                                 DiffedDataset diffed,
                                 UnifiedDataset unified,
                                 TypedIndexArray<Types.ScheduleSnapshot> snapshots,
                                 TypedIndexArray<ScheduleStructure.Structure> structuresByProject,
                                 TypedIndexArray<Types.VirtualNetworkSnapshot> virtualNetworkSnapshots,
                                 TypedIndexArray<Customization.CustomizedDiff> diffs,
                                 TimeSpan time)
        {
            this._analyzed = analyzed;
            this._diffed = diffed;
            this._unified = unified;
            this._snapshots = snapshots;
            this._structuresByProject = structuresByProject;
            this._virtualNetworkSnapshots = virtualNetworkSnapshots;
            this._diffs = diffs;
            this._time = time;
        }

        public StructureAnalyzedDataset analyzed => this._analyzed;

        public DiffedDataset diffed => this._diffed;

        public UnifiedDataset unified => this._unified;

        public TypedIndexArray<Types.ScheduleSnapshot> snapshots => _snapshots;

        public TypedIndexArray<ScheduleStructure.Structure> structuresByProject => _structuresByProject;

        public TypedIndexArray<Types.VirtualNetworkSnapshot> virtualNetworkSnapshots => _virtualNetworkSnapshots;

        public TypedIndexArray<Customization.CustomizedDiff> diffs => _diffs;

        public TimeSpan time => _time;

        /// <summary>
        /// Fixed label, like the other dataset records, so printing does not traverse the contents.
        /// </summary>
        public override string ToString()
        {
            return "[CustomizedDataset]";
        }
    }

    /// <summary>
    /// Per-WBS-node results: remaining and actual start and finish values, a list of critical
    /// intervals for each node, and one shared scratch list. Instances come from createWbsOutputs
    /// and are refilled in place by calculateWbsOutputs.
    /// </summary>
    [Serializable]
    public sealed class WbsOutputs : IEquatable<WbsOutputs>, IStructuralEquatable
    {
        internal TypedIndexArray<int> _nodeRemStarts;
        internal TypedIndexArray<int> _nodeRemFinishes;
        internal TypedIndexArray<int> _nodeActualStarts;
        internal TypedIndexArray<int> _nodeActualFinishes;
        internal TypedIndexArray<List<CriticalInterval>> _nodeDrivingPathsBuffers;
        /// <summary>
        /// One scratch list for the whole object, as opposed to the per-node lists in
        /// _nodeDrivingPathsBuffers.
        /// </summary>
        internal List<CriticalInterval> _tempDrivingPathsBuffer;

        public WbsOutputs(TypedIndexArray<int> nodeRemStarts,
                          TypedIndexArray<int> nodeRemFinishes,
                          TypedIndexArray<int> nodeActualStarts,
                          TypedIndexArray<int> nodeActualFinishes,
                          TypedIndexArray<List<CriticalInterval>> nodeDrivingPathsBuffers,
                          List<CriticalInterval> tempDrivingPathsBuffer)
        {
            this._nodeRemStarts = nodeRemStarts;
            this._nodeRemFinishes = nodeRemFinishes;
            this._nodeActualStarts = nodeActualStarts;
            this._nodeActualFinishes = nodeActualFinishes;
            this._nodeDrivingPathsBuffers = nodeDrivingPathsBuffers;
            this._tempDrivingPathsBuffer = tempDrivingPathsBuffer;
        }

        public TypedIndexArray<int> nodeRemStarts => _nodeRemStarts;

        public TypedIndexArray<int> nodeRemFinishes => _nodeRemFinishes;

        public TypedIndexArray<int> nodeActualStarts => _nodeActualStarts;

        public TypedIndexArray<int> nodeActualFinishes => _nodeActualFinishes;

        public TypedIndexArray<List<CriticalInterval>> nodeDrivingPathsBuffers => _nodeDrivingPathsBuffers;

        public List<CriticalInterval> tempDrivingPathsBuffer => _tempDrivingPathsBuffer;

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<WbsOutputs, string>>(
                    new PrintfFormat<FSharpFunc<WbsOutputs, string>, Unit, string, string, WbsOutputs>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Mixes the fields in reverse declaration order. The List fields are not F# structural
        /// values, so F# generic hashing falls back to their own GetHashCode, which is per
        /// instance.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            var hashCode = 0;
            hashCode = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _tempDrivingPathsBuffer) + ((hashCode << 6) + (hashCode >> 2)));
            hashCode = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _nodeDrivingPathsBuffers) + ((hashCode << 6) + (hashCode >> 2)));
            hashCode = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _nodeActualFinishes) + ((hashCode << 6) + (hashCode >> 2)));
            hashCode = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _nodeActualStarts) + ((hashCode << 6) + (hashCode >> 2)));
            hashCode = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _nodeRemFinishes) + ((hashCode << 6) + (hashCode >> 2)));
            hashCode = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _nodeRemStarts) + ((hashCode << 6) + (hashCode >> 2)));
            return hashCode;
        }

        public override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Compares fields in declaration order and stops at the first mismatch. Under F# generic
        /// equality the List-typed fields compare with List.Equals, which is reference equality, so
        /// two WbsOutputs built separately compare unequal even when their contents match.
        /// </summary>
        public bool Equals(WbsOutputs obj, IEqualityComparer comp)
        {
            if (obj != null)
            {
                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _nodeRemStarts, obj._nodeRemStarts))
                {
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _nodeRemFinishes, obj._nodeRemFinishes))
                    {
                        if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _nodeActualStarts, obj._nodeActualStarts))
                        {
                            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _nodeActualFinishes, obj._nodeActualFinishes))
                            {
                                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _nodeDrivingPathsBuffers, obj._nodeDrivingPathsBuffers))
                                    return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _tempDrivingPathsBuffer, obj._tempDrivingPathsBuffer);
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
            return false;
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            return obj is WbsOutputs outputs && Equals(outputs, comp);
        }

        public bool Equals(WbsOutputs obj)
        {
            if (obj != null)
            {
                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_nodeRemStarts, obj._nodeRemStarts))
                {
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_nodeRemFinishes, obj._nodeRemFinishes))
                    {
                        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_nodeActualStarts, obj._nodeActualStarts))
                        {
                            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_nodeActualFinishes, obj._nodeActualFinishes))
                            {
                                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_nodeDrivingPathsBuffers, obj._nodeDrivingPathsBuffers))
                                    return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_tempDrivingPathsBuffer, obj._tempDrivingPathsBuffer);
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
            return false;
        }

        public override bool Equals(object obj)
        {
            return obj is WbsOutputs outputs && Equals(outputs);
        }
    }

    /// <summary>
    /// One cache slot for schedule inputs: the (int, int) key produced by simPtrToKey, a Lazy that
    /// builds the inputs on first access, and a reader count. Equality includes the reader count
    /// and compares the Lazy by reference.
    /// </summary>
    [Serializable]
    public struct InputsCacheEntry : IEquatable<InputsCacheEntry>, IStructuralEquatable
    {
        internal (int, int) _key;
        internal Lazy<ScheduleInputs<Types.UnifiedCalendarVersion>> _inputs;
        internal int _numReaders;

        public InputsCacheEntry((int, int) key, Lazy<ScheduleInputs<Types.UnifiedCalendarVersion>> inputs, int numReaders)
        {
            _key = key;
            _inputs = inputs;
            _numReaders = numReaders;
        }

        public (int, int) key => _key;

        public Lazy<ScheduleInputs<Types.UnifiedCalendarVersion>> inputs => _inputs;

        /// <summary>
        /// The only mutable field. Because this is a struct, an entry read out of a LinkedListNode
        /// or another container is a copy, so a changed count must be written back for the stored
        /// entry to see it.
        /// </summary>
        public int numReaders
        {
            readonly get => _numReaders;
            set => _numReaders = value;
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<InputsCacheEntry, string>>(
                    new PrintfFormat<FSharpFunc<InputsCacheEntry, string>, Unit, string, string, InputsCacheEntry>("%+A")).Invoke(this);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            var hashCode = 0;
            hashCode = -1640531527 + (_numReaders + ((hashCode << 6) + (hashCode >> 2)));
            hashCode = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _inputs) + ((hashCode << 6) + (hashCode >> 2)));
            hashCode = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _key) + ((hashCode << 6) + (hashCode >> 2)));
            return hashCode;
        }

        public override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Two entries with the same key and the same Lazy but different reader counts are unequal.
        /// </summary>
        public bool Equals(InputsCacheEntry obj, IEqualityComparer comp)
        {
            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _key, obj._key)
                   && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _inputs, obj._inputs)
                   && _numReaders == obj._numReaders;
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            return obj is InputsCacheEntry entry && Equals(entry, comp);
        }

        public bool Equals(InputsCacheEntry obj)
        {
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_key, obj._key)
                   && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_inputs, obj._inputs)
                   && _numReaders == obj._numReaders;
        }

        public override bool Equals(object obj)
        {
            return obj is InputsCacheEntry entry && Equals(entry);
        }
    }

    /// <summary>
    /// The same shape as InputsCacheEntry, but the Lazy produces calculation outputs. The key, Lazy
    /// reference and reader count all take part in equality and hashing.
    /// </summary>
    [Serializable]
    public struct OutputsCacheEntry : IEquatable<OutputsCacheEntry>, IStructuralEquatable
    {
        internal (int, int) _key;
        internal Lazy<ScheduleCalculationOutputs> _outputs;
        internal int _numReaders;

        public OutputsCacheEntry((int, int) key, Lazy<ScheduleCalculationOutputs> outputs, int numReaders)
        {
            _key = key;
            _outputs = outputs;
            _numReaders = numReaders;
        }

        public (int, int) key => _key;

        public Lazy<ScheduleCalculationOutputs> outputs => _outputs;

        public int numReaders
        {
            readonly get => _numReaders;
            set => _numReaders = value;
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<OutputsCacheEntry, string>>(
                    new PrintfFormat<FSharpFunc<OutputsCacheEntry, string>, Unit, string, string, OutputsCacheEntry>("%+A")).Invoke(this);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            var hashCode = 0;
            hashCode = -1640531527 + (_numReaders + ((hashCode << 6) + (hashCode >> 2)));
            hashCode = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _outputs) + ((hashCode << 6) + (hashCode >> 2)));
            hashCode = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _key) + ((hashCode << 6) + (hashCode >> 2)));
            return hashCode;
        }

        public override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(OutputsCacheEntry obj, IEqualityComparer comp)
        {
            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _key, obj._key)
                   && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _outputs, obj._outputs)
                   && _numReaders == obj._numReaders;
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            return obj is OutputsCacheEntry entry && Equals(entry, comp);
        }

        public bool Equals(OutputsCacheEntry obj)
        {
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_key, obj._key)
                   && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_outputs, obj._outputs)
                   && _numReaders == obj._numReaders;
        }

        public override bool Equals(object obj)
        {
            return obj is OutputsCacheEntry entry && Equals(entry);
        }
    }

    /// <summary>
    /// The WBS-output counterpart of the other cache entries: key, a Lazy that yields WbsOutputs,
    /// and a mutable reader count that takes part in equality.
    /// </summary>
    [Serializable]
    public struct WbsOutputsCacheEntry : IEquatable<WbsOutputsCacheEntry>, IStructuralEquatable
    {
        internal (int, int) _key;
        internal Lazy<WbsOutputs> _wbsOutputs;
        internal int _numReaders;

        public WbsOutputsCacheEntry((int, int) key, Lazy<WbsOutputs> wbsOutputs, int numReaders)
        {
            _key = key;
            _wbsOutputs = wbsOutputs;
            _numReaders = numReaders;
        }

        public (int, int) key => _key;

        public Lazy<WbsOutputs> wbsOutputs => _wbsOutputs;

        public int numReaders
        {
            readonly get => _numReaders;
            set => _numReaders = value;
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<WbsOutputsCacheEntry, string>>(
                    new PrintfFormat<FSharpFunc<WbsOutputsCacheEntry, string>, Unit, string, string, WbsOutputsCacheEntry>("%+A")).Invoke(this);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            var hashCode = 0;
            hashCode = -1640531527 + (_numReaders + ((hashCode << 6) + (hashCode >> 2)));
            hashCode = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _wbsOutputs) + ((hashCode << 6) + (hashCode >> 2)));
            hashCode = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _key) + ((hashCode << 6) + (hashCode >> 2)));
            return hashCode;
        }

        public override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(WbsOutputsCacheEntry obj, IEqualityComparer comp)
        {
            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _key, obj._key)
                   && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _wbsOutputs, obj._wbsOutputs)
                   && _numReaders == obj._numReaders;
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            return obj is WbsOutputsCacheEntry entry && Equals(entry, comp);
        }

        public bool Equals(WbsOutputsCacheEntry obj)
        {
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_key, obj._key)
                   && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_wbsOutputs, obj._wbsOutputs)
                   && _numReaders == obj._numReaders;
        }

        public override bool Equals(object obj)
        {
            return obj is WbsOutputsCacheEntry entry && Equals(entry);
        }
    }

    [Serializable]
    public partial class ScheduleInputsOutputsCache
    {
        #region Fields

        /// <summary>
        /// The unified schedule that every cached inputs and outputs object is computed against. It
        /// is passed to Simulation.playBackSimulation and supplies the network sizes when new
        /// outputs are allocated.
        /// </summary>
        internal Types.UnifiedSchedule<ProcessedCalendar> unifiedSchedule;

        /// <summary>
        /// Inputs cache state. inputsCache maps a key to its node inside inputsCacheRecency, so an
        /// entry can be found and unlinked from the list in constant time without a search.
        /// Checked-out and pooled instances are counted separately, and together with cached ones
        /// they give totalInputsInstances, which can be compared with targetInputsInstances.
        /// </summary>
        internal int targetInputsInstances;
        internal Dictionary<(int, int), LinkedListNode<InputsCacheEntry>> inputsCache;
        internal LinkedList<InputsCacheEntry> inputsCacheRecency;
        internal Dictionary<(int, int), int> inputsWriteAccessCheckOuts;
        internal Stack<ScheduleInputs<Types.UnifiedCalendarVersion>> inputsUnusedPool;

        /// <summary>
        /// Outputs cache state, mirroring the inputs fields: a key-to-node dictionary over a
        /// recency list, write-access check-outs keyed the same way, a stack of spare outputs
        /// objects and a target instance count.
        /// </summary>
        internal int targetOutputsInstances;
        internal Dictionary<(int, int), LinkedListNode<OutputsCacheEntry>> outputsCache;
        internal LinkedList<OutputsCacheEntry> outputsCacheRecency;
        internal Dictionary<(int, int), int> outputsWriteAccessCheckOuts;
        internal Stack<ScheduleCalculationOutputs> outputsUnusedPool;

        /// <summary>
        /// WBS outputs cache state. It has the same dictionary, recency list and pool, but no
        /// write-access check-out table, so its total counts only cached and pooled instances.
        /// </summary>
        internal int targetWbsOutputsInstances;
        internal Dictionary<(int, int), LinkedListNode<WbsOutputsCacheEntry>> wbsOutputsCache;
        internal LinkedList<WbsOutputsCacheEntry> wbsOutputsCacheRecency;
        internal Stack<WbsOutputs> wbsOutputsUnusedPool;

        #endregion

        #region Methods

        /// <summary>
        /// Forwards to writeDebug on this same instance.
        /// </summary>
        public void PrintDebugInfo()
        {
            var cache = this;
            cache.writeDebug();
        }

        /// <summary>
        /// Counts every inputs object the cache accounts for: those in the cache, those in the
        /// spare pool, and one per key in the check-out table. For example, 3 cached, 2 pooled and
        /// 1 checked out gives 6.
        /// </summary>
        internal int totalInputsInstances()
        {
            return inputsCache.Count + inputsUnusedPool.Count + inputsWriteAccessCheckOuts.Count;
        }

        /// <summary>
        /// Same count for calculation outputs: cached plus pooled plus checked-out keys.
        /// </summary>
        internal int totalOutputsInstances()
        {
            return outputsCache.Count + outputsUnusedPool.Count + outputsWriteAccessCheckOuts.Count;
        }

        /// <summary>
        /// WBS outputs have no check-out table, so the total is cached plus pooled. For example, 4
        /// cached and 1 pooled gives 5.
        /// </summary>
        internal int totalWbsOutputsInstances()
        {
            return wbsOutputsCache.Count + wbsOutputsUnusedPool.Count;
        }

        #region ScheduleInputsOutputs

        /// <summary>
        /// Builds the cache key. A missing atIndexOrDefault becomes -1, so keys with and without that value stay
        /// distinct from any non-negative value.
        /// </summary>
        internal (int, int) simPtrToKey(Simulation.SimulationPtr simPtr)
        {
            // For example, a pointer with no atIndexOrDefault and a current or hot index of 7
            // gives (-1, 7), while one with atIndexOrDefault 2 gives (2, 7).
            return (UtilFs.ValueOption.getOrElse(-1, simPtr.atIndexOrDefault), simPtr.currentEventIndexOrHotIndexOtherwise);
        }

        /// <summary>
        /// Builds brand-new inputs for the pre-side project of the period that the simulation's
        /// diff belongs to, then plays the simulation forward into those inputs up to simPtr. The
        /// returned object is the one that was played into.
        /// </summary>
        internal ScheduleInputs<Types.UnifiedCalendarVersion> createInputsAtSimPtr(CustomizedDataset dataset, Simulation.SimulationPtr simPtr)
        {
            var inputs = createScheduleInputs(dataset, dataset.diffs.rawArrayUnsafe[simPtr.currentSimulation.diff.periodId].pre.projectId);
            Simulation.playBackSimulation(unifiedSchedule, dataset.snapshots, dataset.analyzed.structures, simPtr, inputs);
            return inputs;
        }

        /// <summary>
        /// Builds fresh inputs for the pre-side project of periodId and applies no playback, so
        /// they describe the state at the start of that period.
        /// </summary>
        internal ScheduleInputs<Types.UnifiedCalendarVersion> createInputsAtPeriodStart(CustomizedDataset dataset, int periodId)
        {
            return createScheduleInputs(dataset, dataset.diffs.rawArrayUnsafe[periodId].pre.projectId);
        }

        /// <summary>
        /// Counterpart of createInputsAtSimPtr that reuses an existing inputs object. Rewinding to
        /// the period start stands in for constructing new inputs, and it must come before the
        /// playback, which writes its changes on top of whatever state inputs holds. The same
        /// object is returned.
        /// </summary>
        internal ScheduleInputs<Types.UnifiedCalendarVersion> setInputsToSimPtr(CustomizedDataset dataset, Simulation.SimulationPtr simPtr, ScheduleInputs<Types.UnifiedCalendarVersion> inputs)
        {
            rewindScheduleInputs(dataset, simPtr.currentSimulation.diff.periodId, inputs);
            Simulation.playBackSimulation(unifiedSchedule, dataset.snapshots, dataset.analyzed.structures, simPtr, inputs);
            return inputs;
        }

        /// <summary>
        /// Rewinds an existing inputs object to the start of periodId and returns it. It is generic
        /// over the calendar type, unlike the simulation-pointer variants, which fix it to
        /// UnifiedCalendarVersion.
        /// </summary>
        internal ScheduleInputs<T> setInputsToPeriodStart<T>(CustomizedDataset dataset,
                                                             int periodId,
                                                             ScheduleInputs<T> inputs)
        {
            rewindScheduleInputs(dataset, periodId, inputs);
            return inputs;
        }

        /// <summary>
        /// Recomputes outputs in place for the given inputs. The forward pass fills fwdPassOutput,
        /// which the backward pass then reads along with the shared buffers, so swapping the two
        /// calls would make the backward pass work from stale data. The backward-pass target comes
        /// from the simulation.
        /// </summary>
        internal ScheduleCalculationOutputs updateOutputs<T>(Simulation.DiffSimulation simulation,
                                                             ScheduleInputs<T> inputs,
                                                             ScheduleCalculationOutputs outputs)
        {
            var backwardPassTarget = simulation.giz.backwardPassTarget;
            var buffers = outputs.buffers;
            var fwdPassOutput = outputs.forwardPass;
            var bwdPassOutput = outputs.backwardPass;
            forwardPass(inputs, buffers, fwdPassOutput, false);
            backwardPass(backwardPassTarget, inputs, buffers, Impulse.Default, ImpulseDataModule.empty, fwdPassOutput, bwdPassOutput);
            return outputs;
        }

        /// <summary>
        /// Same two passes as updateOutputs, but into a newly allocated outputs object.
        /// </summary>
        internal ScheduleCalculationOutputs createUpdatedOutputs<T>(CustomizedDataset dataset,
                                                                    Simulation.DiffSimulation simulation,
                                                                    ScheduleInputs<T> inputs)
        {
            var network = unifiedSchedule.network;
            // The outputs object is sized from the unified schedule's activity and relationship
            // counts, so it matches the network that the inputs describe.
            var outputs = createScheduleOutputs(network.numActivities, network.numRelationships);
            var backwardPassTarget = simulation.giz.backwardPassTarget;
            var buffers = outputs.buffers;
            var fwdPassOutput = outputs.forwardPass;
            var bwdPassOutput = outputs.backwardPass;
            forwardPass(inputs, buffers, fwdPassOutput, false);
            backwardPass(backwardPassTarget, inputs, buffers, Impulse.Default, ImpulseDataModule.empty, fwdPassOutput, bwdPassOutput);
            return outputs;
        }

        #endregion

        #region WbsOutputs

        /// <summary>
        /// Refills an existing WbsOutputs from the given inputs and calculation outputs by calling
        /// calculateWbsOutputs, then returns that same object. The outputs passed in should already
        /// hold both passes, for example from updateOutputs.
        /// </summary>
        internal WbsOutputs updateWbsOutputs<T>(Types.UnifiedWbs unifiedWbs,
                                                int nearCriticalMax,
                                                ScheduleInputs<T> inputs,
                                                ScheduleCalculationOutputs outputs,
                                                WbsOutputs wbsOutputs)
        {
            calculateWbsOutputs<T, int>(inputs, outputs, unifiedWbs, nearCriticalMax, wbsOutputs);
            return wbsOutputs;
        }

        /// <summary>
        /// Allocates a fresh WbsOutputs sized to unifiedWbs.nodes through createWbsOutputs, then
        /// fills it the same way updateWbsOutputs does.
        /// </summary>
        internal WbsOutputs createUpdatedWbsOutputs<T>(Types.UnifiedWbs unifiedWbs,
                                                       int nearCriticalMax,
                                                       ScheduleInputs<T> inputs,
                                                       ScheduleCalculationOutputs outputs)
        {
            var wbsOutputs = createWbsOutputs(unifiedWbs);
            calculateWbsOutputs<T, int>(inputs, outputs, unifiedWbs, nearCriticalMax, wbsOutputs);
            return wbsOutputs;
        }

        #endregion

        #endregion
    }

    [Serializable]
    public partial class CachedScheduleInputs : IDisposable
    {
        /// <summary>
        /// Pairs an inputs object with a callback typed to receive this holder, so the code running
        /// the callback can reach the held inputs.
        /// </summary>
        internal FSharpFunc<CachedScheduleInputs, Unit> onDispose;
        internal ScheduleInputs<Types.UnifiedCalendarVersion> inputs;
    }

    [Serializable]
    public partial class CachedScheduleInputsAndOutputs : IDisposable
    {
        /// <summary>
        /// Holds inputs, calculation outputs and WBS outputs together with a callback typed to
        /// receive this holder.
        /// </summary>
        internal WbsOutputs wbsOutputs;
        internal ScheduleCalculationOutputs outputs;
        internal FSharpFunc<CachedScheduleInputsAndOutputs, Unit> onDispose;
        internal ScheduleInputs<Types.UnifiedCalendarVersion> inputs;
    }

    [Serializable]
    public partial class CachedScheduleOutputs : IDisposable
    {
        /// <summary>
        /// Holds calculation outputs and a callback that receives this holder.
        /// </summary>
        internal ScheduleCalculationOutputs outputs;
        internal FSharpFunc<CachedScheduleOutputs, Unit> onDispose;
    }
}
