/*
 * Runs one OLE DB command per call. Each public method opens its own connection from the given
 * connection string and hands it to PrepareCommand, which builds the command, adds the parameters
 * and opens the connection. The method then runs the command, clears the parameter collection and
 * lets the using block close the connection. MakeInParam builds the parameters callers pass in.
 * Results come back as a row count, a single value or a filled DataSet, and no state is kept
 * between calls.
 */
using System;
using System.Data;
using System.Data.OleDb;

namespace mBlog.Data
{
    /// <summary>
    /// 数据库操作类
    /// </summary>
    public class OleHelper
    {
        /// <summary>
        /// 生成输入参数(空值写为DBNull)
        /// </summary>
        public static OleDbParameter MakeInParam(string paramName, object value)
        {
            // A parameter whose Value is null counts as having no value at all, so null is turned
            // into DBNull.Value to send SQL NULL instead.
            return new OleDbParameter(paramName, value == null ? DBNull.Value : value);
        }

        /// <summary>
        /// 执行命令，返回受影响的行数
        /// </summary>
        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params OleDbParameter[] commandParameters)
        {
            using (OleDbConnection conn = new OleDbConnection(connectionString))
            {
                OleDbCommand cmd = PrepareCommand(conn, commandType, commandText, commandParameters);
                int val = cmd.ExecuteNonQuery();
                // Clearing releases the parameter objects from this command, since an
                // OleDbParameter can belong to only one parameter collection at a time and callers
                // may reuse the same instances.
                cmd.Parameters.Clear();
                return val;
            }
        }

        /// <summary>
        /// 执行命令，返回第一行第一列
        /// </summary>
        public static object ExecuteScalar(string connectionString, CommandType commandType, string commandText, params OleDbParameter[] commandParameters)
        {
            using (OleDbConnection conn = new OleDbConnection(connectionString))
            {
                OleDbCommand cmd = PrepareCommand(conn, commandType, commandText, commandParameters);
                object val = cmd.ExecuteScalar();
                cmd.Parameters.Clear();
                return val;
            }
        }

        /// <summary>
        /// 执行查询，返回数据集
        /// </summary>
        public static DataSet ExecuteDataSet(string connectionString, CommandType commandType, string commandText, params OleDbParameter[] commandParameters)
        {
            using (OleDbConnection conn = new OleDbConnection(connectionString))
            {
                OleDbCommand cmd = PrepareCommand(conn, commandType, commandText, commandParameters);
                DataSet ds = new DataSet();
                // The connection is already open from PrepareCommand, so Fill leaves it open and
                // the using block closes it.
                new OleDbDataAdapter(cmd).Fill(ds);
                cmd.Parameters.Clear();
                return ds;
            }
        }

        /// <summary>
        /// OLE DB binds parameters by position, not by name, so the array order must follow the
        /// placeholders in commandText; the returned command sits on an open connection that the
        /// caller must dispose.
        /// </summary>
        private static OleDbCommand PrepareCommand(OleDbConnection conn, CommandType commandType, string commandText, OleDbParameter[] commandParameters)
        {
            OleDbCommand cmd = new OleDbCommand(commandText, conn);
            cmd.CommandType = commandType;
            // Called with no extra arguments, params gives an empty array, but an explicit null
            // array also has to be accepted.
            if (commandParameters != null)
            {
                foreach (OleDbParameter parm in commandParameters)
                {
                    cmd.Parameters.Add(parm);
                }
            }
            conn.Open();
            return cmd;
        }
    }
}
