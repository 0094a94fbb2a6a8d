using System;
using System.IO;
using System.Threading;
using System.Windows.Media.Imaging;
using Welletec.Pilot.XpsRender.TileRender;

namespace Welletec.Pilot.XpsRender
{
    /// <summary>
    /// Renders the first page of an XPS document given as bytes (a draft search hit's thumbnail) to
    /// an image that fits Width x Height (0 means no limit on that side; never enlarged), as the
    /// image renderer's thumbnails. PageWidth and PageHeight are the size of the page rendered, the
    /// units a hit's point on it is given in.
    /// </summary>
    public class XpsByteArrayToImageConverter
    {
        public int Width { get; set; }

        public int Height { get; set; }

        public double PageWidth { get; private set; }

        public double PageHeight { get; private set; }

        public BitmapSource ByteArrayToImage(byte[] xpsData)
        {
            using (var stream = new MemoryStream(xpsData))
            using (var tileManager = new TilesManager(stream, DocumentKind.Xps, null))
            {
                var pageWidth = Width;
                var pageHeight = Height;
                tileManager.LoadPage(0, ref pageWidth, ref pageHeight, CancellationToken.None);
                PageWidth = pageWidth;
                PageHeight = pageHeight;

                double scale = 1;
                if (Width != 0)
                    scale = Math.Min(scale, (double)Width / pageWidth);
                if (Height != 0)
                    scale = Math.Min(scale, (double)Height / pageHeight);

                var tile = new Tile { PageNum = 0, Height = (int)(pageHeight * scale), Width = (int)(pageWidth * scale), Scale = scale };
                return tileManager.GetPage(tile, false);
            }
        }
    }
}
