// Stand-in for Xbim.Ifc4.Interfaces (Xbim.Essentials): the IFC entity interfaces the project
// names. No IFC model can be opened here, so no object implements them.
namespace Xbim.Ifc4.Interfaces
{
    public interface IIfcRepresentationItem { }
    public interface IIfcTessellatedFaceSet : IIfcRepresentationItem { }
    public interface IIfcTriangulatedFaceSet : IIfcTessellatedFaceSet { }
    public interface IIfcPolygonalFaceSet : IIfcTessellatedFaceSet { }
    public interface IIfcFaceBasedSurfaceModel : IIfcRepresentationItem { }
    public interface IIfcShellBasedSurfaceModel : IIfcRepresentationItem { }
    public interface IIfcConnectedFaceSet : IIfcRepresentationItem { }
    public interface IIfcFacetedBrep : IIfcRepresentationItem { }
}
