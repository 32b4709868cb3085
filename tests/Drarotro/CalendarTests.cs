using System;
using Drarotro;
using Drarotro.Scheduling;
using Xunit;
using static Tests.Drarotro.Network;

namespace Tests.Drarotro;

public class CalendarTests
{
    [Fact]
    public void Weekend_and_holiday_move_dates_across_non_working_time()
    {
        // Monday 8 January is a holiday; data date Thursday 4 January 8:00.
        var net = new Network(Standard(new DateTime(2024, 1, 8))) { DataDate = At(3, 8) };
        int a = net.Add(960), b = net.Add(960);
        net.Link(a, b, RelationshipType.FS);
        net.Calculate();

        // A: Thursday and Friday. B skips the weekend and the holiday: Tuesday 9 and Wednesday 10.
        Assert.Equal((At(3, 8), At(4, 16)), (net.ES(a), net.EF(a)));
        Assert.Equal((At(8, 8), At(9, 16)), (net.ES(b), net.EF(b)));
        Assert.Equal(At(9, 16), net.ProjectFinish);
        // B follows A directly, so both are critical.
        Assert.Equal(0, net.TotalFloat(a));
    }

    [Fact]
    public void A_working_exception_opens_a_weekend_day()
    {
        // Saturday 6 January works 8:00-12:00.
        Calendar standard = Standard();
        var calendar = new Calendar(1, "Standard", CalendarType.Base, standard.StandardShifts,
            new[] { new CalendarException(new DateTime(2024, 1, 6), new[] { new WorkShift(480, 720) }) }, standard.ConversionFactors);
        var net = new Network(calendar) { DataDate = At(3, 8) };
        int a = net.Add(960), b = net.Add(480);
        net.Link(a, b, RelationshipType.FS);
        net.Calculate();

        // B: 240 minutes on Saturday 8:00-12:00, the other 240 on Monday 8:00-12:00.
        Assert.Equal((At(5, 8), At(7, 12)), (net.ES(b), net.EF(b)));
    }

    [Theory]
    [InlineData(LagCalendarMode.Predecessor, false, false, 9)]
    [InlineData(LagCalendarMode.TwentyFourHour, false, false, 7)]
    [InlineData(LagCalendarMode.TwentyFourHour, true, false, 7)]
    [InlineData(LagCalendarMode.TwentyFourHour, true, true, 7)]
    public void Lags_run_on_the_chosen_lag_calendar(LagCalendarMode mode, bool sda, bool progressOverride, int successorStartDay)
    {
        var net = new Network { DataDate = At(3, 8), LagMode = mode, Mode = sda ? ForwardPassMode.SDA : ForwardPassMode.P6, ProgressOverride = progressOverride };
        int a = net.Add(960), b = net.Add(480);
        net.Link(a, b, RelationshipType.FS, 960);
        net.Calculate();

        // A finishes Fri 16:00. 960 working minutes on A's calendar are Monday and Tuesday, so B
        // starts Wednesday (day 9); 960 minutes of the 24-hour calendar end Sat 8:00, so B starts Monday.
        Assert.Equal(At(successorStartDay, 8), net.ES(b));
    }

    [Fact]
    public void Conversions_hold_beyond_the_exceptions_and_before_the_base_date()
    {
        var cache = new Calendars.ProcessedCalendarCache(BaseDate);
        Calendars.ProcessedCalendar calendar = cache.GetProcessedCalendar(Standard(new DateTime(2024, 1, 8)), 0);

        // Up to Monday 30 December 2024 8:00 (day 364) lie 52 weeks of 2400 working minutes less
        // the holiday's 480.
        Assert.Equal(At(364, 8), calendar.ToRealTimeStart(52 * 2400 - 480));
        Assert.Equal(52 * 2400 - 480, calendar.ToWorkingTime(At(364, 8)));
        // Before the base date: Friday 29 December 8:00 is 480 working minutes before it.
        Assert.Equal(-480, calendar.ToWorkingTimeForPotentialNegative(At(-3, 8)));
        Assert.Equal(At(-3, 8), calendar.ToRealTimeStartForPotentialNegative(-480));
        // Fri 8:00-16:00 and Mon 8:00-12:00.
        Assert.Equal(720, calendar.GetWorkingMinutesBetweenForPotentialNegativeStart(At(-3, 8), At(0, 12)));
        // The same working pattern is processed once.
        Assert.Same(calendar, cache.GetProcessedCalendar(Standard(new DateTime(2024, 1, 8)), At(400, 0)));
    }
}
