/*
 * Plain data holder that XmlSerializer fills from the configuration file. It has one public
 * read/write property per setting: the connection string, the provider assembly name, the
 * namespace, and the connection and data adapter type names.
 */
using System;
using System.Web;

namespace Dranovio.DBHelper
{
    /// <summary>
    /// XmlSerializer relies on the implicit public parameterless constructor and the public
    /// setters. Any element missing from the file leaves its property null.
    /// </summary>
    [Serializable]
    public class DBInfo
    {
        private string j_dbConnectString;
        private string j_assemblyname;
        private string j_namespace;
        private string j_connection;
        private string j_dataadapter;

        public string DbConnectString
        {
            get
            {
                return j_dbConnectString;
            }
            set
            {
                this.j_dbConnectString = value;
            }
        }
        public string AssemblyName
        {
            get
            {
                return j_assemblyname;
            }
            set
            {
                this.j_assemblyname = value;
            }
        }
        public string NameSpace
        {
            get
            {
                return j_namespace;
            }
            set
            {
                this.j_namespace = value;
            }
        }
        public string ConnectionName
        {
            get
            {
                return j_connection;
            }
            set
            {
                this.j_connection = value;
            }
        }
        public string DataAdapterName
        {
            get
            {
                return j_dataadapter;
            }
            set
            {
                this.j_dataadapter = value;
            }
        }
    }
}
