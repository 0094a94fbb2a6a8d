using System;
using System.Collections.Generic;
using System.Data.Common;
using Welletec.Pilot.BimServer.Process.ObjectCreate;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Database;

namespace Welletec.Pilot.BimServer.Process.Data.BimObjectStorage
{
    /// <summary>
    /// The model part database (".bm") a parser fills: nodes, their attributes and tessellations are
    /// written through 034's ModelPartDatabaseWriter, every row stamped with the revision
    /// BmTimestamp; the model attributes stay in memory for the model part.
    /// </summary>
    public class BimObjectStorage : BimAttributesProvider, IBimObjectStorage
    {
        private readonly ModelPartDatabaseWriter _writer;
        private DbTransaction _transaction;

        public BimObjectStorage(string path, DateTime timeStamp, bool isNewFile = true)
        {
            _writer = new ModelPartDatabaseWriter(path, isNewFile);
            BmTimestamp = timeStamp;
        }

        public DateTime BmTimestamp { get; }

        public bool Canceled { get; set; }

        public void InitTransaction()
        {
            _transaction = _writer.BeginTransaction();
        }

        public void AddObject(IfcNode node)
        {
            _writer.AddNode(node, BmTimestamp);
        }

        public void ModifyObject(IfcNode node)
        {
            _writer.AddNode(node, BmTimestamp);
        }

        public void RemoveObjects(IEnumerable<Guid> ids)
        {
            _writer.RemoveNodes(ids, BmTimestamp);
        }

        public void AddTessellation(Guid id, Guid objectId, ModelMesh mesh)
        {
            _writer.AddTessellation(id, mesh, objectId, BmTimestamp);
        }

        /// <summary>
        /// A cancelled storage rolls its rows back; otherwise they are committed and indexed.
        /// </summary>
        public void Dispose()
        {
            if (_transaction != null)
            {
                if (Canceled)
                    _transaction.Rollback();
                else
                    _transaction.Commit();
                _transaction.Dispose();
                _transaction = null;
            }
            if (!Canceled)
                _writer.CreateIndexes();
            _writer.Dispose();
        }
    }
}
