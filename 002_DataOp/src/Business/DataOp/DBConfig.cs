/*
 * Loads database settings from an XML file into a DBInfo held in static state, and reloads them
 * when the file changes. The static constructor parses the file once, records its last-write time
 * and starts a 15-second timer. Each tick compares the file's current write time with the stored
 * one and parses the file again only when they differ. The static properties return whatever
 * DBInfo the latest load stored, so callers see new values after the first tick that notices a
 * change.
 */
namespace DataOp
{
    using System;
    using System.IO;
    using System.Timers;
    using System.Web;
    using System.Xml;
    using System.Xml.Serialization;

    public class DBConfig
    {
        private static DBInfo m_dbInfo;
        private static string m_configFilePath;
        private static Timer timer;
        private static DateTime m_fileOldChange;

        /// <summary>
        /// Order matters here: the file is parsed and its time recorded before the timer starts.
        /// Without the recorded time, the first tick would see a differing time and parse the file
        /// again. A parse failure here surfaces as a TypeInitializationException on first use of
        /// DBConfig.
        /// </summary>
        static DBConfig()
        {
            timer = new Timer();
            m_dbInfo = LoadConfig(false);
            m_fileOldChange = File.GetLastWriteTime(ConfigFilePath);
            timer.Enabled = true;
            timer.Interval = 15000.0;
            timer.AutoReset = true;
            timer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
            timer.Start();
        }

        protected static void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            LoadConfig(true);
        }
    
protected static DBInfo LoadConfig(bool checkTime)
{
    if (checkTime)
    {
        DateTime lastWriteTime = File.GetLastWriteTime(ConfigFilePath);
        if (m_fileOldChange != lastWriteTime)
        {
            // The new time is stored before parsing, so a file that fails to parse is not tried
            // again until it is written once more.
            m_fileOldChange = lastWriteTime;
            m_dbInfo = DeserializeInfo();
        }
    }
    else
    {
        m_dbInfo = DeserializeInfo();
    }
    return m_dbInfo;
}

// Properties
private static string ConfigFilePath
{
    get
    {
        // The path is resolved once and cached. Which branch runs depends on whether that first
        // access happens inside a web request.
        if (m_configFilePath == null)
        {
            HttpContext current = HttpContext.Current;
            if (current != null)
            {
                m_configFilePath = current.Server.MapPath("~/Config/Db2.config");
            }
            else
            {
                m_configFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Config\Db.config");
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

public static string DbType
{
    get
    {
        return m_dbInfo.DbType;
    }
}

public static string ConnectString
{
    get
    {
        return m_dbInfo.DbConnectString;
    }
}

public static string DbClassName
{
    get
    {
        return m_dbInfo.DbClassName;
    }
}

// Methods
private static DBInfo DeserializeInfo()
{
    FileStream stream = null;
    try
    {
        // FileShare.ReadWrite lets the file be opened while another process still holds it open
        // for writing.
        stream = new FileStream(ConfigFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        XmlSerializer serializer = new XmlSerializer(typeof(DBInfo));
        XmlReaderSettings settings = new XmlReaderSettings();
        settings.DtdProcessing = DtdProcessing.Prohibit;
        settings.XmlResolver = null;
        return (DBInfo)serializer.Deserialize(XmlReader.Create(stream, settings));
    }
    catch (Exception exception)
    {
        throw exception;
    }
    finally
    {
        if (stream != null) stream.Close();
    }
}
    }
}
