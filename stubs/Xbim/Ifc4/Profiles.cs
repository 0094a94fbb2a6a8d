// Stand-in for Xbim.Ifc4.Interfaces (Xbim.Essentials): the IFC profile definitions, CSG primitives
// and topology entities (vertices, edges) with the members the project reads. The stand-in's model
// (IfcStore) implements them for an IFC file's entities; their members carry no schema position
// ([EntityAttribute]) yet and read empty (they only feed the kernel, which is not here).
using Xbim.Common;
using Xbim.Ifc4.MeasureResource;
using Xbim.Common.Metadata;

namespace Xbim.Ifc4.Interfaces
{
    public enum IfcProfileTypeEnum { CURVE, AREA }

    /// <summary>
    /// Xbim's own IIfcProfileDef also exposes the inverse sets HasExternalReference and
    /// HasProperties, which this stub leaves out.
    /// </summary>
    public interface IIfcProfileDef : IPersistEntity
    {
        IfcProfileTypeEnum ProfileType { get; }
        IfcLabel? ProfileName { get; }
    }

    public interface IIfcArbitraryClosedProfileDef : IIfcProfileDef { IIfcCurve OuterCurve { get; } }
    public interface IIfcArbitraryProfileDefWithVoids : IIfcArbitraryClosedProfileDef { IItemSet<IIfcCurve> InnerCurves { get; } }
    public interface IIfcArbitraryOpenProfileDef : IIfcProfileDef { IIfcBoundedCurve Curve { get; } }
    public interface IIfcCenterLineProfileDef : IIfcArbitraryOpenProfileDef { IfcPositiveLengthMeasure Thickness { get; } }

    public interface IIfcParameterizedProfileDef : IIfcProfileDef { IIfcAxis2Placement2D Position { get; } }

    public interface IIfcRectangleProfileDef : IIfcParameterizedProfileDef
    {
        IfcPositiveLengthMeasure XDim { get; }
        IfcPositiveLengthMeasure YDim { get; }
    }

    public interface IIfcRectangleHollowProfileDef : IIfcRectangleProfileDef
    {
        IfcPositiveLengthMeasure WallThickness { get; }
        IfcNonNegativeLengthMeasure? InnerFilletRadius { get; }
        IfcNonNegativeLengthMeasure? OuterFilletRadius { get; }
    }

    public interface IIfcRoundedRectangleProfileDef : IIfcRectangleProfileDef { IfcPositiveLengthMeasure RoundingRadius { get; } }

    public interface IIfcCircleProfileDef : IIfcParameterizedProfileDef { IfcPositiveLengthMeasure Radius { get; } }
    public interface IIfcCircleHollowProfileDef : IIfcCircleProfileDef { IfcPositiveLengthMeasure WallThickness { get; } }

    public interface IIfcEllipseProfileDef : IIfcParameterizedProfileDef
    {
        IfcPositiveLengthMeasure SemiAxis1 { get; }
        IfcPositiveLengthMeasure SemiAxis2 { get; }
    }

    public interface IIfcIShapeProfileDef : IIfcParameterizedProfileDef
    {
        IfcPositiveLengthMeasure OverallWidth { get; }
        IfcPositiveLengthMeasure OverallDepth { get; }
        IfcPositiveLengthMeasure WebThickness { get; }
        IfcPositiveLengthMeasure FlangeThickness { get; }
        IfcNonNegativeLengthMeasure? FilletRadius { get; }
        IfcNonNegativeLengthMeasure? FlangeEdgeRadius { get; }
        IfcPlaneAngleMeasure? FlangeSlope { get; }
    }

    public interface IIfcAsymmetricIShapeProfileDef : IIfcParameterizedProfileDef
    {
        IfcPositiveLengthMeasure BottomFlangeWidth { get; }
        IfcPositiveLengthMeasure OverallDepth { get; }
        IfcPositiveLengthMeasure WebThickness { get; }
        IfcPositiveLengthMeasure BottomFlangeThickness { get; }
        IfcNonNegativeLengthMeasure? BottomFlangeFilletRadius { get; }
        IfcPositiveLengthMeasure TopFlangeWidth { get; }
        IfcPositiveLengthMeasure? TopFlangeThickness { get; }
        IfcNonNegativeLengthMeasure? TopFlangeFilletRadius { get; }
        IfcNonNegativeLengthMeasure? BottomFlangeEdgeRadius { get; }
        IfcPlaneAngleMeasure? BottomFlangeSlope { get; }
        IfcNonNegativeLengthMeasure? TopFlangeEdgeRadius { get; }
        IfcPlaneAngleMeasure? TopFlangeSlope { get; }
    }

    public interface IIfcLShapeProfileDef : IIfcParameterizedProfileDef
    {
        IfcPositiveLengthMeasure Depth { get; }
        IfcPositiveLengthMeasure? Width { get; }
        IfcPositiveLengthMeasure Thickness { get; }
        IfcNonNegativeLengthMeasure? FilletRadius { get; }
        IfcNonNegativeLengthMeasure? EdgeRadius { get; }
        IfcPlaneAngleMeasure? LegSlope { get; }
    }

    public interface IIfcUShapeProfileDef : IIfcParameterizedProfileDef
    {
        IfcPositiveLengthMeasure Depth { get; }
        IfcPositiveLengthMeasure FlangeWidth { get; }
        IfcPositiveLengthMeasure WebThickness { get; }
        IfcPositiveLengthMeasure FlangeThickness { get; }
        IfcNonNegativeLengthMeasure? FilletRadius { get; }
        IfcNonNegativeLengthMeasure? EdgeRadius { get; }
        IfcPlaneAngleMeasure? FlangeSlope { get; }
    }

    public interface IIfcCShapeProfileDef : IIfcParameterizedProfileDef
    {
        IfcPositiveLengthMeasure Depth { get; }
        IfcPositiveLengthMeasure Width { get; }
        IfcPositiveLengthMeasure WallThickness { get; }
        IfcPositiveLengthMeasure Girth { get; }
        IfcNonNegativeLengthMeasure? InternalFilletRadius { get; }
    }

    public interface IIfcZShapeProfileDef : IIfcParameterizedProfileDef
    {
        IfcPositiveLengthMeasure Depth { get; }
        IfcPositiveLengthMeasure FlangeWidth { get; }
        IfcPositiveLengthMeasure WebThickness { get; }
        IfcPositiveLengthMeasure FlangeThickness { get; }
        IfcNonNegativeLengthMeasure? FilletRadius { get; }
        IfcNonNegativeLengthMeasure? EdgeRadius { get; }
    }

    public interface IIfcTShapeProfileDef : IIfcParameterizedProfileDef
    {
        IfcPositiveLengthMeasure Depth { get; }
        IfcPositiveLengthMeasure FlangeWidth { get; }
        IfcPositiveLengthMeasure WebThickness { get; }
        IfcPositiveLengthMeasure FlangeThickness { get; }
        IfcNonNegativeLengthMeasure? FilletRadius { get; }
        IfcNonNegativeLengthMeasure? FlangeEdgeRadius { get; }
        IfcNonNegativeLengthMeasure? WebEdgeRadius { get; }
        IfcPlaneAngleMeasure? WebSlope { get; }
        IfcPlaneAngleMeasure? FlangeSlope { get; }
    }

    public interface IIfcTrapeziumProfileDef : IIfcParameterizedProfileDef
    {
        IfcPositiveLengthMeasure BottomXDim { get; }
        IfcPositiveLengthMeasure TopXDim { get; }
        IfcPositiveLengthMeasure YDim { get; }
        IfcLengthMeasure TopXOffset { get; }
    }

    public interface IIfcDerivedProfileDef : IIfcProfileDef
    {
        IIfcProfileDef ParentProfile { get; }
        IIfcCartesianTransformationOperator2D Operator { get; }
        IfcLabel? Label { get; }
    }

    public interface IIfcMirroredProfileDef : IIfcDerivedProfileDef { }

    public interface IIfcCompositeProfileDef : IIfcProfileDef
    {
        IItemSet<IIfcProfileDef> Profiles { get; }
        IfcLabel? Label { get; }
    }

    public interface IIfcCsgPrimitive3D : IIfcGeometricRepresentationItem { IIfcAxis2Placement3D Position { get; } }

    public interface IIfcBlock : IIfcCsgPrimitive3D
    {
        IfcPositiveLengthMeasure XLength { get; }
        IfcPositiveLengthMeasure YLength { get; }
        IfcPositiveLengthMeasure ZLength { get; }
    }

    public interface IIfcRectangularPyramid : IIfcCsgPrimitive3D
    {
        IfcPositiveLengthMeasure XLength { get; }
        IfcPositiveLengthMeasure YLength { get; }
        IfcPositiveLengthMeasure Height { get; }
    }

    public interface IIfcRightCircularCone : IIfcCsgPrimitive3D
    {
        IfcPositiveLengthMeasure Height { get; }
        IfcPositiveLengthMeasure BottomRadius { get; }
    }

    public interface IIfcRightCircularCylinder : IIfcCsgPrimitive3D
    {
        IfcPositiveLengthMeasure Height { get; }
        IfcPositiveLengthMeasure Radius { get; }
    }

    public interface IIfcSphere : IIfcCsgPrimitive3D { IfcPositiveLengthMeasure Radius { get; } }

    public interface IIfcBoundingBox : IIfcGeometricRepresentationItem
    {
        IIfcCartesianPoint Corner { get; }
        IfcPositiveLengthMeasure XDim { get; }
        IfcPositiveLengthMeasure YDim { get; }
        IfcPositiveLengthMeasure ZDim { get; }
    }

    public interface IIfcTopologicalRepresentationItem : IIfcRepresentationItem { }
    public interface IIfcPoint : IIfcGeometricRepresentationItem { }
    public interface IIfcVertex : IIfcTopologicalRepresentationItem { }
    public interface IIfcVertexPoint : IIfcVertex { IIfcPoint VertexGeometry { get; } }

    public interface IIfcEdge : IIfcTopologicalRepresentationItem
    {
        IIfcVertex EdgeStart { get; }
        IIfcVertex EdgeEnd { get; }
    }

    public interface IIfcOrientedEdge : IIfcEdge
    {
        IIfcEdge EdgeElement { get; }
        IfcBoolean Orientation { get; }
    }

    public interface IIfcEdgeCurve : IIfcEdge
    {
        IIfcCurve EdgeGeometry { get; }
        IfcBoolean SameSense { get; }
    }

    public interface IIfcSubedge : IIfcEdge { IIfcEdge ParentEdge { get; } }
}

namespace Xbim.Ifc4.Interfaces
{
    public interface IIfcSurface : IIfcGeometricRepresentationItem { }
    public interface IIfcFaceOuterBound : IIfcFaceBound { }
    public interface IIfcEdgeLoop : IIfcLoop { IItemSet<IIfcOrientedEdge> EdgeList { get; } }
    public interface IIfcVertexLoop : IIfcLoop { IIfcVertex LoopVertex { get; } }
    public interface IIfcFaceSurface : IIfcFace { IIfcSurface FaceSurface { get; } IfcBoolean SameSense { get; } }
    public interface IIfcAdvancedFace : IIfcFaceSurface { }
    public interface IIfcClosedShell : IIfcConnectedFaceSet, IIfcShell { }
    public interface IIfcManifoldSolidBrep : IIfcSolidModel { [Xbim.Common.Metadata.EntityAttribute(1, Xbim.Common.Metadata.EntityAttributeType.Class)] IIfcClosedShell Outer { get; } }
    public interface IIfcAdvancedBrep : IIfcManifoldSolidBrep { }
    public interface IIfcAdvancedBrepWithVoids : IIfcAdvancedBrep { IItemSet<IIfcClosedShell> Voids { get; } }
    public interface IIfcIndexedPolygonalFace : IIfcTessellatedItem { [EntityAttribute(1, EntityAttributeType.List)] IItemSet<IfcPositiveInteger> CoordIndex { get; } }
    public interface IIfcIndexedPolygonalFaceWithVoids : IIfcIndexedPolygonalFace { IItemSet<IItemSet<IfcPositiveInteger>> InnerCoordIndices { get; } }
    public interface IIfcTessellatedItem : IIfcGeometricRepresentationItem { }
}
