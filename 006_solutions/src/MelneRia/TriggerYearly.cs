/*
 * Holds yearly trigger settings: an interval, flags for months and days of the month, and a nested
 * weekday pattern. The constructor creates every array and the nested object, and the setters can
 * replace each one.
 */
namespace MelneRia
{
    public class TriggerYearly
    {
        ushort mInterval;
        bool[] mMonth;
        bool[] mDaysOfMonth;
        TriggerMonthlyWeekDay mWeekDay;

        public TriggerYearly()
        {
            // Month gets 12 slots (indices 0 to 11) and DaysOfMonth gets 32 slots (indices 0 to
            // 31). The new TriggerMonthlyWeekDay brings its own default arrays.
            mMonth = new bool[12];
            mDaysOfMonth = new bool[31 + 1];
            mWeekDay = new TriggerMonthlyWeekDay();
        }

        public ushort Interval
        {
            get
            {
                return mInterval;
            }
            set
            {
                mInterval = value;

                if (mInterval < 0)
                    mInterval = 0;
            }
        }

        public bool[] Month
        {
            get
            {
                return mMonth;
            }
            set
            {
                mMonth = value;
            }
        }

        public bool[] DaysOfMonth
        {
            get {
                return mDaysOfMonth;
            }

            set
            {
                mDaysOfMonth = value;
            }
        }

        public TriggerMonthlyWeekDay WeekDay
        {
            get
            {
                return mWeekDay;
            }
            set
            {
                mWeekDay = value;
            }
        }
    }
}
