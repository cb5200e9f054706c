/*
 * Declares four log severity levels and a logging contract with a severity threshold and two write
 * overloads.
 */
using System;

namespace Online.Framework
{
    public enum ELogLevel
    {
        INFO,
        WARNING,
        ERROR,
        FATAL
    }

    public interface ILogManager
    {
        ELogLevel Threshold { get; }
        void Write( ELogLevel level, string message );
        void Write( ELogLevel level, string message, Exception ex );
    }
}
