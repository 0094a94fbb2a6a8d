/*
 * Declares how a file's content is obtained as a stream, shaped by the chosen embedding flags.
 */
using System.IO;

namespace Welletec.Pilot.Client.XpsMerger
{
    public interface IDocumentContentProvider
    {
        Stream GetStream(IFileInfo fileInfo, DocumentContentStrategy strategy);
    }
}
