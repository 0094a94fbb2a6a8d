/*
 * Holds the settings an extension activity runs with: named parameters, source type names, an
 * optional target, relation type and change filter, a string-keyed error map and the trigger type.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.AutomationScripts.Activities
{
    public interface IExtensionActivityContext
    {
        Dictionary<string, object> Params { get; }

        List<string> SourceTypes { get; }

        TargetType? Target { get; }

        RelationType? RelationType { get; }

        RelationFilterByChangeKind? RelationFilterByChangeKind { get; }

        Dictionary<string, string> Errors { get; }

        TriggerType TriggerType { get; }
    }
}
