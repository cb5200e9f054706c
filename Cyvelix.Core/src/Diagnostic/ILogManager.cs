using System;

namespace Cyvelix.Core.Diagnostic
{
    public interface ILogManager
    {
        #region properties

        /// <summary>
        /// Messages whose level is below this threshold are meant to be filtered out, per the level
        /// definitions.
        /// </summary>
        ELogLevel Threshold { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Log a message with the given level
        /// </summary>
        /// <param name="level"></param>
        /// <param name="message"></param>
        void Write(ELogLevel level, string message);

        /// <summary>
        /// The exception may be null. The extension shortcuts pass null for every message-only
        /// overload.
        /// </summary>
        void Write(ELogLevel level, string message, System.Exception ex);

        #endregion

        #region Fatal

        /// <summary>
        /// Log a message with Level Fatal;
        /// </summary>
        void Fatal(string message);

        /// <summary>
        /// The header and message overloads are expected to be combined as "header =&gt; message",
        /// matching the extension shortcuts.
        /// </summary>
        void Fatal(string header, string message);

        /// <summary>
        /// Log an error with level Fatal
        /// </summary>
        /// <param name="ex"></param>
        void Fatal(string message, System.Exception ex);

        /// <summary>
        /// Log an error with an additional messageare with level Fatal.
        /// </summary>
        /// <param name="ex"></param>
        void Fatal(string header, string message, System.Exception ex);
        #endregion

        #region Err

        ///<summary>
        ///Log a message with Level Error;
        ///</summary>
        void Error(string message);

        /// <summary>
        /// Same header and message combination as the Fatal overload.
        /// </summary>
        void Error(string header, string message);

        /// <summary>
        /// Log an error with level Error
        /// </summary>
        /// <param name="ex"></param>
        void Error(string message,  System.Exception ex);

        /// <summary>
        /// Log an error with an additional message are with level Error.
        /// </summary>
        /// <param name="ex"></param>
        void Error(string header, string message,  System.Exception ex);
        #endregion

        #region Warning

        /// <summary>
        ///Log a message with Level Warning;
        /// </summary>
        void Warning(string message);

        /// <summary>
        /// Same header and message combination as the Fatal overload.
        /// </summary>
        void Warning(string header, string message);

        /// <summary>
        /// Log an error with level Warning
        /// </summary>
        /// <param name="ex"></param>
        void Warning(string message, System.Exception ex);

        /// <summary>
        /// Log an error with an additional message are with level Warning.
        /// </summary>
        /// <param name="ex"></param>
        void Warning(string header, string message, System.Exception ex);
        #endregion

        #region info

        /// <summary>
        ///Log a message with Level Info;
        /// </summary>
        void Info(string message);

        /// <summary>
        /// Info has no exception overloads, unlike the other levels.
        /// </summary>
        void Info(string header, string message);
        #endregion
    }
}
