/*
 * Disposable writer adapter that updates nodes, attributes and tessellations at a revision, merges
 * a path, creates indexes and reads the latest node version.
 */
using System;

namespace Welletec.Pilot.BimUtils.Database.BimWriters
{
    public interface IBimDatabaseWriterAdapter : IDisposable
    {
        void UpdateNode(Guid nodeId, DateTime version, IfcNode node);
        void UpdateNodeAttributes(Guid id, DateTime revision, ElementPropertySet[] data);
        void UpdateTessellation(Guid tessellationId, Guid objectId, DateTime revision, ModelMesh mesh);
        void Merge(string path);
        void CreateIndexes();
        DateTime GetLatestNodeVersion();
    }
}
