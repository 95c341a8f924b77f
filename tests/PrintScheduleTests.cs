/*
 * Checks PrintSchedule.IsActiveAt against fixed dates for schedule types zero to four. Each test
 * builds a schedule with the setters and then asks about times on both sides of each boundary.
 * Mask turns readable '1'/'0' patterns into the characters the schedule expects. Schedule fills
 * the type and the daily start and end times, and tests add dates or masks after it.
 */
extern alias service;

using System;
using System.Linq;
using Xunit;
using PrintSchedule = service::PrintSchedule;

/// <summary>
/// The schedule window the monitor loop asks before each batch and each file, set up with the
/// calls LoadConfiguration makes for each schedule type.
/// </summary>
public class PrintScheduleTests
{
    /// <summary>
    /// The strings, looked up from the service's resource table, that stand for a marked and an
    /// unmarked position in a mask.
    /// </summary>
    private static readonly string Marked = service::ResourceLookup.et(-1876017187);
    private static readonly string Unmarked = service::ResourceLookup.et(-1876019175);

    /// <summary>
    /// A mask as the INI holds it, from a pattern of '1' (marked) and '0'.
    /// </summary>
    private static string Mask(string pattern)
    {
        // Each pattern character maps to one entry, so "0111110" yields seven entries, Marked in
        // positions two to six.
        return string.Concat(pattern.Select(c => c == '1' ? Marked : Unmarked));
    }

    private static PrintSchedule Schedule(short type, string startTime, string endTime)
    {
        PrintSchedule schedule = new PrintSchedule();
        schedule.ScheduleType(type);
        schedule.StartTime(DateTime.Parse(startTime));
        // A null end leaves the end time at DateTime.MaxValue, which the tests below treat as open
        // until the end of the day.
        schedule.EndTime(endTime == null ? DateTime.MaxValue : DateTime.Parse(endTime));
        return schedule;
    }

    private static bool At(PrintSchedule schedule, string time)
    {
        return schedule.IsActiveAt(DateTime.Parse(time));
    }

    [Fact]
    public void TypeZeroIsAlwaysActive()
    {
        PrintSchedule schedule = new PrintSchedule();
        schedule.ScheduleType(0);

        Assert.True(At(schedule, "2026-03-08 03:00"));
        Assert.True(schedule.IsActiveNow());
    }

    [Fact]
    public void TypeOneRunsFromStartToEnd()
    {
        PrintSchedule schedule = new PrintSchedule();
        schedule.ScheduleType(1);
        schedule.StartDate(DateTime.Parse("2026-03-02"));
        schedule.StartTime(DateTime.Parse("08:00"));
        schedule.EndDate(DateTime.Parse("2026-03-05"));
        schedule.EndTime(DateTime.Parse("17:00"));

        // Type one is a single span across days, not a daily window: 23:00 on the 3rd lies outside
        // 08:00 to 17:00 yet is active.
        Assert.True(At(schedule, "2026-03-03 23:00"));
        Assert.True(At(schedule, "2026-03-05 16:59"));
        Assert.False(At(schedule, "2026-03-02 07:59"));
        Assert.False(At(schedule, "2026-03-05 17:01"));

        // No end date or time in the INI: the start day, to its end.
        schedule.EndDate(DateTime.Parse("2026-03-02"));
        schedule.EndTime(DateTime.MaxValue);
        Assert.True(At(schedule, "2026-03-02 23:59"));
        Assert.False(At(schedule, "2026-03-03 00:01"));
    }

    [Fact]
    public void TypeTwoRunsEveryDayBetweenTheTimes()
    {
        PrintSchedule schedule = Schedule(2, "09:00", "17:00");

        Assert.True(At(schedule, "2026-03-08 12:00"));
        Assert.False(At(schedule, "2026-03-08 08:59"));
        Assert.False(At(schedule, "2026-03-08 17:30"));
    }

    [Fact]
    public void TypeThreeRunsOnTheMarkedWeekdays()
    {
        PrintSchedule schedule = Schedule(3, "09:00", "17:00");
        schedule.DaysMask(Mask("0111110"));

        // The expected results read the day mask from Sunday: 2026-03-04 is a Wednesday, a '1',
        // and 2026-03-08 is a Sunday, the leading '0'.
        Assert.True(At(schedule, "2026-03-04 10:00"));
        Assert.False(At(schedule, "2026-03-04 18:00"));
        Assert.False(At(schedule, "2026-03-08 10:00"));
    }

    [Fact]
    public void TypeFourRunsOnTheMarkedMonthDaysOrWeeks()
    {
        PrintSchedule schedule = new PrintSchedule();
        schedule.ScheduleType(4);
        schedule.IsWeekBased(false);
        schedule.StartTime(DateTime.Parse("09:00"));
        schedule.EndTime(DateTime.MaxValue);
        // Day 1 and the month's last day.
        schedule.DayOfMonthMask(Mask("1" + new string('0', 30) + "1"));

        // The pattern has 32 positions and the 31st is '0', so March 31 and February 28 are active
        // only through the final position, which stands for the last day of any month.
        Assert.True(At(schedule, "2026-03-01 10:00"));
        Assert.True(At(schedule, "2026-03-31 23:00"));
        Assert.True(At(schedule, "2026-02-28 10:00"));
        Assert.False(At(schedule, "2026-03-15 10:00"));
        // Day 1 is marked but 08:00 is before the start time, so the day mask alone does not make
        // a time active.
        Assert.False(At(schedule, "2026-03-01 08:00"));

        // Week based: the Mondays of the second week.
        schedule = Schedule(4, "09:00", "17:00");
        schedule.IsWeekBased(true);
        schedule.WeekMask(Mask("01000"));
        schedule.DaysMask(Mask("0100000"));

        // 2026-03-09 is the second Monday of March, the 2nd is the first Monday and the 10th is a
        // Tuesday, so the week mask and the day mask must both match.
        Assert.True(At(schedule, "2026-03-09 10:00"));
        Assert.False(At(schedule, "2026-03-02 10:00"));
        Assert.False(At(schedule, "2026-03-10 10:00"));
        Assert.False(At(schedule, "2026-03-09 18:00"));
    }
}
