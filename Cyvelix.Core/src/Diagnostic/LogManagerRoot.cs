using System;

namespace Cyvelix.Core.Diagnostic
{
    /// <summary>
    /// Root class of log management based on level.
    /// </summary>
    public abstract class LogManagerRoot : ILogManager
    {
        /// <summary>
        /// Abstract method that must be implemnented for a writing log message.
        /// </summary>
        /// <param name="level">Log level</param>
        /// <param name="message">Message to log</param>
        /// <param name="ex">An exception. Can be <b>null</b></param>
        protected abstract void DoWrite(ELogLevel level, string message, Exception ex);
        /// <summary>
        /// Write a log message depending on the specific level.
        /// Threshold must be defined in order to have a log message
        /// </summary>
        /// <param name="level">Log level</param>
        /// <param name="message">Log message</param>
        /// <param name="ex">Exception. Can be <b>null</b></param>
        public virtual void Write(ELogLevel level, string message, Exception ex)
        {
            DoWrite(level, message, ex);
        }
        /// <summary>
        /// Threshold for the log messages to be logged.
        /// </summary>
        public virtual ELogLevel Threshold { get; set; }
        /// <summary>
        /// Write a log message depending on the specific level.
        /// Threshold must be defined in order to have a log message
        /// </summary>
        /// <param name="level">Log level</param>
        /// <param name="message">Log message</param>
        public void Write(ELogLevel level, string message)
        {
            Write(level, message, null);
        }


        // MESSAGES DE NIVEAU FATAL ***********************************

        /// <summary>
        /// Write a log message with FATAL level.
        /// </summary>
        /// <param name="message">Log message</param>
        public void Fatal(string message)
        {
            Write(ELogLevel.FATAL, message, null);
        }

        /// <summary>
        /// Write a log message with FATAL level.
        /// </summary>
        /// <param name="header">Log reminder before message</param>
        /// <param name="message">Log message</param>
        public void Fatal(string header, string message)
        {
            Write(ELogLevel.FATAL, header + " => " + message, null);
        }

        /// <summary>
        /// Write a log message with FATAL level.
        /// </summary>
        /// <param name="message">Log message</param>
        /// <param name="ex">Exception</param>
        public void Fatal(string message, Exception ex)
        {
            Write(ELogLevel.FATAL, message, ex);
        }

        /// <summary>
        /// Write a log message with FATAL level.
        /// </summary>
        /// <param name="header">Log reminder before message</param>
        /// <param name="message">Log message</param>
        /// <param name="ex">Exception</param>
        public void Fatal(string header, string message, Exception ex)
        {
            Write(ELogLevel.FATAL, header + " => " + message, ex);
        }


        // MESSAGES DE NIVEAU ERROR ***********************************

        /// <summary>
        /// Write a log message with ERROR level.
        /// </summary>
        /// <param name="message">Log message</param>
        public void Error(string message)
        {
            Write(ELogLevel.ERROR, message, null);
        }

        /// <summary>
        /// Write a log message with ERROR level.
        /// </summary>
        /// <param name="header">Log reminder before message</param>
        /// <param name="message">Log message</param>
        public void Error(string header, string message)
        {
            Write(ELogLevel.ERROR, header + " => " + message, null);
        }

        /// <summary>
        /// Write a log message with ERROR level.
        /// </summary>
        /// <param name="message">Log message</param>
        /// <param name="ex">Exception</param>
        public void Error(string message, Exception ex)
        {
            Write(ELogLevel.ERROR, message, ex);
        }

        /// <summary>
        /// Write a log message with ERROR level.
        /// </summary>
        /// <param name="header">Log reminder before message</param>
        /// <param name="message">Log message</param>
        /// <param name="ex">Exception</param>
        public void Error(string header, string message, Exception ex)
        {
            Write(ELogLevel.ERROR, header + " => " + message, ex);
        }


        // MESSAGES DE NIVEAU WARN ************************************

        /// <summary>
        /// Write a log message with WARN level.
        /// </summary>
        /// <param name="message">Log message</param>
        public void Warning(string message)
        {
            Write(ELogLevel.WARNING, message, null);
        }

        /// <summary>
        /// Write a log message with WARN level.
        /// </summary>
        /// <param name="header">Log reminder before message</param>
        /// <param name="message">Log message</param>
        public void Warning(string header, string message)
        {
            Write(ELogLevel.WARNING, header + " => " + message, null);
        }

        /// <summary>
        /// Write a log message with WARN level.
        /// </summary>
        /// <param name="message">Log message</param>
        /// <param name="ex">Exception</param>
        public void Warning(string message, Exception ex)
        {
            Write(ELogLevel.WARNING, message, ex);
        }

        /// <summary>
        /// Write a log message with WARN level.
        /// </summary>
        /// <param name="header">Log reminder before message</param>
        /// <param name="message">Log message</param>
        /// <param name="ex">Exception</param>
        public void Warning(string header, string message, Exception ex)
        {
            Write(ELogLevel.WARNING, header + " => " + message, ex);
        }


        // MESSAGES DE NIVEAU INFO ************************************

        /// <summary>
        /// Write a log message with INFO level.
        /// </summary>
        /// <param name="message">Log message</param>
        public void Info(string message)
        {
            Write(ELogLevel.INFO, message);
        }

        /// <summary>
        /// Write a log message with INFO level.
        /// </summary>
        /// <param name="header">Log reminder before message</param>
        /// <param name="message">Log message</param>
        public void Info(string header, string message)
        {
            Write(ELogLevel.INFO, header + " => " + message);
        }

        void ILogManager.Write(ELogLevel level, string message, Exception ex)
        {
            DoWrite(level, message, ex);
        }
    }
}
