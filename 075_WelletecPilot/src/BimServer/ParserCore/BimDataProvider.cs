using Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.BimServer.ParserCore
{
    /// <summary>
    /// The storages a parser writes into: the model database (objects, tessellations), the solid
    /// database, or the point cloud storage; the file processor sets the ones its parser needs.
    /// </summary>
    public class BimDataProvider
    {
        public IBimObjectStorage BimObjectStorage { get; private set; }

        public IBimSolidStorage BimSolidStorage { get; private set; }

        public IPointCloudStorage PointCloudStorage { get; private set; }

        public BimDataProvider WithBMStorage(IBimObjectStorage storage)
        {
            BimObjectStorage = storage;
            return this;
        }

        public BimDataProvider WithSLDBMStorage(IBimSolidStorage storage)
        {
            BimSolidStorage = storage;
            return this;
        }

        public BimDataProvider WithPointCloudStorage(IPointCloudStorage storage)
        {
            PointCloudStorage = storage;
            return this;
        }
    }
}
