/*
 * Converts dates to plain numbers: today's local date as a yyyymmdd integer, and whole seconds
 * elapsed since 1970 for a given DateTime.
 */
using System;

public static class DateTimeHelper 
{
    public static Int32 dateToNumber()
    {
        var now = DateTime.Now;
        return (now.Year * 10000 + now.Month * 100 + now.Day);
    }

    public static long ToUnixTimeSeconds(this DateTime date)
    {
        return (long)(date - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
    }
}
