/*
 * Hands out a new parser on every call, one method for each source format: point cloud, IFC and
 * other 3D. Because of this, callers never share a parser instance.
 */
using Welletec.Pilot.Bim.ParserInterfaces;
using Welletec.Pilot.BimServer.ParserCloudPoints;
using Welletec.Pilot.Bim.ParserIfc;
using Welletec.Pilot.BimServer.ParserOther3D;

namespace Welletec.Pilot.BimServer.Process.FileProcessors
{
    public class BimParserFactory : IBimParserFactory
    {
        public IBimParser GetCloudPointParser() => new BimPointCloudParser();

        public IBimParser GetIfcParser() => new BimIfcParser();

        public IBimParser GetOther3DParser() => new BimOther3DParser();
    }
}
