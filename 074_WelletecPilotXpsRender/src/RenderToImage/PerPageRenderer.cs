/*
 * Produces WPF fixed pages on demand from a tile manager. Each request loads the page, asks the
 * manager for a rendered bitmap at the configured scale, and round-trips that bitmap through an
 * in-memory BMP into a frozen BitmapImage. The image is then wrapped as the single Image child of
 * a laid-out FixedPage. The page count comes straight from the tile manager, and disposing the
 * renderer disposes that manager, so the renderer owns it.
 */
using Welletec.Pilot.XpsRender.TileRender;
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;

namespace Welletec.Pilot.XpsRender.RenderToImage
{
    public class PerPageRenderer : IFixedPageList, IDisposable
    {
        private readonly double _scale;
        private readonly ITilesManager _tileManager;

        public PerPageRenderer(ITilesManager tilesManager, double scale)
        {
            _scale = scale;
            _tileManager = tilesManager;           
        }

        public int PageCount => _tileManager.PageCount; 

        public FixedPage GetPage(int pageIndex)
        {
            int height = 0;
            int width = 0;
            (height, width) = _tileManager.LoadPage(pageIndex, CancellationToken.None).GetAwaiter().GetResult();

            var tile = new Tile()
            {
                PageNum = pageIndex,
                Height = (int) (width * _scale),
                Width = (int) (height * _scale),
                Scale = _scale
            };

            var pageXps = BitmapFromSource(_tileManager.GetPage(tile, false));
            // Encoding leaves the stream at its end; rewinding lets the decoder read from the
            // start.
            pageXps.Position = 0;
            var bitmap = AsBitmap(pageXps);

            var fixedPage = new FixedPage()
            {
                Height = bitmap.Height,
                Width = bitmap.Width,
                Children = { new Image(){Source = bitmap}}
            };
            // A layout pass gives the newly created page, which is in no visual tree, its arranged
            // size before callers use it.
            fixedPage.Measure(new Size(bitmap.Width, bitmap.Height));
            fixedPage.Arrange(new Rect(0,0,bitmap.Width,bitmap.Height));
            fixedPage.UpdateLayout();
            return fixedPage;
        }
        
        private static BitmapSource AsBitmap(Stream pageXps)
        {
            var tiledImage = new BitmapImage();
            tiledImage.BeginInit();
            tiledImage.StreamSource = pageXps;
            tiledImage.EndInit();
            tiledImage.StreamSource.Seek(0, SeekOrigin.Begin);
            // Freezing makes the image read-only and usable from other threads.
            tiledImage.Freeze();
            return tiledImage;
        }

        private Stream BitmapFromSource(BitmapSource bitmapsource)
        {
            Stream stream  = new MemoryStream();
            BitmapEncoder encoder = new BmpBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmapsource));
            encoder.Save(stream);

            return stream;
        }

        public void Dispose()
        {
            _tileManager?.Dispose();
        }
    }
}
