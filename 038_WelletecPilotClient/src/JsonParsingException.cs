/*
 * Exception type for JSON parsing failures, derived from PilotException, with a message
 * constructor and a parameterless one.
 */
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client
{
    public class JsonParsingException : PilotException
    {
        public JsonParsingException(string message) : base(message)
        {
        }

        public JsonParsingException()
        {
        }
    }
}
