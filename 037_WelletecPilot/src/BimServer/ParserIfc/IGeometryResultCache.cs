/*
 * Declares a cache lookup keyed by a face-based surface model or connected face set, taking a
 * delegate that produces a BimGeometryResult.
 */
using System;
using Welletec.Pilot.Bim.ParserCore;
using Xbim.Ifc4.Interfaces;

namespace Welletec.Pilot.BimServer.ParserIfc
{
    public interface IGeometryResultCache
    {
        BimGeometryResult GetOrCreate(IIfcFaceBasedSurfaceModel faceSet, Func<BimGeometryResult> create);
        BimGeometryResult GetOrCreate(IIfcConnectedFaceSet faceSet, Func<BimGeometryResult> create);
    }
}
