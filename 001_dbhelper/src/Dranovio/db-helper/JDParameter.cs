/*
 * Builds a list of provider-specific DbParameter objects for the Datahelper calls. A single static
 * command, created once from the configured connection type, is used only as a factory through
 * CreateParameter, so the parameters match the provider. Parameters can be added ready-made, or
 * built from a name, type, size and value. They can also be staged one field at a time through the
 * DbType, Value, ParameterName and Size properties and then committed with Add() or Insert(index).
 * Dbparams returns the list as an array that can be passed to the params arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Reflection;
using System.Data.Common;
using System.Data;

namespace Dranovio.DBHelper
{
    public class JDParameter
    {
        private static string assemblyname = DBConfig.AssemblyName;
        private static string namespacename = DBConfig.NameSpace;
        private static string connectionname = DBConfig.ConnectionName;
        /// <summary>
        /// Created once, when the type is first used. The connection is used only to obtain this
        /// command and is never opened.
        /// </summary>
        private static DbCommand cmd = ((DbConnection)Assembly.Load(assemblyname).CreateInstance(namespacename + "." + connectionname)).CreateCommand();

        /// <summary>
        /// Pending parameter edited by the staging properties. It is not in the list until Add() or
        /// Insert(index) moves it there.
        /// </summary>
        private DbParameter dbparam = cmd.CreateParameter();
        private List<DbParameter> dbparams = new List<DbParameter>();

        public DbParameter this[int index]
        {
            set
            {
                this.dbparams[index] = value;
            }
            get
            {
                return this.dbparams[index];
            }
        }
        public DbParameter this[string pname]
        {
            set
            {
                for (int i = 0; i < this.dbparams.Count; i++)
                {
                    if (this.dbparams[i].ParameterName == pname)
                    {
                        this.dbparams[i] = value;
                        return;
                    }
                }
                // Setting a name that is not in the list throws instead of adding it.
                throw new Exception("未找到。");
            }
            get
            {
                for (int i = 0; i < this.dbparams.Count; i++) if (this.dbparams[i].ParameterName == pname) return this.dbparams[i];
                // Returns null when no name matches.
                return null;
            }
        }

        /// <summary>
        /// Each overload creates a fresh parameter from the shared factory. An omitted size or
        /// value keeps the provider's default.
        /// </summary>
        public void Add(string pname, DbType dtype, int size, object value)
        {
            DbParameter dp = cmd.CreateParameter();
            dp.ParameterName = pname;
            dp.DbType = dtype;
            dp.Size = size;
            dp.Value = value;
            this.dbparams.Add(dp);
        }
        public void Add(string pname, DbType dtype, int size)
        {
            DbParameter dp = cmd.CreateParameter();
            dp.ParameterName = pname;
            dp.DbType = dtype;
            dp.Size = size;
            this.dbparams.Add(dp);
        }
        public void Add(string pname, DbType dtype)
        {
            DbParameter dp = cmd.CreateParameter();
            dp.ParameterName = pname;
            dp.DbType = dtype;
            this.dbparams.Add(dp);
        }
        public void Add(DbParameter dparam)
        {
            this.dbparams.Add(dparam);
        }
        /// <summary>
        /// Stores the staged parameter and starts a new blank one, so later staging edits do not
        /// change the stored object.
        /// </summary>
        public void Add()
        {
            this.dbparams.Add(dbparam);
            dbparam = cmd.CreateParameter();
        }

        /// <summary>
        /// The index may range from 0 to Count; inserting at Count appends.
        /// </summary>
        public void Insert(int index, string pname, DbType dtype, int size, object value)
        {
            DbParameter dp = cmd.CreateParameter();
            dp.ParameterName = pname;
            dp.DbType = dtype;
            dp.Size = size;
            dp.Value = value;
            this.dbparams.Insert(index, dp);
        }
        public void Insert(int index, string pname, DbType dtype, int size)
        {
            DbParameter dp = cmd.CreateParameter();
            dp.ParameterName = pname;
            dp.DbType = dtype;
            dp.Size = size;
            this.dbparams.Insert(index, dp);
        }
        public void Insert(int index, string pname, DbType dtype)
        {
            DbParameter dp = cmd.CreateParameter();
            dp.ParameterName = pname;
            dp.DbType = dtype;
            this.dbparams.Insert(index, dp);
        }
        public void Insert(int index, DbParameter dparam)
        {
            this.dbparams.Insert(index, dparam);
        }
        public void Insert(int index)
        {
            this.dbparams.Insert(index, dbparam);
            dbparam = cmd.CreateParameter();
        }

        public void Remove(string pname)
        {
            for (int i = 0; i < this.dbparams.Count; i++)
            {
                if (this.dbparams[i].ParameterName == pname)
                {
                    this.dbparams.RemoveAt(i);
                }
            }
        }
        /// <summary>
        /// Removes the first entry equal to dbp. If none is found, nothing happens.
        /// </summary>
        public void Remove(DbParameter dbp)
        {
            this.dbparams.Remove(dbp);
        }
        public void RemoveAt(int index)
        {
            this.dbparams.RemoveAt(index);
        }
        public void RemoveRange(int index, int count)
        {
            this.dbparams.RemoveRange(index, count);
        }
        public void Clear()
        {
            this.dbparams.Clear();
        }

        /// <summary>
        /// Each read builds a new array, but the parameter objects in it are the same ones held in
        /// the list.
        /// </summary>
        public DbParameter[] Dbparams
        {
            get
            {
                return this.dbparams.ToArray();
            }
        }

        /// <summary>
        /// The staging properties read and write the pending parameter, never an entry already in
        /// the list.
        /// </summary>
        public DbType DbType
        {
            get
            {
                return dbparam.DbType;
            }
            set
            {
                dbparam.DbType = value;
            }
        }
        public object Value
        {
            get
            {
                return dbparam.Value;
            }
            set
            {
                dbparam.Value = value;
            }
        }
        public string ParameterName
        {
            get
            {
                return dbparam.ParameterName;
            }
            set
            {
                dbparam.ParameterName = value;
            }
        }
        public int Size
        {
            get
            {
                return dbparam.Size;
            }
            set
            {
                dbparam.Size = value;
            }
        }
    }
}
