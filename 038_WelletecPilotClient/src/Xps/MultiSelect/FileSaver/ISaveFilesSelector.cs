using System.Collections.Generic;

namespace Welletec.Pilot.Client.Xps.MultiSelect.FileSaver
{
    /// <summary>
    /// Picks the files of a document to save: the displayed file (under the given or templated
    /// name) and the signature files of its sign requests.
    /// </summary>
    public interface ISaveFilesSelector
    {
        IReadOnlyList<SavableFile> GetFilesToSave(IDocumentObject documentObject, string displayedFileName = null, string templateName = null);
    }
}
