/*
 * Builds deferred (start, finish) time windows for one activity, each wrapped as an F# function
 * from unit to an int pair so the pair is only worked out when Invoke runs. Each window clamps
 * logical dates against the data date and, when actualFinishR is below int.MaxValue, against the
 * actual start and finish. Otherwise it converts a real time to working time, adds or subtracts
 * remDuration there, and converts back through the ProcessedCalendar. ActualOrCalendarWindow hands
 * unfinished activities with a non-negative logicalFinish to ShiftedFinishWindow, which can record
 * a corrected finish in a dictionary shared by the caller. ImpulseDataDefaults holds one shared
 * empty ImpulseData.
 */
using FCL = Microsoft.FSharp.Collections;
using FC = Microsoft.FSharp.Core;
using FO = Microsoft.FSharp.Core.FSharpOption<object>;
using UtilFs;
using UtilFs.Collections;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;


namespace Drarotro.Scheduling
{
    public static partial class Engine
    {
        public abstract partial class CriticalSetCalculationMode
        {
            public partial class AnalyzeSetAdditionTime : CriticalSetCalculationMode
            {
                /// <summary>
                /// Getter-only access to the per-activity flag array stored in
                /// _activityWillBeShifting.
                /// </summary>
                public TypedIndexArray<bool> activityWillBeShifting { get => _activityWillBeShifting; }
            }
        }

        /// <summary>
        /// Picks a window by two tests: the sign of logicalFinish, and whether actualFinishR is
        /// below int.MaxValue, which marks the activity as having an actual finish.
        /// </summary>
        [Serializable]
        internal sealed class ActualOrCalendarWindow : FC.FSharpFunc<FC.Unit, (int, int)>
        {
            public int dataDate;
            public int logicalStart;
            public int logicalFinish;
            public ActivityInputs activity;
            public Calendars.ProcessedCalendar calendar;
            public int remDuration;
            /// <summary>
            /// Keyed by activity id. This class only passes it on to ShiftedFinishWindow, which is
            /// the class that writes to it.
            /// </summary>
            public Dictionary<int, int> trueRemFinishesForActivitiesAffectedByP6Bug;

            internal ActualOrCalendarWindow(int dataDate, int logicalStart, int logicalFinish, ActivityInputs activity, Calendars.ProcessedCalendar calendar, int remDuration, Dictionary<int, int> trueRemFinishesForActivitiesAffectedByP6Bug)
            {
                this.dataDate = dataDate;
                this.logicalStart = logicalStart;
                this.logicalFinish = logicalFinish;
                this.activity = activity;
                this.calendar = calendar;
                this.remDuration = remDuration;
                this.trueRemFinishesForActivitiesAffectedByP6Bug = trueRemFinishesForActivitiesAffectedByP6Bug;
            }

            public override (int, int) Invoke(FC.Unit unitVar)
            {
                // A non-negative logicalFinish takes part in the clamping below. A negative one is
                // ignored, and the window is built from logicalStart alone.
                if (logicalFinish >= 0)
                {
                    if (activity.actualFinishR < int.MaxValue)
                    {
                        // a becomes min(dataDate, actualStartR), so an actual start after the data
                        // date is pulled back to the data date.
                        int a,
                            b = activity.actualStartR;

                        int num = dataDate;

                        if (num < b)
                        {
                            a = num;
                        }
                        else
                        {
                            a = b;
                        }

                        var num2 = activity.actualFinishR;

                        int num3 = dataDate;

                        // b becomes min(dataDate, actualFinishR), using the same capping as the
                        // start.
                        if (num3 < num2)
                        {
                            b = num3;
                        }
                        else
                        {
                            b = num2;
                        }

                        var item = logicalStart;

                        var item2 = logicalFinish;

                        int num4;

                        // num4 is the later of logicalStart and logicalFinish, and it is the floor
                        // for both ends of the window.
                        if (item < item2)
                        {
                            num4 = item2;
                        }
                        else
                        {
                            num4 = item;
                        }

                        int num5,
                            num6 = num4;

                        num5 = a;

                        int item3;

                        if (num4 < num5)
                        {
                            item3 = num5;
                        }
                        else
                        {
                            item3 = num4;
                        }

                        var item4 = num6;

                        num5 = b;

                        int item5;

                        if (item4 < num5)
                        {
                            item5 = num5;
                        }
                        else
                        {
                            item5 = item4;
                        }

                        // Returns (max(num4, a), max(num4, b)). Example: dataDate 100, actualStart
                        // 40, actualFinish 80, logicalStart 30, logicalFinish 50 gives a=40, b=80,
                        // num4=50, so the window is (50, 80).
                        return (item3, item5);
                    }
                    else
                    {
                        // No actual finish, so the window comes from a fresh ShiftedFinishWindow
                        // built from the same fields, including the shared dictionary. Its Invoke
                        // ignores the null argument.
                        return new ShiftedFinishWindow(dataDate, logicalStart, logicalFinish, activity, calendar, remDuration, trueRemFinishesForActivitiesAffectedByP6Bug).Invoke(null);
                    }
                }
                else
                {
                    // Same capping by the data date, but the floor is logicalStart only. Example:
                    // dataDate 60, actualStart 40, actualFinish 80, logicalStart 50 gives
                    // (max(50,40), max(50,60)) = (50, 60).
                    if (activity.actualFinishR < int.MaxValue)
                    {
                        int a,
                            b = activity.actualStartR;

                        int num = dataDate;

                        if (num < b)
                        {
                            a = num;
                        }
                        else
                        {
                            a = b;
                        }

                        var item = logicalStart;

                        int num2;

                        if (item < a)
                        {
                            num2 = a;
                        }
                        else
                        {
                            num2 = item;
                        }

                        var num3 = activity.actualFinishR;

                        int num4 = dataDate;

                        if (num4 < num3)
                        {
                            b = num4;
                        }
                        else
                        {
                            b = num3;
                        }

                        // a is reused to hold the capped actual finish.
                        a = b;
                        var item2 = logicalStart;

                        int item3;

                        if (item2 < a)
                        {
                            item3 = a;
                        }
                        else
                        {
                            item3 = item2;
                        }

                        return (num2, item3);
                    }
                    else
                    {
                        // No actuals and no usable logical finish, so the activity is scheduled
                        // forward from max(logicalStart, dataDate).
                        var ne = calendar;

                        int nf;
                        var item = logicalStart;

                        if (item < dataDate)
                        {
                            nf = dataDate;
                        }
                        else
                        {
                            nf = item;
                        }

                        // Working from working time means remDuration is counted in working units,
                        // and non-working periods are skipped.
                        int a = ne.ToWorkingTime(nf);

                        var item2 = calendar.ToRealTimeStartUnsafe(a);

                        Calendars.ProcessedCalendar item3 = calendar;
                        int index = a + remDuration;
                        // The finish is the real time at which the working instant a + remDuration
                        // ends.
                        var num = item3.ToRealTimeFinish(index);

                        int ng;

                        // Keeps the finish from falling before the start, for example when
                        // remDuration is 0 and the finish conversion gives an earlier real time.
                        if (item2 < num)
                        {
                            ng = num;
                        }
                        else
                        {
                            ng = item2;
                        }

                        var item4 = ng;

                        return (item2, item4);
                    }
                }
            }
        }

        /// <summary>
        /// Works out a latest start by subtracting remDuration backward from logicalFinish. If
        /// neither logicalStart nor the data date pushes past that start, it uses it. Otherwise it
        /// schedules forward and may log a differing finish.
        /// </summary>
        [Serializable]
        internal sealed class ShiftedFinishWindow : FC.FSharpFunc<FC.Unit, (int, int)>
        {
            public int dataDate;
            public int logicalStart;
            public int logicalFinish;
            public ActivityInputs activity;
            public Calendars.ProcessedCalendar calendar;
            public int remDuration;
            public Dictionary<int, int> trueRemFinishesForActivitiesAffectedByP6Bug;

            internal ShiftedFinishWindow(int dataDate, int logicalStart, int logicalFinish, ActivityInputs activity, Calendars.ProcessedCalendar calendar, int remDuration, Dictionary<int, int> trueRemFinishesForActivitiesAffectedByP6Bug)
            {
                this.dataDate = dataDate;
                this.logicalStart = logicalStart;
                this.logicalFinish = logicalFinish;
                this.activity = activity;
                this.calendar = calendar;
                this.remDuration = remDuration;
                this.trueRemFinishesForActivitiesAffectedByP6Bug = trueRemFinishesForActivitiesAffectedByP6Bug;
            }

            public override (int, int) Invoke(FC.Unit unitVar)
            {
                // num is the real start remDuration working units before logicalFinish. Example:
                // logicalFinish maps to working time 20 and remDuration is 5, so num is the real
                // start of working time 15. If remDuration exceeds a, num is int.MinValue.
                int a = calendar.ToWorkingTime(logicalFinish),
                    num = ((a >= remDuration) ? calendar.ToRealTimeStart(a - remDuration) : int.MinValue);

                int te;
                var item = logicalStart;

                // With num at int.MinValue the first test is true for any logicalStart, so a
                // duration longer than the available working time always takes the forward branch.
                if (item >= num || dataDate > num)
                {
                    Calendars.ProcessedCalendar item2 = calendar;
                    int num2;
                    var item3 = logicalStart;

                    if (item3 < dataDate)
                    {
                        num2 = dataDate;
                    }
                    else
                    {
                        num2 = item3;
                    }

                    // Forward scheduling starts from max(logicalStart, dataDate) converted to
                    // working time.
                    var item4 = item2.ToWorkingTime(num2);

                    var item5 = calendar.ToRealTimeStartUnsafe(item4);

                    Calendars.ProcessedCalendar item6 = calendar;
                    int index = item4 + remDuration;
                    var num3 = item6.ToRealTimeFinish(index);

                    int num4;

                    if (item5 < num3)
                    {
                        num4 = num3;
                    }
                    else
                    {
                        num4 = item5;
                    }

                    // item7 is the forward finish, no earlier than the forward start.
                    var item7 = num4;

                    // Only when logicalStart lands exactly on the backward-derived start is the
                    // forward finish compared with logicalFinish shifted to the next start or
                    // finish.
                    if (logicalStart == num)
                    {
                        num3 = calendar.ShiftToNextStartOrFinish(logicalFinish);
                        if (item7 != num3)
                        {
                            // Dictionary.Add throws if activity.id is already present, so each
                            // activity can be recorded here at most once per dictionary.
                            trueRemFinishesForActivitiesAffectedByP6Bug.Add(activity.id, num3);
                        }
                    }

                    te = item5;
                    var item8 = item7;
                    return (te, item8);
                }

                // Backward branch: the start is num, and the finish is the later of num and
                // logicalFinish shifted to the next start or finish.
                var num5 = num;
                var item9 = calendar.ShiftToNextStartOrFinish(logicalFinish);

                int bb;

                if (num < item9)
                {
                    bb = item9;
                }
                else
                {
                    bb = num;
                }

                var item10 = bb;

                te = num5;
                var num6 = item10;

                return (te, num6);
            }
        }

        /// <summary>
        /// Same backward-then-forward choice as ShiftedFinishWindow, but the calendar conversion
        /// used depends on hasBackwardImpulse and on bit 32 of the activity flags. The finish is
        /// never earlier than the shifted logicalFinish.
        /// </summary>
        [Serializable]
        internal sealed class ImpulseWindow : FC.FSharpFunc<FC.Unit, (int, int)>
        {
            public int dataDate;
            public int logicalStart;
            public int logicalFinish;
            public ActivityInputs activity;
            public Calendars.ProcessedCalendar calendar;
            public int remDuration;
            public bool hasBackwardImpulse;

            internal ImpulseWindow(int dataDate, int logicalStart, int logicalFinish, ActivityInputs activity, Calendars.ProcessedCalendar calendar, int remDuration, bool hasBackwardImpulse)
            {
                this.dataDate = dataDate;
                this.logicalStart = logicalStart;
                this.logicalFinish = logicalFinish;
                this.activity = activity;
                this.calendar = calendar;
                this.remDuration = remDuration;
                this.hasBackwardImpulse = hasBackwardImpulse;
            }

            public override (int, int) Invoke(FC.Unit unitVar)
            {
                // num is the working time remDuration units before logicalFinish. It can be
                // negative when the duration does not fit.
                int a = calendar.ToWorkingTime(logicalFinish),
                    num = a - remDuration;

                int bc;

                // A negative num gives int.MinValue, so the forward branch below is taken unless
                // the forward origin is itself int.MinValue.
                if (num < 0)
                {
                    bc = int.MinValue;
                }
                else if (hasBackwardImpulse)
                {
                    bc = calendar.ToRealTimeFinish(num);
                }
                else if ((activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 32u) != 0)
                {
                    bc = calendar.ToRealTimeFinish(num);
                }
                else
                {
                    bc = calendar.ToRealTimeStart(num);
                }

                // num3 is the floor for the finish in both branches that follow.
                int num2 = bc,
                    num3 = calendar.ShiftToNextStartOrFinish(logicalFinish);

                int num4;
                var item = logicalStart;

                if (item < dataDate)
                {
                    num4 = dataDate;
                }
                else
                {
                    num4 = item;
                }

                num = num4;

                int index;

                // The forward origin max(logicalStart, dataDate) is later than the backward start,
                // so the activity is rescheduled from that origin.
                if (num > num2)
                {
                    var a2 = calendar.ToWorkingTime(num);

                    int num5;

                    // The start conversion follows the same three-way choice as above. In the bit
                    // 32 case the origin is shifted directly, with no round trip through working
                    // time.
                    if (hasBackwardImpulse)
                    {
                        num5 = calendar.ToRealTimeFinish(a2);
                    }
                    else if ((activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 32u) != 0)
                    {
                        num5 = calendar.ShiftToNextStartOrFinish(num);
                    }
                    else
                    {
                        num5 = calendar.ToRealTimeStart(a2);
                    }

                    var item2 = num5;

                    Calendars.ProcessedCalendar item3 = calendar;
                    index = a2 + remDuration;
                    var num6 = item3.ToRealTimeFinish(index);

                    int aw;

                    if (item2 < num6)
                    {
                        aw = num6;
                    }
                    else
                    {
                        aw = item2;
                    }

                    num2 = aw;

                    var item4 = item2;

                    int item5;

                    // The finish is the larger of the forward finish, the start and num3.
                    if (num2 < num3)
                    {
                        item5 = num3;
                    }
                    else
                    {
                        item5 = num2;
                    }

                    index = item5;

                    return (item4, index);
                }

                // Backward start kept. Example: if num2 is 200 and num3 is 240, the window is
                // (200, 240).
                index = num2;

                int e;

                if (num2 < num3)
                {
                    e = num3;
                }
                else
                {
                    e = num2;
                }

                var item6 = e;

                return (index, item6);
            }
        }

        /// <summary>
        /// Has no logicalFinish. Finished activities are clamped to actual dates, which can be
        /// replaced by schedule.periodStartDataDate. Others are scheduled forward from
        /// max(logicalStart, dataDate).
        /// </summary>
        [Serializable]
        internal sealed class SchedulePeriodWindow<T> : FC.FSharpFunc<FC.Unit, (int, int)>
        {
            public ScheduleInputs<T> schedule;
            public int dataDate;
            public int logicalStart;
            public ActivityInputs activity;
            public Calendars.ProcessedCalendar calendar;
            public int remDuration;
            public bool hasBackwardImpulse;

            internal SchedulePeriodWindow(ScheduleInputs<T> schedule, int dataDate, int logicalStart, ActivityInputs activity, Calendars.ProcessedCalendar calendar, int remDuration, bool hasBackwardImpulse)
            {
                this.schedule = schedule;
                this.dataDate = dataDate;
                this.logicalStart = logicalStart;
                this.activity = activity;
                this.calendar = calendar;
                this.remDuration = remDuration;
                this.hasBackwardImpulse = hasBackwardImpulse;
            }

            public override (int, int) Invoke(FC.Unit unitVar)
            {
                // An actualFinishR below int.MaxValue selects clamping to actual dates.
                if (activity.actualFinishR < int.MaxValue)
                {
                    var fa = schedule.periodStartDataDate;

                    int num;
                    int num2;

                    // Flag bit 8 replaces the actual start with the schedule's
                    // periodStartDataDate.
                    if ((activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 8u) != 0)
                    {
                        num = fa;
                    }
                    else
                    {
                        num = activity.actualStartR;
                    }

                    var item = schedule.periodStartDataDate;

                    // Flag bit 16 replaces the actual finish with periodStartDataDate in the same
                    // way.
                    if ((activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 16u) != 0)
                    {
                        num2 = item;
                    }
                    else
                    {
                        num2 = activity.actualFinishR;
                    }

                    var item2 = num;

                    int item3;
                    var item4 = logicalStart;

                    if (item4 < item2)
                    {
                        item3 = item2;
                    }
                    else
                    {
                        item3 = item4;
                    }

                    var item5 = num2;

                    int item6;

                    // The finish is floored at logicalStart, not at the adjusted start item3.
                    // Example: logicalStart 30, num 50, num2 40 gives (50, 40).
                    if (item5 < item4)
                    {
                        item6 = item4;
                    }
                    else
                    {
                        item6 = item5;
                    }

                    return (item3, item6);
                }

                int num3;
                var item7 = logicalStart;

                if (item7 < dataDate)
                {
                    num3 = dataDate;
                }
                else
                {
                    num3 = item7;
                }

                var num4 = num3;
                var a2 = calendar.ToWorkingTime(num4);

                int index;

                // The start conversion follows the same three-way choice as ImpulseWindow. Here
                // the Unsafe variants of the calendar conversions are used.
                if (hasBackwardImpulse)
                {
                    index = calendar.ToRealTimeFinishUnsafe(a2);
                }
                else if ((activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 32u) != 0)
                {
                    Calendars.ProcessedCalendar item8 = calendar;
                    index = num4;
                    index = item8.ShiftToNextStartOrFinish(index);
                }
                else
                {
                    index = calendar.ToRealTimeStartUnsafe(a2);
                }

                var item9 = index;

                Calendars.ProcessedCalendar item10 = calendar;
                index = a2 + remDuration;
                // The finish is the real finish of working time a2 + remDuration, raised to the
                // start if it is earlier.
                var num5 = item10.ToRealTimeFinish(index);

                int bm;

                if (item9 < num5)
                {
                    bm = num5;
                }
                else
                {
                    bm = item9;
                }

                index = bm;
                var item11 = item9;
                var item12 = index;

                return (item11, item12);
            }
        }

        /// <summary>
        /// Builds a window whose finish is pinned near date. If the backward-derived start precedes
        /// the data date, it schedules forward from the data date instead.
        /// </summary>
        [Serializable]
        internal sealed class DataDateWindow : FC.FSharpFunc<FC.Unit, (int, int)>
        {
            public int dataDate;
            public ActivityInputs activity;
            public Calendars.ProcessedCalendar calendar;
            public int remDuration;
            public bool hasBackwardImpulse;
            /// <summary>
            /// The real time that remDuration is counted back from, converted to working time in
            /// Invoke.
            /// </summary>
            public int date;

            internal DataDateWindow(int dataDate, ActivityInputs activity, Calendars.ProcessedCalendar calendar, int remDuration, bool hasBackwardImpulse, int date)
            {
                this.dataDate = dataDate;
                this.activity = activity;
                this.calendar = calendar;
                this.remDuration = remDuration;
                this.hasBackwardImpulse = hasBackwardImpulse;
                this.date = date;
            }

            public override (int, int) Invoke(FC.Unit unitVar)
            {
                var num = calendar.ToWorkingTime(date);

                int index,
                    num2;

                var num4 = num - remDuration;

                // When the duration does not fit before date, the start is set to dataDate - 1.
                // This guarantees the test below sends the window to the forward branch.
                if (num4 < 0)
                {
                    index = dataDate - 1;
                }
                else if (hasBackwardImpulse)
                {
                    index = calendar.ToRealTimeFinish(num4);
                }
                else if ((activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 32u) != 0)
                {
                    index = calendar.ToRealTimeFinish(num4);
                }
                else
                {
                    index = calendar.ToRealTimeStart(num4);
                }

                num2 = index;

                // The backward start is earlier than the data date, so the window restarts at
                // dataDate, which is converted to working time before remDuration is added.
                if (dataDate > num2)
                {
                    var num5 = calendar.ToWorkingTime(dataDate);
                    int num6;

                    // The start conversion follows the same three-way choice as ImpulseWindow. In
                    // the bit 32 case the data date itself is shifted.
                    if (hasBackwardImpulse)
                    {
                        num6 = calendar.ToRealTimeFinish(num5);
                    }
                    else if ((activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 32u) != 0)
                    {
                        num6 = calendar.ShiftToNextStartOrFinish(dataDate);
                    }
                    else
                    {
                        num6 = calendar.ToRealTimeStart(num5);
                    }

                    var index2 = num6;
                    var item = index2;
                    Calendars.ProcessedCalendar item2 = calendar;
                    index = num5 + remDuration;
                    var num7 = item2.ToRealTimeFinish(index);

                    int item3;

                    if (index2 < num7)
                    {
                        item3 = num7;
                    }
                    else
                    {
                        item3 = index2;
                    }

                    var item4 = item3;

                    return (item, item4);
                }

                var item5 = num2;
                // Backward branch: the finish is the real finish of date's working time, raised to
                // the start if it is earlier.
                index = calendar.ToRealTimeFinish(num);
                var index3 = index;

                int item6;

                if (num2 < index3)
                {
                    item6 = index3;
                }
                else
                {
                    item6 = num2;
                }

                var item7 = item6;

                return (item5, item7);
            }
        }

        public static partial class ImpulseDataModule
        {
            /// <summary>
            /// Every read returns the same static instance, including its Dictionary, HashSet and
            /// List. A change made through one reference is seen by every later reader.
            /// </summary>
            public static ImpulseData empty { get => global::Defaults.ImpulseDataDefaults.Empty; }
        }
    }
}

namespace Defaults
{
    /// <summary>
    /// Static holder for shared empty values, created once by the static constructor.
    /// </summary>
    internal static class ImpulseDataDefaults
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Drarotro.Scheduling.Engine.ImpulseData Empty;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly global::System.Collections.Generic.HashSet<int> EmptyIds;

        static ImpulseDataDefaults()
        {
            // Three fields are set to 2147483647 (int.MaxValue), and every collection starts
            // empty.
            Empty = new(2147483647, 2147483647, 2147483647, new Dictionary<int, int>(), TypedIndexArray<bool>.Empty, TypedIndexArray<bool>.Empty, TypedIndexArray<Drarotro.Scheduling.Engine.ActShiftingStatus>.Empty, new HashSet<int>(), new List<Drarotro.Scheduling.StableOnFinishMinuteSwitchback>());
            EmptyIds = new();
        }
    }
}
