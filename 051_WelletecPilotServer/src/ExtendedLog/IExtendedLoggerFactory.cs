/*
 * Factory that builds a change logger for one database id and an automation logger.
 */
using System;
using Welletec.Pilot.AutomationScripts;

namespace Welletec.Pilot.Server.ExtendedLog
{
    public interface IExtendedLoggerFactory
    {
        IObjectChangeLogger CreateObjectChangeLogger(Guid dbId);
        IAutomationLogger CreateAutomationLogger();
    }
}
