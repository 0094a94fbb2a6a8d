/*
 * Info and error logging that takes each message as a factory.
 */
using System;

namespace Welletec.Pilot.AutomationScripts
{
    public interface IAutomationLogger
    {
        void Info(Func<string> messageFactory);
        void Error(Func<string> messageFactory);
    }
}
