/*
 * Holds the report's data records: progress statistics, validation findings, progress table rows,
 * chart inputs, the export dialog's settings, and the export error and date-alignment error types.
 * Most records only store their constructor arguments and expose them through getters. The
 * constructors make no checks, so parallel arrays, counts and signs are only as consistent as the
 * code that builds them. Several types supply F#-style structural equality and ordering, comparing
 * fields in a fixed order and offering comparer-taking overloads. ExportVM routes its
 * PropertyChanged subscriptions to an FSharpEvent, which both of its parts trigger. ReportData's
 * helpers return new instances instead of changing the current one.
 */
using System;
using System.Collections;
using System.ComponentModel;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Da.Shared;

namespace Da
{
    public static partial class TimelineAggregation
    {
        /// <summary>
        /// An activity's progress over a period's first half step: its at complete duration (working
        /// minutes elapsed since its actual start plus those remaining) at the period start and at the
        /// half step, the difference, and whether it moved the target finish.
        /// </summary>
        [Serializable]
        public sealed class ActivityProgressStats
        {
            /// <summary>
            /// Stores the four values as given. Nothing checks that the durations are non-negative
            /// or that isImpactful agrees with delta. For example, 2400 at the start and 2880 at
            /// the half step give a delta of 480, a loss of 480 working minutes.
            /// </summary>
            public ActivityProgressStats(int actId, int startAtCompleteDuration, int halfStepAtCompleteDuration, bool isImpactful)
            {
                this.actId = actId;
                this.startAtCompleteDuration = startAtCompleteDuration;
                this.halfStepAtCompleteDuration = halfStepAtCompleteDuration;
                this.isImpactful = isImpactful;
            }

            public int actId { get; }
            public int startAtCompleteDuration { get; }
            public int halfStepAtCompleteDuration { get; }
            public bool isImpactful { get; }

            /// <summary>Working minutes the activity lost (a delay) or gained (below zero).</summary>
            public int delta => halfStepAtCompleteDuration - startAtCompleteDuration;

            /// <summary>
            /// Orders by actId, then the start duration, then the half-step duration, then
            /// isImpactful, where false sorts before true. The comparer argument is not consulted.
            /// Example: (5, 100, 200, false) against (5, 100, 150, true) ties on the first two
            /// fields and returns a positive value on the half step, 200 &gt; 150. A
            /// non-ActivityProgressStats argument makes the cast throw.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                var that = (ActivityProgressStats)obj;
                var c = actId.CompareTo(that.actId);
                if (c != 0) return c;
                c = startAtCompleteDuration.CompareTo(that.startAtCompleteDuration);
                if (c != 0) return c;
                c = halfStepAtCompleteDuration.CompareTo(that.halfStepAtCompleteDuration);
                return c != 0 ? c : isImpactful.CompareTo(that.isImpactful);
            }

            /// <summary>
            /// Null is never equal. Otherwise all four stored fields must match, the same fields
            /// CompareTo uses, so equal instances compare as 0.
            /// </summary>
            public bool Equals(ActivityProgressStats obj) =>
                obj != null && actId == obj.actId && startAtCompleteDuration == obj.startAtCompleteDuration
                && halfStepAtCompleteDuration == obj.halfStepAtCompleteDuration && isImpactful == obj.isImpactful;

            /// <summary>
            /// The comparer is ignored, and the result is the same as the typed Equals.
            /// </summary>
            public bool Equals(ActivityProgressStats obj, IEqualityComparer comp) => Equals(obj);

            /// <summary>
            /// An argument of any other type, or null, becomes null through `as` and so compares
            /// unequal.
            /// </summary>
            public override bool Equals(object obj) => Equals(obj as ActivityProgressStats);

            /// <summary>
            /// Gives the same hash as the override below, whatever comparer is passed.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp) => GetHashCode();

            /// <summary>
            /// Combines the same four fields that Equals checks, so equal instances hash alike.
            /// System.HashCode is seeded per process, so these values are not stable across runs.
            /// </summary>
            public override int GetHashCode() => HashCode.Combine(actId, startAtCompleteDuration, halfStepAtCompleteDuration, isImpactful);
        }
    }
}

namespace Da.Report
{
    public static partial class Core
    {
        /// <summary>What the checks of a period found: its impacts that don't add up, its snapshots' dates that
        /// differ from their .xer files', its actual dates off the hour, and how many of these there are.</summary>
        [Serializable]
        public sealed class PeriodValidationErrors
        {
            /// <summary>
            /// These fields are internal and can be reassigned by code in the same assembly after
            /// construction, while the properties below only read them. A ValueSome holds a finding
            /// of that check, and ValueNone means there is none.
            /// </summary>
            internal FSharpValueOption<ImpactValidationError> _progressImpactError;
            internal FSharpValueOption<ImpactValidationError> _revisionImpactError;
            internal FSharpValueOption<ImpactValidationError> _netImpactError;
            internal FSharpValueOption<XerDateValidationError> _periodStartXerDates;
            internal FSharpValueOption<XerDateValidationError> _periodFinishXerDates;
            internal FSharpValueOption<DateAligmentValidationError> _dateAlignment;
            internal int _numErrors;

            /// <summary>
            /// Stores everything as given. numErrors is taken from the caller and is not recounted
            /// from the ValueSome fields.
            /// </summary>
            public PeriodValidationErrors(FSharpValueOption<ImpactValidationError> progressImpactError, FSharpValueOption<ImpactValidationError> revisionImpactError,
                FSharpValueOption<ImpactValidationError> netImpactError, FSharpValueOption<XerDateValidationError> periodStartXerDates,
                FSharpValueOption<XerDateValidationError> periodFinishXerDates, FSharpValueOption<DateAligmentValidationError> dateAlignment, int numErrors)
            {
                _progressImpactError = progressImpactError;
                _revisionImpactError = revisionImpactError;
                _netImpactError = netImpactError;
                _periodStartXerDates = periodStartXerDates;
                _periodFinishXerDates = periodFinishXerDates;
                _dateAlignment = dateAlignment;
                _numErrors = numErrors;
            }

            public FSharpValueOption<ImpactValidationError> progressImpactError => _progressImpactError;
            public FSharpValueOption<ImpactValidationError> revisionImpactError => _revisionImpactError;
            public FSharpValueOption<ImpactValidationError> netImpactError => _netImpactError;
            public FSharpValueOption<XerDateValidationError> periodStartXerDates => _periodStartXerDates;
            public FSharpValueOption<XerDateValidationError> periodFinishXerDates => _periodFinishXerDates;
            public FSharpValueOption<DateAligmentValidationError> dateAlignment => _dateAlignment;
            public int numErrors => _numErrors;
        }

        /// <summary>Impact of a period that its causes don't account for, with the message that explains it.</summary>
        [Serializable]
        public sealed class ImpactValidationError
        {
            /// <summary>
            /// Stores the minutes and message as given; their sign and text are not checked.
            /// </summary>
            public ImpactValidationError(int unaccountedMinutes, string message)
            {
                this.unaccountedMinutes = unaccountedMinutes;
                this.message = message;
            }

            public int unaccountedMinutes { get; }
            public string message { get; }
        }

        /// <summary>A row of a period's progress table: an activity that gained or lost at complete duration by its half step.</summary>
        [Serializable]
        public sealed class ProgressTableEntry
        {
            /// <summary>
            /// The row keeps its own isImpactful next to the one inside stats, and the constructor
            /// does not reconcile the two. No equality members are defined, so rows compare by
            /// reference.
            /// </summary>
            internal bool _isImpactful;
            internal int _actId;
            internal string _code;
            internal string _name;
            internal double _workDays;
            internal TimelineAggregation.ActivityProgressStats _stats;
            internal ActivityTimelineData _timeline;
            internal FSharpValueOption<string> _note;
            internal ReportDataVM _vm;

            /// <summary>
            /// Stores every argument as given, including the shared view model reference in vm.
            /// </summary>
            public ProgressTableEntry(bool isImpactful, int actId, string code, string name, double workDays, TimelineAggregation.ActivityProgressStats stats,
                ActivityTimelineData timeline, FSharpValueOption<string> note, ReportDataVM vm)
            {
                _isImpactful = isImpactful;
                _actId = actId;
                _code = code;
                _name = name;
                _workDays = workDays;
                _stats = stats;
                _timeline = timeline;
                _note = note;
                _vm = vm;
            }

            public bool isImpactful => _isImpactful;
            public int actId => _actId;
            public string code => _code;
            public string name => _name;
            public double workDays => _workDays;
            public TimelineAggregation.ActivityProgressStats stats => _stats;
            public ActivityTimelineData timeline => _timeline;
            public FSharpValueOption<string> note => _note;
            public ReportDataVM vm => _vm;
        }

        /// <summary>A period's impact chart: a bar per activity of its progress table, in working days.</summary>
        [Serializable]
        public sealed class ImpactChartData
        {
            /// <summary>
            /// Both arrays are kept by reference, not copied, so later changes to the caller's
            /// arrays show through. Nothing checks that labels and workDays have the same length.
            /// </summary>
            public ImpactChartData(string[] labels, double[] workDays)
            {
                this.labels = labels;
                this.workDays = workDays;
            }

            public string[] labels { get; }
            public double[] workDays { get; }

            /// <summary>
            /// Uses F# generic equality, which compares the arrays element by element with the
            /// given comparer, so two instances built from separate but equal arrays are equal.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp) =>
                obj is ImpactChartData that && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, labels, that.labels)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, workDays, that.workDays);

            /// <summary>
            /// Mixes the two array hashes as hash(labels) * 31 + hash(workDays), which wraps
            /// silently on overflow in C#'s default unchecked context. For example, array hashes 3
            /// and 4 give 97.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp) =>
                LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, labels) * 31 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, workDays);
        }

        /// <summary>A bar's two parts: progress (primary) and revisions (secondary), in whole working days.</summary>
        [Serializable]
        public readonly struct ChartDelta
        {
            /// <summary>
            /// A readonly struct, so default(ChartDelta) is a valid value with both parts 0.
            /// </summary>
            public ChartDelta(int primary, int secondary)
            {
                this.primary = primary;
                this.secondary = secondary;
            }

            public int primary { get; }
            public int secondary { get; }
        }

        /// <summary>A period on the project finish chart: its data dates, the target finish at each, and
        /// the days progress and revisions pushed (positive) and pulled (negative) it.</summary>
        [Serializable]
        public sealed class ProjectFinishIntervalValue
        {
            /// <summary>
            /// Stores the values as given. Nothing checks that start precedes finish or that the
            /// positive and negative deltas have the signs their names suggest.
            /// </summary>
            public ProjectFinishIntervalValue(int periodNumber, DateTime start, DateTime finish, DateTime targetFinishAtStart, DateTime targetFinishAtFinish,
                ChartDelta curPositiveDelta, ChartDelta curNegativeDelta)
            {
                this.periodNumber = periodNumber;
                this.start = start;
                this.finish = finish;
                this.targetFinishAtStart = targetFinishAtStart;
                this.targetFinishAtFinish = targetFinishAtFinish;
                this.curPositiveDelta = curPositiveDelta;
                this.curNegativeDelta = curNegativeDelta;
            }

            public int periodNumber { get; }
            public DateTime start { get; }
            public DateTime finish { get; }
            public DateTime targetFinishAtStart { get; }
            public DateTime targetFinishAtFinish { get; }
            public ChartDelta curPositiveDelta { get; }
            public ChartDelta curNegativeDelta { get; }
        }

        /// <summary>
        /// Wraps the array of period values that the project finish chart draws, kept by reference
        /// without copying.
        /// </summary>
        [Serializable]
        public sealed class ProjectFinishSeries
        {
            public ProjectFinishSeries(ProjectFinishIntervalValue[] intervalValues) => this.intervalValues = intervalValues;

            public ProjectFinishIntervalValue[] intervalValues { get; }
        }

        /// <summary>The target finish over the dataset: the target, each snapshot's data date and target finish, the periods.</summary>
        [Serializable]
        public sealed class ProjectFinishChartData
        {
            /// <summary>
            /// Stores everything as given. dataDates and targetFinishes are not checked to have one
            /// entry per snapshot each.
            /// </summary>
            public ProjectFinishChartData(string targetActivityId, bool isProjectFinish, DateTime[] dataDates, DateTime[] targetFinishes, ProjectFinishSeries finishData)
            {
                this.targetActivityId = targetActivityId;
                this.isProjectFinish = isProjectFinish;
                this.dataDates = dataDates;
                this.targetFinishes = targetFinishes;
                this.finishData = finishData;
            }

            public string targetActivityId { get; }
            public bool isProjectFinish { get; }
            public DateTime[] dataDates { get; }
            public DateTime[] targetFinishes { get; }
            public ProjectFinishSeries finishData { get; }
        }

        /// <summary>Each period's change of the working time left before the target, in working minutes:
        /// what progress added and took away, and what the revisions added and took away.</summary>
        [Serializable]
        public sealed class CumAccelerationChartData
        {
            /// <summary>
            /// The four arrays are stored as given, with no check that their lengths match one
            /// another or the period count.
            /// </summary>
            public CumAccelerationChartData(long[] progressIncreases, long[] progressDecreases, long[] revisionIncreases, long[] revisionDecreases)
            {
                this.progressIncreases = progressIncreases;
                this.progressDecreases = progressDecreases;
                this.revisionIncreases = revisionIncreases;
                this.revisionDecreases = revisionDecreases;
            }

            public long[] progressIncreases { get; }
            public long[] progressDecreases { get; }
            public long[] revisionIncreases { get; }
            public long[] revisionDecreases { get; }
        }

        /// <summary>Each snapshot's remaining working minutes on the incomplete activities leading to the target.</summary>
        [Serializable]
        public sealed class ProjectRemDurChartData
        {
            /// <summary>
            /// Stores both arrays by reference. Their lengths are not compared.
            /// </summary>
            public ProjectRemDurChartData(DateTime[] dataDates, long[] remainingDurations)
            {
                this.dataDates = dataDates;
                this.remainingDurations = remainingDurations;
            }

            public DateTime[] dataDates { get; }
            public long[] remainingDurations { get; }
        }

        /// <summary>An activity of a path fragment: its code and name.</summary>
        [Serializable]
        public sealed class PathFragment<TCode, TName>
        {
            /// <summary>
            /// The code and name types are left open, so the same fragment shape can carry any pair
            /// of types a path uses.
            /// </summary>
            public PathFragment(TCode code, TName name)
            {
                this.code = code;
                this.name = name;
            }

            public TCode code { get; }
            public TName name { get; }
        }

        /// <summary>An activity whose finish in a snapshot differs from its .xer file's.</summary>
        [Serializable]
        public sealed class MismatchingActivity
        {
            /// <summary>
            /// Stores the snapshot's date and the .xer file's date side by side, unchanged.
            /// </summary>
            public MismatchingActivity(DateTime actualDate, string id, string name, DateTime xerDate)
            {
                this.actualDate = actualDate;
                this.id = id;
                this.name = name;
                this.xerDate = xerDate;
            }

            public DateTime actualDate { get; }
            public string id { get; }
            public string name { get; }
            public DateTime xerDate { get; }
        }

        /// <summary>The font the export measures its cells' texts in, to size their columns.</summary>
        public sealed class TextMeasurer
        {
            /// <summary>
            /// Keeps the Font reference given. This class has no Dispose, so disposing the font is
            /// left to whoever created it.
            /// </summary>
            public TextMeasurer(System.Drawing.Font font) => this.font = font;

            public System.Drawing.Font font { get; }
        }

        /// <summary>The export dialog: the chosen mode, paths, prefix and options, and the run's progress.</summary>
        [Serializable]
        public sealed partial class ExportVM : INotifyPropertyChanged
        {
            /// <summary>
            /// This event is the single source of PropertyChanged. The interface event below adds
            /// and removes handlers on its Publish side, and Trigger calls them with the view model
            /// as sender. It is internal so that the run-tracking part of this class can raise it
            /// as well.
            /// </summary>
            internal FSharpEvent<PropertyChangedEventHandler, PropertyChangedEventArgs> ev = new FSharpEvent<PropertyChangedEventHandler, PropertyChangedEventArgs>();
            int percentComplete;

            /// <summary>
            /// The defaults are consolidated mode with empty paths and every option off. These
            /// auto-properties raise no PropertyChanged when set.
            /// </summary>
            public bool IsInConsolidatedMode { get; set; } = true;
            public string ConsolidatedPath { get; set; } = "";
            public string SeparatedDirectory { get; set; } = "";
            public bool UseExportPrefix { get; set; }
            public string ExportPrefix { get; set; } = "";
            public bool EnableMacros { get; set; }
            public bool AutoOpen { get; set; }
            public bool IncludeProjectOverviewRevisions { get; set; }
            public bool IncludeProjectOverviewLPs { get; set; }
            public bool IncludeIntermediateLPs { get; set; }

            /// <summary>
            /// Raises PropertyChanged on every set, even when the value is unchanged, and does not
            /// check a range. Setting 0 twice raises the event twice.
            /// </summary>
            public int PercentComplete
            {
                get => percentComplete;
                set
                {
                    percentComplete = value;
                    ev.Trigger(this, new PropertyChangedEventArgs("PercentComplete"));
                }
            }

            /// <summary>
            /// An explicit interface implementation, so the event is reachable only through an
            /// INotifyPropertyChanged reference, as data binding uses it.
            /// </summary>
            event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
            {
                add { ((IDelegateEvent<PropertyChangedEventHandler>)ev.Publish).AddHandler(value); }
                remove { ((IDelegateEvent<PropertyChangedEventHandler>)ev.Publish).RemoveHandler(value); }
            }
        }

        public sealed partial class ExportError
        {
            /// <summary>
            /// Tag numbers of the error cases. The run's message mapping handles 0, 1, 2, 4 and 5,
            /// and sends 3 and 6 to the generic save message.
            /// </summary>
            public static class Tags
            {
                public const int CouldNotCreateDirectory = 0;
                public const int DirectoryOverwriteScanFailed = 1;
                public const int SaveAsFailedLockedByOtherProcess = 2;
                public const int SaveAsFailedUnknown = 3;
                public const int SaveAsFailedDueToExtensionNotXLSM = 4;
                public const int SaveAsFailedDueToExtensionNotXLSX = 5;
                public const int Unknown = 6;
            }

            /// <summary>
            /// Equality and hashing depend only on _tag, so two errors with the same tag are equal
            /// whatever else they hold.
            /// </summary>
            public bool Equals(ExportError obj) => obj != null && _tag == obj._tag;
            public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as ExportError);
            public override bool Equals(object obj) => Equals(obj as ExportError);
            public int GetHashCode(IEqualityComparer comp) => _tag;
            public override int GetHashCode() => _tag;
            /// <summary>
            /// A null argument sorts below every error (the result is 1), and otherwise errors
            /// order by tag number. For example, CouldNotCreateDirectory (0) sorts before Unknown
            /// (6).
            /// </summary>
            public int CompareTo(ExportError obj) => obj == null ? 1 : _tag.CompareTo(obj._tag);
            /// <summary>
            /// An argument that is not an ExportError makes the cast throw. The comparer overload
            /// below ignores its comparer.
            /// </summary>
            public int CompareTo(object obj) => CompareTo((ExportError)obj);
            public int CompareTo(object obj, IComparer comp) => CompareTo((ExportError)obj);
        }

        public sealed partial class DateAligmentValidationError
        {
            /// <summary>
            /// Stores the .xer completion date and the UTC completion date as given.
            /// </summary>
            public DateAligmentValidationError(DateTime completedXer, DateTime completedUtc)
            {
                _completedXer = completedXer;
                _completedUtc = completedUtc;
            }

            public DateTime completedXer => _completedXer;
            public DateTime completedUtc => _completedUtc;

            /// <summary>
            /// DateTime equality and ordering use ticks and ignore Kind, so a local and a UTC value
            /// with the same ticks count as equal.
            /// </summary>
            public bool Equals(DateAligmentValidationError obj) => obj != null && _completedXer == obj._completedXer && _completedUtc == obj._completedUtc;
            public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as DateAligmentValidationError);
            public override bool Equals(object obj) => Equals(obj as DateAligmentValidationError);
            public int GetHashCode(IEqualityComparer comp) => GetHashCode();
            public override int GetHashCode() => HashCode.Combine(_completedXer, _completedUtc);

            /// <summary>
            /// Null sorts first (the result is 1). Otherwise the order is by the .xer date, then
            /// the UTC date.
            /// </summary>
            public int CompareTo(DateAligmentValidationError obj)
            {
                if (obj == null) return 1;
                var c = _completedXer.CompareTo(obj._completedXer);
                return c != 0 ? c : _completedUtc.CompareTo(obj._completedUtc);
            }

            public int CompareTo(object obj) => CompareTo((DateAligmentValidationError)obj);
            public int CompareTo(object obj, IComparer comp) => CompareTo((DateAligmentValidationError)obj);
        }

        public sealed partial class ReportData
        {
            /// <summary>
            /// The typed Equals uses F#'s ER comparer, under which NaN equals NaN inside the
            /// structural comparisons.
            /// </summary>
            public bool Equals(ReportData obj) => Equals(obj, LanguagePrimitives.GenericEqualityERComparer);

            /// <summary>
            /// Compares this instance's fields with the other's properties. The overview, periods,
            /// last subsections and stored timeline adjustments are compared structurally with
            /// comp. The index, section, current period and combo box index use ==. Both view
            /// models compare by reference, so copies that share them, such as those made by
            /// SetCurrentPeriod, can still be equal. For example, ClearComboBoxIndex on period 3
            /// gives (3, -1), which is unequal to the original (3, 3).
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp) =>
                obj is ReportData that
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _overview, that.overview)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _periods, that.periods)
                && _currentTableOfContentsIndex == that.currentTableOfContentsIndex && _currentSection == that.currentSection
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _lastSelectedSubsections, that.lastSelectedSubsections)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _storedTimelineAdjustments, that.storedTimelineAdjustments)
                && ReferenceEquals(_vm, that.vm) && ReferenceEquals(_exportVM, that.exportVM) && ___currentPeriod == that.__currentPeriod && ___currentPeriodComboBoxSelectedIndex == that.__currentPeriodComboBoxSelectedIndex;

            /// <summary>
            /// Any object that is not a ReportData becomes null and compares unequal.
            /// </summary>
            public override bool Equals(object obj) => Equals(obj as ReportData);

            /// <summary>The report on another period: the period and the period combo box's selection.</summary>
            public ReportData SetCurrentPeriod(int period) => new ReportData(_overview, _periods, _currentTableOfContentsIndex, _currentSection, _lastSelectedSubsections, _storedTimelineAdjustments, _vm, _exportVM, period, period);

            /// <summary>The period combo boxes select the current period again (after a chart drilldown cleared them).</summary>
            public ReportData RefreshComboBoxIndex() => new ReportData(_overview, _periods, _currentTableOfContentsIndex, _currentSection, _lastSelectedSubsections, _storedTimelineAdjustments, _vm, _exportVM, ___currentPeriod, ___currentPeriod);

            /// <summary>The period combo boxes select nothing (a chart drilldown on no period).</summary>
            public ReportData ClearComboBoxIndex() => new ReportData(_overview, _periods, _currentTableOfContentsIndex, _currentSection, _lastSelectedSubsections, _storedTimelineAdjustments, _vm, _exportVM, ___currentPeriod, -1);
        }

        /// <summary>The rest of two driving paths' order after their finish indexes: finish instant, names, activities, flags.</summary>
        internal static int compareDrivingPathRest(DrivingPathInfo @this, DrivingPathInfo obj, Unit unitVar) => compareDrivingPathRestWith(LanguagePrimitives.GenericComparer, @this, obj, unitVar);

        /// <summary>
        /// Compares the finish instant, then useBeforeNames, then the activities structurally with
        /// comp, then orderDiffersFromPrevious, then isPedantic, stopping at the first difference.
        /// Booleans sort false before true: equal instants with useBeforeNames false against true
        /// return a negative value. The unit argument is not read.
        /// </summary>
        internal static int compareDrivingPathRestWith(IComparer comp, DrivingPathInfo @this, DrivingPathInfo obj, Unit unitVar)
        {
            var c = @this._finishInstant.CompareTo(obj._finishInstant);
            if (c != 0) return c;
            c = @this._useBeforeNames.CompareTo(obj._useBeforeNames);
            if (c != 0) return c;
            c = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, @this._acts, obj._acts);
            if (c != 0) return c;
            c = @this._orderDiffersFromPrevious.CompareTo(obj._orderDiffersFromPrevious);
            return c != 0 ? c : @this._isPedantic.CompareTo(obj._isPedantic);
        }
    }
}
