/*
 * Renders the pages of a loaded document to image files, to in-memory BMP streams or to a
 * first-page thumbnail. Each path opens a TilesManager on the input stream, loads a page to learn
 * its size and asks for a scaled Tile. Saving to files needs Init to run first: it stores the
 * destination, quality and format, and it creates the progress calculator that NextDocument and
 * the per-page progress steps use. StartRender and EndRender raise 0 and 100 around the per-page
 * progress values. Encoders come from GetImageEncoder, which keeps one TIFF encoder across pages
 * so a multi-page TIFF collects every frame.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Media.Imaging;
using Welletec.Pilot.Common;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.XpsRender.Printer;
using Welletec.Pilot.XpsRender.Properties;
using Welletec.Pilot.XpsRender.TileRender;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsRender.RenderToImage
{
    /// <summary>
    /// Carries a file name as event data; the value is fixed at construction.
    /// </summary>
    public class FileNameArgs : EventArgs
    {
        private readonly string _fileName;

        public FileNameArgs(string fileName)
        {
            _fileName = fileName;
        }

        public string FileName
        {
            get { return _fileName; }
        }
    }

    public class ImageRenderer
    {
	    private readonly DocumentKind _documentKind;
	    /// <summary>
	    /// Created by Init and null until then, so NextDocument and SaveWithTileManager need Init
	    /// called first.
	    /// </summary>
	    private PercentCreator _persentCreator;

        public event EventHandler<PercentagesChangedEventArgs> SaveAsImageProgressChanged
        {
            add { _saveAsImageProgressChanged.Add(value); }
            remove { _saveAsImageProgressChanged.Remove(value); }
        }

        private string SelectedQuality { get; set; }
        private string SelectedPath { get; set; }
        public string SelectedFormat { get; private set; }
        private readonly FastSmartWeakEventThreadSafe<EventHandler<PercentagesChangedEventArgs>> _saveAsImageProgressChanged = new FastSmartWeakEventThreadSafe<EventHandler<PercentagesChangedEventArgs>>();

        public ImageRenderer(DocumentKind documentKind)
        {
            _documentKind = documentKind;
        }

        /// <summary>
        /// Sets up a save run; documentCount goes to the new progress calculator, which
        /// NextDocument then advances.
        /// </summary>
        public void Init(string destinationPath, string quality, string imageType, int documentCount)
        {
            SelectedPath = destinationPath;
            SelectedFormat = imageType;
            SelectedQuality = quality;
            _persentCreator = new PercentCreator();
            _persentCreator.SetDocumentCount(documentCount);
        }

        public void StartRender()
        {
            SaveImageProgressChange(0);
        }

        public void EndRender()
        {
            SaveImageProgressChange(100);
        }
        public void NextDocument()
        {
            _persentCreator.NextDocument();
        }

        /// <summary>
        /// Writes each page of the stream to the destination folder in SelectedFormat. For each
        /// page it raises an open-stage progress value and loads the page to get its width and
        /// height. It then builds a tile scaled by the quality setting, raises a render-stage value
        /// and hands off to SaveSingleThreaded.
        /// </summary>
        public void SaveWithTileManager(Stream stream, string fileName)
        {
            using (var tileManager = new TilesManager(stream, _documentKind, null))
            {
                var scale = ImageQuality.GetScale(SelectedQuality);
                BitmapEncoder encoder = null;

                var pageCount = tileManager.PageCount;
                for (var i = 0; i < pageCount; i++)
                {
                    SaveImageProgressChangeOpen(i, pageCount);
                    int width = 0;
                    int height = 0;
                    tileManager.LoadPage(i, ref width, ref height, CancellationToken.None);
                    var tile = new Tile { PageNum = i, Height = height * scale, Width = width * scale, Scale = scale };
                    // For TIFF the same encoder comes back on every page, so frames accumulate;
                    // other formats get a fresh encoder per page.
                    encoder = GetImageEncoder(SelectedFormat, encoder);
                    SaveImageProgressChangeRender(i, pageCount);
                    SaveSingleThreaded(tileManager, tile, encoder, fileName, pageCount);
                }
            }
        }

        /// <summary>
        /// Renders every page at the given scale and returns one BMP-encoded memory stream per
        /// page, raising no progress events. Sizes are truncated to int: at scale 0.5 a 595 x 842
        /// page gives a 297 x 421 tile.
        /// </summary>
        public IEnumerable<Stream> SaveWithTileManagerSilent(Stream stream, double scale)
        {
            var bitmaps = new List<Stream>();
            SelectedQuality = Resources.LowQuality;

            using (var tileManager = new TilesManager(stream, _documentKind, null))
            {
                BitmapEncoder encoder = null;
                var pageCount = tileManager.PageCount;

                for (var i = 0; i < pageCount; i++)
                {
                    int width = 0;
                    int height = 0;
                    tileManager.LoadPage(i, ref width, ref height, CancellationToken.None);
                    var tile = new Tile { PageNum = i, Height = (int)(height * scale), Width = (int)(width * scale), Scale = scale };
                    encoder = GetImageEncoder(SelectedFormat, encoder);
                    bitmaps.Add(BitmapFromSource(tileManager.GetPage(tile, false)));
                }
                return bitmaps;
            }
        }

        /// <summary>
        /// Encodes the source as a one-frame BMP into a new MemoryStream that is returned to the
        /// caller.
        /// </summary>
        private Stream BitmapFromSource(BitmapSource bitmapsource)
        {
            var bitmap = new MemoryStream();
            var enc = new BmpBitmapEncoder();
            enc.Frames.Add(BitmapFrame.Create(bitmapsource));
            enc.Save(bitmap);

            return bitmap;

        }

        /// <summary>
        /// Saves the first page as a PNG fitted within width by height. The scale starts at 1 and
        /// is only ever lowered, so the thumbnail is never larger than the page, and a zero width
        /// or height leaves that side unconstrained. Example: width 200, height 0 and an 800 x 1000
        /// page give scale 0.25 and a 200 x 250 image; with both zero the image is the full page
        /// size.
        /// </summary>
        public void SaveThumbnail(Stream xpsStream, string filePath, int width, int height)
        {
            using (var tileManager = new TilesManager(xpsStream, DocumentKind.Xps, null))
            {
                BitmapEncoder encoder = null;

                var firstPageWidth = width;
                var firstPageHeight = height;
                // The ref values are read back as the page size after LoadPage, and the scale
                // below divides the requested size by them.
                tileManager.LoadPage(0, ref firstPageWidth, ref firstPageHeight, CancellationToken.None);
                double scale = 1;
                
                if (width != 0)
                    scale = Math.Min(scale, (double)width / firstPageWidth);
                if (height != 0)
                    scale = Math.Min(scale, (double)height / firstPageHeight);

                var tile = new Tile { PageNum = 0, Height = (int)(firstPageHeight * scale), Width = (int)(firstPageWidth * scale), Scale = scale };

                encoder = GetImageEncoder(ImageType.PNG, null);
                var image = tileManager.GetPage(tile, false);

                encoder.Frames.Add(BitmapFrame.Create(image));

                using (var fileStream = File.Open(filePath, FileMode.Create, FileAccess.ReadWrite))
                {
                    encoder.Save(fileStream);
                }
            }
        }

        /// <summary>
        /// Uses the same fit-to-box sizing as SaveThumbnail, but returns the rendered first page
        /// instead of writing a file.
        /// </summary>
        public BitmapSource GetThumbnailBitmapSource(MemoryStream xpsStream, int width, int height)
        {
            using (var tileManager = new TilesManager(xpsStream, DocumentKind.Xps, null))
            {
                var firstPageWidth = width;
                var firstPageHeight = height;
                tileManager.LoadPage(0, ref firstPageWidth, ref firstPageHeight, CancellationToken.None);

                double scale = 1;
                if (width != 0)
                    scale = Math.Min(scale, (double) width/firstPageWidth);
                if (height != 0)
                    scale = Math.Min(scale, (double) height/firstPageHeight);

                var tile = new Tile {PageNum = 0, Height = (int) (firstPageHeight*scale), Width = (int) (firstPageWidth*scale), Scale = scale};
                return tileManager.GetPage(tile, false);
            }
        }


        /// <summary>
        /// Adds the rendered page as a frame and writes the encoder to disk once a file is
        /// complete. For TIFF that happens only after the last page, so one file holds every page;
        /// other formats are written after each page. Multi-page non-TIFF output gets the 1-based
        /// page number in brackets, so page index 1 of "report" as png is named from "report [2]"
        /// with the ".png" extension.
        /// </summary>
        private void SaveSingleThreaded(TilesManager tileManager, Tile tile, BitmapEncoder encoder, string fileName, int pageCount)
        {
            var image = tileManager.GetPage(tile, false);
            var path = IoUtils.GetSafeFileName(fileName, SelectedPath, String.Concat(".", SelectedFormat));

            encoder.Frames.Add(BitmapFrame.Create(image));
            if (SelectedFormat != ImageType.TIFF || tile.PageNum == pageCount - 1)
            {
                if (pageCount > 1 && SelectedFormat != ImageType.TIFF)
                {
                    path = IoUtils.GetSafeFileName(string.Format("{0} [{1}]", fileName, tile.PageNum + 1), SelectedPath, String.Concat(".", SelectedFormat));
                }

                using (var fileStream = File.Open(path, FileMode.Create, FileAccess.ReadWrite))
                {
                    encoder.Save(fileStream);
                }
            }
        }

        private void SaveImageProgressChange(int progress)
        {
            _saveAsImageProgressChanged.Raise(this, new PercentagesChangedEventArgs(progress));
        }

        /// <summary>
        /// Open-stage and render-stage values both come from the progress calculator, per page,
        /// within the current document.
        /// </summary>
        private void SaveImageProgressChangeOpen(int indexPage, int pageCount)
        {
            var persent = _persentCreator.GetPersentOpen(indexPage, pageCount);
            SaveImageProgressChange(persent);
        }
        private void SaveImageProgressChangeRender(int indexPage, int pageCount)
        {
            var persent = _persentCreator.GetPersentRender(indexPage, pageCount);
            SaveImageProgressChange(persent);
        }

        /// <summary>
        /// Maps a format constant to a WPF encoder, and any unrecognized format falls back to PNG.
        /// Only TIFF reuses previousEncoder, because only a multi-frame file needs the frames from
        /// earlier pages.
        /// </summary>
        private BitmapEncoder GetImageEncoder(string format, BitmapEncoder previousEncoder)
        {
            switch (format)
            {
                case ImageType.BMP:
                    return new BmpBitmapEncoder();
                case ImageType.JPEG:
                    return new JpegBitmapEncoder();
                case ImageType.PNG:
                    return new PngBitmapEncoder();
                case ImageType.TIFF:
                    return previousEncoder ?? new TiffBitmapEncoder();
                default:
                    return new PngBitmapEncoder();
            }
        }
    }

    /// <summary>
    /// Format names serve both as switch keys in GetImageEncoder and as the file extension appended
    /// to saved images.
    /// </summary>
    public class ImageType
    {
        public const string BMP = "bmp";
        public const string JPEG = "jpg";
        public const string TIFF = "tif";
        public const string PNG = "png";
    }
}
