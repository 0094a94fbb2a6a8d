/*
 * Finds where a selected rectangle of a page lies on a page of another document by rendering both
 * as one-channel ink images and matching them with AreaMatcher. LocateAsync first matches the
 * whole area at a reduced scale inside a search window, then refines a chosen part of the area at
 * FINE_SCALE close to that coarse hit. RefineAsync runs only the fine step around a given
 * approximate position. Every public method opens its own streams and tile managers and disposes
 * them before it returns, so calls share no state. RenderGhostAsync turns the area's ink into a
 * tinted, transparent image sized in page units.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Welletec.Pilot.XpsRender.TileRender;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.DocumentComparer.OverlayEngine
{
    /// <summary>
    /// Находит, на какое место на другой странице переложилась выбранная область.
    /// </summary>
    public static class AreaLocator
    {
        /// <summary>
        /// Шаблон для поиска.
        /// Картинку области сжимают так,
        /// чтобы её длинная сторона была не длиннее этого значения.
        /// </summary>
        private const double SEARCH_TEMPLATE_SIDE = 512;

        /// <summary>
        /// Масштаб картинок при окончательной проверке.
        /// </summary>
        private const double FINE_SCALE = 2;

        private const double FINE_TEMPLATE_SIDE = 1600;

        /// <summary>
        /// Наибольшая длинная сторона картинки копии области.
        /// </summary>
        private const double GHOST_SIDE = 2048;

        /// <summary>
        /// Наибольший масштаб картинки области.
        /// </summary>
        private const double MAX_SCALE = 2;

        /// <summary>
        /// Грубо ищет место области на другой странице.
        /// </summary>
        public static async Task<Rect?> LocateAsync(
            DocumentContext source,
            int sourcePage,
            Rect sourceRect,
            DocumentContext target,
            int targetPage,
            Rect searchRect,
            CancellationToken cancellationToken,
            bool requireReliable = true)
        {
            // Areas narrower or lower than one unit are rejected before any stream is opened.
            if (sourceRect.IsEmpty || sourceRect.Width < 1 || sourceRect.Height < 1)
            {
                return null;
            }

            // Both documents are read from their original streams; the streams and both tile
            // managers are disposed when the block ends, including when cancellation throws.
            using (Stream sourceStream = source.GetStream(DocumentUsageArea.Original))
            using (Stream targetStream = target.GetStream(DocumentUsageArea.Original))
            using (TilesManager sourceTiles = new TilesManager(sourceStream, source.Strategy.DocumentKind, null, true, false, null))
            using (TilesManager targetTiles = new TilesManager(targetStream, target.Strategy.DocumentKind, null, true, false, null))
            {
                (int, int) size = await targetTiles.LoadPage(targetPage, cancellationToken);
                // The loaded page size gives the page bounds in page units, and the search window
                // is clipped to them.
                Rect page = new Rect(0, 0, size.Item1, size.Item2);
                searchRect.Intersect(page);
                // After clipping, the window must still be able to hold the whole area; for
                // example, a 300-wide area cannot be placed in a 250-wide window, so null is
                // returned.
                if (searchRect.IsEmpty || searchRect.Width < sourceRect.Width || searchRect.Height < sourceRect.Height)
                {
                    return null;
                }

                // Первая попытка — грубое соответствие,
                // чтобы быстро найти, где область может находиться на странице.
                double scale = System.Math.Min(MAX_SCALE, SEARCH_TEMPLATE_SIDE / System.Math.Max(sourceRect.Width, sourceRect.Height));
                (AreaMatch, Rect, InkImage)? match = await MatchAsync(
                    sourceTiles, sourcePage, sourceRect,
                    targetTiles, targetPage, searchRect,
                    scale, cancellationToken);
                // With requireReliable set, IsReliable demands a score of at least 0.35 and a lead
                // of at least 0.15 over the runner-up; without it, any coarse hit is refined.
                if (match == null || (requireReliable && !match.Value.Item1.IsReliable))
                {
                    return null;
                }

                // The coarse position is kept as the fallback result.
                Rect found = match.Value.Item2;
                // Вторая попытка — точное уточнение выбранной части области.
                Rect part = ChooseRefinePart(match.Value.Item3, sourceRect, scale);
                Rect? refined = await RefineCoreAsync(sourceTiles, sourcePage, sourceRect, part,
                    targetTiles, targetPage, page, found, 2 / scale + 1,
                    cancellationToken);
                // When refinement finds nothing, the coarse position is returned rather than null.
                return refined ?? found;
            }
        }

        /// <summary>
        /// Ищет область заново,
        /// но только рядом с прежним местом.
        /// </summary>
        public static async Task<Rect?> RefineAsync(
            DocumentContext source,
            int sourcePage,
            Rect sourceRect,
            DocumentContext target,
            int targetPage,
            Rect approximate,
            double tolerance,
            CancellationToken cancellationToken)
        {
            // Degenerate areas return null before any document is opened.
            if (sourceRect.IsEmpty || sourceRect.Width < 1 || sourceRect.Height < 1)
            {
                return null;
            }

            using (Stream sourceStream = source.GetStream(DocumentUsageArea.Original))
            using (Stream targetStream = target.GetStream(DocumentUsageArea.Original))
            using (TilesManager sourceTiles = new TilesManager(sourceStream, source.Strategy.DocumentKind, null, true, false, null))
            using (TilesManager targetTiles = new TilesManager(targetStream, target.Strategy.DocumentKind, null, true, false, null))
            {
                (int, int) size = await targetTiles.LoadPage(targetPage, cancellationToken);
                Rect page = new Rect(0, 0, size.Item1, size.Item2);
                // The whole area is used unless one of its sides exceeds 800, the same limit
                // ChooseRefinePart applies, so the coarse render is skipped when it would not
                // change the part.
                Rect part = sourceRect;
                if (System.Math.Max(sourceRect.Width, sourceRect.Height) > 800)
                {
                    // Same scale rule as the coarse search in LocateAsync; a 2000 × 500 area gives
                    // min(2, 512 / 2000) = 0.256.
                    double searchScale = System.Math.Min(2, SEARCH_TEMPLATE_SIDE / System.Math.Max(sourceRect.Width, sourceRect.Height));
                    (InkImage, Point) rendered = await RenderAsync(sourceTiles, sourcePage, sourceRect, searchScale, cancellationToken);
                    // If the area cannot be rendered, the fine match falls back to the whole area.
                    if (rendered.Item1 != null)
                    {
                        part = ChooseRefinePart(rendered.Item1, sourceRect, searchScale);
                    }
                }
                // The caller's tolerance bounds the fine search; the result is null when no match
                // scores 0.35.
                return await RefineCoreAsync(sourceTiles, sourcePage, sourceRect, part,
                    targetTiles, targetPage, page, approximate, tolerance,
                    cancellationToken);
            }
        }

        /// <summary>
        /// Копия области заданного цвета —
        /// её свободно двигают по целевой странице.
        /// </summary>
        public static async Task<ImageSource> RenderGhostAsync(
            DocumentContext document, int page, Rect rect, Color color,
            CancellationToken cancellationToken)
        {
            // Degenerate areas produce no image.
            if (rect.IsEmpty || rect.Width < 1 || rect.Height < 1)
            {
                return null;
            }

            // The long side is limited to GHOST_SIDE pixels and the scale is capped at 2; a 512 ×
            // 256 area renders at 2, a 4096-wide one at 0.5.
            double scale = System.Math.Min(MAX_SCALE, GHOST_SIDE / System.Math.Max(rect.Width, rect.Height));
            using (Stream stream = document.GetStream(DocumentUsageArea.Original))
            using (TilesManager tiles = new TilesManager(stream, document.Strategy.DocumentKind, null, true, false, null))
            {
                // One pixel, in page units, is added on the right and bottom so the tile still
                // covers the far edge after RenderAsync floors its corner and rounds its size.
                Rect border = new Rect(rect.X, rect.Y, rect.Width + 1 / scale, rect.Height + 1 / scale);
                (InkImage Ink, Point Origin) = await RenderAsync(tiles, page, border, scale, cancellationToken);
                if (Ink == null)
                {
                    return null;
                }

                // Pixels are premultiplied BGRA as Pbgra32 requires: each colour channel is scaled
                // by the ink strength and alpha is the ink itself. For red 255 and ink 128 the
                // pixel is red 128, alpha 128, a half-transparent red. The colour's own alpha is
                // not used.
                byte[] pixels = new byte[Ink.Width * Ink.Height * 4];
                for (int i = 0; i < Ink.Ink.Length; i++)
                {
                    byte s = Ink.Ink[i];
                    pixels[4 * i] = (byte)(color.B * s / 255);
                    pixels[4 * i + 1] = (byte)(color.G * s / 255);
                    pixels[4 * i + 2] = (byte)(color.R * s / 255);
                    pixels[4 * i + 3] = s;
                }

                // Stride is four bytes per pixel; 96 dpi keeps one bitmap pixel per
                // device-independent unit before the brush rescales it.
                BitmapSource bitmap = BitmapSource.Create(Ink.Width, Ink.Height, 96, 96, PixelFormats.Pbgra32, null, pixels, Ink.Width * 4);
                // Freezing lets the bitmap be used from threads other than the one that created
                // it.
                bitmap.Freeze();

                // The viewbox picks out the tile pixels that belong to rect, since the tile origin
                // may sit left of or above rect after flooring. The viewport stretches them to
                // rect's size in page units, so the drawing is rect.Width × rect.Height whatever
                // the render scale.
                GeometryDrawing art = new GeometryDrawing(
                    new ImageBrush(bitmap)
                    {
                        ViewboxUnits = BrushMappingMode.Absolute,
                        Viewbox = new Rect(
                            (rect.X - Origin.X) * scale, (rect.Y - Origin.Y) * scale,
                            rect.Width * scale, rect.Height * scale),
                        ViewportUnits = BrushMappingMode.Absolute,
                        Viewport = new Rect(0, 0, rect.Width, rect.Height),
                        Stretch = System.Windows.Media.Stretch.Fill
                    },
                    null,
                    new RectangleGeometry(new Rect(0, 0, rect.Width, rect.Height)));
                // Frozen for the same reason as the bitmap.
                DrawingImage drawing = new DrawingImage(art);
                drawing.Freeze();
                return drawing;
            }
        }

        /// <summary>
        /// Рисует область картинкой чернил для сопоставления.
        /// </summary>
        public static async Task<(InkImage Ink, Point Origin)?> RenderAreaAsync(
            DocumentContext document,
            int page,
            Rect rect,
            double scale,
            CancellationToken cancellationToken)
        {
            // Unlike the private helpers, this opens and disposes its own stream and tile manager.
            using (Stream stream = document.GetStream(DocumentUsageArea.Original))
            using (TilesManager tiles = new TilesManager(stream, document.Strategy.DocumentKind, null, true, false, null))
            {
                (int, int) size = await tiles.LoadPage(page, cancellationToken);
                // The area is clipped to the page before rendering, so parts outside the page are
                // dropped rather than rendered.
                rect.Intersect(new Rect(0, 0, size.Item1, size.Item2));
                // A clipped area under one unit on either side yields null.
                if (rect.IsEmpty || rect.Width < 1 || rect.Height < 1)
                {
                    return null;
                }
                var result = await RenderAsync(tiles, page, rect, scale, cancellationToken);
                // A missing tile is reported as null instead of a tuple with a null image.
                return result.Ink != null ? result : ((InkImage, Point)?)null;
            }
        }


        /// <summary>
        /// Выбирает часть области с наибольшим разбросом чернил
        /// для точного сопоставления.
        /// </summary>
        private static Rect ChooseRefinePart(InkImage template, Rect sourceRect, double templateScale)
        {
            // Parts are at most 800 × 800 page units; smaller areas are matched whole.
            const double side = 800;
            if (sourceRect.Width <= side && sourceRect.Height <= side)
            {
                return sourceRect;
            }

            // For a 2000 × 600 area the part is 800 × 600, slackX is 1200 and slackY 0, giving
            // candidate offsets (600, 0), (0, 0), (1200, 0), (0, 0) and (1200, 0).
            Size size = new Size(System.Math.Min(sourceRect.Width, side), System.Math.Min(sourceRect.Height, side));
            double slackX = sourceRect.Width - size.Width;
            double slackY = sourceRect.Height - size.Height;
            Point[] candidates =
            {
                new Point(slackX / 2, slackY / 2),
                new Point(0, 0),
                new Point(slackX, 0),
                new Point(0, slackY),
                new Point(slackX, slackY)
            };
            // The centre is listed first and only a strictly larger deviation replaces the best,
            // so ties keep the centre.
            Point best = candidates[0];
            // Starting at MinValue means the first candidate is taken even when its deviation is
            // 0.
            double bestMetrics = double.MinValue;
            foreach (Point candidate in candidates)
            {
                // Offsets and size are converted to coarse-template pixels; a crop outside the
                // template gives null and scores 0.
                InkImage patch = template.Crop(
                    (int)System.Math.Floor(candidate.X * templateScale),
                    (int)System.Math.Floor(candidate.Y * templateScale),
                    (int)System.Math.Round(size.Width * templateScale),
                    (int)System.Math.Round(size.Height * templateScale));
                double metrics = patch == null ? 0 : AreaMatcher.StandardDeviation(patch);
                if (metrics > bestMetrics)
                {
                    bestMetrics = metrics;
                    best = candidate;
                }
            }
            // The chosen offset is turned back into page coordinates.
            return new Rect(sourceRect.X + best.X, sourceRect.Y + best.Y, size.Width, size.Height);
        }

        private static async Task<Rect?> RefineCoreAsync(
            TilesManager sourceTiles, int sourcePage, Rect sourceRect, Rect part,
            TilesManager targetTiles, int targetPage, Rect page,
            Rect approximate, double tolerance,
            CancellationToken cancellationToken)
        {
            // The approximate rectangle is for the whole area, so the part's offset inside the
            // area moves it onto the part.
            Vector partOffset = part.TopLeft - sourceRect.TopLeft;
            Rect approximatePart = new Rect(approximate.TopLeft + partOffset, part.Size);
            Rect search = approximatePart;
            // The window is the expected part position grown by the tolerance on every side, then
            // clipped to the page.
            search.Inflate(tolerance, tolerance);
            search.Intersect(page);
            // A window that cannot hold the part after clipping means no refinement.
            if (search.IsEmpty || search.Width < part.Width || search.Height < part.Height)
            {
                return null;
            }

            (AreaMatch, Rect, InkImage)? match = await MatchAsync(
                sourceTiles, sourcePage, part,
                targetTiles, targetPage, search,
                FINE_SCALE, cancellationToken);
            // Only the 0.35 score threshold applies here; the runner-up is not checked.
            if (match == null || match.Value.Item1.Score < 0.35)
            {
                return null;
            }

            // Subtracting the part offset gives the whole area's position, with the original area
            // size.
            return new Rect(match.Value.Item2.TopLeft - partOffset, sourceRect.Size);
        }

        /// <summary>
        /// Находит, куда переложилась область с исходной страницы
        /// на странице из окна поиска.
        /// </summary>
        private static async Task<(AreaMatch, Rect, InkImage)?> MatchAsync(
            TilesManager sourceTiles, int sourcePage, Rect sourceRect,
            TilesManager targetTiles, int targetPage, Rect searchRect,
            double scale, CancellationToken cancellationToken)
        {
            (InkImage Ink, Point Origin) template =
                await RenderAsync(sourceTiles, sourcePage, sourceRect, scale, cancellationToken);
            (InkImage Ink, Point Origin) search =
                await RenderAsync(targetTiles, targetPage, searchRect, scale, cancellationToken);
            // Either render failing ends the match.
            if (template.Ink == null || search.Ink == null)
            {
                return null;
            }

            // The search runs on the thread pool; the token only stops it from being started.
            AreaMatch? match = await Task.Run(
                () => AreaMatcher.Find(template.Ink, search.Ink), cancellationToken);
            if (match == null)
            {
                return null;
            }

            // The match is in search-image pixels, so it is divided by scale and added to the
            // search origin. The last term restores the gap between the area corner and the
            // floored template origin; at scale 0.5 an area at x = 101 has tile origin 100, adding
            // 1.
            Rect result = new Rect(
                search.Origin.X + match.Value.X / scale + (sourceRect.X - template.Origin.X),
                search.Origin.Y + match.Value.Y / scale + (sourceRect.Y - template.Origin.Y),
                sourceRect.Width, sourceRect.Height);
            return (match.Value, result, template.Ink);
        }

        /// <summary>
        /// Рисует область картинкой чернил в заданном масштабе.
        /// </summary>
        private static async Task<(InkImage Ink, Point Origin)> RenderAsync(
            TilesManager tiles, int page, Rect rect, double scale,
            CancellationToken cancellationToken)
        {
            // The page is loaded before a tile of it is requested.
            await tiles.LoadPage(page, cancellationToken);

            // The tile is in pixels of the page at this scale: the corner is floored so its origin
            // never lies right of or below rect, and width and height are at least 1. A rect (101,
            // 40, 300, 200) at scale 0.5 gives Left 50, Top 20, 150 × 100, origin (100, 40).
            Tile tile = new Tile
            {
                PageNum = page,
                Left = (int)System.Math.Floor(rect.X * scale),
                Top = (int)System.Math.Floor(rect.Y * scale),
                Width = System.Math.Max(1, (int)System.Math.Round(rect.Width * scale)),
                Height = System.Math.Max(1, (int)System.Math.Round(rect.Height * scale)),
                Scale = scale
            };
            // Resolution follows the scale, for example 192 dpi at scale 2.
            BitmapSource bitmap = await Task.Run(
                () => tiles.GetTile(tile, cancellationToken, (int)System.Math.Round(96 * scale), true),
                cancellationToken);
            // Cancellation during rendering surfaces as an exception even when a tile came back.
            cancellationToken.ThrowIfCancellationRequested();

            // The origin is the floored tile corner converted back to page units.
            return (bitmap == null ? null : ToInk(bitmap),
                new Point(tile.Left / scale, tile.Top / scale));
        }

        /// <summary>
        /// Ink is alpha minus luminance, clamped to 0–255: opaque black gives 255, opaque white or
        /// mid grey 128 gives 0 or 127, and fully transparent pixels give 0.
        /// </summary>
        private static InkImage ToInk(BitmapSource bitmap)
        {
            // Pbgra32 is kept as it is; every other format except Bgra32 is converted to Bgra32
            // first.
            BitmapSource source = bitmap.Format == PixelFormats.Bgra32 || bitmap.Format == PixelFormats.Pbgra32
                ? bitmap
                : new FormatConvertedBitmap(bitmap, PixelFormats.Bgra32, null, 0);
            int width = source.PixelWidth;
            int height = source.PixelHeight;

            byte[] pixels = new byte[width * height * 4];
            source.CopyPixels(pixels, width * 4, 0);

            byte[] ink = new byte[width * height];
            for (int i = 0; i < ink.Length; i++)
            {
                byte blue = pixels[4 * i];
                byte green = pixels[4 * i + 1];
                byte red = pixels[4 * i + 2];
                byte alpha = pixels[4 * i + 3];
                // Integer Rec. 601 luma weights in thousandths.
                int luminance = (299 * red + 587 * green + 114 * blue) / 1000;
                int value = alpha - luminance;
                ink[i] = (byte)System.Math.Max(0, System.Math.Min(255, value));
            }

            return new InkImage(width, height, ink);
        }
    }
}
