// Stand-in for Xbim.Ifc4.Interfaces (Xbim.Essentials): the IFC entity interfaces the project
// names, with the members it reads. No IFC model can be opened here, so no object implements
// them.
using System.Collections.Generic;

namespace Xbim.Ifc4.Interfaces
{
    public interface IIfcRepresentationItem { }

    public interface IIfcRepresentationContext : Xbim.Common.IPersistEntity { }
    public interface IIfcTessellatedFaceSet : IIfcRepresentationItem { }
    public interface IIfcTriangulatedFaceSet : IIfcTessellatedFaceSet { }
    public interface IIfcPolygonalFaceSet : IIfcTessellatedFaceSet { }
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
    }

    public interface IIfcLoop : IIfcRepresentationItem { }

    public interface IIfcPolyLoop : IIfcLoop
    {
        IEnumerable<IIfcCartesianPoint> Polygon { get; }
    }

    public interface IIfcCartesianPoint : IIfcRepresentationItem
    {
        double X { get; }
        double Y { get; }
        double Z { get; }
    }
}
