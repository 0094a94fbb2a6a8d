/*
 * Org unit change context: the unit id and a read-only list of attribute changes.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ServerExtensions.SDK
{
    public interface IOrgUnitChangedContext : IBaseEventContext
    {
        int OrgUnitId { get; }

        IReadOnlyList<AttributeChangeData> OrgUnitChangeData { get; }
    }
}
