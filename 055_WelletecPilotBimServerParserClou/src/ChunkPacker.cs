/*
 * Splits a list of nodes into byte-bounded chunks and records which chunk and offset each node
 * lands in. Pack first derives level thresholds from the deepest node level, then ChoosePackLevel
 * tries each candidate name-prefix length. For each length, DryRunStats simulates the packing
 * without touching any node, and a penalty score is built from group and chunk statistics.
 * PackWithLevel then runs the same grouping and splitting rules for real at the chosen length. It
 * fills Chunks and writes ChunkId and OffsetInChunk onto each node. The instance keeps its results
 * and thresholds until the next Pack call.
 */
using System.Linq;

namespace Welletec.Pilot.BimServer.ParserCloudPoints
{
  internal sealed class ChunkPacker
  {
    /// <summary>
    /// Region key shared by every node whose level is below the pack level or below the mid
    /// threshold, so shallow nodes are packed together instead of by name prefix.
    /// </summary>
    public const string CoarseRegionKey = "__COARSE__";
    public const int BandWidthLevels = 2;

    private readonly ChunkPackConfig _cfg;
    private readonly System.Collections.Generic.List<ChunkRecord> _chunks = new();
    /// <summary>
    /// One entry per pack level tried by ChoosePackLevel, added from the highest level down;
    /// cleared at the start of each Pack.
    /// </summary>
    private readonly System.Collections.Generic.List<GroupEval> _groupEvals = new();

    public System.Collections.Generic.IReadOnlyList<ChunkRecord> Chunks => _chunks;

    /// <summary>
    /// Assigned only when Pack gets a non-empty list; a null or empty list returns early and leaves
    /// the values from the previous call.
    /// </summary>
    public int EffectivePackLevel { get; private set; }
    public int EffectiveNearLevelMin { get; private set; }
    public int EffectiveMidLevelMin { get; private set; }

    public System.Collections.Generic.IReadOnlyList<GroupEval> GroupEvaluations => _groupEvals;

    public ChunkPacker(ChunkPackConfig cfg)
    {
      _cfg = cfg;
    }

    /// <summary>
    /// Example: name "01234" with packLevel 2 gives "012"; a name shorter than packLevel + 1 is
    /// returned whole.
    /// </summary>
    private static string Prefix(string name, int packLevel)
    {
      // prefix длиной (packLevel+1) символов (если есть)
      var len = System.Math.Min(name.Length, packLevel + 1);
      return name.Substring(0, len);
    }

    /// <summary>
    /// Example: with two levels per band, levels 4 and 5 map to band 2 and level 6 to band 3.
    /// </summary>
    private static int GetBandId(int level)
    {
      return level / BandWidthLevels;
    }

    public void Pack<T>(System.Collections.Generic.IReadOnlyList<Node<T>> nodes)
    {
      _chunks.Clear();
      _groupEvals.Clear();

      if (nodes == null || nodes.Count == 0)
      {
        return;
      }

      foreach (var node in nodes)
      {
        // Negative sizes are rejected before any scoring, because chunk sizes are built by summing
        // DataSize values.
        if (node.DataSize < 0)
        {
          throw new System.Exception($"Node {node.Name} has invalid DataSize={node.DataSize}.");
        }
      }

      var maxNameLen = nodes.Max(n => n.Name?.Length ?? 0);
      var maxLevel = nodes.Max(n => (int)n.level());
      // The thresholds must be stored before ChoosePackLevel runs, because DryRunStats and
      // TargetBytesForLevel read them through the Effective properties.
      var effectiveThresholds = _cfg.GetEffectiveLevelThresholds(maxLevel);
      EffectiveNearLevelMin = effectiveThresholds.nearLevelMin;
      EffectiveMidLevelMin = effectiveThresholds.midLevelMin;

      EffectivePackLevel = ChoosePackLevel(nodes, maxNameLen, maxLevel);
      PackWithLevel(nodes, EffectivePackLevel);
    }

    private int ChoosePackLevel<T>(System.Collections.Generic.IReadOnlyList<Node<T>> nodes, int maxNameLen, int maxLevel)
    {
      // The highest candidate is capped by the config and by the longest name, since a prefix
      // cannot exceed the name; e.g. a longest name of 6 characters allows at most level 5.
      var upper = System.Math.Min(_cfg.MaxPackLevel, System.Math.Max(0, maxNameLen - 1));

      // Deep trees (max level 8 or more) are not packed below level 3. If the upper bound is lower
      // than that, the floor drops to it, clamped at zero, so at least one level is still tried.
      var minLevel = maxLevel >= 8 ? 3 : 2;
      if (upper < minLevel)
      {
        minLevel = System.Math.Max(0, upper);
      }

      var totalBytes = nodes.Sum(n => n.DataSize);
      var nodeCount = nodes.Count;
      var chosenLevel = System.Math.Max(minLevel, 0);
      var bestScore = double.PositiveInfinity;

      // Candidates run from the longest prefix down, and only a strictly lower score replaces the
      // current choice.
      for (var lvl = upper; lvl >= minLevel; lvl--)
      {
        var groups = nodes
          .GroupBy(n => Prefix(n.Name, lvl))
          .ToList();

        var groupCount = groups.Count;
        var avgGroupBytes = (double)totalBytes / System.Math.Max(1, groupCount);
        var singleNodeGroups = groups.Count(g => g.Count() == 1);
        var singleNodeFraction = (double)singleNodeGroups / System.Math.Max(1, groupCount);
        var groupPerNodeFraction = (double)groupCount / System.Math.Max(1, nodeCount);

        _groupEvals.Add(new GroupEval
        {
          PackLevel = lvl,
          GroupCount = groupCount,
          AvgGroupBytes = avgGroupBytes,
          SingleNodeGroups = singleNodeGroups,
          SingleNodeFraction = singleNodeFraction,
          GroupsPerNodeFraction = groupPerNodeFraction,
        });

        var dryRunStats = DryRunStats(nodes, lvl);

        // Lower is better. For example, a single-node group fraction of 0.5 adds 3.0 and a
        // groups-per-node ratio of 0.2 adds 0.6. Further terms penalise small groups, few regions,
        // many chunks per region and chunks larger than the far target.
        var score = 0.0;
        score += singleNodeFraction * 6.0;
        score += groupPerNodeFraction * 3.0;
        if (avgGroupBytes < _cfg.MinAvgGroupBytes)
        {
          var tooSmall = (_cfg.MinAvgGroupBytes - avgGroupBytes) / System.Math.Max(1.0, _cfg.MinAvgGroupBytes);
          score += tooSmall * 2.5;
        }

        // Example: a dry run with 5 regions adds (8 - 5) * 0.8 = 2.4.
        if (dryRunStats.RegionCount < 8)
        {
          score += (8 - dryRunStats.RegionCount) * 0.8;
        }

        if (dryRunStats.AvgChunksPerRegion > 4.0)
        {
          score += (dryRunStats.AvgChunksPerRegion - 4.0) * 0.9;
        }

        if (dryRunStats.MaxChunksInRegion > 20)
        {
          score += (dryRunStats.MaxChunksInRegion - 20) * 0.25;
        }

        if (dryRunStats.MaxChunkBytes > _cfg.FarTargetBytes)
        {
          var overflow = (double)(dryRunStats.MaxChunkBytes - _cfg.FarTargetBytes) / System.Math.Max(1, _cfg.FarTargetBytes);
          score += overflow * 1.2;
        }

        // Scores within 1e-6 count as equal, and a tie keeps the larger pack level.
        if (score < bestScore - 1e-6 || (System.Math.Abs(score - bestScore) < 1e-6 && lvl > chosenLevel))
        {
          bestScore = score;
          chosenLevel = lvl;
        }
      }

      return chosenLevel;
    }

    /// <summary>
    /// Uses the same region, band, ordering and split rules as PackWithLevel, but only counts
    /// chunks and sizes; no node or _chunks entry is changed.
    /// </summary>
    private DryStats DryRunStats<T>(System.Collections.Generic.IReadOnlyList<Node<T>> nodes, int packLevel)
    {
      var byRegionBand = new System.Collections.Generic.Dictionary<(string Region, int Band), System.Collections.Generic.List<Node<T>>>();
      foreach (var node in nodes)
      {
        var level = (int)node.level();
        var region = (level < packLevel || level < EffectiveMidLevelMin)
          ? CoarseRegionKey
          : Prefix(node.Name, packLevel);
        var band = GetBandId(level);
        var key = (region, band);

        if (!byRegionBand.TryGetValue(key, out var list))
        {
          list = new System.Collections.Generic.List<Node<T>>();
          byRegionBand[key] = list;
        }

        list.Add(node);
      }

      var chunksPerRegion = new System.Collections.Generic.Dictionary<string, int>();
      var totalChunks = 0;
      var maxChunkBytes = 0;

      foreach (var kvp in byRegionBand)
      {
        var region = kvp.Key.Region;
        // Nodes are sorted by level, then by name, so the split points follow the same order as
        // the real packing.
        var list = kvp.Value.OrderBy(n => (int)n.level()).ThenBy(n => n.Name).ToList();

        var chunkSize = 0;
        var chunkNodeCount = 0;
        var chunkMaxBytesLocal = 0;

        void CloseChunk()
        {
          if (chunkNodeCount == 0)
          {
            return;
          }

          totalChunks++;
          chunkMaxBytesLocal = System.Math.Max(chunkMaxBytesLocal, chunkSize);
          if (!chunksPerRegion.ContainsKey(region))
          {
            chunksPerRegion[region] = 0;
          }

          chunksPerRegion[region]++;
          chunkSize = 0;
          chunkNodeCount = 0;
        }

        foreach (var node in list)
        {
          var nodeLevel = (int)node.level();
          var target = TargetBytesForLevel(nodeLevel);
          var bytes = (int)node.DataSize;

          // A node starts a new chunk when adding it would pass the target. Example with target
          // 100 and sizes 40, 50, 30, 120: {40,50} closes at 90, 30 starts a chunk, and 120 closes
          // that one.
          if (chunkNodeCount > 0 && chunkSize + bytes > target)
          {
            CloseChunk();
          }

          chunkSize += bytes;
          chunkNodeCount++;

          // A node that reaches the target on its own becomes a single-node chunk at once, so the
          // next node cannot be added to it.
          if (bytes >= target && chunkNodeCount == 1)
          {
            CloseChunk();
          }
        }

        CloseChunk();
        // Tracks the largest chunk over all region and band groups, which the score compares with
        // FarTargetBytes.
        maxChunkBytes = System.Math.Max(maxChunkBytes, chunkMaxBytesLocal);
      }

      var regionCount = chunksPerRegion.Count;
      // Regions are counted only when they produced at least one chunk; with no regions the
      // average and maximum are reported as zero.
      var avgChunksPerRegion = regionCount > 0 ? chunksPerRegion.Values.Average() : 0.0;
      var maxChunksInRegion = regionCount > 0 ? chunksPerRegion.Values.Max() : 0;

      return new DryStats
      {
        TotalChunks = totalChunks,
        RegionCount = regionCount,
        AvgChunksPerRegion = avgChunksPerRegion,
        MaxChunksInRegion = maxChunksInRegion,
        MaxChunkBytes = maxChunkBytes,
      };
    }

    private string RegionKeyFor<T>(Node<T> n, int packLevel)
    {
      var level = (int)n.level();
      if (level < packLevel || level < EffectiveMidLevelMin)
      {
        return CoarseRegionKey;
      }

      return Prefix(n.Name, packLevel);
    }

    /// <summary>
    /// Assigns the final chunk layout; _chunks is rebuilt from empty and the ChunkId values are its
    /// list indexes.
    /// </summary>
    private void PackWithLevel<T>(System.Collections.Generic.IReadOnlyList<Node<T>> nodes, int packLevel)
    {
      _chunks.Clear();

      // Groups are processed in region order, then band order, so chunk IDs increase along that
      // order.
      var groups = nodes
        .GroupBy(n => (Region: RegionKeyFor(n, packLevel), Band: GetBandId((int)n.level())))
        .OrderBy(g => g.Key.Region)
        .ThenBy(g => g.Key.Band);

      foreach (var g in groups)
      {
        var region = g.Key.Region;
        var band = g.Key.Band;
        var list = g.OrderBy(n => (int)n.level()).ThenBy(n => n.Name).ToList();

        var chunkSize = 0;
        var chunkNodeCount = 0;
        var chunkOffset = 0;
        // The ID for the next chunk is always the current list count, and CloseChunk advances it
        // after each add.
        var chunkId = _chunks.Count;
        var minLevel = int.MaxValue;
        var maxLevel = int.MinValue;

        void CloseChunk()
        {
          if (chunkNodeCount == 0)
          {
            return;
          }

          _chunks.Add(new ChunkRecord
          {
            ChunkId = chunkId,
            RegionKey = region,
            BandId = band,
            SizeBytes = chunkSize,
            NodeCount = chunkNodeCount,
            MinLevel = minLevel == int.MaxValue ? 0 : minLevel,
            MaxLevel = maxLevel == int.MinValue ? 0 : maxLevel,
          });

          chunkSize = 0;
          chunkNodeCount = 0;
          chunkOffset = 0;
          minLevel = int.MaxValue;
          maxLevel = int.MinValue;
          chunkId = _chunks.Count;
        }

        foreach (var node in list)
        {
          var nodeLevel = (int)node.level();
          var target = TargetBytesForLevel(nodeLevel);
          // checked makes a size above int.MaxValue throw OverflowException instead of wrapping.
          var dataSize = checked((int)node.DataSize);

          if (chunkNodeCount > 0 && chunkSize + dataSize > target)
          {
            CloseChunk();
          }

          // Nodes with zero bytes get no chunk (ChunkId -1) and do not count toward the node count
          // or the offset.
          if (dataSize > 0)
          {
            node.ChunkId = chunkId;
            node.OffsetInChunk = chunkOffset;

            chunkNodeCount++;
            chunkOffset += dataSize;
            chunkSize += dataSize;
          }
          else
          {
            node.ChunkId = -1;
            node.OffsetInChunk = 0;
          }

          // The level range also includes zero-size nodes; it is reset only when a chunk with at
          // least one node is closed.
          minLevel = System.Math.Min(minLevel, nodeLevel);
          maxLevel = System.Math.Max(maxLevel, nodeLevel);

          if (dataSize >= target && chunkNodeCount == 1)
          {
            CloseChunk();
          }
        }

        CloseChunk();
      }
    }

    /// <summary>
    /// Near levels ramp from the near minimum to the near maximum over two levels. Example: with
    /// min 100, max 300 and near threshold 6, level 6 gives 100, level 7 gives 100 + 200 * 1 / 2 =
    /// 200, and level 8 or deeper gives 300.
    /// </summary>
    private int TargetBytesForLevel(int level)
    {
      if (level >= EffectiveNearLevelMin)
      {
        var steps = 2;
        var t = System.Math.Clamp(level - EffectiveNearLevelMin, 0, steps);
        return _cfg.NearTargetMinBytes + ((_cfg.NearTargetMaxBytes - _cfg.NearTargetMinBytes) * t) / steps;
      }

      if (level >= EffectiveMidLevelMin)
      {
        return _cfg.MidTargetBytes;
      }

      return _cfg.FarTargetBytes;
    }

    private sealed class DryStats
    {
      public int TotalChunks;
      public int RegionCount;
      public double AvgChunksPerRegion;
      public int MaxChunksInRegion;
      public int MaxChunkBytes;
    }
  }
}
