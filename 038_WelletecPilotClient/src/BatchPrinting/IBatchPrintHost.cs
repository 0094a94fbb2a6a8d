/*
 * Exposes a single read-only IsWorking flag for a batch print host.
 */
using Welletec.Pilot.Client.Dialogs.BatchPrint;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.Client.BatchPrinting
{
    public interface IBatchPrintHost
    {
        bool IsWorking { get; }
    }
}
