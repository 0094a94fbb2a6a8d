/*
 * Debug-build diagnostics for a chunk-packing step, plus the settings and per-chunk records that
 * step produces. Every logging method carries Conditional("DEBUG"), so callers built without DEBUG
 * skip the call and never evaluate its arguments. LogSummary re-scans the node list and the chunk
 * list and reports totals, coarse versus near split, parent-child locality, region fragmentation,
 * size histogram, level spans and per-band overfetch. ChunkPackConfig supplies the byte targets
 * and level thresholds, and ChunkRecord carries each chunk's region, band, size, level range and
 * file offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Immutable;
namespace Welletec.Pilot.BimServer.ParserCloudPoints
{
    internal static class ChunkLogging
    {
        [System.Diagnostics.Conditional("DEBUG")]
        public static void LogGroupingEvaluation(log4net.ILog log, IReadOnlyList<GroupEval> evals)
        {
            // A null list is skipped silently; the log argument itself is not checked.
            if (evals == null)
                return;
            // Highest pack level first, so the deepest candidate grouping is listed at the top.
            foreach (var e in evals.OrderByDescending(x => x.PackLevel))
            {
                log.Info($"[ChunkPack] grouping eval packLevel={e.PackLevel} groups={e.GroupCount} avgGroupBytes={e.AvgGroupBytes:n0} singleNodeGroups={e.SingleNodeGroups} ({e.SingleNodeFraction:P0}) groupsPerNode={e.GroupsPerNodeFraction:P0}");
            }
        }

        /// <summary>
        /// Statistics are computed straight from the node and chunk lists on each call, so the cost
        /// grows with both.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void LogSummary<T>(log4net.ILog log, IReadOnlyList<Node<T>> nodes, IReadOnlyList<ChunkRecord> chunks, ChunkPackConfig cfg, int effectivePackLevel, int maxLevel, IReadOnlyDictionary<int, int> nodesByLevel)
        {
            long totalNodeBytes = nodes.Sum(n => n.DataSize);
            int nodeCount = nodes.Count;
            int chunkCount = chunks.Count;
            // Min, Max and Average throw on an empty sequence, hence the length guards that fall
            // back to zero.
            long[] chunkBytesArr = chunks.Select(c => (long)c.SizeBytes).ToArray();
            long chunkMinBytes = chunkBytesArr.Length > 0 ? chunkBytesArr.Min() : 0;
            long chunkMaxBytes = chunkBytesArr.Length > 0 ? chunkBytesArr.Max() : 0;
            double chunkAvgBytes = chunkBytesArr.Length > 0 ? chunkBytesArr.Average() : 0.0;

            log.Info($"[ChunkPack] v3 pack summary: nodes={nodeCount}, chunks={chunkCount}, totalBytes={totalNodeBytes:n0}, minChunk={chunkMinBytes:n0}, maxChunk={chunkMaxBytes:n0}, avgChunk={chunkAvgBytes:n0}");
            log.Info($"[ChunkPack] effective packLevel={effectivePackLevel} (maxPackLevel={cfg.MaxPackLevel}); maxNodeLevel={maxLevel}; nodesByLevel: {string.Join(", ", nodesByLevel.OrderBy(kv => kv.Key).Select(kv => $"{kv.Key}:{kv.Value}"))}");
            log.Info($"[ChunkPack] targets: near=[{cfg.NearTargetMinBytes:n0}..{cfg.NearTargetMaxBytes:n0}] mid={cfg.MidTargetBytes:n0} far={cfg.FarTargetBytes:n0}; autoTuneLevels={cfg.AutoTuneLevels}");

            // Coarse chunks are recognised only by the exact region key "__COARSE__"; every other
            // chunk counts as near.
            var coarseChunkIds = new HashSet<int>(chunks.Where(c => c.RegionKey == "__COARSE__").Select(c => c.ChunkId));
            long coarseChunkBytes = chunks.Where(c => coarseChunkIds.Contains(c.ChunkId)).Sum(c => (long)c.SizeBytes);
            int coarseChunks = coarseChunkIds.Count;
            int nearChunks = chunkCount - coarseChunks;
            int coarseNodes = nodes.Count(n => coarseChunkIds.Contains(n.ChunkId));
            long coarseNodeBytes = nodes.Where(n => coarseChunkIds.Contains(n.ChunkId)).Sum(n => n.DataSize);
            // Math.Max(1, ...) keeps the divisors nonzero, so with no nodes the percentages print
            // 0% instead of NaN.
            log.Info($"[ChunkPack] zones: coarseChunks={coarseChunks}, nearChunks={nearChunks}; coarseNodes={coarseNodes}/{nodeCount} ({(double)coarseNodes / Math.Max(1, nodeCount):P0}); coarseBytes={coarseNodeBytes:n0}/{totalNodeBytes:n0} ({coarseNodeBytes / Math.Max(1.0, totalNodeBytes):P0})");

            // Shallow means level strictly below the effective pack level; with packLevel 3, only
            // levels 0, 1 and 2 count.
            int shallowNodes = nodes.Count(n => (int)n.level() < effectivePackLevel);
            int shallowInCoarse = nodes.Count(n => (int)n.level() < effectivePackLevel && coarseChunkIds.Contains(n.ChunkId));
            int shallowOutsideCoarse = shallowNodes - shallowInCoarse;
            log.Info($"[ChunkPack] shallow nodes (level < packLevel): {shallowNodes}; inCoarse={shallowInCoarse}; outsideCoarse={shallowOutsideCoarse}");

            // ToDictionary needs every node name to be distinct and non-null, and every ChunkId to
            // be distinct, or it throws.
            var nodesByName = nodes.ToDictionary(n => n.Name, n => n);
            var chunksById = chunks.ToDictionary(c => c.ChunkId, c => c);
            long edges = 0;
            long sameChunk = 0, sameRegion = 0;
            long parentMissing = 0, noChunk = 0;

            foreach (var child in nodes)
            {
                // Names of length 0 or 1 have no parent and are not counted as edges.
                if (child.Name == null || child.Name.Length <= 1) continue;
                // The parent's name is the child's name minus its last character, so "abc" has
                // parent "ab".
                string parentName = child.Name.Substring(0, child.Name.Length - 1);
                edges++;
                if (!nodesByName.TryGetValue(parentName, out var parent))
                {
                    parentMissing++;
                    continue;
                }
                // A negative ChunkId marks a node with no chunk; it is only counted when the
                // parent exists.
                if (child.ChunkId < 0)
                {
                    noChunk++;
                    continue;
                }
                // If the parent has no chunk, the edge counts toward neither sameChunk nor
                // sameRegion, so both ratios can stay below 100% even when the layout is fully
                // local.
                if (parent.ChunkId >= 0)
                {
                    if (parent.ChunkId == child.ChunkId)
                        sameChunk++;
                    // Every non-negative ChunkId must exist in the chunk list, or the indexer
                    // throws KeyNotFoundException.
                    string parentRegion = chunksById[parent.ChunkId].RegionKey;
                    string childRegion = chunksById[child.ChunkId].RegionKey;
                    if (parentRegion == childRegion)
                        sameRegion++;
                }
            }

            log.Info($"[ChunkPack] parent-child locality: edges={edges:n0}, sameChunk={sameChunk:n0} ({sameChunk / Math.Max(1.0, edges):P0}), sameRegion={sameRegion:n0} ({sameRegion / Math.Max(1.0, edges):P0}), parentMissing={parentMissing:n0}, noChunk={noChunk:n0}");

            // Coarse chunks are excluded, so the fragmentation figures describe near regions only.
            var regionStats = chunks
                .Where(c => c.RegionKey != "__COARSE__")
                .GroupBy(c => c.RegionKey)
                .Select(g => new { Region = g.Key, ChunkCount = g.Count(), Bytes = g.Sum(x => (long)x.SizeBytes) })
                .ToList();
            int regions = regionStats.Count;
            double avgChunksPerRegion = regions > 0 ? regionStats.Average(x => (double)x.ChunkCount) : 0;
            int maxChunksInRegion = regions > 0 ? regionStats.Max(x => x.ChunkCount) : 0;
            log.Info($"[ChunkPack] region fragmentation: regions={regions}, avgChunksPerRegion={avgChunksPerRegion:0.00}, maxChunksInRegion={maxChunksInRegion}");
            foreach (var rs in regionStats.OrderByDescending(x => x.ChunkCount).Take(10))
                log.Info($"[ChunkPack] region '{rs.Region}' chunks={rs.ChunkCount} bytes={rs.Bytes:n0}");

            // Bins are half-open [min, max) with power-of-two byte edges; a chunk of exactly
            // 524288 bytes lands in "512KB-1MB".
            var sizeBins = new[]
            {
                ("<256KB", 0L, 262144L),
                ("256-512KB", 262144L, 524288L),
                ("512KB-1MB", 524288L, 1048576L),
                ("1-2MB", 1048576L, 2097152L),
                ("2-4MB", 2097152L, 4194304L),
                ("4-8MB", 4194304L, 8388608L),
                ("8-16MB", 8388608L, 16777216L),
                (">16MB", 16777216L, long.MaxValue)
            };

            var hist = new List<string>();
            // The bins are contiguous from 0, so each non-negative int size falls in exactly one
            // bin; negative sizes fall in none.
            foreach (var (label, min, max) in sizeBins)
            {
                int count = chunks.Count(c => c.SizeBytes >= min && c.SizeBytes < max);
                hist.Add($"{label}:{count}");
            }
            log.Info("[ChunkPack] chunk size histogram: " + string.Join(", ", hist));

            int span0 = 0, span1 = 0, span2 = 0, span3p = 0;
            foreach (var c in chunks)
            {
                // Span is MaxLevel minus MinLevel; zero or inverted ranges are both reported as
                // span0.
                var span = c.MaxLevel - c.MinLevel;
                if (span <= 0) span0++;
                else if (span == 1) span1++;
                else if (span == 2) span2++;
                else span3p++;
            }
            log.Info($"[ChunkPack] chunk LOD span: span0={span0}, span1={span1}, span2={span2}, span3plus={span3p}");

            var nodesByBand = new Dictionary<int, long>();
            foreach (var n in nodes)
            {
                // Integer division groups levels in pairs: levels 4 and 5 both go to band 2.
                int band = (int)n.level() / 2;
                if (!nodesByBand.ContainsKey(band)) nodesByBand[band] = 0;
                nodesByBand[band] += n.DataSize;
            }
            var chunksByBand = new Dictionary<int, long>();
            foreach (var c in chunks)
            {
                if (!chunksByBand.ContainsKey(c.BandId)) chunksByBand[c.BandId] = 0;
                chunksByBand[c.BandId] += c.SizeBytes;
            }
            var overfetchList = new List<(int band, double ratio, long nodeBytes, long chunkBytes)>();
            foreach (var kv in nodesByBand)
            {
                int band = kv.Key;
                long nbytes = kv.Value;
                // If no chunk has this band, TryGetValue leaves cbytes at 0 and the ratio prints
                // 0.00.
                chunksByBand.TryGetValue(band, out long cbytes);
                // Ratio is chunk bytes over node bytes; 3,000,000 chunk bytes against 2,000,000
                // node bytes gives 1.50.
                double rat = nbytes > 0 ? (double)cbytes / nbytes : 0.0;
                overfetchList.Add((band, rat, nbytes, cbytes));
            }
            // Only the six bands holding the most node bytes are printed.
            foreach (var ov in overfetchList.OrderByDescending(x=>x.nodeBytes).Take(6))
                log.Info($"[ChunkPack] overfetch band={ov.band}: chunksBytes={ov.chunkBytes:n0}, nodesBytes={ov.nodeBytes:n0}, ratio={ov.ratio:0.00}");

            foreach (var c in chunks.OrderByDescending(c => c.SizeBytes).Take(20))
                log.Info($"[ChunkPack] chunk#{c.ChunkId} region={c.RegionKey} band={c.BandId} size={c.SizeBytes:n0} nodes={c.NodeCount} levelRange=[{c.MinLevel}..{c.MaxLevel}] absOff={c.AbsoluteOffset:n0}");

            foreach (var n in nodes.OrderByDescending(n => n.DataSize).Take(20))
                log.Info($"[ChunkPack] node {n.Name} level={n.level()} bytes={n.DataSize:n0} points={n.EnumeratingPointsCount:n0} chunk={n.ChunkId} off={n.OffsetInChunk}");
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public static void LogWriteProgress(log4net.ILog log, int chunkId, int chunkCount, long chunkBytes, long absOffset)
        {
            // chunkId is shown plus one, so zero-based ids read as 1/N through N/N.
            log.Info($"[ChunkWrite] writing chunk {chunkId + 1}/{chunkCount}, bytes={chunkBytes:n0}, absOffset={absOffset:n0}");
        }
    }

    /// <summary>
    /// Holds one candidate grouping's statistics for LogGroupingEvaluation; the two fractions print
    /// with P0, which multiplies by 100, so they are expected as values from 0 to 1.
    /// </summary>
    internal sealed class GroupEval
    {
        public int PackLevel
        {
            get;
            set;
        }
        public int GroupCount
        {
            get;
            set;
        }
        public double AvgGroupBytes
        {
            get;
            set;
        }
        public int SingleNodeGroups
        {
            get;
            set;
        }
        public double SingleNodeFraction
        {
            get;
            set;
        }
        public double GroupsPerNodeFraction
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Settings are init-only, so they cannot change after construction; every size is in bytes.
    /// </summary>
    internal sealed class ChunkPackConfig
    {
        public int MaxPackLevel
        {
            get;
            init;
        } = 7;

        public bool AutoTuneLevels
        {
            get;
            init;
        } = true;

        public int NearLevelMin
        {
            get;
            init;
        } = 10;

        public int MidLevelMin
        {
            get;
            init;
        } = 6;

        /// <summary>
        /// Near chunks aim for the 512 KiB to 1 MiB range, mid chunks for 3 MiB and far chunks for
        /// 12 MiB.
        /// </summary>
        public int NearTargetMinBytes
        {
            get;
            init;
        } = 512 * 1024;

        public int NearTargetMaxBytes
        {
            get;
            init;
        } = 1024 * 1024;

        public int MidTargetBytes
        {
            get;
            init;
        } = 3 * 1024 * 1024;

        public int FarTargetBytes
        {
            get;
            init;
        } = 12 * 1024 * 1024;

        public int MinAvgGroupBytes
        {
            get;
            init;
        } = 2 * 1024 * 1024;

        /// <summary>
        /// With auto-tuning off, the configured NearLevelMin and MidLevelMin are returned
        /// unchanged. Otherwise both are derived from the deepest level: maxLevel 12 gives (11, 9),
        /// and maxLevel 1 gives (0, 0) because of the clamps at zero.
        /// </summary>
        public (int nearLevelMin, int midLevelMin) GetEffectiveLevelThresholds(int maxLevel)
        {
            if (!AutoTuneLevels)
                return (NearLevelMin, MidLevelMin);
            int nearMin = Math.Max(0, maxLevel - 1);
            int midMin = Math.Max(0, maxLevel - 3);
            return (nearMin, midMin);
        }
    }

    /// <summary>
    /// Plain mutable record for one packed chunk; SizeBytes is an int, while AbsoluteOffset is a
    /// long so offsets can pass 2 GiB.
    /// </summary>
    internal sealed class ChunkRecord
    {
        public int ChunkId;
        public string RegionKey;
        public int BandId;
        public int SizeBytes;
        public int NodeCount;
        public int MinLevel;
        public int MaxLevel;
        public long AbsoluteOffset;
    }
}
