/*
 * Holds one named property with its unit text and an untyped value, which may be null.
 */
using Welletec.Pilot.Bim.SDK;

namespace Welletec.Pilot.Bim.DataProvider.Data
{
    public class Property : IProperty
    {
        public Property(string name, string unit, object value)
        {
            Name = name;
            Unit = unit;
            Value = value;
        }

        public string Name { get; }

        public string Unit { get; }

        public object Value { get; }
    }
}
