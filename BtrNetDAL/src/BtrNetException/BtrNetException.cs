/*
 * Defines the exceptions this data layer throws. Every one derives from BtrNetException and
 * through it from System.Exception, so one catch clause on the base type covers them all. The
 * general DAL and conversion types offer a message-only constructor and one that wraps an inner
 * exception, while the Btrieve status types offer only the message form. No type adds fields or
 * behaviour beyond passing its arguments to the Exception constructors.
 */
using System;

namespace BtrNetDAL.BtrNetException
{
    /// <summary>
    /// Base type for this layer's errors. The repositories catch only this type, so its subclasses
    /// become a false return instead of an exception.
    /// </summary>
    public class BtrNetException : Exception
    {
        /// <summary>
        /// Only the message is passed on, so InnerException stays null for errors raised from a
        /// Btrieve status code rather than from another exception.
        /// </summary>
        public BtrNetException(string message) : base(message)
        {
        }

        /// <summary>
        /// Passing ex to Exception keeps it as InnerException, so the original cause and its stack
        /// trace stay reachable from the thrown exception.
        /// </summary>
        public BtrNetException(string message, Exception ex) : base(message, ex)
        {
        }
    }

    /// <summary>
    /// Subclasses that take an inner exception keep the underlying cause; the Btrieve ones below
    /// carry only a message.
    /// </summary>
    public class DALNotInitializeException : BtrNetException
    {
        public DALNotInitializeException(string message) : base(message)
        {
        }

        public DALNotInitializeException(string message, Exception ex) : base(message, ex)
        {
        }
    }

    public class DALInfoFileBtrieveException : BtrNetException
    {
        public DALInfoFileBtrieveException(string message) : base(message)
        {
        }

        public DALInfoFileBtrieveException(string message, Exception ex) : base(message, ex)
        {
        }
    }

    public class DALArgumentException : BtrNetException
    {
        public DALArgumentException(string message) : base(message)
        {
        }

        public DALArgumentException(string message, Exception ex) : base(message, ex)
        {
        }
    }

    public class DALException : BtrNetException
    {
        public DALException(string message) : base(message)
        {
        }

        public DALException(string message, Exception ex) : base(message, ex)
        {
        }
    }
    /// <summary>
    /// SoinRepository throws this from addSoin, addSoin2, updateSoin and updateSoin2 after
    /// converting a model to a Btrieve record. Update catches it as a BtrNetException and reports
    /// false.
    /// </summary>
    public class ConversionNetToBtrException : BtrNetException
    {
        public ConversionNetToBtrException(string message) : base(message)
        {
        }

        public ConversionNetToBtrException(string message, Exception ex) : base(message, ex)
        {
        }
    }

    public class ConversionBtrToNetException : BtrNetException
    {
        public ConversionBtrToNetException(string message) : base(message)
        {
        }

        public ConversionBtrToNetException(string message, Exception ex) : base(message, ex)
        {
        }
    }

    /// <summary>
    /// Btrieve status exceptions. BtrNetDALManager.GetBtrNetException chooses one of them from a
    /// status code; catching BtrNetException also covers all of them.
    /// </summary>
    public class BtrieveErrorBufferInitException : BtrNetException
    {
        /// <summary>
        /// None of these types stores the status code itself, only the message text that the
        /// thrower builds. SoinRepository appends the BtrErrorEnum value to most of its messages,
        /// but not to the ones for a failed file open.
        /// </summary>
        public BtrieveErrorBufferInitException(string message) : base(message)
        {
        }
    }

    public class BtrieveErrorIOException : BtrNetException
    {
        public BtrieveErrorIOException(string message) : base(message)
        {
        }
    }

    public class BtrieveFileNotOpenException : BtrNetException
    {
        public BtrieveFileNotOpenException(string message) : base(message)
        {
        }
    }

    public class BtrieveKeyNotFoundException : BtrNetException
    {
        public BtrieveKeyNotFoundException(string message) : base(message)
        {
        }
    }

    public class BtrieveDuplicateKeyValueException : BtrNetException
    {
        public BtrieveDuplicateKeyValueException(string message) : base(message)
        {
        }
    }

    public class BtrieveInvalideKeyNumberException : BtrNetException
    {
        public BtrieveInvalideKeyNumberException(string message) : base(message)
        {
        }
    }

    public class BtrieveDifferentKeyNumberException : BtrNetException
    {
        public BtrieveDifferentKeyNumberException(string message) : base(message)
        {
        }
    }
    
    public class BtrieveInvalidPositioningException : BtrNetException
    {
        public BtrieveInvalidPositioningException(string message) : base(message)
        {
        }
    }

    public class BtrieveEOFException : BtrNetException
    {
        public BtrieveEOFException(string message) : base(message)
        {
        }
    }

    public class BtrieveModifKeyValueErrorException : BtrNetException
    {
        public BtrieveModifKeyValueErrorException(string message) : base(message)
        {
        }
    }

    public class BtrieveInvalideFileNameException : BtrNetException
    {
        public BtrieveInvalideFileNameException(string message) : base(message)
        {
        }
    }

    public class BtrieveFileNotFoundException : BtrNetException
    {
        public BtrieveFileNotFoundException(string message) : base(message)
        {
        }
    }

    public class BtrieveDataBufferLengthException : BtrNetException
    {
        public BtrieveDataBufferLengthException(string message) : base(message)
        {
        }
    }
}
