using System;

namespace Cyvelix.Core.Diagnostic
{
    /// <summary>
    /// Provides a new log message event argument.
    /// </summary>
    public class LogMessageEventArgs : EventArgs
    {
        /// <summary>
        /// Log level.
        /// </summary>
        public ELogLevel LogLevel { get; set; }
        /// <summary>
        /// Log message.
        /// </summary>
        public string Message { get; set; }
    }
}
