using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Xps.MultiSelect;
using Welletec.Pilot.Client.Xps.MultiSelect.FileSaver;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// Writes a document's files to disk as the save providers and the multi-select manager ask:
    /// one file with the save options (the paths written come back), or an XPS file with its
    /// annotations and graphic layer merged in.
    /// </summary>
    public interface IClientFileSaver
    {
        Task<IReadOnlyList<string>> SaveFileAsync(IDocumentObject obj, SavableFile savableFile, Stream fileStream, string destinationFolder, FileSaverOptions options);

        Task<MemoryStream> SaveXpsFileAsync(IDocumentObject obj, INFile file, Stream inputStream, bool contentOnly, GraphicLayerOption layerOption = GraphicLayerOption.Mixed);

        /// <summary>
        /// As SaveXpsFileAsync, with the parts taken from the given loader.
        /// </summary>
        Task<MemoryStream> GetXpsFileAsync(IDocumentObject obj, INFile nFile, IXpsPartDownloader loader, Stream fileStream, bool contentOnly, GraphicLayerOption layerOption = GraphicLayerOption.Mixed);
    }
}
