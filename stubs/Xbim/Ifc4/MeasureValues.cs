// Stand-in for Xbim.Ifc4.MeasureResource (Xbim.Essentials): the IFC value types the project reads
// (labels, texts, measures, counts, booleans). Each holds its value (Value), converts to and from it,
// compares by it, and is an IfcValue of the schema (the select a property value holds).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Xbim.Common;
using Xbim.Ifc4.Interfaces;

namespace Xbim.Ifc4.MeasureResource
{
    public readonly struct IfcLabel : IExpressValueType, IExpressStringType, IIfcValue, IEquatable<IfcLabel>
    {
        private readonly string _value;
        public IfcLabel(string value) { _value = value; }
        public string Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(string);
        public static implicit operator IfcLabel(string value) => new IfcLabel(value);
        public static implicit operator string(IfcLabel value) => value._value;
        public bool Equals(IfcLabel other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcLabel other && Equals(other);
        public override int GetHashCode() => _value?.GetHashCode() ?? 0;
        public static bool operator ==(IfcLabel a, IfcLabel b) => a.Equals(b);
        public static bool operator !=(IfcLabel a, IfcLabel b) => !a.Equals(b);
        public override string ToString() => _value ?? string.Empty;
    }

    public readonly struct IfcText : IExpressValueType, IExpressStringType, IIfcValue, IEquatable<IfcText>
    {
        private readonly string _value;
        public IfcText(string value) { _value = value; }
        public string Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(string);
        public static implicit operator IfcText(string value) => new IfcText(value);
        public static implicit operator string(IfcText value) => value._value;
        public bool Equals(IfcText other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcText other && Equals(other);
        public override int GetHashCode() => _value?.GetHashCode() ?? 0;
        public static bool operator ==(IfcText a, IfcText b) => a.Equals(b);
        public static bool operator !=(IfcText a, IfcText b) => !a.Equals(b);
        public override string ToString() => _value ?? string.Empty;
    }

    public readonly struct IfcIdentifier : IExpressValueType, IExpressStringType, IIfcValue, IEquatable<IfcIdentifier>
    {
        private readonly string _value;
        public IfcIdentifier(string value) { _value = value; }
        public string Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(string);
        public static implicit operator IfcIdentifier(string value) => new IfcIdentifier(value);
        public static implicit operator string(IfcIdentifier value) => value._value;
        public bool Equals(IfcIdentifier other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcIdentifier other && Equals(other);
        public override int GetHashCode() => _value?.GetHashCode() ?? 0;
        public static bool operator ==(IfcIdentifier a, IfcIdentifier b) => a.Equals(b);
        public static bool operator !=(IfcIdentifier a, IfcIdentifier b) => !a.Equals(b);
        public override string ToString() => _value ?? string.Empty;
    }

    public readonly struct IfcDateTime : IExpressValueType, IExpressStringType, IIfcValue, IEquatable<IfcDateTime>
    {
        private readonly string _value;
        public IfcDateTime(string value) { _value = value; }
        public string Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(string);
        public static implicit operator IfcDateTime(string value) => new IfcDateTime(value);
        public static implicit operator string(IfcDateTime value) => value._value;
        public bool Equals(IfcDateTime other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcDateTime other && Equals(other);
        public override int GetHashCode() => _value?.GetHashCode() ?? 0;
        public static bool operator ==(IfcDateTime a, IfcDateTime b) => a.Equals(b);
        public static bool operator !=(IfcDateTime a, IfcDateTime b) => !a.Equals(b);
        public override string ToString() => _value ?? string.Empty;
    }

    public readonly struct IfcDate : IExpressValueType, IExpressStringType, IIfcValue, IEquatable<IfcDate>
    {
        private readonly string _value;
        public IfcDate(string value) { _value = value; }
        public string Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(string);
        public static implicit operator IfcDate(string value) => new IfcDate(value);
        public static implicit operator string(IfcDate value) => value._value;
        public bool Equals(IfcDate other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcDate other && Equals(other);
        public override int GetHashCode() => _value?.GetHashCode() ?? 0;
        public static bool operator ==(IfcDate a, IfcDate b) => a.Equals(b);
        public static bool operator !=(IfcDate a, IfcDate b) => !a.Equals(b);
        public override string ToString() => _value ?? string.Empty;
    }

    public readonly struct IfcTime : IExpressValueType, IExpressStringType, IIfcValue, IEquatable<IfcTime>
    {
        private readonly string _value;
        public IfcTime(string value) { _value = value; }
        public string Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(string);
        public static implicit operator IfcTime(string value) => new IfcTime(value);
        public static implicit operator string(IfcTime value) => value._value;
        public bool Equals(IfcTime other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcTime other && Equals(other);
        public override int GetHashCode() => _value?.GetHashCode() ?? 0;
        public static bool operator ==(IfcTime a, IfcTime b) => a.Equals(b);
        public static bool operator !=(IfcTime a, IfcTime b) => !a.Equals(b);
        public override string ToString() => _value ?? string.Empty;
    }

    public readonly struct IfcDuration : IExpressValueType, IExpressStringType, IIfcValue, IEquatable<IfcDuration>
    {
        private readonly string _value;
        public IfcDuration(string value) { _value = value; }
        public string Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(string);
        public static implicit operator IfcDuration(string value) => new IfcDuration(value);
        public static implicit operator string(IfcDuration value) => value._value;
        public bool Equals(IfcDuration other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcDuration other && Equals(other);
        public override int GetHashCode() => _value?.GetHashCode() ?? 0;
        public static bool operator ==(IfcDuration a, IfcDuration b) => a.Equals(b);
        public static bool operator !=(IfcDuration a, IfcDuration b) => !a.Equals(b);
        public override string ToString() => _value ?? string.Empty;
    }

    public readonly struct IfcURIReference : IExpressValueType, IExpressStringType, IIfcValue, IEquatable<IfcURIReference>
    {
        private readonly string _value;
        public IfcURIReference(string value) { _value = value; }
        public string Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(string);
        public static implicit operator IfcURIReference(string value) => new IfcURIReference(value);
        public static implicit operator string(IfcURIReference value) => value._value;
        public bool Equals(IfcURIReference other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcURIReference other && Equals(other);
        public override int GetHashCode() => _value?.GetHashCode() ?? 0;
        public static bool operator ==(IfcURIReference a, IfcURIReference b) => a.Equals(b);
        public static bool operator !=(IfcURIReference a, IfcURIReference b) => !a.Equals(b);
        public override string ToString() => _value ?? string.Empty;
    }

    public readonly struct IfcGloballyUniqueId : IExpressValueType, IExpressStringType, IIfcValue, IEquatable<IfcGloballyUniqueId>
    {
        private readonly string _value;
        public IfcGloballyUniqueId(string value) { _value = value; }
        public string Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(string);
        public static implicit operator IfcGloballyUniqueId(string value) => new IfcGloballyUniqueId(value);
        public static implicit operator string(IfcGloballyUniqueId value) => value._value;
        public bool Equals(IfcGloballyUniqueId other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcGloballyUniqueId other && Equals(other);
        public override int GetHashCode() => _value?.GetHashCode() ?? 0;
        public static bool operator ==(IfcGloballyUniqueId a, IfcGloballyUniqueId b) => a.Equals(b);
        public static bool operator !=(IfcGloballyUniqueId a, IfcGloballyUniqueId b) => !a.Equals(b);
        public override string ToString() => _value ?? string.Empty;
    }

    public readonly struct IfcReal : IExpressValueType, IExpressRealType, IIfcValue, IEquatable<IfcReal>
    {
        private readonly double _value;
        public IfcReal(double value) { _value = value; }
        public double Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(double);
        public static implicit operator IfcReal(double value) => new IfcReal(value);
        public static implicit operator double(IfcReal value) => value._value;
        public bool Equals(IfcReal other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcReal other && Equals(other);
        public override int GetHashCode() => _value.GetHashCode();
        public static bool operator ==(IfcReal a, IfcReal b) => a.Equals(b);
        public static bool operator !=(IfcReal a, IfcReal b) => !a.Equals(b);
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    public readonly struct IfcLengthMeasure : IExpressValueType, IExpressRealType, IIfcValue, IEquatable<IfcLengthMeasure>
    {
        private readonly double _value;
        public IfcLengthMeasure(double value) { _value = value; }
        public double Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(double);
        public static implicit operator IfcLengthMeasure(double value) => new IfcLengthMeasure(value);
        public static implicit operator double(IfcLengthMeasure value) => value._value;
        public bool Equals(IfcLengthMeasure other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcLengthMeasure other && Equals(other);
        public override int GetHashCode() => _value.GetHashCode();
        public static bool operator ==(IfcLengthMeasure a, IfcLengthMeasure b) => a.Equals(b);
        public static bool operator !=(IfcLengthMeasure a, IfcLengthMeasure b) => !a.Equals(b);
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    public readonly struct IfcPositiveLengthMeasure : IExpressValueType, IExpressRealType, IIfcValue, IEquatable<IfcPositiveLengthMeasure>
    {
        private readonly double _value;
        public IfcPositiveLengthMeasure(double value) { _value = value; }
        public double Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(double);
        public static implicit operator IfcPositiveLengthMeasure(double value) => new IfcPositiveLengthMeasure(value);
        public static implicit operator double(IfcPositiveLengthMeasure value) => value._value;
        public bool Equals(IfcPositiveLengthMeasure other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcPositiveLengthMeasure other && Equals(other);
        public override int GetHashCode() => _value.GetHashCode();
        public static bool operator ==(IfcPositiveLengthMeasure a, IfcPositiveLengthMeasure b) => a.Equals(b);
        public static bool operator !=(IfcPositiveLengthMeasure a, IfcPositiveLengthMeasure b) => !a.Equals(b);
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    public readonly struct IfcNonNegativeLengthMeasure : IExpressValueType, IExpressRealType, IIfcValue, IEquatable<IfcNonNegativeLengthMeasure>
    {
        private readonly double _value;
        public IfcNonNegativeLengthMeasure(double value) { _value = value; }
        public double Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(double);
        public static implicit operator IfcNonNegativeLengthMeasure(double value) => new IfcNonNegativeLengthMeasure(value);
        public static implicit operator double(IfcNonNegativeLengthMeasure value) => value._value;
        public bool Equals(IfcNonNegativeLengthMeasure other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcNonNegativeLengthMeasure other && Equals(other);
        public override int GetHashCode() => _value.GetHashCode();
        public static bool operator ==(IfcNonNegativeLengthMeasure a, IfcNonNegativeLengthMeasure b) => a.Equals(b);
        public static bool operator !=(IfcNonNegativeLengthMeasure a, IfcNonNegativeLengthMeasure b) => !a.Equals(b);
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    public readonly struct IfcParameterValue : IExpressValueType, IExpressRealType, IIfcValue, IEquatable<IfcParameterValue>, IIfcTrimmingSelect
    {
        private readonly double _value;
        public IfcParameterValue(double value) { _value = value; }
        public double Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(double);
        public static implicit operator IfcParameterValue(double value) => new IfcParameterValue(value);
        public static implicit operator double(IfcParameterValue value) => value._value;
        public bool Equals(IfcParameterValue other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcParameterValue other && Equals(other);
        public override int GetHashCode() => _value.GetHashCode();
        public static bool operator ==(IfcParameterValue a, IfcParameterValue b) => a.Equals(b);
        public static bool operator !=(IfcParameterValue a, IfcParameterValue b) => !a.Equals(b);
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    public readonly struct IfcPlaneAngleMeasure : IExpressValueType, IExpressRealType, IIfcValue, IEquatable<IfcPlaneAngleMeasure>
    {
        private readonly double _value;
        public IfcPlaneAngleMeasure(double value) { _value = value; }
        public double Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(double);
        public static implicit operator IfcPlaneAngleMeasure(double value) => new IfcPlaneAngleMeasure(value);
        public static implicit operator double(IfcPlaneAngleMeasure value) => value._value;
        public bool Equals(IfcPlaneAngleMeasure other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcPlaneAngleMeasure other && Equals(other);
        public override int GetHashCode() => _value.GetHashCode();
        public static bool operator ==(IfcPlaneAngleMeasure a, IfcPlaneAngleMeasure b) => a.Equals(b);
        public static bool operator !=(IfcPlaneAngleMeasure a, IfcPlaneAngleMeasure b) => !a.Equals(b);
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    public readonly struct IfcPositivePlaneAngleMeasure : IExpressValueType, IExpressRealType, IIfcValue, IEquatable<IfcPositivePlaneAngleMeasure>
    {
        private readonly double _value;
        public IfcPositivePlaneAngleMeasure(double value) { _value = value; }
        public double Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(double);
        public static implicit operator IfcPositivePlaneAngleMeasure(double value) => new IfcPositivePlaneAngleMeasure(value);
        public static implicit operator double(IfcPositivePlaneAngleMeasure value) => value._value;
        public bool Equals(IfcPositivePlaneAngleMeasure other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcPositivePlaneAngleMeasure other && Equals(other);
        public override int GetHashCode() => _value.GetHashCode();
        public static bool operator ==(IfcPositivePlaneAngleMeasure a, IfcPositivePlaneAngleMeasure b) => a.Equals(b);
        public static bool operator !=(IfcPositivePlaneAngleMeasure a, IfcPositivePlaneAngleMeasure b) => !a.Equals(b);
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    public readonly struct IfcAreaMeasure : IExpressValueType, IExpressRealType, IIfcValue, IEquatable<IfcAreaMeasure>
    {
        private readonly double _value;
        public IfcAreaMeasure(double value) { _value = value; }
        public double Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(double);
        public static implicit operator IfcAreaMeasure(double value) => new IfcAreaMeasure(value);
        public static implicit operator double(IfcAreaMeasure value) => value._value;
        public bool Equals(IfcAreaMeasure other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcAreaMeasure other && Equals(other);
        public override int GetHashCode() => _value.GetHashCode();
        public static bool operator ==(IfcAreaMeasure a, IfcAreaMeasure b) => a.Equals(b);
        public static bool operator !=(IfcAreaMeasure a, IfcAreaMeasure b) => !a.Equals(b);
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    public readonly struct IfcVolumeMeasure : IExpressValueType, IExpressRealType, IIfcValue, IEquatable<IfcVolumeMeasure>
    {
        private readonly double _value;
        public IfcVolumeMeasure(double value) { _value = value; }
        public double Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(double);
        public static implicit operator IfcVolumeMeasure(double value) => new IfcVolumeMeasure(value);
        public static implicit operator double(IfcVolumeMeasure value) => value._value;
        public bool Equals(IfcVolumeMeasure other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcVolumeMeasure other && Equals(other);
        public override int GetHashCode() => _value.GetHashCode();
        public static bool operator ==(IfcVolumeMeasure a, IfcVolumeMeasure b) => a.Equals(b);
        public static bool operator !=(IfcVolumeMeasure a, IfcVolumeMeasure b) => !a.Equals(b);
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    public readonly struct IfcMassMeasure : IExpressValueType, IExpressRealType, IIfcValue, IEquatable<IfcMassMeasure>
    {
        private readonly double _value;
        public IfcMassMeasure(double value) { _value = value; }
        public double Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(double);
        public static implicit operator IfcMassMeasure(double value) => new IfcMassMeasure(value);
        public static implicit operator double(IfcMassMeasure value) => value._value;
        public bool Equals(IfcMassMeasure other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcMassMeasure other && Equals(other);
        public override int GetHashCode() => _value.GetHashCode();
        public static bool operator ==(IfcMassMeasure a, IfcMassMeasure b) => a.Equals(b);
        public static bool operator !=(IfcMassMeasure a, IfcMassMeasure b) => !a.Equals(b);
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    public readonly struct IfcRatioMeasure : IExpressValueType, IExpressRealType, IIfcValue, IEquatable<IfcRatioMeasure>
    {
        private readonly double _value;
        public IfcRatioMeasure(double value) { _value = value; }
        public double Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(double);
        public static implicit operator IfcRatioMeasure(double value) => new IfcRatioMeasure(value);
        public static implicit operator double(IfcRatioMeasure value) => value._value;
        public bool Equals(IfcRatioMeasure other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcRatioMeasure other && Equals(other);
        public override int GetHashCode() => _value.GetHashCode();
        public static bool operator ==(IfcRatioMeasure a, IfcRatioMeasure b) => a.Equals(b);
        public static bool operator !=(IfcRatioMeasure a, IfcRatioMeasure b) => !a.Equals(b);
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    public readonly struct IfcPositiveRatioMeasure : IExpressValueType, IExpressRealType, IIfcValue, IEquatable<IfcPositiveRatioMeasure>
    {
        private readonly double _value;
        public IfcPositiveRatioMeasure(double value) { _value = value; }
        public double Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(double);
        public static implicit operator IfcPositiveRatioMeasure(double value) => new IfcPositiveRatioMeasure(value);
        public static implicit operator double(IfcPositiveRatioMeasure value) => value._value;
        public bool Equals(IfcPositiveRatioMeasure other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcPositiveRatioMeasure other && Equals(other);
        public override int GetHashCode() => _value.GetHashCode();
        public static bool operator ==(IfcPositiveRatioMeasure a, IfcPositiveRatioMeasure b) => a.Equals(b);
        public static bool operator !=(IfcPositiveRatioMeasure a, IfcPositiveRatioMeasure b) => !a.Equals(b);
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    public readonly struct IfcNormalisedRatioMeasure : IExpressValueType, IExpressRealType, IIfcValue, IEquatable<IfcNormalisedRatioMeasure>
    {
        private readonly double _value;
        public IfcNormalisedRatioMeasure(double value) { _value = value; }
        public double Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(double);
        public static implicit operator IfcNormalisedRatioMeasure(double value) => new IfcNormalisedRatioMeasure(value);
        public static implicit operator double(IfcNormalisedRatioMeasure value) => value._value;
        public bool Equals(IfcNormalisedRatioMeasure other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcNormalisedRatioMeasure other && Equals(other);
        public override int GetHashCode() => _value.GetHashCode();
        public static bool operator ==(IfcNormalisedRatioMeasure a, IfcNormalisedRatioMeasure b) => a.Equals(b);
        public static bool operator !=(IfcNormalisedRatioMeasure a, IfcNormalisedRatioMeasure b) => !a.Equals(b);
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    public readonly struct IfcThermalTransmittanceMeasure : IExpressValueType, IExpressRealType, IIfcValue, IEquatable<IfcThermalTransmittanceMeasure>
    {
        private readonly double _value;
        public IfcThermalTransmittanceMeasure(double value) { _value = value; }
        public double Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(double);
        public static implicit operator IfcThermalTransmittanceMeasure(double value) => new IfcThermalTransmittanceMeasure(value);
        public static implicit operator double(IfcThermalTransmittanceMeasure value) => value._value;
        public bool Equals(IfcThermalTransmittanceMeasure other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcThermalTransmittanceMeasure other && Equals(other);
        public override int GetHashCode() => _value.GetHashCode();
        public static bool operator ==(IfcThermalTransmittanceMeasure a, IfcThermalTransmittanceMeasure b) => a.Equals(b);
        public static bool operator !=(IfcThermalTransmittanceMeasure a, IfcThermalTransmittanceMeasure b) => !a.Equals(b);
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    public readonly struct IfcTimeMeasure : IExpressValueType, IExpressRealType, IIfcValue, IEquatable<IfcTimeMeasure>
    {
        private readonly double _value;
        public IfcTimeMeasure(double value) { _value = value; }
        public double Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(double);
        public static implicit operator IfcTimeMeasure(double value) => new IfcTimeMeasure(value);
        public static implicit operator double(IfcTimeMeasure value) => value._value;
        public bool Equals(IfcTimeMeasure other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcTimeMeasure other && Equals(other);
        public override int GetHashCode() => _value.GetHashCode();
        public static bool operator ==(IfcTimeMeasure a, IfcTimeMeasure b) => a.Equals(b);
        public static bool operator !=(IfcTimeMeasure a, IfcTimeMeasure b) => !a.Equals(b);
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    public readonly struct IfcPowerMeasure : IExpressValueType, IExpressRealType, IIfcValue, IEquatable<IfcPowerMeasure>
    {
        private readonly double _value;
        public IfcPowerMeasure(double value) { _value = value; }
        public double Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(double);
        public static implicit operator IfcPowerMeasure(double value) => new IfcPowerMeasure(value);
        public static implicit operator double(IfcPowerMeasure value) => value._value;
        public bool Equals(IfcPowerMeasure other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcPowerMeasure other && Equals(other);
        public override int GetHashCode() => _value.GetHashCode();
        public static bool operator ==(IfcPowerMeasure a, IfcPowerMeasure b) => a.Equals(b);
        public static bool operator !=(IfcPowerMeasure a, IfcPowerMeasure b) => !a.Equals(b);
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    public readonly struct IfcThermodynamicTemperatureMeasure : IExpressValueType, IExpressRealType, IIfcValue, IEquatable<IfcThermodynamicTemperatureMeasure>
    {
        private readonly double _value;
        public IfcThermodynamicTemperatureMeasure(double value) { _value = value; }
        public double Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(double);
        public static implicit operator IfcThermodynamicTemperatureMeasure(double value) => new IfcThermodynamicTemperatureMeasure(value);
        public static implicit operator double(IfcThermodynamicTemperatureMeasure value) => value._value;
        public bool Equals(IfcThermodynamicTemperatureMeasure other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcThermodynamicTemperatureMeasure other && Equals(other);
        public override int GetHashCode() => _value.GetHashCode();
        public static bool operator ==(IfcThermodynamicTemperatureMeasure a, IfcThermodynamicTemperatureMeasure b) => a.Equals(b);
        public static bool operator !=(IfcThermodynamicTemperatureMeasure a, IfcThermodynamicTemperatureMeasure b) => !a.Equals(b);
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    public readonly struct IfcMassDensityMeasure : IExpressValueType, IExpressRealType, IIfcValue, IEquatable<IfcMassDensityMeasure>
    {
        private readonly double _value;
        public IfcMassDensityMeasure(double value) { _value = value; }
        public double Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(double);
        public static implicit operator IfcMassDensityMeasure(double value) => new IfcMassDensityMeasure(value);
        public static implicit operator double(IfcMassDensityMeasure value) => value._value;
        public bool Equals(IfcMassDensityMeasure other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcMassDensityMeasure other && Equals(other);
        public override int GetHashCode() => _value.GetHashCode();
        public static bool operator ==(IfcMassDensityMeasure a, IfcMassDensityMeasure b) => a.Equals(b);
        public static bool operator !=(IfcMassDensityMeasure a, IfcMassDensityMeasure b) => !a.Equals(b);
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    public readonly struct IfcLinearVelocityMeasure : IExpressValueType, IExpressRealType, IIfcValue, IEquatable<IfcLinearVelocityMeasure>
    {
        private readonly double _value;
        public IfcLinearVelocityMeasure(double value) { _value = value; }
        public double Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(double);
        public static implicit operator IfcLinearVelocityMeasure(double value) => new IfcLinearVelocityMeasure(value);
        public static implicit operator double(IfcLinearVelocityMeasure value) => value._value;
        public bool Equals(IfcLinearVelocityMeasure other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcLinearVelocityMeasure other && Equals(other);
        public override int GetHashCode() => _value.GetHashCode();
        public static bool operator ==(IfcLinearVelocityMeasure a, IfcLinearVelocityMeasure b) => a.Equals(b);
        public static bool operator !=(IfcLinearVelocityMeasure a, IfcLinearVelocityMeasure b) => !a.Equals(b);
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    public readonly struct IfcElectricCurrentMeasure : IExpressValueType, IExpressRealType, IIfcValue, IEquatable<IfcElectricCurrentMeasure>
    {
        private readonly double _value;
        public IfcElectricCurrentMeasure(double value) { _value = value; }
        public double Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(double);
        public static implicit operator IfcElectricCurrentMeasure(double value) => new IfcElectricCurrentMeasure(value);
        public static implicit operator double(IfcElectricCurrentMeasure value) => value._value;
        public bool Equals(IfcElectricCurrentMeasure other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcElectricCurrentMeasure other && Equals(other);
        public override int GetHashCode() => _value.GetHashCode();
        public static bool operator ==(IfcElectricCurrentMeasure a, IfcElectricCurrentMeasure b) => a.Equals(b);
        public static bool operator !=(IfcElectricCurrentMeasure a, IfcElectricCurrentMeasure b) => !a.Equals(b);
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    public readonly struct IfcElectricVoltageMeasure : IExpressValueType, IExpressRealType, IIfcValue, IEquatable<IfcElectricVoltageMeasure>
    {
        private readonly double _value;
        public IfcElectricVoltageMeasure(double value) { _value = value; }
        public double Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(double);
        public static implicit operator IfcElectricVoltageMeasure(double value) => new IfcElectricVoltageMeasure(value);
        public static implicit operator double(IfcElectricVoltageMeasure value) => value._value;
        public bool Equals(IfcElectricVoltageMeasure other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcElectricVoltageMeasure other && Equals(other);
        public override int GetHashCode() => _value.GetHashCode();
        public static bool operator ==(IfcElectricVoltageMeasure a, IfcElectricVoltageMeasure b) => a.Equals(b);
        public static bool operator !=(IfcElectricVoltageMeasure a, IfcElectricVoltageMeasure b) => !a.Equals(b);
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    public readonly struct IfcFrequencyMeasure : IExpressValueType, IExpressRealType, IIfcValue, IEquatable<IfcFrequencyMeasure>
    {
        private readonly double _value;
        public IfcFrequencyMeasure(double value) { _value = value; }
        public double Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(double);
        public static implicit operator IfcFrequencyMeasure(double value) => new IfcFrequencyMeasure(value);
        public static implicit operator double(IfcFrequencyMeasure value) => value._value;
        public bool Equals(IfcFrequencyMeasure other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcFrequencyMeasure other && Equals(other);
        public override int GetHashCode() => _value.GetHashCode();
        public static bool operator ==(IfcFrequencyMeasure a, IfcFrequencyMeasure b) => a.Equals(b);
        public static bool operator !=(IfcFrequencyMeasure a, IfcFrequencyMeasure b) => !a.Equals(b);
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    public readonly struct IfcForceMeasure : IExpressValueType, IExpressRealType, IIfcValue, IEquatable<IfcForceMeasure>
    {
        private readonly double _value;
        public IfcForceMeasure(double value) { _value = value; }
        public double Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(double);
        public static implicit operator IfcForceMeasure(double value) => new IfcForceMeasure(value);
        public static implicit operator double(IfcForceMeasure value) => value._value;
        public bool Equals(IfcForceMeasure other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcForceMeasure other && Equals(other);
        public override int GetHashCode() => _value.GetHashCode();
        public static bool operator ==(IfcForceMeasure a, IfcForceMeasure b) => a.Equals(b);
        public static bool operator !=(IfcForceMeasure a, IfcForceMeasure b) => !a.Equals(b);
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    public readonly struct IfcPressureMeasure : IExpressValueType, IExpressRealType, IIfcValue, IEquatable<IfcPressureMeasure>
    {
        private readonly double _value;
        public IfcPressureMeasure(double value) { _value = value; }
        public double Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(double);
        public static implicit operator IfcPressureMeasure(double value) => new IfcPressureMeasure(value);
        public static implicit operator double(IfcPressureMeasure value) => value._value;
        public bool Equals(IfcPressureMeasure other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcPressureMeasure other && Equals(other);
        public override int GetHashCode() => _value.GetHashCode();
        public static bool operator ==(IfcPressureMeasure a, IfcPressureMeasure b) => a.Equals(b);
        public static bool operator !=(IfcPressureMeasure a, IfcPressureMeasure b) => !a.Equals(b);
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    public readonly struct IfcEnergyMeasure : IExpressValueType, IExpressRealType, IIfcValue, IEquatable<IfcEnergyMeasure>
    {
        private readonly double _value;
        public IfcEnergyMeasure(double value) { _value = value; }
        public double Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(double);
        public static implicit operator IfcEnergyMeasure(double value) => new IfcEnergyMeasure(value);
        public static implicit operator double(IfcEnergyMeasure value) => value._value;
        public bool Equals(IfcEnergyMeasure other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcEnergyMeasure other && Equals(other);
        public override int GetHashCode() => _value.GetHashCode();
        public static bool operator ==(IfcEnergyMeasure a, IfcEnergyMeasure b) => a.Equals(b);
        public static bool operator !=(IfcEnergyMeasure a, IfcEnergyMeasure b) => !a.Equals(b);
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    public readonly struct IfcThermalConductivityMeasure : IExpressValueType, IExpressRealType, IIfcValue, IEquatable<IfcThermalConductivityMeasure>
    {
        private readonly double _value;
        public IfcThermalConductivityMeasure(double value) { _value = value; }
        public double Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(double);
        public static implicit operator IfcThermalConductivityMeasure(double value) => new IfcThermalConductivityMeasure(value);
        public static implicit operator double(IfcThermalConductivityMeasure value) => value._value;
        public bool Equals(IfcThermalConductivityMeasure other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcThermalConductivityMeasure other && Equals(other);
        public override int GetHashCode() => _value.GetHashCode();
        public static bool operator ==(IfcThermalConductivityMeasure a, IfcThermalConductivityMeasure b) => a.Equals(b);
        public static bool operator !=(IfcThermalConductivityMeasure a, IfcThermalConductivityMeasure b) => !a.Equals(b);
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    public readonly struct IfcVolumetricFlowRateMeasure : IExpressValueType, IExpressRealType, IIfcValue, IEquatable<IfcVolumetricFlowRateMeasure>
    {
        private readonly double _value;
        public IfcVolumetricFlowRateMeasure(double value) { _value = value; }
        public double Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(double);
        public static implicit operator IfcVolumetricFlowRateMeasure(double value) => new IfcVolumetricFlowRateMeasure(value);
        public static implicit operator double(IfcVolumetricFlowRateMeasure value) => value._value;
        public bool Equals(IfcVolumetricFlowRateMeasure other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcVolumetricFlowRateMeasure other && Equals(other);
        public override int GetHashCode() => _value.GetHashCode();
        public static bool operator ==(IfcVolumetricFlowRateMeasure a, IfcVolumetricFlowRateMeasure b) => a.Equals(b);
        public static bool operator !=(IfcVolumetricFlowRateMeasure a, IfcVolumetricFlowRateMeasure b) => !a.Equals(b);
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    public readonly struct IfcIlluminanceMeasure : IExpressValueType, IExpressRealType, IIfcValue, IEquatable<IfcIlluminanceMeasure>
    {
        private readonly double _value;
        public IfcIlluminanceMeasure(double value) { _value = value; }
        public double Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(double);
        public static implicit operator IfcIlluminanceMeasure(double value) => new IfcIlluminanceMeasure(value);
        public static implicit operator double(IfcIlluminanceMeasure value) => value._value;
        public bool Equals(IfcIlluminanceMeasure other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcIlluminanceMeasure other && Equals(other);
        public override int GetHashCode() => _value.GetHashCode();
        public static bool operator ==(IfcIlluminanceMeasure a, IfcIlluminanceMeasure b) => a.Equals(b);
        public static bool operator !=(IfcIlluminanceMeasure a, IfcIlluminanceMeasure b) => !a.Equals(b);
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    public readonly struct IfcLuminousFluxMeasure : IExpressValueType, IExpressRealType, IIfcValue, IEquatable<IfcLuminousFluxMeasure>
    {
        private readonly double _value;
        public IfcLuminousFluxMeasure(double value) { _value = value; }
        public double Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(double);
        public static implicit operator IfcLuminousFluxMeasure(double value) => new IfcLuminousFluxMeasure(value);
        public static implicit operator double(IfcLuminousFluxMeasure value) => value._value;
        public bool Equals(IfcLuminousFluxMeasure other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcLuminousFluxMeasure other && Equals(other);
        public override int GetHashCode() => _value.GetHashCode();
        public static bool operator ==(IfcLuminousFluxMeasure a, IfcLuminousFluxMeasure b) => a.Equals(b);
        public static bool operator !=(IfcLuminousFluxMeasure a, IfcLuminousFluxMeasure b) => !a.Equals(b);
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    public readonly struct IfcCountMeasure : IExpressValueType, IExpressNumberType, IIfcValue, IEquatable<IfcCountMeasure>
    {
        private readonly double _value;
        public IfcCountMeasure(double value) { _value = value; }
        public double Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(double);
        public static implicit operator IfcCountMeasure(double value) => new IfcCountMeasure(value);
        public static implicit operator double(IfcCountMeasure value) => value._value;
        public bool Equals(IfcCountMeasure other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcCountMeasure other && Equals(other);
        public override int GetHashCode() => _value.GetHashCode();
        public static bool operator ==(IfcCountMeasure a, IfcCountMeasure b) => a.Equals(b);
        public static bool operator !=(IfcCountMeasure a, IfcCountMeasure b) => !a.Equals(b);
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    public readonly struct IfcNumericMeasure : IExpressValueType, IExpressNumberType, IIfcValue, IEquatable<IfcNumericMeasure>
    {
        private readonly double _value;
        public IfcNumericMeasure(double value) { _value = value; }
        public double Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(double);
        public static implicit operator IfcNumericMeasure(double value) => new IfcNumericMeasure(value);
        public static implicit operator double(IfcNumericMeasure value) => value._value;
        public bool Equals(IfcNumericMeasure other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcNumericMeasure other && Equals(other);
        public override int GetHashCode() => _value.GetHashCode();
        public static bool operator ==(IfcNumericMeasure a, IfcNumericMeasure b) => a.Equals(b);
        public static bool operator !=(IfcNumericMeasure a, IfcNumericMeasure b) => !a.Equals(b);
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    public readonly struct IfcInteger : IExpressValueType, IExpressIntegerType, IIfcValue, IEquatable<IfcInteger>
    {
        private readonly long _value;
        public IfcInteger(long value) { _value = value; }
        public long Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(long);
        public static implicit operator IfcInteger(long value) => new IfcInteger(value);
        public static implicit operator long(IfcInteger value) => value._value;
        public bool Equals(IfcInteger other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcInteger other && Equals(other);
        public override int GetHashCode() => _value.GetHashCode();
        public static bool operator ==(IfcInteger a, IfcInteger b) => a.Equals(b);
        public static bool operator !=(IfcInteger a, IfcInteger b) => !a.Equals(b);
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    public readonly struct IfcPositiveInteger : IExpressValueType, IExpressIntegerType, IIfcValue, IEquatable<IfcPositiveInteger>
    {
        private readonly long _value;
        public IfcPositiveInteger(long value) { _value = value; }
        public long Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(long);
        public static implicit operator IfcPositiveInteger(long value) => new IfcPositiveInteger(value);
        public static implicit operator long(IfcPositiveInteger value) => value._value;
        public bool Equals(IfcPositiveInteger other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcPositiveInteger other && Equals(other);
        public override int GetHashCode() => _value.GetHashCode();
        public static bool operator ==(IfcPositiveInteger a, IfcPositiveInteger b) => a.Equals(b);
        public static bool operator !=(IfcPositiveInteger a, IfcPositiveInteger b) => !a.Equals(b);
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    public readonly struct IfcTimeStamp : IExpressValueType, IExpressIntegerType, IIfcValue, IEquatable<IfcTimeStamp>
    {
        private readonly long _value;
        public IfcTimeStamp(long value) { _value = value; }
        public long Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(long);
        public static implicit operator IfcTimeStamp(long value) => new IfcTimeStamp(value);
        public static implicit operator long(IfcTimeStamp value) => value._value;
        public bool Equals(IfcTimeStamp other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcTimeStamp other && Equals(other);
        public override int GetHashCode() => _value.GetHashCode();
        public static bool operator ==(IfcTimeStamp a, IfcTimeStamp b) => a.Equals(b);
        public static bool operator !=(IfcTimeStamp a, IfcTimeStamp b) => !a.Equals(b);
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Unlike the other value types in this file, this stub defines no Equals override, == or !=
    /// for IfcDimensionCount, so two values compare only through the default struct Equals, and ==
    /// between them does not compile. Xbim's IfcDimensionCount defines value equality and both
    /// operators.
    /// </summary>
    public readonly struct IfcDimensionCount : IExpressValueType, IExpressIntegerType, IIfcValue
    {
        private readonly long _value;
        public IfcDimensionCount(long value) { _value = value; }
        public long Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(long);
        public static implicit operator IfcDimensionCount(long value) => new IfcDimensionCount(value);
        public static implicit operator long(IfcDimensionCount value) => value._value;
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    public readonly struct IfcBoolean : IExpressValueType, IExpressBooleanType, IIfcValue, IEquatable<IfcBoolean>
    {
        private readonly bool _value;
        public IfcBoolean(bool value) { _value = value; }
        public bool Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(bool);
        public static implicit operator IfcBoolean(bool value) => new IfcBoolean(value);
        public static implicit operator bool(IfcBoolean value) => value._value;
        public bool Equals(IfcBoolean other) => Equals(_value, other._value);
        public override bool Equals(object obj) => obj is IfcBoolean other && Equals(other);
        public override int GetHashCode() => _value.GetHashCode();
        public static bool operator ==(IfcBoolean a, IfcBoolean b) => a.Equals(b);
        public static bool operator !=(IfcBoolean a, IfcBoolean b) => !a.Equals(b);
        public override string ToString() => _value ? "true" : "false";
    }

    /// <summary>IfcLogical (TRUE, FALSE or UNKNOWN): converts to bool (true only for TRUE) and to int (1, 0, -1 for UNKNOWN).</summary>
    public readonly struct IfcLogical : IExpressLogicalType, IIfcValue
    {
        /// <summary>
        /// This stub defines no Equals override, == or != for IfcLogical, so two values compare
        /// only through the default struct Equals, and == between them does not compile. Xbim's
        /// IfcLogical defines these, as it does for its other value types.
        /// </summary>
        private readonly bool? _value;
        public IfcLogical(bool? value) { _value = value; }
        public bool? Value => _value;
        object IExpressValueType.Value => _value;
        public Type UnderlyingSystemType => typeof(bool?);
        public static implicit operator IfcLogical(bool? value) => new IfcLogical(value);
        public static implicit operator bool(IfcLogical value) => value._value == true;
        public static explicit operator int(IfcLogical value) => value._value == null ? -1 : value._value.Value ? 1 : 0;
        public override string ToString() => _value == null ? "unknown" : _value.Value ? "true" : "false";
    }

    /// <summary>Degrees, minutes, seconds and millionths of a second (IfcSite's latitude and longitude).</summary>
    public readonly struct IfcCompoundPlaneAngleMeasure : IExpressComplexType, IEnumerable<long>, IIfcValue
    {
        private readonly List<long> _value;
        public IfcCompoundPlaneAngleMeasure(IEnumerable<long> value) { _value = value?.ToList() ?? new List<long>(); }
        public object Value => _value;
        public Type UnderlyingSystemType => typeof(List<long>);
        public IEnumerable<object> Properties => (_value ?? new List<long>()).Cast<object>();
        public static implicit operator IfcCompoundPlaneAngleMeasure(List<long> value) => new IfcCompoundPlaneAngleMeasure(value);
        public IEnumerator<long> GetEnumerator() => (_value ?? new List<long>()).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public override string ToString() => string.Join(",", _value ?? new List<long>());
    }
}
