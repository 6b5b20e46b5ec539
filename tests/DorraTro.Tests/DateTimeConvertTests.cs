/*
 * Checks DateTimeConvert's period builders and timestamp helpers. Year, quarter and month ranges
 * start at the first instant and end on the last whole second. An invalid year or quarter gives
 * null, but an invalid month throws. The timestamp helpers count seconds from epochs that differ
 * by seven hours.
 */
using System;
using DorraTro.Common;
using Xunit;

namespace DorraTro.Tests
{
    public class DateTimeConvertTests
    {
        [Fact]
        public void YearRangeEndsOnLastSecondAndBadYearGivesNull()
        {
            DuringTimePeriod period = DateTimeConvert.GetYearTimeStamp(2024);
            Assert.Equal(new DateTime(2024, 1, 1), period.StartTimeDT);
            Assert.Equal(new DateTime(2024, 12, 31, 23, 59, 59), period.EndTimeDT);
            // EndTime is the timestamp string for EndTimeDT, so the two forms must agree.
            Assert.Equal(DateTimeConvert.GetTimeStamp(period.EndTimeDT), period.EndTime);
            Assert.Null(DateTimeConvert.GetYearTimeStamp(0));
        }

        [Fact]
        public void QuarterRangeAndUnknownQuarterGivesNull()
        {
            DuringTimePeriod period = DateTimeConvert.GetQuarterTimeStamp(2024, 2);
            Assert.Equal(new DateTime(2024, 4, 1), period.StartTimeDT);
            Assert.Equal(new DateTime(2024, 6, 30, 23, 59, 59), period.EndTimeDT);
            Assert.Null(DateTimeConvert.GetQuarterTimeStamp(2024, 5));
        }

        [Fact]
        public void MonthRangeEndsOnLastDayAndBadMonthThrows()
        {
            DuringTimePeriod period = DateTimeConvert.GetMonthTimeStamp(2024, 2);
            Assert.Equal(new DateTime(2024, 2, 1), period.StartTimeDT);
            // 2024 is a leap year, so February ends on the 29th.
            Assert.Equal(new DateTime(2024, 2, 29, 23, 59, 59), period.EndTimeDT);
            Assert.Throws<ArgumentOutOfRangeException>(() => DateTimeConvert.GetMonthTimeStamp(2024, 13));
        }

        [Fact]
        public void TimeStampsCountSecondsFromTheirEpochs()
        {
            DateTime day = new DateTime(1970, 1, 2);
            // This date is one day after 1970-01-01, so it is 86400 seconds from the epoch.
            Assert.Equal("86400", DateTimeConvert.GetTimeStamp(day));
            Assert.Equal(day, DateTimeConvert.GetdatetimeFromStamp(86400));
            DateTime now = new DateTime(2024, 5, 6, 7, 8, 9);
            // 25200 seconds is seven hours, so for the same input GetTimeStamp2 is expected to
            // come out that far below GetTimeStamp.
            Assert.Equal(int.Parse(DateTimeConvert.GetTimeStamp(now)) - 25200, int.Parse(DateTimeConvert.GetTimeStamp2(now)));
        }

        [Fact]
        public void TimeStamp3GivesTheUtcDate()
        {
            // 07:00 on the input is formatted as midnight of the same day, seven hours earlier.
            Assert.Equal("2024-01-01T00:00:00", DateTimeConvert.GetTimeStamp3(new DateTime(2024, 1, 1, 7, 0, 0)));
        }
    }
}
