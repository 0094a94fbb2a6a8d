/*
 * Groups properties under a set name and type text. The given sequence is stored by reference, not
 * copied, and readers enumerate it later.
 */
using System.Collections.Generic;
using Welletec.Pilot.Bim.SDK;

namespace Welletec.Pilot.Bim.DataProvider.Data
{
    public class PropertySet : IPropertySet
    {
        public PropertySet(string name, IEnumerable<IProperty> properties, string type)
        {
            Name = name;
            Properties = properties;
            Type = type;
        }

        public string Name { get; }

        public IEnumerable<IProperty> Properties { get; }
        public string Type { get; }
    }
}
