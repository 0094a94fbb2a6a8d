/*
 * Builds a DocumentContext from a document info object or from a file-load result, each of which
 * supplies a stream factory and a file name. The file name alone picks the rendering strategy:
 * PDF-like names get the PDF strategy, and every other name gets the XPS strategy.
 */
using System;
using System.IO;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.XpsRender;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.ClientCore
{
    public static class DocumentInfoExtensions
    {
        public static DocumentContext ToDocumentContext(this IDocumentInfo documentInfo)
        {
            return ToDocumentContext(documentInfo.GetStream, documentInfo.Name);
        }

        public static DocumentContext ToDocumentContext(this FileLoadOperationCompletedEventArgs args)
        {
            return ToDocumentContext(args.GetStream, args.FileName);
        }

        public static DocumentContext ToDocumentContext(Func<Stream> getStream, string filename)
        {
            var strategy = FileExtensionHelper.IsPdfAlike(filename)
                ? (IDocumentStrategy) new PdfDocumentStrategy()
                : new XpsDocumentStrategy();
            // getStream is invoked once per call here, and the resulting stream is passed to the
            // new context with the chosen strategy.
            return new DocumentContext(getStream(), strategy);
        }
    }
}
