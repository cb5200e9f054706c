/*
 * Hands out named loggers that forward info and error messages, optionally with an exception, to
 * Serilog's static logger, attaching the stored class name as the SourceContext property on every
 * event.
 */
using System;
using System.Diagnostics;

namespace BtrNetLib.Logging
{
    /// <summary>Logger of a class; writes to Serilog's global logger (configured by the application, e.g. BtrNetDAL).</summary>
    internal interface ILog
    {
        void Info(string message);
        void Error(string message);
        void ErrorException(string message, Exception exception);
    }

    internal static class LogProvider
    {
        /// <summary>Logger named after the class whose static initialiser calls it.</summary>
        public static ILog GetCurrentClassLogger()
        {
            // Frame 1 is the direct caller, so this must be called from the class being named;
            // calling it through a helper method would name the helper's class instead.
            return new SerilogLog(new StackFrame(1, false).GetMethod().DeclaringType.FullName);
        }

        private sealed class SerilogLog : ILog
        {
            private readonly string _name;

            public SerilogLog(string name)
            {
                _name = name;
            }

            public void Info(string message)
            {
                // The ":l" format renders the message string without the quotes Serilog adds
                // around string property values.
                Serilog.Log.ForContext("SourceContext", _name).Information("{Message:l}", message);
            }

            public void Error(string message)
            {
                Serilog.Log.ForContext("SourceContext", _name).Error("{Message:l}", message);
            }

            public void ErrorException(string message, Exception exception)
            {
                Serilog.Log.ForContext("SourceContext", _name).Error(exception, "{Message:l}", message);
            }
        }
    }
}
