using System;
using System.Collections.Generic;

public static class TimeZoneConverter {
    private static Dictionary<string, int> historicUSDayLight = new Dictionary<string, int>();

    /// <summary>
    /// Only "CET" is recognised. Any other id returns the time unchanged, e.g. 12:00 on 10 July
    /// becomes 14:00 for "CET".
    /// </summary>
    public static DateTime FromUTCToTimezone(this DateTime dateTime, string timezoneId) {
        return dateTime + GetTimezoneUTCOffset(dateTime, timezoneId);
    }

    private static TimeSpan GetTimezoneUTCOffset(DateTime dateTime, string timezoneId) {
        switch(timezoneId) {
            case "CET":
                return (IsDSTEU(dateTime.Day, dateTime.Month, (int)dateTime.DayOfWeek)) ? TimeSpan.FromHours(2) : TimeSpan.FromHours(1);


            default:
                return TimeSpan.Zero;
        }
    }

    /// <summary>
    /// dow is 0 for Sunday. day - dow is the date of the latest Sunday, or today if today is
    /// Sunday; it can be 0 or negative. Example: Wednesday 3 November gives 0, so still DST.
    /// </summary>
    public static bool IsDSTUS(int day, int month, int dow) {
        //january, february, and december are out.
        if(month < 3 || month > 11) {
            return false;

        }
        //april to october are in
        if(month > 3 && month < 11) {
            return true;
        }
        int previousSunday = day - dow;
        //In march, we are DST if our previous sunday was on or after the 8th.
        if(month == 3) {
            return previousSunday >= 8;
        }
        //In November we must be before the first sunday to be dst.
        //That means the previous sunday must be before the 1st.
        return previousSunday <= 0;
    }

    /// <summary>
    /// Whole days only; the changeover hour is ignored. Example: Tuesday 27 March gives 25, so DST.
    /// Sunday 25 October also gives 25, so not DST.
    /// </summary>
    public static bool IsDSTEU(int day, int month, int dow) {
        //january, february, november and december are out.
        if(month < 3 || month > 10) {
            return false;
        }
        //april to september are in
        if(month > 3 && month < 10) {
            return true;
        }
        int previousSunday = day - dow;
        //In march, we are DST if our previous sunday was on or after the 25th.
        if(month == 3) {
            return previousSunday >= 25;
        }

        if(month == 10)
            return previousSunday < 25;
        return false;
    }
}
