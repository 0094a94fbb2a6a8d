/*
 * Exposes an array of extension activities together with an event tied to updates of that array.
 */
using System;
using Welletec.Pilot.AutomationScripts.Activities;

namespace Welletec.Pilot.AutomationScripts
{
    public interface IExtensionsActivityService
    {
        IExtensionActivity[] AutomationActivities { get; }

        event EventHandler AutomationActivitiesUpdated;
    }
}
