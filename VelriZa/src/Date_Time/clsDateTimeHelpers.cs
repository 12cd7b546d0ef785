/*
 * Converts times between UTC and a named system time zone, and snaps times onto minute or TimeSpan
 * steps; the methods share no state.
 */
using System;
using System.Runtime.InteropServices;

namespace VelriZa.Date_Time
{
    [ComVisible(false)]
    public static class clsDateTimeHelpers
    {
        #region Methods

        public static DateTime ConvertDateTimeFromUTC(DateTime utc, string timeZone)
        {
            TimeZoneInfo deviceTz = TimeZoneInfo.FindSystemTimeZoneById(timeZone);
            return TimeZoneInfo.ConvertTimeFromUtc(utc, deviceTz);
        }

        public static DateTime ConvertDateTimeToUTC(DateTime local, string timeZone)
        {
            DateTime utc;
            // Unspecified makes ConvertTimeToUtc read the value as a time in deviceTz, whatever
            // Kind it carried.
            DateTime unspecifiedLocalTime = DateTime.SpecifyKind(local, DateTimeKind.Unspecified);

            TimeZoneInfo deviceTz = TimeZoneInfo.FindSystemTimeZoneById(timeZone);
            utc = TimeZoneInfo.ConvertTimeToUtc(unspecifiedLocalTime, deviceTz);
            return utc;
        }

        public static DateTime RoundNearest(DateTime time, int minute)
        {
            DateTime dtmResult = time;

            if (time.Minute > 0 || time.Second > 0 || time.Millisecond > 0)
            {
                DateTime resultOne;

                // Seconds are dropped before this test. With minute 15, 10:07:59 gives 7 < 8 and
                // rounds to 10:00, while 10:08 rounds up to 10:15. The step restarts each hour,
                // and minute 0 throws DivideByZeroException.
                if (time.Minute % minute < (minute + 1) / 2)
                {
                    resultOne = new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0);
                    dtmResult = resultOne.AddMinutes(-(time.Minute % minute));
                }
                else
                {
                    resultOne = new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0);
                    dtmResult = resultOne.AddMinutes((time.Minute % minute) == 0 ? 0 : minute - time.Minute % minute);
                }
            }

            return dtmResult;
        }

        public static DateTime RoundUp(DateTime date, TimeSpan time)
        {
            // Ceiling division on ticks: with a 15-minute span, 10:07 becomes 10:15 and 10:15
            // stays as it is. The result's Kind is Unspecified.
            return new DateTime((date.Ticks + time.Ticks - 1) / time.Ticks * time.Ticks);
        }

        #endregion
    }
}
