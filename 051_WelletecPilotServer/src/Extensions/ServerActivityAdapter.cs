/*
 * Wraps a server extension's IServerActivity so the automation engine can run it as an
 * IExtensionActivity. RunAsync copies the engine's activity context into a ServerActivityContext
 * bound to the current changeset. It then runs the activity against an ExtensionModifier wrapped
 * around the engine's modifier. Afterwards it replays the changes that wrapper recorded into the
 * original modifier through ServerChangesDetector, using object loading, metadata, security and
 * the current person taken from the backend.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.AutomationScripts.Activities;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ServerExtensions.SDK;
using TargetType = Welletec.Pilot.DataModifier.TargetType;
using RelationFilterByChangeKind = Welletec.Pilot.DataModifier.RelationFilterByChangeKind;
using IAutomationEventContext = Welletec.Pilot.AutomationScripts.IAutomationEventContext;

namespace Welletec.Pilot.Server.Extensions;

internal class ServerActivityAdapter : IExtensionActivity
{
    /// <summary>
    /// Carries the activity's parameters, source types, target and relation settings together with
    /// the Errors dictionary, and scopes every service lookup to one changeset.
    /// </summary>
    private sealed class ServerActivityContext : IServerActivityContext
    {
        private readonly IAutomationServiceProvider _automationServiceProvider;
        private readonly Guid _changesetIdentity;

        public ServerActivityContext(
            Dictionary<string, object> @params, List<string> sourceTypes,
            TargetType? target, RelationType? relationType, RelationFilterByChangeKind? relationFilterByChangeKind,
            Dictionary<string, string> errors,
            IAutomationServiceProvider automationServiceProvider,
            Guid changesetIdentity)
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
            // Each lookup passes the changeset identity captured at construction, so services the
            // activity resolves are tied to the automation event that built this context.
            return _automationServiceProvider.GetService<T>(_changesetIdentity);
        }
    }

    private readonly IServerActivity _activity;

    public ServerActivityAdapter(IServerActivity activity)
    {
        _activity = activity;
    }

    public string Name => _activity.Name;

    public async Task RunAsync(
        IModifierBase modifier,
        IModifierBackend backend,
        IExtensionActivityContext extensionActivityContext,
        IAutomationEventContext automationEventContext,
        IAutomationServiceProvider automationServiceProvider)
    {
        // Target and RelationFilterByChangeKind are cast to the DataModifier enum types aliased at
        // the top of the file. Params, SourceTypes and Errors are handed through as returned by
        // the engine's context, without copying.
        var context = new ServerActivityContext(
            extensionActivityContext.Params, extensionActivityContext.SourceTypes,
            (TargetType?)extensionActivityContext.Target, extensionActivityContext.RelationType, (RelationFilterByChangeKind?)extensionActivityContext.RelationFilterByChangeKind,
            extensionActivityContext.Errors,
            automationServiceProvider, automationEventContext.ChangesetIdentity);

        var extensionModifier = new ExtensionModifier(modifier);
        await _activity.RunAsync(extensionModifier, backend, context, automationEventContext);

        // Changes can be made outside the modifier session, so we need to detect and apply them to the modifier
        var objectLoader = new ObjectLoader(async id => await backend.GetObjectAsync(id));
        // Metadata and security are read once, after the activity finishes, and the same objects
        // are given to both the detector and its context.
        var metadata = backend.GetMetadata();
        var security = backend.GetObjectSecurity();
        var detector = new ServerChangesDetector(objectLoader, () => metadata, security);
        var detectorContext = new ModifierChangesDetectorContext(
            modifier, objectLoader, metadata, security, backend.CurrentPerson());
        await detector.ProcessChangesAsync(extensionModifier.ChangesByThisModifier, detectorContext);
    }
}
