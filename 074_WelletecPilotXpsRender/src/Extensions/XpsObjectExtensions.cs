/*
 * Decides whether an XPS document counts as sealed by checking two sources: signature data stored
 * with the object's current file snapshot and content inside the XPS package itself. IsSealed is
 * the entry point that joins both sources. The package checks cover real signatures, signature
 * requests, barcode or text labels and graphic layer elements on pages. The other methods are the
 * individual checks, and each can also be called alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Packaging;
using System.IO;
using System.Xml.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.Common;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.BarcodeLabels;

namespace Welletec.Pilot.XpsRender.Extensions
{
    public static class XpsObjectExtensions
    {
        public static INFile GetXpsFile(this INObject obj)
        {
            return GetXpsFile(obj.ActualFileSnapshot.Files);
        }

        public static INFile GetXpsFile(this IEnumerable<INFile> files)
        {
            // Picks the first file whose name IsXpsAlike accepts, or null when none matches.
            return files.FirstOrDefault(f => f.Name.IsXpsAlike());
        }

        public static INFile GetXpsOrPdfFile(this IEnumerable<INFile> files)
        {
            return files.FirstOrDefault(f => f.Name.IsXpsOrPdfAlike());
        }

        /// <summary>
        /// Opens the stream as a read-only package for the package checks. The finally block
        /// rewinds the stream to position 0 on success and on failure, so the caller can read the
        /// same stream again from the start.
        /// </summary>
        public static bool IsSealed(this INObject obj, Stream xpsStream)
        {
            try
            {
                using (var package = Package.Open(xpsStream, FileMode.Open, FileAccess.Read))
                {
                    return obj.IsXpsObjectSealed() || package.IsXpsDocumentSealed();
                }
            }
            finally
            {
                xpsStream.Position = 0;
            }
        }

        public static bool IsXpsObjectSealed(this INObject obj)
        {
            return obj.HasVirtualSignatureRequests() ||
                   obj.HasVirtualSignatures();
        }

        public static bool IsXpsDocumentSealed(this Package package)
        {
            return package.HasRealSignatureRequests() ||
                   package.HasRealSignatures() ||
                   package.HasBarcodeOrTextLabels() ||
                   package.HasGraphicLayers();
        }

        public static bool HasVirtualSignatures(this INObject obj)
        {
            var files = obj.ActualFileSnapshot.Files;
            // Each file is tested against the whole snapshot list, so a signature file counts only
            // in relation to the other files stored next to it.
            return files.Any(f => f.IsAnyDigitalSignatureFile(files));
        }

        public static bool HasRealSignatures(this Package package)
        {
            return package.HasSignature() || package.HasInjectedSignatures();
        }

        public static bool HasVirtualSignatureRequests(this INObject obj)
        {
            var file = obj.GetXpsFile();
            if (file == null)
                return false;

            // An object with no XPS file has no requests.
            return file.SignatureRequests.Any();
        }

        public static bool HasRealSignatureRequests(this Package package)
        {
            // Returns true if the package yields at least one signature request.
            return package.GetSignatureRequests(new XpsConstants()).Any();
        }

        public static bool HasBarcodeOrTextLabels(this Package package)
        {
            return package.HasBarcodeOrLabels();
        }

        /// <summary>
        /// Scans pages in order and stops at the first page that carries graphic layer elements.
        /// </summary>
        public static bool HasGraphicLayers(this Package package)
        {
            var pages = package.GetPages();
            for (int i = 0; i < pages.Count; i++)
            {
                var sourcePagePart = package.GetSourcePagePart(i);
                // If a page part is missing, the scan ends with false and later pages are not
                // checked.
                if (sourcePagePart == null)
                    return false;

                using (var fixedPageStream = sourcePagePart.GetStream())
                {
                    var fixedPage = XElement.Load(fixedPageStream);
                    // Only direct children of the page root are searched, for an attribute with
                    // local name "Name" in any namespace and value "graphicLayerElements".
                    var textLabelsNode = fixedPage.Nodes()
                       .OfType<XElement>()
                       .FirstOrDefault(n => n.Attributes()
                           .Any(a => a.Name.LocalName.Equals("Name") && a.Value.Equals("graphicLayerElements")));

                    if (textLabelsNode != null)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
