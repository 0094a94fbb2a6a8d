/*
 * Passed to the RunAsync method of IServerActivity and IWebServerActivity, it carries named
 * parameters, source type names, an optional target, an optional relation type and change-kind
 * filter, an error dictionary, and a class-constrained service lookup.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using TargetType = Welletec.Pilot.DataModifier.TargetType;
using RelationFilterByChangeKind = Welletec.Pilot.DataModifier.RelationFilterByChangeKind;

namespace Welletec.Pilot.ServerExtensions.SDK
{
    public interface IServerActivityContext
    {
        Dictionary<string, object> Params { get; }

        List<string> SourceTypes { get; }

        TargetType? Target { get; }

        RelationType? RelationType { get; }

        RelationFilterByChangeKind? RelationFilterByChangeKind { get; }

        Dictionary<string, string> Errors { get; }

        T GetService<T>() where T : class;
    }
}
