/*
 * XPS helpers. One turns a document stream into one image-backed FixedPage per rendered page. The
 * others open an XpsDocument over an in-memory Package under a unique URI, run a callback, and
 * dispose the document and then the package registration in that order.
 */
namespace Welletec.Pilot.XpsRender.Tools
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Packaging;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media.Imaging;
    using System.Windows.Xps;
    using System.Windows.Xps.Packaging;
    using Welletec.Pilot.XpsRender.RenderToImage;
    using Welletec.Pilot.XpsRender.TileRender;
    using Image = System.Windows.Controls.Image;

    public static class XpsUtils
    {
        /// <summary>
        /// Renders the stream at scale 1.0 and wraps each page image in a FixedPage of the same
        /// pixel size. The list order follows the order of the streams the renderer returns.
        /// </summary>
        public static List<FixedPage> GetImageList(Stream stream, DocumentKind documentKind)
        {
            var imageList = new List<FixedPage>();
            var renderPagesStreams =
                new ImageRenderer(documentKind).SaveWithTileManagerSilent(stream, 1.0);
            foreach (var renderPagesStream in renderPagesStreams)
            {
                // Rewinds the stream first, since the renderer may leave it at the end after
                // writing, and decoding must start at byte 0.
                renderPagesStream.Position = 0;
                var bmapImage = new BitmapImage();
                bmapImage.BeginInit();
                bmapImage.StreamSource = renderPagesStream;
                bmapImage.EndInit();
                bmapImage.StreamSource.Seek(0, SeekOrigin.Begin);
                // Freezing makes the bitmap read-only, so it can be used from threads other than
                // the one that created it.
                bmapImage.Freeze();

                var image = new Image
                            {
                                Source = bmapImage
                            };

                var fixedPage = new FixedPage
                                {
                                    Height = bmapImage.Height,
                                    Width = bmapImage.Width
                                };

                fixedPage.Children.Add(image);
                // Measuring and arranging here gives the page a finished layout before any caller
                // uses it.
                fixedPage.Measure(new Size(bmapImage.Width, bmapImage.Height));
                fixedPage.Arrange(new Rect(0, 0, bmapImage.Width, bmapImage.Height));
                fixedPage.UpdateLayout();

                imageList.Add(fixedPage);
            }
            return imageList;
        }

        public static void WithRegistered(this Package package, Action<XpsDocument> action)
        {
            package.WithRegistered(CompressionOption.Normal, action);
        }

        public static void WithRegisteredNotCompressed(this Package package, Action<XpsDocument> action)
        {
            package.WithRegistered(CompressionOption.NotCompressed, action);
        }

        /// <summary>
        /// The package is held under a fresh URI for the whole callback, and the XpsDocument is
        /// opened under that same URI. The document is disposed first, then the registration is
        /// released, even if the callback throws.
        /// </summary>
        public static void WithRegistered(this Package package, CompressionOption co, Action<XpsDocument> action)
        {
            var packageUri = GetRandomPackageUri();

            using (new PackageReference(package, packageUri))
            {
                using (var xpsDoc = new XpsDocument(package, co, packageUri.AbsoluteUri))
                {
                    action(xpsDoc);
                }
            }
        }

        /// <summary>
        /// Works like the void overload, but returns the callback's result. That result is computed
        /// before either the document or the registration is disposed.
        /// </summary>
        public static T WithRegistered<T>(this Package package, CompressionOption co, Func<XpsDocument, T> action)
        {
            var packageUri = GetRandomPackageUri();
            using (new PackageReference(package, packageUri))
            {
                using (var xpsDoc = new XpsDocument(package, co, packageUri.AbsoluteUri))
                {
                    return action(xpsDoc);
                }
            }
        }

        /// <summary>
        /// A new GUID per call keeps URIs from colliding, so several packages can be open at the
        /// same time.
        /// </summary>
        private static Uri GetRandomPackageUri()
        {
            var uriString = "memorystream://" + System.Guid.NewGuid().ToString();
            return new Uri(uriString);
        }
    }
}
