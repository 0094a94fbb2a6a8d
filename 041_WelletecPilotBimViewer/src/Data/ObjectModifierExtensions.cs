using System;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Data
{
    internal static class ObjectModifierExtensions
    {
        /// <summary>
        /// Links two objects both ways: one relation on each object, with the same id, name and
        /// type, each pointing at the other object.
        /// </summary>
        public static void AddTwoWayRelation(this IObjectModifier modifier, Guid sourceId, Guid targetId, ObjectRelationType type, string name)
        {
            var relationId = Guid.NewGuid();
            modifier.CreateLink(new Relation(relationId, targetId, type, name), new Relation(relationId, sourceId, type, name));
        }

        private class Relation : IRelation
        {
            public Relation(Guid id, Guid targetId, ObjectRelationType type, string name)
            {
                Id = id;
                TargetId = targetId;
                Type = type;
                Name = name;
            }

            public Guid Id { get; }
            public Guid TargetId { get; }
            public ObjectRelationType Type { get; }
            public string Name { get; }
            public DateTime VersionId => DateTime.MinValue;
            public Guid SourceRelationId => Guid.Empty;
        }
    }
}
