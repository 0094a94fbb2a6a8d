/*
 * Fills a batch print toolbar from the batch document list model.
 */
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Dialogs.BatchPrint.BatchPrintControl
{
    public interface IBatchPrintToolbarFiller
    {
        void Fill(IToolbarBuilder builder, BatchDocumentListViewModel model);
    }
}
