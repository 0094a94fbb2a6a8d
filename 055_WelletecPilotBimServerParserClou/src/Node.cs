/*
 * Holds one node of an eight-way tree whose point positions and colors live in a shared
 * AardvarkPointCloudStore under the keys Name+"p" and Name+"c". SetPoints caches the data and
 * installs delegates that fetch it back. WritePoints also takes the next dataIndex from the store,
 * and ClearCachedPoints drops both entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aardvark.Base;

namespace Welletec.Pilot.BimServer.ParserCloudPoints;

internal class Node
{
    public Node()
    {
        Children = Enumerable.Repeat<Node>(null, 8).ToArray();
    }
    
    public string Name;
    public Node[] Children;
    public IEnumerable<(V3f, C4b)> Enumerator;
    public Func<IEnumerable<V3f>> PositionsEnumerator;
    public Func<IEnumerable<C4b>> ColorsEnumerator;
    public long EnumeratingPointsCount;

    public IEnumerable<V3f> Positions => PositionsEnumerator();
    public IEnumerable<C4b> Colors => ColorsEnumerator();


    /// <summary>
    /// A node is a leaf when all eight child slots are null.
    /// </summary>
    public bool IsLeaf => Children.Count(x => x == null) == 8;
    public AardvarkPointCloudStore Store;
    public V3d Min, Max;
    public double Spacing;
    
    public long DataSize = -1;
    public int ChunkId = -1;
    public int OffsetInChunk = -1;
    public int dataIndex = -1;
    public bool sampled;
    
    public long level()
    {
        // A three-character name gives level 2.
        return Name.Length - 1;
    }

    public void SetPoints(IEnumerable<V3f> positions, IEnumerable<C4b> colors)
    {
        // positions is enumerated here and again when it is cached, so a lazy sequence runs twice.
        EnumeratingPointsCount = positions.Count();
        string pKey = Name + "p";
        Store.Storage.Cache.Remove(pKey, false);
        Store.AddToCache(pKey, positions);
        PositionsEnumerator = () => Store.GetV3fEnumerable(pKey);
        
        string cKey = Name + "c";
        Store.Storage.Cache.Remove(cKey, false);
        Store.AddToCache(cKey, colors);
        ColorsEnumerator = () => Store.GetC4bEnumerable(cKey);
    }
    
    public void WritePoints(IEnumerable<V3f> positions, IEnumerable<C4b> colors)
    {
        SetPoints(positions, colors);
        // Takes the store's shared counter and advances it, so nodes written through one store get
        // consecutive indices. For example, 500 points with PointSize 16 give DataSize 8000.
        dataIndex = Store.dataIndex;
        Store.dataIndex++;
        DataSize = BimPointCloudParser.PointSize * EnumeratingPointsCount;
    }
    
    
    public void ClearCachedPoints()
    {
        if (Store?.Storage?.Cache == null)
            return;
        Store.Storage.Cache.Remove(Name + "p", false);
        Store.Storage.Cache.Remove(Name + "c", false);        
        // After this, Positions and Colors invoke null delegates until SetPoints runs again.
        PositionsEnumerator = null;
        ColorsEnumerator = null;
    }
}
