/*
 * Holds the computed results for one reporting period of a diff: its number and dates, push-pull
 * summaries and impact day counts for progress, revision and net, three target finish dates,
 * progress table rows, driving paths, chart data and a view model. All values come in through the
 * constructor and are exposed by read-only properties over internal fields, and none of the shown
 * members change them afterwards. Equality and hashing are structural: every field is compared in
 * Equals and mixed into GetHashCode, with arrays and nested values going through the F# generic
 * comparer passed in. A few derived flags classify the period by which impact day counts are
 * non-zero.
 */
using System;
using System.Collections;
using Da.Shared;
using Microsoft.FSharp.Core;

namespace Da.Report
{
    [AutoOpen]
    public static partial class Core
    {
        [Serializable]
        public sealed partial class PeriodData : IEquatable<PeriodData>, IStructuralEquatable
        {
            /// <summary>
            /// The fields are internal and are assigned only by the constructor among the shown
            /// members. The properties below hand them out unchanged, so arrays are returned by
            /// reference and a caller that edits their elements also changes this instance's
            /// equality and hash.
            /// </summary>
            internal int _diffId;
            internal int _periodNumber;
            internal DateTime _periodStart;
            internal DateTime _periodFinish;
            internal TextFragment[] _rangeFragments;
            internal FSharpValueOption<string> _targetActivityId;
            internal FSharpValueOption<string> _nearCriticalThreshold;
            internal PushPullSummary _progressPushPullSummary;
            internal PushPullSummary _revisionPushPullSummary;
            internal PushPullSummary _netPushPullSummary;
            internal double _pushPullSummaryScalar;
            internal double _progressImpactDays;
            internal double _revisionImpactDays;
            internal double _netImpactDays;
            internal DateTime _targetFinishAtStart;
            internal DateTime _targetFinishAtHalfStep;
            internal DateTime _targetFinishAtFinish;
            internal int _numScheduleRevisions;
            internal ProgressTableEntry[] _progressTableEntries;
            internal int[] _progressTableActivities;
            internal FullProgressTableEntry[] _fullProgressTableEntries;
            internal bool _includesActualAdjustments;
            internal bool _includesRemDurationIncreases;
            internal bool _includesImpactsFromModeChanges;
            internal PeriodSummaryDrivingPaths _summaryDrivingPaths;
            internal DrivingPathInfo[] _drivingPaths;
            internal ImpactChartData _impactChartData;
            /// <summary>
            /// Compared and hashed through the F# generic helpers in the same way as the arrays, so
            /// the view model's own equality decides whether two periods match on this field.
            /// </summary>
            internal ReportDataVM _vm;

            /// <summary>
            /// Each property returns its backing field directly, with no copy and no computation.
            /// </summary>
            public int diffId => _diffId;
            public int periodNumber => _periodNumber;
            public DateTime periodStart => _periodStart;
            public DateTime periodFinish => _periodFinish;
            public TextFragment[] rangeFragments => _rangeFragments;
            public FSharpValueOption<string> targetActivityId => _targetActivityId;
            public FSharpValueOption<string> nearCriticalThreshold => _nearCriticalThreshold;
            public PushPullSummary progressPushPullSummary => _progressPushPullSummary;
            public PushPullSummary revisionPushPullSummary => _revisionPushPullSummary;
            public PushPullSummary netPushPullSummary => _netPushPullSummary;
            public double pushPullSummaryScalar => _pushPullSummaryScalar;
            public double progressImpactDays => _progressImpactDays;
            public double revisionImpactDays => _revisionImpactDays;
            public double netImpactDays => _netImpactDays;
            public DateTime targetFinishAtStart => _targetFinishAtStart;
            public DateTime targetFinishAtHalfStep => _targetFinishAtHalfStep;
            public DateTime targetFinishAtFinish => _targetFinishAtFinish;
            public int numScheduleRevisions => _numScheduleRevisions;
            public ProgressTableEntry[] progressTableEntries => _progressTableEntries;
            public int[] progressTableActivities => _progressTableActivities;
            public FullProgressTableEntry[] fullProgressTableEntries => _fullProgressTableEntries;
            public bool includesActualAdjustments => _includesActualAdjustments;
            public bool includesRemDurationIncreases => _includesRemDurationIncreases;
            public bool includesImpactsFromModeChanges => _includesImpactsFromModeChanges;
            public PeriodSummaryDrivingPaths summaryDrivingPaths => _summaryDrivingPaths;
            public DrivingPathInfo[] drivingPaths => _drivingPaths;
            public ImpactChartData impactChartData => _impactChartData;
            public ReportDataVM vm => _vm;

            /// <summary>
            /// Stores every argument exactly as given, with no null checks, validation or copying.
            /// Array arguments stay shared with the caller, so later edits to those arrays show
            /// through the properties and change the results of Equals and GetHashCode.
            /// </summary>
            public PeriodData(int diffId, int periodNumber, DateTime periodStart, DateTime periodFinish, TextFragment[] rangeFragments, FSharpValueOption<string> targetActivityId, FSharpValueOption<string> nearCriticalThreshold, PushPullSummary progressPushPullSummary, PushPullSummary revisionPushPullSummary, PushPullSummary netPushPullSummary, double pushPullSummaryScalar, double progressImpactDays, double revisionImpactDays, double netImpactDays, DateTime targetFinishAtStart, DateTime targetFinishAtHalfStep, DateTime targetFinishAtFinish, int numScheduleRevisions, ProgressTableEntry[] progressTableEntries, int[] progressTableActivities, FullProgressTableEntry[] fullProgressTableEntries, bool includesActualAdjustments, bool includesRemDurationIncreases, bool includesImpactsFromModeChanges, PeriodSummaryDrivingPaths summaryDrivingPaths, DrivingPathInfo[] drivingPaths, ImpactChartData impactChartData, ReportDataVM vm)
            {
                _diffId = diffId;
                _periodNumber = periodNumber;
                _periodStart = periodStart;
                _periodFinish = periodFinish;
                _rangeFragments = rangeFragments;
                _targetActivityId = targetActivityId;
                _nearCriticalThreshold = nearCriticalThreshold;
                _progressPushPullSummary = progressPushPullSummary;
                _revisionPushPullSummary = revisionPushPullSummary;
                _netPushPullSummary = netPushPullSummary;
                _pushPullSummaryScalar = pushPullSummaryScalar;
                _progressImpactDays = progressImpactDays;
                _revisionImpactDays = revisionImpactDays;
                _netImpactDays = netImpactDays;
                _targetFinishAtStart = targetFinishAtStart;
                _targetFinishAtHalfStep = targetFinishAtHalfStep;
                _targetFinishAtFinish = targetFinishAtFinish;
                _numScheduleRevisions = numScheduleRevisions;
                _progressTableEntries = progressTableEntries;
                _progressTableActivities = progressTableActivities;
                _fullProgressTableEntries = fullProgressTableEntries;
                _includesActualAdjustments = includesActualAdjustments;
                _includesRemDurationIncreases = includesRemDurationIncreases;
                _includesImpactsFromModeChanges = includesImpactsFromModeChanges;
                _summaryDrivingPaths = summaryDrivingPaths;
                _drivingPaths = drivingPaths;
                _impactChartData = impactChartData;
                _vm = vm;
            }

            /// <summary>
            /// Mixes one field hash into the running value: acc is shifted left by 6 and right by 2
            /// (arithmetic, keeping the sign), both results are added to the new hash, and a fixed
            /// constant is added. Overflow wraps in C#'s default unchecked context. Example: acc 1
            /// and hash 0 give 64 + 0 + 0 - 1640531527 = -1640531463. Because acc is re-shifted at
            /// each step, the order of the Combine calls changes the final result.
            /// </summary>
            private static int Combine(int acc, int hash)
            {
                return -1640531527 + (hash + ((acc << 6) + (acc >> 2)));
            }

            /// <summary>
            /// Defers to F# generic hashing with the given comparer. For arrays this hashes their
            /// elements rather than their reference, so two arrays with equal contents produce the
            /// same hash.
            /// </summary>
            private static int Hash<T>(IEqualityComparer comp, T value)
            {
                return LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<T>(comp, value);
            }

            /// <summary>
            /// Defers to F# generic equality with the given comparer. It compares arrays element by
            /// element and treats two nulls as equal, so separately built arrays with the same
            /// contents match.
            /// </summary>
            private static bool Same<T>(IEqualityComparer comp, T left, T right)
            {
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<T>(comp, left, right);
            }

            /// <summary>
            /// Starts from zero and combines the field hashes from the last declared field back to
            /// the first. Ints go in as their own value, bools as 1 or 0, and other fields go
            /// through Hash or their own GetHashCode(comp). Any field added to or dropped from
            /// Equals must be changed here too, so that equal instances keep equal hashes.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int hash = 0;
                hash = Combine(hash, Hash(comp, _vm));
                hash = Combine(hash, _impactChartData.GetHashCode(comp));
                hash = Combine(hash, Hash(comp, _drivingPaths));
                hash = Combine(hash, _summaryDrivingPaths.GetHashCode(comp));
                hash = Combine(hash, _includesImpactsFromModeChanges ? 1 : 0);
                hash = Combine(hash, _includesRemDurationIncreases ? 1 : 0);
                hash = Combine(hash, _includesActualAdjustments ? 1 : 0);
                hash = Combine(hash, Hash(comp, _fullProgressTableEntries));
                hash = Combine(hash, Hash(comp, _progressTableActivities));
                hash = Combine(hash, Hash(comp, _progressTableEntries));
                hash = Combine(hash, _numScheduleRevisions);
                hash = Combine(hash, Hash(comp, _targetFinishAtFinish));
                hash = Combine(hash, Hash(comp, _targetFinishAtHalfStep));
                hash = Combine(hash, Hash(comp, _targetFinishAtStart));
                hash = Combine(hash, Hash(comp, _netImpactDays));
                hash = Combine(hash, Hash(comp, _revisionImpactDays));
                hash = Combine(hash, Hash(comp, _progressImpactDays));
                hash = Combine(hash, Hash(comp, _pushPullSummaryScalar));
                hash = Combine(hash, _netPushPullSummary.GetHashCode(comp));
                hash = Combine(hash, _revisionPushPullSummary.GetHashCode(comp));
                hash = Combine(hash, _progressPushPullSummary.GetHashCode(comp));
                hash = Combine(hash, _nearCriticalThreshold.GetHashCode(comp));
                hash = Combine(hash, _targetActivityId.GetHashCode(comp));
                hash = Combine(hash, Hash(comp, _rangeFragments));
                hash = Combine(hash, Hash(comp, _periodFinish));
                hash = Combine(hash, Hash(comp, _periodStart));
                hash = Combine(hash, _periodNumber);
                hash = Combine(hash, _diffId);
                return hash;
            }

            /// <summary>
            /// Passes F#'s generic equality comparer, so the parameterless hash follows the same
            /// structural rules as GetHashCode(IEqualityComparer).
            /// </summary>
            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// A null argument yields false. Otherwise the fields are compared in declaration order
            /// and the chain stops at the first mismatch. DateTime.Equals compares ticks only, so
            /// two dates that differ only in Kind count as equal. Ints, doubles and bools use ==,
            /// arrays and the view model go through Same, and nested values use their own Equals
            /// with the same comparer.
            /// </summary>
            public bool Equals(PeriodData obj, IEqualityComparer comp)
            {
                if (obj == null)
                {
                    return false;
                }
                return _diffId == obj._diffId
                    && _periodNumber == obj._periodNumber
                    && DateTime.Equals(_periodStart, obj._periodStart)
                    && DateTime.Equals(_periodFinish, obj._periodFinish)
                    && Same(comp, _rangeFragments, obj._rangeFragments)
                    && _targetActivityId.Equals((object)obj._targetActivityId, comp)
                    && _nearCriticalThreshold.Equals((object)obj._nearCriticalThreshold, comp)
                    && _progressPushPullSummary.Equals((object)obj._progressPushPullSummary, comp)
                    && _revisionPushPullSummary.Equals((object)obj._revisionPushPullSummary, comp)
                    && _netPushPullSummary.Equals((object)obj._netPushPullSummary, comp)
                    && _pushPullSummaryScalar == obj._pushPullSummaryScalar
                    && _progressImpactDays == obj._progressImpactDays
                    && _revisionImpactDays == obj._revisionImpactDays
                    && _netImpactDays == obj._netImpactDays
                    && DateTime.Equals(_targetFinishAtStart, obj._targetFinishAtStart)
                    && DateTime.Equals(_targetFinishAtHalfStep, obj._targetFinishAtHalfStep)
                    && DateTime.Equals(_targetFinishAtFinish, obj._targetFinishAtFinish)
                    && _numScheduleRevisions == obj._numScheduleRevisions
                    && Same(comp, _progressTableEntries, obj._progressTableEntries)
                    && Same(comp, _progressTableActivities, obj._progressTableActivities)
                    && Same(comp, _fullProgressTableEntries, obj._fullProgressTableEntries)
                    && _includesActualAdjustments == obj._includesActualAdjustments
                    && _includesRemDurationIncreases == obj._includesRemDurationIncreases
                    && _includesImpactsFromModeChanges == obj._includesImpactsFromModeChanges
                    && _summaryDrivingPaths.Equals(obj._summaryDrivingPaths, comp)
                    && Same(comp, _drivingPaths, obj._drivingPaths)
                    && _impactChartData.Equals((object)obj._impactChartData, comp)
                    && Same(comp, _vm, obj._vm);
            }

            /// <summary>
            /// The as cast yields null both for a null argument and for any object that is not a
            /// PeriodData. Both cases therefore return false instead of throwing.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                PeriodData other = obj as PeriodData;
                if (other != null)
                {
                    return Equals(other, comp);
                }
                return false;
            }

            /// <summary>
            /// These four flags split the period on whether its progress and revision impact days
            /// are zero. Since != is the exact negation of == for doubles, even for NaN, exactly
            /// one of the four holds for any instance. Example: progress 2.5 with revision 0 makes
            /// only HasOnlyProgressImpact true, and a value of -0.0 counts as zero.
            /// </summary>
            public bool HasOnlyProgressImpact => _progressImpactDays != 0d && _revisionImpactDays == 0d;

            public bool HasOnlyRevisionImpact => _progressImpactDays == 0d && _revisionImpactDays != 0d;

            public bool HasBothProgressAndRevisionImpact => _progressImpactDays != 0d && _revisionImpactDays != 0d;

            public bool HasNeitherProgressNorRevisionImpact => _progressImpactDays == 0d && _revisionImpactDays == 0d;

            /// <summary>
            /// This is false only when both _includesActualAdjustments and
            /// _includesRemDurationIncreases are false; _includesImpactsFromModeChanges plays no
            /// part in it.
            /// </summary>
            public bool IncludesActualAdjustmentsOrRemDurationIncreases => _includesActualAdjustments || _includesRemDurationIncreases;

            public override string ToString()
            {
                return "";
            }
        }
    }
}
