/*
 * Defines the record types that each describe one change between a before and an after schedule
 * snapshot, and DiffedSnapshots, which gathers arrays of them with both snapshots and an id. Each
 * event class keeps its values in internal fields that its constructor sets once, and exposes them
 * through get-only properties. Code in this assembly can still write those fields, while outside
 * callers can only read them. ExternalRelationshipChange is a three-case union picked by an
 * integer tag, and only this assembly can extend it. The external predecessor and early-start
 * events carry its cases, and Pair holds the two sides of a modified relationship.
 */
using System;
using Microsoft.FSharp.Core;

namespace Da;

// The change events that DelayCalculation.diff builds between two snapshots, and DiffedSnapshots
// that carries them. Dates are minutes from the dataset's base date; Int32.MaxValue or ValueNone
// means no date. Fields read under a short generated name are declared under that name.

/// <summary>
/// A calendar whose version differs between the snapshots: the version id and processed
/// calendar id (processedId) on each side.
/// </summary>
[Serializable]
public sealed class CalendarEditedEvent
{
    /// <summary>
    /// _calendarIdx names the calendar itself. The four fields after it pair a version index with a
    /// processed index, first for the before side and then for the after side.
    /// </summary>
    internal int _calendarIdx;
    internal int _prevVIdx;
    internal int _prevProcessedIdx;
    internal int _currVIdx;
    internal int _currProcessedIdx;

    /// <summary>
    /// All five arguments are ints, so a call that swaps a version index with a processed index
    /// still compiles. Keep the order: calendar, before version, before processed, after version,
    /// after processed.
    /// </summary>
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
    /// <summary>
    /// bxq packs two values into one int: the low 31 bits hold the activity index and the sign bit
    /// holds the irregular flag.
    /// </summary>
    internal int bxq;
    internal int _date;

    /// <summary>
    /// The activity must lie in 0..Int32.MaxValue, because a negative index already has its sign
    /// bit set and would read back as irregular even when isIrregular is false. Example: activity 5
    /// with isIrregular true stores 5 | Int32.MinValue = -2147483643.
    /// </summary>
    public ActivityStartedEvent(int activity, int date, bool isIrregular)
    {
        this.bxq = isIrregular ? activity | int.MinValue : activity;
        this._date = date;
    }

    /// <summary>
    /// Masking with Int32.MaxValue clears the sign bit, so a stored -2147483643 reads back as
    /// activity 5, and an unflagged 5 stays 5.
    /// </summary>
    public int activity => bxq & int.MaxValue;

    public int date => _date;

    /// <summary>
    /// A set sign bit makes the stored int negative, and this test reads exactly that. Only the OR
    /// in the constructor sets the bit.
    /// </summary>
    public bool isIrregular => bxq < 0;
}

/// <summary>
/// An actual finish reported in the period. isIrregular marks a finish re-reported from irregular
/// actuals; it is kept in the sign bit of the activity.
/// </summary>
[Serializable]
public sealed class ActivityFinishedEvent
{
    /// <summary>
    /// bxs uses the same packing as ActivityStartedEvent.bxq: the activity sits in the low 31 bits
    /// and the irregular flag in the sign bit.
    /// </summary>
    internal int bxs;
    internal int _date;

    /// <summary>
    /// The same precondition holds here: the activity must lie in 0..Int32.MaxValue. For activity
    /// 12 with isIrregular false, the stored value is plain 12.
    /// </summary>
    public ActivityFinishedEvent(int activity, int date, bool isIrregular)
    {
        this.bxs = isIrregular ? activity | int.MinValue : activity;
        this._date = date;
    }

    /// <summary>
    /// For activity 12 with isIrregular true, the stored value is 12 | Int32.MinValue =
    /// -2147483636, and masking it returns 12.
    /// </summary>
    public int activity => bxs & int.MaxValue;

    public int date => _date;

    /// <summary>
    /// The flag comes back only from the sign bit, so the stored -2147483636 gives isIrregular true
    /// while activity still reads 12.
    /// </summary>
    public bool isIrregular => bxs < 0;
}

/// <summary>
/// An actual start moved outside the regular pattern: beforeDate is the before snapshot's start,
/// and the event moves it from fromDate to toDate.
/// </summary>
[Serializable]
public sealed class ActivityIrregularStartEvent
{
    /// <summary>
    /// beforeDate keeps the before snapshot's start apart from fromDate, so a consumer can see both
    /// the original start and the point this move begins at when the two differ.
    /// </summary>
    internal int _activity;
    internal int _beforeDate;
    internal int _fromDate;
    internal int _toDate;

    /// <summary>
    /// Three of the four arguments are int dates in a row (beforeDate, fromDate, toDate), so
    /// putting two of them in each other's place compiles without any warning.
    /// </summary>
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
    /// <summary>
    /// The field layout mirrors ActivityIrregularStartEvent one for one, so code handling starts
    /// and finishes can treat both alike. DiffedSnapshots keeps both a regular and a prospective
    /// array of each.
    /// </summary>
    internal int _activity;
    internal int _beforeDate;
    internal int _fromDate;
    internal int _toDate;

    /// <summary>
    /// Keep the argument order activity, beforeDate, fromDate, toDate, the same as the start event,
    /// since all four are ints.
    /// </summary>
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
    /// <summary>
    /// In both the fields and the constructor, the activity index comes first and the before
    /// calendar index comes before the after one.
    /// </summary>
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

/// <summary>
/// Records an activity whose Drarotro.ActivityType differs between the snapshots, together with a
/// snapshot id and the activity index.
/// </summary>
[Serializable]
public sealed class ActivityTypeChangedEvent
{
    /// <summary>
    /// The constructor stores _snapshotId as given, separately from DiffedSnapshots.id.
    /// </summary>
    internal int _snapshotId;
    internal int _activity;
    internal Drarotro.ActivityType _beforeType;
    internal Drarotro.ActivityType _afterType;

    /// <summary>
    /// beforeType and afterType share a type, so their order in the call decides which side each
    /// value lands on.
    /// </summary>
    public ActivityTypeChangedEvent(int snapshotId, int activity, Drarotro.ActivityType beforeType, Drarotro.ActivityType afterType)
    {
        this._snapshotId = snapshotId;
        this._activity = activity;
        this._beforeType = beforeType;
        this._afterType = afterType;
    }

    public int snapshotId => _snapshotId;

    public int activity => _activity;

    public Drarotro.ActivityType beforeType => _beforeType;

    public Drarotro.ActivityType afterType => _afterType;
}

/// <summary>
/// A constraint change. Each side carries the constraint and its packed form from
/// Drarotro.Helpers.mapActivityConstraint.
/// </summary>
[Serializable]
public sealed class ConstraintChangedEvent
{
    /// <summary>
    /// Each side pairs a Drarotro.ActivityConstraint with one int whose name joins a constraint
    /// date and mustCalcPhysPcOnFin. The packing of that int is decided elsewhere, so decode it
    /// only with the same mapping that produced it.
    /// </summary>
    internal int _activity;
    internal Drarotro.ActivityConstraint _previousActivityConstraint;
    internal int _previousConstraintDate_mustCalcPhysPcOnFin;
    internal Drarotro.ActivityConstraint _newActivityConstraint;
    internal int _latestConstraintDate_mustCalcPhysPcOnFin;

    /// <summary>
    /// The after-side int is named latestConstraintDate_mustCalcPhysPcOnFin, not a "new" name. The
    /// order is previous constraint, previous int, new constraint, latest int.
    /// </summary>
    public ConstraintChangedEvent(int activity, Drarotro.ActivityConstraint previousActivityConstraint, int previousConstraintDate_mustCalcPhysPcOnFin,
        Drarotro.ActivityConstraint newActivityConstraint, int latestConstraintDate_mustCalcPhysPcOnFin)
    {
        this._activity = activity;
        this._previousActivityConstraint = previousActivityConstraint;
        this._previousConstraintDate_mustCalcPhysPcOnFin = previousConstraintDate_mustCalcPhysPcOnFin;
        this._newActivityConstraint = newActivityConstraint;
        this._latestConstraintDate_mustCalcPhysPcOnFin = latestConstraintDate_mustCalcPhysPcOnFin;
    }

    public int activity => _activity;

    public Drarotro.ActivityConstraint previousActivityConstraint => _previousActivityConstraint;

    public int previousConstraintDate_mustCalcPhysPcOnFin => _previousConstraintDate_mustCalcPhysPcOnFin;

    public Drarotro.ActivityConstraint newActivityConstraint => _newActivityConstraint;

    public int latestConstraintDate_mustCalcPhysPcOnFin => _latestConstraintDate_mustCalcPhysPcOnFin;
}

/// <summary>
/// An actual start changed in a way not taken as progress; afterStartDay is the new start.
/// </summary>
[Serializable]
public sealed class ActualStartImproperlyChangedEvent
{
    /// <summary>
    /// Only the after side of the start is kept, as a value option. There is no before value,
    /// unlike the finish counterpart.
    /// </summary>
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

/// <summary>
/// Finish counterpart of ActualStartImproperlyChangedEvent. It also keeps the before finish, so
/// both sides are available and either one may be ValueNone.
/// </summary>
[Serializable]
public sealed class ActualFinishImproperlyChangedEvent
{
    internal int _snapshotId;
    internal int _activityIdx;
    internal FSharpValueOption<int> _beforeFinishDay;
    internal FSharpValueOption<int> _afterFinishDay;

    /// <summary>
    /// beforeFinishDay and afterFinishDay are both FSharpValueOption&lt;int&gt;, so swapping them
    /// in a call compiles unnoticed.
    /// </summary>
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
    /// <summary>
    /// Every date here is a value option, so suspend and resume can each be missing independently
    /// on either side.
    /// </summary>
    internal int _activityOid;
    internal FSharpValueOption<int> _previousSuspendDate;
    internal FSharpValueOption<int> _previousResumeDate;
    internal FSharpValueOption<int> _currentSuspendDate;
    internal FSharpValueOption<int> _currentResumeDate;

    /// <summary>
    /// The argument order is activity, previous suspend, previous resume, current suspend, current
    /// resume; the four dates share one type.
    /// </summary>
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

    /// <summary>
    /// newSuspendDate returns the same field as currentSuspendDate, so the two names always agree.
    /// The previous dates have no such alias.
    /// </summary>
    public FSharpValueOption<int> newSuspendDate => _currentSuspendDate;

    /// <summary>
    /// Like newSuspendDate, this aliases the after-side field; both getters read _currentResumeDate
    /// directly.
    /// </summary>
    public FSharpValueOption<int> newResumeDate => _currentResumeDate;
}

/// <summary>
/// An activity's external early start, before and after, with the external relationship changes
/// and the unchanged relationships of the activity.
/// </summary>
[Serializable]
public sealed class ActivityExternalEarlyStartChangedEvent
{
    /// <summary>
    /// Two kinds of before/after early start are kept: the
    /// Drarotro.Scheduling.ExternalEarlyStartDate options and the explicit int options. Each may be
    /// ValueNone on either side.
    /// </summary>
    internal int _activity;
    internal FSharpValueOption<Drarotro.Scheduling.ExternalEarlyStartDate> _beforeEarlyStart;
    internal FSharpValueOption<Drarotro.Scheduling.ExternalEarlyStartDate> _afterEarlyStart;
    internal FSharpValueOption<int> _beforeExplicitEarlyStart;
    internal FSharpValueOption<int> _afterExplicitEarlyStart;
    /// <summary>
    /// The constructor stores these arrays as given, and the getters return the same references, so
    /// a change made to an element after construction shows through this event.
    /// </summary>
    internal ExternalRelationshipChange[] _relationshipChanges;
    internal Types.ExternalRelationshipWithDrivingDate[] _unchangedRelationships;
    /// <summary>
    /// Each event records whether external relationships were active in each snapshot. It can
    /// therefore be read without DiffedSnapshots.externalRelationshipsChanged, which is absent when
    /// that setting did not differ.
    /// </summary>
    internal bool _beforeExternalRelationshipsActive;
    internal bool _afterExternalRelationshipsActive;

    /// <summary>
    /// This takes nine positional arguments, and several neighbours share a type: two
    /// ExternalEarlyStartDate options, two int options and two bools. A wrong order puts values on
    /// the wrong side without a compile error.
    /// </summary>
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
    /// <summary>
    /// _changeDetails holds a single ExternalRelationshipChange case, so one event describes one
    /// predecessor change. The two forecast dates are the activity's before and after values, and
    /// either may be ValueNone.
    /// </summary>
    internal int _activityOid;
    internal ExternalRelationshipChange _changeDetails;
    internal FSharpValueOption<int> _previousForecastDate;
    internal FSharpValueOption<int> _currentForecastDate;
    internal bool _isResolved;

    /// <summary>
    /// The forecast dates come after changeDetails and before isResolved. Both are
    /// FSharpValueOption&lt;int&gt;, so their order in the call matters.
    /// </summary>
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
    /// <summary>
    /// Successor events keep only the change and isResolved; they carry no forecast dates, unlike
    /// ActivityExternalPredecessorModifiedEvent.
    /// </summary>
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
    /// <summary>
    /// fromId and toId are both unified node ids, so they can be compared directly without mapping
    /// each snapshot's own ids.
    /// </summary>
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
    /// <summary>
    /// beforeName and afterName are indices, not text. Look them up in the unified activity names
    /// to get the strings.
    /// </summary>
    internal int _activity;
    internal int _beforeName;
    internal int _afterName;

    public ActivityNameChangedEvent(int activity, int beforeName, int afterName)
    {
        this._activity = activity;
        this._beforeName = beforeName;
        this._afterName = afterName;
    }

    public int activity => _activity;

    public int beforeName => _beforeName;

    public int afterName => _afterName;
}

/// <summary>
/// A relationship's lag changed, with the unified relationship id and its two activities.
/// </summary>
[Serializable]
public sealed class LagChangedEvent
{
    internal int _relId;
    internal int _predActId;
    internal int _succActId;
    internal int _beforeLag;
    internal int _afterLag;

    /// <summary>
    /// All five arguments are ints, in the order relId, predActId, succActId, beforeLag, afterLag,
    /// so a swap compiles silently.
    /// </summary>
    public LagChangedEvent(int relId, int predActId, int succActId, int beforeLag, int afterLag)
    {
        this._relId = relId;
        this._predActId = predActId;
        this._succActId = succActId;
        this._beforeLag = beforeLag;
        this._afterLag = afterLag;
    }

    public int relId => _relId;

    public int predActId => _predActId;

    public int succActId => _succActId;

    public int beforeLag => _beforeLag;

    public int afterLag => _afterLag;
}

/// <summary>
/// A WBS node added (isAdded) or removed.
/// </summary>
[Serializable]
public sealed class WbsNodeAddedOrRemovedEvent
{
    /// <summary>
    /// One class covers both directions, with isAdded telling them apart. snapshotId stores the
    /// snapshot id passed in.
    /// </summary>
    internal int _wbsNode;
    internal int _snapshotId;
    internal bool _isAdded;

    public WbsNodeAddedOrRemovedEvent(int wbsNode, int snapshotId, bool isAdded)
    {
        this._wbsNode = wbsNode;
        this._snapshotId = snapshotId;
        this._isAdded = isAdded;
    }

    public int wbsNode => _wbsNode;

    public int snapshotId => _snapshotId;

    public bool isAdded => _isAdded;
}

/// <summary>
/// A WBS node renamed; the names are indices into the unified WBS names.
/// </summary>
[Serializable]
public sealed class WbsNodeNameChangedEvent
{
    /// <summary>
    /// As with activity names, beforeName and afterName are indices into the unified WBS names, not
    /// strings.
    /// </summary>
    internal int _wbsNode;
    internal int _beforeName;
    internal int _afterName;

    public WbsNodeNameChangedEvent(int wbsNode, int beforeName, int afterName)
    {
        this._wbsNode = wbsNode;
        this._beforeName = beforeName;
        this._afterName = afterName;
    }

    public int wbsNode => _wbsNode;

    public int beforeName => _beforeName;

    public int afterName => _afterName;
}

/// <summary>
/// A project setting with before and after modes. DiffedSnapshots holds at most one of these,
/// wrapped in a value option.
/// </summary>
[Serializable]
public sealed class StartToStartLagModeChangedEvent
{
    internal Drarotro.StartToStartLagMode _beforeMode;
    internal Drarotro.StartToStartLagMode _afterMode;

    public StartToStartLagModeChangedEvent(Drarotro.StartToStartLagMode beforeMode, Drarotro.StartToStartLagMode afterMode)
    {
        this._beforeMode = beforeMode;
        this._afterMode = afterMode;
    }

    public Drarotro.StartToStartLagMode beforeMode => _beforeMode;

    public Drarotro.StartToStartLagMode afterMode => _afterMode;
}

/// <summary>
/// External relationships switched on or off; the counts are the after snapshot's activities with
/// external predecessors and with external successors.
/// </summary>
[Serializable]
public sealed class AreExternalRelationshipsActiveChangedEvent
{
    /// <summary>
    /// The two counts describe the after snapshot only, so they do not say how many such activities
    /// the before snapshot had.
    /// </summary>
    internal bool _beforeActive;
    internal bool _afterActive;
    internal int _predecessorCount;
    internal int _successorCount;

    public AreExternalRelationshipsActiveChangedEvent(bool beforeActive, bool afterActive, int predecessorCount, int successorCount)
    {
        this._beforeActive = beforeActive;
        this._afterActive = afterActive;
        this._predecessorCount = predecessorCount;
        this._successorCount = successorCount;
    }

    public bool beforeActive => _beforeActive;

    public bool afterActive => _afterActive;

    public int predecessorCount => _predecessorCount;

    public int successorCount => _successorCount;
}

/// <summary>
/// A project setting: the progressed scheduling mode on each side. DiffedSnapshots holds at most
/// one, in a value option.
/// </summary>
[Serializable]
public sealed class ProgressedSchedulingModeChangedEvent
{
    internal Drarotro.ProgressedSchedulingMode _beforeMode;
    internal Drarotro.ProgressedSchedulingMode _afterMode;

    public ProgressedSchedulingModeChangedEvent(Drarotro.ProgressedSchedulingMode beforeMode, Drarotro.ProgressedSchedulingMode afterMode)
    {
        this._beforeMode = beforeMode;
        this._afterMode = afterMode;
    }

    public Drarotro.ProgressedSchedulingMode beforeMode => _beforeMode;

    public Drarotro.ProgressedSchedulingMode afterMode => _afterMode;
}

/// <summary>
/// A project setting: the lag calendar mode on each side. DiffedSnapshots holds at most one, in a
/// value option.
/// </summary>
[Serializable]
public sealed class LagCalendarModeChangedEvent
{
    internal Drarotro.LagCalendarMode _beforeMode;
    internal Drarotro.LagCalendarMode _afterMode;

    public LagCalendarModeChangedEvent(Drarotro.LagCalendarMode beforeMode, Drarotro.LagCalendarMode afterMode)
    {
        this._beforeMode = beforeMode;
        this._afterMode = afterMode;
    }

    public Drarotro.LagCalendarMode beforeMode => _beforeMode;

    public Drarotro.LagCalendarMode afterMode => _afterMode;
}

/// <summary>
/// Both sides are value options, so a change from no default calendar id to one, or the reverse,
/// can be expressed.
/// </summary>
[Serializable]
public sealed class ProjectDefaultCalendarChangedEvent
{
    internal FSharpValueOption<int> _beforeCalendarId;
    internal FSharpValueOption<int> _afterCalendarId;

    public ProjectDefaultCalendarChangedEvent(FSharpValueOption<int> beforeCalendarId, FSharpValueOption<int> afterCalendarId)
    {
        this._beforeCalendarId = beforeCalendarId;
        this._afterCalendarId = afterCalendarId;
    }

    public FSharpValueOption<int> beforeCalendarId => _beforeCalendarId;

    public FSharpValueOption<int> afterCalendarId => _afterCalendarId;
}

/// <summary>
/// Two values of one thing, after and before.
/// </summary>
[Serializable]
public sealed class Pair<T1, T2>
{
    /// <summary>
    /// The fields and the constructor take after first and before second, the reverse of the
    /// before-then-after order used elsewhere in this file. new Pair(x, y) makes x the after value
    /// and y the before value.
    /// </summary>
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
    /// <summary>
    /// Each nested case fixes _tag (0, 1 or 2) through the base constructor, and the readonly field
    /// never changes, so Tag and the Is* checks match the runtime type.
    /// </summary>
    internal readonly int _tag;

    /// <summary>
    /// The constructor is internal, so only this assembly can derive from this class. The three
    /// nested sealed classes are the cases the Tag checks expect.
    /// </summary>
    internal ExternalRelationshipChange(int tag)
    {
        _tag = tag;
    }

    public int Tag => _tag;

    public bool IsExternalRelAdded => _tag == 0;

    public bool IsExternalRelRemoved => _tag == 1;

    public bool IsExternalRelModified => _tag == 2;

    /// <summary>
    /// The factories return the base type. Callers test Tag or an Is* flag, or type-test against a
    /// nested class, before reading Item.
    /// </summary>
    public static ExternalRelationshipChange NewExternalRelAdded(Types.ExternalRelationshipWithDrivingDate item) => new ExternalRelAdded(item);

    public static ExternalRelationshipChange NewExternalRelRemoved(Types.ExternalRelationshipWithDrivingDate item) => new ExternalRelRemoved(item);

    /// <summary>
    /// Pair takes its after value first, so pass the after-snapshot relationship as the first
    /// argument.
    /// </summary>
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
        /// <summary>
        /// The readonly Pair keeps both matched relationships together, the after one in after and
        /// the before one in before.
        /// </summary>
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
    /// <summary>
    /// _id is stored as passed in; nothing here derives it from the snapshots.
    /// </summary>
    internal int _id;
    internal Types.ScheduleSnapshot _before;
    internal Types.ScheduleSnapshot _after;
    /// <summary>
    /// The structure change batches are kept apart from the typed event arrays that follow.
    /// </summary>
    internal ScheduleStructure.StructureChangeBatch[] _changes;
    internal CalendarEditedEvent[] _calendarsEdited;
    internal ActivityStartedEvent[] _startedActivities;
    internal ActivityFinishedEvent[] _finishedActivities;
    internal ActivityIrregularStartEvent[] _irregularActivityStarts;
    internal ActivityIrregularFinishEvent[] _irregularActivityEnds;
    /// <summary>
    /// The prospective arrays share their element types with _irregularActivityStarts and
    /// _irregularActivityEnds, so mixing them up compiles.
    /// </summary>
    internal ActivityIrregularStartEvent[] _irregularActivityProspectiveStarts;
    internal ActivityIrregularFinishEvent[] _irregularActivityProspectiveEnds;
    internal ActivityCalendarReassignedEvent[] _calendarsReassigned;
    internal ActivityTypeChangedEvent[] _activityTypesChanged;
    internal ConstraintChangedEvent[] _constraintsChanged;
    internal ActualStartImproperlyChangedEvent[] _actualStartsImproperlyChanged;
    internal ActualFinishImproperlyChangedEvent[] _actualFinishesImproperlyChanged;
    internal SuspendResumeChangedEvent[] _suspendResumeChanged;
    internal ActivityExternalEarlyStartChangedEvent[] _externalEarlyStartChanged;
    /// <summary>
    /// _externalRelationshipsModified holds predecessor events and
    /// _externalOutgoingRelationshipsModified holds successor events.
    /// </summary>
    internal ActivityExternalPredecessorModifiedEvent[] _externalRelationshipsModified;
    internal ActivityExternalSuccessorModifiedEvent[] _externalOutgoingRelationshipsModified;
    internal ActivityWbsNodeChangedEvent[] _wbsNodeChanged;
    internal ActivityNameChangedEvent[] _nameChanged;
    internal LagChangedEvent[] _lagChanged;
    internal WbsNodeAddedOrRemovedEvent[] _wbsNodesAddedOrRemoved;
    internal WbsNodeNameChangedEvent[] _wbsNodeNamesChanged;
    /// <summary>
    /// Each setting is a value option of a class. Check IsSome before reading Value.
    /// </summary>
    internal FSharpValueOption<StartToStartLagModeChangedEvent> _startToStartLagModeChanged;
    internal FSharpValueOption<AreExternalRelationshipsActiveChangedEvent> _externalRelationshipsChanged;
    internal FSharpValueOption<ProgressedSchedulingModeChangedEvent> _progressedSchedulingModeChanged;
    internal FSharpValueOption<LagCalendarModeChangedEvent> _lagCalendarModeChanged;
    internal FSharpValueOption<ProjectDefaultCalendarChangedEvent> _defaultCalendarChanged;

    /// <summary>
    /// There are thirty positional parameters, and neighbours such as the regular and prospective
    /// irregular arrays share a type, so an argument in the wrong slot compiles.
    /// forecastDurationsChanged comes last, after the five options.
    /// </summary>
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
        this._id = id;
        this._before = before;
        this._after = after;
        this._changes = changes;
        this._calendarsEdited = calendarsEdited;
        this._startedActivities = startedActivities;
        this._finishedActivities = finishedActivities;
        this._irregularActivityStarts = irregularActivityStarts;
        this._irregularActivityEnds = irregularActivityEnds;
        this._irregularActivityProspectiveStarts = irregularActivityProspectiveStarts;
        this._irregularActivityProspectiveEnds = irregularActivityProspectiveEnds;
        this._calendarsReassigned = calendarsReassigned;
        this._activityTypesChanged = activityTypesChanged;
        this._constraintsChanged = constraintsChanged;
        this._actualStartsImproperlyChanged = actualStartsImproperlyChanged;
        this._actualFinishesImproperlyChanged = actualFinishesImproperlyChanged;
        this._suspendResumeChanged = suspendResumeChanged;
        this._externalEarlyStartChanged = externalEarlyStartChanged;
        this._externalRelationshipsModified = externalRelationshipsModified;
        this._externalOutgoingRelationshipsModified = externalOutgoingRelationshipsModified;
        this._wbsNodeChanged = wbsNodeChanged;
        this._nameChanged = nameChanged;
        this._lagChanged = lagChanged;
        this._wbsNodesAddedOrRemoved = wbsNodesAddedOrRemoved;
        this._wbsNodeNamesChanged = wbsNodeNamesChanged;
        this._startToStartLagModeChanged = startToStartLagModeChanged;
        this._externalRelationshipsChanged = externalRelationshipsChanged;
        this._progressedSchedulingModeChanged = progressedSchedulingModeChanged;
        this._lagCalendarModeChanged = lagCalendarModeChanged;
        this._defaultCalendarChanged = defaultCalendarChanged;
        // forecastDurationsChanged is a get-only auto-property, so this constructor is the only
        // place it can be assigned.
        this.forecastDurationsChanged = forecastDurationsChanged;
    }

    public int id => _id;

    public Types.ScheduleSnapshot before => _before;

    public Types.ScheduleSnapshot after => _after;

    /// <summary>
    /// This and the other array getters return the stored array, not a copy, so element changes are
    /// visible to every reader of this object.
    /// </summary>
    public ScheduleStructure.StructureChangeBatch[] changes => _changes;

    public CalendarEditedEvent[] calendarsEdited => _calendarsEdited;

    public ActivityStartedEvent[] startedActivities => _startedActivities;

    public ActivityFinishedEvent[] finishedActivities => _finishedActivities;

    public ActivityIrregularStartEvent[] irregularActivityStarts => _irregularActivityStarts;

    public ActivityIrregularFinishEvent[] irregularActivityEnds => _irregularActivityEnds;

    public ActivityIrregularStartEvent[] irregularActivityProspectiveStarts => _irregularActivityProspectiveStarts;

    public ActivityIrregularFinishEvent[] irregularActivityProspectiveEnds => _irregularActivityProspectiveEnds;

    public ActivityCalendarReassignedEvent[] calendarsReassigned => _calendarsReassigned;

    public ActivityTypeChangedEvent[] activityTypesChanged => _activityTypesChanged;

    public ConstraintChangedEvent[] constraintsChanged => _constraintsChanged;

    public ActualStartImproperlyChangedEvent[] actualStartsImproperlyChanged => _actualStartsImproperlyChanged;

    public ActualFinishImproperlyChangedEvent[] actualFinishesImproperlyChanged => _actualFinishesImproperlyChanged;

    public SuspendResumeChangedEvent[] suspendResumeChanged => _suspendResumeChanged;

    public ActivityExternalEarlyStartChangedEvent[] externalEarlyStartChanged => _externalEarlyStartChanged;

    public ActivityExternalPredecessorModifiedEvent[] externalRelationshipsModified => _externalRelationshipsModified;

    public ActivityExternalSuccessorModifiedEvent[] externalOutgoingRelationshipsModified => _externalOutgoingRelationshipsModified;

    public ActivityWbsNodeChangedEvent[] wbsNodeChanged => _wbsNodeChanged;

    public ActivityNameChangedEvent[] nameChanged => _nameChanged;

    public LagChangedEvent[] lagChanged => _lagChanged;

    public WbsNodeAddedOrRemovedEvent[] wbsNodesAddedOrRemoved => _wbsNodesAddedOrRemoved;

    public WbsNodeNameChangedEvent[] wbsNodeNamesChanged => _wbsNodeNamesChanged;

    /// <summary>
    /// Reads ValueNone unless a start-to-start lag mode event was passed in, and the same holds for
    /// the four option getters below.
    /// </summary>
    public FSharpValueOption<StartToStartLagModeChangedEvent> startToStartLagModeChanged => _startToStartLagModeChanged;

    public FSharpValueOption<AreExternalRelationshipsActiveChangedEvent> externalRelationshipsChanged => _externalRelationshipsChanged;

    public FSharpValueOption<ProgressedSchedulingModeChangedEvent> progressedSchedulingModeChanged => _progressedSchedulingModeChanged;

    public FSharpValueOption<LagCalendarModeChangedEvent> lagCalendarModeChanged => _lagCalendarModeChanged;

    public FSharpValueOption<ProjectDefaultCalendarChangedEvent> defaultCalendarChanged => _defaultCalendarChanged;

    /// <summary>
    /// Unlike the other members, this property has no underscore field of its own and is read-only
    /// once the object is built.
    /// </summary>
    public ForecastDurationChangedEvent[] forecastDurationsChanged { get; }
}
