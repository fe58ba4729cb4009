/*
 * Converts Unix timestamps to local DateTime and DateTime back to whole Unix seconds.
 */
using WelsaZa.Models.JsonObjects;
using System;

namespace WelsaZa.Helpers
{
    public static class TimeConverter
    {
        public static DateTime UnixTimeStampToDateTime(this long unixTimeStamp)
        {
            var dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            dtDateTime = dtDateTime.AddSeconds(unixTimeStamp.ToSeconds()).ToLocalTime();
            return dtDateTime;
        }

        /// <summary>
        /// Values above 1000000000000 are read as milliseconds, so 1600000000000 becomes
        /// 1600000000, while 1600000000 passes through unchanged.
        /// </summary>
        static long ToSeconds(this long time)
        {
            if (time <= 1000000000000)
                return time;

            return time / 1000;
        }

        public static long DateTimeToUnixTimestamp(DateTime dateTime)
        {
            // The subtraction ignores the epoch's Unspecified kind, and the cast drops fractional
            // seconds.
            return (long)(dateTime.ToUniversalTime() -
                   new DateTime(1970, 1, 1))
                  .TotalSeconds;
        }
    }
}
