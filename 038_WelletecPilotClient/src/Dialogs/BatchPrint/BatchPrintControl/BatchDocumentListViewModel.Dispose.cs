/*
 * Releases what the list holds: clears the document observer, disposes the preview context and
 * every row, and detaches the selected row's printer-change handlers.
 */
namespace Welletec.Pilot.Client.Dialogs.BatchPrint.BatchPrintControl
{
    partial class BatchDocumentListViewModel
    {
        public void Dispose()
        {
            _documentObserver?.Clear(false);
            _documentContext?.Dispose();
            ClearOldFiles();
            if (SelectedDocument != null)
            {
                SelectedDocument.PrintUserControlModel.PrintSettings.PrintHelper.ChangePrinterProperties -= OnChangePrinterProperties;
                SelectedDocument.PrintUserControlModel.PrintSettings.UpdatePreviewEvent -= OnChangePrinterProperties;
            }
        }
    }
}
