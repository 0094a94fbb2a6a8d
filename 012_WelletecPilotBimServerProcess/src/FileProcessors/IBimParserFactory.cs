/*
 * Provides parsers for IFC files, other 3D formats and point clouds.
 */
using Welletec.Pilot.Bim.ParserInterfaces;

namespace Welletec.Pilot.BimServer.Process.FileProcessors
{
    internal interface IBimParserFactory
    {
        IBimParser GetIfcParser();
        IBimParser GetOther3DParser();
        IBimParser GetCloudPointParser();
    }
}
