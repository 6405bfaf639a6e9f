/*
 * Holds two bool flag arrays for a monthly trigger: one marks week numbers and one marks days of
 * the week.
 */
using System;

namespace MelneRia
{
    public class TriggerMonthlyWeekDay
    {
        
        bool[] mWeekNumber;
        bool[] mDayOfWeek;

        public TriggerMonthlyWeekDay()
        {
            // Five slots, indices 0 to 4. The day array gets one slot per DayOfWeek value, seven
            // in all, so (int)DayOfWeek can index it. The setters accept any array, so these sizes
            // hold only for the defaults.
            mWeekNumber = new bool[4 + 1];
            mDayOfWeek = new bool[Enum.GetValues(typeof(DayOfWeek)).Length];
        }

        public bool[] WeekNumber
        {
            get
            {
                return mWeekNumber;
            }
            set
            {
                mWeekNumber = value;
            }
        }

        public bool[] DayOfWeek
        {
            get
            {
                return mDayOfWeek;
            }
            set
            {
                mDayOfWeek = value;
            }
        }
    }

}
