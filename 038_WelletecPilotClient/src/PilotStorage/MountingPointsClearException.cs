/*
 * Serializable exception type that adds no members beyond the four standard constructors, each
 * forwarding to Exception; the protected one rebuilds an instance from SerializationInfo during
 * deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Welletec.Pilot.Client.PilotStorage
{
    [Serializable]
    public class MountingPointsClearException : Exception
    {
        public MountingPointsClearException()
        {
        }

        public MountingPointsClearException(string message) : base(message)
        {
        }

        public MountingPointsClearException(string message, Exception inner) : base(message, inner)
        {
        }

        protected MountingPointsClearException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
