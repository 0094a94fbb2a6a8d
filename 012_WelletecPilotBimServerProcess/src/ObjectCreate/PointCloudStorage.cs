/*
 * Forwards point-cloud hierarchy nodes, point blobs and metadata to a PointCloudWriter opened on
 * the given path, and inherits attribute collection from BimAttributesProvider. A transaction
 * started by InitTransaction is committed only in Dispose, just before the writer is closed.
 */
using System.Data.Common;
using Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.BimServer.Process.ObjectCreate
{
    public class PointCloudStorage : BimAttributesProvider, IPointCloudStorage
    {
        private readonly PointCloudWriter _writer;
        private DbTransaction _transaction;

        public PointCloudStorage(string path)
        {
            _writer = new PointCloudWriter(path);
        }

        public void Dispose()
        {
            // If InitTransaction was never called there is nothing to commit, and SQLite will have
            // committed each insert on its own.
            if (_transaction != null)
            {
                _transaction.Commit();
                _transaction.Dispose();
            }

            // Closing comes after the commit because the transaction needs the open connection.
            _writer?.Dispose();
        }

        public bool Canceled { get; set; }

        public void InitTransaction()
        {
            _transaction = _writer.BeginTransaction();
        }

        public void AddNodeToHierarchy(int index, int dataIndex, byte type, byte mask, int numPoints, long offset,
            long size, double xMin,
            double yMin, double zMin, double xMax, double yMax, double zMax)
        {
            _writer.AddNodeToHierarchy(index, dataIndex, type, mask, numPoints, offset, size, xMin, yMin, zMin, xMax,
                yMax, zMax);
        }

        public void AddPointsDataForNode(int dataIndex, byte[] data)
        {
            _writer.AddPointsDataForNode(dataIndex, data);
        }

        public void AddMetadata(string name, string value)
        {
            _writer.AddMetadata(name, value);
        }
    }
}
