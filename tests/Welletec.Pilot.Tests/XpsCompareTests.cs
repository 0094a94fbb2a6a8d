/*
 * Tests the document comparer. AreaMatcher finds a cropped area of a page in a whole page, or only
 * within a radius of a guessed spot. AlignmentMap projects scroll offsets between two documents
 * through matched anchors. InkDifference reports the ink one render has and the other lacks, as
 * cell-aligned regions. Pages are built from seeded random marks or from explicit rectangles, so
 * every run sees the same images.
 */
using System;
using Welletec.Pilot.DocumentComparer.DataStructures;
using Welletec.Pilot.DocumentComparer.OverlayEngine;
using Xunit;

namespace Welletec.Pilot.Tests
{
    public class XpsCompareTests
    {
        // A page of ink: scattered marks from a fixed seed, so every spot looks different.
        private static InkImage Page(int width, int height)
        {
            var random = new Random(7);
            var ink = new byte[width * height];
            for (var i = 0; i < 400; i++)
            {
                int x = random.Next(width - 3), y = random.Next(height - 3);
                for (var dy = 0; dy < 3; dy++)
                    for (var dx = 0; dx < 3; dx++)
                        ink[(y + dy) * width + x + dx] = 255;
            }
            return new InkImage(width, height, ink);
        }

        [Fact]
        public void Overlay_finds_an_area_of_one_page_in_the_other_and_snaps_to_it_only_near()
        {
            var page = Page(120, 100);
            var area = page.Crop(40, 30, 24, 20);

            var match = AreaMatcher.Find(area, page);
            Assert.NotNull(match);
            Assert.Equal((40, 30), (match.Value.X, match.Value.Y));
            Assert.True(match.Value.IsReliable);

            // The search covers only 4 pixels around (42, 31). The true spot (40, 30) is within
            // reach, but from (60, 60) it is not, so that search gives null.
            var near = AreaMatcher.FindNear(area, page, 42, 31, 4);
            Assert.Equal((40, 30), (near.Value.X, near.Value.Y));
            Assert.Null(AreaMatcher.FindNear(area, page, 60, 60, 4));
        }

        [Fact]
        public void Overlay_refuses_a_blank_area_and_one_larger_than_the_page()
        {
            var page = Page(60, 50);
            Assert.Null(AreaMatcher.Find(new InkImage(10, 10, new byte[100]), page));
            Assert.Null(AreaMatcher.Find(Page(70, 20), page));
        }

        // Scroll alignment of two compared documents: anchors on pages, placed by the page tops.
        [Fact]
        public void Alignment_maps_offsets_between_documents_through_anchors_placed_on_their_pages()
        {
            // Each anchor pairs a page and offset in the first document with a page and offset in
            // the second. The page tops turn these into document offsets: 100 to 130 for the first
            // anchor and 1040 to 1140 for the second.
            var map = new AlignmentMap(new[]
            {
                new AlignmentAnchor(0, 100, 0, 130, 1),
                new AlignmentAnchor(1, 40, 1, 40, 1),
                new AlignmentAnchor(5, 0, 0, 0, 2), // no page 5 in the first document: dropped
            });

            var projection = map.Project(new double[] { 0, 1000 }, new double[] { 0, 1100 });

            // Before the first anchor an offset shifts by that anchor's difference, so 50 becomes
            // 50 + 30 = 80. Between anchors it interpolates: 570 is halfway from 100 to 1040, so
            // it lands halfway from 130 to 1140, at 635. Past the last anchor it shifts by 100.
            Assert.Equal(80, projection.Forward(50));
            Assert.Equal(635, projection.Forward(570));
            Assert.Equal(1140, projection.Forward(1040));
            Assert.Equal(2100, projection.Forward(2000));
            Assert.Equal(1040, projection.Backward(1140));
            // 500 lies between two anchors with the same last argument, so it is inside a match.
            // 50 lies before every anchor, so it is not.
            Assert.True(projection.IsWithinMatch(500, true));
            Assert.False(projection.IsWithinMatch(50, true));
        }

        [Fact]
        public void Alignment_is_the_identity_without_page_tops_and_no_match_across_runs()
        {
            var map = new AlignmentMap(new[] { new AlignmentAnchor(0, 10, 0, 20, 1), new AlignmentAnchor(0, 90, 0, 70, 2) });

            Assert.Equal(55, map.Project(null, new double[] { 0 }).Forward(55));
            var projection = map.Project(new double[] { 0 }, new double[] { 0 });
            Assert.False(projection.IsWithinMatch(50, true));
            // The two anchors have different last arguments, so 50 is not within a match. It still
            // interpolates: halfway from 10 to 90 maps to halfway from 20 to 70, which is 45.
            Assert.Equal(45, projection.Forward(50));
            Assert.True(new AlignmentMap(null).IsEmpty);
        }

        // Overlay compare of two renders of a page: the ink one has and the other lacks.
        private static InkImage Marked(int width, int height, params (int x, int y, int w, int h, byte ink)[] marks)
        {
            var ink = new byte[width * height];
            foreach (var m in marks)
                for (var y = m.y; y < m.y + m.h; y++)
                    for (var x = m.x; x < m.x + m.w; x++)
                        ink[y * width + x] = m.ink;
            return new InkImage(width, height, ink);
        }

        [Fact]
        public void Overlay_difference_is_the_ink_a_render_adds_in_cell_aligned_regions()
        {
            // The second render adds a 6x3 mark at (40, 20). With 16-pixel cells that mark falls
            // in the cell at (32, 16), so the region is that cell, and its mask holds the ink at
            // offset (8, 4) inside it.
            var before = Marked(64, 48, (2, 2, 10, 4, 255));
            var after = Marked(64, 48, (2, 2, 10, 4, 255), (40, 20, 6, 3, 255));

            var added = Assert.Single(InkDifference.Find(after, before));
            Assert.Equal((32, 16, 16, 16), (added.X, added.Y, added.Width, added.Height));
            Assert.Equal(255, added.Mask[(20 - 16) * 16 + 40 - 32]);
            Assert.Equal(0, added.Mask[0]);
            // Swapping the renders reports nothing, because ink found only in the second argument
            // is not counted as added.
            Assert.Empty(InkDifference.Find(before, after));
        }

        [Fact]
        public void Overlay_ignores_faint_changes_joins_touching_cells_and_takes_missing_pixels_as_paper()
        {
            // An anti-aliasing change (up to the threshold) is the same ink.
            Assert.Empty(InkDifference.Find(Marked(32, 32, (0, 0, 8, 8, 200)), Marked(32, 32, (0, 0, 8, 8, 140))));

            // Marks in corner-touching cells are one region; the other render is smaller.
            var page = Marked(64, 48, (14, 14, 2, 2, 255), (16, 16, 2, 2, 255), (56, 4, 4, 4, 255));
            // The second render is 32x32, so pixels beyond it count as paper. The marks at (14,
            // 14) and (16, 16) fall in cells (0, 0) and (16, 16), which touch at a corner and
            // merge into one 32x32 region. The mark at (56, 4) forms its own region at (48, 0).
            var regions = InkDifference.Find(page, Marked(32, 32));
            Assert.Equal(2, regions.Count);
            Assert.Equal((0, 0, 32, 32), (regions[0].X, regions[0].Y, regions[0].Width, regions[0].Height));
            Assert.Equal((48, 0, 16, 16), (regions[1].X, regions[1].Y, regions[1].Width, regions[1].Height));
        }
    }
}
