/*
 * Records, for each property group and property name, the set of runtime types seen for that
 * property, and answers which types were recorded. AddPropertyType builds the nested maps when
 * needed, and the sets ignore repeated types. It uses plain dictionaries with no locking.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimUtils.Tools
{
    public class IfcPropertiesTypesCache : IIfcPropertiesTypesCache
    {
        private readonly Dictionary<string, Dictionary<string, HashSet<Type>>> _propertiesTypes = new Dictionary<string, Dictionary<string, HashSet<Type>>>();

        public IReadOnlyCollection<Type> GetTypes(string groupName, string propertyName)
        {
            if (_propertiesTypes.TryGetValue(groupName, out var properties) && properties.TryGetValue(propertyName, out var types))
            {
                // The live set is returned, so later additions also appear to callers holding it,
                // and an unknown group or name gives null instead of an empty collection.
                return types;
            }

            return null;
        }

        public void AddPropertyType(string groupName, string propertyName, Type type)
        {
            if (_propertiesTypes.TryGetValue(groupName, out var properties))
            {
                if (properties.TryGetValue(propertyName, out var types))
                {
                    types.Add(type);
                }
                else
                {
                    properties[propertyName] = new HashSet<Type> { type };
                }
            }
            else
            {
                _propertiesTypes[groupName] = new Dictionary<string, HashSet<Type>> { { propertyName, new HashSet<Type> { type } } };
            }
        }
    }
}
