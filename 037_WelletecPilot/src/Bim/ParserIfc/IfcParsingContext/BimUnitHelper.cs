using System;
using Xbim.Ifc4.Interfaces;

namespace Welletec.Pilot.Bim.ParserIfc.IfcParsingContext
{
    /// <summary>
    /// The unit kinds a property's unit code carries in its high byte (the BIM viewer names each one
    /// by its SiUnit text). None (0) is a unit that could not be encoded.
    /// </summary>
    public enum BimUnit : short
    {
        None = 0,
        UserDefined = 1,
        Acceleration = 2,
        Acre = 3,
        Ampere = 4,
        AngularVelocity = 5,
        AreaDensity = 6,
        Becquerel = 7,
        Btu = 8,
        Candela = 9,
        CompoundPlaneAngle = 10,
        Coulomb = 11,
        CubicCentimeter = 12,
        CubicFoot = 13,
        CubicInch = 14,
        CubicKilometer = 15,
        CubicMetre = 16,
        CubicMile = 17,
        CubicMillimeter = 18,
        CubicYard = 19,
        Curvature = 20,
        Day = 21,
        Degree = 22,
        DegreeCelsius = 23,
        DynamicViscosity = 24,
        Farad = 25,
        FluidOunceUk = 26,
        FluidOunceUs = 27,
        Foot = 28,
        GallonUk = 29,
        GallonUs = 30,
        Gram = 31,
        Gray = 32,
        HeatFluxdensity = 33,
        HeatingValue = 34,
        Henry = 35,
        Hertz = 36,
        Hour = 37,
        Inch = 38,
        IntegerCountrate = 39,
        IonConcentration = 40,
        IsothermalMoistureCapacity = 41,
        Joule = 42,
        Kelvin = 43,
        Kilometer = 44,
        KinematicViscosity = 45,
        Kip = 46,
        Ksi = 47,
        Lbf = 48,
        LinearForce = 49,
        LinearMoment = 50,
        LinearStiffness = 51,
        LinearVelocity = 52,
        Litre = 53,
        Lumen = 54,
        LuminousIntensityDistribution = 55,
        Lux = 56,
        MassDensity = 57,
        MassFlowrate = 58,
        MassperLength = 59,
        Metre = 60,
        Mile = 61,
        Minute = 62,
        ModulusOfElasticity = 63,
        ModulusOfLinearSubgradeReaction = 64,
        ModulusOfRotationalSubgradeReaction = 65,
        ModulusOfSubgradereaction = 66,
        MoisturedIffusivity = 67,
        Mole = 68,
        MolecularWeight = 69,
        MomentOfInertia = 70,
        Newton = 71,
        Ohm = 72,
        Ounce = 73,
        Pascal = 74,
        Ph = 75,
        PintUk = 76,
        PintUs = 77,
        PlanarForce = 78,
        Pound = 79,
        Psi = 80,
        Radian = 81,
        RotationalFrequency = 82,
        RotationalMass = 83,
        RotationalStiffness = 84,
        Second = 85,
        SectionAreaIntegral = 86,
        SectionModulus = 87,
        ShearModulus = 88,
        Siemens = 89,
        Sievert = 90,
        SoundPower = 91,
        SoundPowerLevel = 92,
        SoundPressure = 93,
        SoundPressureLevel = 94,
        SpecificHeatCapacity = 95,
        SquareFoot = 96,
        SquareInch = 97,
        SquareMetre = 98,
        SquareMile = 99,
        SquareYard = 100,
        Steradian = 101,
        TemperatureGradient = 102,
        TemperatureRateOfChange = 103,
        Tesla = 104,
        ThermalAdmittance = 105,
        ThermalConductance = 106,
        ThermalExpansionCoefficient = 107,
        ThermalResistance = 108,
        ThermalTransmittance = 109,
        TonUk = 110,
        TonUs = 111,
        Torque = 112,
        VaporPermeability = 113,
        Volt = 114,
        VolumetricFlowRate = 115,
        WarpingConstant = 116,
        WarpingMoment = 117,
        Watt = 118,
        Weber = 119,
        Yard = 120
    }

    /// <summary>
    /// Turns IFC units into the kinds and SI prefixes of the property unit codes: an SI unit name, a
    /// conversion-based unit's name text ("foot", "square inch", "fluid ounce UK") and a derived
    /// unit type each give their kind; a prefix gives its power of ten (MILLI = -3).
    /// </summary>
    public static class BimUnitHelper
    {
        public static BimUnit getUnit(IfcSIUnitName name) => ByName(name.ToString());

        /// <summary>A conversion-based unit by its name; a name that is no known unit gives None.</summary>
        public static BimUnit getUnit(string name) => string.IsNullOrWhiteSpace(name) ? BimUnit.None : ByName(name);

        public static BimUnit getUnit(IfcDerivedUnitEnum unitType)
        {
            if (unitType == IfcDerivedUnitEnum.USERDEFINED)
                return BimUnit.UserDefined;
            var name = unitType.ToString();
            return ByName(name.EndsWith("UNIT", StringComparison.Ordinal) ? name.Substring(0, name.Length - 4) : name);
        }

        public static sbyte getPrefix(IfcSIPrefix prefix)
        {
            switch (prefix)
            {
                case IfcSIPrefix.EXA: return 18;
                case IfcSIPrefix.PETA: return 15;
                case IfcSIPrefix.TERA: return 12;
                case IfcSIPrefix.GIGA: return 9;
                case IfcSIPrefix.MEGA: return 6;
                case IfcSIPrefix.KILO: return 3;
                case IfcSIPrefix.HECTO: return 2;
                case IfcSIPrefix.DECA: return 1;
                case IfcSIPrefix.DECI: return -1;
                case IfcSIPrefix.CENTI: return -2;
                case IfcSIPrefix.MILLI: return -3;
                case IfcSIPrefix.MICRO: return -6;
                case IfcSIPrefix.NANO: return -9;
                case IfcSIPrefix.PICO: return -12;
                case IfcSIPrefix.FEMTO: return -15;
                case IfcSIPrefix.ATTO: return -18;
                default: return 0;
            }
        }

        // Names are compared without case, spaces and underscores: CUBIC_METRE, "cubic metre" and
        // CubicMetre are one kind.
        private static BimUnit ByName(string name)
        {
            var key = name.Replace(" ", string.Empty).Replace("_", string.Empty);
            return key.Length > 0 && char.IsLetter(key[0]) && Enum.TryParse<BimUnit>(key, true, out var unit) ? unit : BimUnit.None;
        }
    }
}
