/*
 * Shows one XPS page on a WPF canvas as a single bitmap taken from the document's images-only
 * stream, and draws it again only when the requested zoom grows past the last drawn one.
 * UpdateCanvasAsync stores the page and scale. UpdateCanvas then snapshots the current children
 * and starts an STA worker that runs LoadTile. A pool thread waits for that worker and its event,
 * then queues removal of the snapshot on the canvas dispatcher, so a successfully loaded bitmap is
 * on the canvas before the old children go. LoadTile either takes the page's embedded image
 * (ExtractBitmap, with ExtractTiffT6 for CCITT T6 TIFFs) or renders the page visual
 * (RenderBitmap), and AddBitmapToCanvas places the frozen result on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Threading;
using System.Xml;
using log4net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Xps.Packaging;
using Welletec.Pilot.XpsRender.Tools;
using PixelFormat = System.Windows.Media.PixelFormat;
using Color = System.Windows.Media.Color;
using Size = System.Windows.Size;
using Image = System.Drawing.Image;


namespace Welletec.Pilot.XpsRender.TileRender
{
    class CanvasImageOnlyPageMaker : ICanvasMaker
    {
        /// <summary>
        /// Held for the stream-reading and bitmap-replacing part of LoadTile, so workers started by
        /// quick successive updates do that work one at a time.
        /// </summary>
        private readonly object _lockObj = new object();
        private readonly ILog _logger = LogManager.GetLogger(typeof(CanvasImageOnlyPageMaker));

        private int _pageNumber;
        /// <summary>
        /// Scale last requested through ChangePageView; RenderBitmap may lower it to MAX_SCALE.
        /// </summary>
        private double _rScale;
        /// <summary>
        /// Scale of the bitmap last added to the canvas; UpdateCanvas does nothing unless _rScale
        /// is larger, and Clear resets it to 0.
        /// </summary>
        private double _renderedScale;
        /// <summary>
        /// Once true, UpdateCanvas does nothing until Clear. It is set when the page's own image
        /// was extracted, which ignores the scale, or when a render reached MAX_SCALE.
        /// </summary>
        private bool _rendered;
        private DocumentContext _context;
        private readonly ICanvas _canvas;
        private BitmapImage _bitmapImage;
        /// <summary>
        /// Page size cut to whole units; used only to size the plain background when there is no
        /// images-only stream.
        /// </summary>
        private int _width;
        private int _height;

        /// <summary>
        /// Becomes the new canvas's RenderTransform: an identity RotateTransform by default, or the
        /// page's own canvas transforms when its image is extracted. It is frozen so the UI thread
        /// can use it although the worker builds it.
        /// </summary>
        private Transform _transform;
        /// <summary>
        /// WPF units are 1/96 inch, so 96 DPI gives one pixel per unit.
        /// </summary>
        private const double DPI = 96d;
        /// <summary>
        /// Upper bound for the render scale; reaching it marks the page as final.
        /// </summary>
        private const double MAX_SCALE = 2;

        public CanvasImageOnlyPageMaker(DocumentContext context, int pageNumber, FixedPage fixedPage, ICanvas canvas)
        {
            _context = context;
            _pageNumber = pageNumber;
            _canvas = canvas;
            // Fractions are truncated, e.g. 816.5 becomes 816.
            _width = (int)fixedPage.Width;
            _height = (int)fixedPage.Height;
        }

        private void UpdateCanvas()
        {
            // Returns when the page is final or the zoom hasn't grown: after a render at 1.5, a
            // request at 1.2 stops here and one at 1.8 renders again.
            if (_rendered || _rScale <= _renderedScale)
                return;

            // Only the children present now are removed later, so the bitmap added by this update
            // stays.
            var childrenToRemove = _canvas.GetChilds().Cast<object>()
                .Select(child => child as UIElement).ToList();

            // The array itself is handed to LoadTile; a WaitHandle[] also casts to object[], and
            // its first item is the event LoadTile sets in its finally block.
            var locks = new WaitHandle[]
                {
                    new AutoResetEvent(false),
                };
            var tileThread = new Thread(() =>
            {
                LoadTile(locks);
            })
            { IsBackground = true };
            // STA is needed because the worker creates WPF objects such as the page visual and
            // RenderTargetBitmap.
            tileThread.SetApartmentState(ApartmentState.STA);
            tileThread.Start();

            // Waits off the UI thread for both the worker's end and the event, then removes the
            // old children at Background priority, after AddBitmapToCanvas has already added the
            // new one synchronously.
            ThreadPool.QueueUserWorkItem((s) =>
            {
                tileThread.Join();
                WaitHandle.WaitAll(locks);
                _canvas.GetDispatcher().BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    foreach (var child in childrenToRemove)
                        _canvas.GetChilds().Remove(child);
                    childrenToRemove.Clear();
                }));
            });
        }

        public System.Threading.Tasks.Task UpdateCanvasAsync(int pageNum, int topOffset, int leftOffset, Size fittableSize, double scale, int pageScaledWidth, int pageScaledHeight, bool needDelete)
        {
            ChangePageView(pageNum, topOffset, leftOffset, fittableSize, scale, pageScaledWidth, pageScaledHeight, needDelete);
            UpdateCanvas();
            // All work runs on other threads, so the returned task completes at once and does not
            // mean the bitmap is ready.
            return System.Threading.Tasks.Task.FromResult(0);
        }

        private void LoadTile(object address)
        {
            // Expects an object[] whose first item is an AutoResetEvent; any other argument makes
            // the method return without signalling.
            var arguments = address as object[];
            if (arguments == null) return;
            try
            {
                // The null-conditional gives null when no context is set, which takes the same
                // background-only path as a missing stream.
                var xpsStream = _context?.GetStream(DocumentUsageArea.ImagesOnly);
                if (xpsStream == null)
                {
                    _bitmapImage = null;
                    var backgroundSource = DocumentBackgroundDimmer.CreateBackground(_width, _height);

                    _bitmapImage = GetBitmapImageFromBitmapSource(backgroundSource);

                    AddBitmapToCanvas();
                    return;
                }
                lock (_lockObj)
                {
                    _bitmapImage = null;

                    // Returning here leaves _bitmapImage null, so AddBitmapToCanvas is not
                    // reached, and the finally block still releases the waiter.
                    if (_context == null || !xpsStream.CanRead)
                        return;

                    // Reset to identity on each load, so a rotation taken from an earlier
                    // extracted page doesn't carry over to a rendered one.
                    _transform = new RotateTransform();
                    _transform.Freeze();

                    // Pages that XpsImageUtils reports as image pages have their image taken as
                    // stored and are marked final; other pages are rendered at the current scale.
                    if (XpsImageUtils.IsPageImageXps(xpsStream, _pageNumber))
                    {
                        _bitmapImage = ExtractBitmap(xpsStream,_pageNumber);
                        _rendered = true;
                    }
                    else
                    {
                        _bitmapImage = RenderBitmap(xpsStream, _pageNumber);
                    }
                    // Freezing lets the dispatcher callback on the UI thread use a bitmap created
                    // on this worker.
                    _bitmapImage.Freeze();

                    AddBitmapToCanvas();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed; the finally block still sets the event, so the
                // waiting pool thread goes on to remove the old children.
                _logger.Error(ex);
            }
            finally
            {
                var lockEvent = arguments[0] as AutoResetEvent;
                lockEvent?.Set();
            }
        }

        private void AddBitmapToCanvas()
        {
            // Invoke is synchronous, so the child is on the canvas before LoadTile returns and
            // signals; Send priority runs it ahead of other queued dispatcher work.
            _canvas.GetDispatcher().Invoke(DispatcherPriority.Send, new Action(() =>
            {
                // Bitmaps not built from a stream are not shown, and neither is the null left by a
                // load that returned early.
                if (_bitmapImage == null || _bitmapImage.StreamSource == null)
                    return;

                // BitmapImage.Width and Height are in device-independent units, which are pixels
                // times 96 over the image DPI. So a bitmap rendered at scale 2 covers the same
                // area as one at scale 1.
                var canvas = new Canvas
                {
                    Width = _bitmapImage.Width, 
                    Height = _bitmapImage.Height,
                    Background = new ImageBrush(_bitmapImage),
                    RenderTransform = _transform,
                };

                _canvas.AddChild(canvas, 0, 0);
                _renderedScale = _rScale;

                // A request at 3 is clamped to 2 in RenderBitmap, recorded here as 2, and ends
                // further re-rendering.
                if(_renderedScale >= MAX_SCALE)
                    _rendered = true;
            }));
        }
        /// <summary>
        /// Round-trips any BitmapSource through PNG into a BitmapImage that has a StreamSource,
        /// which AddBitmapToCanvas requires. OnLoad decodes everything in EndInit, so the memory
        /// stream can be disposed right after.
        /// </summary>
        private BitmapImage GetBitmapImageFromBitmapSource(BitmapSource source)
        {
            var bitImage = new BitmapImage();

            var encoder = new PngBitmapEncoder();

            encoder.Frames.Add(BitmapFrame.Create(source));

            using (var ms = new MemoryStream())
            {
                encoder.Save(ms);
                ms.Seek(0, SeekOrigin.Begin);
                bitImage.BeginInit();
                bitImage.CacheOption = BitmapCacheOption.OnLoad;
                bitImage.StreamSource = ms;
                bitImage.EndInit();
                bitImage.Freeze();
            }
            return bitImage;
        }

        /// <summary>
        /// Renders the page at index pageNumber (zero-based, as DocumentPaginator.GetPage takes it)
        /// into a bitmap at the current scale.
        /// </summary>
        private BitmapImage RenderBitmap(Stream xpsStream, int pageNumber)
        {
            var bitImage = new BitmapImage();

            DocumentPage page = null;
            using (var package = System.IO.Packaging.Package.Open(xpsStream))
            {
                XpsUtils.WithRegisteredNotCompressed(package,
                    (XpsDocument xpsDocument) =>
                    {
                        try
                        {
                            FixedDocumentSequence doc = null;
                            doc = xpsDocument.GetFixedDocumentSequence();
                            if (doc != null)
                            {
                                page = doc.DocumentPaginator.GetPage(pageNumber);
                                int width = (int)page.Size.Width;
                                int heigth = (int)page.Size.Height;
                                double dpi = DPI;
                                // Scales of 1 and up are capped at MAX_SCALE and raise pixel size
                                // and DPI together: an 816 by 1056 page at 1.5 becomes 1224 by
                                // 1584 pixels at 144 DPI. Below 1, the page renders at its own
                                // size and 96 DPI.
                                if (_rScale >= 1)
                                {
                                    _rScale = Math.Min(_rScale, MAX_SCALE);
                                    width = (int)(page.Size.Width * _rScale);
                                    heigth = (int)(page.Size.Height * _rScale);

                                    dpi = DPI * _rScale;
                                }
                                var rtb = new RenderTargetBitmap(width, heigth, (int)Math.Round(dpi), (int)Math.Round(dpi), PixelFormats.Default);
                                rtb.Render(page.Visual);

                                var encoder = new PngBitmapEncoder();
                                // With dimming on, the rendered page goes through
                                // DocumentBackgroundDimmer.AddBackground before encoding.
                                if (DocumentBackgroundDimmer.IsEnabled)
                                {
                                    var image = DocumentBackgroundDimmer.AddBackground(rtb, width, heigth,
                                        (int)Math.Round(dpi), (int)Math.Round(dpi));
                                    encoder.Frames.Add(BitmapFrame.Create(image));
                                }
                                else
                                {
                                    encoder.Frames.Add(BitmapFrame.Create(rtb));
                                }
                                using (var ms = new MemoryStream())
                                {
                                    encoder.Save(ms);
                                    ms.Seek(0, SeekOrigin.Begin);
                                    bitImage.BeginInit();
                                    bitImage.CacheOption = BitmapCacheOption.OnLoad;
                                    bitImage.StreamSource = ms;
                                    bitImage.EndInit();
                                    bitImage.Freeze();
                                }
                            }
                        }
                        finally
                        {
                            // Runs even when rendering throws, so the paginated page is released;
                            // the cast expects the page visual to be a FixedPage.
                            if (page != null)
                            {
                                ((FixedPage)page.Visual).UpdateLayout();
                                page.Dispose();
                            }
                        }
                    });
            }
            // bitImage is filled inside the callback; when the package has no fixed document
            // sequence it comes back uninitialized.
            return bitImage;
        }

        /// <summary>
        /// Takes the page's first embedded image as stored instead of rendering it, along with the
        /// transform that the page markup places around it.
        /// </summary>
        private BitmapImage ExtractBitmap(Stream xpsStream, int pageNumber)
        {
            var bitImage = new BitmapImage();

            using (var package = Package.Open(xpsStream))
            {
                // The returns inside the lambda only leave the callback. bitImage is a captured
                // local, so the method returns whatever the callback last assigned, after the
                // package is closed.
                XpsUtils.WithRegistered(package,
                    (XpsDocument sourceDocument) =>
                    {
                        var sourceReader = sourceDocument.FixedDocumentSequenceReader;
                        if (sourceReader == null)
                        {
                            // Without a sequence reader, the result is a 128 by 128 one-bit image.
                            // Each row is (128 + 7) / 8 = 16 bytes, and the zeroed buffer points
                            // every pixel at the palette's single entry.
                            const int width = 128;
                            const int height = width;
                            const int rawStride = (width + 7) / 8;
                            byte[] rawImage = new byte[height * rawStride];

                            var palette = new BitmapPalette(new List<Color> { Colors.AliceBlue });

                            bitImage = GetBitmapImageFromBitmapSource(BitmapSource.Create(width, height,
                                DPI, DPI, PixelFormats.Indexed1, palette,
                                rawImage, rawStride));

                            bitImage.Freeze();

                            return;
                        }
                        // Only the first fixed document is read, and pageNumber indexes its pages
                        // from zero.
                        var sourceFixedDocument = sourceReader.FixedDocuments[0];

                        // Taken from the page markup; it replaces the identity transform set in
                        // LoadTile.
                        _transform = GetRotationTransform(sourceFixedDocument.FixedPages[pageNumber].XmlReader);
                        _transform.Freeze();

                        // Only the first image resource of the page is used; a page without one
                        // throws, and LoadTile logs the error.
                        var sourceImage = sourceFixedDocument.FixedPages[pageNumber].Images.ToList()[0];
                        using (var xpsStrem = sourceImage.GetStream())
                        {
                            // The lowercased check on the part URI also matches .tiff. Images that
                            // don't match are loaded directly, the same way as TIFFs with other
                            // compressions.
                            if (sourceImage.Uri.ToString().ToLower().Contains(".tif"))
                            {
                                int encodeType;

                                // System.Drawing reads the TIFF tags and moves the stream along,
                                // hence the Seek back to the start before BitmapImage loads it.
                                using (Image image = Image.FromStream(xpsStrem))
                                {
                                    encodeType = GetCompressionType(image);
                                }

                                //4 - CCITT T6
                                if (encodeType == 4)
                                {
                                    // CCITT T6 images go through TilesManager in ExtractTiffT6
                                    // instead of being loaded by BitmapImage.
                                    bitImage = ExtractTiffT6(xpsStream, pageNumber);
                                    return;
                                }

                                xpsStrem.Seek(0, SeekOrigin.Begin);
                                bitImage.BeginInit();
                                bitImage.CacheOption = BitmapCacheOption.OnLoad;
                                bitImage.StreamSource = xpsStrem;
                                bitImage.EndInit();
                                bitImage.Freeze();
                            }
                            else
                            {
                                xpsStrem.Seek(0, SeekOrigin.Begin);
                                bitImage.BeginInit();
                                bitImage.CacheOption = BitmapCacheOption.OnLoad;
                                bitImage.StreamSource = xpsStrem;
                                     bitImage.EndInit();
                                    bitImage.Freeze();
                            }
                        }
                    });
            }
            return bitImage;
        }

        /// <summary>
        /// Reads the TIFF Compression tag (259) from the image's property items.
        /// </summary>
        public static int GetCompressionType(Image image)
        {
            var prop1Index = Array.IndexOf(image.PropertyIdList, 259);
            // Without the tag, the TIFF default of no compression (1) applies.
            if (prop1Index < 0)
                return 1;
            // The tag holds a 16-bit value, so only the first two bytes of the item are converted.
            return BitConverter.ToInt16(image.PropertyItems[prop1Index].Value, 0);
        }

        /// <summary>
        /// Rewinds the stream and asks TilesManager for the whole page as one tile at scale 1. The
        /// tile is sized from the width and height that LoadPage writes back through its ref
        /// arguments, which start at 0.
        /// </summary>
        private BitmapImage ExtractTiffT6(Stream imageStream, int pageNumber)
        {
            imageStream.Position = 0;

            using (var tManager = new TilesManager(imageStream, false))
            {
                int pageWidth = 0;
                int pageHeight = 0;

                tManager.LoadPage(pageNumber, ref pageWidth, ref pageHeight, false);

                var tile = new Tile
                {
                    PageNum = pageNumber, 
                    Height = pageHeight, 
                    Width = pageWidth,
                    Scale = 1
                };

                var bitmapSource = tManager.GetPage(tile, false);

                return GetBitmapImageFromBitmapSource(bitmapSource);
            }
        }

        /// <summary>
        /// Scans the page markup from the reader's position. Each Canvas element with exactly one
        /// attribute adds a MatrixTransform, until a Canvas with several attributes whose first
        /// value is converted_image is reached; the collected transforms are then returned as a
        /// group. Without that marker, the result is an identity RotateTransform.
        /// </summary>
        private static Transform GetRotationTransform(XmlReader reader)
        {
            var result = new List<Transform>();
            do
            {
                var type = reader.NodeType;
                if (type == XmlNodeType.Element)
                {
                    if (reader.Name.Equals("Canvas") && reader.HasAttributes)
                    {
                        if (reader.AttributeCount == 1)
                        {
                            if (reader.MoveToFirstAttribute())
                            {
                                // The single attribute is read as numbers split on comma-space, in
                                // Matrix order M11, M12, M21, M22, OffsetX, OffsetY. For example,
                                // 0, 1, -1, 0, 816, 0 maps (x, y) to (816 - y, x), a quarter turn
                                // shifted right by 816. Fewer than six values leave the rest at 0.
                                var matrixTransformStr = reader.GetAttribute(0);

                                double[] transformDoubles = new double[6];

                                var strDoubles =
                                    matrixTransformStr.Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
                                
                                for (int i = 0; i < strDoubles.Length; i++)
                                    transformDoubles[i] = Double.Parse(strDoubles[i],System.Globalization.CultureInfo.InvariantCulture);

                                var matrixTransform = new MatrixTransform(
                                    new System.Windows.Media.Matrix(transformDoubles[0],
                                    transformDoubles[1], transformDoubles[2], transformDoubles[3], transformDoubles[4],
                                    transformDoubles[5]));

                                result.Add(matrixTransform);
                                reader.MoveToElement();

                                // In a do-while, continue jumps to the reader.Read() condition, so
                                // the scan moves on to the next node.
                                continue;
                            }                        
                            continue;
                        }
                        if (reader.AttributeCount > 1)
                        {
                            if (reader.MoveToFirstAttribute())
                            {
                                var att = reader.GetAttribute(0);

                                if (att.Equals("converted_image"))
                                {
                                    // Reversed so that the last collected transform, the innermost
                                    // one when canvases nest, comes first in the group, whose
                                    // children apply in order.
                                    result.Reverse();

                                    var group = new TransformGroup();

                                    foreach (var transform in result)
                                    {
                                        group.Children.Add(transform);
                                    }

                                    return group;
                                }
                            }
                        }
                    }
                }
            } while (reader.Read());
            return new RotateTransform();
        }

        /// <summary>
        /// Only the page number and scale are kept; the other view parameters are not used here.
        /// </summary>
        public void ChangePageView(int pageNum, int topOffset, int leftOffset, Size fittableSize, double scale, int pageScaledWidth, int pageScaledHeight, bool needDelete)
        {
            _pageNumber = pageNum;
            _rScale = scale;
        }

        /// <summary>
        /// Removes every child and resets the render state, so the next UpdateCanvas draws again at
        /// any scale.
        /// </summary>
        public void Clear()
        {
            _canvas.GetChilds().Clear();
            _rendered = false;
            _renderedScale = 0;
            if (_context == null)
                return;
            _bitmapImage = null;
        }
    }
}
