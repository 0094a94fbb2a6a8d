using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Dialogs;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Client.Xps.MultiSelect.FileSaver
{
    /// <summary>
    /// Saves documents to a folder on disk with the options the save dialogs and the plug-ins'
    /// file saver give (print version, source files, annotations, signatures); one result a file.
    /// </summary>
    public interface IDocumentFileSaveProvider
    {
        Task<IList<SaveFileResultBase>> SaveToDiskAsync(IReadOnlyList<IDocumentObject> documents,
            string destinationFolder, FileSaverOptions options, IProgressListener progressListener = null, string displayedFileName = null);
    }
}
