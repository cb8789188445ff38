using System;

namespace PridaNix
{
    public enum SimboxExceptionType
    {
        General,
        Argument,
        Cast,
        IncompatibleType,
        SourceTargetSizeMismatch,
        InvalidOperation
    }

    /// <summary>
    /// An error of the simulation transport, tagged with its kind.
    /// </summary>
    public class SimboxException : Exception
    {
        /// <summary>
        /// Lets callers tell errors apart without parsing the message.
        /// </summary>
        public readonly SimboxExceptionType Type;

        /// <summary>
        /// The message is the kind's name, for example "Argument".
        /// </summary>
        public SimboxException(SimboxExceptionType type)
            : this(type, type.ToString())
        {
        }

        public SimboxException(SimboxExceptionType type, string message)
            : base(message)
        {
            Type = type;
        }
    }
}
