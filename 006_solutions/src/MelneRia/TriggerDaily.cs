/*
 * Holds settings for a daily trigger: a weekday-only flag and a repeat interval. Both are plain
 * stored values with no other logic.
 */
namespace MelneRia
{
    public class TriggerDaily
    {
        bool mIsEveryWeekDay;
        ushort mInterval;

        public TriggerDaily()
        {

        }

        public bool IsEveryWeekDay
        {
            get
            {
                return mIsEveryWeekDay;
            }
            set
            {
                mIsEveryWeekDay = value;
            }
        }

        /// <summary>
        /// Because Interval is a ushort, it always stays between 0 and 65535, and it starts at 0
        /// until set.
        /// </summary>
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

    }
}
