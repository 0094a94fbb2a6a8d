/*
 * Builds the task that imports one document and picks the kind of task on each call. If the merger
 * service is active when the document arrives, it gets a merging importer that also receives that
 * service. Otherwise it gets a plain importer that has only the dialog service.
 */
using Welletec.Pilot.Client.Services.XpsMergerService;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Client.AutoImport
{
    internal class DocumentImporterTaskFactory : IProcessDocumentTaskFactory
    {
        private readonly IDialogService _dialogService;
        private readonly IDocumentMergerService _documentMergerService;

        public DocumentImporterTaskFactory(IDialogService dialogService, IDocumentMergerService documentMergerService)
        {
            _dialogService = dialogService;
            _documentMergerService = documentMergerService;
        }

        public IProcessDocumentTask Create(DocumentInfo document)
        {
            if (_documentMergerService.IsActive())
            {
                return new XpsMergerDocumentImporterTask(document, _documentMergerService, _dialogService);
            }
            else
            {
                return new DocumentImporterTask(document, _dialogService);
            }
        }
    }
}
