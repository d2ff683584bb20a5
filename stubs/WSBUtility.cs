// Stand-in for the maker's WSBUtility assembly, which no registry serves. It holds only the
// members that WCSQLDB calls, written from those callers.
using System;
using System.IO;

namespace WSBUtility
{
    public enum LOG_LEVEL
    {
        ERROR,
        WARNING,
        MSG_ERROR,
        LOG_ERROR,
        LOG_INFORMATION,
    }

    /// <summary>
    /// The caller's environment. WCSQLDB uses it only for logging, so it says where the log goes.
    /// </summary>
    public class EnviObj
    {
        public string LogFile;

        public EnviObj(string logFile)
        {
            LogFile = logFile;
        }
    }

    public static class WSLog
    {
        private static readonly object m_Lock = new object();

        /// <summary>
        /// Appends one line to the environment's log file. Nothing is written without an
        /// environment or a log file.
        /// </summary>
        public static void WriteLog(EnviObj enviObj, string className, LOG_LEVEL level, string msg)
        {
            if (enviObj == null || string.IsNullOrEmpty(enviObj.LogFile))
                return;
            lock (m_Lock)
            {
                File.AppendAllText(enviObj.LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + className + ": " + msg + Environment.NewLine);
            }
        }
    }

    public static class WSUtility
    {
        public static void ReplaceString(string find, string replace, ref string s)
        {
            s = s.Replace(find, replace);
        }

        public static TimeSpan GetTimeDef(DateTime from, DateTime to)
        {
            return to - from;
        }

        /// <summary>
        /// A new unique ID in Guid.ToString() form.
        /// </summary>
        public static string GetWCID()
        {
            return Guid.NewGuid().ToString();
        }
    }
}
