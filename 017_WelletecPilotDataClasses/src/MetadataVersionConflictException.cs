/*
 * Marks a metadata version conflict and adds no state to PilotServerException; its four
 * constructors hand the message, the inner exception or the serialization data straight to the
 * base.
 */
using System;
using System.Runtime.Serialization;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.DataClasses
{
    [Serializable]
    public class MetadataVersionConflictException : PilotServerException
    {
        public MetadataVersionConflictException()
        {
        }

        public MetadataVersionConflictException(string message) : base(message)
        {
        }

        public MetadataVersionConflictException(string message, Exception inner) : base(message, inner)
        {
        }

        protected MetadataVersionConflictException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
