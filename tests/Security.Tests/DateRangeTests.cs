/*
 * Tests for DateRange and its AbsoluteDate and RelativeDate end points: whether a range includes
 * the current moment, and how times are cut down to whole seconds.
 */
using System;
using AuditRemoting;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Absolute and relative end points of a date range.
    /// </summary>
    public class DateRangeTests
    {
        [Fact]
        public void AbsoluteRangeIncludesNowOnlyWhenItSpansNow()
        {
            // Margins of an hour on each side keep the checks stable however long the test takes.
            DateTime now = DateTime.UtcNow;
            Assert.True(new DateRange(now.AddHours(-1), now.AddHours(1)).IncludesNow());
            Assert.False(new DateRange(now.AddHours(-2), now.AddHours(-1)).IncludesNow());
            Assert.False(new DateRange(now.AddHours(1), now.AddHours(2)).IncludesNow());
        }

        [Fact]
        public void YesterdayUntilNowIncludesNow()
        {
            DateRange range = new DateRange(new RelativeDate(TimeSpan.FromDays(-1)), RelativeDate.Now);
            Assert.False(range.IsAbsoluteType);
            Assert.True(range.IncludesNow());
            Assert.True(range.Start.Value < range.End.Value);
        }

        [Fact]
        public void RelativeRangeFromEarlierTodayUntilTomorrowIncludesNow()
        {
            // At 10:00 local time the offset is 5:00, half the time since midnight. The range must
            // include now, so this start lies before now, as it would if the offset were counted
            // from the start of today and not from now.
            TimeSpan halfOfToday = TimeSpan.FromTicks((DateTime.Now - DateTime.Today).Ticks / 2);
            DateRange range = new DateRange(new RelativeDate(halfOfToday), new RelativeDate(TimeSpan.FromDays(1)));
            Assert.True(range.IncludesNow());
        }

        [Fact]
        public void AbsoluteDateHoldsWholeSecondUtc()
        {
            // Expected value: 19:15:43.900 local, converted to UTC, minus 900 ms. The fraction is
            // dropped toward the earlier second, not rounded up.
            DateTime local = new DateTime(2005, 10, 26, 19, 15, 43, 900, DateTimeKind.Local);
            DateTime value = new AbsoluteDate(local).Value;
            Assert.Equal(DateTimeKind.Utc, value.Kind);
            Assert.Equal(0, value.Millisecond);
            Assert.Equal(local.ToUniversalTime().AddMilliseconds(-900), value);
        }

        [Fact]
        public void RoundToSecondKeepsKind()
        {
            // 43.900 becomes 43, not 44. DateTime equality ignores Kind, so Kind is checked on its
            // own.
            DateTime rounded = DateRange.RoundToSecond(new DateTime(2005, 10, 26, 10, 15, 43, 900, DateTimeKind.Local));
            Assert.Equal(new DateTime(2005, 10, 26, 10, 15, 43), rounded);
            Assert.Equal(DateTimeKind.Local, rounded.Kind);
        }
    }
}
