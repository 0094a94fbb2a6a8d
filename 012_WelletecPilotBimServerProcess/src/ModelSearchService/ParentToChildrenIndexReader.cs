/*
 * Holds one ParentToChildrenReader per model part id and returns that part's parent-to-children
 * map, or null for an unknown id.
 */
namespace Welletec.Pilot.BimServer.Process.ModelSearchService;

using System.Collections.Concurrent;
using Welletec.Pilot.BimUtils.CollisionDetector;

public class ParentToChildrenIndexReader : IParentToChildrenIndexReader
{
    private readonly ConcurrentDictionary<Guid, ParentToChildrenReader> _indexes = new();

    public void AddIndex(Guid modelPartId, string modelPartIndexDir)
    {
        var reader = new ParentToChildrenReader(modelPartIndexDir);
        _indexes[modelPartId] = reader;
    }
    
    /// <summary>
    /// null means no index was added for this id. Repeated calls reuse the reader's cached map.
    /// </summary>
    public IReadOnlyDictionary<Guid, List<Guid>>? GetParentToChildrenHierarchy(Guid modelPartId)
    {
        if (_indexes.TryGetValue(modelPartId, out var reader))
        {
            return reader.Read();
        }

        return null;
    }

    public void Dispose()
    {
        foreach (var indexesValue in _indexes.Values)
        {
            indexesValue.Dispose();
        }
        _indexes.Clear();
    }
}
