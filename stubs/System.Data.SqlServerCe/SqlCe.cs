// Stand-in for SQL Server Compact (System.Data.SqlServerCe), which is native Windows code.
// It holds only the members VelveVio.DAL calls and hands them on to SQLite (Mono.Data.Sqlite):
// the .sdf file is a SQLite database in WAL mode with a busy timeout, so the GUI and the service
// can open it at once. The SQL Server Compact dialect the DAL writes is rewritten for SQLite.
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>A connection to a database file (a relative path is taken from the program's folder); the file must exist (see <see cref="SqlCeEngine"/>).</summary>
    public class SqlCeConnection : IDisposable
    {
        internal readonly SqliteConnection Inner;
        readonly string _file;

        public SqlCeConnection(string connectionString)
        {
            _file = DataSource(connectionString);
            Inner = new SqliteConnection("Data Source=" + _file + ";Version=3;Journal Mode=WAL;Enlist=N");
        }

        internal static string DataSource(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Convert.ToString(builder["Data Source"])));
        }

        public ConnectionState State { get { return Inner.State; } }

        public void Open()
        {
            if (!File.Exists(_file))
                throw new InvalidOperationException("The database file cannot be found. Check the path to the database. [ Data Source = " + _file + " ]");
            Inner.Open();
            using (var pragma = Inner.CreateCommand())
            {
                pragma.CommandText = "PRAGMA busy_timeout=10000; PRAGMA journal_mode=WAL; PRAGMA wal_autocheckpoint=1;";
                pragma.ExecuteNonQuery();
            }
        }

        public void Close() { Inner.Close(); }

        public void Dispose() { Inner.Dispose(); }

        public SqlCeCommand CreateCommand() { return new SqlCeCommand { Connection = this }; }
    }

    /// <summary>Creates a new, empty database file.</summary>
    public class SqlCeEngine : IDisposable
    {
        readonly string _file;

        public SqlCeEngine(string connectionString) { _file = SqlCeConnection.DataSource(connectionString); }

        public void CreateDatabase()
        {
            if (File.Exists(_file))
                throw new InvalidOperationException("File already exists. [ Data Source = " + _file + " ]");
            using (var con = new SqliteConnection("Data Source=" + _file + ";Version=3;Journal Mode=WAL;Enlist=N"))
            using (var cmd = con.CreateCommand())
            {
                con.Open();
                cmd.CommandText = "PRAGMA journal_mode=WAL;";
                cmd.ExecuteNonQuery();
            }
        }

        public void Dispose() { }
    }

    public class SqlCeCommand : IDisposable
    {
        readonly SqlCeParameterCollection _parameters = new SqlCeParameterCollection();

        public SqlCeConnection Connection { get; set; }
        public string CommandText { get; set; }
        public SqlCeParameterCollection Parameters { get { return _parameters; } }

        internal SqliteCommand Prepare()
        {
            var cmd = Connection.Inner.CreateCommand();
            cmd.CommandText = Translate(CommandText);
            foreach (var p in _parameters.Items)
                cmd.Parameters.AddWithValue(p.ParameterName.StartsWith("@") ? p.ParameterName : "@" + p.ParameterName, p.Value ?? DBNull.Value);
            return cmd;
        }

        public DbDataReader ExecuteReader() { return Prepare().ExecuteReader(); }

        public int ExecuteNonQuery() { using (var cmd = Prepare()) return cmd.ExecuteNonQuery(); }

        public object ExecuteScalar() { using (var cmd = Prepare()) return cmd.ExecuteScalar(); }

        public void Dispose() { }

        /// <summary>Rewrites the SQL Server Compact dialect the DAL writes into SQLite's.</summary>
        internal static string Translate(string sql)
        {
            sql = Regex.Replace(sql, @"\bGetDate\s*\(\s*\)", "strftime('%Y-%m-%d %H:%M:%f','now','localtime')", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"@@IDENTITY", "last_insert_rowid()", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bSELECT\s+TOP\s*\(?\s*(\d+)\s*\)?\s+([^()]*)", "SELECT $2 LIMIT $1", RegexOptions.IgnoreCase);

            // One ALTER TABLE ... ADD of many columns becomes one ALTER per column
            var alter = Regex.Match(sql, @"^\s*ALTER\s+TABLE\s+(\S+)\s+ADD\s+(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (alter.Success)
                sql = string.Join(";", Regex.Split(alter.Groups[2].Value, @",(?![^(]*\))")
                    .Select(column => "ALTER TABLE " + alter.Groups[1].Value + " ADD COLUMN " + column.Trim()));

            // A bare ORDER BY column that the select list names qualified would be ambiguous in a join
            return Regex.Replace(sql, @"ORDER\s+BY\s+(\w+)(?=\s|,|$)", order =>
            {
                var qualified = Regex.Match(sql, @"\b\w+\." + order.Groups[1].Value + @"\b", RegexOptions.IgnoreCase);
                return qualified.Success ? "ORDER BY " + qualified.Value : order.Value;
            }, RegexOptions.IgnoreCase);
        }
    }

    public class SqlCeParameter
    {
        public string ParameterName { get; set; }
        public SqlDbType SqlDbType { get; set; }
        public object Value { get; set; }
    }

    public class SqlCeParameterCollection
    {
        internal readonly System.Collections.Generic.List<SqlCeParameter> Items = new System.Collections.Generic.List<SqlCeParameter>();

        public SqlCeParameter AddWithValue(string parameterName, object value)
        {
            var parameter = new SqlCeParameter { ParameterName = parameterName, Value = value };
            Items.Add(parameter);
            return parameter;
        }

        public SqlCeParameter Add(string parameterName, SqlDbType dbType)
        {
            var parameter = new SqlCeParameter { ParameterName = parameterName, SqlDbType = dbType };
            Items.Add(parameter);
            return parameter;
        }

        public void Clear() { Items.Clear(); }
    }

    public class SqlCeDataAdapter : IDisposable
    {
        readonly SqlCeCommand _command;

        public SqlCeDataAdapter(SqlCeCommand selectCommand) { _command = selectCommand; }

        public int Fill(DataTable dataTable)
        {
            using (var cmd = _command.Prepare())
            using (var adapter = new SqliteDataAdapter(cmd))
                return adapter.Fill(dataTable);
        }

        public void Dispose() { }
    }
}
