using Welletec.Pilot.Client.Common;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.DocumentExplorer.DocumentFilesView
{
    /// <summary>
    /// The file list of a document still being created: its object (a PObject that holds the
    /// template's source, or none) is not in the repository yet.
    /// </summary>
    public class CreateDocumentFilesViewModel : DocumentFilesViewModelBase
    {
        public CreateDocumentFilesViewModel(IObject storageItem, IViewModelContext viewModelContext)
            : base(storageItem, viewModelContext)
        {
        }
    }
}
