/*
 * Static facade the rest of the program calls for database work. It creates one helper by
 * reflection from the class name in DBConfig and forwards every call to it. Where an overload
 * omits them, it fills in the helper's default connection string and CommandType.Text. Calls
 * without parameters pass null, which PrepareCommand treats as no parameters.
 */
namespace DataOp
{
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;

    public class DbContext
    {
        /// <summary>
        /// The type name is built as "DataOp." plus DbClassName, so a DbClassName of SqlHelper
        /// yields DataOp.SqlHelper. If no such type exists in this assembly, CreateInstance returns
        /// null and every method here throws NullReferenceException. The helper, and with it the
        /// default connection string, is fixed when DbContext is first used; later config reloads
        /// do not replace it.
        /// </summary>
        private static DBHelper dbhelp =(DBHelper)System.Reflection.Assembly.GetExecutingAssembly().CreateInstance("DataOp."+ DBConfig.DbClassName);

        /// <summary>
        /// Builds a parameter of the configured provider's type, e.g. SqlParameter for SqlHelper,
        /// to pass to the overloads below.
        /// </summary>
        public static DbParameter AddParameter(string pname, DbType dtype, int size, object value)
        {
            return dbhelp.GetDbParameter(pname, dtype, size, value);
        }

        /// <summary>
        /// Runs the list as one transaction on the default connection string; strings of trimmed
        /// length 1 or less are skipped.
        /// </summary>
        public static void ExecuteDbTran(List<string> SQLStringList)
        {
            dbhelp.ExecuteDbTran(dbhelp.ConnectionStringLocalTransaction, SQLStringList);
        }

        public static void ExecuteDbTran(string connectionString, List<string> SQLStringList)
        {
            dbhelp.ExecuteDbTran(connectionString, SQLStringList);
        }

        /// <summary>
        /// Here null is passed as the parameter array itself, not as a one-element array, so
        /// PrepareCommand adds no parameters.
        /// </summary>
        public static int ExecuteNonQuery(string cmdText)
        {
            return dbhelp.ExecuteNonQuery(dbhelp.ConnectionStringLocalTransaction, CommandType.Text, cmdText, null);
        }

        public static int ExecuteNonQuery(string cmdText, params DbParameter[] commandParameters)
        {
            return dbhelp.ExecuteNonQuery(dbhelp.ConnectionStringLocalTransaction, CommandType.Text, cmdText, commandParameters);
        }

        public static int ExecuteNonQuery(CommandType cmdType, string cmdText, params DbParameter[] commandParameters)
        {
            return dbhelp.ExecuteNonQuery(dbhelp.ConnectionStringLocalTransaction, cmdType, cmdText, commandParameters);
        }

        public static int ExecuteNonQuery(string connectionString, CommandType cmdType, string cmdText, params DbParameter[] commandParameters)
        {
            return dbhelp.ExecuteNonQuery(connectionString, cmdType, cmdText, commandParameters);
        }

        /// <summary>
        /// The caller's connection is opened if needed and left open; closing it is the caller's
        /// job.
        /// </summary>
        public static int ExecuteNonQuery(DbConnection connection, CommandType cmdType, string cmdText, params DbParameter[] commandParameters)
        {
            return dbhelp.ExecuteNonQuery(connection, cmdType, cmdText, commandParameters);
        }

        public static int ExecuteNonQuery(DbTransaction trans, CommandType cmdType, string cmdText, params DbParameter[] commandParameters)
        {
            return dbhelp.ExecuteNonQuery(trans, cmdType, cmdText, commandParameters);
        }

        /// <summary>
        /// Returns null for null or blank SQL.
        /// </summary>
        public static DataSet ExecuteDataSet(string SQLString)
        {
            return dbhelp.ExecuteDataSet(dbhelp.ConnectionStringLocalTransaction, SQLString);
        }

        public static DataSet ExecuteDataSet(string connectionString, string SQLString)
        {
            return dbhelp.ExecuteDataSet(connectionString, SQLString);
        }

        /// <summary>
        /// The returned reader holds an open connection until it is closed, so callers should
        /// dispose it, e.g. in a using block.
        /// </summary>
        public static DbDataReader ExecuteReader(string cmdText)
        {
            return dbhelp.ExecuteReader(dbhelp.ConnectionStringLocalTransaction, CommandType.Text, cmdText, null);
        }

        public static DbDataReader ExecuteReader(string cmdText, params DbParameter[] commandParameters)
        {
            return dbhelp.ExecuteReader(dbhelp.ConnectionStringLocalTransaction, CommandType.Text, cmdText, commandParameters);
        }

        public static DbDataReader ExecuteReader(CommandType cmdType, string cmdText, params DbParameter[] commandParameters)
        {
            return dbhelp.ExecuteReader(dbhelp.ConnectionStringLocalTransaction, cmdType, cmdText, commandParameters);
        }

        public static DbDataReader ExecuteReader(string connectionString, CommandType cmdType, string cmdText, params DbParameter[] commandParameters)
        {
            return dbhelp.ExecuteReader(connectionString, cmdType, cmdText, commandParameters);
        }

        /// <summary>
        /// The result is a Jobject, so a missing row or DBNull can be read with defaults, e.g.
        /// ExecuteScalar("SELECT COUNT(*) ...").ToInt().
        /// </summary>
        public static Jobject ExecuteScalar(string cmdText)
        {
            return dbhelp.ExecuteScalar(dbhelp.ConnectionStringLocalTransaction, CommandType.Text, cmdText, null);
        }

        public static Jobject ExecuteScalar(string cmdText, params DbParameter[] commandParameters)
        {
            return dbhelp.ExecuteScalar(dbhelp.ConnectionStringLocalTransaction, CommandType.Text, cmdText, commandParameters);
        }

        public static Jobject ExecuteScalar(CommandType cmdType, string cmdText, params DbParameter[] commandParameters)
        {
            return dbhelp.ExecuteScalar(dbhelp.ConnectionStringLocalTransaction, cmdType, cmdText, commandParameters);
        }

        public static Jobject ExecuteScalar(string connectionString, CommandType cmdType, string cmdText, params DbParameter[] commandParameters)
        {
            return dbhelp.ExecuteScalar(connectionString, cmdType, cmdText, commandParameters);
        }
       

        public static Jobject ExecuteScalar(DbConnection connection, CommandType cmdType, string cmdText, params DbParameter[] commandParameters)
        {
            return dbhelp.ExecuteScalar(connection, cmdType, cmdText, commandParameters);
        }
       
    }
}
