/*
 * Holds the automation activities supplied by extensions and runs them through the client's
 * automation interfaces. The service rebuilds its list whenever the extensions service reports a
 * change, then raises AutomationActivitiesUpdated. Each adapter converts the client's context,
 * modifier, backend, parameters, trigger type and cancellation into SDK types for one call.
 */
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.AutomationScripts.Activities;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using HostClientLib = Welletec.Pilot.PluginLoader.ClientHost;
using PilotSdk = Welletec.Pilot.SDK;
using PilotAutomation = Welletec.Pilot.SDK.Automation;
using IAutomationEventContext = Welletec.Pilot.AutomationScripts.IAutomationEventContext;

namespace Welletec.Pilot.Client.Automation
{
    internal class ExtensionsActivityService : IExtensionsActivityService
    {
        private readonly IExtensionsService _extensionsService;
        private readonly Func<IFileStorage> _getFileStorageFunc;

        public ExtensionsActivityService(IExtensionsService extensionsService, Func<IFileStorage> getFileStorageFunc)
        {
            _extensionsService = extensionsService;
            _getFileStorageFunc = getFileStorageFunc;
            // This subscription is the only way the list gets filled, so it stays empty until the
            // first change.
            extensionsService.Changed += ExtensionsServiceOnChanged;

            AutomationActivities = Array.Empty<IExtensionActivity>();
        }

        public IExtensionActivity[] AutomationActivities { get; private set; }

        public event EventHandler AutomationActivitiesUpdated;

        private void ExtensionsServiceOnChanged(object sender, EventArgs e)
        {
            var activities = _extensionsService.GetService<PilotAutomation.IAutomationActivity>();
            AddActivities(activities);
        }

        private void AddActivities(IEnumerable<PilotAutomation.IAutomationActivity> activities)
        {
            var activitiesArr = activities.ToArray();

            // An empty result keeps the previous list and raises no event, so the list never drops
            // back to zero once activities have loaded.
            if (!activitiesArr.Any())
                return;

            // Each adapter gets its own file storage, because the factory function is called once
            // per activity on every rebuild.
            AutomationActivities = activitiesArr
                .Select(x => (IExtensionActivity)new AutomationActivityAdapter(x, _getFileStorageFunc.Invoke()))
                .ToArray();

            AutomationActivitiesUpdated?.Invoke(this, EventArgs.Empty);
        }
    }

    public class AutomationActivityAdapter : IExtensionActivity
    {
        private readonly PilotAutomation.IAutomationActivity _activity;
        private readonly IFileStorage _fileStorage;

        public AutomationActivityAdapter(PilotAutomation.IAutomationActivity activity, IFileStorage fileStorage)
        {
            _activity = activity;
            _fileStorage = fileStorage;
        }

        public string Name => _activity.Name;

        public async Task RunAsync(IModifierBase modifier, IModifierBackend backend, IExtensionActivityContext extensionActivityContext, IAutomationEventContext automationEventContext, IAutomationServiceProvider automationServiceProvider)
        {
            // The SDK-side context is built from the event's source, changes, initiating person,
            // date and changeset identity.
            var eventContext = new AutomationEventContext(
                automationEventContext.Source,
                automationEventContext.Changes,
                automationEventContext.InitiatingPerson,
                automationEventContext.EventDate,
                automationEventContext.ChangesetIdentity);

            PilotSdk.IObjectModifier pluginModifier = new HostClientLib.PluginObjectModifierBase(modifier,
                _fileStorage, backend);
            var triggerType = extensionActivityContext.TriggerType;
            
            PilotAutomation.IAutomationBackend pluginBackend = new HostClientLib.PluginAutomationBackend(backend);
            var eventCtx = DataObjects.Create(eventContext, backend);

            // Each adapter reuses one activity object, so clearing first stops parameters from an
            // earlier run from carrying over into this one.
            _activity.Params.Clear();
            foreach (var activityParam in extensionActivityContext.Params)
                _activity.Params.Add(activityParam.Key, activityParam.Value);

            try
            {
                // The trigger type is converted between the two enums by numeric value, so their
                // values must match.
                await _activity.RunAsync(pluginModifier, pluginBackend, eventCtx, (PilotAutomation.TriggerType)triggerType);
            }
            catch (PilotAutomation.AutomationCanceledException)
            {
                // SDK cancellation is rethrown as the client's own cancellation exception. Other
                // exceptions propagate unchanged.
                throw new AutomationCanceledException();
            }
        }
    }
}
