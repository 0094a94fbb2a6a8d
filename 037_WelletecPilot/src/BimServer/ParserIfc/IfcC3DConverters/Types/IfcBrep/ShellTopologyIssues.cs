/*
 * Bit flags for shell topology problems; each is a distinct power of two, so several combine with
 * OR.
 */
using System;

namespace Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters.Types.IfcBrep
{
    [Flags]
    public enum ShellTopologyIssues
    {
        None = 0,
        HasBoundaryEdges = 1 << 0 ,
        HasInconsistentEdgeOrientation = 1 << 1 ,
        HasTShapedEdges = 1 << 2,
        EulerCharacteristicIsOdd = 1 << 3 
    }
}
