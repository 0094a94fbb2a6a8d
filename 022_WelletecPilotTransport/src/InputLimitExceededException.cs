/*
 * IOException raised when input goes over configured limits; it always carries the same fixed
 * message and cannot be subclassed.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Welletec.Pilot.Transport
{
    [Serializable]
    public sealed class InputLimitExceededException : IOException
    {
        public InputLimitExceededException() : base("Request exceeds server input limits.") { }

        private InputLimitExceededException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
