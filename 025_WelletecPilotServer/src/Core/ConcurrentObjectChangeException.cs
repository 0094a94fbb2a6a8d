/*
 * Signals a failed concurrent update with a fixed message. The protected constructor lets
 * serialization rebuild the exception from stored data.
 */
using System;

namespace Welletec.Pilot.Server.Core
{
    [Serializable]
    public class ConcurrentObjectChangeException : Exception
    {
        public ConcurrentObjectChangeException() : base ("Concurrent update failed")
        {
            
        }

        protected ConcurrentObjectChangeException
        (System.Runtime.Serialization.SerializationInfo info,
         System.Runtime.Serialization.StreamingContext context)
        : base(info, context) { }
    }
}
