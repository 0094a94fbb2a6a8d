/*
 * Adds a Load taking a context wrapper, and an Unload, to IReportsProvider.
 */
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Reports.ReportsObserver
{
    public interface IReportsObserver : IReportsProvider
    {
        void Load(IContextWrapper context);
        void Unload();
    }
}
