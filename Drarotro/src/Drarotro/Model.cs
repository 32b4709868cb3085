/*
 * Immutable records that carry one parsed .xer schedule to its users: calendars with shifts and
 * exceptions, WBS nodes, activities, relationships inside and outside the project, project details
 * and scheduling options, all gathered under Schedule. Each class takes every value once in its
 * constructor, keeps it in a readonly field and hands it out through a getter. The
 * CompilationMapping attributes mark each class as an F# record and give each getter its field
 * position, so F# code and F# reflection see ordinary records. Records point at one another
 * through plain int ids rather than object references. Only TimeConversionFactors and
 * SchedulingOptions define value equality; the rest compare by reference.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using UtilFs.Collections;

namespace Drarotro
{
    /// <summary>
    /// One working period of a day, in minutes from midnight. FinishMinute may be 1440, the
    /// following midnight. Example: 8:00 to 16:00 is (480, 960).
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class WorkShift
    {
        /// <summary>
        /// The working length of a shift is FinishMinute minus StartMinute, e.g. 960 - 480 = 480
        /// minutes, eight hours.
        /// </summary>
        internal readonly int startMinute;
        internal readonly int finishMinute;

        /// <summary>
        /// Both values are stored as passed, with no check of order or range, so keeping start
        /// before finish and within 0..1440 falls to whoever builds the shift.
        /// </summary>
        public WorkShift(int startMinute, int finishMinute)
        {
            this.startMinute = startMinute;
            this.finishMinute = finishMinute;
        }

        /// <summary>
        /// Field positions 0 and 1 follow the constructor's parameter order; F# pattern matching
        /// and reflection use them, so they must stay in step if fields are added or reordered.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public int StartMinute => startMinute;

        /// <summary>
        /// A finish of 1440 lets a shift run to the end of the day without wrapping to 0, e.g.
        /// (1200, 1440) for 20:00 to midnight.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public int FinishMinute => finishMinute;
    }

    /// <summary>
    /// A dated exception of a calendar (CALENDAR.clndr_data, "Exceptions" block). No shifts means
    /// a holiday; shifts replace the standard week for that date.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class CalendarException
    {
        internal readonly DateTime date;
        /// <summary>
        /// The array is kept by reference and returned as is by Shifts, so a change made through
        /// either side alters this exception too.
        /// </summary>
        internal readonly WorkShift[] shifts;

        /// <summary>
        /// Stores both arguments without copying or checking them; an empty shifts array is what
        /// marks the holiday case.
        /// </summary>
        public CalendarException(DateTime date, WorkShift[] shifts)
        {
            this.date = date;
            this.shifts = shifts;
        }

        /// <summary>
        /// The DateTime is kept as given, time of day included; nothing here cuts it down to a
        /// date, so matching against a day must do that itself.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public DateTime Date => date;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public WorkShift[] Shifts => shifts;
    }

    /// <summary>
    /// CALENDAR.day_hr_cnt, week_hr_cnt, month_hr_cnt and year_hr_cnt: how hours convert to days,
    /// weeks, months and years for display. Compared by value, since it is part of dictionary keys.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class TimeConversionFactors : IEquatable<TimeConversionFactors>
    {
        /// <summary>
        /// These are hours per unit, so converting divides: with 8 hours per day and 40 per week, a
        /// 40-hour span is 40 / 8 = 5 days or 40 / 40 = 1 week.
        /// </summary>
        internal readonly double hoursPerDay;
        internal readonly double hoursPerWeek;
        internal readonly double hoursPerMonth;
        internal readonly double hoursPerYear;

        /// <summary>
        /// Parameters come in the order day, week, month, year, the same order as the field
        /// positions 0 to 3 below.
        /// </summary>
        public TimeConversionFactors(double hoursPerDay, double hoursPerWeek, double hoursPerMonth, double hoursPerYear)
        {
            this.hoursPerDay = hoursPerDay;
            this.hoursPerWeek = hoursPerWeek;
            this.hoursPerMonth = hoursPerMonth;
            this.hoursPerYear = hoursPerYear;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public double HoursPerDay => hoursPerDay;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public double HoursPerWeek => hoursPerWeek;

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public double HoursPerMonth => hoursPerMonth;

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public double HoursPerYear => hoursPerYear;

        public bool Equals(TimeConversionFactors obj)
        {
            // Compares the four factors with double.Equals, under which NaN equals NaN, unlike ==;
            // a null argument gives false rather than an exception.
            return obj != null && hoursPerDay.Equals(obj.hoursPerDay) && hoursPerWeek.Equals(obj.hoursPerWeek)
                && hoursPerMonth.Equals(obj.hoursPerMonth) && hoursPerYear.Equals(obj.hoursPerYear);
        }

        /// <summary>
        /// Anything that is not a TimeConversionFactors, null included, becomes null through the
        /// cast and so compares unequal.
        /// </summary>
        public override bool Equals(object obj) => Equals(obj as TimeConversionFactors);

        /// <summary>
        /// Hashes exactly the four values that Equals compares, so equal factors always hash alike,
        /// as dictionary keys require. HashCode.Combine is seeded per process, so the number must
        /// not be stored or compared between runs.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(hoursPerDay, hoursPerWeek, hoursPerMonth, hoursPerYear);

        /// <summary>
        /// The comparer is not consulted; the answer is the plain value comparison above.
        /// </summary>
        public bool Equals(TimeConversionFactors obj, System.Collections.IEqualityComparer comp) => Equals(obj);

        /// <summary>
        /// The comparer is ignored here as well, which keeps this hash consistent with the
        /// comparer-taking Equals.
        /// </summary>
        public int GetHashCode(System.Collections.IEqualityComparer comp) => GetHashCode();
    }

    /// <summary>
    /// A calendar of the schedule (CALENDAR table). StandardShifts holds the standard week, seven
    /// entries starting on Sunday; Exceptions are sorted by date.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class Calendar
    {
        internal readonly int xerId;
        internal readonly string name;
        internal readonly CalendarType type;
        /// <summary>
        /// One inner array per weekday, counted from Sunday, so index (int)DayOfWeek of a date
        /// picks its standard day, e.g. Monday is 1.
        /// </summary>
        internal readonly WorkShift[][] standardShifts;
        /// <summary>
        /// Sorting is not done here; whoever builds the array must put it in date order before
        /// passing it in.
        /// </summary>
        internal readonly CalendarException[] exceptions;
        /// <summary>
        /// Compared by value, so two calendars with equal factors produce equal keys even when they
        /// hold different instances.
        /// </summary>
        internal readonly TimeConversionFactors conversionFactors;

        /// <summary>
        /// All six arguments are stored as given; the arrays are neither copied nor checked for
        /// length or order.
        /// </summary>
        public Calendar(int xerId, string name, CalendarType type, WorkShift[][] standardShifts, CalendarException[] exceptions, TimeConversionFactors conversionFactors)
        {
            this.xerId = xerId;
            this.name = name;
            this.type = type;
            this.standardShifts = standardShifts;
            this.exceptions = exceptions;
            this.conversionFactors = conversionFactors;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public int XerId => xerId;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string Name => name;

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public CalendarType Type => type;

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public WorkShift[][] StandardShifts => standardShifts;

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public CalendarException[] Exceptions => exceptions;

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public TimeConversionFactors ConversionFactors => conversionFactors;
    }

    /// <summary>
    /// A node of the project's WBS (PROJWBS table). Id and ParentNodeId index Schedule.WbsNodes;
    /// the root has no parent.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class WbsNode
    {
        internal readonly int id;
        internal readonly int xerId;
        internal readonly string name;
        internal readonly string shortCode;
        /// <summary>
        /// ValueNone on the root. FSharpValueOption is a struct and never null, so test IsSome or
        /// IsNone before reading Value.
        /// </summary>
        internal readonly FSharpValueOption<int> parentNodeId;
        internal readonly int seqNum;

        /// <summary>
        /// Six arguments in the order of the field positions 0 to 5; name and shortCode are both
        /// strings, so swapping them compiles without complaint.
        /// </summary>
        public WbsNode(int id, int xerId, string name, string shortCode, FSharpValueOption<int> parentNodeId, int seqNum)
        {
            this.id = id;
            this.xerId = xerId;
            this.name = name;
            this.shortCode = shortCode;
            this.parentNodeId = parentNodeId;
            this.seqNum = seqNum;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public int Id => id;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public int XerId => xerId;

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string Name => name;

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public string ShortCode => shortCode;

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public FSharpValueOption<int> ParentNodeId => parentNodeId;

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public int SeqNum => seqNum;
    }

    /// <summary>
    /// An activity (TASK table). Id indexes Schedule.Activities, CalendarId Schedule.Calendars and
    /// WbsNodeId Schedule.WbsNodes. Durations are in minutes.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class Activity
    {
        internal readonly int id;
        internal readonly int xerId;
        internal readonly string code;
        internal readonly string name;
        internal readonly ActivityType activityType;
        internal readonly int calendarId;
        internal readonly int wbsNodeId;
        /// <summary>
        /// Helpers.mapActivityConstraint packs this value into the int form that ActivityInputs
        /// carries for the forward pass.
        /// </summary>
        internal readonly ActivityConstraint constraint;
        /// <summary>
        /// Held as double, so fractional minutes survive; original and remaining durations are
        /// separate values and nothing here ties one to the other.
        /// </summary>
        internal readonly double originalDuration;
        internal readonly double remainingDuration;
        internal readonly double physicalPercentComplete;
        /// <summary>
        /// Each optional date is ValueNone when the export leaves it empty; no order among them,
        /// such as start before finish or suspend before resume, is checked here.
        /// </summary>
        internal readonly FSharpValueOption<DateTime> actualStart;
        internal readonly FSharpValueOption<DateTime> actualFinish;
        internal readonly FSharpValueOption<DateTime> suspendDate;
        internal readonly FSharpValueOption<DateTime> resumeDate;
        internal readonly FSharpValueOption<DateTime> expectedFinish;
        internal readonly FSharpValueOption<DateTime> externalEarlyStart;
        internal readonly FSharpValueOption<DateTime> earlyStart;
        internal readonly FSharpValueOption<DateTime> earlyFinish;

        /// <summary>
        /// Nineteen arguments in the order of the field positions 0 to 18; many neighbours share a
        /// type (three doubles, eight optional dates), so a positional swap compiles silently and
        /// must be guarded by the caller.
        /// </summary>
        public Activity(int id, int xerId, string code, string name, ActivityType activityType, int calendarId, int wbsNodeId, ActivityConstraint constraint, double originalDuration, double remainingDuration, double physicalPercentComplete, FSharpValueOption<DateTime> actualStart, FSharpValueOption<DateTime> actualFinish, FSharpValueOption<DateTime> suspendDate, FSharpValueOption<DateTime> resumeDate, FSharpValueOption<DateTime> expectedFinish, FSharpValueOption<DateTime> externalEarlyStart, FSharpValueOption<DateTime> earlyStart, FSharpValueOption<DateTime> earlyFinish)
        {
            this.id = id;
            this.xerId = xerId;
            this.code = code;
            this.name = name;
            this.activityType = activityType;
            this.calendarId = calendarId;
            this.wbsNodeId = wbsNodeId;
            this.constraint = constraint;
            this.originalDuration = originalDuration;
            this.remainingDuration = remainingDuration;
            this.physicalPercentComplete = physicalPercentComplete;
            this.actualStart = actualStart;
            this.actualFinish = actualFinish;
            this.suspendDate = suspendDate;
            this.resumeDate = resumeDate;
            this.expectedFinish = expectedFinish;
            this.externalEarlyStart = externalEarlyStart;
            this.earlyStart = earlyStart;
            this.earlyFinish = earlyFinish;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public int Id => id;

        /// <summary>TASK.task_id.</summary>
        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public int XerId => xerId;

        /// <summary>TASK.task_code, the activity id shown in P6.</summary>
        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string Code => code;

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public string Name => name;

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public ActivityType ActivityType => activityType;

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public int CalendarId => calendarId;

        [CompilationMapping(SourceConstructFlags.Field, 6)]
        public int WbsNodeId => wbsNodeId;

        [CompilationMapping(SourceConstructFlags.Field, 7)]
        public ActivityConstraint Constraint => constraint;

        [CompilationMapping(SourceConstructFlags.Field, 8)]
        public double OriginalDuration => originalDuration;

        [CompilationMapping(SourceConstructFlags.Field, 9)]
        public double RemainingDuration => remainingDuration;

        /// <summary>Fraction, e.g. 0.78 for 78%.</summary>
        [CompilationMapping(SourceConstructFlags.Field, 10)]
        public double PhysicalPercentComplete => physicalPercentComplete;

        [CompilationMapping(SourceConstructFlags.Field, 11)]
        public FSharpValueOption<DateTime> ActualStart => actualStart;

        [CompilationMapping(SourceConstructFlags.Field, 12)]
        public FSharpValueOption<DateTime> ActualFinish => actualFinish;

        [CompilationMapping(SourceConstructFlags.Field, 13)]
        public FSharpValueOption<DateTime> SuspendDate => suspendDate;

        [CompilationMapping(SourceConstructFlags.Field, 14)]
        public FSharpValueOption<DateTime> ResumeDate => resumeDate;

        [CompilationMapping(SourceConstructFlags.Field, 15)]
        public FSharpValueOption<DateTime> ExpectedFinish => expectedFinish;

        [CompilationMapping(SourceConstructFlags.Field, 16)]
        public FSharpValueOption<DateTime> ExternalEarlyStart => externalEarlyStart;

        [CompilationMapping(SourceConstructFlags.Field, 17)]
        public FSharpValueOption<DateTime> EarlyStart => earlyStart;

        [CompilationMapping(SourceConstructFlags.Field, 18)]
        public FSharpValueOption<DateTime> EarlyFinish => earlyFinish;
    }

    /// <summary>
    /// A relationship between two activities of the schedule (TASKPRED table). The ids index
    /// Schedule.Activities; Lag is in working minutes.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class Relationship
    {
        internal readonly int id;
        internal readonly int predecessorId;
        internal readonly int successorId;
        internal readonly RelationshipType relType;
        /// <summary>
        /// A signed int, so negative lags fit; measured in working minutes, e.g. a two-day lag on
        /// an eight-hour working day is 2 × 8 × 60 = 960.
        /// </summary>
        internal readonly int lag;

        /// <summary>
        /// Five arguments in field-position order; predecessorId and successorId are both ints, so
        /// passing them the wrong way round reverses the link without any error.
        /// </summary>
        public Relationship(int id, int predecessorId, int successorId, RelationshipType relType, int lag)
        {
            this.id = id;
            this.predecessorId = predecessorId;
            this.successorId = successorId;
            this.relType = relType;
            this.lag = lag;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public int Id => id;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public int PredecessorId => predecessorId;

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public int SuccessorId => successorId;

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public RelationshipType RelType => relType;

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public int Lag => lag;
    }

    /// <summary>
    /// A relationship to an activity of another project (TASKPRED rows whose other end lies in a
    /// different PROJECT), with the dates of that outside activity as exported.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class ExternalRelationship
    {
        /// <summary>
        /// The leading underscore keeps these fields apart from the getters below, which take the
        /// plain lower-case names.
        /// </summary>
        internal readonly int _externalProjectId;
        /// <summary>
        /// A string rather than an int index, since the outside activity has no place in this
        /// schedule's Activities.
        /// </summary>
        internal readonly string _externalActivityId;
        internal readonly string _externalActivityName;
        /// <summary>
        /// The four dates of the outside activity are each ValueNone when the export leaves them
        /// empty.
        /// </summary>
        internal readonly FSharpValueOption<DateTime> _externalActivityRemStart;
        internal readonly FSharpValueOption<DateTime> _externalActivityRemFinish;
        internal readonly FSharpValueOption<DateTime> _externalActivityActualStart;
        internal readonly FSharpValueOption<DateTime> _externalActivityActualFinish;
        internal readonly RelationshipType _relType;
        internal readonly int _lag;
        internal readonly FSharpValueOption<DateTime> _relEarlyFinish;

        /// <summary>
        /// Ten arguments in the order of the field positions 0 to 9.
        /// </summary>
        public ExternalRelationship(int externalProjectId, string externalActivityId, string externalActivityName, FSharpValueOption<DateTime> externalActivityRemStart, FSharpValueOption<DateTime> externalActivityRemFinish, FSharpValueOption<DateTime> externalActivityActualStart, FSharpValueOption<DateTime> externalActivityActualFinish, RelationshipType relType, int lag, FSharpValueOption<DateTime> relEarlyFinish)
        {
            _externalProjectId = externalProjectId;
            _externalActivityId = externalActivityId;
            _externalActivityName = externalActivityName;
            _externalActivityRemStart = externalActivityRemStart;
            _externalActivityRemFinish = externalActivityRemFinish;
            _externalActivityActualStart = externalActivityActualStart;
            _externalActivityActualFinish = externalActivityActualFinish;
            _relType = relType;
            _lag = lag;
            _relEarlyFinish = relEarlyFinish;
        }

        /// <summary>PROJECT.proj_id of the project that holds the outside activity.</summary>
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public int externalProjectId => _externalProjectId;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string externalActivityId => _externalActivityId;

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string externalActivityName => _externalActivityName;

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public FSharpValueOption<DateTime> externalActivityRemStart => _externalActivityRemStart;

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public FSharpValueOption<DateTime> externalActivityRemFinish => _externalActivityRemFinish;

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public FSharpValueOption<DateTime> externalActivityActualStart => _externalActivityActualStart;

        [CompilationMapping(SourceConstructFlags.Field, 6)]
        public FSharpValueOption<DateTime> externalActivityActualFinish => _externalActivityActualFinish;

        [CompilationMapping(SourceConstructFlags.Field, 7)]
        public RelationshipType relType => _relType;

        [CompilationMapping(SourceConstructFlags.Field, 8)]
        public int lag => _lag;

        /// <summary>The early date this relationship gives the successor, when the export holds one.</summary>
        [CompilationMapping(SourceConstructFlags.Field, 9)]
        public FSharpValueOption<DateTime> relEarlyFinish => _relEarlyFinish;
    }

    /// <summary>
    /// A project found in an .xer file (PROJECT table). ProjectId is the P6 "Project ID"
    /// (proj_short_name); DataDate is last_recalc_date, missing in some exports.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class ProjectInfo
    {
        internal readonly int xerId;
        internal readonly string containingFile;
        internal readonly string projectId;
        internal readonly string projectName;
        internal readonly FSharpValueOption<int> rootWbsXerId;
        internal readonly FSharpValueOption<DateTime> dataDate;
        internal readonly FSharpValueOption<DateTime> plannedStart;
        internal readonly FSharpValueOption<DateTime> currentFinish;
        internal readonly FSharpValueOption<DateTime> mustFinishBy;
        internal readonly FSharpValueOption<int> defaultCalendarXerId;
        internal readonly CriticalPathType criticalPathType;
        internal readonly bool isExternalStub;

        /// <summary>
        /// Twelve arguments in the order of the field positions 0 to 11.
        /// </summary>
        public ProjectInfo(int xerId, string containingFile, string projectId, string projectName, FSharpValueOption<int> rootWbsXerId, FSharpValueOption<DateTime> dataDate, FSharpValueOption<DateTime> plannedStart, FSharpValueOption<DateTime> currentFinish, FSharpValueOption<DateTime> mustFinishBy, FSharpValueOption<int> defaultCalendarXerId, CriticalPathType criticalPathType, bool isExternalStub)
        {
            this.xerId = xerId;
            this.containingFile = containingFile;
            this.projectId = projectId;
            this.projectName = projectName;
            this.rootWbsXerId = rootWbsXerId;
            this.dataDate = dataDate;
            this.plannedStart = plannedStart;
            this.currentFinish = currentFinish;
            this.mustFinishBy = mustFinishBy;
            this.defaultCalendarXerId = defaultCalendarXerId;
            this.criticalPathType = criticalPathType;
            this.isExternalStub = isExternalStub;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public int XerId => xerId;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string ContainingFile => containingFile;

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string ProjectId => projectId;

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public string ProjectName => projectName;

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public FSharpValueOption<int> RootWbsXerId => rootWbsXerId;

        /// <summary>
        /// ValueNone when the export lacks a data date, so code that needs one must decide its own
        /// fallback.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public FSharpValueOption<DateTime> DataDate => dataDate;

        [CompilationMapping(SourceConstructFlags.Field, 6)]
        public FSharpValueOption<DateTime> PlannedStart => plannedStart;

        [CompilationMapping(SourceConstructFlags.Field, 7)]
        public FSharpValueOption<DateTime> CurrentFinish => currentFinish;

        [CompilationMapping(SourceConstructFlags.Field, 8)]
        public FSharpValueOption<DateTime> MustFinishBy => mustFinishBy;

        [CompilationMapping(SourceConstructFlags.Field, 9)]
        public FSharpValueOption<int> DefaultCalendarXerId => defaultCalendarXerId;

        [CompilationMapping(SourceConstructFlags.Field, 10)]
        public CriticalPathType CriticalPathType => criticalPathType;

        [CompilationMapping(SourceConstructFlags.Field, 11)]
        public bool IsExternalStub => isExternalStub;
    }

    /// <summary>
    /// The projects of one .xer file: the exported ones, and the stubs P6 writes for projects that
    /// only hold the other ends of external relationships.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class XerFileProjects
    {
        /// <summary>
        /// Both arrays are kept by reference and returned as is; which project lands in which list
        /// is decided by whoever builds this record, not checked here.
        /// </summary>
        internal readonly ProjectInfo[] _normalProjects;
        internal readonly ProjectInfo[] _externalStubProjects;

        public XerFileProjects(ProjectInfo[] normalProjects, ProjectInfo[] externalStubProjects)
        {
            _normalProjects = normalProjects;
            _externalStubProjects = externalStubProjects;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public ProjectInfo[] normalProjects => _normalProjects;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public ProjectInfo[] externalStubProjects => _externalStubProjects;
    }

    /// <summary>
    /// The project's scheduling options (PROJECT.sched_retained_logic/sched_progress_override,
    /// sched_lag_early_start_flag, sched_calendar_on_relationship_lag, sched_use_expect_end_flag).
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class SchedulingOptions : IEquatable<SchedulingOptions>, IStructuralEquatable
    {
        internal readonly ProgressedSchedulingMode progressedSchedulingMode;
        internal readonly StartToStartLagMode startToStartLagMode;
        internal readonly LagCalendarMode lagCalendarMode;
        internal readonly bool useExpectedFinishDates;

        public SchedulingOptions(ProgressedSchedulingMode progressedSchedulingMode, StartToStartLagMode startToStartLagMode, LagCalendarMode lagCalendarMode, bool useExpectedFinishDates)
        {
            this.progressedSchedulingMode = progressedSchedulingMode;
            this.startToStartLagMode = startToStartLagMode;
            this.lagCalendarMode = lagCalendarMode;
            this.useExpectedFinishDates = useExpectedFinishDates;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public ProgressedSchedulingMode ProgressedSchedulingMode => progressedSchedulingMode;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public StartToStartLagMode StartToStartLagMode => startToStartLagMode;

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public LagCalendarMode LagCalendarMode => lagCalendarMode;

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public bool UseExpectedFinishDates => useExpectedFinishDates;

        /// <summary>
        /// Compares the four options with ==, field by field; a null argument gives false.
        /// </summary>
        public bool Equals(SchedulingOptions obj)
        {
            return obj != null && progressedSchedulingMode == obj.progressedSchedulingMode && startToStartLagMode == obj.startToStartLagMode
                && lagCalendarMode == obj.lagCalendarMode && useExpectedFinishDates == obj.useExpectedFinishDates;
        }

        /// <summary>
        /// The comparer is ignored, so the IStructuralEquatable form gives the same answer as
        /// Equals(object).
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as SchedulingOptions);

        /// <summary>
        /// A value of any other type, or null, becomes null through the cast and compares unequal.
        /// </summary>
        public override bool Equals(object obj) => Equals(obj as SchedulingOptions);

        public int GetHashCode(IEqualityComparer comp) => GetHashCode();

        /// <summary>
        /// Combines exactly the fields that Equals compares, so options equal by Equals hash alike;
        /// like any HashCode.Combine result it differs between processes.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(progressedSchedulingMode, startToStartLagMode, lagCalendarMode, useExpectedFinishDates);
    }

    /// <summary>
    /// A parsed schedule: one project of an .xer file. DefaultCalendarId (PROJECT.clndr_id) indexes
    /// Calendars. External relationships are keyed by the id of the activity in this schedule.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class Schedule
    {
        internal readonly ProjectInfo projectInfo;
        internal readonly SchedulingOptions schedulingOptions;
        /// <summary>
        /// ValueNone when there is no default calendar; test IsSome before using it as an index.
        /// </summary>
        internal readonly FSharpValueOption<int> defaultCalendarId;
        internal readonly TypedIndexArray<Calendar> calendars;
        internal readonly TypedIndexArray<WbsNode> wbsNodes;
        internal readonly TypedIndexArray<Activity> activities;
        internal readonly TypedIndexArray<Relationship> relationships;
        /// <summary>
        /// Look activities up with TryGetValue, since the Dictionary indexer throws
        /// KeyNotFoundException for a key that is not present.
        /// </summary>
        internal readonly Dictionary<int, ExternalRelationship[]> activitiesWithExternalPredecessors;
        /// <summary>
        /// The same lookup rule applies to this successor map as to the predecessor map above.
        /// </summary>
        internal readonly Dictionary<int, ExternalRelationship[]> activitiesWithExternalSuccessors;

        /// <summary>
        /// Nine arguments stored by reference; the index arrays and dictionaries stay shared with
        /// the caller, so later changes on either side show through this record.
        /// </summary>
        public Schedule(ProjectInfo projectInfo, SchedulingOptions schedulingOptions, FSharpValueOption<int> defaultCalendarId, TypedIndexArray<Calendar> calendars, TypedIndexArray<WbsNode> wbsNodes, TypedIndexArray<Activity> activities, TypedIndexArray<Relationship> relationships, Dictionary<int, ExternalRelationship[]> activitiesWithExternalPredecessors, Dictionary<int, ExternalRelationship[]> activitiesWithExternalSuccessors)
        {
            this.projectInfo = projectInfo;
            this.schedulingOptions = schedulingOptions;
            this.defaultCalendarId = defaultCalendarId;
            this.calendars = calendars;
            this.wbsNodes = wbsNodes;
            this.activities = activities;
            this.relationships = relationships;
            this.activitiesWithExternalPredecessors = activitiesWithExternalPredecessors;
            this.activitiesWithExternalSuccessors = activitiesWithExternalSuccessors;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public ProjectInfo ProjectInfo => projectInfo;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public SchedulingOptions SchedulingOptions => schedulingOptions;

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public FSharpValueOption<int> DefaultCalendarId => defaultCalendarId;

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public TypedIndexArray<Calendar> Calendars => calendars;

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public TypedIndexArray<WbsNode> WbsNodes => wbsNodes;

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public TypedIndexArray<Activity> Activities => activities;

        [CompilationMapping(SourceConstructFlags.Field, 6)]
        public TypedIndexArray<Relationship> Relationships => relationships;

        /// <summary>
        /// Returns the live dictionary, so adding or removing entries through it changes this
        /// schedule for every holder.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 7)]
        public Dictionary<int, ExternalRelationship[]> ActivitiesWithExternalPredecessors => activitiesWithExternalPredecessors;

        [CompilationMapping(SourceConstructFlags.Field, 8)]
        public Dictionary<int, ExternalRelationship[]> ActivitiesWithExternalSuccessors => activitiesWithExternalSuccessors;
    }
}
