using System;

using System.Globalization;

namespace MelneRia.Helper
{
    public static class DateTimeHelper
    {

        public static int Age(this DateTime dob)
        {
            // whole years: one less when this year's birthday is still to come
            int age = DateTime.Today.Year - dob.Year;
            // AddYears(-age) moves today back into the birth year for the comparison. Born in June
            // and asked in March, the year difference is one too high and is reduced. A 29
            // February birthday counts as reached only on 1 March in non-leap years, because
            // AddYears lands on 28 February.
            if (dob.Date > DateTime.Today.AddYears(-age))
                age--;
            return age;
        }

        public static Boolean IsMorning(this DateTime time)
        {
            // Exactly 12:00:00 counts as afternoon, never morning; only the time of day of this
            // value is used.
            return time.TimeOfDay < new DateTime(2000, 1, 1, 12, 0, 0).TimeOfDay;
        }

        public static Boolean IsAfternoon(this DateTime time)
        {
            return time.TimeOfDay >= new DateTime(2000, 1, 1, 12, 0, 0).TimeOfDay;
        }

        public static DateTime StartOfNextHour(this DateTime time)
        {
            // At 23:xx this yields midnight of the next day; minutes and seconds are dropped.
            return time.Date.AddHours(time.Hour + 1);
        }

        public static DateTime StartOfNextDay(this DateTime time)
        {
            return time.AddDays(1).Date;
        }

        public static DateTime StartOfThisWeek(this DateTime time)
        {
            DateTimeFormatInfo dfi = DateTimeFormatInfo.CurrentInfo;
            // Depends on the current culture's first day of the week. With Monday first, a
            // Wednesday steps back 2 days, and a Sunday gives -1, which the modulo turns into 6.
            int dayDiff = (int)time.DayOfWeek - (int)dfi.FirstDayOfWeek;
            // Ensure a positive value.
            dayDiff = (7 + dayDiff) % 7;
            // Time of day is dropped, so the result is midnight.
            return time.AddDays(-dayDiff).Date;
        }

        public static DateTime StartOfNextWeek(this DateTime time)
        {
            return time.StartOfThisWeek().AddDays(7);
        }

        public static DateTime StartOfNextMonth(this DateTime time)
        {
            DateTime nextMonth = time.AddMonths(1);
            // AddMonths rolls December over into January of the next year. Only year and month are
            // kept, so a day clamped by AddMonths does not matter.
            return new DateTime(nextMonth.Year, nextMonth.Month, 1);
        }

        public static DateTime StartOfThisMonth(this DateTime time)
        {
            return new DateTime(time.Year, time.Month, 1);
        }

        public static DateTime EndOfThisMonth(this DateTime time)
        {
            DateTime nextMonth = time.AddMonths(1);
            // Midnight of the last day, not its end, so a time later that day compares as after
            // this value. A leap-year February gives the 29th.
            return new DateTime(nextMonth.Year, nextMonth.Month, 1).AddDays(-1);
        }

        public static DateTime StartOfNextYear(this DateTime time)
        {
            DateTime nextYear = time.AddYears(1);
            return new DateTime(nextYear.Year, 1, 1);
        }

        #region Parse Miliseconds

        /// <summary>
        /// This static function allows for the parsing of a millisecond value into the collection of 
        /// days, hours, minutes, seconds, and remaining milliseconds that it represents.
        /// </summary>
        /// <param name="inputMiliSecs">Total number of milliseconds.</param>
        /// <param name="days">Days contained in the total number of milliseconds.</param>
        /// <param name="hours">Hours contained in the total number of milliseconds (less the number already contained in Days).</param>
        /// <param name="minutes">Minutes contained in the total number of milliseconds (less the number already contained in Hours).</param>
        /// <param name="seconds">Seconds contained in the total number of milliseconds (less the number already contained in Minutes).</param>
        /// <param name="miliSeconds">Milliseconds contained in the total number of milliseconds (less the number already contained in Seconds).</param>
        public static void MiliSecParse(int inputMiliSecs, out int days, out int hours, out int minutes, out int seconds, out int miliSeconds)
        {
            // Initialize 
            TimeSpan ts = new TimeSpan(0, 0, 0, 0, inputMiliSecs);

            // A negative input is kept and yields negative parts.
            MiliSecParse(ts, out days, out hours, out minutes, out seconds, out miliSeconds);
        }

        /// <summary>
        /// This static function allows for the parsing of a millisecond value into the collection of 
        /// days, hours, minutes, seconds, and remaining milliseconds that it represents.
        /// </summary>
        /// <param name="inputMiliSecs">Total number of milliseconds.</param>
        /// <param name="days">Days contained in the total number of milliseconds.</param>
        /// <param name="hours">Hours contained in the total number of milliseconds (less the number already contained in Days).</param>
        /// <param name="minutes">Minutes contained in the total number of milliseconds (less the number already contained in Hours).</param>
        /// <param name="seconds">Seconds contained in the total number of milliseconds (less the number already contained in Minutes).</param>
        /// <param name="miliSeconds">Milliseconds contained in the total number of milliseconds (less the number already contained in Seconds).</param>
        public static void MiliSecParse(double inputMiliSecs, out int days, out int hours, out int minutes, out int seconds, out int miliSeconds)
        {
            // Initialize 
            TimeSpan ts = new TimeSpan((long)inputMiliSecs * TimeSpan.TicksPerMillisecond);

            // The cast drops the fraction before scaling, so 1500.9 gives 1500 ms.
            MiliSecParse(ts, out days, out hours, out minutes, out seconds, out miliSeconds);
        }

        /// <summary>
        /// This static function allows for the parsing of a millisecond value into the collection of 
        /// days, hours, minutes, seconds, and remaining milliseconds that it represents.
        /// </summary>
        /// <param name="timeSpan">Time span to parse.</param>
        /// <param name="days">Days contained in the total number of milliseconds.</param>
        /// <param name="hours">Hours contained in the total number of milliseconds (less the number already contained in Days).</param>
        /// <param name="minutes">Minutes contained in the total number of milliseconds (less the number already contained in Hours).</param>
        /// <param name="seconds">Seconds contained in the total number of milliseconds (less the number already contained in Minutes).</param>
        /// <param name="miliSeconds">Milliseconds contained in the total number of milliseconds (less the number already contained in Seconds).</param>
        public static void MiliSecParse(TimeSpan timeSpan, out int days, out int hours, out int minutes, out int seconds, out int miliSeconds)
        {
            // Days is unbounded, and each other part stays below one unit of the next. For
            // example, 90061001 ms gives 1 day, 1 hour, 1 minute, 1 second and 1 ms. A negative
            // span makes every part negative or zero.
            days = timeSpan.Days;
            hours = timeSpan.Hours;
            minutes = timeSpan.Minutes;
            seconds = timeSpan.Seconds;
            miliSeconds = timeSpan.Milliseconds;
        }
        #endregion  //Parse Miliseconds

        #region Days in month & leapyear check

        /// <summary>
        /// Use this function to find the number of days in the current month.
        /// </summary>
        /// <param name="date">Date that you want to find the number of days for.</param>
        /// <returns>The total number of days in this month.</returns>
        public static int DaysInMonth(this DateTime date)
        {
            // Months not listed below keep 31.
            int days = 31;

            switch (date.Month)
            {
                case 2:
                    //February has 29 days when a leap year falls on it.
                    days = IsLeapYear(date) ? 29 : 28 ;
                    break;
                case 4:
                //April has 30 days
                case 6:
                //June has 30 days
                case 9:
                //September has 30 days
                case 11:
                //November has 30 days
                    days = 30;
                    break;
                default:
                    //Default is 31 
                    break;
            }

            return days;
        }

        /// <summary>
        /// Use this function to determine if the current year is a leap year.
        /// </summary>
        /// <param name="date">Date that you want to find the number of days for.</param>
        /// <returns>Whether or not this year is a leap year.</returns>
        public static bool IsLeapYear(this DateTime date)
        {
            // 1900 is not a leap year; 2000 is.
            int year = date.Year;

            //First check to see if the year is divisible by 4 without a remainder
            //and == 0.
            //Then check to see if this is not a multiple of 100 OR 
            //       if it is divisible by 400 without a remander (this
            //       will set the day equal to true (29)).
            return 
                (((year % 4 == 0) && ((year % 100 != 0)) || (year % 400 == 0)));
        }
        #endregion  //Days in month & leapyear check

        #region DateTime DayLight Saving
        /// <summary>
        /// Use this function to get Daylight Saving Time Offset Adjusted Time.
        /// </summary>
        /// <returns></returns>
        public static System.DateTime GetPCTimeNoDaylightSaving()
        {
            // Get Daylight Saving Time
            System.DateTime dtRet = System.DateTime.Now;

            // if TimeZone is DaylightSaving, remove the DaylightSaving-Offset
            System.TimeZone tzLocal = System.TimeZone.CurrentTimeZone ;
            // Removes this year's daylight delta from GetDaylightChanges. With a one-hour delta,
            // 14:30 in summer becomes 13:30.
            if ( tzLocal.IsDaylightSavingTime(dtRet) ) 
            {
                System.Globalization.DaylightTime dlTime = tzLocal.GetDaylightChanges( dtRet.Year ) ;
                dtRet -= dlTime.Delta;
            }

            return dtRet;
        }

        public static bool IsDaylightSavingTime()
        {
            return System.TimeZone.CurrentTimeZone.IsDaylightSavingTime(System.DateTime.Now);
        }

        public static bool IsDaylightSavingTime(System.DateTime date)
        {
            return System.TimeZone.CurrentTimeZone.IsDaylightSavingTime(date);
        }
        #endregion DateTime DayLight Saving

        #region Quarter
        public static int Quarter(this DateTime date)
        {
            // Integer division: months 1 to 3 give 1, months 4 to 6 give 2, and month 12 gives 4.
            return (date.Month + 2) / 3;
        }
        #endregion
    }
}
