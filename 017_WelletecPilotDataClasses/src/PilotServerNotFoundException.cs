using System;
using System.Runtime.Serialization;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// The requested object, file, message or chat does not exist on the server.
    /// </summary>
    [Serializable]
    public class PilotServerNotFoundException : PilotServerException
    {
        public PilotServerNotFoundException()
        {
        }

        public PilotServerNotFoundException(string message) : base(message)
        {
        }

        public PilotServerNotFoundException(string message, Exception inner) : base(message, inner)
        {
        }

        protected PilotServerNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
