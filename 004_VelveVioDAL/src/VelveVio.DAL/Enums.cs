/*
 * Enums groups the program's enums with a GetDescription extension method that uses reflection to
 * read the DescriptionAttribute on an enum member. Members without that attribute yield null.
 * Several descriptions are switch texts such as "/SEC". Two TaskMisc descriptions hold a {0}
 * placeholder that a caller fills with string.Format.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace VelveVio.DAL
{
    public static class Enums
    {
        /// <summary>
        /// Maps the value to its member name, finds the field declared for that name, and returns
        /// the attribute's text. For example, Recur.DAILY returns "Daily". Any step that finds
        /// nothing ends in null, and so does a member with no attribute, such as
        /// ManualTaskRunningState.RunNow.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            // As an extension method this can be called on a null Enum, and then GetType throws
            // NullReferenceException.
            Type type = value.GetType();
            // Enum.GetName returns null for a number with no named member, such as (Recur)7, so
            // that case returns null rather than throwing.
            string name = Enum.GetName(type, value);
            if (name != null)
            {
                FieldInfo field = type.GetField(name);
                if (field != null)
                {
                    DescriptionAttribute attr =
                           Attribute.GetCustomAttribute(field,
                             typeof(DescriptionAttribute)) as DescriptionAttribute;
                    if (attr != null)
                    {
                        return attr.Description;
                    }
                }
            }
            return null;
        }
        public enum DialogType
        {
            [Description("Folder")]
            Folder,
            [Description("File")]
            File
        }

        /// <summary>
        /// No Description attributes here, so GetDescription returns null for both members.
        /// </summary>
        public enum ManualTaskRunningState
        {
            Idle = 0,
            RunNow = 1
        }
        /// <summary>
        /// No explicit numbers, so the members are 0 to 6 in declaration order. Reordering them
        /// changes each member's number.
        /// </summary>
        public enum RecurKey
        {
            [Description("DailyRecurEveryDay")]
            DAILYRECUREVERYDAY,
            [Description("DailyRecurEveryWeekDay")]
            DAILYRECUREVERYWEEKDAY,
            [Description("WeeklyRecurEveryWeek")]
            WEEKLYRECUREVERYWEEK,
            [Description("MonthlyRecurDay")]
            MONTHLYRECURDAY,
            [Description("MonthlyRecurSpecificDay")]
            MONTHLYRECURSPECIFICDAY,
            [Description("YearlyRecurOn")]
            YEARLYRECURON,
            [Description("YearlyRecurOnThe")]
            YEARLYRECURONTHE

        }
        public enum RunAsAccountType
        {
            [Description("Local System Account")]
            LocalSystemAccount = 0,
            [Description("ServiceAccount")]
            ServiceAccount = 1
           
        }
        /// <summary>
        /// Numbers are fixed at 0 to 4, so reordering these members does not change their values.
        /// </summary>
        public enum Recur
        {
            [Description("One Time Only")]
            ONETIMEONLY=0,
            [Description("Daily")]
            DAILY = 1,
            [Description("Weekly")]
            WEEKLY = 2,
            [Description("Monthly")]
            MONTHLY = 3,
            [Description("Yearly")]
            YEARLY = 4
        }
        /// <summary>
        /// Implicitly numbered 0 to 2 in declaration order.
        /// </summary>
        public enum RecurType
        {
            [Description("NoEndDate")]
            NOENDDATE,
            [Description("EndAfterOccurance")]
            ENDAFTEROCCURANCE,
            [Description("EndBy")]
            ENDBY
            

        }

        /// <summary>
        /// DayOccurrence type
        /// </summary>
        /// <remarks>
        /// First, Second, Third, Fourth, Last
        /// </remarks>
        public enum DayOccurrence
        {
            /// <summary>
            /// Values run 0 to 4 with Last as 4. None has a Description, so GetDescription returns
            /// null.
            /// </summary>
            First,
            Second,
            Third,
            Fourth,
            Last
        }
        /// <summary>
        /// Fixed numbers 0 to 3 and no descriptions, so GetDescription returns null.
        /// </summary>
        public enum TaskExecutionWay
        {
            Manually = 0,
            LoggedInUser = 1,
            OnService = 2,
            TestingRecurrence = 3
        }

        /// <summary>
        /// Each description is the switch text for its option. The trailing comments give the
        /// option's label.
        /// </summary>
        public enum TaskCopyOption
        {
            [Description("/COPYALL")]
            COPYALL,//Copy All Files
            [Description("/MIRROR")]
            MIRROR,//Mirror Target
            [Description("/MOVE")]
            MOVE,//Move Files
            [Description("/DIR")]
            DIR,//Create Target Directory
            [Description("/COPYCHANGES")]
            COPYCHANGES//Copy Changes Only
        }
        public enum TaskCopyFlag
        {
            /// <summary>
            ///AUTO COPY
            /// </summary>
            [Description("")]
            AUTOCOPY,
            /// <summary>
            ///Copy With Security 
            /// </summary>
            [Description("/SEC")]
            COPYWITHSECURITY,
            [Description("/FL")]
            LOCKED, //Lock source file
            [Description("/DATE")]
            PRESERVEDATETIMESTAMP, //Preserve Date/Time Stamp
            [Description("/ROOT")]
            COPYASROOT,//Copy As Root
            [Description("/ATTRIBUTE")]
            ATTRIBUTE,//Attributees
            [Description("/DETECTFILECHANGESREALTIME")]
            DETECTFILECHANGESREALTIME,
            [Description("/USEBLOCKLEVELCOPY")]
            USEBLOCKLEVELCOPY//Copy files using block-level

        }
        /// <summary>
        /// LOG and LOGSIZE carry a {0} placeholder. For example,
        /// string.Format(TaskMisc.LOGSIZE.GetDescription(), 100) yields "/LOGLEN:100". LOGAPP has
        /// no placeholder.
        /// </summary>
        public enum TaskMisc
        {
            [Description("/LOG:{0}")]
            LOG,//LogDirectory:LogFilePath
            [Description("/LOGAPP")]
            LOGAPP,//Enable Logging though it has been set to OverWrite Log. Allows to append logging information to existing logs
            [Description("/LOGLEN:{0}")]
            LOGSIZE//Log FileSize
        }
        /// <summary>
        /// Sunday is 0 and Saturday is 6, the same numbering as System.DayOfWeek, so a cast between
        /// the two keeps the day.
        /// </summary>
        public enum WeekDays
        {
            [Description("Sunday")]
            Sunday,
            [Description("Monday")]
            Monday,
            [Description("Tuesday")]
            Tuesday,
            [Description("Wednesday")]
            Wednesday,
            [Description("Thursday")]
            Thursday,
            [Description("Friday")]
            Friday,
            [Description("Saturday")]
            Saturday
        }
        /// <summary>
        /// January is 0, one less than DateTime.Month. For example, a DateTime.Month of 3
        /// corresponds to (Month)2, which is March.
        /// </summary>
        public enum Month
        {
            [Description("January")]
            January,
            [Description("February")]
            February,
            [Description("March")]
            March,
            [Description("April")]
            April,
            [Description("May")]
            May,
            [Description("June")]
            June,
            [Description("July")]
            July,
            [Description("August")]
            August,
            [Description("September")]
            September,
            [Description("October")]
            October,
            [Description("November")]
            November,
            [Description("December")]
            December
        }
    }
}
