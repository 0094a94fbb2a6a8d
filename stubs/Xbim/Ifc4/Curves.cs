// Stand-in for Xbim.Ifc4.Interfaces (Xbim.Essentials): the IFC geometry resource interfaces
// (placements, directions, curves and their segments) with the members the project reads. The stand-in's
// model (IfcStore) implements them for an IFC file's entities; a member without a schema position
// ([EntityAttribute]) reads empty.
using System.Collections.Generic;
using Xbim.Common;
using Xbim.Ifc4.MeasureResource;
using Xbim.Common.Metadata;
using Xbim.Common.Step21;

namespace Xbim.Ifc4.Interfaces
{
    public enum IfcTransitionCode { DISCONTINUOUS, CONTINUOUS, CONTSAMEGRADIENT, CONTSAMEGRADIENTSAMECURVATURE }
    public enum IfcTrimmingPreference { CARTESIAN, PARAMETER, UNSPECIFIED }
    public enum IfcBSplineCurveForm { POLYLINE_FORM, CIRCULAR_ARC, ELLIPTIC_ARC, PARABOLIC_ARC, HYPERBOLIC_ARC, UNSPECIFIED }
    public enum IfcKnotType { UNIFORM_KNOTS, QUASI_UNIFORM_KNOTS, PIECEWISE_BEZIER_KNOTS, UNSPECIFIED }

    public interface IIfcGeometricRepresentationItem : IIfcRepresentationItem { }
    public interface IIfcTrimmingSelect { }
    public interface IIfcAxis2Placement { }
    public interface IIfcSegmentIndexSelect { object Value { get; } }
    public interface IIfcLineIndex : IIfcSegmentIndexSelect { }
    public interface IIfcArcIndex : IIfcSegmentIndexSelect { }

    public interface IIfcDirection : IIfcGeometricRepresentationItem
    {
        [EntityAttribute(1, EntityAttributeType.List)] IItemSet<IfcReal> DirectionRatios { get; }
        [Derived("DirectionRatios")] int Dim { get; }
        [Derived("DirectionRatios", 0)] double X { get; }
        [Derived("DirectionRatios", 1)] double Y { get; }
        [Derived("DirectionRatios", 2)] double Z { get; }
    }

    public interface IIfcVector : IIfcGeometricRepresentationItem
    {
        IIfcDirection Orientation { get; }
        IfcLengthMeasure Magnitude { get; }
    }

    public interface IIfcPlacement : IIfcGeometricRepresentationItem
    {
        [EntityAttribute(1, EntityAttributeType.Class)] IIfcCartesianPoint Location { get; }
    }

    public interface IIfcAxis1Placement : IIfcPlacement
    {
        IIfcDirection Axis { get; }
    }

    public interface IIfcAxis2Placement2D : IIfcPlacement, IIfcAxis2Placement
    {
        [EntityAttribute(2, EntityAttributeType.Class)] IIfcDirection RefDirection { get; }
    }

    public interface IIfcAxis2Placement3D : IIfcPlacement, IIfcAxis2Placement
    {
        [EntityAttribute(2, EntityAttributeType.Class)] IIfcDirection Axis { get; }
        [EntityAttribute(3, EntityAttributeType.Class)] IIfcDirection RefDirection { get; }
    }

    public interface IIfcCartesianTransformationOperator : IIfcGeometricRepresentationItem
    {
        [EntityAttribute(1, EntityAttributeType.Class)] IIfcDirection Axis1 { get; }
        [EntityAttribute(2, EntityAttributeType.Class)] IIfcDirection Axis2 { get; }
        [EntityAttribute(3, EntityAttributeType.Class)] IIfcCartesianPoint LocalOrigin { get; }
        [EntityAttribute(4)] IfcReal? Scale { get; }
    }

    public interface IIfcCartesianTransformationOperator2D : IIfcCartesianTransformationOperator { }

    public interface IIfcCurve : IIfcGeometricRepresentationItem
    {
        /// <summary>The curve's dimension: that of its points (2 or 3).</summary>
        [Computed] int Dim { get; }
    }
    public interface IIfcBoundedCurve : IIfcCurve { }

    public interface IIfcLine : IIfcCurve
    {
        IIfcCartesianPoint Pnt { get; }
        IIfcVector Dir { get; }
    }

    public interface IIfcConic : IIfcCurve
    {
        IIfcAxis2Placement Position { get; }
    }

    public interface IIfcCircle : IIfcConic
    {
        IfcPositiveLengthMeasure Radius { get; }
    }

    public interface IIfcEllipse : IIfcConic
    {
        IfcPositiveLengthMeasure SemiAxis1 { get; }
        IfcPositiveLengthMeasure SemiAxis2 { get; }
    }

    public interface IIfcPolyline : IIfcBoundedCurve
    {
        IItemSet<IIfcCartesianPoint> Points { get; }
    }

    public interface IIfcCartesianPointList : IIfcGeometricRepresentationItem { }

    public interface IIfcCartesianPointList2D : IIfcCartesianPointList
    {
        [EntityAttribute(1, EntityAttributeType.List)] IItemSet<IItemSet<IfcLengthMeasure>> CoordList { get; }
    }

    public interface IIfcCartesianPointList3D : IIfcCartesianPointList
    {
        [EntityAttribute(1, EntityAttributeType.List)] IItemSet<IItemSet<IfcLengthMeasure>> CoordList { get; }
    }

    public interface IIfcIndexedPolyCurve : IIfcBoundedCurve
    {
        IIfcCartesianPointList Points { get; }
        IItemSet<IIfcSegmentIndexSelect> Segments { get; }
    }

    public interface IIfcTrimmedCurve : IIfcBoundedCurve
    {
        IIfcCurve BasisCurve { get; }
        IItemSet<IIfcTrimmingSelect> Trim1 { get; }
        IItemSet<IIfcTrimmingSelect> Trim2 { get; }
        IfcBoolean SenseAgreement { get; }
        IfcTrimmingPreference MasterRepresentation { get; }
    }

    public interface IIfcCompositeCurveSegment : IIfcGeometricRepresentationItem
    {
        IfcTransitionCode Transition { get; }
        IfcBoolean SameSense { get; }
        IIfcCurve ParentCurve { get; }
    }

    public interface IIfcReparametrisedCompositeCurveSegment : IIfcCompositeCurveSegment
    {
        IfcParameterValue ParamLength { get; }
    }

    public interface IIfcCompositeCurve : IIfcBoundedCurve
    {
        IItemSet<IIfcCompositeCurveSegment> Segments { get; }
    }

    public interface IIfcBSplineCurve : IIfcBoundedCurve
    {
        IfcInteger Degree { get; }
        IItemSet<IIfcCartesianPoint> ControlPointsList { get; }
        IfcBSplineCurveForm CurveForm { get; }
        IfcLogical? ClosedCurve { get; }
    }

    public interface IIfcBSplineCurveWithKnots : IIfcBSplineCurve
    {
        IItemSet<IfcInteger> KnotMultiplicities { get; }
        IItemSet<IfcParameterValue> Knots { get; }
        IfcKnotType KnotSpec { get; }
    }

    public interface IIfcRationalBSplineCurveWithKnots : IIfcBSplineCurveWithKnots
    {
        IItemSet<IfcReal> WeightsData { get; }
    }

    public interface IIfcOffsetCurve2D : IIfcCurve
    {
        IIfcCurve BasisCurve { get; }
        IfcLengthMeasure Distance { get; }
    }

    public interface IIfcOffsetCurve3D : IIfcCurve
    {
        IIfcCurve BasisCurve { get; }
        IfcLengthMeasure Distance { get; }
        IIfcDirection RefDirection { get; }
    }
}

namespace Xbim.Ifc4.Interfaces
{
    public interface IIfcCartesianTransformationOperator2DnonUniform : IIfcCartesianTransformationOperator2D
    {
        IfcReal? Scale2 { get; }
    }
}

namespace Xbim.Ifc4.GeometricModelResource
{
    /// <summary>Stand-in for the IFC select of geometric set members: their dimension.</summary>
    public interface IfcGeometricSetSelect
    {
        int Dim { get; }
    }
}

namespace Xbim.Ifc4x3.GeometryResource
{
    /// <summary>Stand-in for Xbim.Ifc4x3's curve segment entity (IFC4.3 alignments).</summary>
    public abstract class IfcCurveSegment
    {
        /// <summary>
        /// This stub's IfcCurveSegment is abstract and exposes only ParentCurve. Xbim's
        /// IfcCurveSegment is a concrete IFC4.3 entity that also carries the segment's transition,
        /// placement, start and length.
        /// </summary>
        public abstract Xbim.Ifc4.Interfaces.IIfcCurve ParentCurve { get; }
    }

    /// <summary>
    /// This stub's IfcClothoid is an empty abstract class. Xbim's is a concrete IFC4.3 entity with
    /// the spiral's position and its clothoid constant.
    /// </summary>
    public abstract class IfcClothoid { }

    /// <summary>
    /// This stub's IfcGradientCurve is an empty abstract class. Xbim's is a concrete IFC4.3 entity
    /// with its base curve, segments and end point.
    /// </summary>
    public abstract class IfcGradientCurve { }
}

namespace Xbim.Ifc4.Interfaces
{
    public interface IIfcSolidModel : IIfcGeometricRepresentationItem { }

    public interface IIfcSweptDiskSolid : IIfcSolidModel
    {
        IIfcCurve Directrix { get; }
        IfcPositiveLengthMeasure Radius { get; }
        IfcPositiveLengthMeasure? InnerRadius { get; }
        IfcParameterValue? StartParam { get; }
        IfcParameterValue? EndParam { get; }
    }

    public interface IIfcSweptDiskSolidPolygonal : IIfcSweptDiskSolid
    {
        IfcPositiveLengthMeasure? FilletRadius { get; }
    }
}
