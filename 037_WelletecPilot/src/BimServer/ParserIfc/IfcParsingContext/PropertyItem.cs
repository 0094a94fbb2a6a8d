/*
 * Holds one parsed IFC property and compares items by value rather than by reference. Two items
 * are equal when their name, property-set name, unit and the string form of their value match; the
 * IFC type is ignored. The hash code combines the same four parts, so it stays consistent with
 * equality. The With* methods set a property and return the same instance for chaining.
 */
using System;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.ParserIfc.IfcParsingContext
{
    class PropertyItem
    {
        public string Name { get; set; } = String.Empty;
        public DValue Value { get; set; }
        public short Unit { get; set; }
        public string PropertySetName { get; set; } = String.Empty;
        public IfcType Type { get; set; } = IfcType.IFCTEXT;

        /// <summary>
        /// A null Value becomes an empty string, so a null value equals a value whose ToString is
        /// empty.
        /// </summary>
        private string StrValue => Value?.ToString() ?? string.Empty;

        /// <summary>
        /// Strings are compared ordinally; Type is deliberately outside the comparison.
        /// </summary>
        public bool Equals(PropertyItem other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Compare all fields in a single condition
            return Name.Equals(other.Name) &&
                  StrValue.Equals(other.StrValue) &&
                  PropertySetName.Equals(other.PropertySetName) &&
                  Unit == other.Unit;
        }

        public override bool Equals(Object obj)
        {
            if (ReferenceEquals(obj, null))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requiring the exact runtime type keeps a subclass instance from equalling a base
            // instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((PropertyItem)obj);
        }

        public override int GetHashCode()
        {
            // Type is left out here to match Equals.
            return ((Name.GetHashCode() * 397 ^ StrValue.GetHashCode()) * 397 ^ PropertySetName.GetHashCode()) * 397 ^ Unit.GetHashCode();
        }

        public static bool operator ==(PropertyItem left, PropertyItem right)
        {
            // This resolves to the static object.Equals, which handles null operands before
            // calling the override.
            return Equals(left, right);
        }

        public static bool operator !=(PropertyItem left, PropertyItem right)
        {
            return !Equals(left, right);
        }

        public PropertyItem WithName(string name)
        {
            // Each With* call changes this object itself rather than a copy.
            Name = name;
            return this;
        }

        public PropertyItem WithValue(DValue value)
        {
            Value = value;
            return this;
        }

        public PropertyItem WithPropertyGroupName(string groupName)
        {
            PropertySetName = groupName;
            return this;
        }

        public PropertyItem WithIfcType(IfcType type)
        {
            Type = type;
            return this;
        }

        public PropertyItem WithUnit(short unit)
        {
            Unit = unit;
            return this;
        }
    }
}
