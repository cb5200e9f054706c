using System;

namespace Business.Data.Sync.Helpers
{
    /// <summary>
    /// Btrieve kodlarının karşılığı.
    /// </summary>
    public class BtrException : Exception
    {
        /// <summary>
        /// Btrieve Kodu
        /// </summary>
        public InteropOW_C.StatusBtr Code { get; set; }

        /// <summary>
        /// Btrieve Kodu
        /// </summary>
        /// <param name="btrvCode">Btrieve Kodu</param>
        public BtrException(InteropOW_C.StatusBtr btrvCode) : base(btrvCode.ToString())
        {
            // Only this constructor sets Code; the other constructors leave it at
            // default(StatusBtr). The message is the enum name, or the bare number when the code
            // is undefined.
            Code = btrvCode;
        }

        /// <summary>
        /// Btrieve Kodu
        /// </summary>
        public BtrException() { }

        /// <summary>
        /// Btrieve Kodu
        /// </summary>
        public BtrException(string message) : base(message) { }

        /// <summary>
        /// Btrieve Kodu
        /// </summary>
        public BtrException(string message, Exception inner) : base(message, inner) { }
    }
}
