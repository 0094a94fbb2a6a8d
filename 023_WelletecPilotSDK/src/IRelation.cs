/*
 * Describes a link to the object with TargetId. VersionId is a DateTime, and SourceRelationId
 * refers to another relation by Guid.
 */
using System;

namespace Welletec.Pilot.SDK
{
    public interface IRelation
    {
        Guid Id { get; }
        Guid TargetId { get; }
        ObjectRelationType Type { get; }
        string Name { get; }
        DateTime VersionId { get; }
        Guid SourceRelationId { get; }
    }
}
