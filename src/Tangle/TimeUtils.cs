/*
 * Conversion and formatting helpers between DateTime, ISO-style timestamps, Unix seconds, hex tick
 * strings, time zones and readable spans. Failures of parsing and time-zone lookup are returned as
 * OneOf values instead of thrown. GetTimeSince feeds NiceFormattedTimeSpan, which uses the private
 * ItemString and the context struct to build text such as "1 year 1 month".
 */
using System;
using System.Globalization;
using OneOf;

namespace Tangle
{
    public static class TimeUtils
    {
        private const string DotNetFormatString = "yyyy-MM-dd'T'HH:mm:ss.fff'Z'";

        /// <summary>
        /// Gets a datetime object from the specified timestamp
        /// </summary>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        public static DateTime TimestampToDateTime(string timestamp)
        {
            // RoundtripKind makes a trailing Z give DateTimeKind.Utc rather than a local
            // conversion; the invariant culture keeps parsing independent of the machine locale.
            return DateTime.Parse(timestamp,
                                CultureInfo.InvariantCulture,
                                DateTimeStyles.RoundtripKind);
        }

        /// <summary>
        /// Gets a timestamp from the specified datetime object.
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static string DateTimeToTimestamp(DateTime dateTime)
        {
            // The literal Z in the format is correct only because of this conversion; an
            // Unspecified kind is treated as local here.
            dateTime = dateTime.ToUniversalTime();
            return dateTime.ToString(DotNetFormatString, CultureInfo.InvariantCulture);
        }

        public static DateTime FromTicksInHex(string hexDateTime)
        {
            // Reads the base-16 tick count, as produced by GetTicksInHex; for example "A" is 10
            // ticks. The result has Kind Unspecified.
            var l = Convert.ToInt64(hexDateTime, 16);
            var t = new DateTime(l);
            return t;
        }

        public static DateTime FromUnixTime(double secondsSinceEpoch)
        {
            var utc = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            utc = utc.AddSeconds(secondsSinceEpoch);
            // Returns local time: an argument of 0 gives the UTC epoch shifted by the machine's
            // offset.
            var local = utc.ToLocalTime();
            return local;
        }

        public static double ToUnixTime(DateTime date)
        {
            // Millisecond precision kept as a fraction: 1500 ms gives 1.5. Utc kinds use offset
            // zero, other kinds the local offset.
            return new DateTimeOffset(date).ToUnixTimeMilliseconds() / 1000d;
        }

        public static double GetUnixTime()
        {
            return ToUnixTime(DateTime.UtcNow);
        }

        public static string GetTicksInHex()
        {
            // Uppercase hex, padded to at least two digits.
            return (DateTime.UtcNow.Ticks).ToString("X2");
        }

        public static string GetSecondsInHex()
        {
            // Lowercase hex of whole seconds, for example 255 seconds gives "ff".
            return (new DateTimeOffset(DateTime.UtcNow)).ToUnixTimeSeconds().ToString("x");
        }

        /// <summary>
        /// tries to parse a TimeSpan from a string, and returns exceptions for each failed attempt
        /// </summary>
        /// <param name="timeSpanString"></param>
        /// <returns></returns>
        public static OneOf<TimeSpan, ArgumentNullException, FormatException, OverflowException>
            TryParseTimeSpanFromString(string timeSpanString)
        {
            try
            {
                // Parse uses the current culture; each of the three exception types it can throw
                // is handed back as a value.
                return TimeSpan.Parse(timeSpanString);
            }
            catch (ArgumentNullException nullException)
            {
                return nullException;
            }
            catch (FormatException formatException)
            {
                return formatException;
            }
            catch (OverflowException overflowException)
            {
                return overflowException;
            }
        }

        /// <summary>
        /// Tries to get the non utc time from the specified utc offset 
        /// </summary>
        /// <param name="localTimeUtcOffset">the time offset</param>
        /// <returns>the local time, or an ArgumentOutOfRangeException in case result is out of min/max range</returns>
        public static OneOf<DateTime, ArgumentOutOfRangeException> TryGetLocalDateTimeFromUtcOffset(
            TimeSpan localTimeUtcOffset)
        {
            try
            {
                var result = DateTime.UtcNow;
                // The sum keeps DateTimeKind.Utc; a result past DateTime's range throws and is
                // caught below as an ArgumentException.
                return result.Add(localTimeUtcOffset);
            }
            catch (ArgumentException argumentOutOfRange)
            {
                return new ArgumentOutOfRangeException(
                    $"The resulting DateTime value falls out of the acceptable min/max range. Error {argumentOutOfRange}");
            }
        }

        public static OneOf<DateTime, InvalidTimeZoneException, TimeZoneNotFoundException, ArgumentNullException>
            TryGetLocalDateTimeFromTimeZoneId(string timeZoneId)
        {
            // Checked before the try because the catches below do not cover a null id; other
            // exception types propagate.
            if (timeZoneId == null)
                return new ArgumentNullException(nameof(timeZoneId),
                    $"Passed TimeZoneId is null. Can't convert to local time with a null time zone id");
            try
            {
                var timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
                var localTime = DateTime.Now.ToUniversalTime();
                // Shifts the current UTC time by the zone's rules, including daylight saving.
                var localTimeFromTimeZone = TimeZoneInfo.ConvertTimeFromUtc(localTime, timeZoneInfo);
                return localTimeFromTimeZone;
            }
            catch (InvalidTimeZoneException invalidTimeZoneException)
            {
                return new InvalidTimeZoneException(
                    $"Couldn't convert time zone. Error {invalidTimeZoneException}");
            }
            catch (TimeZoneNotFoundException timezoneNotFoundException)
            {
                return new TimeZoneNotFoundException(
                    $"Couldn't find time zone with associated Id {timeZoneId}. Error {timezoneNotFoundException}");
            }
        }

        /// <summary>
        /// Builds up to numElements parts from the largest nonzero unit down. Trace with 400 days,
        /// 2 parts, not compact: 400/365 gives "1 year" and leaves 35 days; 35/31 gives "1 month"
        /// and leaves 4, then the count runs out, giving "1 year 1 month". A count of 0 returns "".
        /// </summary>
        public static string NiceFormattedTimeSpan(TimeSpan timeSpan, uint numElements, bool compact)
        {
            var context = new NiceElementPrintContext();
            context.compact = compact;
            string y = context.compact ? "y" : "year";
            string M = context.compact ? "M" : "month";
            string w = context.compact ? "w" : "week";
            string d = context.compact ? "d" : "day";
            string h = context.compact ? "h" : "hour";
            string m = context.compact ? "m" : "minute";
            string s = context.compact ? "s" : "second";


            string timeSinceString = "";
            while (numElements != 0)
            {
                if (!string.IsNullOrEmpty(timeSinceString))
                {
                    timeSinceString += " ";
                }

                // Years count as 365 days and months as 31, and each unit is derived from the
                // remaining days only, so the order of the checks below decides which unit is
                // printed.
                int years = (int) Math.Floor((double) (timeSpan.Days / 365f));
                int months = (int) Math.Floor((double) (timeSpan.Days / 31f));
                int weeks = (int) Math.Floor((double) (timeSpan.Days / 7f));
                int days = timeSpan.Days;
                int hours = timeSpan.Hours;
                int minutes = timeSpan.Minutes;
                int seconds = timeSpan.Seconds;

                if (years > 0)
                {
                    timeSinceString += ItemString(years, y, ref context);
                    timeSpan -= new TimeSpan(years * 365, 0, 0, 0);
                }
                else if (months > 0)
                {
                    timeSinceString += ItemString(months, M, ref context);
                    timeSpan -= new TimeSpan(months * 31, 0, 0, 0);
                }
                else if (weeks > 0)
                {
                    timeSinceString += ItemString(weeks, w, ref context);
                    timeSpan -= new TimeSpan(weeks * 7, 0, 0, 0);
                }
                else if (days > 0)
                {
                    timeSinceString += ItemString(days, d, ref context);
                    timeSpan -= new TimeSpan(days, 0, 0, 0);
                }
                else if (hours > 0)
                {
                    timeSinceString += ItemString(hours, h, ref context);
                    timeSpan -= new TimeSpan(0, hours, 0, 0);
                }
                else if (minutes > 0)
                {
                    timeSinceString += ItemString(minutes, m, ref context);
                    timeSpan -= new TimeSpan(0, 0, minutes, 0);
                }
                else
                {
                    // Seconds is the final unit and always ends the loop; a zero span prints "0
                    // seconds", and a negative span falls through to this branch.
                    timeSinceString += ItemString(seconds, s, ref context);
                    numElements = 0;
                }

                // Stops early when nothing remains, so exactly 7 days gives "1 week" alone.
                if (timeSpan.TotalSeconds <= 0)
                {
                    numElements = 0;
                }

                // The guard keeps the unsigned count from wrapping below zero after a branch has
                // already set it to 0.
                if (numElements != 0)
                {
                    numElements--;
                }
            }

            return timeSinceString;
        }

        public static string GetTimeSince(DateTime objDateTime, uint numElements, bool compact)
        {
            TimeSpan timeSince;
            var now = DateTime.Now;
            now = now.ToUniversalTime();
            // Subtraction ignores Kind, so objDateTime is treated as a UTC value.
            timeSince = now.Subtract(objDateTime);
            return NiceFormattedTimeSpan(timeSince, numElements, compact);
        }

        private static string ItemString(int value, string input, ref NiceElementPrintContext option)
        {
            // Only long form adds a plural "s" and a space: 2 gives "2 hours" and 1 gives "1
            // hour", while compact gives "2h".
            if (!option.compact && value != 1) input += "s";
            var result = value.ToString();
            if (!option.compact) result += " ";
            result += input;
            return result;
        }

        private struct NiceElementPrintContext
        {
            public bool compact;
        }
    }
}
