/*
 * Supplies ILogManager extension helpers that map each severity name to a Write call with the
 * matching ELogLevel, optionally joining a header to the message and attaching an exception.
 * ILogManager declares members with the same signatures, and C# prefers instance members over
 * extensions. So a call written as logger.Fatal(...) on an ILogManager binds to the interface
 * member. These bodies run only when called as static LoggerExtensions methods, and each forwards
 * to the interface's Write.
 */
using Cyvelix.Core.Diagnostic;

namespace Cyvelix.Core.Extensions
{
    /// <summary>
    /// Every helper forwards to ILogManager.Write, and none filters by Threshold itself.
    /// </summary>
    public static class LoggerExtensions
    {
        #region generic
        public static void Write(this ILogManager logger, ELogLevel level, string message, System.Exception ex)
        {
            // Only this helper tolerates a null logger, skipping the write; the others dereference
            // logger directly.
            if (logger != null)
                logger.Write(level, message, ex);
        }

        public static void Write(this ILogManager logger, ELogLevel level, string message)
        {

            // Forwards with a null exception, which binds to the interface's three-argument Write.
            logger.Write(level, message, null);
        }
        #endregion

        #region strings
        public static void Fatal(this ILogManager logger, string message)
        {
            logger.Write(ELogLevel.FATAL, message, null);
        }

        public static void Fatal(this ILogManager logger, string header, string message)
        {
            // Header and message are joined with " => ", so header "Db" and message "timeout" give
            // "Db => timeout"; every header overload uses this format.
            logger.Write(ELogLevel.FATAL, header + " => " + message, null);
        }

        public static void Fatal(this ILogManager logger, string message, System.Exception ex)
        {
            logger.Write(ELogLevel.FATAL, message, ex);
        }

        public static void Fatal(this ILogManager logger, string header, string message, System.Exception ex)
        {
            logger.Write(ELogLevel.FATAL, header + " => " + message, ex);
        }

        public static void Error(this ILogManager logger, string message)
        {
            logger.Write(ELogLevel.ERROR, message, null);
        }

        public static void Error(this ILogManager logger, string header, string message)
        {
            logger.Write(ELogLevel.ERROR, header + " => " + message, null);
        }

        public static void Error(this ILogManager logger, string message, System.Exception ex)
        {
            logger.Write(ELogLevel.ERROR, message, ex);
        }

        public static void Error(this ILogManager logger, string header, string message, System.Exception ex)
        {
            logger.Write(ELogLevel.ERROR, header + " => " + message, ex);
        }

        public static void Warning(this ILogManager logger, string message)
        {
            logger.Write(ELogLevel.WARNING, message, null);
        }

        public static void Warning(this ILogManager logger, string header, string message)
        {
            logger.Write(ELogLevel.WARNING, header + " => " + message, null);
        }

        public static void Warning(this ILogManager logger, string message, System.Exception ex)
        {
            logger.Write(ELogLevel.WARNING, message, ex);
        }

        public static void Warning(this ILogManager logger, string header, string message, System.Exception ex)
        {
            logger.Write(ELogLevel.WARNING, header + " => " + message, ex);
        }

        public static void Info(this ILogManager logger, string message)
        {
            // Unlike the other severities, this uses the interface's two-argument Write rather
            // than passing a null exception.
            logger.Write(ELogLevel.INFO, message);
        }

        public static void Info(this ILogManager logger, string header, string message)
        {
            logger.Write(ELogLevel.INFO, header + " => " + message);
        }

        #endregion

    }
}
