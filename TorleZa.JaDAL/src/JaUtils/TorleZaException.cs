using System;

namespace TorleZa.JaUtils.Diag
{
    /// <summary>
    /// Error raised by the data layer with a message meant for the user.
    /// </summary>
    public class TorleZaException : Exception
    {
        public TorleZaException(string message) : base(message) { }
    }

    /// <summary>
    /// Raised when an operation needs a connected user and the session has none.
    /// </summary>
    public class TorleZaUserNotConnectedException : TorleZaException
    {
        public TorleZaUserNotConnectedException(string message) : base(message) { }
    }

    /// <summary>
    /// Raised when the session is no longer active.
    /// </summary>
    public class TorleZaSessionClosedException : TorleZaException
    {
        public TorleZaSessionClosedException(string message) : base(message) { }
    }
}
