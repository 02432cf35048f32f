/*
 * Loads database settings from an XML file into a shared DBInfo instance and exposes them through
 * static properties. The static constructor resolves the file path, deserializes the file once and
 * records its last write time. It then starts a repeating timer. On each tick the file's current
 * write time is compared with the recorded one, and the file is reloaded only when they differ,
 * which replaces the shared instance. The public properties read that instance on every call, so
 * they return values from the latest successful load.
 */
using System;
using System.Web;
using System.Web.Hosting;
using System.IO;
using System.Xml.Serialization;
using System.Timers;


namespace Dranovio.DBHelper
{
    public class DBConfig
    {
        /// <summary>
        /// Shared by every property getter. A reload replaces the whole object rather than changing
        /// its fields.
        /// </summary>
        private static DBInfo m_dbInfo;
        private static string m_configFilePath;
        private static Timer timer;
        /// <summary>
        /// Write time seen at the last load. Ticks compare against it, so an unchanged file is not
        /// parsed again.
        /// </summary>
        private static DateTime m_fileOldChange;

        static DBConfig()
        {
            timer = new Timer();
            // The first load ignores timestamps. If it throws, the exception leaves the static
            // constructor and DBConfig cannot be used.
            m_dbInfo = LoadConfig(false);
            m_fileOldChange = File.GetLastWriteTime(ConfigFilePath);   //得到上次更改时间   

            timer.Enabled = true;
            timer.Interval = 1000 * 15;     //设置计时器的时间间隔为15秒后
            timer.AutoReset = true;   //设置是执行一次（false）还是重复执行（true）  
            // Elapsed runs LoadConfig(true), so a tick reloads only when the file's write time has
            // moved.
            timer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
            timer.Start();  		//重新计时
        }

        protected static void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            LoadConfig(true);
        }
        /// <summary>
        /// With checkTime false this always deserializes. With true it deserializes only when the
        /// file's write time differs from m_fileOldChange, and otherwise returns the cached
        /// instance. Timer ticks ignore the return value.
        /// </summary>
        protected static DBInfo LoadConfig(bool checkTime)
        {
            if (checkTime)
            {
                DateTime fileNewChange = File.GetLastWriteTime(DBConfig.ConfigFilePath);
                if (m_fileOldChange != fileNewChange)
                {
                    // The timestamp is stored before parsing. If deserialization then throws,
                    // later ticks see no change, and the file is not read again until it is
                    // written again.
                    m_fileOldChange = fileNewChange;
                    m_dbInfo = DeserializeInfo();
                }
            }
            else
            {
                m_dbInfo = DeserializeInfo();
            }
            return m_dbInfo;
        }
        /// <summary>
        /// Resolved on first use and then cached. Inside an HTTP request it maps the app-relative
        /// path through the server; otherwise it joins the app domain's base directory with
        /// Config\Db.config. Whichever form the first caller gets is kept for later calls.
        /// </summary>
        private static string ConfigFilePath
        {
            get
            {
                if (m_configFilePath == null)
                {
                    var currentContext = HttpContext.Current;
                    if (currentContext != null)
                    {
                        m_configFilePath = currentContext.Server.MapPath("~/Config/Db.config");
                    }
                    else
                    {
                        m_configFilePath =Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\Db.config");
                    }
                }
                return m_configFilePath;
            }
        }
        private static DBInfo DbInfo
        {
            get
            {
                return m_dbInfo;
            }
        }

        /// <summary>
        /// Reads the current shared instance, so after a reload this returns the new value.
        /// </summary>
        public static string AssemblyName
        {
            get
            {
                return m_dbInfo.AssemblyName;
            }
        }
        public static string ConnectString
        {
            get
            {
                return m_dbInfo.DbConnectString;
            }
        }
        public static string NameSpace
        {
            get
            {
                return m_dbInfo.NameSpace;
            }
        }
        public static string ConnectionName
        {
            get
            {
                return m_dbInfo.ConnectionName;
            }
        }
        public static string DataAdapterName
        {
            get
            {
                return m_dbInfo.DataAdapterName;
            }
        }

        private static DBInfo DeserializeInfo()
        {
            DBInfo result;
            FileStream fileStream = null;
            try
            {
                // FileShare.ReadWrite lets another process keep the file open for writing while it
                // is read here.
                fileStream = new FileStream(ConfigFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(DBInfo));
                // XML element names are matched to DBInfo's public property names.
                result = (DBInfo)xmlSerializer.Deserialize(fileStream);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (fileStream != null)
                    fileStream.Close();
            }
            return result;
        }

    }
}
