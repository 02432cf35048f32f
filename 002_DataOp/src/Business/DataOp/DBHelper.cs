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
        public readonly string ConnectionStringLocalTransaction = DBConfig.ConnectString;
        private Hashtable parmCache = Hashtable.Synchronized(new Hashtable());

        protected DBHelper()
        {
        }

        public void CacheParameters(string cacheKey, params DbParameter[] commandParameters)
        {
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
        public DbParameter[] GetCachedParameters(string cacheKey)
        {
            DbParameter[] array = (DbParameter[])this.parmCache[cacheKey];
            if (array == null)
            {
                return null;
            }
            DbParameter[] sourceArray = new DbParameter[array.Length];
            int index = 0;
            int length = array.Length;
            while (index < length)
            {
                sourceArray[index] = (DbParameter)((ICloneable)array[index]).Clone();
                index++;
            }
            return sourceArray;
        }

        public DbParameter GetDbParameter(string pname, DbType dtype, int size, object value)
        {
            DbParameter parameterType = this.GetParameterType();
            parameterType.ParameterName = pname;
            parameterType.DbType = dtype;
            parameterType.Size = size;
            parameterType.Value = value;
            return parameterType;
        }

        protected abstract DbParameter GetParameterType();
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
