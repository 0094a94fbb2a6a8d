/*
 * Describes a relation to a target object: its id, relation type and name, a DateTime version id
 * and a source relation id, passed by reference.
 */
using System;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects.CrossDomainObjects
{
    public class PluginRelation : MarshalByRefObject, IRelation
    {
        public Guid Id
        {
            get;
            set;
        }

        public Guid TargetId
        {
            get;
            set;
        }

        public ObjectRelationType Type
        {
            get;
            set;
        }
        public string Name { get; set; }
        public DateTime VersionId { get; set; }
        public Guid SourceRelationId { get; set; }
    }
}
