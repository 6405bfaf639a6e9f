using System;
using System.Data;

namespace VelveVio.DAL
{
    /// <summary>
    /// A data reader that returns null for database nulls, and closes the reader it wraps (and the command
    /// that reader came from, when given) when disposed.
    /// </summary>
    public class SafeDataReader : IDisposable
    {
        IDataReader m_DataReader;
        IDisposable m_Command;

        public SafeDataReader(IDataReader dataReader, IDisposable command = null)
        {
            m_DataReader = dataReader;
            m_Command = command;
        }

        public int FieldCount
        {
            get { return m_DataReader.FieldCount; }
        }

        /// <summary>
        /// Goes through GetValue, so it also yields null for a database null.
        /// </summary>
        public object this[int i]
        {
            get { return GetValue(i); }
        }

        public bool Read()
        {
            return m_DataReader.Read();
        }

        public string GetName(int i)
        {
            return m_DataReader.GetName(i);
        }

        public object GetValue(int i)
        {
            // Database nulls come back as null rather than DBNull.Value, so callers test for null.
            return m_DataReader.IsDBNull(i) ? null : m_DataReader.GetValue(i);
        }

        /// <summary>
        /// The reader is closed before the command it came from. The command is optional.
        /// </summary>
        public void Dispose()
        {
            m_DataReader.Dispose();
            if (m_Command != null)
                m_Command.Dispose();
        }
    }
}
