/*
 * Copies one access record: the org unit, owner and inheritance source are copied as values, and
 * the nested access entry is rebuilt as a PlgAccess.
 */
using System;

namespace Welletec.Pilot.SDK.DataObjectWrappers
{
    [Serializable]
    public class PlgAccessRecord : IAccessRecord
    {
        public PlgAccessRecord(IAccessRecord accessRecord)
        {
            if (accessRecord == null)
                return;

            OrgUnitId = accessRecord.OrgUnitId;
            // A null source access still yields a non-null PlgAccess that holds default values.
            Access = new PlgAccess(accessRecord.Access);
            RecordOwner = accessRecord.RecordOwner;
            InheritanceSource = accessRecord.InheritanceSource;
        }

        public int OrgUnitId { get; }
        public IAccess Access { get; }
        public int RecordOwner { get; }
        public Guid InheritanceSource { get; }
    }
}
