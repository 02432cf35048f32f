/*
 * Runs SQL through ADO.NET without a direct reference to a provider. Each call loads the assembly
 * named in the configuration and creates the connection by its namespace-qualified type name;
 * DataSet queries also create the data adapter this way. The objects are then used through the
 * DbConnection and DbDataAdapter base classes. Overloads without a connection string use the
 * configured default. Most paths go through PrepareCommand, which opens the connection and
 * attaches the text, type, transaction and parameters. Overloads that create their own connection
 * dispose of it before returning, except ExecuteReader, which leaves closing to the returned
 * reader.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Reflection;
using System.Data.Common;
using System.Data;


namespace Dranovio.DBHelper
{
    public static class Datahelper
    {
        /// <summary>
        /// These values are copied once when the type is initialized. A later reload of the
        /// configuration file does not change the provider or default connection string used here.
        /// </summary>
        private static string assemblyname = DBConfig.AssemblyName;
        private static string namespacename = DBConfig.NameSpace;
        private static string connectionname = DBConfig.ConnectionName;
        private static string dataadaptername = DBConfig.DataAdapterName;


        public static readonly string ConnectionStringLocalTransaction = DBConfig.ConnectString;

        public static int ExecuteNonQuery(string connectionString, CommandType cmdType, string cmdText, params DbParameter[] commandParameters)
        {
            // For namespace N and connection name C, this creates an instance of type N.C from the
            // configured assembly. The command is created before the connection string is set, and
            // PrepareCommand opens the connection afterwards.
            using (DbConnection connection = (DbConnection)Assembly.Load(assemblyname).CreateInstance(namespacename + "." + connectionname)) //here we get dll ,and create connection.
            {
                DbCommand cmd = connection.CreateCommand();
                connection.ConnectionString = connectionString;
                PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
                int val = cmd.ExecuteNonQuery();
                // Empties the command's parameter collection, so the caller's parameter objects
                // are no longer attached to this command once it is discarded.
                cmd.Parameters.Clear();
                return val;
            }
        }
        /// <summary>
        /// 使用默认连接字符串，短连接形式
        /// </summary>
        /// <param name="cmdText">The SQL statements to execute</param>
        /// <param name="commandParameters">An array of DbParameters used to execute the command text</param>
        public static int ExecuteNonQuery(string cmdText, params DbParameter[] commandParameters)
        {
            return ExecuteNonQuery(ConnectionStringLocalTransaction, CommandType.Text, cmdText, commandParameters);
        }
        /// <summary>
        /// 无参数，用默认连接字符串，短连接形式
        /// </summary>
        /// <param name="cmdText">The SQL statements to execute</param>
        public static int ExecuteNonQuery(string cmdText)
        {
            // The null array passes through to PrepareCommand, which then adds no parameters.
            return ExecuteNonQuery(ConnectionStringLocalTransaction, CommandType.Text, cmdText, (DbParameter[])null);
        }

        /// <summary>
        /// Executes a SQL statement against an existing database connection.
        /// </summary>
        /// <remarks>
        /// Example:
        /// 	int rowsAffected = ExecuteNonQuery(connection, CommandType.StoredProcedure, "PublishOrders");
        /// </remarks>
        /// <param name="connection">an existing database connection</param>
        /// <param name="cmdType">the CommandType (stored procedure, text, etc.)</param>
        /// <param name="cmdText">the stored procedure name or SQL command</param>
        /// <param name="commandParameters">an array of DbParameters used to execute the command</param>
        /// <returns>an int representing the number of rows affected by the command</returns>
        public static int ExecuteNonQuery(DbConnection connection, CommandType cmdType, string cmdText, params DbParameter[] commandParameters)
        {
            // The caller owns the connection. It is opened here if needed but is neither closed
            // nor disposed.
            DbCommand cmd = connection.CreateCommand();
            PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
            int val = cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
            return val;
        }

        /// <summary>
        /// Executes a SQL statement within an existing database transaction.
        /// </summary>
        /// <remarks>
        /// Example:
        /// 	int rowsAffected = ExecuteNonQuery(transaction, CommandType.StoredProcedure, "GetOrders");
        /// </remarks>
        /// <param name="trans">An existing database transaction</param>
        /// <param name="cmdType">the CommandType (stored procedure, text, etc.)</param>
        /// <param name="cmdText">the stored procedure name or SQL command</param>
        /// <param name="commandParameters">An array of DbParameters used to execute the command </param>
        /// <returns>Thr number of rows affected by the command</returns>
        public static int ExecuteNonQuery(DbTransaction trans, CommandType cmdType, string cmdText, params DbParameter[] commandParameters)
        {
            // The command runs on the transaction's own connection. Committing or rolling back is
            // left to the caller.
            DbCommand cmd = trans.Connection.CreateCommand();
            PrepareCommand(cmd, trans.Connection, trans, cmdType, cmdText, commandParameters);
            int val = cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
            return val;
        }

        /// <summary>
        /// 批量执行sql，并产生事务。
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="SQLStringList"></param>
        public static void ExecuteSqlTran(string connectionString,List<string> SQLStringList)
        {
            using (DbConnection conn = (DbConnection)Assembly.Load(assemblyname).CreateInstance(namespacename + "." + connectionname))
            {
                conn.ConnectionString = connectionString;
                // The connection is opened explicitly here, because BeginTransaction needs an open
                // connection and PrepareCommand is not used on this path.
                conn.Open();
                DbCommand cmd = conn.CreateCommand();
                DbTransaction tx = conn.BeginTransaction();
                cmd.Transaction = tx;
                try
                {
                    // One command object is reused for every statement in the list, all inside the
                    // same transaction.
                    for (int n = 0; n < SQLStringList.Count; n++)
                    {
                        string strsql = SQLStringList[n].ToString();
                        // Entries shorter than two characters after trimming are skipped. For
                        // example, "  ;  " trims to ";", length 1, and is not run.
                        if (strsql.Trim().Length > 1)
                        {
                            cmd.CommandText = strsql;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    // Reached only when every statement in the list ran without throwing.
                    tx.Commit();
                }
                catch (DbException E)
                {
                    tx.Rollback();
                    throw new Exception(E.Message);
                }
            }
        }

        public static void ExecuteSqlTran(List<string> SQLStringList)
        {
            ExecuteSqlTran(ConnectionStringLocalTransaction, SQLStringList);
        }

        public static DbDataReader ExecuteReader(string connectionString, CommandType cmdType, string cmdText, params DbParameter[] commandParameters)
        {
            // Not wrapped in a using block, because the connection has to stay open after this
            // method returns for the reader to work.
            DbConnection connection = (DbConnection)Assembly.Load(assemblyname).CreateInstance(namespacename + "." + connectionname);
            connection.ConnectionString = connectionString;
            DbCommand cmd = connection.CreateCommand();
            try
            {
                PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
                // CloseConnection ties the connection to the reader. The caller must close or
                // dispose the reader, and that closes the connection.
                DbDataReader rdr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                cmd.Parameters.Clear();
                return rdr;
            }
            catch
            {
                // On any failure before the reader is returned, the connection is closed here and
                // the exception is rethrown unchanged.
                connection.Close();
                throw;
            }
        }

        public static DbDataReader ExecuteReader(string cmdText, params DbParameter[] commandParameters)
        {
            return ExecuteReader(ConnectionStringLocalTransaction, CommandType.Text, cmdText, commandParameters);
        }

        public static DbDataReader ExecuteReader(string cmdText)
        {
            return ExecuteReader(ConnectionStringLocalTransaction, CommandType.Text, cmdText, (DbParameter[])null);
        }

        public static Jobject ExecuteScalar(string connectionString, CommandType cmdType, string cmdText, params DbParameter[] commandParameters)
        {
            using (DbConnection connection = (DbConnection)Assembly.Load(assemblyname).CreateInstance(namespacename + "." + connectionname))
            {
                connection.ConnectionString = connectionString;
                DbCommand cmd = connection.CreateCommand();
                PrepareCommand(cmd, connection, null , cmdType, cmdText, commandParameters);
                // ExecuteScalar yields the first column of the first row, or null when there are
                // no rows. Jobject wraps either result, and its conversions map null and DBNull to
                // default values.
                Jobject val = new Jobject(cmd.ExecuteScalar());
                cmd.Parameters.Clear();
                return val;
            }
        }

        public static Jobject ExecuteScalar(string cmdText, params DbParameter[] commandParameters)
        {
            return ExecuteScalar(ConnectionStringLocalTransaction, CommandType.Text, cmdText, commandParameters);
        }

        public static Jobject ExecuteScalar(string cmdText)
        {
            return ExecuteScalar(ConnectionStringLocalTransaction, CommandType.Text, cmdText, (DbParameter[])null);
        }

        /// <summary>
        /// The connection is caller-owned, as in the matching ExecuteNonQuery overload, and no
        /// transaction is attached here.
        /// </summary>
        public static Jobject ExecuteScalar(DbConnection connection, CommandType cmdType, string cmdText, params DbParameter[] commandParameters)
        {
            DbCommand cmd = connection.CreateCommand();
            PrepareCommand(cmd, connection, null , cmdType, cmdText, commandParameters);
            Jobject val = new Jobject(cmd.ExecuteScalar());
            cmd.Parameters.Clear();
            return val;
        }

        /// <summary>
        /// 使用指定连接字符串执行命令文本返回DS
        /// </summary>
        /// <param name="connectionString">数据库连接字符串</param>
        /// <param name="SQLString">SQL语句</param>
        /// <returns>返回DS</returns>
        public static DataSet ExecuteDataSet(string connectionString, string SQLString)
        {
            // Null, empty or whitespace-only SQL returns null without creating a connection.
            if (SQLString != null && SQLString.Trim() != "")
            {
                using (DbConnection connection = (DbConnection)Assembly.Load(assemblyname).CreateInstance(namespacename + "." + connectionname))
                {
                    connection.ConnectionString = connectionString;
                    DataSet ds = new DataSet();
                    try
                    {
                        connection.Open();
                        // The adapter's type name is built the same way as the connection's, from
                        // the configured data adapter name.
                        DbDataAdapter adapter = (DbDataAdapter)Assembly.Load(assemblyname).CreateInstance(namespacename + "." + dataadaptername);
                        DbCommand cmd = connection.CreateCommand();
                        cmd.CommandText = SQLString;
                        adapter.SelectCommand = cmd;
                        // Results go into a table named "ds". Any further result sets become
                        // tables named "ds1", "ds2" and so on.
                        adapter.Fill(ds, "ds");
                    }
                    catch (DbException ex)
                    {
                        // Database errors are rethrown as a plain Exception with only the message.
                        // Non-database exceptions pass through unchanged.
                        throw new Exception(ex.Message);
                    }
                    return ds;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 使用默认连接字符串执行命令文本返回DS
        /// </summary>
        /// <param name="SQLString">SQL语句</param>
        /// <returns>返回DS</returns>
        public static DataSet ExecuteDataSet(string SQLString)
        {
            return ExecuteDataSet(ConnectionStringLocalTransaction, SQLString);
        }

        /// <summary>
        /// Shared setup for the Execute overloads. It opens the connection if it is in any state
        /// other than Open, sets the text and type, attaches the transaction only when one is
        /// given, and appends the parameters in array order.
        /// </summary>
        private static void PrepareCommand(DbCommand cmd, DbConnection conn, DbTransaction trans, CommandType cmdType, string cmdText, DbParameter[] cmdParms)
        {
            if (conn.State != ConnectionState.Open)
                conn.Open();

            if (cmd.Connection != null)
                cmd.Connection = conn;

            cmd.CommandText = cmdText;

            if (trans != null)
                cmd.Transaction = trans;

            cmd.CommandType = cmdType;

            // A null array adds nothing. Parameters are appended after any already on the command;
            // none are replaced.
            if (cmdParms != null)
            {
                foreach (DbParameter parm in cmdParms)
                    cmd.Parameters.Add(parm);
            }
        }

    }



}
