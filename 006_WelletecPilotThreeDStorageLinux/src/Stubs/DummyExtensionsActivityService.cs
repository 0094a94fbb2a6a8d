using System;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.AutomationScripts.Activities;

namespace Welletec.Pilot.ThreeDStorageLinux.Stubs
{
    /// <summary>
    /// The Linux client loads no extensions, so it offers no extension activities to the
    /// automation scripts and never updates them.
    /// </summary>
    internal class DummyExtensionsActivityService : IExtensionsActivityService
    {
        public IExtensionActivity[] AutomationActivities => Array.Empty<IExtensionActivity>();

        public event EventHandler AutomationActivitiesUpdated { add { } remove { } }
    }
}
