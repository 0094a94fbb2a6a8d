/*
 * Adapts an IExtensionActivity to IAutomationActivity so an extension can run as an ordinary
 * automation step. The adapter owns the parameter, template and error dictionaries. SourceTypes,
 * Target, RelationType and RelationFilterByChangeKind are derived from Params through extension
 * helpers. On RunAsync it packs those values and the trigger type into a private context object
 * and passes it, with the original event context, to the wrapped activity.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using System.Threading.Tasks;

namespace Welletec.Pilot.AutomationScripts.Activities
{
    internal class ExtensionActivityAdapter : IAutomationActivity
    {
        private readonly IExtensionActivity _activity;

        public ExtensionActivityAdapter(IExtensionActivity activity)
        {
            _activity = activity;
        }

        public string Name => _activity.Name;
        public Dictionary<string, object> Params { get; } = new Dictionary<string, object>();
        public Dictionary<string, ArgumentTemplate> Templates { get; } = new Dictionary<string, ArgumentTemplate>();
        /// <summary>
        /// These expression-bodied properties re-read Params on every access, so entries added to
        /// Params before RunAsync are reflected in the values passed on.
        /// </summary>
        public List<string> SourceTypes => this.GetCollectionOf<string>(AutomationParams.SourceTypes);
        public TargetType? Target => this.GetValue<TargetType?>(AutomationParams.Target);
        public RelationType? RelationType => this.GetValue<RelationType?>(AutomationParams.RelationType);
        public virtual RelationFilterByChangeKind? RelationFilterByChangeKind => this.GetValue<RelationFilterByChangeKind?>(AutomationParams.RelationFilterByChangeKind);
        public Dictionary<string, string> Errors { get; } = new Dictionary<string, string>();

        public Task RunAsync(IModifierBase modifier, IModifierBackend backend, IAutomationEventContext context, IAutomationServiceProvider automationServiceProvider, TriggerType triggerType)
        {
            // Params and Errors are passed as the same dictionary objects, so anything the
            // extension writes to Errors shows up in this adapter's Errors. The nullable and list
            // values are captured as they stand at this call.
            var activityContext = new ExtensionActivityContext(Params, SourceTypes, Target, RelationType, RelationFilterByChangeKind, Errors, triggerType);
            return _activity.RunAsync(modifier, backend, activityContext, context, automationServiceProvider);
        }

        /// <summary>
        /// Read-only holder that exposes the adapter's values to the extension through
        /// IExtensionActivityContext; a new one is built for every run.
        /// </summary>
        private class ExtensionActivityContext : IExtensionActivityContext
        {
            public ExtensionActivityContext(Dictionary<string, object> @params,
                List<string> sourceTypes,
                TargetType? target,
                RelationType? relationType,
                RelationFilterByChangeKind? relationFilterByChangeKind,
                Dictionary<string, string> errors,
                TriggerType triggerType)
            {
                Params = @params;
                SourceTypes = sourceTypes;
                Target = target;
                RelationType = relationType;
                RelationFilterByChangeKind = relationFilterByChangeKind;
                Errors = errors;
                TriggerType = triggerType;
            }

            public Dictionary<string, object> Params { get; }
            public List<string> SourceTypes { get; }
            public TargetType? Target { get; }
            public RelationType? RelationType { get; }
            public RelationFilterByChangeKind? RelationFilterByChangeKind { get; }
            public Dictionary<string, string> Errors { get; }
            public TriggerType TriggerType { get; }
        }
    }
}
