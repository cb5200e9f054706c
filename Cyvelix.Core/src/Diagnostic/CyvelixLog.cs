using System;

namespace Cyvelix.Core.Diagnostic
{
    /// <summary>
    /// Provides a static logger access and some writing methods
    /// </summary>
    public static class CyvelixLog
    {
        /// <summary>
        /// LogManager
        /// </summary>
        public static ILogManager Logger { get; set; }

        /// <summary>
        /// Write a log message with an undefined log level
        /// </summary>
        /// <param name="level">Log level</param>
        /// <param name="message">Log message</param>
        public static void Write(ELogLevel level, string message)
        {
            Write(level, message, null);
        }

        /// <summary>
        /// Write a log message with an undefined log level with an exception
        /// </summary>
        /// <param name="level">Log level</param>
        /// <param name="message">Log message</param>
        /// <param name="ex">Exception</param>
        public static void Write(ELogLevel level, string message, Exception ex)
        {
            if (Logger != null)
            {
                Logger.Write(level, message, ex);
            }
        }


        // log de niveau FATAL ***********************************

        /// <summary>
        /// Write a log message with FATAL level.
        /// </summary>
        /// <param name="message">Log message</param>
        public static void Fatal(string message)
        {
            Write(ELogLevel.FATAL, message, null);
        }

        /// <summary>
        /// Write a log message with FATAL level.
        /// </summary>
        /// <param name="header">Log reminder before message</param>
        /// <param name="message">Log message</param>
        public static void Fatal(string header, string message)
        {
            Write(ELogLevel.FATAL, header + " => " + message, null);
        }

        /// <summary>
        /// Write a log message with FATAL level.
        /// </summary>
        /// <param name="message">Log message</param>
        /// <param name="ex">Exception</param>
        public static void Fatal(string message, Exception ex)
        {
            Write(ELogLevel.FATAL, message, ex);
        }

        /// <summary>
        /// Write a log message with FATAL level.
        /// </summary>
        /// <param name="header">Log reminder before message</param>
        /// <param name="message">Log message</param>
        /// <param name="ex">Exception</param>
        public static void Fatal(string header, string message, Exception ex)
        {
            Write(ELogLevel.FATAL, header + " => " + message, ex);
        }


        // log de niveau ERROR ***********************************

        /// <summary>
        /// Write a log message with ERROR level.
        /// </summary>
        /// <param name="message">Log message</param>
        public static void Error(string message)
        {
            Write(ELogLevel.ERROR, message, null);
        }

        /// <summary>
        /// Write a log message with ERROR level.
        /// </summary>
        /// <param name="header">Log reminder before message</param>
        /// <param name="message">Log message</param>
        public static void Error(string header, string message)
        {
            Write(ELogLevel.ERROR, header + " => " + message, null);
        }

        /// <summary>
        /// Write a log message with ERROR level.
        /// </summary>
        /// <param name="message">Log message</param>
        /// <param name="ex">Exception</param>
        public static void Error(string message, Exception ex)
        {
            Write(ELogLevel.ERROR, message, ex);
        }

        /// <summary>
        /// Write a log message with ERROR level.
        /// </summary>
        /// <param name="header">Log reminder before message</param>
        /// <param name="message">Log message</param>
        /// <param name="ex">Exception</param>
        public static void Error(string header, string message, Exception ex)
        {
            Write(ELogLevel.ERROR, header + " => " + message, ex);
        }


        // log de niveau WARN ************************************

        /// <summary>
        /// Write a log message with WARN level.
        /// </summary>
        /// <param name="message">Log message</param>
        public static void Warning(string message)
        {
            Write(ELogLevel.WARNING, message, null);
        }

        /// <summary>
        /// Write a log message with WARN level.
        /// </summary>
        /// <param name="header">Log reminder before message</param>
        /// <param name="message">Log message</param>
        public static void Warning(string header, string message)
        {
            Write(ELogLevel.WARNING, header + " => " + message, null);
        }

        /// <summary>
        /// Write a log message with WARN level.
        /// </summary>
        /// <param name="message">Log message</param>
        /// <param name="ex">Exception</param>
        public static void Warning(string message, Exception ex)
        {
            Write(ELogLevel.WARNING, message, ex);
        }

        /// <summary>
        /// Write a log message with WARN level.
        /// </summary>
        /// <param name="header">Log reminder before message</param>
        /// <param name="message">Log message</param>
        /// <param name="ex">Exception</param>
        public static void Warning(string header, string message, Exception ex)
        {
            Write(ELogLevel.WARNING, header + " => " + message, ex);
        }


        // log de niveau INFO ************************************

        /// <summary>
        /// Write a log message with INFO level.
        /// </summary>
        /// <param name="message">Log message</param>
        public static void Info(string message)
        {
            Write(ELogLevel.INFO, message);
        }

        /// <summary>
        /// Write a log message with INFO level.
        /// </summary>
        /// <param name="header">Log reminder before message</param>
        /// <param name="message">Log message</param>
        public static void Info(string header, string message)
        {
            Write(ELogLevel.INFO, header + " => " + message);
        }
    }
}
