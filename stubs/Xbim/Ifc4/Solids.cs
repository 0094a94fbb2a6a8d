// Stand-in for Xbim.Ifc4.Interfaces (Xbim.Essentials): the IFC4 solid model, half-space and swept
// surface interfaces 037's solid converters read, with their IFC4 schema positions, so the
// stand-in's model (IfcStore) reads them from an IFC file's records.
using Xbim.Common;
using Xbim.Common.Metadata;
using Xbim.Ifc4.MeasureResource;

namespace Xbim.Ifc4.Interfaces
{
    public interface IIfcShell : IPersistEntity { }
    public interface IIfcOpenShell : IIfcConnectedFaceSet, IIfcShell { }

    public interface IIfcFacetedBrepWithVoids : IIfcFacetedBrep
    {
        [EntityAttribute(2, EntityAttributeType.Set)] IItemSet<IIfcClosedShell> Voids { get; }
    }

    public interface IIfcSweptAreaSolid : IIfcSolidModel
    {
        [EntityAttribute(1, EntityAttributeType.Class)] IIfcProfileDef SweptArea { get; }
        [EntityAttribute(2, EntityAttributeType.Class)] IIfcAxis2Placement3D Position { get; }
    }

    public interface IIfcExtrudedAreaSolid : IIfcSweptAreaSolid
    {
        [EntityAttribute(3, EntityAttributeType.Class)] IIfcDirection ExtrudedDirection { get; }
        [EntityAttribute(4)] IfcPositiveLengthMeasure Depth { get; }
    }

    public interface IIfcExtrudedAreaSolidTapered : IIfcExtrudedAreaSolid
    {
        [EntityAttribute(5, EntityAttributeType.Class)] IIfcProfileDef EndSweptArea { get; }
    }

    public interface IIfcRevolvedAreaSolid : IIfcSweptAreaSolid
    {
        [EntityAttribute(3, EntityAttributeType.Class)] IIfcAxis1Placement Axis { get; }
        [EntityAttribute(4)] IfcPlaneAngleMeasure Angle { get; }
    }

    public interface IIfcRevolvedAreaSolidTapered : IIfcRevolvedAreaSolid
    {
        [EntityAttribute(5, EntityAttributeType.Class)] IIfcProfileDef EndSweptArea { get; }
    }

    public interface IIfcFixedReferenceSweptAreaSolid : IIfcSweptAreaSolid
    {
        [EntityAttribute(3, EntityAttributeType.Class)] IIfcCurve Directrix { get; }
        [EntityAttribute(4)] IfcParameterValue? StartParam { get; }
        [EntityAttribute(5)] IfcParameterValue? EndParam { get; }
        [EntityAttribute(6, EntityAttributeType.Class)] IIfcDirection FixedReference { get; }
    }

    public interface IIfcSurfaceCurveSweptAreaSolid : IIfcSweptAreaSolid
    {
        [EntityAttribute(3, EntityAttributeType.Class)] IIfcCurve Directrix { get; }
        [EntityAttribute(4)] IfcParameterValue? StartParam { get; }
        [EntityAttribute(5)] IfcParameterValue? EndParam { get; }
        [EntityAttribute(6, EntityAttributeType.Class)] IIfcSurface ReferenceSurface { get; }
    }

    public interface IIfcSectionedSpine : IIfcGeometricRepresentationItem
    {
        [EntityAttribute(1, EntityAttributeType.Class)] IIfcCompositeCurve SpineCurve { get; }
        [EntityAttribute(2, EntityAttributeType.List)] IItemSet<IIfcProfileDef> CrossSections { get; }
        [EntityAttribute(3, EntityAttributeType.List)] IItemSet<IIfcAxis2Placement3D> CrossSectionPositions { get; }
    }

    public interface IIfcSectionedSolidHorizontal : IIfcSolidModel
    {
        [EntityAttribute(1, EntityAttributeType.Class)] IIfcCurve Directrix { get; }
        [EntityAttribute(2, EntityAttributeType.List)] IItemSet<IIfcProfileDef> CrossSections { get; }
        [EntityAttribute(3, EntityAttributeType.List)] IItemSet<IIfcDistanceExpression> CrossSectionPositions { get; }
        [EntityAttribute(4)] IfcBoolean FixedAxisVertical { get; }
    }

    public interface IIfcDistanceExpression : IIfcGeometricRepresentationItem
    {
        [EntityAttribute(1)] IfcLengthMeasure DistanceAlong { get; }
        [EntityAttribute(2)] IfcLengthMeasure? OffsetLateral { get; }
        [EntityAttribute(3)] IfcLengthMeasure? OffsetVertical { get; }
        [EntityAttribute(4)] IfcLengthMeasure? OffsetLongitudinal { get; }
        [EntityAttribute(5)] IfcBoolean? AlongHorizontal { get; }
    }

    public interface IIfcCsgSolid : IIfcSolidModel
    {
        /// <summary>
        /// Xbim types TreeRootExpression as the select IIfcCsgSelect; this stub gives a bare
        /// IPersistEntity, so reading the root as a boolean result or a CSG primitive takes a cast.
        /// </summary>
        [EntityAttribute(1, EntityAttributeType.Class)] IPersistEntity TreeRootExpression { get; }
    }

    public interface IIfcHalfSpaceSolid : IIfcGeometricRepresentationItem
    {
        [EntityAttribute(1, EntityAttributeType.Class)] IIfcSurface BaseSurface { get; }
        [EntityAttribute(2)] IfcBoolean AgreementFlag { get; }
    }

    public interface IIfcPolygonalBoundedHalfSpace : IIfcHalfSpaceSolid
    {
        [EntityAttribute(3, EntityAttributeType.Class)] IIfcAxis2Placement3D Position { get; }
        [EntityAttribute(4, EntityAttributeType.Class)] IIfcBoundedCurve PolygonalBoundary { get; }
    }

    public interface IIfcBooleanClippingResult : IIfcBooleanResult { }

    public interface IIfcElementarySurface : IIfcSurface
    {
        [EntityAttribute(1, EntityAttributeType.Class)] IIfcAxis2Placement3D Position { get; }
    }

    public interface IIfcPlane : IIfcElementarySurface { }

    public interface IIfcSweptSurface : IIfcSurface
    {
        [EntityAttribute(1, EntityAttributeType.Class)] IIfcProfileDef SweptCurve { get; }
        [EntityAttribute(2, EntityAttributeType.Class)] IIfcAxis2Placement3D Position { get; }
    }

    public interface IIfcSurfaceOfLinearExtrusion : IIfcSweptSurface
    {
        [EntityAttribute(3, EntityAttributeType.Class)] IIfcDirection ExtrudedDirection { get; }
        [EntityAttribute(4)] IfcLengthMeasure Depth { get; }
    }

    public interface IIfcSurfaceOfRevolution : IIfcSweptSurface
    {
        [EntityAttribute(3, EntityAttributeType.Class)] IIfcAxis1Placement AxisPosition { get; }
    }

    public interface IIfcPointOnCurve : IIfcPoint
    {
        [EntityAttribute(1, EntityAttributeType.Class)] IIfcCurve BasisCurve { get; }
        [EntityAttribute(2)] IfcParameterValue PointParameter { get; }
    }

    public interface IIfcPointOnSurface : IIfcPoint
    {
        [EntityAttribute(1, EntityAttributeType.Class)] IIfcSurface BasisSurface { get; }
        [EntityAttribute(2)] IfcParameterValue PointParameterU { get; }
        [EntityAttribute(3)] IfcParameterValue PointParameterV { get; }
    }
}

namespace Xbim.Ifc4.TopologyResource
{
    /// <summary>Stand-in for Xbim's concrete IfcEdge class (the stand-in's model makes interface proxies, never this class).</summary>
    public abstract class IfcEdge : Xbim.Ifc4.Interfaces.IIfcEdge
    {
        /// <summary>
        /// Xbim's IfcEdge is a concrete entity whose members are backed by its model; here every
        /// member is abstract, so the class can be used only through a subclass.
        /// </summary>
        public abstract int EntityLabel { get; }
        public abstract IModel Model { get; }
        public abstract ExpressType ExpressType { get; }
        public abstract Xbim.Ifc4.Interfaces.IIfcVertex EdgeStart { get; }
        public abstract Xbim.Ifc4.Interfaces.IIfcVertex EdgeEnd { get; }
    }
}
