/*
 * Publishes the server extensions' activities, wrapped as ServerActivityAdapter instances, as the
 * array AutomationActivities. The array is built in the constructor and rebuilt whenever metadata
 * changes. Each rebuild swaps in a fresh array and raises AutomationActivitiesUpdated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.AutomationScripts.Activities;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ServerExtensions.SDK;

namespace Welletec.Pilot.Server.Extensions
{
    public class ServerExtensionActivityService : IExtensionsActivityService, IMetadataChangedListener
    {
        private readonly IServerExtensionManager _serverExtensionManager;
        /// <summary>
        /// Volatile, so readers of AutomationActivities without the lock still see the latest array
        /// reference.
        /// </summary>
        private volatile IExtensionActivity[] _automationActivities;

        public ServerExtensionActivityService(IServerExtensionManager serverExtensionManager)
        {
            _serverExtensionManager = serverExtensionManager;
            UpdateAutomationActivitiesCore();
        }

        public IExtensionActivity[] AutomationActivities => _automationActivities;

        private readonly object _lock = new object();

        public event EventHandler AutomationActivitiesUpdated;

        private void UpdateAutomationActivitiesCore()
        {
            // Resolving extensions happens outside the lock; only the reference swap is guarded.
            var activityArray = GetActivityArray();
            lock (_lock)
            {
                _automationActivities = activityArray;
            }
        }

        private IExtensionActivity[] GetActivityArray()
        {
            var activities = _serverExtensionManager
                .Resolve<IServerActivity>();

            var commitActivities = _serverExtensionManager.Resolve<IServerCommitActivity>();
            // Plain activities come first, then commit activities, in the order the extension
            // manager returns them.
            var everyActivities = new List<IServerActivity>(activities);
            everyActivities.AddRange(commitActivities);

            return everyActivities.Select(x => (IExtensionActivity)new ServerActivityAdapter(x))
                .ToArray();
        }

        public void OnMetadataChanged(INMetadata metadata)
        {
            var activityArray = GetActivityArray();
            EventHandler handler;
            
            lock (_lock)
            {
                _automationActivities = activityArray;
                // The handler is read under the same lock as the swap and invoked after it is
                // released. Subscribers then run without the lock held, and they always see the
                // array that was just stored.
                handler = AutomationActivitiesUpdated;
            }

            handler?.Invoke(this, EventArgs.Empty);
        }
    }
}
