/*
 * Server exception for a rejected argument that must be built with a message, plus the protected
 * constructor needed to deserialize a [Serializable] exception.
 */
using System;
using System.Runtime.Serialization;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.DataClasses
{
    [Serializable]
    public class PilotServerInvalidArgumentException : PilotServerException
    {
        public PilotServerInvalidArgumentException(string message) : base(message)
        {
        }

        protected PilotServerInvalidArgumentException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
