using System;
using System.Collections.Generic;
using System.Linq;
using Aardvark.Base;

namespace Welletec.Pilot.BimServer.ParserCloudPoints.Sampler;

/// <summary>
/// Fills the inner nodes of the level-of-detail tree from their children, bottom up: a child
/// point moves up to the parent when no point already taken for the parent lies within the
/// parent's spacing (a grid of spacing-sized cells, not a true Poisson disk, hence the name);
/// beyond maxPointsPerChunk the parent takes an even spread of those points.
/// The root's spacing is the cloud's base spacing and halves at each level. A child left with
/// fewer than minPointsPerChunk points offers all of them.
/// </summary>
internal static class NotPoissonSampler
{
    public static void Sample<T>(Node<T> root, double spacing, int maxPointsPerChunk, int minPointsPerChunk, Action<int> nodeProcessed)
    {
        var processed = 0;
        SampleNode(root, spacing, maxPointsPerChunk, minPointsPerChunk, () => nodeProcessed?.Invoke(++processed));
    }

    private static void SampleNode<T>(Node<T> node, double spacing, int maxPointsPerChunk, int minPointsPerChunk, Action nodeProcessed)
    {
        if (node.IsLeaf)
        {
            nodeProcessed();
            return;
        }

        var childSpacing = spacing / 2;
        foreach (var child in node.Children.Where(x => x != null))
            SampleNode(child, childSpacing, maxPointsPerChunk, minPointsPerChunk, nodeProcessed);

        var data = new NodeData();
        var taken = new HashSet<(long, long, long)>();
        var positions = new List<V3f>();
        var colors = new List<T>();

        // The node's own points (none unless the hierarchy left some here) are kept first.
        if (node.EnumeratingPointsCount > 0)
        {
            foreach (var (p, c) in EnumerableEx.ZipTuples(node.Positions, node.Colors))
            {
                taken.Add(Cell(p, node.Min, spacing));
                positions.Add(p);
                colors.Add(c);
            }
        }

        var childPositions = new V3f[8][];
        var childColors = new T[8][];
        var candidates = new List<(int child, int point)>();
        for (var i = 0; i < 8; i++)
        {
            var child = node.Children[i];
            if (child == null || child.EnumeratingPointsCount == 0)
                continue;

            childPositions[i] = child.Positions.ToArray();
            childColors[i] = child.Colors.ToArray();
            var giveAll = childPositions[i].Length < minPointsPerChunk;
            for (var k = 0; k < childPositions[i].Length; k++)
            {
                if (giveAll || taken.Add(Cell(childPositions[i][k], node.Min, spacing)))
                    candidates.Add((i, k));
                else
                    data.numRejectedPerChild[i]++;
            }
        }

        // Over the limit the parent takes evenly spread candidates, so every child keeps a share.
        var room = Math.Max(0, maxPointsPerChunk - positions.Count);
        var step = candidates.Count > room && room > 0 ? (double)candidates.Count / room : 1.0;
        var accepted = Enumerable.Range(0, 8).Select(i => childPositions[i] == null ? null : new bool[childPositions[i].Length]).ToArray();
        for (var n = 0; n < Math.Min(room, candidates.Count); n++)
        {
            var (i, k) = candidates[(int)(n * step)];
            accepted[i][k] = true;
            positions.Add(childPositions[i][k]);
            colors.Add(childColors[i][k]);
        }

        for (var i = 0; i < 8; i++)
        {
            if (childPositions[i] == null)
                continue;
            var flags = accepted[i];
            data.acceptedChildPointFlags.Add(flags);
            data.childrensPositions[i] = childPositions[i].Where((_, k) => !flags[k]).ToArray();
            data.childrensColors[i] = null;
            node.Children[i].SetPoints(data.childrensPositions[i], childColors[i].Where((_, k) => !flags[k]).ToArray());
        }

        node.SetPoints(positions, colors);
        nodeProcessed();
    }

    private static (long, long, long) Cell(V3f p, V3d min, double spacing) =>
        ((long)Math.Floor((p.X - min.X) / spacing), (long)Math.Floor((p.Y - min.Y) / spacing), (long)Math.Floor((p.Z - min.Z) / spacing));
}
