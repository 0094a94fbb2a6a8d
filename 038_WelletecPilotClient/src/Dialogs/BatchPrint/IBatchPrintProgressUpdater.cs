/*
 * Reports batch printing progress as a total count and a printed count, and accepts the print
 * host.
 */
using Welletec.Pilot.Client.BatchPrinting;

namespace Welletec.Pilot.Client.Dialogs.BatchPrint
{
    public interface IBatchPrintProgressUpdater
    {
        void UpdateProgress(int totalDocsCount, int printedDocsCount);
        void SetBatchPrintHost(IBatchPrintHost batchPrintHost);
    }
}
