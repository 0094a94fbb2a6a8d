/*
 * A logger that discards every message and never calls the factory. AutomationScriptConverter uses
 * it when no logger is supplied.
 */
using System;

namespace Welletec.Pilot.AutomationScripts
{
    public class AutomationLoggerAdapter : IAutomationLogger
    {
        public void Info(Func<string> messageFactory)
        {
        }

        public void Error(Func<string> messageFactory)
        {
        }
    }
}
