/*
 * Lookup of types by int id and user states by guid, plus a per-type check whether an attribute
 * name is ignored.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.DataClasses
{
    public interface ITypesCache
    {
        IReadOnlyDictionary<int, INType> Types { get; }

        IReadOnlyDictionary<Guid, INUserState> UserStates { get; }

        bool ShouldIgnoreAttribute(int typeId, string attributeName);
    }
}
