using System;
using System.Runtime.Serialization;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Search
{
    /// <summary>
    /// A search query or search cursor that cannot be read. The parser's own error, if any, is kept
    /// as the inner exception.
    /// </summary>
    [Serializable]
    public class PilotSearchQueryException : PilotServerException
    {
        public PilotSearchQueryException(string message, Exception inner) : base(message, inner)
        {
        }

        protected PilotSearchQueryException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
