using System.Collections.Generic;

namespace Welletec.Pilot.DocumentComparer.OverlayEngine
{
    /// <summary>
    /// A region of an ink image where it holds ink the other image lacks: its bounds in pixels
    /// and its mask, one byte a pixel row after row, 255 where the ink differs and 0 elsewhere.
    /// </summary>
    public sealed class InkRegion
    {
        public InkRegion(int x, int y, int width, int height, byte[] mask)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
            Mask = mask;
        }

        public int X { get; }

        public int Y { get; }

        public int Width { get; }

        public int Height { get; }

        public byte[] Mask { get; }
    }

    /// <summary>
    /// What the overlay compare sees of two renders of a page laid one on the other from the same
    /// top left corner: the ink one has and the other lacks.
    /// </summary>
    public static class InkDifference
    {
        /// <summary>
        /// Ink strengths (0 paper, 255 full ink) that differ by no more than this are the same
        /// ink at medium sensitivity; smaller changes are anti-aliasing (DiffOptionsProvider
        /// gives the threshold of the sensitivity chosen).
        /// </summary>
        public const int INK_THRESHOLD = 64;

        /// <summary>
        /// Differing pixels are gathered in square cells of this side; touching cells (sides or
        /// corners) form one region.
        /// </summary>
        public const int REGION_CELL = 16;

        /// <summary>
        /// The regions of ink that the image has and the other (null for none, so all the ink)
        /// lacks; the other's pixels beyond its size count as paper.
        /// </summary>
        public static List<InkRegion> Find(InkImage ink, InkImage other)
        {
            var width = ink.Width;
            var height = ink.Height;
            var differs = new bool[width * height];
            var columns = (width + REGION_CELL - 1) / REGION_CELL;
            var rows = (height + REGION_CELL - 1) / REGION_CELL;
            var cells = new bool[columns * rows];
            var threshold = DiffOptionsProvider.GetInkThreshold();
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    var otherInk = other != null && x < other.Width && y < other.Height ? other[x, y] : 0;
                    if (ink[x, y] - otherInk > threshold)
                    {
                        differs[y * width + x] = true;
                        cells[y / REGION_CELL * columns + x / REGION_CELL] = true;
                    }
                }
            }

            var regions = new List<InkRegion>();
            var seen = new bool[cells.Length];
            for (var start = 0; start < cells.Length; start++)
            {
                if (!cells[start] || seen[start])
                    continue;

                int minColumn = int.MaxValue, minRow = int.MaxValue, maxColumn = -1, maxRow = -1;
                var stack = new Stack<int>();
                stack.Push(start);
                seen[start] = true;
                while (stack.Count > 0)
                {
                    var cell = stack.Pop();
                    int column = cell % columns, row = cell / columns;
                    minColumn = System.Math.Min(minColumn, column);
                    maxColumn = System.Math.Max(maxColumn, column);
                    minRow = System.Math.Min(minRow, row);
                    maxRow = System.Math.Max(maxRow, row);
                    for (var dy = -1; dy <= 1; dy++)
                    {
                        for (var dx = -1; dx <= 1; dx++)
                        {
                            int c = column + dx, r = row + dy;
                            if (c < 0 || r < 0 || c >= columns || r >= rows)
                                continue;
                            var next = r * columns + c;
                            if (cells[next] && !seen[next])
                            {
                                seen[next] = true;
                                stack.Push(next);
                            }
                        }
                    }
                }

                var left = minColumn * REGION_CELL;
                var top = minRow * REGION_CELL;
                var regionWidth = System.Math.Min(width, (maxColumn + 1) * REGION_CELL) - left;
                var regionHeight = System.Math.Min(height, (maxRow + 1) * REGION_CELL) - top;
                var mask = new byte[regionWidth * regionHeight];
                for (var y = 0; y < regionHeight; y++)
                {
                    for (var x = 0; x < regionWidth; x++)
                    {
                        if (differs[(top + y) * width + left + x])
                            mask[y * regionWidth + x] = 255;
                    }
                }

                regions.Add(new InkRegion(left, top, regionWidth, regionHeight, mask));
            }

            return regions;
        }
    }
}
