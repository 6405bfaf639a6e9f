using System;
using System.Drawing;

namespace VelveVio.DAL
{
    public class RunAsUser : EntityBase
    {
        #region Fields
        int m_RunAsUserID = -1;
        string m_AccountName = string.Empty;
        bool m_IsServiceAccount=false;
        string m_UserName = string.Empty;
        string m_Password = string.Empty;
        string m_Domain = string.Empty;
        string m_CreatedBy = string.Empty;
        DateTime m_CreatedOn = DateTime.Now;
        string m_ModifiedBy = string.Empty;
        DateTime m_ModifiedOn = DateTime.Now;
        #endregion

        #region Constructor
        /// <summary>
        /// Default constructor
        /// </summary>
        public RunAsUser()
        {
            RunAsUserID = -1;
           
        }

        #endregion

        #region Properties
        /// <summary>
        /// RunAsUserID is a property which provides access to 'RunAsUserID' member variable
        /// </summary>
        public int RunAsUserID
        {
            get { return m_RunAsUserID; }
            set
            {
                if (m_RunAsUserID != value)
                {
                    IsModified = true;
                    m_RunAsUserID = value;
                }
            }
        }

        /// <summary>
        /// AccountName is a property which provides access to 'AccountName' member variable
        /// </summary>
        public string AccountName
        {
            get { return m_AccountName; }
            set
            {
                if (m_AccountName != value)
                {
                    IsModified = true;
                    m_AccountName = value;
                }
            }
        }

        /// <summary>
        /// IsServiceAccount is a property which provides access to 'IsServiceAccount' member variable
        /// </summary>
        public Boolean IsServiceAccount
        {
            get { return m_IsServiceAccount; }
            set
            {
                if (m_IsServiceAccount != value)
                {
                    IsModified = true;
                    m_IsServiceAccount = value;
                }
            }
        }

        /// <summary>
        /// UserName is a property which provides access to 'UserName' member variable
        /// </summary>
        public string UserName
        {
            get { return m_UserName; }
            set
            {
                if (m_UserName != value)
                {
                    IsModified = true;
                    m_UserName = value;
                }
            }
        }

        /// <summary>
        /// Password is a property which provides access to 'Password' member variable
        /// </summary>
        public string Password
        {
            get { return m_Password; }
            set
            {
                if (m_Password != value)
                {
                    IsModified = true;
                    m_Password = value;
                }
            }
        }

        /// <summary>
        /// Domain is a property which provides access to 'Domain' member variable
        /// </summary>
        public string Domain
        {
            get { return m_Domain; }
            set
            {
                if (m_Domain != value)
                {
                    IsModified = true;
                    m_Domain = value;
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



        public Image IsActiveImage
        {
            get
            {
                return   this.IsServiceAccount ? App.ImageResources.green : App.ImageResources.red;
            }
        }
        public Image EditImage
        {
            get
            {
                return  App.ImageResources.edit ;
            }
        } 
        public Image DelImage
        {
            get
            {
                return App.ImageResources.delete;
            }
        }
        #endregion
    }
}
