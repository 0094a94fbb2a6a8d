// Stand-in for Xbim.Ifc4.GeometryResource (Xbim.Essentials): the index values of indexed poly curve
// segments (the measure value types are in MeasureValues.cs).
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
