/*
 * Two concrete helpers with the same logic over different providers: AccessHelper uses OleDb types
 * and SqlHelper uses SqlClient types. Overloads taking a connection string open and dispose their
 * own connection. Overloads taking a DbConnection or DbTransaction run on the caller's connection
 * and leave it open. Among the string overloads, ExecuteReader alone hands its open connection to
 * the returned reader. Each command path goes through PrepareCommand and clears the command's
 * parameters after running.
 */
namespace DataOp
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Data.OleDb;
    using System.Data.SqlClient;

    /// <summary>
    /// Instantiated by DbContext through reflection when the configured class name is AccessHelper,
    /// which relies on the implicit public constructor.
    /// </summary>
    internal class AccessHelper : DBHelper
    {
        /// <summary>
        /// All strings run on one connection and one transaction and are committed together.
        /// Strings whose trimmed length is 1 or less are skipped, so for a list of "INSERT ...", ""
        /// and ";" only the INSERT runs.
        /// </summary>
        public override void ExecuteDbTran(string connectionString, List<string> SQLStringList)
        {
            using (OleDbConnection connection = new OleDbConnection(connectionString))
            {
                connection.Open();
                OleDbCommand command = new OleDbCommand();
                command.Connection = connection;
                OleDbTransaction transaction = connection.BeginTransaction();
                command.Transaction = transaction;
                try
                {
                    for (int i = 0; i < SQLStringList.Count; i++)
                    {
                        string strsql = SQLStringList[i].ToString();
                        if (strsql.Trim().Length > 1)
                        {
                            command.CommandText = strsql;
                            command.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
                catch (OleDbException exception)
                {
                    // Only an OleDbException reaches this rollback. It is rethrown as a plain
                    // Exception carrying just the message, so the original exception type is not
                    // passed on.
                    transaction.Rollback();
                    throw new Exception(exception.Message);
                }
            }
        }

        public override int ExecuteNonQuery(string connectionString, CommandType cmdType, string cmdText, params DbParameter[] commandParameters)
        {
            OleDbCommand cmd = new OleDbCommand();
            using (OleDbConnection connection = new OleDbConnection(connectionString))
            {
                base.PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
                int val = cmd.ExecuteNonQuery();
                // Clearing detaches the parameters from this command, so the same DbParameter
                // objects can be added to another command; ADO.NET refuses that while they still
                // belong to a collection.
                cmd.Parameters.Clear();
                return val;
            }
        }

        /// <summary>
        /// Runs on the caller's connection without a transaction; PrepareCommand opens it if it is
        /// closed, and it stays open afterwards.
        /// </summary>
        public override int ExecuteNonQuery(DbConnection connection, CommandType cmdType, string cmdText, params DbParameter[] commandParameters)
        {
            OleDbCommand cmd = new OleDbCommand();
            base.PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
            int val = cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
            return val;
        }

        public override int ExecuteNonQuery(DbTransaction trans, CommandType cmdType, string cmdText, params DbParameter[] commandParameters)
        {
            OleDbCommand cmd = new OleDbCommand();
            // The command joins the caller's transaction through that transaction's connection;
            // committing or rolling back is left to the caller.
            base.PrepareCommand(cmd, trans.Connection, trans, cmdType, cmdText, commandParameters);
            int val = cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
            return val;
        }

        public override DataSet ExecuteDataSet(string connectionString, string SQLString)
        {
            // Null or blank SQL returns null without opening a connection; otherwise the rows are
            // filled into a table named "ds".
            if ((SQLString != null) && (SQLString.Trim() != ""))
            {
                using (OleDbConnection connection = new OleDbConnection(connectionString))
                {
                    DataSet dataSet = new DataSet();
                    try
                    {
                        connection.Open();
                        new OleDbDataAdapter(SQLString, connection).Fill(dataSet, "ds");
                    }
                    catch (OleDbException exception)
                    {
                        // Provider errors are rethrown as a plain Exception with only the message.
                        throw new Exception(exception.Message);
                    }
                    return dataSet;
                }
            }
            return null;
        }

        /// <summary>
        /// The connection is not disposed here. CommandBehavior.CloseConnection closes it when the
        /// caller closes or disposes the reader, so the caller must do that. If preparing or
        /// executing fails, the catch closes the connection before rethrowing.
        /// </summary>
        public override DbDataReader ExecuteReader(string connectionString, CommandType cmdType, string cmdText, params DbParameter[] commandParameters)
        {
            OleDbCommand cmd = new OleDbCommand();
            OleDbConnection connection = new OleDbConnection(connectionString);
            try
            {
                base.PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
                OleDbDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                cmd.Parameters.Clear();
                return reader;
            }
            catch
            {
                connection.Close();
                throw;
            }
        }

        /// <summary>
        /// The raw scalar is wrapped in Jobject, so a null (no rows) or DBNull result reaches the
        /// caller as defaults through its converters.
        /// </summary>
        public override Jobject ExecuteScalar(string connectionString, CommandType cmdType, string cmdText, params DbParameter[] commandParameters)
        {
            OleDbCommand cmd = new OleDbCommand();
            using (OleDbConnection connection = new OleDbConnection(connectionString))
            {
                base.PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
                Jobject val = new Jobject(cmd.ExecuteScalar());
                cmd.Parameters.Clear();
                return val;
            }
        }

        /// <summary>
        /// Same as the connection-string overload, but on the caller's connection, which stays
        /// open.
        /// </summary>
        public override Jobject ExecuteScalar(DbConnection connection, CommandType cmdType, string cmdText, params DbParameter[] commandParameters)
        {
            OleDbCommand cmd = new OleDbCommand();
            base.PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
            Jobject val = new Jobject(cmd.ExecuteScalar());
            cmd.Parameters.Clear();
            return val;
        }

        /// <summary>
        /// Gives GetDbParameter an OleDbParameter, which the base class then fills with name, type,
        /// size and value.
        /// </summary>
        protected override DbParameter GetParameterType()
        {
            return new OleDbParameter();
        }
    }

    /// <summary>
    /// Same flow as AccessHelper with SqlClient types; chosen when the configured class name is
    /// SqlHelper.
    /// </summary>
    internal class SqlHelper : DBHelper
    {
        protected override DbParameter GetParameterType()
        {
            return new SqlParameter();
        }

        /// <summary>
        /// Commits all non-trivial strings in one transaction. Only a SqlException triggers the
        /// rollback, and it is rethrown as a plain Exception with its message.
        /// </summary>
        public override void ExecuteDbTran(string connectionString, List<string> SQLStringList)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                SqlCommand command = new SqlCommand();
                command.Connection = connection;
                SqlTransaction transaction = connection.BeginTransaction();
                command.Transaction = transaction;
                try
                {
                    for (int i = 0; i < SQLStringList.Count; i++)
                    {
                        string strsql = SQLStringList[i].ToString();
                        if (strsql.Trim().Length > 1)
                        {
                            command.CommandText = strsql;
                            command.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
                catch (SqlException exception)
                {
                    transaction.Rollback();
                    throw new Exception(exception.Message);
                }
            }
        }

        public override int ExecuteNonQuery(string connectionString, CommandType cmdType, string cmdText, params DbParameter[] commandParameters)
        {
            SqlCommand cmd = new SqlCommand();
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                base.PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
                int val = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                return val;
            }
        }

        public override int ExecuteNonQuery(DbConnection connection, CommandType cmdType, string cmdText, params DbParameter[] commandParameters)
        {
            SqlCommand cmd = new SqlCommand();
            base.PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
            int val = cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
            return val;
        }

        public override int ExecuteNonQuery(DbTransaction trans, CommandType cmdType, string cmdText, params DbParameter[] commandParameters)
        {
            SqlCommand cmd = new SqlCommand();
            // Runs inside the caller's transaction, which this method neither commits nor rolls
            // back.
            base.PrepareCommand(cmd, trans.Connection, trans, cmdType, cmdText, commandParameters);
            int val = cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
            return val;
        }

        /// <summary>
        /// Blank or null SQL returns null; otherwise the rows land in a table named "ds".
        /// </summary>
        public override DataSet ExecuteDataSet(string connectionString, string SQLString)
        {
            if ((SQLString != null) && (SQLString.Trim() != ""))
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    DataSet dataSet = new DataSet();
                    try
                    {
                        connection.Open();
                        new SqlDataAdapter(SQLString, connection).Fill(dataSet, "ds");
                    }
                    catch (SqlException exception)
                    {
                        throw new Exception(exception.Message);
                    }
                    return dataSet;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a reader that owns the open connection through CommandBehavior.CloseConnection;
        /// the caller must close it to release the connection.
        /// </summary>
        public override DbDataReader ExecuteReader(string connectionString, CommandType cmdType, string cmdText, params DbParameter[] commandParameters)
        {
            SqlCommand cmd = new SqlCommand();
            SqlConnection connection = new SqlConnection(connectionString);
            try
            {
                base.PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
                SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                cmd.Parameters.Clear();
                return reader;
            }
            catch
            {
                connection.Close();
                throw;
            }
        }

        public override Jobject ExecuteScalar(string connectionString, CommandType cmdType, string cmdText, params DbParameter[] commandParameters)
        {
            SqlCommand cmd = new SqlCommand();
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                base.PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
                Jobject val = new Jobject(cmd.ExecuteScalar());
                cmd.Parameters.Clear();
                return val;
            }
        }

        public override Jobject ExecuteScalar(DbConnection connection, CommandType cmdType, string cmdText, params DbParameter[] commandParameters)
        {
            SqlCommand cmd = new SqlCommand();
            base.PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
            Jobject val = new Jobject(cmd.ExecuteScalar());
            cmd.Parameters.Clear();
            return val;
        }
    }
}
