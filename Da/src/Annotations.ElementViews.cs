using System;
using System.Linq;
using Microsoft.FSharp.Core;
using UtilFs.Collections;
using Color = Da.Shared.Color;

namespace Da
{
    public static partial class Annotations
    {
        /// <summary>The colours of the constraint colour mode, one a kind of constraint.</summary>
        public static class ActivityConstraintColors
        {
            public static readonly Color asap = Color.FromArgb(200, 200, 200);
            public static readonly Color alap = Color.FromArgb(150, 150, 150);
            public static readonly Color startOn = Color.FromArgb(31, 119, 180);
            public static readonly Color finishOn = Color.FromArgb(255, 127, 14);
            public static readonly Color mandatoryStartOn = Color.FromArgb(23, 80, 140);
            public static readonly Color mandatoryFinishOn = Color.FromArgb(214, 39, 40);
            public static readonly Color startOnOrAfter = Color.FromArgb(44, 160, 44);
            public static readonly Color finishOnOrAfter = Color.FromArgb(148, 103, 189);
            public static readonly Color startOnOrBefore = Color.FromArgb(23, 190, 207);
            public static readonly Color finishOnOrBefore = Color.FromArgb(227, 119, 194);
        }

        /// <summary>A legend entry of the constraint colour mode.</summary>
        [Serializable]
        public sealed class ActivityConstraintView
        {
            public ActivityConstraintView(string label, Color color)
            {
                this.label = label;
                this.color = color;
            }

            public string label { get; }
            public Color color { get; }
        }

        /// <summary>A span of time the date colour modes paint one colour, with its legend label.</summary>
        [Serializable]
        public sealed class TimeRangeView
        {
            public TimeRangeView(DateTime start, DateTime finish, string label, Color color)
            {
                this.start = start;
                this.finish = finish;
                this.label = label;
                this.color = color;
            }

            public DateTime start { get; }
            public DateTime finish { get; }
            public string label { get; }
            public Color color { get; }
        }

        /// <summary>
        /// The colour of a date in the date colour modes: that of the range holding it; a date
        /// before the first range (or none at all, DateTime.MaxValue) is gray, one after the last
        /// takes the last range's colour.
        /// </summary>
        [Serializable]
        public sealed class TimeColorer
        {
            internal readonly TimeRangeView[] ranges;

            public TimeColorer(TimeRangeView[] ranges) => this.ranges = ranges;

            FSharpValueOption<TimeRangeView> rangeOf(DateTime date)
            {
                if (ranges.Length == 0 || date < ranges[0].start || date == DateTime.MaxValue)
                {
                    return FSharpValueOption<TimeRangeView>.ValueNone;
                }
                var range = ranges.LastOrDefault(r => r.start <= date) ?? ranges[^1];
                return FSharpValueOption<TimeRangeView>.NewValueSome(range);
            }

            public Color GetColor(DateTime date)
            {
                var range = rangeOf(date);
                return range.IsSome ? range.Value.color : Helpers.Colors.gray;
            }

            public string GetLabel(DateTime date)
            {
                var range = rangeOf(date);
                return range.IsSome ? range.Value.label : date == DateTime.MaxValue ? "" : "Before " + ranges[0].start.ToString("d-MMM-yy");
            }
        }

        /// <summary>
        /// The ranges of the date colour modes: the time from the first data date to the latest
        /// finish, cut at midnights into at most 40 ranges of a day, a week (from Mondays), four
        /// weeks, thirteen weeks or 52 weeks, coloured from blue (earliest) to red (latest); so a
        /// date that moves later takes a redder colour.
        /// </summary>
        public static TimeRangeView[] getTimeRangeViews(DateTime firstDataDate, DateTime latestFinish)
        {
            var start = firstDataDate.Date;
            var days = Math.Max(1, (int)Math.Ceiling((latestFinish - start).TotalDays));
            var width = new[] { 1, 7, 28, 91, 364 }.FirstOrDefault(w => (days + w - 1) / w <= 40, 364);
            if (width > 1)
            {
                // Weekly and longer ranges start on the Monday on or before the first data date.
                start = start.AddDays(-(((int)start.DayOfWeek + 6) % 7));
                days = (int)Math.Ceiling((latestFinish - start).TotalDays);
            }
            var count = Math.Max(1, (days + width - 1) / width);
            return Enumerable.Range(0, count).Select(i =>
            {
                var from = start.AddDays(i * width);
                var label = width == 1 ? from.ToString("ddd d-MMM-yy") : from.ToString("d-MMM-yy") + " to " + from.AddDays(width - 1).ToString("d-MMM-yy");
                return new TimeRangeView(from, from.AddDays(width), label, Helpers.Colors.gradient(count == 1 ? 0.0 : (double)i / (count - 1)));
            }).ToArray();
        }

        /// <summary>
        /// The views of the activities: one an activity of the unified network (by index) and one
        /// for the project's finish.
        /// </summary>
        [Serializable]
        public sealed class GlobalActivityViews
        {
            internal readonly Types.GlobalActivityView[] activityViews;
            internal readonly Types.GlobalActivityView projectFinishView;

            public GlobalActivityViews(Types.GlobalActivityView[] activityViews, Types.GlobalActivityView projectFinishView)
            {
                this.activityViews = activityViews;
                this.projectFinishView = projectFinishView;
            }

            /// <summary>The activities (by index), for the find box.</summary>
            public Types.GlobalActivityView[] activities => activityViews;

            /// <summary>The project finish, then the activities, for the backward pass's target.</summary>
            public Types.GlobalActivityView[] targets => activityViews.Prepend(projectFinishView).ToArray();

            /// <summary>The view of the activity; the project finish's for none.</summary>
            public Types.GlobalActivityView GetActivityView(FSharpValueOption<int> activity) =>
                activity.IsSome ? activityViews[activity.Value] : projectFinishView;

            /// <summary>The handle of the activity; the project finish's for none.</summary>
            public Da.Shared.ElementHandle GetActivityElementHandle(FSharpValueOption<int> activity) =>
                activity.IsSome ? new Da.Shared.ElementHandle(1, activity.Value) : new Da.Shared.ElementHandle(0, 0);
        }

        /// <summary>
        /// What the network, its legend and the details panes show of the schedule's elements:
        /// the activities, each calendar version's colour, the constraint legend, the WBS tree
        /// (its roots and every node by id), the date ranges and the date colourer.
        /// </summary>
        [Serializable]
        public sealed class ScheduleElementViews
        {
            internal readonly GlobalActivityViews _globalActivityViews;
            internal readonly TypedIndexArray<Types.CalendarView> _calendarViews;
            internal readonly ActivityConstraintView[] _constraintViews;
            internal readonly WbsTrees.WbsNodeView[] _wbsRootNodes;
            internal readonly TypedIndexArray<WbsTrees.WbsNodeView> _wbsNodeViews;
            internal readonly TimeRangeView[] _timeRangeViews;
            internal readonly TimeColorer _timeColorer;

            public ScheduleElementViews(GlobalActivityViews globalActivityViews, TypedIndexArray<Types.CalendarView> calendarViews, ActivityConstraintView[] constraintViews,
                WbsTrees.WbsNodeView[] wbsRootNodes, TypedIndexArray<WbsTrees.WbsNodeView> wbsNodeViews, TimeRangeView[] timeRangeViews, TimeColorer timeColorer)
            {
                _globalActivityViews = globalActivityViews;
                _calendarViews = calendarViews;
                _constraintViews = constraintViews;
                _wbsRootNodes = wbsRootNodes;
                _wbsNodeViews = wbsNodeViews;
                _timeRangeViews = timeRangeViews;
                _timeColorer = timeColorer;
            }

            public GlobalActivityViews globalActivityViews => _globalActivityViews;
            public TypedIndexArray<Types.CalendarView> calendarViews => _calendarViews;
            public ActivityConstraintView[] constraintViews => _constraintViews;
            public WbsTrees.WbsNodeView[] wbsRootNodes => _wbsRootNodes;
            public TypedIndexArray<WbsTrees.WbsNodeView> wbsNodeViews => _wbsNodeViews;
            public TimeRangeView[] timeRangeViews => _timeRangeViews;
            public TimeColorer timeColorer => _timeColorer;
        }

        /// <summary>The constraint legend: a colour for each kind.</summary>
        public static ActivityConstraintView[] activityConstraintViews { get; } =
        {
            new ActivityConstraintView("As Soon As Possible", ActivityConstraintColors.asap),
            new ActivityConstraintView("As Late As Possible", ActivityConstraintColors.alap),
            new ActivityConstraintView("Start On", ActivityConstraintColors.startOn),
            new ActivityConstraintView("Finish On", ActivityConstraintColors.finishOn),
            new ActivityConstraintView("Mandatory Start On", ActivityConstraintColors.mandatoryStartOn),
            new ActivityConstraintView("Mandatory Finish On", ActivityConstraintColors.mandatoryFinishOn),
            new ActivityConstraintView("Start On Or After", ActivityConstraintColors.startOnOrAfter),
            new ActivityConstraintView("Finish On Or After", ActivityConstraintColors.finishOnOrAfter),
            new ActivityConstraintView("Start On Or Before", ActivityConstraintColors.startOnOrBefore),
            new ActivityConstraintView("Finish On Or Before", ActivityConstraintColors.finishOnOrBefore),
        };

        /// <summary>An activity type as P6 names it.</summary>
        public static string getActivityTypeLabel(Drarotro.ActivityType activityType) => activityType switch
        {
            Drarotro.ActivityType.TaskDependent => "Task Dependent",
            Drarotro.ActivityType.StartMilestone => "Start Milestone",
            Drarotro.ActivityType.FinishMilestone => "Finish Milestone",
            Drarotro.ActivityType.ResourceDependent => "Resource Dependent",
            Drarotro.ActivityType.LevelOfEffort => "Level of Effort",
            _ => activityType.ToString(),
        };

        /// <summary>
        /// The element views of a unified schedule: each activity with its code, first name and
        /// type in the last update that holds it (all exist in the dataset), each calendar
        /// version coloured by its calendar, the WBS tree, and the date ranges from the first data
        /// date to the latest finish.
        /// </summary>
        public static ScheduleElementViews createScheduleElementViews<T>(Types.UnifiedSchedule<T> schedule, TypedIndexArray<Types.ScheduleSnapshot> snapshots, DateTime latestFinish)
        {
            var network = schedule.network;
            var views = new Types.GlobalActivityView[network.numActivities];
            for (var act = 0; act < views.Length; act++)
            {
                var last = snapshots.rawArrayUnsafe.LastOrDefault(s => s.activityExists.rawArrayUnsafe[act]) ?? snapshots.rawArrayUnsafe[^1];
                var type = last.activityType.rawArrayUnsafe[act];
                views[act] = new Types.GlobalActivityView(FSharpValueOption<int>.NewValueSome(act), network.activityCodes.rawArrayUnsafe[act], true,
                    network.activityNames.rawArrayUnsafe[last.activityName.rawArrayUnsafe[act]],
                    type == Drarotro.ActivityType.StartMilestone || type == Drarotro.ActivityType.FinishMilestone, Helpers.Colors.gray);
            }
            var finish = new Types.GlobalActivityView(FSharpValueOption<int>.ValueNone, "FIN", true, "[Project Finish]", true, Helpers.Colors.gray);
            var calendarViews = schedule.calendars.versions.rawArrayUnsafe.Select(v => new Types.CalendarView(v, Helpers.Colors.palette[v.calId % Helpers.Colors.palette.Length])).ToArray();
            var wbsNodes = WbsTrees.createWbsNodeViews(schedule.wbs);
            var ranges = getTimeRangeViews(schedule.baseDate.AddMinutes(snapshots.rawArrayUnsafe[0].dataDate), latestFinish);
            return new ScheduleElementViews(new GlobalActivityViews(views, finish), new TypedIndexArray<Types.CalendarView>(calendarViews), activityConstraintViews,
                wbsNodes.rawArrayUnsafe.Where(n => n.node.parent.IsNone).ToArray(), wbsNodes, ranges, new TimeColorer(ranges));
        }
    }
}
