/*
 * Kinds of server processing, with explicit values; 4 is skipped.
 */
namespace Welletec.Pilot.BimServer.Process
{
    internal enum ProcessType
    {
        Create = 1,
        Update = 2,
        Rebuild = 3,
        CollisionsDetection = 5,
        BimModelCheck = 6,
        UpdateMetadata = 7
    }
}
