/*
 * Treats a shell as unfit to be closed when its issues include boundary edges, inconsistent edge
 * orientation or T-shaped edges; other flags on their own do not count.
 */
namespace Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters.Types.IfcBrep
{
    public static class TopologyIssuesExtensions
    {
        public static bool HasSeriousIssuesForClosedShell(this ShellTopologyIssues topologyIssues)
        {
            return topologyIssues.HasFlag(ShellTopologyIssues.HasBoundaryEdges) 
                   || topologyIssues.HasFlag(ShellTopologyIssues.HasInconsistentEdgeOrientation)
                   || topologyIssues.HasFlag(ShellTopologyIssues.HasTShapedEdges);
        }
    }
}
