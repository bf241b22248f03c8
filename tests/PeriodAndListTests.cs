/*
 * Tests fix the date spans CPeriodHelper computes for each named period relative to a reference
 * time, its period labels, and the text joining done by CListHelper. Span wraps the out-parameter
 * call in a tuple, so each case is a single comparison. EndOf builds the last millisecond of a
 * day, which is how the closed spans end: they run from midnight of their first day to
 * 23:59:59.999 of their last.
 */
using System;
using System.Collections.Generic;
using Xunit;
using Period = Allador.Data.Common.CPeriodHelper.ePeriod;

namespace Allador.Data.Common.Tests
{
    public class PeriodAndListTests
    {
        private static (DateTime, DateTime) Span(Period period, DateTime reference)
        {
            new CPeriodHelper().EvaluateDateSpan(period, reference, out DateTime from, out DateTime to);
            return (from, to);
        }

        private static DateTime EndOf(int nYear, int nMonth, int nDay)
        {
            return new DateTime(nYear, nMonth, nDay, 23, 59, 59, 999);
        }

        [Fact]
        public void Labels_ComeFromTheResources()
        {
            CPeriodHelper helper = new CPeriodHelper();
            // The helper exposes 15 descriptors; an undefined period gets an empty label, and the
            // enum value 0 has no descriptor.
            Assert.Equal(15, helper.PeriodDescriptors.Length);
            Assert.Equal("Last hour", helper.GetPeriodLabel(Period.eLastHour));
            Assert.Equal("Next week", helper.GetPeriodDescriptor(Period.eNextWeek).ToString());
            Assert.Equal("Future", helper.GetPeriodLabel(Period.eFuture));
            Assert.Equal(string.Empty, helper.GetPeriodLabel((Period)99));
            Assert.Null(helper.GetPeriodDescriptor((Period)0));
        }

        [Fact]
        public void EvaluateDateSpan_RollsOverMonthsAndYears()
        {
            DateTime newYear = new DateTime(2027, 1, 1, 8, 0, 0);
            DateTime newYearsEve = new DateTime(2026, 12, 31, 20, 0, 0);

            // References at the turn of a year show month, day and year periods crossing into the
            // previous or next year instead of staying in the reference's year.
            Assert.Equal((new DateTime(2026, 12, 1), EndOf(2026, 12, 31)), Span(Period.eLastMonth, newYear));
            Assert.Equal((new DateTime(2026, 12, 31), EndOf(2026, 12, 31)), Span(Period.eYesterday, newYear));
            Assert.Equal((new DateTime(2027, 1, 1), EndOf(2027, 1, 31)), Span(Period.eNextMonth, newYearsEve));
            Assert.Equal((new DateTime(2027, 1, 1), EndOf(2027, 1, 1)), Span(Period.eTomorrow, newYearsEve));
            // A February reference in a non-leap year ends the month on day 28.
            Assert.Equal((new DateTime(2026, 2, 1), EndOf(2026, 2, 28)), Span(Period.eThisMonth, new DateTime(2026, 2, 14)));
            Assert.Equal((new DateTime(2026, 1, 1), EndOf(2026, 12, 31)), Span(Period.eLastYear, newYear));
            Assert.Equal((new DateTime(2027, 1, 1), EndOf(2027, 12, 31)), Span(Period.eNextYear, newYearsEve));
            Assert.Equal((new DateTime(2026, 1, 1), EndOf(2026, 12, 31)), Span(Period.eThisYear, newYearsEve));
            Assert.Equal((new DateTime(2026, 12, 13), EndOf(2026, 12, 13)), Span(Period.eToday, new DateTime(2026, 12, 13, 17, 0, 0)));
        }

        [Fact]
        public void EvaluateDateSpan_StartsWeeksOnMonday()
        {
            DateTime sunday = new DateTime(2026, 12, 13, 9, 0, 0);
            DateTime monday = new DateTime(2026, 12, 14, 9, 0, 0);

            // Weeks run Monday to Sunday. A Sunday reference lies in the week that began six days
            // earlier, so its last week starts thirteen days earlier and its next week starts the
            // following day.
            Assert.Equal((new DateTime(2026, 12, 7), EndOf(2026, 12, 13)), Span(Period.eThisWeek, sunday));
            // A Monday reference starts its own week, so this week begins at that Monday's
            // midnight and next week seven days later.
            Assert.Equal((new DateTime(2026, 12, 14), EndOf(2026, 12, 20)), Span(Period.eThisWeek, monday));
            Assert.Equal((new DateTime(2026, 11, 30), EndOf(2026, 12, 6)), Span(Period.eLastWeek, sunday));
            Assert.Equal((new DateTime(2026, 12, 7), EndOf(2026, 12, 13)), Span(Period.eLastWeek, monday));
            Assert.Equal((new DateTime(2026, 12, 14), EndOf(2026, 12, 20)), Span(Period.eNextWeek, sunday));
            Assert.Equal((new DateTime(2026, 12, 21), EndOf(2026, 12, 27)), Span(Period.eNextWeek, monday));
        }

        [Fact]
        public void EvaluateDateSpan_OpenAndFixedRanges()
        {
            DateTime now = new DateTime(2026, 12, 13, 17, 30, 0);
            // The last hour keeps the time of day instead of snapping to midnight: it starts
            // 59:59.999 before the reference and ends at it.
            Assert.Equal((now - new TimeSpan(0, 0, 59, 59, 999), now), Span(Period.eLastHour, now));
            // Future begins at the midnight after the reference and ends at DateTime.MaxValue. All
            // is a fixed wide range that ignores the reference, and an undefined period returns
            // the reference for both ends.
            Assert.Equal((new DateTime(2026, 12, 14), DateTime.MaxValue), Span(Period.eFuture, now));
            Assert.Equal((new DateTime(1800, 1, 1), EndOf(2999, 12, 31)), Span(Period.eAll, now));
            Assert.Equal((now, now), Span((Period)42, now));
        }

        [Fact]
        public void ListHelper_JoinsValuesWithTheSeparator()
        {
            Assert.Equal("1; 2; 3", CListHelper.ListToString(new List<int> { 1, 2, 3 }, ';'));
            Assert.Equal(string.Empty, CListHelper.ListToString(new List<int>(), ','));
            Assert.Equal("a, b", CListHelper.ListToString(new List<string> { "a", "b" }, ','));
            // Items are joined by the separator plus a space, with none after the last, and an
            // empty list gives an empty string. For a dictionary the values are joined and
            // trimmed, so ' x ' becomes 'x'.
            Assert.Equal("x| y", CListHelper.ListToString(new Dictionary<string, string> { { "1", " x " }, { "2", "y" } }, '|'));
            // Quoted lists wrap each item in apostrophes and double any apostrophe inside it.
            Assert.Equal("'O''Neil', 'b'", CListHelper.ListToQuotedString(new List<string> { "O'Neil", "b" }, ','));
            Assert.Equal("4, 5", CListHelper.ArrayToString(new[] { 4, 5 }, ','));

            // Both key helpers read the single integer element of each key, in array order.
            CDbKey[] keys = { new CDbKey(new CDbValueInt32("id", 8)), new CDbKey(new CDbValueInt32("id", 9)) };
            Assert.Equal(new List<int> { 8, 9 }, CListHelper.DbKeyArrayToIntList(keys));
            Assert.Equal("8, 9", CListHelper.DbKeyArrayToString(keys, ','));
        }
    }
}
