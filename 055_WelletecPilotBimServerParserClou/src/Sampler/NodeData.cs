/*
 * Scratch data per node for sampling, with one slot per child (eight in all) for positions, colors
 * and rejection counts, plus per-child acceptance flags and collected points. Only new NodeData()
 * allocates these; default(NodeData) leaves them null.
 */
using System.Collections.Generic;
using Aardvark.Base;
using Welletec.Pilot.Bim.ParserCore;

namespace Welletec.Pilot.BimServer.ParserCloudPoints.Sampler;

internal struct NodeData
{
    public NodeData()
    {
        childrensPositions = new IEnumerable<V3f>[8];
        childrensColors = new IEnumerable<C4b>[8];
        acceptedChildPointFlags = new List<bool[]>(8);
        numRejectedPerChild = new int[8];
        points = new List<Point>();
    }
    
    public IEnumerable<V3f>[] childrensPositions;
    public IEnumerable<C4b>[] childrensColors;
    
    public List<bool[]> acceptedChildPointFlags;
    public int[] numRejectedPerChild;
    public List<Point> points;

}
