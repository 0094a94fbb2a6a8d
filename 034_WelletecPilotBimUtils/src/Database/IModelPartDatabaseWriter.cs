/*
 * Disposable writer for a model part database. Inside a transaction it adds nodes, attributes and
 * tessellations at a revision and removes node ids at a revision. It also merges a path, creates
 * indexes, and reports the database version and latest node version.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Welletec.Pilot.BimUtils.Database
{
    public interface IModelPartDatabaseWriter : IDisposable
    {
        long GetDatabaseVersion();
        DbTransaction BeginTransaction();
        void AddNode(IfcNode node, DateTime revision);
        void AddNodeAttributes(Guid id, DateTime revision, ElementPropertySet[] data);
        void AddTessellation(Guid tessellationId, ModelMesh mesh, Guid objectId, DateTime revision);
        void RemoveNodes(IEnumerable<Guid> ids, DateTime revision);
        void Merge(string path);
        DateTime GetLatestNodeVersion();
        void CreateIndexes();
    }
}
