using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Drarotro.Scheduling
{
    /// <summary>
    /// One activity packed for the CPM engine. Dates are minutes from the dataset's base date,
    /// durations working minutes.
    /// predsOffset_activityType: ActivityType in the low 3 bits, the index of the first
    /// predecessor relationship above them (negative: none). succsOffset: index of the first
    /// successor relationship (negative: none). exists_activityConstraint: bit 31 marks an existing
    /// activity, bits 3-30 hold the constraint date and the low 3 bits the ActivityConstraintType.
    /// actualStartR/actualFinishR: int.MaxValue when there is none. The flag byte holds, from bit 0:
    /// has suspension, has external early start, is constrained, was started in the future, was
    /// finished in the future, stable on finish minutes, is dissolved, is exempt.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public struct ActivityInputs
    {
        public int id;
        public int calendarId;
        public int predsOffset_activityType;
        public int succsOffset;
        public int exists_activityConstraint;
        public int rd;
        public int actualStartR;
        public int actualFinishR;
        public byte hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt;

        public ActivityInputs(int id, int calendarId, int predsOffset_activityType, int succsOffset, int exists_activityConstraint, int rd, int actualStartR, int actualFinishR, byte hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt)
        {
            this.id = id;
            this.calendarId = calendarId;
            this.predsOffset_activityType = predsOffset_activityType;
            this.succsOffset = succsOffset;
            this.exists_activityConstraint = exists_activityConstraint;
            this.rd = rd;
            this.actualStartR = actualStartR;
            this.actualFinishR = actualFinishR;
            this.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt = hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt;
        }

        public ActivityType activityType => (ActivityType)(predsOffset_activityType & 7);

        public int predsOffset => predsOffset_activityType >> 3;

        public bool isCompleted => actualFinishR < int.MaxValue;

        public bool hasSuspension => (hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 1) != 0;

        public bool hasExternalEarlyStart => (hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 2) != 0;

        public int remainingDuration
        {
            get => rd;
            set => rd = value;
        }
    }

    /// <summary>
    /// One relationship as seen from one of its activities. The word holds, from the top: bit 31
    /// exists, bit 30 ignored, bit 29 has lag, bit 28 unused, bit 27 is the last of this activity's
    /// run, bits 25-26 the RelationshipType and bits 0-24 the relationship id that indexes lags,
    /// remaining lags and the per-relationship outputs. relatedId is the activity at the other end.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public struct RelationshipInputs
    {
        public int exists_ignored_hasLag_unused_isFinal_relType_id;
        public int relatedId;

        public RelationshipInputs(int exists_ignored_hasLag_unused_isFinal_relType_id, int relatedId)
        {
            this.exists_ignored_hasLag_unused_isFinal_relType_id = exists_ignored_hasLag_unused_isFinal_relType_id;
            this.relatedId = relatedId;
        }

        public int id => exists_ignored_hasLag_unused_isFinal_relType_id & 0x1FFFFFF;

        /// <summary>True unless the relationship exists and is not ignored.</summary>
        public bool isDissolved => (exists_ignored_hasLag_unused_isFinal_relType_id & unchecked((int)0xC0000000)) != int.MinValue;

        public bool hasLag => (exists_ignored_hasLag_unused_isFinal_relType_id & 0x20000000) != 0;

        public bool isFinal => (exists_ignored_hasLag_unused_isFinal_relType_id & 0x8000000) != 0;

        public RelationshipType relType => (RelationshipType)((exists_ignored_hasLag_unused_isFinal_relType_id >> 25) & 3);
    }

    /// <summary>
    /// The packed constraint code in the low 3 bits of ActivityInputs.exists_activityConstraint:
    /// 1 mandatory start, 2 mandatory finish (both hold even after the start, and cut the logic in
    /// the backward pass), 3 start on or after, 4 finish on or after, 5 as late as possible.
    /// </summary>
    public enum ActivityConstraintType
    {
        MandatoryStart = 1,
        MandatoryFinish = 2,
        StartOnOrAfter = 3,
        FinishOnOrAfter = 4,
        ALAP = 5,
    }

    /// <summary>
    /// The external early start of an activity, in minutes from the base date. IsExplicit marks a
    /// date set on the activity itself rather than derived from external relationships.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public readonly struct ExternalEarlyStartDate
    {
        public readonly int Date;
        public readonly bool IsExplicit;

        public ExternalEarlyStartDate(int date, bool isExplicit)
        {
            Date = date;
            IsExplicit = isExplicit;
        }
    }

    /// <summary>
    /// Records that the engine cleared an activity's stable-on-finish-minutes flag (bit 32) at the
    /// given data date, so a replay can clear it again.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public readonly struct StableOnFinishMinuteSwitchback
    {
        public readonly int instant;
        public readonly int activity;

        public StableOnFinishMinuteSwitchback(int instant, int activity)
        {
            this.instant = instant;
            this.activity = activity;
        }
    }

    /// <summary>
    /// Which forward pass the engine runs: P6's (tag 0) or the status-date-advance pass (tag 1)
    /// that the simulation uses while it moves the data date through a period.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class ForwardPassMode : IEquatable<ForwardPassMode>, IStructuralEquatable
    {
        internal readonly int _tag;

        internal ForwardPassMode(int tag)
        {
            _tag = tag;
        }

        internal static readonly ForwardPassMode _unique_P6 = new ForwardPassMode(0);

        internal static readonly ForwardPassMode _unique_SDA = new ForwardPassMode(1);

        public static ForwardPassMode P6 => _unique_P6;

        public static ForwardPassMode SDA => _unique_SDA;

        public int Tag => _tag;

        public bool IsP6 => _tag == 0;

        public bool IsSDA => _tag == 1;

        public bool Equals(ForwardPassMode obj) => obj != null && _tag == obj._tag;

        public override bool Equals(object obj) => Equals(obj as ForwardPassMode);

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as ForwardPassMode);

        public override int GetHashCode() => _tag;

        public int GetHashCode(IEqualityComparer comp) => _tag;
    }
}
