using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.GraphicLayer;
using Welletec.Pilot.XpsRender.RenderToImage;

namespace Welletec.Pilot.XpsRender.Tools
{
    /// <summary>
    /// XpsImageUtils' members over the desktop's image renderer (XpsImageUtils itself stands in the
    /// UI-free library): saving a document as images, its graphic layer and labels stamped in, or
    /// the original pictures of a scanned XPS as they are stored.
    /// </summary>
    public static class XpsImageUtilsExtensions
    {
        extension(XpsImageUtils)
        {
            /// <summary>
            /// Saves the document of the context into the renderer's folder, format and quality (Init
            /// first), the files named after fileName. An XPS gets its graphic layer elements and its
            /// text labels and barcode drawn in first; when extractOriginalImages is set and every page
            /// of the XPS is a picture, the pictures are written to destinationPath instead, each in
            /// its own format and unrendered.
            /// </summary>
            public static void SaveAsImage(ImageRenderer imageRenderer, DocumentContext context, string fileName,
                string destinationPath, BarcodeLabelContent barcodeLabelContent, GraphicLayerLoadedEventArgs graphicLayer,
                IContextThreadDispatcher dispatcher, bool extractOriginalImages, IProjectionsRepository repository)
            {
                var stream = context.GetStream(DocumentUsageArea.Original);
                if (context.Strategy.SupportsInjections)
                {
                    if (extractOriginalImages && XpsImageUtils.IsImageXps(stream))
                    {
                        context.UseOriginalPackage(package => ExtractImages(package, fileName, destinationPath));
                        return;
                    }

                    if (graphicLayer?.GraphicLayerElements != null && graphicLayer.GraphicLayerElements.Count > 0)
                        stream = stream.InjectGraphicLayerElements(graphicLayer.GraphicLayerElements.ToList(), dispatcher);
                    if (barcodeLabelContent != null && barcodeLabelContent.HasContent)
                        stream = stream.InjectBarcodeLabels(barcodeLabelContent, dispatcher, repository);
                }

                imageRenderer.SaveWithTileManager(stream, fileName);
            }
        }

        /// <summary>
        /// Writes the image parts the pages' image brushes show, in page order, each once; one
        /// picture keeps the plain name, several are numbered as the renderer numbers pages
        /// ("doc [2]"). Returns how many were written.
        /// </summary>
        private static int ExtractImages(Package package, string fileName, string destinationPath)
        {
            var images = new List<Uri>();
            foreach (var pageUri in XpsImageUtils.GetFixedPageUris(package))
            {
                foreach (var imageUri in ReadImageSources(package, pageUri))
                {
                    if (!images.Contains(imageUri) && package.PartExists(imageUri))
                        images.Add(imageUri);
                }
            }

            for (var i = 0; i < images.Count; i++)
            {
                var name = images.Count > 1 ? string.Format("{0} [{1}]", fileName, i + 1) : fileName;
                var extension = Path.GetExtension(images[i].OriginalString).ToLowerInvariant();
                var path = IoUtils.GetSafeFileName(name, destinationPath, extension);
                using (var source = package.GetPart(images[i]).GetStream(FileMode.Open, FileAccess.Read))
                using (var target = File.Open(path, FileMode.Create, FileAccess.ReadWrite))
                {
                    source.CopyTo(target);
                }
            }

            return images.Count;
        }

        /// <summary>
        /// The parts named by the page's ImageBrush ImageSource attributes (markup extensions such
        /// as a color-converted bitmap are skipped).
        /// </summary>
        private static IEnumerable<Uri> ReadImageSources(Package package, Uri pageUri)
        {
            var result = new List<Uri>();
            using (var reader = XmlReader.Create(package.GetPart(pageUri).GetStream(FileMode.Open, FileAccess.Read)))
            {
                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.Element || reader.LocalName != "ImageBrush")
                        continue;
                    var source = reader.GetAttribute("ImageSource");
                    if (string.IsNullOrEmpty(source) || source.StartsWith("{"))
                        continue;
                    result.Add(PackUriHelper.ResolvePartUri(pageUri, new Uri(source, UriKind.Relative)));
                }
            }

            return result;
        }
    }
}
