/*
 * Keeps one process-wide SQL Server Compact connection, opened when the single instance is built,
 * and runs text queries over it. Only the first successful GetInstance call uses its connection
 * string; later calls return the existing instance and ignore theirs. The constructor opens the
 * connection at once, so a bad connection string throws out of GetInstance and no instance is
 * stored. ExecuteReader builds each command on the shared connection and hands the reader and
 * command to SafeDataReader. Dispose closes and releases that connection.
 */
using System;
using System.Data.SqlServerCe;
using System.Data;
using VelveVio.Common;

namespace VelveVio.DAL
{
    public class SqlDbLayer
    {
        private string m_connString = string.Empty;
        private SqlCeConnection m_con = null;

        private SqlDbLayer(string connString)
        {
            m_connString = connString;
            CreateConnection();
        }

        private static SqlDbLayer m_Instance = null;
        
        protected static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(SqlDal));
        
        /// <summary>
        /// To get a singleton instance of SqlDbLayer
        /// </summary>
        public static SqlDbLayer GetInstance(string connString)
        {
            if (m_Instance == null)
            {
                // the instance of a thread that comes second is closed again
                SqlDbLayer instance = new SqlDbLayer(connString);
                // Racing threads may each build and open a connection, but only the first to
                // publish is kept, so every caller gets the same object.
                if (System.Threading.Interlocked.CompareExchange(ref m_Instance, instance, null) != null)
                    instance.Dispose();
            }
            return m_Instance;
        }




        public SqlCeConnection Connection
        {
            get
            {
                return m_con;
            }
        }

        private void CreateConnection()
        {
            try
            {
                m_con = new SqlCeConnection(m_connString);
                OpenConn();
            }
            catch (Exception ex)
            {
                // Only the message is passed, so the Info branch runs rather than the detailed
                // Error branch.
                LogMessageToFile(ex.Message);
                // Clearing the field before rethrowing leaves no half-built connection behind.
                m_con = null;
                throw;
            }

            
        }

        //Methods
        private void OpenConn()
        {
         
            // Opens only from Closed; any other state is left untouched.
            if (m_con != null && m_con.State == System.Data.ConnectionState.Closed)
            {
                m_con.Open();
            }
        }
        private void CloseConn()
        {

            if (m_con != null && m_con.State == System.Data.ConnectionState.Open)
            {
                m_con.Close();
            }
        }
        
        public SafeDataReader ExecuteReader(string query)
        {
            try
            {
                SqlCeCommand cmd = Connection.CreateCommand();
                cmd.CommandText = query;
                return new SafeDataReader(cmd.ExecuteReader(), cmd);
            }
            catch (Exception)
            {
                // The query text is logged, then the original exception is rethrown unchanged.
                log.Info("Error in sql : " + Environment.NewLine + query);
                throw;
            }
        }
       
        public void Dispose()
        {
            CloseConn();
            m_con.Dispose();
        }

        private void LogMessageToFile(string strMessage, Exception ex = null)
        {



            if (ex == null)
                log.Info("VelveVio : " + strMessage);
            else
                log.Error("VelveVio : " + strMessage + Environment.NewLine + LoggerDetailedError.GetDetailedErrorMessage(ex));

        }
    }
}
