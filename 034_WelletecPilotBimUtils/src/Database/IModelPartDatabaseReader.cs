/*
 * Disposable reader of one model part database that reports a database version and a reader
 * version. It matches the reader adapter's methods under similar names: whole-content reads, reads
 * bounded by versionFrom and versionTo, lookups at a revision, and node history.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimUtils.Database
{
    public interface IModelPartDatabaseReader : IDisposable
    {
        long GetDatabaseVersion();
        long GetDatabaseReaderVersion();

        IEnumerable<IfcNode> GetAllNodes();
        IEnumerable<IfcNode> GetAllUniqueNodes();
        IEnumerable<Tessellation> GetAllTessellations();
        IEnumerable<NodeAttributes> GetAllAttributes();
        IReadOnlyDictionary<Guid, ElementPropertySet[]> GetAllUniqueAttributes();

        IEnumerable<IfcNode> GetIfcNodesByVersion(DateTime versionFrom, DateTime versionTo);
        /// <summary>
        /// As with the adapter, comparing takes a dictionary from Guid to Tessellation as context.
        /// </summary>
        IEnumerable<IfcNode> GetIfcNodesToCompare(DateTime versionFrom, DateTime versionTo, Dictionary<Guid, Tessellation> contextTessellations);
        IEnumerable<Tessellation> GetTessellations(DateTime versionFrom, DateTime versionTo);
        IEnumerable<Tessellation> GetTessellationsToCompare(DateTime versionFrom, DateTime versionTo);

        Tessellation GetTessellation(Guid id, DateTime versionTo);
        ElementPropertySet[] GetIfcNodeAttributes(Guid nodeId, DateTime revision);
        IfcNode GetNode(Guid nodeId, DateTime revision);
        int GetNodesCount(DateTime versionFrom, DateTime versionTo);
        /// <summary>
        /// latestTop defaults to Int32.MaxValue.
        /// </summary>
        IEnumerable<IfcNode> GetNodeHistory(Guid nodeId, DateTime versionFrom, int latestTop = Int32.MaxValue);
    }
}
