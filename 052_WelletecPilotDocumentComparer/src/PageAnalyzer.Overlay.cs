using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Welletec.Pilot.DocumentComparer.OverlayEngine;
using Welletec.Pilot.XpsRender.TileRender;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.DocumentComparer
{
    /// <summary>
    /// The overlay compare: the paired pages are rendered at OVERLAY_RENDER_SCALE and laid one on
    /// the other; the ink one page has and the other lacks is that page's difference.
    /// </summary>
    public partial class PageAnalyzer
    {
        private async Task<ComparedDocs> CompareViaOverlayEngineAsync(CompareArea area, DocumentContext doc1,
            DocumentContext doc2, int[] leftPages, int[] rightPages, CompareProgressCounter counter,
            CancellationToken cancellationToken)
        {
            using (var tiles1 = new TilesManager(doc1.GetStream(DocumentUsageArea.Original), doc1.Strategy.DocumentKind))
            using (var tiles2 = new TilesManager(doc2.GetStream(DocumentUsageArea.Original), doc2.Strategy.DocumentKind))
            {
                var left = OneBasedPages(leftPages, tiles1.PageCount, nameof(leftPages));
                var right = OneBasedPages(rightPages, tiles2.PageCount, nameof(rightPages));
                var pageCount = Math.Min(left.Length, right.Length);

                var sizes1 = await LoadPagesAsync(tiles1, left, cancellationToken);
                var sizes2 = await LoadPagesAsync(tiles2, right, cancellationToken);
                var orphans = FindOrphanAreas(area, p => sizes1[p], p => sizes2[p], left, right, pageCount);
                counter.AddTotal(pageCount + orphans.Count);

                var placements1 = left.Select(_ => new List<OverlayPlacement>()).ToArray();
                var placements2 = right.Select(_ => new List<OverlayPlacement>()).ToArray();
                var slots = new SemaphoreSlim(MAX_PARALLEL_PAGE_COMPARES);
                var compares = new List<Task>();

                for (var i = 0; i < pageCount; i++)
                {
                    var first = left[i] - 1;
                    var second = right[i] - 1;
                    Rect rect1, rect2;
                    if (area.IsEmpty)
                    {
                        // Whole pages: the part both pages have; the rest is an orphan area.
                        rect1 = rect2 = new Rect(0, 0,
                            Math.Min(sizes1[first].Item1, sizes2[second].Item1),
                            Math.Min(sizes1[first].Item2, sizes2[second].Item2));
                    }
                    else
                    {
                        rect1 = area.Left;
                        rect2 = new Rect(area.Right.X, area.Right.Y, area.Left.Width, area.Left.Height);
                    }

                    await slots.WaitAsync(cancellationToken);
                    InkImage ink1, ink2;
                    Point origin1, origin2;
                    try
                    {
                        (ink1, origin1) = await RenderInkAsync(tiles1, first, rect1, cancellationToken);
                        (ink2, origin2) = await RenderInkAsync(tiles2, second, rect2, cancellationToken);
                    }
                    catch
                    {
                        slots.Release();
                        throw;
                    }

                    var index = i;
                    compares.Add(RunReleasingSlot(slots, () =>
                    {
                        var found1 = Placements(ink1, ink2, origin1);
                        var found2 = Placements(ink2, ink1, origin2);
                        // The orphan strips of the same pages may be added at the same time.
                        lock (placements1[index])
                        {
                            placements1[index].AddRange(found1);
                        }

                        lock (placements2[index])
                        {
                            placements2[index].AddRange(found2);
                        }

                        counter.Step();
                        return true;
                    }));
                }

                foreach (var orphan in orphans)
                {
                    var tiles = orphan.inFirst ? tiles1 : tiles2;
                    await slots.WaitAsync(cancellationToken);
                    InkImage ink;
                    Point origin;
                    try
                    {
                        (ink, origin) = await RenderInkAsync(tiles, orphan.pageIndex, orphan.rect, cancellationToken);
                    }
                    catch
                    {
                        slots.Release();
                        throw;
                    }

                    var target = orphan.inFirst ? placements1[orphan.index] : placements2[orphan.index];
                    compares.Add(RunReleasingSlot(slots, () =>
                    {
                        // No partner: all its ink is the difference.
                        var placements = Placements(ink, null, origin);
                        lock (target)
                        {
                            target.AddRange(placements);
                        }

                        counter.Step();
                        return true;
                    }));
                }

                await Task.WhenAll(compares);
                cancellationToken.ThrowIfCancellationRequested();

                var diffs1 = placements1.Select(OverlaysAsDiffResult).ToArray();
                var diffs2 = placements2.Select(OverlaysAsDiffResult).ToArray();
                FillScrollRects(diffs1);
                FillScrollRects(diffs2);

                var result = new ComparedDocs(diffs1.ToList(), diffs2.ToList(), DocPointsSortMode.InterleavedByPage);
                result.IsIdentical = IsIdentical(result.Doc1, result.Doc2);
                return result;
            }
        }

        /// <summary>
        /// The one-based page numbers to compare: those given, or every page; a number outside the
        /// document throws.
        /// </summary>
        private static int[] OneBasedPages(int[] pages, int pageCount, string name)
        {
            if (pages == null || pages.Length == 0)
                return Enumerable.Range(1, pageCount).ToArray();
            if (pages.Any(p => p < 1 || p > pageCount))
                throw new ArgumentOutOfRangeException(name);
            return pages;
        }

        private static async Task<Dictionary<int, (int, int)>> LoadPagesAsync(TilesManager tiles, int[] pages,
            CancellationToken cancellationToken)
        {
            var sizes = new Dictionary<int, (int, int)>();
            foreach (var page in pages.Select(p => p - 1).Distinct())
            {
                sizes[page] = await tiles.LoadPage(page, cancellationToken);
            }

            return sizes;
        }

        /// <summary>
        /// Renders an area of a page (page units) as ink, with the area's top left corner in
        /// render pixels; a page the renderer gives no image for is blank.
        /// </summary>
        private static async Task<(InkImage, Point)> RenderInkAsync(TilesManager tiles, int page, Rect rect,
            CancellationToken cancellationToken)
        {
            var tile = new Tile
            {
                PageNum = page,
                Left = (int)Math.Floor(rect.X * OVERLAY_RENDER_SCALE),
                Top = (int)Math.Floor(rect.Y * OVERLAY_RENDER_SCALE),
                Width = Math.Max(1, (int)(rect.Width * OVERLAY_RENDER_SCALE)),
                Height = Math.Max(1, (int)(rect.Height * OVERLAY_RENDER_SCALE)),
                Scale = OVERLAY_RENDER_SCALE
            };
            var bitmap = await Task.Run(() => tiles.GetTile(tile, cancellationToken), cancellationToken)
                         ?? CreateBlankPage(tile.Width, tile.Height);
            return (ToInk(bitmap), new Point(tile.Left, tile.Top));
        }

        private static InkImage ToInk(BitmapSource bitmap)
        {
            var gray = bitmap.Format == PixelFormats.Gray8
                ? bitmap
                : new FormatConvertedBitmap(bitmap, PixelFormats.Gray8, null, 0);
            var width = gray.PixelWidth;
            var height = gray.PixelHeight;
            var pixels = new byte[width * height];
            gray.CopyPixels(pixels, width, 0);
            for (var i = 0; i < pixels.Length; i++)
            {
                // White paper is no ink, black is full ink.
                pixels[i] = (byte)(255 - pixels[i]);
            }

            return new InkImage(width, height, pixels);
        }

        /// <summary>
        /// The regions of ink that the page has and the other page (laid on it from the same top
        /// left corner; null for none) lacks, each with the PNG of its mask. The origin is where
        /// the page's image starts, in render pixels.
        /// </summary>
        private static List<OverlayPlacement> Placements(InkImage ink, InkImage other, Point origin)
        {
            return InkDifference.Find(ink, other)
                .Select(r => new OverlayPlacement((int)origin.X + r.X, (int)origin.Y + r.Y, r.Width, r.Height,
                    MaskPng(r)))
                .ToList();
        }

        /// <summary>
        /// A Gray8 PNG of the region's mask: white where the page's ink differs, black elsewhere.
        /// </summary>
        private static byte[] MaskPng(InkRegion region)
        {
            var mask = BitmapSource.Create(region.Width, region.Height, 96, 96, PixelFormats.Gray8, null,
                region.Mask, region.Width);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(mask));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                return stream.ToArray();
            }
        }
    }
}
