/*
 * Plain holder for the three settings that XmlSerializer reads from the config file. XmlSerializer
 * maps public read-write properties to elements, so the file's elements are expected to be named
 * DbConnectString, DbType and DbClassName under a DBInfo root.
 */
namespace DataOp
{
    using System;

    [Serializable]
    public class DBInfo
    {
        private string j_dbConnectString;
        private string j_dbType;
        private string j_dbclassname;

        public string DbConnectString
        {
            get
            {
                return this.j_dbConnectString;
            }
            set
            {
                this.j_dbConnectString = value;
            }
        }

        public string DbType
        {
            get
            {
                return this.j_dbType;
            }
            set
            {
                this.j_dbType = value;
            }
        }

        public string DbClassName
        {
            get
            {
                return this.j_dbclassname;
            }
            set
            {
                this.j_dbclassname = value;
            }
        }
    }
}
