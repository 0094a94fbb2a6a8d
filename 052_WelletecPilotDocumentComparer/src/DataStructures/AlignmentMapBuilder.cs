using System.Collections.Generic;
using System.Linq;
using DiffMatchPatch;

namespace Welletec.Pilot.DocumentComparer.DataStructures
{
    /// <summary>
    /// Builds the scroll alignment of a text compare from the text both documents share: every
    /// equal stretch of the flow diff is one run, and each line of it where the glyph of either
    /// document moves to a new place gives an anchor at the tops of the glyphs on both sides.
    /// </summary>
    internal static class AlignmentMapBuilder
    {
        /// <summary>
        /// Glyphs are the table-free flow streams the diff was made from; table cells are diffed
        /// on their own and give no anchors. An anchor that would lead back up in either document
        /// is skipped, so the anchors ascend in both.
        /// </summary>
        public static AlignmentMap Build(List<List<ProtoGlyph>> glyphs1, List<List<ProtoGlyph>> glyphs2,
            List<Diff> diffs, TableDiffEngine.Plan tablePlan)
        {
            var chars1 = CharGlyphs(glyphs1);
            var chars2 = CharGlyphs(glyphs2);
            var anchors = new List<AlignmentAnchor>();
            int position1 = 0, position2 = 0;
            for (var run = 0; run < diffs.Count; run++)
            {
                var length = diffs[run].text.Length;
                if (diffs[run].operation == Operation.EQUAL)
                {
                    for (var i = 0; i < length; i++)
                    {
                        var index1 = position1 + i;
                        var index2 = position2 + i;
                        if (index1 >= chars1.Count || index2 >= chars2.Count)
                            break;
                        TryAdd(anchors, chars1[index1], chars2[index2], run);
                    }
                }

                if (diffs[run].operation != Operation.INSERT)
                    position1 += length;
                if (diffs[run].operation != Operation.DELETE)
                    position2 += length;
            }

            return new AlignmentMap(anchors);
        }

        private static void TryAdd(List<AlignmentAnchor> anchors, ProtoGlyph glyph1, ProtoGlyph glyph2, int run)
        {
            var y1 = glyph1.StartPoint.Y;
            var y2 = glyph2.StartPoint.Y;
            if (anchors.Count > 0)
            {
                var last = anchors[anchors.Count - 1];
                // The same line on both sides gives no new anchor.
                if (last.Page1 == glyph1.PageNumber && last.Y1 == y1 && last.Page2 == glyph2.PageNumber && last.Y2 == y2)
                    return;
                if (IsAbove(glyph1.PageNumber, y1, last.Page1, last.Y1) || IsAbove(glyph2.PageNumber, y2, last.Page2, last.Y2))
                    return;
            }

            anchors.Add(new AlignmentAnchor(glyph1.PageNumber, y1, glyph2.PageNumber, y2, run));
        }

        private static bool IsAbove(int page, double y, int otherPage, double otherY)
        {
            return page < otherPage || page == otherPage && y < otherY;
        }

        /// <summary>
        /// The glyph of each character of the stream, in the order the diff text was built.
        /// </summary>
        private static List<ProtoGlyph> CharGlyphs(List<List<ProtoGlyph>> glyphs)
        {
            return glyphs.SelectMany(page => page)
                .SelectMany(glyph => Enumerable.Repeat(glyph, glyph.Str.Length))
                .ToList();
        }
    }
}
