/*
 * Base exception type for automation failures. It mirrors the three standard Exception
 * constructors: no message, a message, and a message with an inner exception.
 */
using System;

namespace Welletec.Pilot.AutomationScripts
{
    public class AutomationException : Exception
    {
        public AutomationException()
        {
        }

        public AutomationException(string message)
            : base(message)
        {
        }

        public AutomationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
