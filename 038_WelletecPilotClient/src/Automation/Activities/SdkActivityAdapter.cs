/*
 * Exposes an SDK automation activity through the client's own activity interface. Descriptive
 * properties read straight through to the wrapped activity, and nullable enums are converted by
 * cast, so a missing value stays null. RunAsync wraps the client modifier, backend and event
 * context in plugin-facing objects and casts the trigger type. It then awaits the SDK activity's
 * own run, turning its cancellation exception into the client one.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.PluginLoader.ClientHost;
using SdkAutomationActivity = Welletec.Pilot.SDK.Automation.IAutomationActivity;
using SdkAutomationCanceledException = Welletec.Pilot.SDK.Automation.AutomationCanceledException;
using SdkAutomationEventContext = Welletec.Pilot.SDK.Automation.IAutomationEventContext;
using SdkTriggerType = Welletec.Pilot.SDK.Automation.TriggerType;
using CrossDomainDataObjects = Welletec.Pilot.PluginLoader.CrossDomainObjects.DataObjects;

namespace Welletec.Pilot.Client.Automation.Activities
{
    internal class SdkActivityAdapter : IAutomationActivity
    {
        /// <summary>
        /// The wrapped activity; every member of this adapter reads from it or calls into it.
        /// </summary>
        private readonly SdkAutomationActivity _sdkAutomationActivity;
        /// <summary>
        /// Used only when building the plugin modifier in RunAsync.
        /// </summary>
        private readonly IFileStorage _fileStorage;

        public SdkActivityAdapter(SdkAutomationActivity sdkAutomationActivity, IFileStorage fileStorage)
        {
            _sdkAutomationActivity = sdkAutomationActivity;
            _fileStorage = fileStorage;
        }

        public string Name => _sdkAutomationActivity.Name;

        public Dictionary<string, object> Params => _sdkAutomationActivity.Params;

        public List<string> SourceTypes => _sdkAutomationActivity.SourceTypes;

        /// <summary>
        /// Enum casts map by underlying numeric value, not by member name, so both enums must keep
        /// matching values; an SDK value of null yields null.
        /// </summary>
        public TargetType? Target => _sdkAutomationActivity.Target.HasValue
            ? (TargetType)_sdkAutomationActivity.Target.Value
            : (TargetType?)null;

        public RelationType? RelationType => _sdkAutomationActivity.RelationType.HasValue
            ? (Welletec.Pilot.DataClasses.RelationType)_sdkAutomationActivity.RelationType.Value
            : (Welletec.Pilot.DataClasses.RelationType?)null;

        public RelationFilterByChangeKind? RelationFilterByChangeKind => _sdkAutomationActivity.RelationFilterByChangeKind.HasValue
            ? (Welletec.Pilot.AutomationScripts.RelationFilterByChangeKind)_sdkAutomationActivity.RelationFilterByChangeKind.Value
            : (Welletec.Pilot.AutomationScripts.RelationFilterByChangeKind?)null;

        public Dictionary<string, string> Errors => _sdkAutomationActivity.Errors;

        public async Task RunAsync(IModifierBase modifier, IModifierBackend backend, IAutomationEventContext context,
            IAutomationServiceProvider automationServiceProvider, TriggerType triggerType)
        {
            // Each run gets fresh wrappers; nothing created here is kept between runs.
            var sdkModifier = new PluginObjectModifierBase(modifier, _fileStorage, backend);

            var sdkTriggerType = (SdkTriggerType)triggerType;

            var sdkBackend = new PluginAutomationBackend(backend);

            SdkAutomationEventContext sdkContext = CrossDomainDataObjects.Create(context, backend);

            try
            {
                await _sdkAutomationActivity.RunAsync(sdkModifier, sdkBackend, sdkContext, sdkTriggerType);
            }
            catch (SdkAutomationCanceledException)
            {
                // Only SDK cancellation is translated, so client callers can catch a single
                // cancellation type; any other exception from the activity propagates unchanged.
                throw new AutomationCanceledException();
            }
        }
    }
}
