/*
 * Asynchronously returns an XPS stream for a document file, using a part downloader and a given
 * stream.
 */
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Xps.MultiSelect;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client
{
    public interface IXpsFileContentProvider
    {
        Task<Stream> GetXpsFileAsync(IDocumentObject obj, INFile file, IXpsPartDownloader loader, Stream fileStream);
    }
}
