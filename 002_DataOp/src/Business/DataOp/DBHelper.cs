/*
 * Base class shared by the provider helpers. It captures the default connection string from
 * DBConfig when an instance is built and keeps a thread-synchronized cache of parameter arrays. It
 * builds provider-specific parameters through the abstract GetParameterType. It also offers
 * PrepareCommand, which every subclass execute method calls to bind the connection, transaction,
 * text, type and parameters before running the command.
 */
namespace DataOp
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlClient;

    public abstract class DBHelper
    {
        /// <summary>
        /// Read once per instance, so a later reload of the config file does not change it on an
        /// existing helper.
        /// </summary>
        public readonly string ConnectionStringLocalTransaction = DBConfig.ConnectString;
        private Hashtable parmCache = Hashtable.Synchronized(new Hashtable());

        protected DBHelper()
        {
        }

        public void CacheParameters(string cacheKey, params DbParameter[] commandParameters)
        {
            // Replaces any array already stored under the key; the array reference itself is kept,
            // so later changes to those parameter objects show in the cache.
            this.parmCache[cacheKey] = commandParameters;
        }

        public abstract void ExecuteDbTran(string connectionString, List<string> SQLStringList);
        public abstract int ExecuteNonQuery(string connectionString, CommandType cmdType, string cmdText, params DbParameter[] commandParameters);
        public abstract int ExecuteNonQuery(DbConnection connection, CommandType cmdType, string cmdText, params DbParameter[] commandParameters);
        public abstract int ExecuteNonQuery(DbTransaction trans, CommandType cmdType, string cmdText, params DbParameter[] commandParameters);
        public abstract DataSet ExecuteDataSet(string connectionString, string SQLString);
        public abstract DbDataReader ExecuteReader(string connectionString, CommandType cmdType, string cmdText, params DbParameter[] commandParameters);
        public abstract Jobject ExecuteScalar(string connectionString, CommandType cmdType, string cmdText, params DbParameter[] commandParameters);
        public abstract Jobject ExecuteScalar(DbConnection connection, CommandType cmdType, string cmdText, params DbParameter[] commandParameters);
        /// <summary>
        /// Returns clones so callers can set values on them without touching the cached templates;
        /// a missing key yields null. Each cached parameter must implement ICloneable, as
        /// SqlParameter and OleDbParameter do.
        /// </summary>
        public DbParameter[] GetCachedParameters(string cacheKey)
        {
            DbParameter[] cachedParms = (DbParameter[])this.parmCache[cacheKey];
            if (cachedParms == null)
            {
                return null;
            }
            DbParameter[] clonedParms = new DbParameter[cachedParms.Length];
            int index = 0;
            while (index < cachedParms.Length)
            {
                clonedParms[index] = (DbParameter)((ICloneable)cachedParms[index]).Clone();
                index++;
            }
            return clonedParms;
        }

        public DbParameter GetDbParameter(string pname, DbType dtype, int size, object value)
        {
            DbParameter parameter = this.GetParameterType();
            parameter.ParameterName = pname;
            parameter.DbType = dtype;
            parameter.Size = size;
            parameter.Value = value;
            return parameter;
        }

        protected abstract DbParameter GetParameterType();
        /// <summary>
        /// A connection that is already open is used as is, and one opened here is not closed here;
        /// the caller or the calling overload closes it. cmdParms may be null, as when DbContext
        /// passes null for a call without parameters.
        /// </summary>
        protected void PrepareCommand(DbCommand cmd, DbConnection conn, DbTransaction trans, CommandType cmdType, string cmdText, DbParameter[] cmdParms)
        {
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }
            cmd.Connection = conn;
            cmd.CommandText = cmdText;
            if (trans != null)
            {
                cmd.Transaction = trans;
            }
            cmd.CommandType = cmdType;
            if (cmdParms != null)
            {
                foreach (DbParameter parameter in cmdParms)
                {
                    cmd.Parameters.Add(parameter);
                }
            }
        }
    }
}
