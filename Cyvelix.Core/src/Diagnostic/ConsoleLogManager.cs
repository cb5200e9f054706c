using System;

namespace Cyvelix.Core.Diagnostic
{
    /// <summary>
    /// Provides a console log manager.
    /// </summary>
    public class ConsoleLogManager : LogManagerRoot
    {
        /// <summary>
        /// Event on the generation of a new log message.
        /// </summary>
        public event DelegateNewLogMessageHandler OnNewLogMessage;

        /// <summary>
        /// Writes a log message in the Console.
        /// </summary>
        /// <param name="level">Log level</param>
        /// <param name="message">Log message</param>
        /// <param name="ex">Exception</param>
        protected override void DoWrite(ELogLevel level, string message, Exception ex)
        {
            string logmessage = LogMessageBuilder.Write(level, message, ex, false);
            if ((int)level >= (int)Threshold)
            {
                if (level == ELogLevel.INFO || level == ELogLevel.WARNING)
                {
                    Console.Out.WriteLine(logmessage);
                }
                else
                {
                    Console.Error.WriteLine(logmessage);
                }
            }
            if (OnNewLogMessage != null)
            {
                OnNewLogMessage(this, new LogMessageEventArgs() { LogLevel = level, Message = logmessage });
            }
        }
    }
}
