namespace Welletec.Pilot.BimServer.ParserCloudPoints
{
    /// <summary>
    /// A node of the level-of-detail tree proposed from a count pyramid: its cell (x, y, z) at its
    /// level, its name (one octant digit a level, "" for the root), its first cell on the finest
    /// level (index_p1), the number of points before it on its level (indexStart) and its points.
    /// </summary>
    internal sealed class NodeCandidate
    {
        public string name = string.Empty;
        public long level;
        public long x;
        public long y;
        public long z;
        public ulong index_p1;
        public long indexStart;
        public long numPoints;
    }
}
