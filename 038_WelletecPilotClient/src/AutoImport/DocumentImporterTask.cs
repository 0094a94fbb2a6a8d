/*
 * Wraps one document in a task that shows the auto-import view on the UI thread. When the user
 * closes that view, the task raises Completed with the dialog result. The event starts with an
 * empty handler, so raising it never needs a null check.
 */
using System;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.AutoImport
{
    public class DocumentImporterTask : IProcessDocumentTask
    {
        private readonly DocumentInfo _documentInfo;
        private readonly IDialogService _dialogService;

        public event EventHandler<ProcessDocumentCompletedEventArgs> Completed = (o, e) => { };

        public DocumentImporterTask(DocumentInfo documentInfo, IDialogService dialogService)
        {
            _documentInfo = documentInfo;
            _dialogService = dialogService;
        }

        public void Start()
        {
            _dialogService.OnUiThreadAsync(() =>
                _dialogService.ShowAutoimportView(_documentInfo, dialogResult => Completed(this, new ProcessDocumentCompletedEventArgs(dialogResult))));
        }
    }
}
