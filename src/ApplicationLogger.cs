using System;
using System.Globalization;
using System.IO;
using Microsoft.Win32;

namespace ApplicationLogger
{
    /// <summary>
    /// The application log shared by every content page. The logging mode is read once from
    /// the registry when the logger is made; the log is one file in the log folder.
    /// </summary>
    public class ApplicationLogger
    {
        private readonly Boolean m_loggingEnabled;

        private readonly String m_logFile;

        /// <summary>
        /// Makes the logger and makes it the one that Logging writes through.
        /// </summary>
        /// <param name="loggingRegistryPath">Hive\key\value of the logging mode; DWORD 0 turns logging off</param>
        /// <param name="logDir">Folder of the log file, made on first use</param>
        public ApplicationLogger(String loggingRegistryPath, String logDir)
        {
            m_logFile = Path.Combine(logDir, "Application.log");

            // The last segment is the value name; the hive name is upper-cased because Mono's
            // Registry.GetValue accepts no other spelling.
            int keyStart = loggingRegistryPath.IndexOf('\\');
            int valueStart = loggingRegistryPath.LastIndexOf('\\');
            Object mode = Registry.GetValue(loggingRegistryPath.Substring(0, keyStart).ToUpperInvariant()
                + loggingRegistryPath.Substring(keyStart, valueStart - keyStart), loggingRegistryPath.Substring(valueStart + 1), null);
            m_loggingEnabled = !(mode is int && (int)mode == 0);
            Logging.m_logger = this;
        }

        internal void Write(String line)
        {
            if (m_loggingEnabled)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(m_logFile));
                // Shared for reading and writing, so that a reader holding the log open does not
                // make the append fail; Mono refuses it otherwise.
                using (StreamWriter writer = new StreamWriter(new FileStream(m_logFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)))
                {
                    writer.WriteLine(line);
                }
            }
        }
    }

    /// <summary>
    /// Writes to the log of the ApplicationLogger that the program made.
    /// </summary>
    public static class Logging
    {
        internal static ApplicationLogger m_logger = null;

        private static readonly Object m_writeLock = new Object();

        /// <summary>
        /// Appends one line: local time, source, target site and message. Writes nothing before
        /// a logger is made or while its logging mode is off.
        /// </summary>
        public static void LogExceptionBadMsg(String source, String targetSite, String message)
        {
            lock (m_writeLock)
            {
                if (m_logger != null)
                {
                    m_logger.Write(String.Join("\t", DateTime.Now.ToString("o", CultureInfo.InvariantCulture), source, targetSite, message));
                }
            }
        }
    }
}
