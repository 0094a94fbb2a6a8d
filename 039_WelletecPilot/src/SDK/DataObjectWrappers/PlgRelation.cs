/*
 * Copies one relation between objects: its id, target, relation type, name, version timestamp and
 * source relation id. All of these are value types or strings, so the copy shares no mutable state
 * with the source.
 */
using System;

namespace Welletec.Pilot.SDK.DataObjectWrappers
{
    [Serializable]
    public class PlgRelation : IRelation
    {
        public PlgRelation(IRelation relation)
        {
            if (relation == null)
                return;

            Id = relation.Id;
            TargetId = relation.TargetId;
            Type = relation.Type;
            Name = relation.Name;
            VersionId = relation.VersionId;
            SourceRelationId = relation.SourceRelationId;
        }

        public Guid Id { get; }
        public Guid TargetId { get; }
        public ObjectRelationType Type { get; }
        public string Name { get; }
        public DateTime VersionId { get; }
        public Guid SourceRelationId { get; }
    }
}
