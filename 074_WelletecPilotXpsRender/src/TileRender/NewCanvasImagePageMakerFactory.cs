/*
 * Reads an XPS stream into one frozen bitmap at construction and hands that same bitmap to every
 * canvas maker it creates. While XpsDocument reads the package, it is registered in PackageStore
 * under a random URI and removed afterwards. A document without a fixed document sequence yields a
 * small single-colour bitmap instead.
 */
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsRender.TileRender
{
    internal class NewCanvasImagePageMakerFactory : ICanvasMakerFactory
    {
        private readonly BitmapSource _bitmapSource;

        public NewCanvasImagePageMakerFactory(Stream xpsStream)
        {
            // get XPS document
            using (var package = Package.Open(xpsStream))
            {
                // Add the package to the package store
                var packageUri = IoUtils.GetRandomPackageUri();
                // XpsDocument is given this same URI, so registration has to come before it is
                // constructed.
                PackageStore.AddPackage(packageUri, package);
                using (var xpsDocument = new XpsDocument(package, CompressionOption.Normal, packageUri.AbsoluteUri))
                {
                    // Get DocumentSequence
                    var docSeq = xpsDocument.FixedDocumentSequenceReader;
                    // something wrong with xps
                    if (docSeq == null)
                    {
                        // At 1 bit per pixel, 128 pixels need 128/8 = 16 bytes per row, giving a
                        // 2048-byte buffer whose zero bytes map every pixel to the palette's only
                        // colour.
                        const int rasterSize = 128;
                        const int width = rasterSize;
                        const int height = rasterSize;
                        const int stride = width / 8;
                        var pixels = new byte[height * stride];
                        var palette = new BitmapPalette(new System.Collections.Generic.List<Color> { Color.FromRgb(240, 248, 255) });
                        _bitmapSource = BitmapSource.Create(width, height, 96, 96, PixelFormats.Indexed1, palette, pixels, stride);
                    }
                    else
                    {
                        // Only the first image of the first page of the first document is used; an
                        // empty collection at any step throws.
                        var fixedDoc = docSeq.FixedDocuments[0];
                        var fixedPage = fixedDoc.FixedPages[0];
                        var image = fixedPage.Images.ToList()[0];
                        using (Stream stream = image.GetStream())
                        {
                            // The part stream belongs to the package, which is disposed when the
                            // using block ends, so the bytes are copied out first.
                            var ms = new MemoryStream();
                            stream.CopyTo(ms);
                            ms.Position = 0;
                            var bi = new BitmapImage();
                            bi.BeginInit();
                            bi.StreamSource = ms;
                            // OnLoad decodes fully during EndInit, and Freeze lets other threads,
                            // such as the pool thread in the page maker, read the bitmap.
                            bi.CacheOption = BitmapCacheOption.OnLoad;
                            bi.EndInit();
                            bi.Freeze();
                            _bitmapSource = bi;
                        }
                    }
                }
                // Unregistering keeps entries from piling up in the process-wide store.
                if (PackageStore.GetPackage(packageUri) != null)
                {
                    PackageStore.RemovePackage(packageUri);
                }
            }
        }

        public ICanvasMaker CreateCanvasMaker(ITilesManager tilesManager, FixedPage fixedPage, ICanvas canvas)
        {
            return new NewCanvasImagePageMaker(_bitmapSource, canvas);
        }
    }
}
