// Stand-in for Xbim.Ifc4.MeasureResource (Xbim.Essentials): the IFC measure value types the
// project reads. Each holds its value as the toolkit does (Value is the boxed underlying value).
namespace Xbim.Ifc4.MeasureResource
{
    public readonly struct IfcReal
    {
        private readonly double _value;
        public IfcReal(double value) { _value = value; }
        public object Value => _value;
        public static implicit operator IfcReal(double value) => new IfcReal(value);
        public static implicit operator double(IfcReal value) => value._value;
        public override string ToString() => _value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}

namespace Xbim.Ifc4.MeasureResource
{
    public readonly struct IfcLabel
    {
        private readonly string _value;
        public IfcLabel(string value) { _value = value; }
        public object Value => _value;
        public static implicit operator IfcLabel(string value) => new IfcLabel(value);
        public static implicit operator string(IfcLabel value) => value._value;
        public override string ToString() => _value ?? string.Empty;
    }
}
