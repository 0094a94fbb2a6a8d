/*
 * Resolves services by type, optionally for a given changeset id.
 */
using System;

namespace Welletec.Pilot.AutomationScripts
{
    public interface IAutomationServiceProvider
    {
        T GetService<T>() where T: class;
        T GetService<T>(Guid changesetId) where T : class;
    }
}
