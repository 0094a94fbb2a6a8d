/*
 * Two helpers over lists of WPF Rect values: one drops exact duplicate rectangles and keeps the
 * order of first occurrence, and the other merges runs of neighbouring overlapping rectangles into
 * single rectangles, giving fewer marks to draw.
 */
using System.Collections.Generic;
using System.Windows;

namespace Welletec.Pilot.DocumentComparer
{
    static class ComparerUtils
    {
        public static List<Rect> RemoveSameRects(List<Rect> inputList)
        {
            var outputList = new List<Rect>();
            // Contains compares Rect values by their coordinates and size, so only exact copies
            // are dropped, and each item is checked against every kept item.
            foreach (var r in inputList)
                if (!outputList.Contains(r))
                    outputList.Add(r);
            return outputList;
        }

        /// <summary>
        /// Only neighbours in list order are merged: for [A, B, C] where A meets B but A∪B does not
        /// meet C, the result is [A∪B, C]. A rectangle that meets a later item but not the next one
        /// stays separate, and an empty input gives an empty list.
        /// </summary>
        public static List<Rect> UnionRectsForScrollBar(List<Rect> inputList)
        {
            var outputList = new List<Rect>();

            var resultRect = Rect.Empty;
            for (int i = 0; i < inputList.Count; i++)
            {
                var currentRect = inputList[i];
                // An empty accumulator means the previous run was just emitted, so a new run
                // starts from the current rectangle.
                if (resultRect.Equals(Rect.Empty))
                    resultRect = currentRect;
                // The last item ends the loop after its run is emitted, which also keeps
                // inputList[i + 1] in range below.
                if (i + 1 == inputList.Count)
                {
                    outputList.Add(resultRect);
                    break;
                }
                var nextRect = inputList[i + 1];
                // Rect is a struct and Union grows the local resultRect in place, so the widened
                // rectangle is what gets tested against the following item.
                if (resultRect.IntersectsWith(nextRect))
                    resultRect.Union(nextRect);
                else
                {
                    outputList.Add(resultRect);
                    resultRect = Rect.Empty;
                }
            }
            return outputList;
        }
    }
}
