using System;

/// <summary>
/// The window in which the service prints, as LoadConfiguration reads it from the INI. Type 0:
/// always. 1: from the start date and time to the end date and time. 2: every day between the
/// start and end time. 3: between the times on the weekdays the days mask marks. 4: between the
/// times on the month days the month mask marks or, week based, in the weeks of the month the
/// week mask marks on the weekdays the days mask marks. An end time left unset runs to the end
/// of the day.
/// </summary>
internal sealed class PrintSchedule
{
    private short iScheduleType;
    private DateTime dtStartDate = DateTime.MaxValue;
    private DateTime dtStartTime = DateTime.MaxValue;
    private DateTime dtEndDate = DateTime.MaxValue;
    private DateTime dtEndTime = DateTime.MaxValue;
    private string strDaysMask = string.Empty;
    private bool bWeekBased;
    private string strDayOfMonthMask = string.Empty;
    private string strWeekMask = string.Empty;

    public void ScheduleType(short iType)
    {
        iScheduleType = iType;
    }

    public void StartDate(DateTime dtValue)
    {
        dtStartDate = dtValue;
    }

    public void StartTime(DateTime dtValue)
    {
        dtStartTime = dtValue;
    }

    public void EndDate(DateTime dtValue)
    {
        dtEndDate = dtValue;
    }

    public void EndTime(DateTime dtValue)
    {
        dtEndTime = dtValue;
    }

    /// <summary>
    /// 7 entries, one a weekday, indexed by DayOfWeek (Sunday first).
    /// </summary>
    public void DaysMask(string strMask)
    {
        strDaysMask = strMask;
    }

    public void IsWeekBased(bool bValue)
    {
        bWeekBased = bValue;
    }

    /// <summary>
    /// 32 entries: 0..30 are the days 1..31, 31 is the month's last day.
    /// </summary>
    public void DayOfMonthMask(string strMask)
    {
        strDayOfMonthMask = strMask;
    }

    /// <summary>
    /// 5 entries, one a week of the month: days 1-7, 8-14, 15-21, 22-28, 29-31.
    /// </summary>
    public void WeekMask(string strMask)
    {
        strWeekMask = strMask;
    }

    public bool IsActiveNow()
    {
        return IsActiveAt(DateTime.Now);
    }

    internal bool IsActiveAt(DateTime dtNow)
    {
        switch (iScheduleType)
        {
            case 1:
                return dtNow >= dtStartDate.Date + dtStartTime.TimeOfDay && dtNow <= dtEndDate.Date + dtEndTime.TimeOfDay;
            case 2:
                return IsInDailyWindow(dtNow);
            case 3:
                return IsInDailyWindow(dtNow) && IsMarked(strDaysMask, (int)dtNow.DayOfWeek);
            case 4:
                if (!IsInDailyWindow(dtNow))
                {
                    return false;
                }
                if (bWeekBased)
                {
                    return IsMarked(strWeekMask, (dtNow.Day - 1) / 7) && IsMarked(strDaysMask, (int)dtNow.DayOfWeek);
                }
                bool bLastDay = dtNow.Day == DateTime.DaysInMonth(dtNow.Year, dtNow.Month);
                return IsMarked(strDayOfMonthMask, dtNow.Day - 1) || (bLastDay && IsMarked(strDayOfMonthMask, 31));
            default:
                return true;
        }
    }

    /// <summary>
    /// Between the start and the end time of the day. An unset end time is DateTime.MaxValue,
    /// whose time of day is the day's last moment.
    /// </summary>
    private bool IsInDailyWindow(DateTime dtNow)
    {
        return dtNow.TimeOfDay >= dtStartTime.TimeOfDay && dtNow.TimeOfDay <= dtEndTime.TimeOfDay;
    }

    /// <summary>
    /// True when the entry is the marked value the service tests its masks for. Every entry is as
    /// long as that value (one character with the service's own strings).
    /// </summary>
    private static bool IsMarked(string strMask, int iIndex)
    {
        string strMarked = ResourceLookup.et(-1876017187);
        int iStart = iIndex * strMarked.Length;
        return iStart + strMarked.Length <= strMask.Length && string.CompareOrdinal(strMask, iStart, strMarked, 0, strMarked.Length) == 0;
    }
}
