/*
 * Pairs an IFC node id with an integer status, and the With methods allow either one to be set in
 * a call chain.
 */
namespace Welletec.Pilot.BimUtils
{
    public interface IBimModelCheckResult
    {
        IfcNodeId TargetNodeId { get; set; }
        int Status { get; set; }

        IBimModelCheckResult WithNodeId(IfcNodeId nodeId);
        IBimModelCheckResult WithStatus(int status);
    }
}
