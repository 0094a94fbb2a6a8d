/*
 * Exception raised by automation code, for example when an object lookup returns null.
 */
using System;

namespace Welletec.Pilot.SDK.Automation
{
    public class AutomationException : Exception
    {
        public AutomationException()
        {
            
        }

        public AutomationException(string message)
            :base(message)
        {
        }
    }
}
