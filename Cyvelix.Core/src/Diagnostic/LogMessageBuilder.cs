using System;
using System.Linq;

namespace Cyvelix.Core.Diagnostic
{
    /// <summary>
    /// Builds a log file message.
    /// </summary>
    public class LogMessageBuilder
    {
        /// <summary>
        /// Displays a log level string from a log level.
        /// </summary>
        /// <param name="level">The log level</param>
        /// <returns>The log level as a string <para><b>null</b> if an error occurs</para></returns>
        private static string LevelToString(ELogLevel level)
        {
            switch (level)
            {
                case ELogLevel.INFO:
                    return "INFO ";
                case ELogLevel.WARNING:
                    return "WARN ";
                case ELogLevel.ERROR:
                    return "ERROR";
                case ELogLevel.FATAL:
                    return "FATAL";
            }
            return "INFO ";
        }

        /// <summary>
        /// Writes a log message
        /// </summary>
        /// <param name="level">Log level</param>
        /// <param name="message">Log message</param>
        /// <param name="ex">Exception</param>
        /// <param name="showStackTrace">Shows the stack trace</param>
        /// <returns>A log message</returns>
        public static string Write(ELogLevel level, string message, Exception ex, bool showStackTrace = false)
        {
            string logMessage = System.DateTime.Now.ToString("yyyy-MM-dd H:mm:ss:ffff") + " -- " + LevelToString(level) + " : " + message;
            if (ex != null)
            {
                logMessage = logMessage + " ** EXCEPTION : " + ex.Message + (showStackTrace ? Environment.NewLine + ex.StackTrace : "");
                if (ex.InnerException != null)
                {
                    logMessage = logMessage + " ** INNER EX : " + ex.InnerException.Message + (showStackTrace ? Environment.NewLine + ex.InnerException.StackTrace : "");
                }
            }
            return logMessage;
        }
    }
}
