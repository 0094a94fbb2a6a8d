using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aardvark.Data.Points;
using Welletec.Pilot.Bim.ParserInterfaces;
using Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.BimServer.ParserCloudPoints;

internal sealed partial class BimPointCloudParserCore<TData, TDataAdapter>
{
    /// <summary>
    /// Builds the level-of-detail octree of the cloud and writes it to the data base: the cloud is
    /// split into nodes by a count pass and a fill pass over the file, the nodes are subdivided
    /// and sampled, then every node (breadth first from the root "r") is quantized, packed into
    /// chunks and written with its hierarchy entry; the chunk table goes last.
    /// </summary>
    public ParsingResult Parse(CloudInfo cloudInfo, ParseConfig config, IPointCloudStorage dataBase, BimProgress progress, ICollection<CloudParseIssueType> parseErrorDetails)
    {
        var root = new Node<TData> { Name = "r", Min = cloudInfo.box.Min, Max = cloudInfo.box.Max, Store = _store };
        var nodesCount = 1;
        var nodesToProcess = new List<Node<TData>>();
        var writers = new List<BinaryWriter>();

        List<NodeInterval<TData>> intervals;
        try
        {
            intervals = SplitCloudOnFiles(cloudInfo, config, root, writers, ref nodesToProcess, ref nodesCount, progress, parseErrorDetails);
            FillSplittedFiles(cloudInfo, config, intervals, progress, parseErrorDetails);
        }
        finally
        {
            // The spilled nodes are read back from their files only after the writers are closed.
            writers.ForEach(x => x.Dispose());
        }

        LODBuilder.buildHierarchy(root, nodesToProcess, MaxPointsPerChunk, MinPointsPerChunk, cloudInfo.spacing, ref nodesCount, progress, parseErrorDetails);

        var nodes = new List<Node<TData>>();
        var queue = new Queue<Node<TData>>();
        queue.Enqueue(root);
        while (queue.Count > 0)
        {
            var node = queue.Dequeue();
            node.DataSize = (long)QuantedPointSize * node.EnumeratingPointsCount;
            nodes.Add(node);
            foreach (var child in node.Children.Where(x => x != null))
                queue.Enqueue(child);
        }

        var packer = new ChunkPacker(new ChunkPackConfig());
        packer.Pack(nodes);

        // Point data follows the header and the node table; chunks lie one after another.
        var pointOffset = dataBase.GetByteOffset(nodes.Count);
        var chunkOffsets = new long[packer.Chunks.Count];
        var chunkEntries = new List<ChunkEntry>(packer.Chunks.Count);
        var offset = pointOffset;
        foreach (var chunk in packer.Chunks.OrderBy(x => x.ChunkId))
        {
            chunk.AbsoluteOffset = offset;
            chunkOffsets[chunk.ChunkId] = offset;
            chunkEntries.Add(new ChunkEntry { AbsoluteOffset = offset, SizeBytes = chunk.SizeBytes });
            offset += chunk.SizeBytes;
        }

        // The node table is written in order first; point data is then placed at its offsets.
        for (var index = 0; index < nodes.Count; index++)
            SaveNodeData(dataBase, nodes[index], index);

        foreach (var node in nodes.Where(x => x.ChunkId >= 0 && x.EnumeratingPointsCount > 0))
            dataBase.AddPointsDataForNode(chunkOffsets[node.ChunkId] + node.OffsetInChunk, QuantizeNodePointData(node));

        dataBase.AddChunkEntries(chunkEntries);

        return new ParsingResult
        {
            effectivePackLevel = packer.EffectivePackLevel,
            numberOfChunks = packer.Chunks.Count,
            numberOfNodes = nodes.Count,
            pointOffset = pointOffset,
            pointSize = QuantedPointSize,
            pointFormat = PointDataFormat
        };
    }
}
