using System;
using Welletec.Pilot.AutomationScripts;

namespace Welletec.Pilot.Server
{
    class ServerExtensionsActivityService : IExtensionsActivityService
    {
        public IAutomationActivity[] AutomationActivities { get; }

        public ServerExtensionsActivityService()
        {
            // Shared empty array rather than null, so callers can enumerate without a null check;
            // the service never offers activities.
            AutomationActivities = Array.Empty<IAutomationActivity>();
        }

        public event EventHandler AutomationActivitiesUpdated;
    }
}
