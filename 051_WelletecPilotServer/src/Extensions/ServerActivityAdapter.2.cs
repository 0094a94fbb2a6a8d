/*
 * Lets the automation pipeline run a server extension's IServerActivity as an IExtensionActivity.
 * RunAsync copies the pipeline's activity settings into a private context. It runs the wrapped
 * activity against an ExtensionModifier that wraps the pipeline's modifier. Once that task
 * completes, it passes the changes the wrapper recorded to a ServerChangesDetector. The detector
 * is built from the backend's object loader, metadata, security and current person. Detection
 * therefore always follows the activity and never runs alongside it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.AutomationScripts.Activities;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ServerExtensions.SDK;
using IModifierBase = Welletec.Pilot.DataModifier.IModifierBase;

namespace Welletec.Pilot.Server.Extensions
{
    internal class ServerActivityAdapter : IExtensionActivity
    {
        /// <summary>
        /// Carries the pipeline's parameters, source types, target, relation settings and error map
        /// to the extension. Service lookups are tied to the changeset being processed.
        /// </summary>
        private class ServerActivityContext : IServerActivityContext
        {
            private readonly IAutomationServiceProvider _automationServiceProvider;
            private readonly Guid _changesetIdentity;

            public ServerActivityContext(Dictionary<string, object> @params, List<string> sourceTypes, TargetType? target,
                RelationType? relationType, RelationFilterByChangeKind? relationFilterByChangeKind,
                Dictionary<string, string> errors, IAutomationServiceProvider automationServiceProvider, Guid changesetIdentity)
            {
                _automationServiceProvider = automationServiceProvider;
                _changesetIdentity = changesetIdentity;
                Params = @params;
                SourceTypes = sourceTypes;
                Target = target;
                RelationType = relationType;
                RelationFilterByChangeKind = relationFilterByChangeKind;
                Errors = errors;
            }

            public Dictionary<string, object> Params { get; }

            public List<string> SourceTypes { get; }

            public TargetType? Target { get; }

            public RelationType? RelationType { get; }

            public RelationFilterByChangeKind? RelationFilterByChangeKind { get; }

            public Dictionary<string, string> Errors { get; }

            public T GetService<T>() where T : class
            {
                // Passing the stored changeset identity means the extension gets the services that
                // belong to the current changeset.
                return _automationServiceProvider.GetService<T>(_changesetIdentity);
            }
        }

        private readonly IServerActivity _activity;

        public ServerActivityAdapter(IServerActivity activity)
        {
            _activity = activity;
        }

        public string Name => _activity.Name;

        public async Task RunAsync(IModifierBase modifier, IModifierBackend backend, IExtensionActivityContext extensionActivityContext,
            IAutomationEventContext automationEventContext, IAutomationServiceProvider automationServiceProvider)
        {
            // The cast requires Params to be an actual Dictionary<string, object>; any other
            // dictionary type throws InvalidCastException here. The Errors map is passed through
            // as is, so errors the activity adds are visible to the caller.
            var context = new ServerActivityContext((Dictionary<string, object>)extensionActivityContext.Params, extensionActivityContext.SourceTypes,
                extensionActivityContext.Target, extensionActivityContext.RelationType,
                extensionActivityContext.RelationFilterByChangeKind, extensionActivityContext.Errors, 
                automationServiceProvider, automationEventContext.ChangesetIdentity);

            // The wrapper records what this activity changes in ChangesByThisModifier, which the
            // detector reads afterwards.
            var extensionModifier = new ExtensionModifier(modifier);
            await _activity.RunAsync(extensionModifier, backend, context, automationEventContext);

            // Objects are loaded lazily through the backend, one id at a time, when the detector
            // asks for them.
            var objectLoader = new ObjectLoader(async id => await backend.GetObjectAsync(id));
            var metadata = backend.GetMetadata();
            var objectSecurity = backend.GetObjectSecurity();
            // Metadata is read once, and the lambda returns that same snapshot on every call.
            var detector = new ServerChangesDetector(objectLoader, () => metadata, objectSecurity);
            var context1 = new ModifierChangesDetectorContext(modifier, objectLoader, metadata, objectSecurity, backend.CurrentPerson());
            // Only changes made through this activity's wrapper are processed, not everything the
            // modifier holds.
            await detector.ProcessChangesAsync(extensionModifier.ChangesByThisModifier, context1);
        }
    }
}
