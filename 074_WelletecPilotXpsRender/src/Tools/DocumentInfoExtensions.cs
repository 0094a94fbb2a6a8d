/*
 * Builds a DocumentContext from a stream source and a file name, choosing the PDF strategy when
 * FileExtensionHelper.IsPdfAlike accepts the name and the XPS strategy otherwise.
 */
using System;
using System.IO;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.XpsRender.Tools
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
            IDocumentStrategy strategy = FileExtensionHelper.IsPdfAlike(filename)
                ? new PdfDocumentStrategy(null)
                : new XpsDocumentStrategy();
            // getStream is called once, right away, and its stream becomes the Original area,
            // which the context owns and disposes.
            return new DocumentContext(getStream(), strategy);
        }
    }
}
