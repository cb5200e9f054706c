using System;
using Cyvelix.Core.Diagnostic;

namespace Online.Framework
{
    /// <summary>
    /// Static log access of the online parts; it writes through the logger of CyvelixLog,
    /// so one program has one log.
    /// </summary>
    public static class OnlineLog
    {
        /// <summary>
        /// LogManager, shared with CyvelixLog
        /// </summary>
        public static Cyvelix.Core.Diagnostic.ILogManager Logger { get { return CyvelixLog.Logger; } set { CyvelixLog.Logger = value; } }

        public static void Error(string message) { CyvelixLog.Error(message); }
        public static void Error(string header, string message) { CyvelixLog.Error(header, message); }
        public static void Error(string message, Exception ex) { CyvelixLog.Error(message, ex); }
        public static void Error(string header, string message, Exception ex) { CyvelixLog.Error(header, message, ex); }

        public static void Warning(string message) { CyvelixLog.Warning(message); }
        public static void Warning(string header, string message) { CyvelixLog.Warning(header, message); }
        public static void Warning(string message, Exception ex) { CyvelixLog.Warning(message, ex); }
        public static void Warning(string header, string message, Exception ex) { CyvelixLog.Warning(header, message, ex); }

        public static void Info(string message) { CyvelixLog.Info(message); }
        public static void Info(string header, string message) { CyvelixLog.Info(header, message); }
    }

    /// <summary>
    /// Log manager writing to a log file (see Cyvelix.Core.Diagnostic.LogManager)
    /// </summary>
    public class LogManager : Cyvelix.Core.Diagnostic.LogManager
    {
        public LogManager(string logFile) : base(logFile)
        {
        }
    }
}
