/*
 * Exposes every document node of the files list and a settable handler for file changes.
 */
namespace Welletec.Pilot.XpsMerger
{
    using System.Collections.Generic;
    using Welletec.Pilot.XpsMerger.ViewModels;

    public interface IFilesListPreviewModel
    {
        List<DocumentNode> AllDocumentNodes { get; }

        System.EventHandler FilesChanged { get; set; }
    }
}
