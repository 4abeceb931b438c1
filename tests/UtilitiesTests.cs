using System;
using velbeVo.Common;
using velbeVo.Helpers;
using Xunit;

namespace velbeVo.Tests
{
    public class UtilitiesTests
    {
        /// <summary>
        /// Each accepted shape, day-month-year with a dash or a slash and year-month-day, must land
        /// on the same day, 14 December 2026.
        /// </summary>
        [Theory]
        [InlineData("14-12-2026")]
        [InlineData("14/12/2026")]
        [InlineData("2026-12-14")]
        public void TypedDatesAreReadDayFirst(string typed)
        {
            Assert.Equal(new DateTime(2026, 12, 14), Utilities.GetTheDateTimeParsed(typed));
        }

        /// <summary>
        /// Blank text gives null, and so does text that is not a real day-first date. "31-02-2026"
        /// names no real day, and "12-31-2026" would only parse month-first. A null leaves that end
        /// of a range open rather than guessing a date.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("")]
        [InlineData("  ")]
        [InlineData("31-02-2026")]
        [InlineData("12-31-2026")]
        [InlineData("soon")]
        public void BlankOrBadDatesLeaveTheRangeOpen(string typed)
        {
            Assert.Null(Utilities.GetTheDateTimeParsed(typed));
        }

        [Fact]
        public void DisplayedDatesReadBackToTheSameDay()
        {
            var date = new DateTime(2026, 3, 4, 9, 5, 0);
            var shown = Utilities.ConvertDisplayableDateTime(date);
            Assert.Equal("04-Mar-2026", shown);
            // Convert.ToDateTime reads the shown text with the current culture. The shown form
            // drops the time, so it can only come back as date.Date.
            Assert.Equal(date.Date, Convert.ToDateTime(shown));
            var withTime = Utilities.ConvertToDateTimeString(date);
            Assert.Equal("04-Mar-2026 09:05", withTime);
            Assert.Equal(date, Convert.ToDateTime(withTime));
            Assert.Equal("09:05", Utilities.ConvertDateTimeToTime(date));
            Assert.Equal("2026-03-04", Utilities.ConvertIsoDateTime(date));
            Assert.Equal("04-03-2026", Utilities.ConvertToDateFormat(date));
            // GetTheDateTimeParsed must read ConvertToDateFormat's day-first output back to the
            // same day.
            Assert.Equal(date.Date, Utilities.GetTheDateTimeParsed(Utilities.ConvertToDateFormat(date)));
        }

        [Fact]
        public void MissingDatesShowAsNothing()
        {
            Assert.Null(Utilities.ConvertDisplayableDateTime(null));
            Assert.Null(Utilities.ConvertToDateTimeString(null));
            Assert.Null(Utilities.ConvertDateTime(null));
            Assert.Null(Utilities.ConvertDateTimeToTime(null));
            // DBNull.Value and null both give null, so an empty column and a missing value look
            // alike.
            Assert.Null(Utilities.ConvertToDaTimeFromDatabase(DBNull.Value));
            Assert.Null(Utilities.ConvertToDaTimeFromDatabase(null));
        }

        [Fact]
        public void DatabaseValuesConvertAsTheDashboardReadsThem()
        {
            Assert.Equal(string.Empty, Utilities.ConvertToString(DBNull.Value));
            Assert.Equal("42", Utilities.ConvertToString(42));
            // ConvertToInt accepts a long and text with surrounding spaces. It returns null for
            // DBNull and non-numbers, while ConvertToIntOnly and ConvertToInteger return 0
            // instead.
            Assert.Equal(7, Utilities.ConvertToInt(7L));
            Assert.Equal(7, Utilities.ConvertToInt(" 7 "));
            Assert.Null(Utilities.ConvertToInt(DBNull.Value));
            Assert.Null(Utilities.ConvertToInt("seven"));
            Assert.Equal(0, Utilities.ConvertToIntOnly(DBNull.Value));
            Assert.Equal(0, VelbeVoHelper.ConvertToInteger("x1"));
            Assert.Equal(3, VelbeVoHelper.ConvertToInteger("3"));
            Assert.True(Utilities.ConvertToBool(true));
            Assert.False(Utilities.ConvertToBool(DBNull.Value));
            Assert.Null(Utilities.ConvertToNullableBool(DBNull.Value));
            Assert.False(Utilities.ConvertToNullableBool("0"));
            var stored = new DateTime(2026, 1, 2, 3, 4, 5);
            Assert.Equal(stored, Utilities.ConvertToDaTimeFromDatabase(stored));
        }

        [Fact]
        public void ProgressAndCheckedShowAsWordsAndClasses()
        {
            Assert.Equal("New", Utilities.ConvertToProgressWord("10"));
            Assert.Equal("Action Required", Utilities.ConvertToProgressWord("70"));
            // A progress value without a word passes through unchanged, while the class falls back
            // to "progress-other".
            Assert.Equal("55", Utilities.ConvertToProgressWord("55"));
            Assert.Equal("progress-action-required", Utilities.ConvertToProgressClass("70"));
            Assert.Equal("progress-other", Utilities.ConvertToProgressClass(""));
            Assert.Equal("Yes", Utilities.ConvertToChecked("Y"));
            Assert.Equal("No", Utilities.ConvertToChecked(""));
            Assert.Equal("checked", Utilities.ConvertToCheckedClass("1"));
        }

        [Fact]
        public void OverdueNextActionsAreHighlighted()
        {
            Assert.Equal("highlight", Utilities.HighlightCssIfNextActionTimeHasCrossed(DateTime.Today.AddDays(-1), "23:59"));
            Assert.Equal("highlight", Utilities.HighlightCssIfNextActionTimeHasCrossed(DateTime.Today, DateTime.Now.AddMinutes(-5).ToString("HH:mm")));
            // A future date is never highlighted, whatever the time, and neither is a null date.
            Assert.Equal("", Utilities.HighlightCssIfNextActionTimeHasCrossed(DateTime.Today.AddDays(1), ""));
            Assert.Equal("", Utilities.HighlightCssIfNextActionTimeHasCrossed(null, "10:00"));
        }

        [Fact]
        public void UtcDifferenceNamesTheOffset()
        {
            // The offset is signed and zero-padded to two digits, for example UTC+01:00.
            Assert.Matches(@"^UTC[+-]\d\d:\d\d$", Utilities.GetUTCDifference());
        }
    }
}
