/*
 * Keeps one ModelPartNodeInfoReader per model part id in a concurrent dictionary. It collects node
 * info for the requested parts or for all registered parts. Removing or disposing releases the
 * readers' database connections.
 */
namespace Welletec.Pilot.BimServer.Process.ModelSearchService;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Collections.Concurrent;
using Welletec.Pilot.BimUtils.BimModelChecker;

public class NodeInfoIndexReader : INodeInfoIndexReader
{
    private readonly ConcurrentDictionary<Guid, ModelPartNodeInfoReader> _indexes = new();

    /// <summary>
    /// The path must point to an existing database file, otherwise the reader constructor throws.
    /// An id that is already present gets the new reader.
    /// </summary>
    public void AddIndex(Guid modelPartId, string modelPartIndexDir)
    {
        var reader = new ModelPartNodeInfoReader(modelPartIndexDir);
        _indexes[modelPartId] = reader;
    }

    public void RemoveIndex(Guid modelPartId)
    {
        if (_indexes.TryRemove(modelPartId, out var reader))
        {
            reader.Dispose();
        }
    }

    /// <summary>
    /// A null list means every registered part. An unregistered id in the list throws
    /// KeyNotFoundException from the indexer. Every call queries the databases again.
    /// </summary>
    public Dictionary<Guid, NodeInfoCollection> GetInfo(List<Guid>? modelParts = null)
    {
        var nodeInfoCollections = new Dictionary<Guid, NodeInfoCollection>();
        var modelPartIds = modelParts ?? _indexes.Keys.ToList();

        foreach (var modelPartId in modelPartIds)
        {
            nodeInfoCollections[modelPartId] = _indexes[modelPartId].GetNodeInfo();
        }

        return nodeInfoCollections;
    }

    public void Dispose()
    {
        foreach (var (_, modelPartNodeInfoReader) in _indexes)
        {
            modelPartNodeInfoReader.Dispose();
        }
        _indexes.Clear();
    }
}
