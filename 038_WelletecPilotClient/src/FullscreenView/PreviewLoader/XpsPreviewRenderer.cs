/*
 * Renders the first page of an XPS stream at one fifth of its size and writes it as a BMP-encoded
 * image to the given path. An existing file at that path is left untouched.
 */
using System.IO;
using System.Printing;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;
using Welletec.Pilot.XpsRender.TileRender;

namespace Welletec.Pilot.Client.FullscreenView.PreviewLoader
{
    public class XpsPreviewRenderer: IXpsPreviewRenderer
    {
        private const double SCALE = 0.2;

        public void RenderAndSaveToPath(Stream xpsStream, string bitmapPath)
        {
            var bitmapsource = RenderPreview(xpsStream);
            SaveBitmapSourceToPath(bitmapsource, bitmapPath);
        }

        private BitmapSource RenderPreview(Stream xpsStream)
        {
            using (var tilesManager = new TilesManager(xpsStream, DocumentKind.Xps))
            {
                var pageWidth = 0;
                var pageHeight = 0;
                tilesManager.LoadPage(0, ref pageWidth, ref pageHeight, CancellationToken.None);

                // The tile size is the page size times SCALE, truncated: a 1000 x 1400 page gives
                // a 200 x 280 tile.
                var tile = new Tile
                {
                    PageNum = 0,
                    Height = (int)(pageHeight * SCALE),
                    Width = (int)(pageWidth * SCALE),
                    Scale = SCALE,
                };

                return tilesManager.GetPage(tile, false);
            }
        }

        private void SaveBitmapSourceToPath(BitmapSource bitmapsource, string path)
        {
            if (File.Exists(path))
                return;

            // Append mode creates the file when it is absent, and FileShare.Read lets readers open
            // it while it is still being written.
            using (var writeStream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.Read))
            {
                var encoder = new BmpBitmapEncoder { Frames = { BitmapFrame.Create(bitmapsource) } };
                encoder.Save(writeStream);
            }
        }
    }
}
