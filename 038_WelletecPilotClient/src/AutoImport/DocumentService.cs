/*
 * Builds a document queue whose tasks come from a DocumentImporterTaskFactory, given the dialog
 * and document-merger services.
 */
using Welletec.Pilot.Client.Services.XpsMergerService;

namespace Welletec.Pilot.Client.AutoImport
{
    class DocumentService : DocumentQueue
    {
        public DocumentService(IDialogService dialogService, IDocumentMergerService documentMergerService)
            : base(new DocumentImporterTaskFactory(dialogService, documentMergerService) )
        {
        }
    }
}
