/*
 * Splits a point-cloud node into an octree of chunks and then samples it into levels of detail.
 * Each oversized node streams its points once into a 16×16×16 grid and stores them per
 * Morton-ordered cell. The per-cell counts are summed into a pyramid, which is walked top-down to
 * choose subtrees that fit maxPointsPerChunk. Each subtree becomes a child node that either loads
 * its points straight from the stored cells or, if still too large, gets a lazy enumerator over
 * them and is split again in parallel. BuildState carries the shared counters across these
 * recursive calls, and NotPoissonSampler.Sample runs only after the whole hierarchy exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Aardvark.Base;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimServer.ParserCloudPoints.Sampler;
using Welletec.Pilot.Bim.ParserInterfaces;
using System.Collections.Concurrent;
using System.Threading;

namespace Welletec.Pilot.BimServer.ParserCloudPoints
{
    internal class LODBuilder
    {
        /// <summary>
        /// Points buffered in memory across all grid cells before createGrid appends them to the
        /// store; this bounds memory for large nodes at the cost of one read-modify-write per
        /// non-empty cell per flush.
        /// </summary>
        const int GridFlushPointsCount = 2_000_000;

        /// <summary>
        /// Splits every node in nodesToProcess, adds the nodes created to nodesCount, then samples
        /// the tree rooted at node. Progress is reported twice: first for hierarchy building
        /// against node's point count, then for indexing against the updated nodesCount.
        /// </summary>
        public static void buildHierarchy<T>(Node<T> node,
            List<Node<T>> nodesToProcess,
            int maxPointsPerChunk,
            int minPointsPerChunk,
            double spacing,
            ref int nodesCount,
            BimProgress progress,
            ICollection<CloudParseIssueType> parseErrorDetails)
        {
            var context = new BuildState<T>
            {
                maxPointsPerChunk = maxPointsPerChunk,
                parseErrorDetails = parseErrorDetails,
                totalPointsCount = node.EnumeratingPointsCount,
                processedPointsCount = 0,
                createdNodesCount = 0
            };

            using (var distributingProgress = new ParallelProgress(progress, ServerOperationStatus.BuildingPointCloudHierarchy))
            {
                // Nodes run in parallel only when every entry is distinct under Node<T>'s default
                // equality; otherwise they run one after another, so two threads never split the
                // same node together.
                if (nodesToProcess.Distinct().Count() == nodesToProcess.Count)
                    ParallelHelper.ForEach(nodesToProcess, current => context.ProcessNode(current, distributingProgress));
                else
                    nodesToProcess.ForEach(current => context.ProcessNode(current, distributingProgress)); // very navy, but fallback in case of duplicated nodes in nodesToProcess
                // Complete stops the reporting thread and rethrows any error the progress sink
                // raised, such as a cancellation, before indexing starts.
                distributingProgress.Complete();
            }

            progress.Report(BimProgressStep.Progression
                .WithStage(ServerOperationStatus.BuildingPointCloudHierarchy)
                .WithProgress(100));
            nodesCount += context.createdNodesCount;
            // numNodes includes nodes counted before this call because it is the divisor for the
            // indexing percentage built from the sampler's counter i.
            context.numNodes = nodesCount;

            using var indexingProgress = new ParallelProgress(progress, ServerOperationStatus.IndexingPointCloud);
            NotPoissonSampler.Sample(node, spacing, context.maxPointsPerChunk, minPointsPerChunk, 
                i => indexingProgress.Report(100 * i / context.numNodes));
            indexingProgress.Complete();
        }

        /// <summary>
        /// A node with fewer than maxPointsPerChunk points is loaded into memory as a leaf.
        /// Otherwise its points are bucketed into a 16³ grid, the sum pyramid picks subtrees, and
        /// each subtree becomes a descendant node. The returned list holds only the descendants
        /// that still need another step.
        /// </summary>
        static List<Node<T>> buildHierarchyStep<T>(Node<T> node, int maxPointsPerChunk, out int stepNodesCount, ICollection<CloudParseIssueType> parseErrorDetails)
        {
            int nodesCountThisStep = 0;
            long numPoints = node.EnumeratingPointsCount;

            // Strict less-than: a node holding exactly maxPointsPerChunk points is split.
            if (numPoints < maxPointsPerChunk)
            {
                var positionsList = new List<V3f>((int)numPoints);
                var colorsList = new List<T>((int)numPoints);
                foreach (var (position, color) in node.Enumerator)
                {
                    positionsList.Add(position);
                    colorsList.Add(color);
                }
                node.Enumerator = null;
                node.SetPoints(positionsList, colorsList);
                // A leaf reports one node toward createdNodesCount.
                stepNodesCount = 1;
                return new List<Node<T>>();
            }

            const long gridSize = 16;
            long skipped;
            // createGrid consumes node.Enumerator and writes the points to per-cell store entries
            // keyed by node.Name, which the candidates below read back.
            long[] grid = createGrid(node, gridSize, out skipped);

            if (skipped > maxPointsPerChunk)
            {
                // Parallel steps share this collection, so adds are serialised; the issue is
                // recorded only when more than one chunk's worth of repeated points was dropped.
                lock (parseErrorDetails)
                    parseErrorDetails.Add(CloudParseIssueType.DUPLICATED_POINTS);
            }

            var pyramid = createSumPyramid(grid, gridSize);
            var candidates = createNodes(pyramid, maxPointsPerChunk);
            var errorCandidates = new List<Node<T>>();

            foreach (var candidate in candidates)
            {
                // expanded is false when a bounding box on the path is degenerate; createdNode is
                // then the deepest node that could be reached.
                var (createdNode, expanded) = expandTo(candidate, node, ref nodesCountThisStep);

                // createNodes splits every coarser cell that exceeds the limit, so only
                // finest-level cells can arrive here oversized. Such a cell becomes a node with a
                // lazy enumerator and is split again by the caller. When expansion stopped early,
                // the points are loaded into the node reached.
                if (candidate.numPoints > maxPointsPerChunk && expanded)
                {
                    createdNode.Enumerator = GetEnumerator(node.Store, candidate, node.Name);
                    createdNode.EnumeratingPointsCount = candidate.numPoints;
                    errorCandidates.Add(createdNode);
                }
                else
                {
                    var positions = GetPositions(node.Store, candidate, node.Name);
                    var colors = GetColors(node.Store, candidate, node.Name).ToArray();
                    createdNode.SetPoints(positions, colors);
                }
            }
            stepNodesCount = nodesCountThisStep;
            return errorCandidates;
        }

        /// <summary>
        /// Walks from node down the path spelled by candidate.name, one octant digit per character,
        /// creating missing children and reusing existing ones. Example: node "r" and candidate
        /// "03" give target "r03"; the loop visits digit 0, then digit 3, and ends at "r03".
        /// nodesCount rises once per child created.
        /// </summary>
        public static Tuple<Node<T>, bool> expandTo<T>(NodeCandidate candidate, Node<T> node, ref int nodesCount)
        {
            string nodeName = node.Name;
            string targetName = nodeName + candidate.name;

            Node<T> createdNode = node;

            for (int level = nodeName.Length; level < targetName.Length; level++)
            {
                // Digits are single characters '0' to '7' because createNodes builds names by
                // appending child indices 0 to 7.
                int digit = targetName[level] - '0';

                if (createdNode.Children[digit] == null)
                {
                    var cbb = Helper.ChildBoundingBoxOf(createdNode.Min, createdNode.Max, digit);
                    if (Helper.IsDegenerate(cbb))
                        return new Tuple<Node<T>, bool>(createdNode, false);

                    nodesCount += 1;
                    var child = new Node<T>();
                    child.Min = cbb.Min;
                    child.Max = cbb.Max;
                    child.Name = createdNode.Name + digit.ToString();
                    // Children share the split node's store, so the cell lists written under its
                    // name stay reachable by key.
                    child.Store = node.Store;
                    createdNode.Children[digit] = child;
                }

                createdNode = createdNode.Children[digit];
            }

            return new Tuple<Node<T>, bool>(createdNode, true);
        }

        /// <summary>
        /// Reads consecutive cell lists from index_p1 upward and concatenates them. In Morton order
        /// a subtree covers a contiguous run of finest-level cells, and missing keys are empty
        /// cells that get passed over. ToArray forces the walk, so a count mismatch throws here.
        /// </summary>
        static IEnumerable<V3f> GetPositions<T>(AardvarkPointCloudStore<T> storage, NodeCandidate nodeCandidate, string rootNodeName)
        {
            return EnumeratePositionLists().SelectMany(x => x).ToArray();

            IEnumerable<List<V3f>> EnumeratePositionLists()
            {
                long numberOfProcessedPoints = 0;
                ulong currentIndex = nodeCandidate.index_p1;
                while (numberOfProcessedPoints < nodeCandidate.numPoints)
                {
                    string positionsKey = GetStorageKey(rootNodeName, currentIndex, "p");
                    var positions = storage.GetListPositions(positionsKey);
                    currentIndex++;
                    if (positions != null)
                    {
                        numberOfProcessedPoints += positions.Count;
                        yield return positions;
                    }
                }

                // Reading stops once the total reaches numPoints, so a total above it means the
                // stored lists disagree with the pyramid counts.
                if (numberOfProcessedPoints != nodeCandidate.numPoints)
                    throw new Exception();
            }
        }

        static IEnumerable<T> GetColors<T>(AardvarkPointCloudStore<T> store, NodeCandidate nodeCandidate, string rootNodeName)
        {
            return EnumerateColorLists().SelectMany(x => x);

            IEnumerable<List<T>> EnumerateColorLists()
            {
                long numberOfProcessedPoints = 0;
                ulong currentIndex = nodeCandidate.index_p1;
                while (numberOfProcessedPoints < nodeCandidate.numPoints)
                {
                    var colorsKey = GetStorageKey(rootNodeName, currentIndex, "c");
                    var colors = store.GetListColors(colorsKey);
                    currentIndex++;
                    if (colors != null)
                    {
                        numberOfProcessedPoints += colors.Count;
                        yield return colors;
                    }
                }

                if (numberOfProcessedPoints != nodeCandidate.numPoints)
                    throw new Exception();
            }
        }

        /// <summary>
        /// Yields (position, color) pairs lazily, reading each cell's two lists only when
        /// enumeration reaches it, so an oversized candidate's points stay in the store until its
        /// node is split.
        /// </summary>
        static IEnumerable<(V3f, T)> GetEnumerator<T>(AardvarkPointCloudStore<T> store, NodeCandidate nodeCandidate, string rootNodeName)
        {
            long numberOfProcessedPoints = 0;
            ulong currentIndex = nodeCandidate.index_p1;
            while (numberOfProcessedPoints < nodeCandidate.numPoints)
            {
                string positionsKey = GetStorageKey(rootNodeName, currentIndex, "p");
                string colorsKey = GetStorageKey(rootNodeName, currentIndex, "c");

                List<V3f> positions = store.GetListPositions(positionsKey);
                List<T> colors = store.GetListColors(colorsKey);
                currentIndex++;

                if (positions != null)
                {
                    // A missing color list makes colors?.Count null, which also fails this
                    // comparison.
                    if (positions.Count != colors?.Count)
                        throw new Exception("positions and colors array have different size");

                    for (int i = 0; i < positions.Count; i++)
                    {
                        yield return (positions[i], colors[i]);
                    }

                    numberOfProcessedPoints += positions.Count;
                }
            }

            if (numberOfProcessedPoints != nodeCandidate.numPoints)
                throw new Exception();
        }

        /// <summary>
        /// Example: node "r0", cell 1536 and type "p" give "r0_1536p".
        /// </summary>
        static string GetStorageKey(string nodeName, ulong gridIndex, string type) 
            => $"{nodeName}_{gridIndex}{type}";

        /// <summary>
        /// Scales and truncates each coordinate to a cell index, then clamps it. With min 0, size
        /// 10 and 16 cells, x = 4.9 gives 7, while x = 10 gives 16 and is clamped to 15. Passing iz
        /// first puts z in the lowest interleaved bit and x in the highest, the order createNodes
        /// uses when it derives child coordinates from a digit.
        /// </summary>
        public static ulong GetGridIndex(V3f position, V3d min, V3d size, long counterGridSize)
        {
            double x = position.X;
            double y = position.Y;
            double z = position.Z;

            long ix = (long)(counterGridSize * (x - min.X) / size.X);
            long iy = (long)(counterGridSize * (y - min.Y) / size.Y);
            long iz = (long)(counterGridSize * (z - min.Z) / size.Z);

            ix = Math.Max(0, Math.Min(ix, counterGridSize - 1));
            iy = Math.Max(0, Math.Min(iy, counterGridSize - 1));
            iz = Math.Max(0, Math.Min(iz, counterGridSize - 1));

            return mortonEncode_magicbits(Convert.ToUInt32(iz),
                Convert.ToUInt32(iy),
                Convert.ToUInt32(ix));
        }

        /// <summary>
        /// Spreads the low 21 bits of a so that input bit k lands at output bit 3k; for example
        /// 0b11 becomes 0b1001.
        /// </summary>
        private static ulong splitBy3(uint a)
        {
            ulong ua = a & 0x1fffff;
            ua = (ua | ua << 32) & 0x1f00000000ffff;
            ua = (ua | ua << 16) & 0x1f0000ff0000ff;
            ua = (ua | ua << 8) & 0x100f00f00f00f00f;
            ua = (ua | ua << 4) & 0x10c30c30c30c30c3;
            ua = (ua | ua << 2) & 0x1249249249249249;
            return ua;
        }

        /// <summary>
        /// Interleaves three coordinates: x fills bits 0, 3, 6 and so on, y bits 1, 4, and z bits
        /// 2, 5. Example: (1,0,0) gives 1, (0,1,0) gives 2, (0,0,1) gives 4 and (1,1,1) gives 7.
        /// </summary>
        static ulong mortonEncode_magicbits(uint x, uint y, uint z)
        {
            ulong code = 0x0;
            code |= splitBy3(x) | splitBy3(y) << 1 | splitBy3(z) << 2;

            return code;
        }

        /// <summary>
        /// Counts points per Morton cell while buffering them per cell, flushing to the store every
        /// GridFlushPointsCount points. The returned counts exclude skipped points, so they match
        /// what the store holds for each cell.
        /// </summary>
        static long[] createGrid<T>(Node<T> node, long gridSize, out long skipped)
        {
            V3d min = node.Min;
            V3d size = node.Max - min;

            var counterGrid = new long[gridSize * gridSize * gridSize];
            long skippedPoints = 0;

            var gridPositions = new V3f[counterGrid.Length];
            var bufferedPositions = new List<V3f>[counterGrid.Length];
            var bufferedColors = new List<T>[counterGrid.Length];

            long bufferedCount = 0;

            foreach (var (position, color) in node.Enumerator)
            {
                ulong gridIndex = GetGridIndex(position, min, size, gridSize);

                // avoid duplicates
                if ((counterGrid[gridIndex] > 0) && !Vec.AnyDifferent(gridPositions[gridIndex], position))
                {
                    // Only the last point accepted into the same cell is compared, so an identical
                    // point is kept if another point entered that cell in between.
                    skippedPoints++;
                    continue;
                }

                counterGrid[gridIndex]++;
                gridPositions[gridIndex] = position;
                (bufferedPositions[gridIndex] ??= new List<V3f>()).Add(position);
                (bufferedColors[gridIndex] ??= new List<T>()).Add(color);
                if (++bufferedCount >= GridFlushPointsCount)
                {
                    flushGrid(node, bufferedPositions, bufferedColors);
                    bufferedCount = 0;
                }
            }

            // Writes whatever remains from the last partial batch.
            flushGrid(node, bufferedPositions, bufferedColors);

            // Once the points sit in cell entries, the entries keyed by the node's name plus "p"
            // and "c" are removed.
            node.Store.Remove(node.Name + "p");
            node.Store.Remove(node.Name + "c");
            node.Enumerator = null;
            skipped = skippedPoints;
            return counterGrid;
        }

        /// <summary>
        /// Appends each non-empty buffer to the list already stored under the node's cell key, or
        /// stores it as a new list, then clears the buffer for the next batch.
        /// </summary>
        static void flushGrid<T>(Node<T> node, List<V3f>[] bufferedPositions, List<T>[] bufferedColors)
        {
            for (var i = 0; i < bufferedPositions.Length; i++)
            {
                if (bufferedPositions[i] == null)
                    continue;

                var positionsKey = GetStorageKey(node.Name, (ulong)i, "p");
                var colorsKey = GetStorageKey(node.Name, (ulong)i, "c");

                var positions = node.Store.GetListPositions(positionsKey);
                if (positions == null)
                    positions = bufferedPositions[i];
                else
                    positions.AddRange(bufferedPositions[i]);
                    
                var colors = node.Store.GetListColors(colorsKey);
                if (colors == null)
                    colors = bufferedColors[i];
                else
                    colors.AddRange(bufferedColors[i]);

                node.Store.SetEnumerablePositions(positionsKey, positions);
                node.Store.SetEnumerableColors(colorsKey, colors);

                bufferedPositions[i] = null;
                bufferedColors[i] = null;
            }
        }

        /// <summary>
        /// The finest level is the grid itself, and each coarser cell holds the sum of its eight
        /// children. With gridSize 16 there are coarser levels of 1, 8, 64 and 512 cells, and
        /// pyramid[0][0] is the total.
        /// </summary>
        public static long[][] createSumPyramid(long[] grid, long gridSize)
        {
            long levels = (long)Math.Log2(gridSize);
            var sumPyramid = new long[levels + 1][];

            for (long level = 0; level < levels; level++)
            {
                int pyramidLevelSize = (int)Math.Pow(8, level);
                sumPyramid[level] = new long[pyramidLevelSize];
            }

            sumPyramid[levels] = grid;
            long c = gridSize / 2;
            for (long level = levels - 1; level >= 0; level--)
            {
                for (long z = 0; z < c; z++)
                {
                    for (long y = 0; y < c; y++)
                    {
                        for (long x = 0; x < c; x++)
                        {
                            // The Morton code of (2x, 2y, 2z) is eight times that of (x, y, z), so
                            // a cell's eight children are the consecutive entries mortonIndex to
                            // mortonIndex + 7.
                            ulong mortonIndex = mortonEncode_magicbits(Convert.ToUInt32(2 * x), Convert.ToUInt32(2 * y), Convert.ToUInt32(2 * z));
                            
                            long sum = 0;
                            for (uint i = 0; i < 8; i++)
                            {
                                sum += sumPyramid[level + 1][mortonIndex + i];
                            }

                            ulong index = mortonEncode_magicbits(Convert.ToUInt32(x), Convert.ToUInt32(y), Convert.ToUInt32(z));
                            sumPyramid[level][index] = sum;
                        }
                    }

                }
                // c is the cells per axis on the level being filled: 8, 4, 2, then 1.
                c /= 2;
            }

            return sumPyramid;
        }

        /// <summary>
        /// Walks the pyramid depth-first from the root cell. A cell becomes a candidate when it
        /// holds between 1 and maxPointsPerChunk points, or when it lies on the finest level with
        /// any points; larger cells are replaced by their non-empty children.
        /// </summary>
        public static List<NodeCandidate> createNodes(long[][] pyramid, long maxPointsPerChunk)
        {
            var indexPyramid = new long[pyramid.Length][];
            for (int i = 0; i < pyramid.Length; i++)
            {
                indexPyramid[i] = new long[pyramid[i].Length];
            }

            for (int j = 1; j < pyramid.Length; j++)
            {
                long[] levelArray = pyramid[j];
                for (int k = 1; k < levelArray.Length; k++)
                {
                    // Each entry holds the sum of all earlier cells on its level; for example,
                    // counts 3, 0, 5 give 0, 3, 3.
                    indexPyramid[j][k] = indexPyramid[j][k - 1] + levelArray[k - 1];
                }
            }

            var smallestLevel = pyramid.Length - 1;

            var nodes = new List<NodeCandidate>();
            var stack = new List<NodeCandidate>() { new NodeCandidate() { numPoints = pyramid[0][0] } };
            while (!stack.IsEmpty())
            {
                var node = stack.Last();
                stack.RemoveAt(stack.Count - 1);

                long level = node.level;

                uint pX = (uint)node.x;
                uint pY = (uint)node.y;
                uint pZ = (uint)node.z;

                var mortonIndex = mortonEncode_magicbits(pZ, pY, pX);
                var numPoints = pyramid[level][mortonIndex];

                if (level == smallestLevel)
                {
                    if (numPoints > 0)
                        nodes.Add(node);
                }
                else if (numPoints > maxPointsPerChunk)
                {
                    for (uint i = 0; i < 8; i++)
                    {
                        ulong childIndex = mortonEncode_magicbits(2 * pZ, 2 * pY, 2 * pX) + i;
                        var n = pyramid[level + 1][childIndex];

                        if (n > 0)
                        {
                            // index_p1 is the child's first finest-level cell, and each child of a
                            // level-l cell spans 8^(smallestLevel - l - 1) cells. With
                            // smallestLevel 4, child 3 of the root starts at 3 × 512 = 1536, and
                            // its child 2 starts at 1536 + 2 × 64 = 1664.
                            var childNode = new NodeCandidate()
                            {
                                index_p1 = i * (ulong)Math.Pow(8, smallestLevel - level - 1) + node.index_p1,
                                level = level + 1,
                                name = node.name + i,
                                indexStart = indexPyramid[level + 1][childIndex],
                                numPoints = n,
                                x = 2 * node.x + ((i & 0b100) >> 2),
                                y = 2 * node.y + ((i & 0b010) >> 1),
                                z = 2 * node.z + (i & 0b001)
                            };

                            stack.Add(childNode);
                        }
                    }
                }
                else if (numPoints > 0)
                {
                    nodes.Add(node);
                }
            }
            return nodes;
        }

        /// <summary>
        /// Shared by every ProcessNode call of one buildHierarchy run; the counters change only
        /// through Interlocked.
        /// </summary>
        private sealed class BuildState<T>
        {
            public int maxPointsPerChunk;
            public ICollection<CloudParseIssueType> parseErrorDetails;
            public int createdNodesCount;
            public long processedPointsCount;
            public long totalPointsCount;
            public int numNodes;

            /// <summary>
            /// Credits as processed the node's points minus those handed on to nodes needing
            /// another step. Example: with 10,000,000 points in total, a first node of 4,000,000
            /// whose oversized children hold 1,000,000 adds 3,000,000 and reports 30%. The
            /// recursion ends when a step returns no oversized nodes.
            /// </summary>
            public void ProcessNode(Node<T> current, ParallelProgress distributingProgress)
            {
                long currentPointsCount = current.EnumeratingPointsCount;
                var nextNodes = buildHierarchyStep(current, maxPointsPerChunk, out int stepNodesCount, parseErrorDetails);
                Interlocked.Add(ref createdNodesCount, stepNodesCount);
                long processed = Interlocked.Add(ref processedPointsCount, currentPointsCount - nextNodes.Sum(x => x.EnumeratingPointsCount));
                distributingProgress.Report((int)(processed * 100 / totalPointsCount));
                ParallelHelper.ForEach(nextNodes, x => ProcessNode(x, distributingProgress));
            }
        }
    }
}
