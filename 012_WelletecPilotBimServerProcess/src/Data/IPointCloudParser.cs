using System;

namespace Welletec.Pilot.BimServer.Process.Data
{
    /// <summary>
    /// Point cloud parser of the native converter: a LAZ file to the point cloud database.
    /// </summary>
    public interface IPointCloudParser : IDisposable
    {
        void ParseLazFile(string sourceFilePath, string targetFilePath, Guid sourceId, ProgressCallback progressCallback = null);
    }
}
