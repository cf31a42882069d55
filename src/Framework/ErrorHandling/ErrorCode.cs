using System;

namespace TrackIt.Framework.ErrorHandling
{
    /// <summary>
    /// Names an error and holds the message format that its arguments fill in. Components add
    /// their own codes by deriving from this class.
    /// </summary>
    public class ErrorCode
    {
        public static readonly ErrorCode ComponentInitializationError =
            new ErrorCode("ComponentInitializationError", "Could not initialize {0}.");

        public ErrorCode(string name, string messageFormat)
        {
            Name = name;
            MessageFormat = messageFormat;
        }

        public string Name { get; private set; }

        public string MessageFormat { get; private set; }
    }
}
