/*
 * Turns an integer park time into calendar values. Each year spans 3600 time units and holds
 * twelve 300-unit months. Seasons come from the month number.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class Calendar
{
    public enum Season
    {
        WINTER,
        SPRING,
        SUMMER,
        AUTUMN
    }

    protected Calendar ()
    {}

    public static int getYear()
    {
        return Calendar.getYear(ParkInfo.ParkTime);
    }

    public static int getYear(int time)
    {
        // Integer division, so the year starts at 0. For example, time 7500 is year 2.
        return time / 3600;
    }

    public static int getMonth()
    {
        return Calendar.getMonth(ParkInfo.ParkTime);
    }

    public static int getMonth(int time)
    {
        // Months are 1-based: 7500 % 3600 = 300, and 300 / 300 + 1 gives month 2.
        return (time % 3600) / 300 + 1;
    }

    public static int getWeek()
    {
        return Calendar.getWeek(ParkInfo.ParkTime);
    }

    public static int getWeek(int time)
    {
        // Weeks are 75 units long and zero-based, so they run from 0 to 47 and there are four per
        // month.
        return (time % 3600) / 75;
    }

    public static float getMonthProgress()
    {
        return Calendar.getMonthProgress(ParkInfo.ParkTime);
    }

    public static float getMonthProgress(int time)
    {
        float val = (time % 3600) / 300f;
        // Returns only the fraction within the current month: 450 gives 1.5, so the result is 0.5.
        return val - Mathf.FloorToInt(val);
    }

    public static Season getSeason()
    {
        return getSeason(ParkInfo.ParkTime);
    }

    public static Season getSeason(int time)
    {
        int month = Calendar.getMonth(time);
        if(month == 12 || month == 1 || month == 2)
            return Season.WINTER;
        else if(month == 3 || month == 4 || month == 5)
            return Season.SPRING;
        else if(month == 6 || month == 7 || month == 8)
            return Season.SUMMER;
        else
            return Season.AUTUMN;
    }

    public static float getSeasonProgress()
    {
        return getSeasonProgress(ParkInfo.ParkTime);
    }

    public static float getSeasonProgress(int time)
    {
        // The cast depends on the enum order: WINTER 0, SPRING 1, SUMMER 2, AUTUMN 3.
        int season = (int) getSeason(time);
        float month = getMonth(time) + getMonthProgress(time);

        if(season == 0)
        {
            // Winter spans the year boundary, so January and February are shifted to 13 and 14.
            // For example, month 1.5 becomes 13.5, which gives (13.5 - 12) / 3 = 0.5.
            if(month < 12)
                month += 12f;

            return (month - 12) / 3f;
        }
        else if(season == 1)
            return (month - 3) / 3f;
        else if(season == 2)
            return (month - 6) / 3f;
        else
            return (month - 9) / 3f;
    }

    public static List<string> getMonthNames()
    {
        List<string> monthNames = new List<string>();
        // Gives 12 localized names, January first.
        for(int i = 1;i < 13;i++)
            monthNames.Add(Calendar.getMonthName(i));

        return monthNames;
    }

    public static string getMonthName(int month)
    {
        switch(month)
        {
            case 1: return I18N.GetString("January");
            case 2: return I18N.GetString("February");
            case 3: return I18N.GetString("March");
            case 4: return I18N.GetString("April");
            case 5: return I18N.GetString("May");
            case 6: return I18N.GetString("June");
            case 7: return I18N.GetString("July");
            case 8: return I18N.GetString("August");
            case 9: return I18N.GetString("September");
            case 10: return I18N.GetString("October");
            case 11: return I18N.GetString("November");
            // Any value outside 1 to 11, including 0 or 13, falls through to December.
            default: return I18N.GetString("December");
        }
    }
}
