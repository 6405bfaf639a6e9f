using System;

namespace VelveVio.DAL
{
    public class TaskRunHistory : EntityBase
    {
        #region Fields

        int m_TaskRunHistoryID;
        int m_TaskID;
        string m_TaskName;
        DateTime m_StartTime = DateTime.Now;
        DateTime m_EndTime = DateTime.MinValue;
        string m_Status = string.Empty;
        string m_Error = string.Empty;
        string m_CreatedBy = string.Empty;
        DateTime m_CreatedOn = DateTime.Now;
        string m_ModifiedBy = string.Empty;
        DateTime m_ModifiedOn = DateTime.Now;

        #endregion

        #region Constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public TaskRunHistory()
        {
            TaskRunHistoryID = -1;
        }

        #endregion

        #region Properties


        /// <summary>
        /// TaskRunHistoryID is a property which provides access to 'TaskRunHistoryID' member variable
        /// </summary>
        public int TaskRunHistoryID
        {
            get { return m_TaskRunHistoryID; }
            set { m_TaskRunHistoryID = value; }
        }

        /// <summary>
        /// TaskID is a property which provides access to 'TaskID' member variable
        /// </summary>
        public int TaskID
        {
            get { return m_TaskID; }
            set { m_TaskID = value; }
        }
        /// <summary>
        /// TaskName is a property which provides access to 'TaskName' member variable
        /// </summary>
        public string TaskName
        {
            get { return m_TaskName; }
            set { m_TaskName = value; }
        }

        /// <summary>
        /// StartTime is a property which provides access to 'StartTime' member variable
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
        /// EndTime is a property which provides access to 'EndTime' member variable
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
        /// Status is a property which provides access to 'Status' member variable
        /// </summary>
        public string Status
        {
            get { return m_Status; }
            set
            {
                if (m_Status != value)
                {
                    IsModified = true;
                    m_Status = value;
                }
            }
        }

        /// <summary>
        /// Error is a property which provides access to 'Error' member variable
        /// </summary>
        public string Error
        {
            get { return m_Error; }
            set
            {
                if (m_Error != value)
                {
                    IsModified = true;
                    m_Error = value;
                }
            }
        }
        

        /// <summary>
        /// CreatedBy is a property which provides access to 'CreatedBy' member variable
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
        /// CreatedOn is a property which provides access to 'CreatedOn' member variable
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
        /// ModifiedBy is a property which provides access to 'ModifiedBy' member variable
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
        /// ModifiedOn is a property which provides access to 'ModifiedOn' member variable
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
    }
}
