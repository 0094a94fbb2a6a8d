/*
 * Writes IFC nodes, their attributes and tessellations for one model part into a SQLite file by
 * passing each call to a BimDatabaseWriterAdapter bound to the same connection. The constructor
 * creates or opens the file and records its version once. BeginTransaction lets callers group many
 * writes. A removal is stored as a null node at the given version.
 */
using Welletec.Pilot.BimUtils.Database.BimWriters;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;

namespace Welletec.Pilot.BimUtils.Database
{
    public class ModelPartDatabaseWriter : IModelPartDatabaseWriter, IDisposable
    {
        private readonly SQLiteConnection _connection;
        private readonly IBimDatabaseWriterAdapter _writerAdapter;
        private readonly long _version;

        public ModelPartDatabaseWriter(string filename, bool isNewFile = true)
        {
            var creator = new DatabaseCreator();
            _connection = creator.CreateModelPartDatabase(filename);

            if (isNewFile)
            {
                // New files are stamped with version 2. Passing true for an existing file also
                // overwrites its stored version with 2.
                creator.SetDatabaseVersion(_connection, 2);
            }

            _version = DatabaseCreator.GetDatabaseVersion(_connection);
            _writerAdapter = new BimDatabaseWriterAdapter(_connection);
        }

        public long GetDatabaseVersion()
        {
            return _version;
        }

        public DbTransaction BeginTransaction()
        {
            return _connection.BeginTransaction();
        }

        public void AddNode(IfcNode node, DateTime version)
        {
            // A node whose state is Removed is written with null data, the same as RemoveNodes
            // does.
            _writerAdapter.UpdateNode(node.Guid, version, node.ObjectState == IfcNodeState.Removed ? null : node);

            // Attributes are written only when the array is non-null and has at least one element.
            if (node.Attributes != null && node.Attributes.Any())
            {
                AddNodeAttributes(node.Guid, version, node.Attributes);
            }
        }

        public void AddNodeAttributes(Guid id, DateTime version, ElementPropertySet[] data)
        {
            _writerAdapter.UpdateNodeAttributes(id, version, data);
        }

        public void AddTessellation(Guid tessellationId, ModelMesh mesh, Guid objectId, DateTime version)
        {
            _writerAdapter.UpdateTessellation(tessellationId, objectId, version, mesh);
        }

        public void RemoveNodes(IEnumerable<Guid> ids, DateTime version)
        {
            foreach (var id in ids)
            {
                _writerAdapter.UpdateNode(id, version, null);
            }
        }

        public void Merge(string path)
        {
            _writerAdapter.Merge(path);
        }

        public void CreateIndexes()
        {
            _writerAdapter.CreateIndexes();
        }

        public DateTime GetLatestNodeVersion()
        {
            return _writerAdapter.GetLatestNodeVersion();
        }

        public void Dispose()
        {
            // The adapter is disposed before the connection it uses.
            _writerAdapter.Dispose();
            _connection.Dispose();
        }
    }
}
