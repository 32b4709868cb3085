using System;
using Microsoft.FSharp.Core;

namespace Da;

// The change events that DelayCalculation.diff builds between two snapshots, and DiffedSnapshots
// that carries them. Dates are minutes from the dataset's base date; Int32.MaxValue or ValueNone
// means no date. Fields read under a short generated name are declared under that name.

/// <summary>
/// A calendar whose version differs between the snapshots: the version id (gse) and processed
/// calendar id (gsg) on each side.
/// </summary>
[Serializable]
public sealed class CalendarEditedEvent
{
    internal int _calendarIdx;
    internal int _prevVIdx;
    internal int _prevProcessedIdx;
    internal int _currVIdx;
    internal int _currProcessedIdx;

    public CalendarEditedEvent(int calendarIdx, int prevVIdx, int prevProcessedIdx, int currVIdx, int currProcessedIdx)
    {
        this._calendarIdx = calendarIdx;
        this._prevVIdx = prevVIdx;
        this._prevProcessedIdx = prevProcessedIdx;
        this._currVIdx = currVIdx;
        this._currProcessedIdx = currProcessedIdx;
    }

    public int calendarIdx => _calendarIdx;

    public int prevVIdx => _prevVIdx;

    public int prevProcessedIdx => _prevProcessedIdx;

    public int currVIdx => _currVIdx;

    public int currProcessedIdx => _currProcessedIdx;
}

/// <summary>
/// An actual start reported in the period. isIrregular marks a start re-reported from irregular
/// actuals; it is kept in the sign bit of the activity.
/// </summary>
[Serializable]
public sealed class ActivityStartedEvent
{
    internal int bxq;
    internal int bxr;

    public ActivityStartedEvent(int activity, int date, bool isIrregular)
    {
        this.bxq = isIrregular ? activity | int.MinValue : activity;
        this.bxr = date;
    }

    public int activity => bxq & int.MaxValue;

    public int date => bxr;

    public bool isIrregular => bxq < 0;

    internal int ves => bxr;
}

/// <summary>
/// An actual finish reported in the period. isIrregular marks a finish re-reported from irregular
/// actuals; it is kept in the sign bit of the activity.
/// </summary>
[Serializable]
public sealed class ActivityFinishedEvent
{
    internal int bxs;
    internal int bxt;

    public ActivityFinishedEvent(int activity, int date, bool isIrregular)
    {
        this.bxs = isIrregular ? activity | int.MinValue : activity;
        this.bxt = date;
    }

    public int activity => bxs & int.MaxValue;

    public int date => bxt;

    public bool isIrregular => bxs < 0;

    internal int veu => bxt;
}

/// <summary>
/// An actual start moved outside the regular pattern: beforeDate is the before snapshot's start,
/// and the event moves it from fromDate to toDate.
/// </summary>
[Serializable]
public sealed class ActivityIrregularStartEvent
{
    internal int _activity;
    internal int _beforeDate;
    internal int _fromDate;
    internal int _toDate;

    public ActivityIrregularStartEvent(int activity, int beforeDate, int fromDate, int toDate)
    {
        this._activity = activity;
        this._beforeDate = beforeDate;
        this._fromDate = fromDate;
        this._toDate = toDate;
    }

    public int activity => _activity;

    public int beforeDate => _beforeDate;

    public int fromDate => _fromDate;

    public int toDate => _toDate;
}

/// <summary>
/// An actual finish moved outside the regular pattern, shaped as ActivityIrregularStartEvent.
/// </summary>
[Serializable]
public sealed class ActivityIrregularFinishEvent
{
    internal int _activity;
    internal int _beforeDate;
    internal int _fromDate;
    internal int _toDate;

    public ActivityIrregularFinishEvent(int activity, int beforeDate, int fromDate, int toDate)
    {
        this._activity = activity;
        this._beforeDate = beforeDate;
        this._fromDate = fromDate;
        this._toDate = toDate;
    }

    public int activity => _activity;

    public int beforeDate => _beforeDate;

    public int fromDate => _fromDate;

    public int toDate => _toDate;
}

/// <summary>
/// An activity moved to another calendar; the indices are calendar ids of each snapshot.
/// </summary>
[Serializable]
public sealed class ActivityCalendarReassignedEvent
{
    internal int _activityIdx;
    internal int _beforeCalendarVersionIdx;
    internal int _afterCalendarVersionIdx;

    public ActivityCalendarReassignedEvent(int activityIdx, int beforeCalendarVersionIdx, int afterCalendarVersionIdx)
    {
        this._activityIdx = activityIdx;
        this._beforeCalendarVersionIdx = beforeCalendarVersionIdx;
        this._afterCalendarVersionIdx = afterCalendarVersionIdx;
    }

    public int activityIdx => _activityIdx;

    public int beforeCalendarVersionIdx => _beforeCalendarVersionIdx;

    public int afterCalendarVersionIdx => _afterCalendarVersionIdx;
}

[Serializable]
public sealed class ActivityTypeChangedEvent
{
    internal int byp;
    internal int byq;
    internal Drarotro.ActivityType byr;
    internal Drarotro.ActivityType bys;

    public ActivityTypeChangedEvent(int snapshotId, int activity, Drarotro.ActivityType beforeType, Drarotro.ActivityType afterType)
    {
        this.byp = snapshotId;
        this.byq = activity;
        this.byr = beforeType;
        this.bys = afterType;
    }

    public int snapshotId => byp;

    public int activity => byq;

    public Drarotro.ActivityType beforeType => byr;

    public Drarotro.ActivityType afterType => bys;
}

/// <summary>
/// A constraint change. Each side carries the constraint and its packed form from
/// Drarotro.Helpers.mapActivityConstraint.
/// </summary>
[Serializable]
public sealed class ConstraintChangedEvent
{
    internal int byt;
    internal Drarotro.ActivityConstraint byu;
    internal int byv;
    internal Drarotro.ActivityConstraint byw;
    internal int byx;

    public ConstraintChangedEvent(int activity, Drarotro.ActivityConstraint previousActivityConstraint, int previousConstraintDate_mustCalcPhysPcOnFin,
        Drarotro.ActivityConstraint newActivityConstraint, int latestConstraintDate_mustCalcPhysPcOnFin)
    {
        this.byt = activity;
        this.byu = previousActivityConstraint;
        this.byv = previousConstraintDate_mustCalcPhysPcOnFin;
        this.byw = newActivityConstraint;
        this.byx = latestConstraintDate_mustCalcPhysPcOnFin;
    }

    public int activity => byt;

    public Drarotro.ActivityConstraint previousActivityConstraint => byu;

    public int previousConstraintDate_mustCalcPhysPcOnFin => byv;

    public Drarotro.ActivityConstraint newActivityConstraint => byw;

    public int latestConstraintDate_mustCalcPhysPcOnFin => byx;
}

/// <summary>
/// An actual start changed in a way not taken as progress; afterStartDay is the new start.
/// </summary>
[Serializable]
public sealed class ActualStartImproperlyChangedEvent
{
    internal int _snapshotId;
    internal int _activityIdx;
    internal FSharpValueOption<int> _afterStartDay;

    public ActualStartImproperlyChangedEvent(int snapshotId, int activityIdx, FSharpValueOption<int> afterStartDay)
    {
        this._snapshotId = snapshotId;
        this._activityIdx = activityIdx;
        this._afterStartDay = afterStartDay;
    }

    public int snapshotId => _snapshotId;

    public int activityIdx => _activityIdx;

    public FSharpValueOption<int> afterStartDay => _afterStartDay;
}

[Serializable]
public sealed class ActualFinishImproperlyChangedEvent
{
    internal int _snapshotId;
    internal int _activityIdx;
    internal FSharpValueOption<int> _beforeFinishDay;
    internal FSharpValueOption<int> _afterFinishDay;

    public ActualFinishImproperlyChangedEvent(int snapshotId, int activityIdx, FSharpValueOption<int> beforeFinishDay, FSharpValueOption<int> afterFinishDay)
    {
        this._snapshotId = snapshotId;
        this._activityIdx = activityIdx;
        this._beforeFinishDay = beforeFinishDay;
        this._afterFinishDay = afterFinishDay;
    }

    public int snapshotId => _snapshotId;

    public int activityIdx => _activityIdx;

    public FSharpValueOption<int> beforeFinishDay => _beforeFinishDay;

    public FSharpValueOption<int> afterFinishDay => _afterFinishDay;
}

/// <summary>
/// The suspend and resume dates of an activity, before and after.
/// </summary>
[Serializable]
public sealed class SuspendResumeChangedEvent
{
    internal int _activityOid;
    internal FSharpValueOption<int> _previousSuspendDate;
    internal FSharpValueOption<int> _previousResumeDate;
    internal FSharpValueOption<int> _currentSuspendDate;
    internal FSharpValueOption<int> _currentResumeDate;

    public SuspendResumeChangedEvent(int activityOid, FSharpValueOption<int> previousSuspendDate, FSharpValueOption<int> previousResumeDate,
        FSharpValueOption<int> currentSuspendDate, FSharpValueOption<int> currentResumeDate)
    {
        this._activityOid = activityOid;
        this._previousSuspendDate = previousSuspendDate;
        this._previousResumeDate = previousResumeDate;
        this._currentSuspendDate = currentSuspendDate;
        this._currentResumeDate = currentResumeDate;
    }

    public int activityOid => _activityOid;

    public FSharpValueOption<int> previousSuspendDate => _previousSuspendDate;

    public FSharpValueOption<int> previousResumeDate => _previousResumeDate;

    public FSharpValueOption<int> currentSuspendDate => _currentSuspendDate;

    public FSharpValueOption<int> currentResumeDate => _currentResumeDate;

    // The names the simulation's replay reads.
    public int activity => _activityOid;

    public FSharpValueOption<int> newSuspendDate => _currentSuspendDate;

    public FSharpValueOption<int> newResumeDate => _currentResumeDate;
}

/// <summary>
/// An activity's external early start, before and after, with the external relationship changes
/// and the unchanged relationships of the activity.
/// </summary>
[Serializable]
public sealed class ActivityExternalEarlyStartChangedEvent
{
    internal int _activity;
    internal FSharpValueOption<Drarotro.Scheduling.ExternalEarlyStartDate> _beforeEarlyStart;
    internal FSharpValueOption<Drarotro.Scheduling.ExternalEarlyStartDate> _afterEarlyStart;
    internal FSharpValueOption<int> _beforeExplicitEarlyStart;
    internal FSharpValueOption<int> _afterExplicitEarlyStart;
    internal ExternalRelationshipChange[] _relationshipChanges;
    internal Types.ExternalRelationshipWithDrivingDate[] _unchangedRelationships;
    internal bool _beforeExternalRelationshipsActive;
    internal bool _afterExternalRelationshipsActive;

    public ActivityExternalEarlyStartChangedEvent(int activity,
        FSharpValueOption<Drarotro.Scheduling.ExternalEarlyStartDate> beforeEarlyStart,
        FSharpValueOption<Drarotro.Scheduling.ExternalEarlyStartDate> afterEarlyStart,
        FSharpValueOption<int> beforeExplicitEarlyStart,
        FSharpValueOption<int> afterExplicitEarlyStart,
        ExternalRelationshipChange[] relationshipChanges,
        Types.ExternalRelationshipWithDrivingDate[] unchangedRelationships,
        bool beforeExternalRelationshipsActive,
        bool afterExternalRelationshipsActive)
    {
        this._activity = activity;
        this._beforeEarlyStart = beforeEarlyStart;
        this._afterEarlyStart = afterEarlyStart;
        this._beforeExplicitEarlyStart = beforeExplicitEarlyStart;
        this._afterExplicitEarlyStart = afterExplicitEarlyStart;
        this._relationshipChanges = relationshipChanges;
        this._unchangedRelationships = unchangedRelationships;
        this._beforeExternalRelationshipsActive = beforeExternalRelationshipsActive;
        this._afterExternalRelationshipsActive = afterExternalRelationshipsActive;
    }

    public int activity => _activity;

    public FSharpValueOption<Drarotro.Scheduling.ExternalEarlyStartDate> beforeEarlyStart => _beforeEarlyStart;

    public FSharpValueOption<Drarotro.Scheduling.ExternalEarlyStartDate> afterEarlyStart => _afterEarlyStart;

    public FSharpValueOption<int> beforeExplicitEarlyStart => _beforeExplicitEarlyStart;

    public FSharpValueOption<int> afterExplicitEarlyStart => _afterExplicitEarlyStart;

    public ExternalRelationshipChange[] relationshipChanges => _relationshipChanges;

    public Types.ExternalRelationshipWithDrivingDate[] unchangedRelationships => _unchangedRelationships;

    public bool beforeExternalRelationshipsActive => _beforeExternalRelationshipsActive;

    public bool afterExternalRelationshipsActive => _afterExternalRelationshipsActive;
}

/// <summary>
/// An external predecessor of an activity added, removed or modified, with the activity's external
/// early start before and after. isResolved is true when the after snapshot uses external
/// relationships.
/// </summary>
[Serializable]
public sealed class ActivityExternalPredecessorModifiedEvent
{
    internal int _activityOid;
    internal ExternalRelationshipChange _changeDetails;
    internal FSharpValueOption<int> _previousForecastDate;
    internal FSharpValueOption<int> _currentForecastDate;
    internal bool _isResolved;

    public ActivityExternalPredecessorModifiedEvent(int activityOid, ExternalRelationshipChange changeDetails,
        FSharpValueOption<int> previousForecastDate, FSharpValueOption<int> currentForecastDate, bool isResolved)
    {
        this._activityOid = activityOid;
        this._changeDetails = changeDetails;
        this._previousForecastDate = previousForecastDate;
        this._currentForecastDate = currentForecastDate;
        this._isResolved = isResolved;
    }

    public int activityOid => _activityOid;

    public ExternalRelationshipChange changeDetails => _changeDetails;

    public FSharpValueOption<int> previousForecastDate => _previousForecastDate;

    public FSharpValueOption<int> currentForecastDate => _currentForecastDate;

    public bool isResolved => _isResolved;
}

/// <summary>
/// An external successor of an activity added, removed or modified.
/// </summary>
[Serializable]
public sealed class ActivityExternalSuccessorModifiedEvent
{
    internal int _activityOid;
    internal ExternalRelationshipChange _changeDetails;
    internal bool _isResolved;

    public ActivityExternalSuccessorModifiedEvent(int activityOid, ExternalRelationshipChange changeDetails, bool isResolved)
    {
        this._activityOid = activityOid;
        this._changeDetails = changeDetails;
        this._isResolved = isResolved;
    }

    public int activityOid => _activityOid;

    public ExternalRelationshipChange changeDetails => _changeDetails;

    public bool isResolved => _isResolved;
}

/// <summary>
/// An activity moved between WBS nodes; fromId and toId are unified WBS node ids.
/// </summary>
[Serializable]
public sealed class ActivityWbsNodeChangedEvent
{
    internal int _activityOid;
    internal int _fromId;
    internal int _toId;

    public ActivityWbsNodeChangedEvent(int activityOid, int fromId, int toId)
    {
        this._activityOid = activityOid;
        this._fromId = fromId;
        this._toId = toId;
    }

    public int activityOid => _activityOid;

    public int fromId => _fromId;

    public int toId => _toId;
}

/// <summary>
/// An activity renamed; the names are indices into the unified activity names.
/// </summary>
[Serializable]
public sealed class ActivityNameChangedEvent
{
    internal int bzr;
    internal int bzs;
    internal int bzt;

    public ActivityNameChangedEvent(int activity, int beforeName, int afterName)
    {
        this.bzr = activity;
        this.bzs = beforeName;
        this.bzt = afterName;
    }

    public int activity => bzr;

    public int beforeName => bzs;

    public int afterName => bzt;
}

/// <summary>
/// A relationship's lag changed, with the unified relationship id and its two activities.
/// </summary>
[Serializable]
public sealed class LagChangedEvent
{
    internal int cam;
    internal int can;
    internal int cao;
    internal int cap;
    internal int caq;

    public LagChangedEvent(int relId, int predActId, int succActId, int beforeLag, int afterLag)
    {
        this.cam = relId;
        this.can = predActId;
        this.cao = succActId;
        this.cap = beforeLag;
        this.caq = afterLag;
    }

    public int relId => cam;

    public int predActId => can;

    public int succActId => cao;

    public int beforeLag => cap;

    public int afterLag => caq;
}

/// <summary>
/// A WBS node added (isAdded) or removed.
/// </summary>
[Serializable]
public sealed class WbsNodeAddedOrRemovedEvent
{
    internal int car;
    internal int cas;
    internal bool cat;

    public WbsNodeAddedOrRemovedEvent(int wbsNode, int snapshotId, bool isAdded)
    {
        this.car = wbsNode;
        this.cas = snapshotId;
        this.cat = isAdded;
    }

    public int wbsNode => car;

    public int snapshotId => cas;

    public bool isAdded => cat;

    internal bool vwc => cat;
}

/// <summary>
/// A WBS node renamed; the names are indices into the unified WBS names.
/// </summary>
[Serializable]
public sealed class WbsNodeNameChangedEvent
{
    internal int cau;
    internal int cav;
    internal int caw;

    public WbsNodeNameChangedEvent(int wbsNode, int beforeName, int afterName)
    {
        this.cau = wbsNode;
        this.cav = beforeName;
        this.caw = afterName;
    }

    public int wbsNode => cau;

    public int beforeName => cav;

    public int afterName => caw;
}

[Serializable]
public sealed class StartToStartLagModeChangedEvent
{
    internal Drarotro.StartToStartLagMode cax;
    internal Drarotro.StartToStartLagMode cay;

    public StartToStartLagModeChangedEvent(Drarotro.StartToStartLagMode beforeMode, Drarotro.StartToStartLagMode afterMode)
    {
        this.cax = beforeMode;
        this.cay = afterMode;
    }

    public Drarotro.StartToStartLagMode beforeMode => cax;

    public Drarotro.StartToStartLagMode afterMode => cay;
}

/// <summary>
/// External relationships switched on or off; the counts are the after snapshot's activities with
/// external predecessors and with external successors.
/// </summary>
[Serializable]
public sealed class AreExternalRelationshipsActiveChangedEvent
{
    internal bool caz;
    internal bool cba;
    internal int cbb;
    internal int cbc;

    public AreExternalRelationshipsActiveChangedEvent(bool beforeActive, bool afterActive, int predecessorCount, int successorCount)
    {
        this.caz = beforeActive;
        this.cba = afterActive;
        this.cbb = predecessorCount;
        this.cbc = successorCount;
    }

    public bool beforeActive => caz;

    public bool afterActive => cba;

    public int predecessorCount => cbb;

    public int successorCount => cbc;
}

[Serializable]
public sealed class ProgressedSchedulingModeChangedEvent
{
    internal Drarotro.ProgressedSchedulingMode cbd;
    internal Drarotro.ProgressedSchedulingMode cbe;

    public ProgressedSchedulingModeChangedEvent(Drarotro.ProgressedSchedulingMode beforeMode, Drarotro.ProgressedSchedulingMode afterMode)
    {
        this.cbd = beforeMode;
        this.cbe = afterMode;
    }

    public Drarotro.ProgressedSchedulingMode beforeMode => cbd;

    public Drarotro.ProgressedSchedulingMode afterMode => cbe;
}

[Serializable]
public sealed class LagCalendarModeChangedEvent
{
    internal Drarotro.LagCalendarMode cbf;
    internal Drarotro.LagCalendarMode cbg;

    public LagCalendarModeChangedEvent(Drarotro.LagCalendarMode beforeMode, Drarotro.LagCalendarMode afterMode)
    {
        this.cbf = beforeMode;
        this.cbg = afterMode;
    }

    public Drarotro.LagCalendarMode beforeMode => cbf;

    public Drarotro.LagCalendarMode afterMode => cbg;
}

[Serializable]
public sealed class ProjectDefaultCalendarChangedEvent
{
    internal FSharpValueOption<int> cbh;
    internal FSharpValueOption<int> cbi;

    public ProjectDefaultCalendarChangedEvent(FSharpValueOption<int> beforeCalendarId, FSharpValueOption<int> afterCalendarId)
    {
        this.cbh = beforeCalendarId;
        this.cbi = afterCalendarId;
    }

    public FSharpValueOption<int> beforeCalendarId => cbh;

    public FSharpValueOption<int> afterCalendarId => cbi;
}

/// <summary>
/// Two values of one thing, after and before.
/// </summary>
[Serializable]
public sealed class Pair<T1, T2>
{
    internal T1 _after;
    internal T2 _before;

    public Pair(T1 after, T2 before)
    {
        this._after = after;
        this._before = before;
    }

    public T1 after => _after;

    public T2 before => _before;
}

/// <summary>
/// How one external relationship of an activity changed. Tags: 0 added, 1 removed, 2 modified.
/// </summary>
[Serializable]
public abstract class ExternalRelationshipChange
{
    internal readonly int _tag;

    internal ExternalRelationshipChange(int tag)
    {
        _tag = tag;
    }

    public int Tag => _tag;

    public bool IsExternalRelAdded => _tag == 0;

    public bool IsExternalRelRemoved => _tag == 1;

    public bool IsExternalRelModified => _tag == 2;

    public static ExternalRelationshipChange NewExternalRelAdded(Types.ExternalRelationshipWithDrivingDate item) => new ExternalRelAdded(item);

    public static ExternalRelationshipChange NewExternalRelRemoved(Types.ExternalRelationshipWithDrivingDate item) => new ExternalRelRemoved(item);

    public static ExternalRelationshipChange NewExternalRelModified(Pair<Types.ExternalRelationshipWithDrivingDate, Types.ExternalRelationshipWithDrivingDate> item) => new ExternalRelModified(item);

    [Serializable]
    public sealed class ExternalRelAdded : ExternalRelationshipChange
    {
        internal readonly Types.ExternalRelationshipWithDrivingDate item;

        internal ExternalRelAdded(Types.ExternalRelationshipWithDrivingDate item) : base(0) { this.item = item; }

        public Types.ExternalRelationshipWithDrivingDate Item => item;
    }

    [Serializable]
    public sealed class ExternalRelRemoved : ExternalRelationshipChange
    {
        internal readonly Types.ExternalRelationshipWithDrivingDate item;

        internal ExternalRelRemoved(Types.ExternalRelationshipWithDrivingDate item) : base(1) { this.item = item; }

        public Types.ExternalRelationshipWithDrivingDate Item => item;
    }

    /// <summary>
    /// The relationship as matched in the before and the after snapshot.
    /// </summary>
    [Serializable]
    public sealed class ExternalRelModified : ExternalRelationshipChange
    {
        internal readonly Pair<Types.ExternalRelationshipWithDrivingDate, Types.ExternalRelationshipWithDrivingDate> item;

        internal ExternalRelModified(Pair<Types.ExternalRelationshipWithDrivingDate, Types.ExternalRelationshipWithDrivingDate> item) : base(2) { this.item = item; }

        public Pair<Types.ExternalRelationshipWithDrivingDate, Types.ExternalRelationshipWithDrivingDate> Item => item;
    }
}

/// <summary>
/// Every change between two snapshots: the structure change batches and the events of each kind.
/// Five are project settings, present only when the setting differs.
/// </summary>
[Serializable]
public sealed class DiffedSnapshots
{
    internal int cbn;
    internal Types.ScheduleSnapshot cbo;
    internal Types.ScheduleSnapshot cbp;
    internal ScheduleStructure.StructureChangeBatch[] cbq;
    internal CalendarEditedEvent[] cbr;
    internal ActivityStartedEvent[] cbs;
    internal ActivityFinishedEvent[] cbt;
    internal ActivityIrregularStartEvent[] cbu;
    internal ActivityIrregularFinishEvent[] cbv;
    internal ActivityIrregularStartEvent[] cbw;
    internal ActivityIrregularFinishEvent[] cbx;
    internal ActivityCalendarReassignedEvent[] cby;
    internal ActivityTypeChangedEvent[] cbz;
    internal ConstraintChangedEvent[] cca;
    internal ActualStartImproperlyChangedEvent[] ccb;
    internal ActualFinishImproperlyChangedEvent[] ccc;
    internal SuspendResumeChangedEvent[] ccd;
    internal ActivityExternalEarlyStartChangedEvent[] cce;
    internal ActivityExternalPredecessorModifiedEvent[] ccf;
    internal ActivityExternalSuccessorModifiedEvent[] ccg;
    internal ActivityWbsNodeChangedEvent[] cch;
    internal ActivityNameChangedEvent[] cci;
    internal LagChangedEvent[] ccj;
    internal WbsNodeAddedOrRemovedEvent[] cck;
    internal WbsNodeNameChangedEvent[] ccl;
    internal FSharpValueOption<StartToStartLagModeChangedEvent> ccm;
    internal FSharpValueOption<AreExternalRelationshipsActiveChangedEvent> ccn;
    internal FSharpValueOption<ProgressedSchedulingModeChangedEvent> cco;
    internal FSharpValueOption<LagCalendarModeChangedEvent> ccp;
    internal FSharpValueOption<ProjectDefaultCalendarChangedEvent> ccq;

    public DiffedSnapshots(int id, Types.ScheduleSnapshot before, Types.ScheduleSnapshot after,
        ScheduleStructure.StructureChangeBatch[] changes,
        CalendarEditedEvent[] calendarsEdited,
        ActivityStartedEvent[] startedActivities,
        ActivityFinishedEvent[] finishedActivities,
        ActivityIrregularStartEvent[] irregularActivityStarts,
        ActivityIrregularFinishEvent[] irregularActivityEnds,
        ActivityIrregularStartEvent[] irregularActivityProspectiveStarts,
        ActivityIrregularFinishEvent[] irregularActivityProspectiveEnds,
        ActivityCalendarReassignedEvent[] calendarsReassigned,
        ActivityTypeChangedEvent[] activityTypesChanged,
        ConstraintChangedEvent[] constraintsChanged,
        ActualStartImproperlyChangedEvent[] actualStartsImproperlyChanged,
        ActualFinishImproperlyChangedEvent[] actualFinishesImproperlyChanged,
        SuspendResumeChangedEvent[] suspendResumeChanged,
        ActivityExternalEarlyStartChangedEvent[] externalEarlyStartChanged,
        ActivityExternalPredecessorModifiedEvent[] externalRelationshipsModified,
        ActivityExternalSuccessorModifiedEvent[] externalOutgoingRelationshipsModified,
        ActivityWbsNodeChangedEvent[] wbsNodeChanged,
        ActivityNameChangedEvent[] nameChanged,
        LagChangedEvent[] lagChanged,
        WbsNodeAddedOrRemovedEvent[] wbsNodesAddedOrRemoved,
        WbsNodeNameChangedEvent[] wbsNodeNamesChanged,
        FSharpValueOption<StartToStartLagModeChangedEvent> startToStartLagModeChanged,
        FSharpValueOption<AreExternalRelationshipsActiveChangedEvent> externalRelationshipsChanged,
        FSharpValueOption<ProgressedSchedulingModeChangedEvent> progressedSchedulingModeChanged,
        FSharpValueOption<LagCalendarModeChangedEvent> lagCalendarModeChanged,
        FSharpValueOption<ProjectDefaultCalendarChangedEvent> defaultCalendarChanged,
        ForecastDurationChangedEvent[] forecastDurationsChanged)
    {
        this.cbn = id;
        this.cbo = before;
        this.cbp = after;
        this.cbq = changes;
        this.cbr = calendarsEdited;
        this.cbs = startedActivities;
        this.cbt = finishedActivities;
        this.cbu = irregularActivityStarts;
        this.cbv = irregularActivityEnds;
        this.cbw = irregularActivityProspectiveStarts;
        this.cbx = irregularActivityProspectiveEnds;
        this.cby = calendarsReassigned;
        this.cbz = activityTypesChanged;
        this.cca = constraintsChanged;
        this.ccb = actualStartsImproperlyChanged;
        this.ccc = actualFinishesImproperlyChanged;
        this.ccd = suspendResumeChanged;
        this.cce = externalEarlyStartChanged;
        this.ccf = externalRelationshipsModified;
        this.ccg = externalOutgoingRelationshipsModified;
        this.cch = wbsNodeChanged;
        this.cci = nameChanged;
        this.ccj = lagChanged;
        this.cck = wbsNodesAddedOrRemoved;
        this.ccl = wbsNodeNamesChanged;
        this.ccm = startToStartLagModeChanged;
        this.ccn = externalRelationshipsChanged;
        this.cco = progressedSchedulingModeChanged;
        this.ccp = lagCalendarModeChanged;
        this.ccq = defaultCalendarChanged;
        this.forecastDurationsChanged = forecastDurationsChanged;
    }

    public int id => cbn;

    public Types.ScheduleSnapshot before => cbo;

    public Types.ScheduleSnapshot after => cbp;

    public ScheduleStructure.StructureChangeBatch[] changes => cbq;

    public CalendarEditedEvent[] calendarsEdited => cbr;

    public ActivityStartedEvent[] startedActivities => cbs;

    public ActivityFinishedEvent[] finishedActivities => cbt;

    public ActivityIrregularStartEvent[] irregularActivityStarts => cbu;

    public ActivityIrregularFinishEvent[] irregularActivityEnds => cbv;

    public ActivityIrregularStartEvent[] irregularActivityProspectiveStarts => cbw;

    public ActivityIrregularFinishEvent[] irregularActivityProspectiveEnds => cbx;

    public ActivityCalendarReassignedEvent[] calendarsReassigned => cby;

    public ActivityTypeChangedEvent[] activityTypesChanged => cbz;

    public ConstraintChangedEvent[] constraintsChanged => cca;

    public ActualStartImproperlyChangedEvent[] actualStartsImproperlyChanged => ccb;

    public ActualFinishImproperlyChangedEvent[] actualFinishesImproperlyChanged => ccc;

    public SuspendResumeChangedEvent[] suspendResumeChanged => ccd;

    public ActivityExternalEarlyStartChangedEvent[] externalEarlyStartChanged => cce;

    public ActivityExternalPredecessorModifiedEvent[] externalRelationshipsModified => ccf;

    public ActivityExternalSuccessorModifiedEvent[] externalOutgoingRelationshipsModified => ccg;

    public ActivityWbsNodeChangedEvent[] wbsNodeChanged => cch;

    public ActivityNameChangedEvent[] nameChanged => cci;

    public LagChangedEvent[] lagChanged => ccj;

    public WbsNodeAddedOrRemovedEvent[] wbsNodesAddedOrRemoved => cck;

    public WbsNodeNameChangedEvent[] wbsNodeNamesChanged => ccl;

    public FSharpValueOption<StartToStartLagModeChangedEvent> startToStartLagModeChanged => ccm;

    public FSharpValueOption<AreExternalRelationshipsActiveChangedEvent> externalRelationshipsChanged => ccn;

    public FSharpValueOption<ProgressedSchedulingModeChangedEvent> progressedSchedulingModeChanged => cco;

    public FSharpValueOption<LagCalendarModeChangedEvent> lagCalendarModeChanged => ccp;

    public FSharpValueOption<ProjectDefaultCalendarChangedEvent> defaultCalendarChanged => ccq;

    public ForecastDurationChangedEvent[] forecastDurationsChanged { get; }
}
