/*
 * Builds the bounds of a year, quarter or month both as DateTime values and as second counts, and
 * converts second counts back to DateTime. Every period ends at 23:59:59 on its last day, so both
 * bounds are inclusive. The year and quarter builders catch any exception and return null, but the
 * month builder lets invalid input throw. Counts are measured from a local-kind 1970-01-01, some
 * shifted by seven hours.
 */
using System;

namespace DorraTro.Common
{
    public static class DateTimeConvert
    {
        public static DuringTimePeriod GetYearTimeStamp(int year)
        {
            try
            {
                DateTime startTime = new DateTime(year, 1, 1);
                // The last day starts at midnight and is pushed to 23:59:59 below, the same end
                // time the quarter and month builders use.
                DateTime endTime = new DateTime(year, 12, 31);
                return new DuringTimePeriod()
                {
                    StartTime = GetTimeStamp(startTime),
                    EndTime = GetTimeStamp(endTime.AddHours(23).AddMinutes(59).AddSeconds(59)),
                    StartTimeDT = startTime,
                    EndTimeDT = endTime.AddHours(23).AddMinutes(59).AddSeconds(59),
                };
            }
            catch
            {
                // Reached when the year is outside the range DateTime accepts.
                return null;
            }
        }

        public static DuringTimePeriod GetQuarterTimeStamp(int year,int quarter)
        {
            try
            {
                DateTime startTime;
                DateTime endTime;
                switch (quarter)
                {
                    case 1:
                        startTime = new DateTime(year, 1, 1);
                        endTime = new DateTime(year, 3, 31,23,59,59);
                        break;
                    case 2:
                        startTime = new DateTime(year, 4, 1);
                        endTime = new DateTime(year, 6, 30, 23, 59, 59);
                        break;
                    case 3:
                        startTime = new DateTime(year, 7, 1);
                        endTime = new DateTime(year, 9, 30, 23, 59, 59);
                        break;
                    case 4:
                        startTime = new DateTime(year, 10, 1);
                        endTime = new DateTime(year, 12, 31, 23, 59, 59);
                        break;
                    default:
                        // The catch below takes this, so a bad quarter also yields null instead of
                        // an exception.
                        throw new ArgumentException("Quarter must be 1, 2, 3, or 4.");
                }

                return new DuringTimePeriod()
                {
                    StartTime = GetTimeStamp(startTime),
                    EndTime = GetTimeStamp(endTime),
                    StartTimeDT = startTime,
                    EndTimeDT = endTime,
                };
            }
            catch
            {
                return null;
            }
        }

        public static DuringTimePeriod GetMonthTimeStamp(int year,int month)
        {
            DateTime startTime = new DateTime(year, month, 1);
            // Going to the first of the next month and back one day gives the month's last day,
            // e.g. day 29 for February in a leap year. There is no try here, so a month outside
            // 1-12 throws.
            DateTime endTime = startTime.AddMonths(1).AddDays(-1);
            startTime = startTime.Date;
            endTime = endTime.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
            return new DuringTimePeriod()
            {
                StartTime = GetTimeStamp(startTime),
                EndTime = GetTimeStamp(endTime),
                StartTimeDT = startTime,
                EndTimeDT = endTime,
            };
        }
        public static DateTime GetdatetimeFromStamp(double timestamp)
        {
            // Inverse of GetTimeStamp: 86400 gives midnight one day after the epoch.
            DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Local);
            dateTime = dateTime.AddSeconds(timestamp);
            return dateTime;
        }

        public static string GetTimeStamp(DateTime day)
        {
            TimeSpan ts = day.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local));
            // Only ticks are compared, so the argument's Kind is ignored, and the int cast drops
            // any fraction: 90.7 seconds becomes "90".
            return ((int)ts.TotalSeconds).ToString();
        }
        public static string GetTimeStamp2(DateTime day) // convert theo UTC+7
        {
            // Measuring from 07:00 makes each result 25200 seconds smaller than GetTimeStamp for
            // the same input.
            TimeSpan ts = day.Subtract(new DateTime(1970, 1, 1, 7, 0, 0, DateTimeKind.Local));
            return ((int)ts.TotalSeconds).ToString();
        }
        public static string GetTimeStamp3(DateTime day) // convert theo UTC+7
        {
            TimeSpan ts = day.Subtract(new DateTime(1970, 1, 1, 7, 0, 0, DateTimeKind.Local));
            // Adding the count back to the epoch gives the input moved back seven hours with
            // fractions dropped, e.g. 10:30:15 formats as ...T03:30:15.
            return new DateTime(1970, 1, 1).AddSeconds((int)ts.TotalSeconds).ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
    public class DuringTimePeriod
    {
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public DateTime StartTimeDT { get; set; }
        public DateTime EndTimeDT { get; set; }
    }
}
