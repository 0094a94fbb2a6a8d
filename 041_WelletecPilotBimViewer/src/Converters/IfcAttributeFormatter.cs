using System;
using Welletec.Pilot.Bim.ParserIfc.IfcParsingContext;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Properties;

namespace Welletec.Pilot.BimViewer.Converters
{
    /// <summary>
    /// The units the viewer gives its own properties (a model part's placement).
    /// </summary>
    public enum Unit : short
    {
        Meter = BimUnit.Metre,
        Angle = BimUnit.Degree
    }

    /// <summary>
    /// Property unit codes as the IFC parser writes them: the unit kind in the high byte, the SI
    /// prefix as its power of ten in the low byte (BimPropertyUnitsContext.GetUnitByInstance).
    /// </summary>
    public static class IfcAttributeFormatter
    {
        public static short GetUnitShort(Unit unit)
        {
            return GetUnitShort(UnitPrefix.ENUM_NONE, unit);
        }

        public static short GetUnitShort(UnitPrefix prefix, Unit unit)
        {
            return (short)(((short)unit << 8) | (GetPowerOfTen(prefix) & 0xFF));
        }

        /// <summary>
        /// A unit code as text: the prefix's SiUnitPrefix resource and the kind's SiUnit resource
        /// (kilo + metre); no unit (0) gives an empty string.
        /// </summary>
        public static string GetUnitString(short value)
        {
            var unit = (BimUnit)(value >> 8);
            if (unit == BimUnit.None)
                return string.Empty;
            var powerOfTen = (sbyte)(value & 0xFF);
            var prefixString = string.Empty;
            foreach (UnitPrefix prefix in Enum.GetValues(typeof(UnitPrefix)))
            {
                if (prefix == UnitPrefix.ENUM_NONE || GetPowerOfTen(prefix) != powerOfTen)
                    continue;
                var name = prefix.ToString().Substring("ENUM_".Length);
                prefixString = Resources.ResourceManager.GetString("SiUnitPrefix" + name[0] + name.Substring(1).ToLowerInvariant());
            }

            return prefixString + Resources.ResourceManager.GetString("SiUnit" + unit);
        }

        /// <summary>
        /// A property's value followed by its unit, if it has one.
        /// </summary>
        public static string GetFormattedText(ElementProperty property)
        {
            var unit = GetUnitString(property.Unit);
            var text = property.Value?.ToString();
            return string.IsNullOrEmpty(unit) ? text : text + " " + unit;
        }

        /// <summary>
        /// The format string an editor shows a property's value with: the value and its unit.
        /// </summary>
        public static string GetUnitFormatString(ElementProperty property)
        {
            var unit = GetUnitString(property.Unit);
            return string.IsNullOrEmpty(unit) ? "{0}" : "{0} " + unit;
        }

        private static sbyte GetPowerOfTen(UnitPrefix prefix)
        {
            switch (prefix)
            {
                case UnitPrefix.ENUM_NONE: return 0;
                case UnitPrefix.ENUM_EXA: return 18;
                case UnitPrefix.ENUM_PETA: return 15;
                case UnitPrefix.ENUM_TERA: return 12;
                case UnitPrefix.ENUM_GIGA: return 9;
                case UnitPrefix.ENUM_MEGA: return 6;
                case UnitPrefix.ENUM_KILO: return 3;
                case UnitPrefix.ENUM_HECTO: return 2;
                case UnitPrefix.ENUM_DECA: return 1;
                case UnitPrefix.ENUM_DECI: return -1;
                case UnitPrefix.ENUM_CENTI: return -2;
                case UnitPrefix.ENUM_MILLI: return -3;
                case UnitPrefix.ENUM_MICRO: return -6;
                case UnitPrefix.ENUM_NANO: return -9;
                case UnitPrefix.ENUM_PICO: return -12;
                case UnitPrefix.ENUM_FEMTO: return -15;
                case UnitPrefix.ENUM_ATTO: return -18;
                default:
                    throw new ArgumentOutOfRangeException(nameof(prefix), prefix, null);
            }
        }
    }
}
