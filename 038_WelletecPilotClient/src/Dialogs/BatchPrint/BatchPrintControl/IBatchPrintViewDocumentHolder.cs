/*
 * Internal holder for the batch print view's selected document parameters.
 */
namespace Welletec.Pilot.Client.Dialogs.BatchPrint.BatchPrintControl
{
    internal interface IBatchPrintViewDocumentHolder
    {
        BatchPrintDisplayParam SelectedDocument { get; set; }
    }
}
