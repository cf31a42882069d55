using System;

namespace TrackIt.Framework.ErrorHandling
{
    /// <summary>
    /// Root of the framework's exceptions. It carries an error code and the arguments given at the
    /// throw site; the message is the code's format filled with those arguments. A wrapping
    /// exception made from another one alone has no code and takes the inner message.
    /// </summary>
    public class BaseException : Exception
    {
        public BaseException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }

        public BaseException(ErrorCode errorCode, params object[] arguments)
            : this(null, errorCode, arguments)
        {
        }

        public BaseException(Exception innerException, ErrorCode errorCode, params object[] arguments)
            : base(string.Format(errorCode.MessageFormat, arguments), innerException)
        {
            ErrorCode = errorCode;
            Arguments = arguments;
        }

        public ErrorCode ErrorCode { get; private set; }

        public object[] Arguments { get; private set; }
    }

    /// <summary>
    /// Thrown when an object could not be used because another user holds its lock.
    /// </summary>
    public class PessimisticLockException : BaseException
    {
        public PessimisticLockException(ErrorCode errorCode, string lockedBy)
            : base(errorCode, lockedBy)
        {
            LockedBy = lockedBy;
        }

        public string LockedBy { get; private set; }
    }

    /// <summary>
    /// Thrown by a DAO when no row has the key asked for.
    /// </summary>
    public class ObjectNotFoundException : BaseException
    {
        private static readonly ErrorCode ObjectNotFound = new ErrorCode("ObjectNotFound", "No {0} row has the key {1}.");

        public ObjectNotFoundException(string table, object key)
            : base(ObjectNotFound, table, key)
        {
        }
    }
}
