using System;

namespace VelveVio.DAL
{
    public class SystemConfig : EntityBase
    {
        #region Fields
        Int32 m_SystemConfigID = -1;
        string m_Name = string.Empty;
        string m_Value = string.Empty;
        bool m_IsActive=false;
        string m_CreatedBy = string.Empty;
        DateTime m_CreatedOn = DateTime.Now;
        string m_ModifiedBy = string.Empty;
        DateTime m_ModifiedOn = DateTime.Now;
        #endregion

        #region Constructor
        /// <summary>
        /// Default constructor
        /// </summary>
        public SystemConfig()
        {
            SystemConfigID = -1;
           
        }

        #endregion

        #region Properties
        /// <summary>
        /// SystemConfigID is a property which provides access to 'SystemConfigID' member variable
        /// </summary>
        public Int32 SystemConfigID
        {
            get { return m_SystemConfigID; }
            set
            {
                if (m_SystemConfigID != value)
                {
                    IsModified = true;
                    m_SystemConfigID = value;
                }
            }
        }

        /// <summary>
        /// Name is a property which provides access to 'Name' member variable
        /// </summary>
        public string Name
        {
            get { return m_Name; }
            set
            {
                if (m_Name != value)
                {
                    IsModified = true;
                    m_Name = value;
                }
            }
        }

        /// <summary>
        /// Value is a property which provides access to 'Value' member variable
        /// </summary>
        public string Value
        {
            get { return m_Value; }
            set
            {
                if (m_Value != value)
                {
                    IsModified = true;
                    m_Value = value;
                }
            }
        }

        /// <summary>
        /// IsActive is a property which provides access to 'IsActive' member variable
        /// </summary>
        public Boolean IsActive
        {
            get { return m_IsActive; }
            set
            {
                if (m_IsActive != value)
                {
                    IsModified = true;
                    m_IsActive = value;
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
