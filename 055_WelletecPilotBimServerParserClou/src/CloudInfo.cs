/*
 * Plain value struct that carries the properties of one incoming point cloud file, such as bounds,
 * point count, chunk count and color and intensity flags, with no behavior.
 */
using Aardvark.Base;

namespace Welletec.Pilot.BimServer.ParserCloudPoints
{
    /// Structure for information of incoming files
    internal struct CloudInfo
    {
        public long numberOfPoints;
        public Box3d box;
        public V3d centerPosition;
        public int numberOfChunks;
        public bool hasColors;
        public bool hasIntensities;
        public ushort intensityRange;
        public string filePath;
        public double spacing;
        public double unitScale;
    }
}
