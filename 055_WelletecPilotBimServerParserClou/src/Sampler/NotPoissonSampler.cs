using System;
using System.Collections.Generic;
using System.Linq;
using Aardvark.Base;

namespace Welletec.Pilot.BimServer.ParserCloudPoints.Sampler;

/// <summary>
/// Fills the inner nodes of the level-of-detail tree from their children, bottom up: a child
/// point moves up to the parent when no point already taken for the parent lies within the
/// parent's spacing (a grid of spacing-sized cells, not a true Poisson disk, hence the name).
/// The root's spacing is the cloud's base spacing and halves at each level. A parent takes at
/// most maxPointsPerChunk points; a child left with fewer than minPointsPerChunk points gives all
/// of them up.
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

        for (var i = 0; i < 8; i++)
        {
            var child = node.Children[i];
            if (child == null || child.EnumeratingPointsCount == 0)
                continue;

            var childPositions = child.Positions.ToArray();
            var childColors = child.Colors.ToArray();
            var accepted = new bool[childPositions.Length];
            var giveAll = childPositions.Length < minPointsPerChunk;
            for (var k = 0; k < childPositions.Length; k++)
            {
                if (positions.Count >= maxPointsPerChunk)
                    break;
                if (giveAll || taken.Add(Cell(childPositions[k], node.Min, spacing)))
                {
                    accepted[k] = true;
                    positions.Add(childPositions[k]);
                    colors.Add(childColors[k]);
                }
                else
                {
                    data.numRejectedPerChild[i]++;
                }
            }

            data.acceptedChildPointFlags.Add(accepted);
            data.childrensPositions[i] = childPositions.Where((_, k) => !accepted[k]).ToArray();
            data.childrensColors[i] = null;
            child.SetPoints(data.childrensPositions[i], childColors.Where((_, k) => !accepted[k]).ToArray());
        }

        node.SetPoints(positions, colors);
        nodeProcessed();
    }

    private static (long, long, long) Cell(V3f p, V3d min, double spacing) =>
        ((long)Math.Floor((p.X - min.X) / spacing), (long)Math.Floor((p.Y - min.Y) / spacing), (long)Math.Floor((p.Z - min.Z) / spacing));
}
