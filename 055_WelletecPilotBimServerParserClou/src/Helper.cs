/*
 * Octree helpers: computing a child octant's box from its parent's bounds, spotting flat boxes,
 * listing non-null children and building an 8-bit child mask.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aardvark.Base;

namespace Welletec.Pilot.BimServer.ParserCloudPoints
{
  static class Helper
  {
    public static Box3d ChildBoundingBoxOf(V3d min, V3d max, int index)
    {
      V3d size = max - min;
      V3d center = new V3d(min);
      center.X += size.X * 0.5;
      center.Y += size.Y * 0.5;
      center.Z += size.Z * 0.5;
      Box3d childBox;
      childBox = new Box3d();
      // Bit 4 of the index selects the upper X half, bit 2 the upper Y half and bit 1 the upper Z
      // half. Example: index 5 (binary 101) takes upper X, lower Y and upper Z.
      if ((index & 4) == 0)
      {
        childBox.Min.X = min.X;
        childBox.Max.X = center.X;
      }
      else
      {
        childBox.Min.X = center.X;
        childBox.Max.X = max.X;
      }
      if ((index & 2) == 0)
      {
        childBox.Min.Y = min.Y;
        childBox.Max.Y = center.Y;
      }
      else
      {
        childBox.Min.Y = center.Y;
        childBox.Max.Y = max.Y;
      }
      if ((index & 1) == 0)
      {
        childBox.Min.Z = min.Z;
        childBox.Max.Z = center.Z;
      }
      else
      {
        childBox.Min.Z = center.Z;
        childBox.Max.Z = max.Z;
      }
      return childBox;
    }
    public static bool IsDegenerate(this Box3d box, double error = 1e-08)
    {
      // A box is degenerate when any single extent is below the tolerance, so a flat slab counts
      // even if its other sides are large.
      return Math.Abs(box.Max.X - box.Min.X) < error || Math.Abs(box.Max.Y - box.Min.Y) < error || Math.Abs(box.Max.Z - box.Min.Z) < error;
    }
    public static bool IsDegenerate(this Box3f box, float error = 1e-08f)
    {
      return Math.Abs(box.Max.X - box.Min.X) < error || Math.Abs(box.Max.Y - box.Min.Y) < error || Math.Abs(box.Max.Z - box.Min.Z) < error;
    }
    public static IEnumerable<Node<T>> GetSubnodes<T>(this Node<T> node)
    {
      // A null Children array yields an empty sequence, and null slots are skipped.
      if (node.Children != null)
      {
        foreach (var n in node.Children.Where(y => y != null))
          yield return n;
      }
    }
    /// <summary>
    /// Returns a bit mask (byte) that indicates which of the 8 children nodes (octants) are subdivided further
    /// </summary>
    public static byte ChildMaskOf<T>(this Node<T> node)
    {
      var childMask = 0;
      for (int i = 0; i < 8; i++)
      {
        // IsLeaf is checked before indexing Children, so a leaf always gives 0. Example: only
        // children 0 and 3 present gives 1 + 8 = 9.
        if (!node.IsLeaf && node.Children[i] != null)
        {
          childMask |= 1 << i;
        }
      }
      return Convert.ToByte(childMask);
    }
  }
}
