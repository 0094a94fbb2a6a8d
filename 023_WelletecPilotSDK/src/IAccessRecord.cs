/*
 * Access entry for one org unit, with the owner id and the Guid of its inheritance source.
 */
using System;

namespace Welletec.Pilot.SDK
{
    public interface IAccessRecord
    {
        int OrgUnitId { get; }
        IAccess Access { get; }
        int RecordOwner { get; }
        Guid InheritanceSource { get; }
    }
}
