/*
 * Produces a document stream for a file, with strategy flags choosing which floating content is
 * embedded.
 */
using System.IO;

namespace Welletec.Pilot.XpsRender.Merger
{
    public interface IDocumentContentProvider
    {
        Stream GetStream(IFileInfo fileInfo, DocumentContentStrategy strategy);
    }
}
