using System;
using System.Collections.Generic;
using System.Numerics;
using System.Text;

namespace Drarotro.Scheduling
{
    /// <summary>
    /// Calendar arithmetic of the engine. Real time is whole minutes from the dataset's base date;
    /// the working time of an instant is the number of working minutes of a calendar between the
    /// base date and that instant (negative before the base date).
    /// </summary>
    public static partial class Calendars
    {
        /// <summary>Lane tables of the vectorised calendar code, filled by VectorTables.</summary>
        public static readonly int[] mi = new int[Vector<int>.Count];

        public static readonly int[] mj = new int[Vector<int>.Count];

        /// <summary>Whole minutes from baseDate to a date that is not before it.</summary>
        public static int dateTimeToMin(DateTime baseDate, DateTime dt)
        {
            return (int)((dt.Ticks - baseDate.Ticks) / TimeSpan.TicksPerMinute);
        }

        /// <summary>Whole minutes from baseDate to dt, rounded down, so earlier dates give negative counts.</summary>
        public static int dateTimeToMinForPotentialNegative(DateTime baseDate, DateTime dt)
        {
            long ticks = dt.Ticks - baseDate.Ticks;
            long minutes = ticks / TimeSpan.TicksPerMinute;
            return (int)(ticks < 0 && minutes * TimeSpan.TicksPerMinute != ticks ? minutes - 1 : minutes);
        }

        /// <summary>
        /// A calendar prepared for the engine. Each day's working periods come from the calendar's
        /// exception for that date, or else from its standard week. A table of cumulative working
        /// minutes covers the days from the base date through the last exception; days beyond it
        /// repeat the standard week and are counted in whole weeks. Working minute n is the n-th
        /// working minute after the base date; ToRealTimeStart gives the instant it begins and
        /// ToRealTimeFinish(n) the instant working minute n-1 ends, e.g. on an 8:00-16:00 calendar
        /// from a Monday midnight base: ToRealTimeFinish(480) is Monday 16:00 and
        /// ToRealTimeStart(480) Tuesday 8:00.
        /// </summary>
        [Serializable]
        public sealed class ProcessedCalendar
        {
            private const int MinutesPerDay = 1440;

            private readonly int id;
            private readonly Calendar sourceCalendar;
            private readonly int baseMinute;
            private readonly int baseWeekday;
            private readonly int[][] weekShifts;
            private readonly int[] weekDayWork;
            private readonly long weekWork;
            private readonly Dictionary<int, int[]> exceptionShifts = new Dictionary<int, int[]>();
            private readonly int tableFirstDay;
            // tableCum[i]: working minutes from day 0's midnight to day (tableFirstDay + i)'s midnight.
            private long[] tableCum;
            private readonly long baseWork;

            public ProcessedCalendar(int id, Calendar sourceCalendar, DateTime baseDate)
            {
                this.id = id;
                this.sourceCalendar = sourceCalendar;
                DateTime baseDay = baseDate.Date;
                baseMinute = (int)((baseDate.Ticks - baseDay.Ticks) / TimeSpan.TicksPerMinute);
                baseWeekday = (int)baseDay.DayOfWeek;
                weekShifts = new int[7][];
                weekDayWork = new int[7];
                for (int d = 0; d < 7; d++)
                {
                    weekShifts[d] = normalize(sourceCalendar.StandardShifts[d]);
                    weekDayWork[d] = dayWork(weekShifts[d]);
                    weekWork += weekDayWork[d];
                }
                int firstDay = 0;
                int lastDay = 0;
                foreach (CalendarException exception in sourceCalendar.Exceptions)
                {
                    int day = (exception.Date.Date - baseDay).Days;
                    exceptionShifts[day] = normalize(exception.Shifts);
                    firstDay = Math.Min(firstDay, day);
                    lastDay = Math.Max(lastDay, day);
                }
                tableFirstDay = firstDay;
                long[] table = new long[lastDay - firstDay + 2];
                for (int i = 1; i < table.Length; i++)
                    table[i] = table[i - 1] + dayWork(shiftsOfDay(firstDay + i - 1));
                // Working minutes count from day 0's midnight.
                long dayZero = table[-firstDay];
                for (int i = 0; i < table.Length; i++)
                    table[i] -= dayZero;
                tableCum = table;
                baseWork = workBefore(shiftsOfDay(0), baseMinute);
            }

            public int Id => id;

            public Calendar SourceCalendar => sourceCalendar;

            /// <summary>Sorted, merged working periods as start/finish pairs within [0, 1440].</summary>
            private static int[] normalize(WorkShift[] shifts)
            {
                var periods = new List<(int start, int finish)>();
                foreach (WorkShift shift in shifts ?? Array.Empty<WorkShift>())
                {
                    int start = Math.Clamp(shift.StartMinute, 0, MinutesPerDay);
                    int finish = Math.Clamp(shift.FinishMinute, 0, MinutesPerDay);
                    if (finish > start)
                        periods.Add((start, finish));
                }
                periods.Sort();
                var merged = new List<int>();
                foreach (var (start, finish) in periods)
                {
                    if (merged.Count > 0 && start <= merged[merged.Count - 1])
                        merged[merged.Count - 1] = Math.Max(merged[merged.Count - 1], finish);
                    else
                    {
                        merged.Add(start);
                        merged.Add(finish);
                    }
                }
                return merged.ToArray();
            }

            private static int dayWork(int[] shifts)
            {
                int work = 0;
                for (int i = 0; i < shifts.Length; i += 2)
                    work += shifts[i + 1] - shifts[i];
                return work;
            }

            /// <summary>Working minutes of the day before minute m of it.</summary>
            private static int workBefore(int[] shifts, int m)
            {
                int work = 0;
                for (int i = 0; i < shifts.Length; i += 2)
                    work += Math.Clamp(m - shifts[i], 0, shifts[i + 1] - shifts[i]);
                return work;
            }

            private int weekday(int day) => (int)(((baseWeekday + (long)day) % 7 + 7) % 7);

            private int[] shiftsOfDay(int day) => exceptionShifts.TryGetValue(day, out var shifts) ? shifts : weekShifts[weekday(day)];

            private static int floorDay(long absoluteMinute) => (int)(absoluteMinute >= 0 ? absoluteMinute / MinutesPerDay : -((-absoluteMinute + MinutesPerDay - 1) / MinutesPerDay));

            private static int clamp(long value) => (int)Math.Clamp(value, int.MinValue, int.MaxValue);

            /// <summary>Working minutes from day 0's midnight to the midnight of the given day.</summary>
            private long cumAtDay(long[] table, int day)
            {
                int lastDay = tableFirstDay + table.Length - 1;
                if (day >= tableFirstDay && day <= lastDay)
                    return table[day - tableFirstDay];
                if (day > lastDay)
                {
                    long n = (long)day - lastDay;
                    long cum = table[table.Length - 1] + n / 7 * weekWork;
                    for (int j = 0; j < n % 7; j++)
                        cum += weekDayWork[weekday(lastDay + j)];
                    return cum;
                }
                long m = (long)tableFirstDay - day;
                long before = table[0] - m / 7 * weekWork;
                for (int j = 0; j < m % 7; j++)
                    before -= weekDayWork[weekday(day + j)];
                return before;
            }

            /// <summary>Working minutes from day 0's midnight to the given absolute minute.</summary>
            private long cumAt(long absoluteMinute)
            {
                int day = floorDay(absoluteMinute);
                return cumAtDay(tableCum, day) + workBefore(shiftsOfDay(day), (int)(absoluteMinute - (long)day * MinutesPerDay));
            }

            /// <summary>The day holding working minute n (counted from day 0's midnight).</summary>
            private int dayOfWorkingMinute(long[] table, long n)
            {
                if (n >= table[0] && n < table[table.Length - 1])
                {
                    int lo = 0, hi = table.Length - 2;
                    while (lo < hi)
                    {
                        int mid = (lo + hi + 1) / 2;
                        if (table[mid] <= n) lo = mid; else hi = mid - 1;
                    }
                    return tableFirstDay + lo;
                }
                if (weekWork == 0)
                    throw new InvalidOperationException($"Calendar '{sourceCalendar.Name}' has no working time beyond its exceptions");
                long day;
                long cum;
                if (n >= table[table.Length - 1])
                {
                    long weeks = (n - table[table.Length - 1]) / weekWork;
                    day = tableFirstDay + table.Length - 1 + 7 * weeks;
                    cum = table[table.Length - 1] + weeks * weekWork;
                }
                else
                {
                    long weeks = (table[0] - n + weekWork - 1) / weekWork;
                    day = tableFirstDay - 7 * weeks;
                    cum = table[0] - weeks * weekWork;
                }
                while (cum + weekDayWork[weekday((int)day)] <= n)
                {
                    cum += weekDayWork[weekday((int)day)];
                    day++;
                }
                return (int)day;
            }

            /// <summary>The absolute minute at which working minute n begins.</summary>
            private long startOfWorkingMinute(long n)
            {
                long[] table = tableCum;
                int day = dayOfWorkingMinute(table, n);
                long offset = n - cumAtDay(table, day);
                int[] shifts = shiftsOfDay(day);
                for (int i = 0; ; i += 2)
                {
                    int length = shifts[i + 1] - shifts[i];
                    if (offset < length)
                        return (long)day * MinutesPerDay + shifts[i] + offset;
                    offset -= length;
                }
            }

            public int ToWorkingTime(int realTime) => clamp(cumAt((long)realTime + baseMinute) - baseWork);

            public int ToRealTimeStart(int workingTime) => clamp(startOfWorkingMinute((long)workingTime + baseWork) - baseMinute);

            public int ToRealTimeFinish(int workingTime) => clamp(startOfWorkingMinute((long)workingTime + baseWork - 1) + 1 - baseMinute);

            public int GetWorkingMinutesBetween(int from, int to) => clamp(cumAt((long)to + baseMinute) - cumAt((long)from + baseMinute));

            /// <summary>
            /// The instant itself when it lies in a working period or on its finish, else the start
            /// of the next working period.
            /// </summary>
            public int ShiftToNextStartOrFinish(int realTime)
            {
                long a = (long)realTime + baseMinute;
                int day = floorDay(a);
                int m = (int)(a - (long)day * MinutesPerDay);
                if (m == 0)
                {
                    int[] previous = shiftsOfDay(day - 1);
                    if (previous.Length > 0 && previous[previous.Length - 1] == MinutesPerDay)
                        return realTime;
                }
                int[] shifts = shiftsOfDay(day);
                for (int i = 0; i < shifts.Length; i += 2)
                {
                    if (m < shifts[i])
                        return clamp((long)day * MinutesPerDay + shifts[i] - baseMinute);
                    if (m <= shifts[i + 1])
                        return realTime;
                }
                int lastTableDay = tableFirstDay + tableCum.Length - 1;
                for (int d = day + 1; ; d++)
                {
                    int[] next = shiftsOfDay(d);
                    if (next.Length > 0)
                        return clamp((long)d * MinutesPerDay + next[0] - baseMinute);
                    if (d > lastTableDay + 7)
                        throw new InvalidOperationException($"Calendar '{sourceCalendar.Name}' has no working time after minute {realTime}");
                }
            }

            /// <summary>
            /// Real minutes from the instant to the end of the working time it lies in (0 in
            /// non-working time; int.MaxValue when the work never stops).
            /// </summary>
            public int GetRealTimeDistanceToNextNonworkingPeriod(int realTime)
            {
                long a = (long)realTime + baseMinute;
                int day = floorDay(a);
                int m = (int)(a - (long)day * MinutesPerDay);
                int[] shifts = shiftsOfDay(day);
                for (int i = 0; i < shifts.Length; i += 2)
                {
                    if (shifts[i] <= m && m < shifts[i + 1])
                    {
                        long end = (long)day * MinutesPerDay + shifts[i + 1];
                        int lastTableDay = tableFirstDay + tableCum.Length - 1;
                        // A period ending at midnight continues into one starting at midnight.
                        for (int d = day + 1; end == (long)d * MinutesPerDay; d++)
                        {
                            int[] next = shiftsOfDay(d);
                            if (next.Length == 0 || next[0] != 0)
                                break;
                            if (d > lastTableDay + 7)
                                return int.MaxValue;
                            end = (long)d * MinutesPerDay + next[1];
                        }
                        return clamp(end - a);
                    }
                }
                return 0;
            }

            /// <summary>
            /// Extends the table of cumulative working minutes through the given real time, so
            /// conversions up to it are table look-ups.
            /// </summary>
            public void EnsureDomainRealTime(int maxRealTime)
            {
                long[] table = tableCum;
                int lastDay = tableFirstDay + table.Length - 1;
                int neededLastDay = floorDay((long)maxRealTime + baseMinute) + 1;
                if (neededLastDay <= lastDay)
                    return;
                var extended = new long[neededLastDay - tableFirstDay + 1];
                Array.Copy(table, extended, table.Length);
                for (int d = lastDay; d < neededLastDay; d++)
                    extended[d - tableFirstDay + 1] = extended[d - tableFirstDay] + weekDayWork[weekday(d)];
                tableCum = extended;
            }

            // The variants below compute the same functions: conversions are defined for every
            // instant, before the base date and beyond the table alike.
            public int ToWorkingTimeUnsafe(int realTime) => ToWorkingTime(realTime);

            public int ToWorkingTimeForPotentialNegative(int realTime) => ToWorkingTime(realTime);

            public int ToRealTimeStartUnsafe(int workingTime) => ToRealTimeStart(workingTime);

            public int ToRealTimeStartForPotentialNegative(int workingTime) => ToRealTimeStart(workingTime);

            public int ToRealTimeFinishUnsafe(int workingTime) => ToRealTimeFinish(workingTime);

            public int ToRealTimeFinishForPotentialNegative(int workingTime) => ToRealTimeFinish(workingTime);

            public int GetWorkingMinutesBetweenUnsafe(int from, int to) => GetWorkingMinutesBetween(from, to);

            public int GetWorkingMinutesBetweenForPotentialNegativeStart(int from, int to) => GetWorkingMinutesBetween(from, to);

            public int GetRealTimeDistanceToNextNonworkingPeriodForPotentialNegative(int realTime) => GetRealTimeDistanceToNextNonworkingPeriod(realTime);
        }

        /// <summary>
        /// Hands out one ProcessedCalendar per distinct working pattern (standard week and
        /// exceptions), numbered in the order first seen, all against one base date.
        /// </summary>
        public sealed class ProcessedCalendarCache
        {
            private readonly DateTime baseDate;
            private readonly Dictionary<string, ProcessedCalendar> byPattern = new Dictionary<string, ProcessedCalendar>();

            public ProcessedCalendarCache(DateTime baseDate)
            {
                this.baseDate = baseDate;
            }

            /// <summary>The processed calendar for the calendar's pattern, its table reaching at least domainMaxRealTime.</summary>
            public ProcessedCalendar GetProcessedCalendar(Calendar calendar, int domainMaxRealTime)
            {
                var key = new StringBuilder();
                foreach (WorkShift[] day in calendar.StandardShifts)
                {
                    foreach (WorkShift shift in day)
                        key.Append(shift.StartMinute).Append('-').Append(shift.FinishMinute).Append(',');
                    key.Append('|');
                }
                foreach (CalendarException exception in calendar.Exceptions)
                {
                    key.Append(exception.Date.Ticks).Append(':');
                    foreach (WorkShift shift in exception.Shifts)
                        key.Append(shift.StartMinute).Append('-').Append(shift.FinishMinute).Append(',');
                    key.Append(';');
                }
                if (!byPattern.TryGetValue(key.ToString(), out var processed))
                {
                    processed = new ProcessedCalendar(byPattern.Count, calendar, baseDate);
                    byPattern.Add(key.ToString(), processed);
                }
                processed.EnsureDomainRealTime(domainMaxRealTime);
                return processed;
            }
        }
    }
}
