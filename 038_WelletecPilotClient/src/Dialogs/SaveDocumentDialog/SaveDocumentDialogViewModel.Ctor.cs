using System.Collections.Generic;
using System.Collections.ObjectModel;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Xps.MultiSelect.FileSaver;
using Welletec.Pilot.Common.Annotations.Filters;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Dialogs.SaveDocumentDialog
{
    /// <summary>
    /// The dialog's start, as DialogService makes it: the documents to save, the context whose
    /// dialog service browses and shows progress, and the manager whose save provider writes them.
    /// </summary>
    public partial class SaveDocumentDialogViewModel
    {
        public SaveDocumentDialogViewModel(IReadOnlyList<IDocumentObject> documents, IViewModelContext viewModelContext, IMultiSelectManager multiSelectManager)
        {
            _documents = documents;
            _viewModelContext = viewModelContext;
            _multiSelectManager = multiSelectManager;
            _annotationFilters = new ObservableCollection<IAnnotationFilterItem>();
            // The remembered format starts at the first one offered, so turning signatures on
            // gives a real format before any was chosen.
            _signatureFormat = SignatureFormats[0];
            SaveCommand = new DelegateCommand(Save, CanSave);
            BrowseSelectedFolderCommand = new DelegateCommand(BrowseSelectedFolder);
        }
    }
}
