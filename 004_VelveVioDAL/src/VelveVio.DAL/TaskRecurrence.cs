using System;

namespace VelveVio.DAL
{
    /// <summary>
    /// The recurrence of a task (one row of the Recurrence table).
    /// </summary>
    public class TaskRecurrence : EntityBase, ICloneable
    {
        #region Fields
        int m_RecurrenceID = -1;
        int m_TaskID = -1;
        DateTime m_StartTime = DateTime.Now;
        DateTime m_EndTime = DateTime.Now;
        int m_Interval = 0;
        string m_Recur = string.Empty;
        string m_RecurValue = string.Empty;
        string m_RecurKey = string.Empty;
        string m_RecurKeyValue = string.Empty;
        string m_RecurKeyValueCondition = string.Empty;
        DateTime m_RecurStartDate = DateTime.Now;
        string m_RecurType = string.Empty;
        string m_RecurTypeCondition = string.Empty;
        int m_RecurrenceCompleted = 0;
        string m_CreatedBy = string.Empty;
        DateTime m_CreatedOn = DateTime.Now;
        string m_ModifiedBy = string.Empty;
        DateTime m_ModifiedOn = DateTime.Now;
        #endregion

        #region Constructor
        /// <summary>
        /// A new recurrence, inserted by its first save
        /// </summary>
        public TaskRecurrence()
        {
            IsNew = true;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Key of the Recurrence row
        /// </summary>
        public int RecurrenceID
        {
            get { return m_RecurrenceID; }
            set
            {
                if (m_RecurrenceID != value)
                {
                    IsModified = true;
                    m_RecurrenceID = value;
                }
            }
        }

        /// <summary>
        /// The task the recurrence belongs to
        /// </summary>
        public int TaskID
        {
            get { return m_TaskID; }
            set
            {
                if (m_TaskID != value)
                {
                    IsModified = true;
                    m_TaskID = value;
                }
            }
        }

        /// <summary>
        /// Start of the daily time window
        /// </summary>
        public DateTime StartTime
        {
            get { return m_StartTime; }
            set
            {
                if (m_StartTime != value)
                {
                    IsModified = true;
                    m_StartTime = value;
                }
            }
        }

        /// <summary>
        /// End of the daily time window
        /// </summary>
        public DateTime EndTime
        {
            get { return m_EndTime; }
            set
            {
                if (m_EndTime != value)
                {
                    IsModified = true;
                    m_EndTime = value;
                }
            }
        }

        /// <summary>
        /// Interval between runs inside the time window
        /// </summary>
        public int Interval
        {
            get { return m_Interval; }
            set
            {
                if (m_Interval != value)
                {
                    IsModified = true;
                    m_Interval = value;
                }
            }
        }

        /// <summary>
        /// Index of Enums.Recur (one time, daily, weekly, monthly, yearly)
        /// </summary>
        public string Recur
        {
            get { return m_Recur; }
            set
            {
                if (m_Recur != value)
                {
                    IsModified = true;
                    m_Recur = value;
                }
            }
        }

        /// <summary>
        /// Value of the recurrence (every n days, weeks, ...)
        /// </summary>
        public string RecurValue
        {
            get { return m_RecurValue; }
            set
            {
                if (m_RecurValue != value)
                {
                    IsModified = true;
                    m_RecurValue = value;
                }
            }
        }

        /// <summary>
        /// Index of Enums.RecurKey
        /// </summary>
        public string RecurKey
        {
            get { return m_RecurKey; }
            set
            {
                if (m_RecurKey != value)
                {
                    IsModified = true;
                    m_RecurKey = value;
                }
            }
        }

        /// <summary>
        /// Value of the recurrence key (week days, day of month, ...)
        /// </summary>
        public string RecurKeyValue
        {
            get { return m_RecurKeyValue; }
            set
            {
                if (m_RecurKeyValue != value)
                {
                    IsModified = true;
                    m_RecurKeyValue = value;
                }
            }
        }

        /// <summary>
        /// Condition of the recurrence key value
        /// </summary>
        public string RecurKeyValueCondition
        {
            get { return m_RecurKeyValueCondition; }
            set
            {
                if (m_RecurKeyValueCondition != value)
                {
                    IsModified = true;
                    m_RecurKeyValueCondition = value;
                }
            }
        }

        /// <summary>
        /// First day of the recurrence
        /// </summary>
        public DateTime RecurStartDate
        {
            get { return m_RecurStartDate; }
            set
            {
                if (m_RecurStartDate != value)
                {
                    IsModified = true;
                    m_RecurStartDate = value;
                }
            }
        }

        /// <summary>
        /// Index of Enums.RecurType: "0" no end date, "1" end after occurrences, "2" end by date
        /// </summary>
        public string RecurType
        {
            get { return m_RecurType; }
            set
            {
                if (m_RecurType != value)
                {
                    IsModified = true;
                    m_RecurType = value;
                }
            }
        }

        /// <summary>
        /// Number of occurrences, or the end date as MM-dd-yyyy
        /// </summary>
        public string RecurTypeCondition
        {
            get { return m_RecurTypeCondition; }
            set
            {
                if (m_RecurTypeCondition != value)
                {
                    IsModified = true;
                    m_RecurTypeCondition = value;
                }
            }
        }

        /// <summary>
        /// Occurrences run so far
        /// </summary>
        public int RecurrenceCompleted
        {
            get { return m_RecurrenceCompleted; }
            set
            {
                if (m_RecurrenceCompleted != value)
                {
                    IsModified = true;
                    m_RecurrenceCompleted = value;
                }
            }
        }

        /// <summary>
        /// Created by
        /// </summary>
        public string CreatedBy
        {
            get { return m_CreatedBy; }
            set
            {
                if (m_CreatedBy != value)
                {
                    IsModified = true;
                    m_CreatedBy = value;
                }
            }
        }

        /// <summary>
        /// Created on
        /// </summary>
        public DateTime CreatedOn
        {
            get { return m_CreatedOn; }
            set
            {
                if (m_CreatedOn != value)
                {
                    IsModified = true;
                    m_CreatedOn = value;
                }
            }
        }

        /// <summary>
        /// Modified by
        /// </summary>
        public string ModifiedBy
        {
            get { return m_ModifiedBy; }
            set
            {
                if (m_ModifiedBy != value)
                {
                    IsModified = true;
                    m_ModifiedBy = value;
                }
            }
        }

        /// <summary>
        /// Modified on
        /// </summary>
        public DateTime ModifiedOn
        {
            get { return m_ModifiedOn; }
            set
            {
                if (m_ModifiedOn != value)
                {
                    IsModified = true;
                    m_ModifiedOn = value;
                }
            }
        }
        #endregion

        #region ICloneable Members

        public object Clone()
        {
            return MemberwiseClone();
        }

        #endregion
    }
}
