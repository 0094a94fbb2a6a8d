/*
 * Returns a read-only collection of Types for a group name and a property name.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimUtils.Tools
{
    public interface IIfcPropertiesTypesCache
    {
        IReadOnlyCollection<Type> GetTypes(string groupName, string propertyName);
    }
}
