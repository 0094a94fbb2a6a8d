/*
 * Invalid-operation exception that carries the change being processed when it was raised, so
 * handlers can inspect that change alongside the message.
 */
using System;
using System.Runtime.Serialization;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Common
{
    [Serializable]
    public class PilotChangeException : InvalidOperationException
    {
        public PilotChangeException(INChange change, string message) 
            : base(message)
        {
            Change = change;
        }

        /// <summary>
        /// Serialization constructor: Change is not restored here, so after deserialization it
        /// stays null.
        /// </summary>
        protected PilotChangeException(SerializationInfo info, StreamingContext context) 
            : base(info, context)
        {
            
        }

        public INChange Change { get; private set; }
    }
}
