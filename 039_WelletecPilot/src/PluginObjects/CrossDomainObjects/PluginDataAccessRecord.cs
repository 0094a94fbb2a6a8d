/*
 * Holds one access record: the org unit, its access, the record owner and an inheritance source
 * id.
 */
using System;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects.CrossDomainObjects
{
    public class PluginDataAccessRecord : MarshalByRefObject, IAccessRecord
    {
        public int OrgUnitId { get; set; }
        public IAccess Access { get; set; }
        public int RecordOwner { get; set; }
        public Guid InheritanceSource { get; set; }
    }
}
