// Stand-in for the Jet (Microsoft Access) OLE DB provider, whose System.Data.OleDb throws
// NotImplementedException on Mono. It declares only the OleDb classes and members that mBlog calls,
// is compiled into the site's assembly in place of System.Data's, and hands the work to SQLite
// through Mono.Data.Sqlite, doing what Jet does that SQLite does not: parameters bound by position
// (names ignored, extra ones ignored), SELECT TOP n, True = -1 and False = 0, Now(), YEAR(), MONTH(), DAY().
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbParameter
    {
        public OleDbParameter()
        {
        }

        // Jet binds by position: the name is not kept
        public OleDbParameter(string name, object value)
        {
            Value = value;
        }

        public object Value { get; set; }
    }

    public class OleDbParameterCollection : List<OleDbParameter>
    {
    }

    public class OleDbConnection : IDisposable
    {
        static OleDbConnection()
        {
            SqliteFunction.RegisterFunction(typeof(NowFunction));
            SqliteFunction.RegisterFunction(typeof(YearFunction));
            SqliteFunction.RegisterFunction(typeof(MonthFunction));
            SqliteFunction.RegisterFunction(typeof(DayFunction));
        }

        internal readonly SqliteConnection Connection;

        public OleDbConnection(string connectionString)
        {
            Connection = new SqliteConnection(connectionString);
        }

        public void Open()
        {
            Connection.Open();
        }

        public void Dispose()
        {
            Connection.Dispose();
        }
    }

    public class OleDbCommand
    {
        private readonly string commandText;
        private readonly OleDbConnection connection;

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            this.commandText = commandText;
            this.connection = connection;
            Parameters = new OleDbParameterCollection();
        }

        /// <summary>
        /// Stored but never read, so the SQL text is always run as is, unlike OleDbCommand, which
        /// uses CommandType to treat the text as a stored procedure name or a table name.
        /// </summary>
        public CommandType CommandType { get; set; }

        public OleDbParameterCollection Parameters { get; private set; }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand cmd = ToSqlite())
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public object ExecuteScalar()
        {
            using (SqliteCommand cmd = ToSqlite())
            {
                return cmd.ExecuteScalar();
            }
        }

        internal SqliteCommand ToSqlite()
        {
            // Jet: each @Name is only a place, filled by the parameter at the same position
            int places = 0;
            string sql = Regex.Replace(commandText, @"@\w+", m => "@p" + places++);
            if (Parameters.Count < places)
            {
                // Jet reports a missing parameter value as an OleDbException, but this stub throws
                // InvalidOperationException with the same message, so handlers that catch only
                // OleDbException will not see it.
                throw new InvalidOperationException("No value given for one or more required parameters.");
            }
            Match top = Regex.Match(sql, @"^\s*SELECT\s+TOP\s+(\d+)\s", RegexOptions.IgnoreCase);
            if (top.Success)
            {
                sql = "SELECT " + sql.Substring(top.Length) + " LIMIT " + top.Groups[1].Value;
            }
            sql = Regex.Replace(sql, @"\bTrue\b", "-1", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bFalse\b", "0", RegexOptions.IgnoreCase);

            SqliteCommand cmd = new SqliteCommand(sql, connection.Connection);
            for (int i = 0; i < places; i++)
            {
                object value = Parameters[i].Value ?? DBNull.Value;
                if (value is bool)
                {
                    value = (bool)value ? -1 : 0;
                }
                cmd.Parameters.Add(new SqliteParameter("@p" + i, value));
            }
            return cmd;
        }
    }

    public class OleDbDataAdapter
    {
        private readonly OleDbCommand selectCommand;

        public OleDbDataAdapter(OleDbCommand selectCommand)
        {
            this.selectCommand = selectCommand;
        }

        public int Fill(DataSet dataSet)
        {
            using (SqliteCommand cmd = selectCommand.ToSqlite())
            {
                return new SqliteDataAdapter(cmd).Fill(dataSet);
            }
        }
    }

    [SqliteFunction(Name = "NOW", Arguments = 0, FuncType = FunctionType.Scalar)]
    internal class NowFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            // Jet's Now() gives a Date value, but this stub returns local time as text in
            // yyyy-MM-dd HH:mm:ss form, so SQLite compares and sorts the results as strings.
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }

    internal abstract class DatePartFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[0] == null || args[0] is DBNull)
            {
                return null;
            }
            return Part(DateTime.Parse(args[0].ToString(), CultureInfo.InvariantCulture));
        }

        protected abstract int Part(DateTime date);
    }

    [SqliteFunction(Name = "YEAR", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal class YearFunction : DatePartFunction
    {
        protected override int Part(DateTime date) { return date.Year; }
    }

    [SqliteFunction(Name = "MONTH", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal class MonthFunction : DatePartFunction
    {
        protected override int Part(DateTime date) { return date.Month; }
    }

    [SqliteFunction(Name = "DAY", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal class DayFunction : DatePartFunction
    {
        protected override int Part(DateTime date) { return date.Day; }
    }
}
