using System;
using System.Collections.Generic;
using System.Linq;
using Aardvark.Base;

namespace Welletec.Pilot.BimServer.ParserCloudPoints;

/// <summary>
/// A node of the point cloud's level-of-detail octree. Its name is the path from the root, one
/// octant digit (0-7) a level after the root's "r". Its points are either still to be read
/// (Enumerator, while the hierarchy is built) or kept in the store under its name (SetPoints);
/// Positions and Colors read them back once, in the same order.
/// </summary>
internal class Node<T>
{
    public Node()
    {
        Children = new Node<T>[8];
    }

    public string Name;
    public Node<T>[] Children;
    public IEnumerable<(V3f, T)> Enumerator;
    public long EnumeratingPointsCount;
    public AardvarkPointCloudStore<T> Store;
    public V3d Min, Max;

    /// <summary>Bytes of the node's points in the output (set when the points are quantized).</summary>
    public long DataSize = -1;
    public int ChunkId = -1;
    public int OffsetInChunk = -1;

    public bool IsLeaf => Children.All(x => x == null);

    public IEnumerable<V3f> Positions => Store.GetEnumerablePositions(Name + "p") ?? Enumerable.Empty<V3f>();

    public IEnumerable<T> Colors => Store.GetEnumerableColors(Name + "c") ?? Enumerable.Empty<T>();

    public long level() => Name.Length - 1;

    /// <summary>Keeps the node's points in the store, replacing any it had.</summary>
    public void SetPoints(IEnumerable<V3f> positions, IEnumerable<T> colors)
    {
        var positionList = positions as IReadOnlyCollection<V3f> ?? positions.ToList();
        EnumeratingPointsCount = positionList.Count;
        Store.Remove(Name + "p", false);
        Store.SetEnumerablePositions(Name + "p", positionList);
        Store.Remove(Name + "c", false);
        Store.SetEnumerableColors(Name + "c", colors);
    }
}
