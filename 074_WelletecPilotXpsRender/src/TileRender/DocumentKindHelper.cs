/*
 * Maps a file name to a document kind: names that FileExtensionHelper deems PDF-like give Pdf, and
 * every other name gives Xps.
 */
using System;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.XpsRender.TileRender
{
    public static class DocumentKindHelper
    {
        public static DocumentKind FromFileName(String filename)
        {
            if (FileExtensionHelper.IsPdfAlike(filename))
                return DocumentKind.Pdf;

            return DocumentKind.Xps;
        }
    }
}
