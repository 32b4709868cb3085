namespace Drarotro
{
    /// <summary>
    /// P6 activity type (TASK.task_type), kept in the low three bits of
    /// ActivityInputs.predsOffset_activityType. The engine reads 1 as the start milestone and 2 as
    /// the finish milestone; members with equal values are the other spellings files use.
    /// </summary>
    public enum ActivityType
    {
        TaskDependent = 0,
        StartMilestone = 1,
        Start_Milestone = 1,
        FinishMilestone = 2,
        Finish_Milestone = 2,
        ResourceDependent = 3,
        LevelOfEffort = 4,
        WbsSummary = 5,
    }

    /// <summary>
    /// Relationship type (TASKPRED.pred_type), kept in bits 25-26 of a relationship word: 0 and 1
    /// drive the successor's start, 2 and 3 its finish; 0 and 2 run from the predecessor's finish.
    /// </summary>
    public enum RelationshipType
    {
        FS = 0,
        FinishToStart = 0,
        Finish_To_Start = 0,
        Finish_to_Start = 0,
        FinishStart = 0,
        finishToStart = 0,
        SS = 1,
        StartToStart = 1,
        Start_To_Start = 1,
        Start_to_Start = 1,
        StartStart = 1,
        startToStart = 1,
        s2s = 1,
        FF = 2,
        FinishToFinish = 2,
        Finish_To_Finish = 2,
        Finish_to_Finish = 2,
        FinishFinish = 2,
        finishToFinish = 2,
        f2f = 2,
        SF = 3,
        StartToFinish = 3,
        Start_To_Finish = 3,
        Start_to_Finish = 3,
        StartFinish = 3,
        startToFinish = 3,
    }

    /// <summary>
    /// P6 "Calendar for scheduling relationship lag" (PROJECT.sched_calendar_on_relationship_lag):
    /// the calendar on which a lag's working minutes are counted.
    /// </summary>
    public enum LagCalendarMode
    {
        Predecessor = 0,
        PredecessorActivityCalendar = 0,
        PREDECESSOR_ACTIVITY = 0,
        UsePredecessorActivityCalendar = 0,
        Activity = 0,
        UnchangedCalendarMode = 0,
        Successor = 1,
        SuccessorActivityCalendar = 1,
        SUCCESSOR_ACTIVITY = 1,
        UseSuccessorActivityCalendar = 1,
        Relation = 1,
        PredecessorCalendarMode = 1,
        TwentyFourHour = 2,
        Standard24HourCalendar = 2,
        TwentyFourHourDay = 2,
        Hours_24 = 2,
        CALENDAR_24_7 = 2,
        Use24Hour = 2,
        StandardCalendarMode = 2,
        ProjectDefault = 3,
        ProjectDefaultCalendar = 3,
        SpecificCalendar = 3,
        SPECIFIC_CALENDAR = 3,
        UseProjectDefaultCalendar = 3,
        UseProjectCalendar = 3,
        DefaultCalendarMode = 3,
    }

    /// <summary>CALENDAR.clndr_type: global (base), project or resource calendar.</summary>
    public enum CalendarType
    {
        Base = 0,
        GLOBAL = 0,
        Project = 1,
        PROJECT = 1,
        Resource = 2,
        RESOURCE = 2,
    }

    /// <summary>P6 "When scheduling progressed activities use" (PROJECT.sched_progress_override / sched_retained_logic).</summary>
    public enum ProgressedSchedulingMode
    {
        RetainedLogic = 0,
        ProgressOverride = 1,
        ActualDates = 2,
    }

    /// <summary>P6 "Calculate start-to-start lag from" (PROJECT.sched_lag_early_start_flag).</summary>
    public enum StartToStartLagMode
    {
        ActualStart = 0,
        EarlyStart = 1,
    }
}
