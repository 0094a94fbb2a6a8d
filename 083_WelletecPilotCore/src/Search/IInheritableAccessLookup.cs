/*
 * Try-get contract returning an object's inheritable access records through an out parameter.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Search
{
    public interface IInheritableAccessLookup
    {
        bool TryGetInheritableAccess(Guid objectId, out IReadOnlyList<AccessRecord> records);
    }
}
