/*
 * Renders tile-manager pages into FixedPages built from bitmap images, so that they can be printed
 * or previewed as a paper-fitted page list. A page's size comes from LoadPage without rendering.
 * Its bitmap is fetched in full-width horizontal bands whose height keeps each band within 64 MiB
 * at 4 bytes per pixel. Neighbouring bands overlap by a few pixels, and each band is placed as an
 * Image at its position in DIPs. Progress goes out through a static event: 0 on construction, open
 * and render percentages per page, and 100 on Dispose.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Welletec.Pilot.XpsRender.Properties;
using Welletec.Pilot.XpsRender.RenderToImage;
using Welletec.Pilot.XpsRender.TileRender;
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.XpsRender.Printer
{
    public class RendererToImage : IPaperFittedPageList, IFixedPageList, IDisposable
    {
        /// <summary>
        /// 64 MiB per band bitmap, counted at 4 bytes per pixel.
        /// </summary>
        private const long MAX_BAND_SIZE = 64 * 1024 * 1024;    // Bitmap size limit
        /// <summary>
        /// Overlap between bands in DIPs, before scaling to pixels.
        /// </summary>
        private const double BAND_OVERLAP = 8;

        private readonly int _paperDpi;
        private readonly PercentCreator _persentCreator;
        private readonly ITilesManager _tileManager;

        public static event EventHandler<PercentagesChangedEventArgs> SaveAsImageProgressChanged;

        public RendererToImage(ITilesManager tilesManager, int paperDpi)
        {
            _paperDpi = paperDpi;
            _persentCreator = new PercentCreator();
            _tileManager = tilesManager;
            SaveImageProgressChange(0);
            // PageCount must be readable here, so the tile manager has to be usable at
            // construction.
            _persentCreator.SetDocumentCount(PageCount);
        }

        public int PageCount
        {
            get { return _tileManager.PageCount; }
        }

        public Size GetPageSize(int pageIndex)
        {
            var intWidth = 0;
            var intHeight = 0;
            _tileManager.LoadPage(pageIndex, ref intWidth, ref intHeight, CancellationToken.None);
            return new Size(intWidth, intHeight);
        }

        public FixedPage GetPage(int pageIndex)
        {
            return GetPage(pageIndex, 1);
        }

        /// <summary>
        /// Worked example, paperDpi 600, scale 1, page 816x1056: tileScale 6.25, pixels 5100x6600,
        /// row bytes 20400. bandSize is min(6600, 67108864/20400 = 3289) = 3289, overlap is min(50,
        /// 1644) = 50, and the step is 3239. That gives bands at top 0 (3289 rows), 3239 (3289) and
        /// 6478 (122).
        /// </summary>
        public FixedPage GetPage(int pageIndex, double paperScale)
        {
            SaveImageProgressChangeOpen(pageIndex, 1);
            var size = GetPageSize(pageIndex);
            var tileScale = _paperDpi * paperScale / 96.0;
            var intWidth = (int) Math.Ceiling(size.Width * tileScale);
            var intHeight = (int) Math.Ceiling(size.Height * tileScale);
            // This is the byte size of one pixel row, not of a whole image.
            var bytesPerImage  = 4L * intWidth;

            // A single row larger than the limit cannot fit in any band, so the page is rejected
            // along with empty sizes; the message uses the 1-based page number.
            if (intWidth <= 0 || intHeight <= 0 || bytesPerImage > MAX_BAND_SIZE)
            {
                throw new RenderException(
                    string.Format(Resources.RdrPageTooLargeToRender, pageIndex + 1));
            }

            var page = new FixedPage
            {
                Width = size.Width,
                Height = size.Height
            };

            var bandSize = (int)Math.Min(intHeight, MAX_BAND_SIZE / bytesPerImage);
            // The overlap is capped at half a band, so every step still moves forward by at least
            // half a band.
            var bandOverlap = Math.Min((int)Math.Ceiling(BAND_OVERLAP * tileScale), bandSize / 2);
            var bandUsefulSize = Math.Max(1, bandSize - bandOverlap);

            // 96 * tileScale equals paperDpi * paperScale, so this is the effective render dpi
            // rounded to an integer.
            var t = (int)Math.Round(96 * tileScale);

            for (var intTop = 0; ; )
            {
                var height = Math.Min(bandSize, intHeight - intTop);
                BitmapSource bitmapSource = _tileManager.GetPrintTile(new Tile
                {
                    PageNum = pageIndex,
                    Left = 0,
                    Top = intTop,
                    Width = intWidth,
                    Height = height,
                    Scale = tileScale
                }, t);

                // Pixel sizes are divided back by tileScale, so each image covers its band in page
                // DIPs. A later band is added later and therefore draws over the overlap of the
                // one before it.
                var image = new System.Windows.Controls.Image
                {
                    Source = bitmapSource,
                    Width = intWidth / tileScale,
                    Height = height / tileScale,
                    Stretch = Stretch.Fill
                };

                FixedPage.SetLeft(image, 0.0);
                FixedPage.SetTop(image, intTop / tileScale);

                page.Children.Add(image);

                // The loop ends once a band reaches the bottom row; otherwise it advances by the
                // useful size, so consecutive bands share bandOverlap rows.
                if (intTop + height >= intHeight)
                    break;

                intTop += bandUsefulSize;
            }

            // Layout runs at the unscaled page size, so the page has a valid size before callers
            // apply their own transforms.
            page.Measure(size);
            page.Arrange(new Rect(new Point(), size));

            SaveImageProgressChangeRender(pageIndex, 1);
            return page;
        }

        public void Dispose()
        {
            SaveImageProgressChange(100);
        }

        private void SaveImageProgressChange(int progress)
        {
            if (SaveAsImageProgressChanged != null)
                SaveAsImageProgressChanged.Invoke(this, new PercentagesChangedEventArgs(progress));
        }

        private void SaveImageProgressChangeOpen(int indexPage, int pageCount)
        {
            var persSave = _persentCreator.GetPersentOpen(indexPage, pageCount);
            SaveImageProgressChange(persSave);
        }

        private void SaveImageProgressChangeRender(int indexPage, int pageCount)
        {
            var persSave = _persentCreator.GetPersentRender(indexPage, pageCount);
            SaveImageProgressChange(persSave);
        }
    }
}
