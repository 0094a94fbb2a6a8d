/*
 * Disposable adapter that reads one model part's BIM database. It offers whole-content reads of
 * nodes, unique nodes, tessellations and attributes, range reads bounded by versionFrom and
 * versionTo, lookups of one item at a revision, a node count over a range, and node history.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimUtils.Database.BimReaders
{
    public interface IBimDatabaseReaderAdapter : IDisposable
    {
        IModelPartInfo ModelPartInfo { get; }

        IEnumerable<IfcNode> GetAllNodes();
        IEnumerable<IfcNode> GetAllUniqueNodes();
        IEnumerable<Tessellation> GetAllTessellations();
        IEnumerable<NodeAttributes> GetAllAttributes();
        IReadOnlyDictionary<Guid, ElementPropertySet[]> GetAllUniqueAttributes();

        IEnumerable<IfcNode> GetNodes(DateTime versionFrom, DateTime versionTo);
        /// <summary>
        /// The compare variant also takes a dictionary from Guid to Tessellation as context.
        /// </summary>
        IEnumerable<IfcNode> GetNodesToCompare(DateTime versionFrom, DateTime versionTo, Dictionary<Guid, Tessellation> contextTessellations);
        IEnumerable<Tessellation> GetTessellations(DateTime versionFrom, DateTime versionTo);
        IEnumerable<Tessellation> GetTessellationsToCompare(DateTime versionFrom, DateTime versionTo);

        Tessellation GetTessellation(Guid id, DateTime versionTo);
        ElementPropertySet[] GetNodeAttributes(Guid nodeId, DateTime revision);
        IfcNode GetNode(Guid nodeId, DateTime revision);
        int GetNodesCount(DateTime versionFrom, DateTime versionTo);
        /// <summary>
        /// latestTop defaults to Int32.MaxValue, so callers that pass no value set no smaller
        /// limit.
        /// </summary>
        IEnumerable<IfcNode> GetNodeHistory(Guid nodeId, DateTime versionFrom, int latestTop = Int32.MaxValue);

        bool CheckDisposed();
    }
}
