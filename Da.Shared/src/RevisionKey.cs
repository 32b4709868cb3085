/*
 * Two enums: the columns a revision list can be ordered by, and which way that order runs. Neither
 * sets explicit values, so each member's number is its position, and inserting one mid-list
 * renumbers every member after it.
 */
namespace Da.Shared
{
    /// <summary>A column the timeline's revision lists can be sorted by.</summary>
    public enum RevisionKey
    {
        FloatBefore,
        FloatAfter,
        Delta,
        DeltaAbsValue,
        ActivityId,
        NewHoursOnly,
        NewUnits,
        HoursBeforeOverbook,
        HoursAfterOverbook,
        WorkTimeStr,
        IsSixDayWorkWeek,
        IsFiveDayWorkWeekEq,
        NewCalendarTransform,
        DurationFlag,
        FloatBeforeStr,
        FloatAfterStr,
        NumAddedActivities,
        NumRemovedActivities,
        NumAddedRelationships,
        NumRemovedRelationships,
        NumActivitiesOnCalendarAfter
    }

    /// <summary>
    /// Goes with a RevisionKey to fix which way a sort by that column runs.
    /// </summary>
    public enum RevisionKeyDirection
    {
        Ascending,
        Descending
    }
}
