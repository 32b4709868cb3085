using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using UtilFs.Collections;

namespace Drarotro.Scheduling
{
    /// <summary>
    /// A late date with its stability. A stable instant is read as the start of the working time
    /// that follows it, an unstable one as the finish of the working time before it. Ordered by the
    /// instant, then unstable before stable; MaxValue (no late date) sorts last.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public readonly struct InstantWithStability : IComparable<InstantWithStability>, IComparable, IEquatable<InstantWithStability>
    {
        public readonly int Instant;
        public readonly bool IsStable;

        internal InstantWithStability(int instant, bool isStable)
        {
            Instant = instant;
            IsStable = isStable;
        }

        public static InstantWithStability MaxValue => new InstantWithStability(int.MaxValue, true);

        /// <summary>For an instant that is known not to be int.MaxValue.</summary>
        public static InstantWithStability CreateNoMaxValue(int instant, bool isStable) => new InstantWithStability(instant, isStable);

        public static InstantWithStability CreateNoMaxValueStable(int instant) => new InstantWithStability(instant, true);

        public bool IsMaxValue => Instant == int.MaxValue;

        public int CompareTo(InstantWithStability other)
        {
            if (Instant != other.Instant)
                return Instant < other.Instant ? -1 : 1;
            return IsStable == other.IsStable ? 0 : (IsStable ? 1 : -1);
        }

        public int CompareTo(object obj) => CompareTo((InstantWithStability)obj);

        public bool Equals(InstantWithStability other) => Instant == other.Instant && IsStable == other.IsStable;

        public override bool Equals(object obj) => obj is InstantWithStability other && Equals(other);

        public override int GetHashCode() => (Instant << 1) ^ (IsStable ? 1 : 0);

        public static bool operator <(InstantWithStability x, InstantWithStability y) => x.CompareTo(y) < 0;

        public static bool operator >(InstantWithStability x, InstantWithStability y) => x.CompareTo(y) > 0;

        public static bool operator <=(InstantWithStability x, InstantWithStability y) => x.CompareTo(y) <= 0;

        public static bool operator >=(InstantWithStability x, InstantWithStability y) => x.CompareTo(y) >= 0;
    }

    /// <summary>
    /// Weak criticality of an activity after a backward pass, one bit each: 1 its start drives a
    /// critical successor date, 2 its finish does, 4 and 8 the same through a driving date that is
    /// still active (not fixed by progress).
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public readonly struct WeakCriticality
    {
        public readonly byte data;

        public WeakCriticality(bool startDrivesSucc, bool finishDrivesSucc, bool startDrivesActive, bool finishDrivesActive)
        {
            data = (byte)((startDrivesSucc ? 1 : 0) | (finishDrivesSucc ? 2 : 0) | (startDrivesActive ? 4 : 0) | (finishDrivesActive ? 8 : 0));
        }

        /// <summary>The start or the finish drives a critical date.</summary>
        public bool isDriving => (data & 3) != 0;
    }

    /// <summary>
    /// Whether retained logic reaches an activity: bit 2 through its start side, bit 1 through its
    /// finish side. Successors read these as their predecessors' flags.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public readonly struct ActivityRetainedAncestorFlags
    {
        public readonly byte flags;

        public ActivityRetainedAncestorFlags(byte flags)
        {
            this.flags = flags;
        }

        public bool HasRetainedStartPred => (flags & 2) != 0;

        public bool HasRetainedFinishPred => (flags & 1) != 0;
    }

    /// <summary>Progress status the forward pass assigns from the actual dates.</summary>
    public enum ActivityStatus : byte
    {
        NotStarted = 0,
        Unstarted = 0,
        InProgress = 1,
        Started = 1,
        Ongoing = 1,
        Complete = 2,
        Completed = 2,
        Finished = 2,
    }

    /// <summary>
    /// Results of a forward pass, indexed by activity id or relationship id. Dates are minutes
    /// from the base date.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class ForwardPassOutput
    {
        public ForwardPassOutput(int inputDataDate, TypedIndexArray<ActivityStatus> actStatuses, TypedIndexArray<ActivityRetainedAncestorFlags> actRetainedAncestorFlags, TypedIndexArray<int> relDrivingDates, TypedIndexArray<bool> relDrivingDateIsActive, TypedIndexArray<int> actRemEarlyStarts, TypedIndexArray<int> actRemEarlyFinishes, TypedIndexArray<int> actLogicalEarlyStarts, TypedIndexArray<int> actLogicalEarlyFinishes, Dictionary<int, int> trueRemFinishesForActivitiesAffectedByP6Bug, int projectFinish, int postALAPProjectFinish)
        {
            this.inputDataDate = inputDataDate;
            this.actStatuses = actStatuses;
            this.actRetainedAncestorFlags = actRetainedAncestorFlags;
            this.relDrivingDates = relDrivingDates;
            this.relDrivingDateIsActive = relDrivingDateIsActive;
            this.actRemEarlyStarts = actRemEarlyStarts;
            this.actRemEarlyFinishes = actRemEarlyFinishes;
            this.actLogicalEarlyStarts = actLogicalEarlyStarts;
            this.actLogicalEarlyFinishes = actLogicalEarlyFinishes;
            this.trueRemFinishesForActivitiesAffectedByP6Bug = trueRemFinishesForActivitiesAffectedByP6Bug;
            this.projectFinish = projectFinish;
            this.postALAPProjectFinish = postALAPProjectFinish;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public int inputDataDate { get; set; }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public TypedIndexArray<ActivityStatus> actStatuses { get; }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public TypedIndexArray<ActivityRetainedAncestorFlags> actRetainedAncestorFlags { get; }

        /// <summary>The date each relationship gives its successor, lag applied.</summary>
        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public TypedIndexArray<int> relDrivingDates { get; }

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public TypedIndexArray<bool> relDrivingDateIsActive { get; }

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public TypedIndexArray<int> actRemEarlyStarts { get; }

        [CompilationMapping(SourceConstructFlags.Field, 6)]
        public TypedIndexArray<int> actRemEarlyFinishes { get; }

        [CompilationMapping(SourceConstructFlags.Field, 7)]
        public TypedIndexArray<int> actLogicalEarlyStarts { get; }

        [CompilationMapping(SourceConstructFlags.Field, 8)]
        public TypedIndexArray<int> actLogicalEarlyFinishes { get; }

        [CompilationMapping(SourceConstructFlags.Field, 9)]
        public Dictionary<int, int> trueRemFinishesForActivitiesAffectedByP6Bug { get; }

        [CompilationMapping(SourceConstructFlags.Field, 10)]
        public int projectFinish { get; set; }

        [CompilationMapping(SourceConstructFlags.Field, 11)]
        public int postALAPProjectFinish { get; set; }
    }

    /// <summary>
    /// Results of a backward pass, indexed by activity id or relationship id. Floats are working
    /// minutes; int.MaxValue and InstantWithStability.MaxValue mean unbounded.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class BackwardPassOutput
    {
        public BackwardPassOutput(int inputDataDate, TypedIndexArray<int> actStartTotalFloats, TypedIndexArray<int> actFinishTotalFloats, TypedIndexArray<InstantWithStability> actRemLateStarts, TypedIndexArray<InstantWithStability> actRemLateFinishes, TypedIndexArray<InstantWithStability> actLogicalLateStarts, TypedIndexArray<bool> actTotalFloatDrivenByProjectFinish, TypedIndexArray<int> actStartWeakCriticalityCutoff, TypedIndexArray<WeakCriticality> actWeakCriticality, TypedIndexArray<bool> relIsDriving, TypedIndexArray<int> relTotalFloat)
        {
            this.inputDataDate = inputDataDate;
            this.actStartTotalFloats = actStartTotalFloats;
            this.actFinishTotalFloats = actFinishTotalFloats;
            this.actRemLateStarts = actRemLateStarts;
            this.actRemLateFinishes = actRemLateFinishes;
            this.actLogicalLateStarts = actLogicalLateStarts;
            this.actTotalFloatDrivenByProjectFinish = actTotalFloatDrivenByProjectFinish;
            this.actStartWeakCriticalityCutoff = actStartWeakCriticalityCutoff;
            this.actWeakCriticality = actWeakCriticality;
            this.relIsDriving = relIsDriving;
            this.relTotalFloat = relTotalFloat;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public int inputDataDate { get; set; }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public TypedIndexArray<int> actStartTotalFloats { get; }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public TypedIndexArray<int> actFinishTotalFloats { get; }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public TypedIndexArray<InstantWithStability> actRemLateStarts { get; }

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public TypedIndexArray<InstantWithStability> actRemLateFinishes { get; }

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public TypedIndexArray<InstantWithStability> actLogicalLateStarts { get; }

        [CompilationMapping(SourceConstructFlags.Field, 6)]
        public TypedIndexArray<bool> actTotalFloatDrivenByProjectFinish { get; }

        [CompilationMapping(SourceConstructFlags.Field, 7)]
        public TypedIndexArray<int> actStartWeakCriticalityCutoff { get; }

        [CompilationMapping(SourceConstructFlags.Field, 8)]
        public TypedIndexArray<WeakCriticality> actWeakCriticality { get; }

        [CompilationMapping(SourceConstructFlags.Field, 9)]
        public TypedIndexArray<bool> relIsDriving { get; }

        [CompilationMapping(SourceConstructFlags.Field, 10)]
        public TypedIndexArray<int> relTotalFloat { get; }
    }

    /// <summary>
    /// Working storage of the passes: the backward remaining starts the SDA passes read, and the
    /// collections of the critical-set walk.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class ScheduleCalculationBuffers
    {
        public ScheduleCalculationBuffers(TypedIndexArray<int> actBackwardRemStarts, HashSet<int> logicSourceIds, Stack<int> criticalSetVisitationStack)
        {
            this.actBackwardRemStarts = actBackwardRemStarts;
            this.logicSourceIds = logicSourceIds;
            this.criticalSetVisitationStack = criticalSetVisitationStack;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public TypedIndexArray<int> actBackwardRemStarts { get; }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public HashSet<int> logicSourceIds { get; }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public Stack<int> criticalSetVisitationStack { get; }
    }

    /// <summary>The outputs of one calculation: forward pass, backward pass and their buffers.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class ScheduleCalculationOutputs
    {
        public ScheduleCalculationOutputs(ForwardPassOutput forwardPass, BackwardPassOutput backwardPass, ScheduleCalculationBuffers buffers)
        {
            this.forwardPass = forwardPass;
            this.backwardPass = backwardPass;
            this.buffers = buffers;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public ForwardPassOutput forwardPass { get; }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public BackwardPassOutput backwardPass { get; }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public ScheduleCalculationBuffers buffers { get; }
    }
}
