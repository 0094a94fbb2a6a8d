// Stand-in for Xbim.Ifc4.MeasureResource (Xbim.Essentials): more IFC measure value types. Each
// holds its value (Value) and converts to and from it.
namespace Xbim.Ifc4.MeasureResource
{
    public readonly struct IfcLengthMeasure
    {
        private readonly double _value;
        public IfcLengthMeasure(double value) { _value = value; }
        public double Value => _value;
        public static implicit operator IfcLengthMeasure(double value) => new IfcLengthMeasure(value);
        public static implicit operator double(IfcLengthMeasure value) => value._value;
        public override string ToString() => _value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public readonly struct IfcPositiveLengthMeasure
    {
        private readonly double _value;
        public IfcPositiveLengthMeasure(double value) { _value = value; }
        public double Value => _value;
        public static implicit operator IfcPositiveLengthMeasure(double value) => new IfcPositiveLengthMeasure(value);
        public static implicit operator double(IfcPositiveLengthMeasure value) => value._value;
        public override string ToString() => _value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public readonly struct IfcParameterValue : Xbim.Ifc4.Interfaces.IIfcTrimmingSelect
    {
        private readonly double _value;
        public IfcParameterValue(double value) { _value = value; }
        public double Value => _value;
        public static implicit operator IfcParameterValue(double value) => new IfcParameterValue(value);
        public static implicit operator double(IfcParameterValue value) => value._value;
        public override string ToString() => _value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public readonly struct IfcPlaneAngleMeasure
    {
        private readonly double _value;
        public IfcPlaneAngleMeasure(double value) { _value = value; }
        public double Value => _value;
        public static implicit operator IfcPlaneAngleMeasure(double value) => new IfcPlaneAngleMeasure(value);
        public static implicit operator double(IfcPlaneAngleMeasure value) => value._value;
        public override string ToString() => _value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public readonly struct IfcInteger
    {
        private readonly long _value;
        public IfcInteger(long value) { _value = value; }
        public long Value => _value;
        public static implicit operator IfcInteger(long value) => new IfcInteger(value);
        public static implicit operator long(IfcInteger value) => value._value;
        public override string ToString() => _value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public readonly struct IfcPositiveInteger
    {
        private readonly long _value;
        public IfcPositiveInteger(long value) { _value = value; }
        public long Value => _value;
        public static implicit operator IfcPositiveInteger(long value) => new IfcPositiveInteger(value);
        public static implicit operator long(IfcPositiveInteger value) => value._value;
        public override string ToString() => _value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public readonly struct IfcBoolean
    {
        private readonly bool _value;
        public IfcBoolean(bool value) { _value = value; }
        public bool Value => _value;
        public static implicit operator IfcBoolean(bool value) => new IfcBoolean(value);
        public static implicit operator bool(IfcBoolean value) => value._value;
        public override string ToString() => _value ? "true" : "false";
    }

    /// <summary>Stand-in for IfcLogical (TRUE, FALSE or UNKNOWN): converts to bool (true only for TRUE) and to int (1, 0, -1 for UNKNOWN).</summary>
    public readonly struct IfcLogical
    {
        private readonly bool? _value;
        public IfcLogical(bool? value) { _value = value; }
        public static implicit operator IfcLogical(bool? value) => new IfcLogical(value);
        public static implicit operator bool(IfcLogical value) => value._value == true;
        public static explicit operator int(IfcLogical value) => value._value == null ? -1 : value._value.Value ? 1 : 0;
    }
}

namespace Xbim.Ifc4.GeometryResource
{
    using System.Collections.Generic;
    using Xbim.Ifc4.MeasureResource;

    /// <summary>Stand-in for IfcLineIndex: the one-based point indices of an indexed poly curve's line segment.</summary>
    public readonly struct IfcLineIndex : Xbim.Ifc4.Interfaces.IIfcSegmentIndexSelect
    {
        private readonly List<IfcPositiveInteger> _value;
        public IfcLineIndex(List<IfcPositiveInteger> value) { _value = value; }
        public object Value => _value;
    }

    /// <summary>Stand-in for IfcArcIndex: the three one-based point indices of an arc segment.</summary>
    public readonly struct IfcArcIndex : Xbim.Ifc4.Interfaces.IIfcSegmentIndexSelect
    {
        private readonly List<IfcPositiveInteger> _value;
        public IfcArcIndex(List<IfcPositiveInteger> value) { _value = value; }
        public object Value => _value;
    }
}

namespace Xbim.Ifc4.MeasureResource
{
    public readonly struct IfcNonNegativeLengthMeasure
    {
        private readonly double _value;
        public IfcNonNegativeLengthMeasure(double value) { _value = value; }
        public double Value => _value;
        public static implicit operator IfcNonNegativeLengthMeasure(double value) => new IfcNonNegativeLengthMeasure(value);
        public static implicit operator double(IfcNonNegativeLengthMeasure value) => value._value;
        public override string ToString() => _value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
