using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.FSharp.Core;

namespace Da.Shared
{
    // What the timeline's details pane shows of the selected node (TimelineDetails.getForNode in
    // Da), one record a kind of node or revision, and the callout the network draws for it. Dates
    // are local; durations in days are calendar days (minutes / 1440) unless named work days (wd).

    public static partial class Helpers
    {
        /// <summary>A shift as "8:00-12:00".</summary>
        public static string getNiceShiftTimeString(DateTime start, DateTime finish) => getNiceTimeString(start) + "-" + getNiceTimeString(finish);

        /// <summary>A date and time as "Mon, 8-Jan 8:00".</summary>
        public static string getNiceDateTimeString(DateTime dt) => dt.ToString("ddd, d-MMM ") + getNiceTimeString(dt);
    }

    /// <summary>The icon before an activity in a revision's details: none, the end of a chain, or a successor (with its link type).</summary>
    public enum IconMode { Null, End, Successor }

    public enum CalendarDiffShiftLabelType { NoChange, Add, Remove, NoLabelIcon }

    /// <summary>A shift, a change of shifts or a summary in a calendar revision's tree.</summary>
    [Serializable]
    public sealed record CalendarDiffShiftLabel(CalendarDiffShiftLabelType labelType, string label);

    public enum GeometryType { Node, Edge }

    public enum GeometrySubannotationIcon { ActivityTask }

    /// <summary>What a callout's row measures: the minutes it contributed (Contribution).</summary>
    [Serializable]
    public sealed record GeometrySubannotationMeasurement(double Contribution)
    {
        public static GeometrySubannotationMeasurement NewContribution(double contribution) => new(contribution);
    }

    [Serializable]
    public sealed record GeometrySubannotationItem(string label, GeometrySubannotationMeasurement measurement);

    [Serializable]
    public sealed record GeometrySubannotation(string code, string name, GeometrySubannotationIcon icon, GeometrySubannotationItem[] items);

    /// <summary>A callout at a node's or edge's position (id, type).</summary>
    [Serializable]
    public sealed record GeometryAnnotation(int id, GeometryType type, Point position, GeometrySubannotation[] subannotations);

    /// <summary>The callouts the network (renderingId) draws for a node of the timeline (calloutId), in the annotation set setId.</summary>
    [Serializable]
    public sealed record GeometryCalloutData(Guid renderingId, Guid setId, int calloutId, double barScalar, GeometryAnnotation[] annotations);

    public static class GeometryCalloutDataModule
    {
        public static GeometryCalloutData empty { get; } = new(Guid.Empty, Guid.Empty, -1, 0, System.Array.Empty<GeometryAnnotation>());
    }

    public partial interface ITimelineNodeDetails
    {
        /// <summary>The callout the network shows for the node; none by default.</summary>
        FSharpValueOption<GeometryCalloutData> CalloutData => FSharpValueOption<GeometryCalloutData>.ValueNone;
    }

    /// <summary>A details record with a callout (empty: none).</summary>
    [Serializable]
    public abstract record CalloutDetails(GeometryCalloutData callout) : ITimelineNodeDetails
    {
        public FSharpValueOption<GeometryCalloutData> CalloutData => ReferenceEquals(callout, GeometryCalloutDataModule.empty)
            ? FSharpValueOption<GeometryCalloutData>.ValueNone : FSharpValueOption<GeometryCalloutData>.NewValueSome(callout);
    }

    /// <summary>How the target finish moved in a span: pushed later, pulled earlier (progress and revision), net, in days.</summary>
    [Serializable]
    public sealed record TargetFinishMoves(DateTime initialTargetFinish, double pushedDays, double pulledDays, double revisionPushedDays, double revisionPulledDays, double netDays);

    [Serializable]
    public sealed record TimelinePeriodDetails(int periodNumber, DateTime dataDate, DateTime nextDataDate, bool projectFinishIsTarget, TargetFinishMoves moves, int revisionCount) : ITimelineNodeDetails;

    [Serializable]
    public sealed record PeriodBeginInstantDetails(int periodNumber, DateTime dataDate) : ITimelineNodeDetails;

    [Serializable]
    public sealed record HalfStepInstantDetails(int periodNumber, DateTime nextDataDate) : ITimelineNodeDetails;

    /// <summary>A progress interval: its span, and its first line (the target with the push/pull summary).</summary>
    [Serializable]
    public sealed record ProgressIntervalDetails(int periodNumber, DateTime start, DateTime finish, bool projectFinishIsTarget, TargetFinishMoves moves, object line1) : ITimelineNodeDetails;

    [Serializable]
    public sealed record EngineEventDetails(int periodNumber, DateTime start, DateTime finish, bool projectFinishIsTarget, TargetFinishMoves moves, object[] activities) : ITimelineNodeDetails;

    /// <summary>The actual starts and finishes set at an instant (their activities' data contexts).</summary>
    [Serializable]
    public sealed record ProgressActualsEventDetails(int periodNumber, DateTime instant, bool projectFinishIsTarget, TargetFinishMoves moves, object[] startedActivities, object[] finishedActivities) : ITimelineNodeDetails;

    [Serializable]
    public sealed record ImproperProgressActualsEventDetails(int periodNumber, bool isPastActuals, bool projectFinishIsTarget, int count, TargetFinishMoves moves) : ITimelineNodeDetails;

    [Serializable]
    public sealed record DurationAdjustmentsEventDetails(int periodNumber, bool projectFinishIsTarget, int count, TargetFinishMoves moves) : ITimelineNodeDetails;

    [Serializable]
    public sealed record ImproperProgressActualsGroupDetails(int periodNumber, bool isPastActuals, bool isStarts, int count) : ITimelineNodeDetails;

    [Serializable]
    public sealed record ImproperProgressActualDetails(object activity, bool isPastActuals, bool isStart, DateTime? newDate, DateTime? origDate, GeometryCalloutData callout) : CalloutDetails(callout);

    [Serializable]
    public sealed record DurationAdjustmentDetails(object activity, double beforeHours, double beforeWorkDays, double afterHours, double afterWorkDays, GeometryCalloutData callout) : CalloutDetails(callout);

    /// <summary>
    /// The schedule revision: the period and the next (-1: none), the data dates, the target
    /// finish before progress, after progress (moved by progressDays) and after the revision
    /// (moved by revisionDays), the revisions' count and the reason.
    /// </summary>
    [Serializable]
    public sealed record ScheduleRevisedEventDetails(int periodNumber, int nextPeriodNumber, DateTime dataDate, DateTime nextDataDate, bool projectFinishIsTarget, DateTime prevTargetFinish,
        double progressDays, DateTime currTargetFinish, double revisionDays, DateTime nextTargetFinish, int revisionCount, string reason) : ITimelineNodeDetails;

    [Serializable]
    public sealed record NetworkRevisedGroupDetails(int periodNumber, int addedActivities, int removedActivities, int addedRelationships, int removedRelationships, int count) : ITimelineNodeDetails;

    [Serializable]
    public sealed record NetworkRevisedWithInversionGroupDetails(int periodNumber, int addedActivities, int removedActivities, int addedRelationships, int removedRelationships) : ITimelineNodeDetails;

    // A kind's revisions (count) in a schedule revision.
    [Serializable] public sealed record CalendarDefinitionRevisedGroupDetails(int count) : ITimelineNodeDetails;
    [Serializable] public sealed record CalendarAssignmentRevisedGroupDetails(int count) : ITimelineNodeDetails;
    [Serializable] public sealed record ActivityTypeRevisedGroupDetails(int count) : ITimelineNodeDetails;
    [Serializable] public sealed record ConstraintRevisedGroupDetails(int count) : ITimelineNodeDetails;
    [Serializable] public sealed record ActualStartRevisedGroupDetails(int count) : ITimelineNodeDetails;
    [Serializable] public sealed record ActualFinishRevisedGroupDetails(int count) : ITimelineNodeDetails;
    [Serializable] public sealed record RemainingDurationRevisedGroupDetails(int count) : ITimelineNodeDetails;
    [Serializable] public sealed record SuspendResumeRevisedGroupDetails(int count) : ITimelineNodeDetails;
    [Serializable] public sealed record WbsAssignmentRevisedGroupDetails(int count) : ITimelineNodeDetails;
    [Serializable] public sealed record ActivityNameRevisedGroupDetails(int count) : ITimelineNodeDetails;
    [Serializable] public sealed record ExternalPredecessorModifiedGroupDetails(int count) : ITimelineNodeDetails;
    [Serializable] public sealed record LagRevisedGroupDetails(int count) : ITimelineNodeDetails;
    [Serializable] public sealed record WbsNodeAddedOrRemovedGroupDetails(int count) : ITimelineNodeDetails;
    [Serializable] public sealed record WbsNodeNameRevisedGroupDetails(int count) : ITimelineNodeDetails;
    [Serializable] public sealed record SchedulingOptionChangedGroupDetails(int count) : ITimelineNodeDetails;
    [Serializable] public sealed record ExternalEarlyStartRevisedGroupDetails(int count, bool externalsActive) : ITimelineNodeDetails;

    /// <summary>Relationships added or removed: the data contexts of their predecessor and successor rows.</summary>
    [Serializable]
    public sealed record NetworkRevisedDetails(bool isAddition, object[] activities, object[] relationships) : ITimelineNodeDetails;

    [Serializable]
    public sealed record CalendarAssignmentRevisedDetails(object activity, string beforeCalendarName, string afterCalendarName, int addedWorkingDays, int removedWorkingDays,
        int changedWorkingDays, int addedExceptions, int removedExceptions, int updatedExceptions, IEnumerable<object> items, GeometryCalloutData callout) : CalloutDetails(callout);

    [Serializable]
    public sealed record ActivityTypeRevisedDetails(object activity, string beforeType, string afterType, GeometryCalloutData callout) : CalloutDetails(callout);

    [Serializable]
    public sealed record ConstraintRevisedDetails(object activity, bool hasBeforeConstraint, string beforeConstraint, bool hasAfterConstraint, string afterConstraint, GeometryCalloutData callout) : CalloutDetails(callout);

    /// <summary>An actual date changed in the next update (isStart: the start), between the period's data dates.</summary>
    [Serializable]
    public sealed record ActualDateImproperlyChangedDescription(bool isStart, DateTime? beforeDate, DateTime? afterDate, DateTime dataDate, DateTime nextDataDate);

    [Serializable]
    public sealed record ActualStartRevisedDetails(object activity, DateTime? beforeDate, DateTime? afterDate, ActualDateImproperlyChangedDescription description, GeometryCalloutData callout) : CalloutDetails(callout);

    [Serializable]
    public sealed record ActualFinishRevisedDetails(object activity, DateTime? beforeDate, DateTime? afterDate, ActualDateImproperlyChangedDescription description, GeometryCalloutData callout) : CalloutDetails(callout);

    [Serializable]
    public sealed record SuspendResumeRevisedDetails(object activity, DateTime? suspendDate, DateTime? suspendDateAfter, DateTime? resumeDate, DateTime? resumeDateAfter, GeometryCalloutData callout) : CalloutDetails(callout);

    [Serializable]
    public sealed record WbsAssignmentRevisedDetails(object activity, string beforeWbsName, string beforeWbsPath, string afterWbsName, string afterWbsPath, GeometryCalloutData callout) : CalloutDetails(callout);

    [Serializable]
    public sealed record ActivityNameRevisedDetails(object activity, string beforeName, string afterName, GeometryCalloutData callout) : CalloutDetails(callout);

    [Serializable]
    public sealed record LagRevisedDetails(double beforeLagHours, double beforeLagWorkDays, double afterLagHours, double afterLagWorkDays, object predecessor, object successor, GeometryCalloutData callout) : CalloutDetails(callout);

    /// <summary>An external relationship as a revision's details show it (relType: Drarotro's RelationshipType).</summary>
    [Serializable]
    public sealed record ExternalRelationshipDetails(string projectId, string activityId, DateTime? earlyStart, string activityCode, string activityName, DateTime? earlyFinish,
        DateTime? dataDate, DateTime? actualStart, DateTime? actualFinish, object relType, double lagHours, string projectName, DateTime? drivingDate);

    /// <summary>A calendar's definition edited: its week days and exceptions added, removed and changed, the tree of them (items) and the activities on it.</summary>
    [Serializable]
    public sealed record CalendarDefinitionRevisedDetails(string calendarName, int addedWorkingDays, int removedWorkingDays, int changedWorkingDays, int addedExceptions, int removedExceptions,
        int updatedExceptions, IEnumerable<object> items, int activityCount, IEnumerable<object> activities) : ITimelineNodeDetails;

    /// <summary>An activity's forecast revised: its remaining duration at the period's end, the previous, forecast and original durations and the change, in hours and work days.</summary>
    [Serializable]
    public sealed record RemainingDurationRevisedDetails(bool anyPredecessorChanged, bool anySuccessorChanged, int periodNumber, DateTime dataDate, DateTime nextDataDate,
        double remainingHours, double remainingWorkDays, double previousHours, double previousWorkDays, double forecastHours, double forecastWorkDays, double originalHours,
        double originalWorkDays, double deltaHours, double deltaWorkDays, object activity, GeometryCalloutData callout) : CalloutDetails(callout);

    /// <summary>An activity's external early start before and after (none: null), and how many of its external relationships changed.</summary>
    [Serializable]
    public sealed record ExternalEarlyStartRevisedDetails(object activity, DateTime? beforeDate, DateTime? afterDate, int changedRelationships, GeometryCalloutData callout) : CalloutDetails(callout);

    /// <summary>An external predecessor added (before null), removed (after null) or modified, with the activity's external early start before and after.</summary>
    [Serializable]
    public sealed record ExternalPredecessorModifiedDetails(object activity, ExternalRelationshipDetails before, ExternalRelationshipDetails after, DateTime? forecastDateBefore,
        DateTime? forecastDateAfter, bool isResolved, GeometryCalloutData callout) : CalloutDetails(callout);

    [Serializable]
    public sealed record WbsNodeAddedOrRemovedDetails(string nodeCode, string nodeName, bool isAdded) : ITimelineNodeDetails;

    [Serializable]
    public sealed record WbsNodeNameRevisedDetails(string nodeCode, string beforeName, string afterName) : ITimelineNodeDetails;

    // A scheduling option before and after (Drarotro's StartToStartLagMode, ProgressedSchedulingMode, LagCalendarMode).
    [Serializable] public sealed record StartToStartLagModeRevisedRevisedDetails(object before, object after) : ITimelineNodeDetails;
    [Serializable] public sealed record ProgressedSchedulingModeRevisedRevisedDetails(object before, object after) : ITimelineNodeDetails;
    [Serializable] public sealed record LagCalendarModeRevisedDetails(object before, object after) : ITimelineNodeDetails;

    /// <summary>External relationships ignored or not after the revision, with the rows of the activities' external early starts.</summary>
    [Serializable]
    public sealed record IgnoreExternalsOptionRevisedDetails(bool ignoreExternals, object[] items) : ITimelineNodeDetails;

    [Serializable]
    public sealed record ProjectDefaultCalendarRevisedDetails(string beforeCalendar, string afterCalendar, bool doesNotAffectLags) : ITimelineNodeDetails;
}
