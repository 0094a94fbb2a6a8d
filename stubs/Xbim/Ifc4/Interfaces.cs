// Stand-in for Xbim.Ifc4.Interfaces (Xbim.Essentials): the IFC entity interfaces the project
// names, with the members it reads. No IFC model can be opened here, so no object implements
// them.
using System.Collections.Generic;

namespace Xbim.Ifc4.Interfaces
{
    public interface IIfcRepresentationItem : Xbim.Common.IPersistEntity { }

    public interface IIfcRepresentationContext : Xbim.Common.IPersistEntity { }

    public interface IIfcGeometricRepresentationContext : IIfcRepresentationContext
    {
        Xbim.Ifc4.MeasureResource.IfcReal? Precision { get; }
    }
    public interface IIfcTessellatedFaceSet : IIfcRepresentationItem { }
    public interface IIfcTriangulatedFaceSet : IIfcTessellatedFaceSet { }
    public interface IIfcPolygonalFaceSet : IIfcTessellatedFaceSet
    {
        IIfcCartesianPointList3D Coordinates { get; }
        Xbim.Common.IItemSet<IIfcIndexedPolygonalFace> Faces { get; }
        Xbim.Common.IItemSet<Xbim.Ifc4.MeasureResource.IfcPositiveInteger> PnIndex { get; }
        Xbim.Ifc4.MeasureResource.IfcBoolean? Closed { get; }
    }
    public interface IIfcShellBasedSurfaceModel : IIfcRepresentationItem { }
    public interface IIfcFacetedBrep : IIfcRepresentationItem { }

    public interface IIfcFaceBasedSurfaceModel : IIfcRepresentationItem
    {
        IEnumerable<IIfcConnectedFaceSet> FbsmFaces { get; }
    }

    public interface IIfcConnectedFaceSet : IIfcRepresentationItem
    {
        IEnumerable<IIfcFace> CfsFaces { get; }
    }

    public interface IIfcFace : IIfcRepresentationItem
    {
        IEnumerable<IIfcFaceBound> Bounds { get; }
    }

    public interface IIfcFaceBound : IIfcRepresentationItem
    {
        IIfcLoop Bound { get; }
        Xbim.Ifc4.MeasureResource.IfcBoolean Orientation { get; }
    }

    public interface IIfcLoop : IIfcRepresentationItem { }

    public interface IIfcPolyLoop : IIfcLoop
    {
        Xbim.Common.IItemSet<IIfcCartesianPoint> Polygon { get; }
    }

    public interface IIfcCartesianPoint : IIfcPoint, IIfcTrimmingSelect
    {
        Xbim.Common.IItemSet<Xbim.Ifc4.MeasureResource.IfcLengthMeasure> Coordinates { get; }
        double X { get; }
        double Y { get; }
        double Z { get; }
    }
}
