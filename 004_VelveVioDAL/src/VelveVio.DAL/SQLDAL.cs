/*
 * SqlDal keeps only a connection string. Each call asks SqlDbLayer.GetInstance for that string and
 * forwards to the result, so this object holds no connection and Dispose releases nothing.
 */
using System;
using VelveVio.Common;

using System.Data.SqlServerCe;
namespace VelveVio.DAL
{
    public class SqlDal:IDisposable
    {
        private string m_ConnString = "";

        public SqlDal(string connString)
        {
            m_ConnString = connString;
        }

        public SqlCeConnection Connection
        {
            get
            {
                return SqlDbLayer.GetInstance(m_ConnString).Connection;
            }
        }

        public SafeDataReader ExecuteReader(string Query)
        {
            return SqlDbLayer.GetInstance(m_ConnString).ExecuteReader(Query);
        }
        public void Dispose()
        {
        }
    }
}
