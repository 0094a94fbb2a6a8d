/*
 * Builds the upper levels of an LOD octree for a point cloud file in two passes over the file and
 * turns the resulting nodes into hierarchy records and quantized payloads. SplitCloudOnFiles
 * parses the file once and counts points per cell on a 32×32×32 grid. From those counts it picks
 * candidate nodes, gives each one a sink (an in-memory list or a temp file) and returns intervals
 * that map cell ranges to those sinks. FillSplittedFiles must run next: it parses the file again,
 * routes every point to its interval's sink and then deletes the source file, so a node's
 * enumerator only holds all its points after this second pass. Progress is reported as 0–50 in the
 * first pass and 50–100 in the second. QuantizeNodePointData and SaveNodeData then produce a
 * node's payload bytes and its hierarchy entry.
 */
using System.Runtime.CompilerServices;
using System.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using Aardvark.Data.Points;
using Aardvark.Geometry.Points;
using Aardvark.Base;
using log4net;
using Welletec.Pilot.Bim.ParserInterfaces;
using Welletec.Pilot.BimServer.ParserCore;
using Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.BimServer.ParserCloudPoints;


/// <summary>
/// Core processing of BIM point cloud parsing
/// </summary>
/// <typeparam name="TData">Point data</typeparam>
/// <typeparam name="TDataAdapter">Point data adapter</typeparam>
internal sealed partial class BimPointCloudParserCore<TData, TDataAdapter> : IBimPointCloudParser
    where TDataAdapter : PointDataAdapterBase<TData>, new()
{
    /// <summary>
    /// Base for counting number of cells in LOD(eight) - 32^3 = 32768.
    /// </summary>
    private const int SPLIT_LEVELS = 5;

    /// <summary>
    /// Cells per axis, equal to 2^SPLIT_LEVELS; the grid therefore has SPLIT_COUNT^3 cells.
    /// </summary>
    private const int SPLIT_COUNT = 32;

    /// <summary>
    /// Length of every per-cell array below (counters, interval map), which grid indices index
    /// directly, so it must stay equal to SPLIT_COUNT cubed.
    /// </summary>
    private const int SPLIT_NODES_COUNT = 32768;

    #region Services
    private readonly IBimPathManager _pathManager;
    private readonly ILog _logger;
    #endregion

    #region Properties
    private readonly TDataAdapter _adapter;
    private readonly Storage _cacheStorage;
    private readonly AardvarkPointCloudStore<TData> _store;

    /// <summary>
    /// The size of the cache. Only specific data can be placed in it.
    /// </summary>
    private long CACHE_SIZE => _cacheStorage.Cache.MaxSize;

    /// <summary>
    /// The recommended size for file matching nodes-containing space.
    /// </summary>
    private long SPLITTED_FILE_SIZE => CACHE_SIZE * 3 / 5;

    /// <summary>
    /// Max size for cache.
    /// </summary>
    private long CACHE_THRESHOLD_SIZE => CACHE_SIZE * 4 / 5;

    /// <summary>
    /// Formats of data, describes the point (int, float and etc.)
    /// </summary>
    private PointFormat PointDataFormat => _adapter.PointDataFormat;

    /// <summary>
    /// The size of data, describes the point (int, float and etc.) in bytes.
    /// </summary>
    private int PointDataSize => _adapter.PointDataSize;

    /// <summary>
    /// Size of quanted position (2^16 - values).
    /// </summary>
    private int QuantedPositionSize => 6; //3 * 2 (uint16)

    /// <summary>
    /// Size of "exact" position.
    /// </summary>
    private int PositionSize => 12;       //3 * 4 (float32)

    /// <summary>
    /// Bytes per point while spilled to a temp file (three float32 plus the adapter's element);
    /// byte budgets are divided by this to get point counts, e.g. 4-byte data gives 16 bytes per
    /// point.
    /// </summary>
    private int InputPointSize => PositionSize + PointDataSize;

    /// <summary>
    /// Bytes per point in a quantized node payload; e.g. with 4-byte data each point takes 10
    /// bytes, so 1,000 points need 10,000 bytes.
    /// </summary>
    private int QuantedPointSize => QuantedPositionSize + PointDataSize;

    static readonly int MaxPointsPerChunk = 8360;

    static readonly int MinPointsPerChunk = 256;

    #endregion

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="cacheStorage"></param>
    /// <param name="pathManager"></param>
    /// <param name="logger"></param>
    public BimPointCloudParserCore(Storage cacheStorage, IBimPathManager pathManager, ILog logger)
    {
        // The adapter is created first because the store constructor below takes it.
        this._adapter = new TDataAdapter();
        this._cacheStorage = cacheStorage;
        this._store = new AardvarkPointCloudStore<TData>(cacheStorage, _adapter);
        this._pathManager = pathManager;
        this._logger = logger;
    }

    /// <summary>
    /// Saves BIM node hierarchy to data base.
    /// </summary>
    /// <param name="dataBase">The storage of data.</param>
    /// <param name="node">The current node.</param>
    /// <param name="index">The index of the current node <paramref name="node"/> in complete data base.</param>
    private void SaveNodeData(IPointCloudStorage dataBase, Node<TData> node, int index)
    {
        // RawPosition + attributes. Clamp to uint32 and reject points >4GiB.
        var sizeBytes = node.EnumeratingPointsCount > 0
            ? (long)this.QuantedPointSize * node.EnumeratingPointsCount
            : 0L;

        // The hierarchy record stores the payload size as uint, so e.g. 500,000,000 points at 10
        // bytes (5e9 bytes) exceed 4,294,967,295 and are rejected here instead of being truncated.
        if (sizeBytes > uint.MaxValue)
        {
            throw new Exception($"Node {node.Name} payload too large for uint: {sizeBytes} bytes");
        }

        
        // Empty nodes get chunk -1 and size 0, which BinaryPointCloudReader.ReadNodePayload treats
        // as "no payload" and answers with an empty array.
        var chunkId     = node.EnumeratingPointsCount > 0 ? node.ChunkId : -1;
        // Negative offsets are clamped to 0 before the cast so they cannot wrap to a huge uint.
        var offsetInBin = (uint)Math.Max(0, node.OffsetInChunk);
        var sizeBytesU  = (uint)sizeBytes;
       
        // The node index is passed as both index and data index, and IsLeaf becomes 0 or 1.
        dataBase.AddNodeToHierarchy(index, index, Convert.ToByte(node.IsLeaf), Helper.ChildMaskOf(node),
            (uint)node.EnumeratingPointsCount, chunkId, offsetInBin, sizeBytesU, node.Min.X, node.Min.Y, node.Min.Z, node.Max.X,
                node.Max.Y, node.Max.Z);
    }

    /// <summary>
    /// Encodes every point of the node as three little-endian uint16 coordinates relative to the
    /// node's box, followed by the adapter's element bytes. The buffer is sized from
    /// EnumeratingPointsCount, so it relies on each WriteElement call advancing the offset by
    /// exactly PointDataSize.
    /// </summary>
    private byte[] QuantizeNodePointData(Node<TData> node)
    {
        var total = (int)node.EnumeratingPointsCount;

        long cap = (long)QuantedPointSize * total;
        // A byte array length is an int, so payloads beyond int.MaxValue bytes cannot be built.
        if (cap > int.MaxValue)
            throw new Exception("Node raw buffer too large.");

        int size = (int)cap;

        double xMin = node.Min.X, yMin = node.Min.Y, zMin = node.Min.Z;
        double xMax = node.Max.X, yMax = node.Max.Y, zMax = node.Max.Z;

        double dx = xMax - xMin;
        double dy = yMax - yMin;
        double dz = zMax - zMin;

        // Each axis maps the box extent onto 0..65535, e.g. xMin=10, xMax=20 gives sx=6553.5 and
        // x=15 gives round(32767.5)=32768. A zero extent gives scale 0, so every point quantizes
        // to 0 on that axis instead of dividing by zero.
        double sx = dx > 0 ? 65535.0 / dx : 0.0;
        double sy = dy > 0 ? 65535.0 / dy : 0.0;
        double sz = dz > 0 ? 65535.0 / dz : 0.0;

        var buffer = new byte[size];
        int offset = 0;

        // Zip positions and elements
        var enumerableZip = EnumerableEx.ZipTuples(node.Positions, node.Colors);

        foreach (var (v, element) in enumerableZip)
        {
            // Clamping keeps coordinates that fall outside the box inside the uint16 range.
            ushort q0 = (ushort)Math.Clamp((int)Math.Round((v.X - xMin) * sx), 0, 65535);
            ushort q1 = (ushort)Math.Clamp((int)Math.Round((v.Y - yMin) * sy), 0, 65535);
            ushort q2 = (ushort)Math.Clamp((int)Math.Round((v.Z - zMin) * sz), 0, 65535);

            // Low byte first for each coordinate, x then y then z.
            buffer[offset++] = (byte)(q0 & 0xFF);
            buffer[offset++] = (byte)(q0 >> 8);
            buffer[offset++] = (byte)(q1 & 0xFF);
            buffer[offset++] = (byte)(q1 >> 8);
            buffer[offset++] = (byte)(q2 & 0xFF);
            buffer[offset++] = (byte)(q2 >> 8);

            // The adapter appends the attribute bytes and moves offset past them.
            _adapter.WriteElement(element, buffer, ref offset);
        }

        return buffer;
    }

    #region LOD-tree creation

    /// <summary>
    /// Second pass: re-parses the source, computes each point's grid cell, and hands the point with
    /// its attributes to the owning interval's action, which appends it to a list or writes it to a
    /// temp file. The intervals must come from SplitCloudOnFiles over the same file and box so the
    /// cells agree.
    /// </summary>
    private void FillSplittedFiles(CloudInfo info,
        ParseConfig config, List<NodeInterval<TData>> intervals, BimProgress progress,
            ICollection<CloudParseIssueType> parseErrorDetails)
    {
        // Map each LOD cell directly to the interval that owns it, so wide sparse key spaces
        // do not waste time scanning every interval for every point.
        int[] intervalByCell = new int[SPLIT_NODES_COUNT];
        Array.Fill(intervalByCell, -1);
        // Walking backwards means that where intervals overlap, the one with the lowest index is
        // written last and owns the cell; cells covered by no interval stay -1 and their points
        // are dropped.
        for (int i = intervals.Count - 1; i >= 0; i--)
        {
            var interval = intervals[i];
            // The second bound stops an endId past the grid from indexing outside the array.
            for (ulong cell = interval.startId; cell <= interval.endId && cell < SPLIT_NODES_COUNT; cell++)
            {
                intervalByCell[cell] = i;
            }
        }

        var size = info.box.Size;

        ParallelHelper.ForEachPipelined(PointCloud.Parse(info.filePath, config), (chunk, i) =>
        {
            // The same degenerate-chunk test as the first pass, so that the routed points match
            // the counted ones.
            if (Helper.IsDegenerate(chunk.BoundingBox, 1E-8))
                return;

            // Maps chunk i onto 50–100 with integer division, e.g. chunk 5 of 10 reports 75.
            progress.Report(BimProgressStep.Progression
                .WithStage(Welletec.Pilot.BimConverters.Core.ServerOperations.ServerOperationStatus.Composing)
                .WithProgress(50 + ( i * 50 / info.numberOfChunks)));

            var sourcePositions = chunk.Positions;
            var positions = new V3f[sourcePositions.Count];
            var pointIntervals = new int[sourcePositions.Count];
            // Each range writes only its own slice of positions and pointIntervals, so the ranges
            // need no locking; positions are shifted by the cloud center and narrowed to float as
            // in the counting pass.
            ParallelHelper.ForRanges(sourcePositions.Count, (_, from, to) =>
            {
                for (int j = from; j < to; j++)
                {
                    var position = sourcePositions[j] - info.centerPosition;
                    var positionf = (V3f)position; // quantization itself happens into cache blocks
                    positions[j] = positionf;
                    pointIntervals[j] = intervalByCell[LODBuilder.GetGridIndex(positionf, info.box.Min, size, SPLIT_COUNT)];
                }
            });

            // Attributes are paired with positions by index, in enumeration order.
            int count = 0;
            foreach (var element in _adapter.GetPointData(chunk, info.intensityRange))
            {
                // Extra attributes beyond the position count end the work for this chunk only,
                // since return leaves the lambda.
                if (count == positions.Length)
                    return;

                int interval = pointIntervals[count];
                if (interval >= 0)
                {
                    intervals[interval].action((positions[count], element));
                }
                count++;
            }
        });

        // The source file is removed once routed, so no further pass over it is possible.
        File.Delete(info.filePath);
    }

    /// <summary>
    /// First pass: counts points per finest cell, builds a sum pyramid and selects candidate nodes.
    /// Each candidate is expanded into the tree under root, with nodesCount advanced, and gets a
    /// point sink and an interval of cells. Temp-file writers are added to writers, and the caller
    /// must close them before enumerating those nodes. Every created node is added to
    /// nodesToProcess.
    /// </summary>
    private List<NodeInterval<TData>>
        SplitCloudOnFiles(CloudInfo info, ParseConfig config, Node<TData> root, List<BinaryWriter> writers, ref List<Node<TData>> nodesToProcess,
            ref int nodesCount, BimProgress progress, ICollection<CloudParseIssueType> parseErrorDetails)
    {
        var points = PointCloud.Parse(info.filePath, config);
        long[] counters = new long[SPLIT_NODES_COUNT];
        var size = info.box.Size;

        ParallelHelper.ForEachPipelined(points, (chunk, i) =>
        {
            if (Helper.IsDegenerate(chunk.BoundingBox, 1E-8))
                return;

            progress.Report(BimProgressStep.Progression
                .WithStage(Welletec.Pilot.BimConverters.Core.ServerOperations.ServerOperationStatus.Composing)
                .WithProgress(i * 50 / info.numberOfChunks));
            var positions = chunk.Positions;
            // One counter array per range avoids contention; they are summed after the ranges
            // finish.
            long[][] rangeCounters = new long[ParallelHelper.GetRangesCount(positions.Count)][];
            ParallelHelper.ForRanges(positions.Count, (range, from, to) =>
            {
                long[] localCounters = rangeCounters[range] = new long[SPLIT_NODES_COUNT];
                for (int k = from; k < to; k++)
                {
                    var position = positions[k] - info.centerPosition;
                    var positionf = (V3f)position; // quantization itself happens into cache blocks
                    ulong gridIndex = LODBuilder.GetGridIndex(positionf, info.box.Min, size, SPLIT_COUNT);
                    localCounters[gridIndex]++;
                }
            });

            // Merging runs after ForRanges returns, so every local array is complete.
            foreach (long[] localCounters in rangeCounters)
            {
                for (int n = 0; n < SPLIT_NODES_COUNT; n++)
                {
                    counters[n] += localCounters[n];
                }
            }
        }); // fills counters on every node on the n-level



        var pyramid = LODBuilder.createSumPyramid(counters, SPLIT_COUNT);
        // The per-node point budget is 60% of the cache in bytes over InputPointSize, e.g. a
        // 1,000,000,000-byte cache and 16-byte points give 37,500,000 points.
        var candidates = LODBuilder.createNodes(pyramid, this.SPLITTED_FILE_SIZE / this.InputPointSize);
        // Ascending order lets the smallest nodes claim the in-memory budget first, so more nodes
        // stay in memory.
        candidates.Sort((a, b) => a.numPoints.CompareTo(b.numPoints));

        long pointCacheSize = 0;
        // The in-memory budget in points is 80% of the cache over InputPointSize, shared by all
        // candidates.
        long pointCacheThreshold = CACHE_THRESHOLD_SIZE / this.InputPointSize;

        var intervals = new List<NodeInterval<TData>>(candidates.Count);
        foreach (var nodeCandidate in candidates)
        {
            var (node, _) = LODBuilder.expandTo(nodeCandidate, root, ref nodesCount);
            // mul is 8^(SPLIT_LEVELS - level), the number of finest cells under the candidate:
            // level 5 gives 1, level 4 gives 8, level 3 gives 64. The interval treats them as a
            // contiguous run starting at index_p1.
            int mul = 1 << (3 * (SPLIT_LEVELS - (int)nodeCandidate.level));
            var interval = new NodeInterval<TData>
            {
                startId = nodeCandidate.index_p1,
                endId   = nodeCandidate.index_p1 + ((ulong)mul - 1)
            };

            if (pointCacheSize + nodeCandidate.numPoints <= pointCacheThreshold)
            {
                pointCacheSize += nodeCandidate.numPoints;

                // Preallocated to the counted size; the list is filled during FillSplittedFiles.
                var nodePoints = new List<ValueTuple<V3f, TData>>((int)nodeCandidate.numPoints);

                interval.action = (point) =>
                {
                    nodePoints.Add(point);
                };

                node.Enumerator = nodePoints;
            }
            else
            {
                // Over-cap nodes spill through a per-node temp file. The matching file enumerator
                // (below) streams those temp entities back out, so the full serialized node
                // (position + attributes) no longer has to coexist in memory - only one point at a time.
                string path = _pathManager.GetBimServerTempPath(Guid.NewGuid().ToString());
                // File.Open with only a mode opens without sharing, so this writer must be closed
                // before ReadAttributes opens the same path.
                var writer = new BinaryWriter(File.Open(path, FileMode.OpenOrCreate));

                writers.Add(writer);

                interval.action = (point) =>
                {
                    // Record layout is three float32 values then the element, the order
                    // ReadAttributes reads back.
                    writer.Write(point.Item1.X);
                    writer.Write(point.Item1.Y);
                    writer.Write(point.Item1.Z);

                    _adapter.WriteElement(writer, point.Item2);
                };

                // The iterator is lazy: the file is opened only when the node is enumerated.
                node.Enumerator = ReadAttributes();

                IEnumerable<ValueTuple<V3f, TData>> ReadAttributes()
                {
                    var reader = new BinaryReader(File.Open(path, FileMode.Open));

                    // Reads exactly the counted number of records from the first pass.
                    for (long i = 0; i < nodeCandidate.numPoints; i++)
                    {
                        yield return new ValueTuple<V3f, TData>(
                            new V3f(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()),
                            _adapter.ReadElement(reader)
                        );
                    }

                    // After the last record the temp file is deleted, so this enumerator can be
                    // iterated only once.
                    reader.Dispose();
                    File.Delete(path);
                }
            }

            intervals.Add(interval);
            // Later used to size the node's quantized payload and hierarchy record.
            node.EnumeratingPointsCount = nodeCandidate.numPoints;
            nodesToProcess.Add(node);
        }

        return intervals;
    }
    #endregion
}
