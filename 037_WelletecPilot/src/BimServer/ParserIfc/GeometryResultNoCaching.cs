/*
 * Implements the same cache interface without storing anything: both overloads ignore the geometry
 * and call the factory every time.
 */
using System;
using Welletec.Pilot.Bim.ParserCore;
using Xbim.Ifc4.Interfaces;

namespace Welletec.Pilot.BimServer.ParserIfc
{
    class GeometryResultNoCaching : IGeometryResultCache
    {
        public BimGeometryResult GetOrCreate(IIfcFaceBasedSurfaceModel faceSet, Func<BimGeometryResult> create)
        {
            return create();
        }

        public BimGeometryResult GetOrCreate(IIfcConnectedFaceSet faceSet, Func<BimGeometryResult> create)
        {
            return create();
        }
    }
}
