/*
 * Reports no automation activities: the list is set once to an empty array and cannot change
 * afterwards.
 */
using System;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.AutomationScripts.Activities;

namespace Welletec.Pilot.Server
{
    class ServerExtensionsActivityService : IExtensionsActivityService
    {
        public IExtensionActivity[] AutomationActivities { get; }

        public ServerExtensionsActivityService()
        {
            // Array.Empty returns a shared empty instance.
            AutomationActivities = Array.Empty<IExtensionActivity>();
        }

        public event EventHandler AutomationActivitiesUpdated;
    }
}
