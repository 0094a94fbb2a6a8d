// Stand-in for Xbim.Ifc4.Interfaces (Xbim.Essentials): the IFC entity interfaces the project
// names, with the members it reads. The stand-in's model (IfcStore) implements them for an IFC
// file's entities; a member without a schema position ([EntityAttribute]) reads empty.
using System.Collections.Generic;
using Xbim.Common.Metadata;

namespace Xbim.Ifc4.Interfaces
{
    public interface IIfcRepresentationItem : Xbim.Common.IPersistEntity { }

    public interface IIfcRepresentationContext : Xbim.Common.IPersistEntity
    {
        [EntityAttribute(1)] Xbim.Ifc4.MeasureResource.IfcLabel? ContextIdentifier { get; }
        [EntityAttribute(2)] Xbim.Ifc4.MeasureResource.IfcLabel? ContextType { get; }
    }

    public interface IIfcGeometricRepresentationContext : IIfcRepresentationContext
    {
        [EntityAttribute(3)] Xbim.Ifc4.MeasureResource.IfcDimensionCount CoordinateSpaceDimension { get; }
        [EntityAttribute(4)] Xbim.Ifc4.MeasureResource.IfcReal? Precision { get; }
        [EntityAttribute(5, EntityAttributeType.Class)] IIfcAxis2Placement WorldCoordinateSystem { get; }
        [EntityAttribute(6, EntityAttributeType.Class)] IIfcDirection TrueNorth { get; }
    }
    public interface IIfcTessellatedFaceSet : IIfcRepresentationItem { }
    public interface IIfcTriangulatedFaceSet : IIfcTessellatedFaceSet
    {
        [EntityAttribute(1, EntityAttributeType.Class)] IIfcCartesianPointList3D Coordinates { get; }
        [EntityAttribute(4, EntityAttributeType.List)] Xbim.Common.IItemSet<Xbim.Common.IItemSet<Xbim.Ifc4.MeasureResource.IfcPositiveInteger>> CoordIndex { get; }
        [EntityAttribute(5, EntityAttributeType.List)] Xbim.Common.IItemSet<Xbim.Ifc4.MeasureResource.IfcPositiveInteger> PnIndex { get; }
    }
    public interface IIfcPolygonalFaceSet : IIfcTessellatedFaceSet
    {
        [EntityAttribute(1, EntityAttributeType.Class)] IIfcCartesianPointList3D Coordinates { get; }
        [EntityAttribute(3, EntityAttributeType.List)] Xbim.Common.IItemSet<IIfcIndexedPolygonalFace> Faces { get; }
        [EntityAttribute(4, EntityAttributeType.List)] Xbim.Common.IItemSet<Xbim.Ifc4.MeasureResource.IfcPositiveInteger> PnIndex { get; }
        [EntityAttribute(2)] Xbim.Ifc4.MeasureResource.IfcBoolean? Closed { get; }
    }
    public interface IIfcShellBasedSurfaceModel : IIfcGeometricRepresentationItem
    {
        [EntityAttribute(1, EntityAttributeType.Set)] Xbim.Common.IItemSet<IIfcShell> SbsmBoundary { get; }
    }
    public interface IIfcFacetedBrep : IIfcManifoldSolidBrep { }

    /// <summary>
    /// This stub's interface extends IIfcRepresentationItem directly and returns FbsmFaces as a
    /// plain IEnumerable. Xbim's interface extends IIfcGeometricRepresentationItem and returns
    /// FbsmFaces as an IItemSet.
    /// </summary>
    public interface IIfcFaceBasedSurfaceModel : IIfcRepresentationItem
    {
        IEnumerable<IIfcConnectedFaceSet> FbsmFaces { get; }
    }

    public interface IIfcConnectedFaceSet : IIfcRepresentationItem
    {
        [EntityAttribute(1, EntityAttributeType.Set)] Xbim.Common.IItemSet<IIfcFace> CfsFaces { get; }
    }

    public interface IIfcFace : IIfcRepresentationItem
    {
        [EntityAttribute(1, EntityAttributeType.Set)] Xbim.Common.IItemSet<IIfcFaceBound> Bounds { get; }
    }

    public interface IIfcFaceBound : IIfcRepresentationItem
    {
        [EntityAttribute(1, EntityAttributeType.Class)] IIfcLoop Bound { get; }
        [EntityAttribute(2)] Xbim.Ifc4.MeasureResource.IfcBoolean Orientation { get; }
    }

    public interface IIfcLoop : IIfcRepresentationItem { }

    public interface IIfcPolyLoop : IIfcLoop
    {
        [EntityAttribute(1, EntityAttributeType.List)] Xbim.Common.IItemSet<IIfcCartesianPoint> Polygon { get; }
    }

    public interface IIfcCartesianPoint : IIfcPoint, IIfcTrimmingSelect
    {
        [EntityAttribute(1, EntityAttributeType.List)] Xbim.Common.IItemSet<Xbim.Ifc4.MeasureResource.IfcLengthMeasure> Coordinates { get; }
        [Xbim.Common.Step21.Derived("Coordinates", 0)] double X { get; }
        [Xbim.Common.Step21.Derived("Coordinates", 1)] double Y { get; }
        [Xbim.Common.Step21.Derived("Coordinates", 2)] double Z { get; }
    }
}
