/*
 * Opens a model part database file and answers read queries on it through a reader adapter that
 * matches its version. The constructor gets a connection from
 * DatabaseCreator.CreateModelPartDatabase, reads the stored version, and asks BimDataReaderFactory
 * for an adapter, and this must finish before any query runs. The query methods pass their calls
 * to the adapter, and GetNodesCount first puts its two bounds in order. The reader owns both the
 * adapter and the connection and releases them in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using Welletec.Pilot.BimUtils.Database.BimReaders;

namespace Welletec.Pilot.BimUtils.Database
{
    public class ModelPartDatabaseReader : IModelPartDatabaseReader
    {
        private readonly SQLiteConnection _connection;
        private readonly IBimDatabaseReaderAdapter _readerAdapter;
        /// <summary>
        /// Holds the version as read from the database by DatabaseCreatorBase.GetDatabaseVersion.
        /// </summary>
        private readonly long _version;
        /// <summary>
        /// Holds the version the factory settled on. It differs from _version when a stored 0 turns
        /// out to have an attributes table, in which case it is 1.
        /// </summary>
        private readonly long _readerVersion;

        public ModelPartDatabaseReader(string filename, IModelPartInfo modelPartInfo)
        {
            var databaseAdapterFactory = new BimDataReaderFactory();
            var databaseCreator = new DatabaseCreator();
            
            _connection = databaseCreator.CreateModelPartDatabase(filename);
            _version = DatabaseCreatorBase.GetDatabaseVersion(_connection);
            // For any version other than 0, 1 or 2 the factory returns null, so the constructor
            // throws here. For example, stored version 3 throws with "version 3" in the message.
            _readerAdapter = databaseAdapterFactory.GetReader(_connection, _version, modelPartInfo, out _readerVersion)
                             ?? throw new InvalidOperationException($"Unexpected model part database version {_version}");
        }

        public long GetDatabaseVersion() => _version;

        public long GetDatabaseReaderVersion() => _readerVersion;        
        
        public IEnumerable<IfcNode> GetAllNodes()
        {
            return _readerAdapter.GetAllNodes();
        }

        public IEnumerable<IfcNode> GetAllUniqueNodes()
        {
            return _readerAdapter.GetAllUniqueNodes();
        }

        public IEnumerable<Tessellation> GetAllTessellations()
        {
            return _readerAdapter.GetAllTessellations();
        }

        public IEnumerable<NodeAttributes> GetAllAttributes()
        {
            return _readerAdapter.GetAllAttributes();
        }

        public IReadOnlyDictionary<Guid,ElementPropertySet[]> GetAllUniqueAttributes()
        {
            return _readerAdapter.GetAllUniqueAttributes();
        }

        /// <summary>
        /// Passes the version range on exactly as given, without the reordering that GetNodesCount
        /// applies.
        /// </summary>
        public IEnumerable<IfcNode> GetIfcNodesByVersion(DateTime versionFrom, DateTime versionTo)
        {
            return _readerAdapter.GetNodes(versionFrom, versionTo);
        }

        public IEnumerable<IfcNode> GetIfcNodesToCompare(DateTime versionFrom, DateTime versionTo, Dictionary<Guid, Tessellation> contextTessellations)
        {
            return _readerAdapter.GetNodesToCompare(versionFrom, versionTo, contextTessellations);
        }

        public ElementPropertySet[] GetIfcNodeAttributes(Guid nodeId, DateTime version)
        {
            return _readerAdapter.GetNodeAttributes(nodeId, version);
        }

        public IfcNode GetNode(Guid nodeId, DateTime version)
        {
            return _readerAdapter.GetNode(nodeId, version);
        }

        public IEnumerable<IfcNode> GetNodeHistory(Guid nodeId, DateTime versionFrom, int latestTop = int.MaxValue)
        {
            return _readerAdapter.GetNodeHistory(nodeId, versionFrom, latestTop);
        }
        
        /// <summary>
        /// Bounds are put in ascending order first. For example, from 10 and to 5 reach the adapter
        /// as (5, 10). Equal bounds take the first branch and reach it swapped, which gives the
        /// same values.
        /// </summary>
        public int GetNodesCount(DateTime versionFrom,DateTime versionTo)
        {
            if(versionFrom >= versionTo)
                return _readerAdapter.GetNodesCount(versionTo, versionFrom);
            
            return _readerAdapter.GetNodesCount(versionFrom, versionTo); 
        }

        public IEnumerable<Tessellation> GetTessellations(DateTime versionFrom, DateTime versionTo)
        {
            return _readerAdapter.GetTessellations(versionFrom, versionTo);
        }

        public IEnumerable<Tessellation> GetTessellationsToCompare(DateTime versionFrom, DateTime versionTo)
        {
            return _readerAdapter.GetTessellationsToCompare(versionFrom, versionTo);
        }

        public Tessellation GetTessellation(Guid id, DateTime versionTo)
        {
            return _readerAdapter.GetTessellation(id, versionTo);
        }

        /// <summary>
        /// The adapter is disposed before the connection it was built on.
        /// </summary>
        public void Dispose()
        {
            _readerAdapter.Dispose();
            _connection.Dispose();
        }
    }
}
