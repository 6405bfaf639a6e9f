using System;
using System.Configuration;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace VelveVio.DAL
{
    /// <summary>
    /// Base of the repositories: the connection string of the job database (created from the shipped
    /// schema when its file is missing) and the binding of a data row to an entity.
    /// </summary>
    public abstract class BaseRepository
    {
        #region Variable Declaration

        static string _connectionString;
        static string _checkedConnectionString;
        static string _databaseConnectionString;
        static readonly object _sync = new object();

        #endregion

        #region Properties

        /// <summary>
        /// The job database: the connection string "VelveVio" of app.config (a relative path is taken from the
        /// program's folder), else VelveVio.sdf in the program's folder.
        /// </summary>
        public static string ConnectionString
        {
            get
            {
                if (_connectionString == null)
                {
                    ConnectionStringSettings setting = ConfigurationManager.ConnectionStrings["VelveVio"];
                    _connectionString = setting != null ? setting.ConnectionString
                        : "Data Source=VelveVio.sdf";
                }
                return _connectionString;
            }
            set { _connectionString = value; }
        }

        /// <summary>
        /// The connection string of the job database, with its file's full path; the database is created first if its file is missing.
        /// </summary>
        protected string connectionString
        {
            get
            {
                string cs = ConnectionString;
                lock (_sync)
                {
                    // A new value assigned to ConnectionString differs from the checked one, so
                    // the next access resolves and, if needed, creates that database; the lock
                    // lets only one thread create the file.
                    if (cs != _checkedConnectionString)
                    {
                        _databaseConnectionString = CreateDatabase(cs);
                        _checkedConnectionString = cs;
                    }
                    return _databaseConnectionString;
                }
            }
        }

        #endregion

        #region Supported Method

        /// <summary>
        /// Creates the database file from the shipped schema (Schema.sql) when it does not exist yet; returns the
        /// connection string with the file's full path (a service's working and base folder need not be the program's).
        /// </summary>
        static string CreateDatabase(string cs)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = cs };
            // Path.Combine keeps an absolute Data Source unchanged and places a relative one under
            // the assembly's folder, so "Data Source=Data\VelveVio.sdf" with the assembly in
            // C:\App becomes C:\App\Data\VelveVio.sdf.
            builder["Data Source"] = Path.Combine(Path.GetDirectoryName(typeof(BaseRepository).Assembly.Location), Convert.ToString(builder["Data Source"]));
            cs = builder.ConnectionString;
            if (File.Exists(Convert.ToString(builder["Data Source"])))
                return cs;

            using (SqlCeEngine engine = new SqlCeEngine(cs))
                engine.CreateDatabase();

            using (StreamReader schema = new StreamReader(typeof(BaseRepository).Assembly.GetManifestResourceStream("VelveVio.DAL.Schema.sql")))
            using (SqlCeConnection connection = new SqlCeConnection(cs))
            {
                connection.Open();
                SqlCeCommand command = connection.CreateCommand();
                // Statements in Schema.sql are separated by ';', so no statement may contain a ';'
                // of its own.
                foreach (string statement in schema.ReadToEnd().Split(';'))
                {
                    // Skips the empty or blank piece after the last ';' and between doubled
                    // separators.
                    if (statement.Trim().Length == 0) continue;
                    command.CommandText = statement;
                    command.ExecuteNonQuery();
                }
            }
            return cs;
        }

        /// <summary>
        /// Copies each column of the current row into the entity property of the same name (case ignored);
        /// nulls are skipped and values converted to the property type. The entity is then neither new nor modified.
        /// </summary>
        protected void BindDataToObject(object entity, SafeDataReader reader)
        {
            for (int i = 0; i < reader.FieldCount; i++)
            {
                object value = reader.GetValue(i);
                PropertyInfo property = entity.GetType().GetProperty(reader.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                // A null value leaves the property as it was; columns without a writable property
                // of that name are ignored.
                if (value == null || property == null || !property.CanWrite)
                    continue;

                if (property.PropertyType == typeof(DateTime) && value is string)
                    value = DateTime.Parse((string)value, CultureInfo.InvariantCulture);

                // Property types must be ones Convert.ChangeType can produce from the column's
                // value, otherwise this throws.
                property.SetValue(entity, Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture), null);
            }

            // Cleared after all setters have run, so the loaded entity ends neither new nor
            // modified whatever the setters did.
            EntityBase entityBase = entity as EntityBase;
            if (entityBase != null)
                entityBase.IsNew = entityBase.IsModified = false;
        }

        #endregion
    }
}
