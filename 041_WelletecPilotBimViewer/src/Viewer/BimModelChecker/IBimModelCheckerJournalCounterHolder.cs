/*
 * Holds failed and successful check counts. They can be set directly or raised through
 * AddSuccesses and AddFailed, and a flag controls whether they are shown.
 */
using Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker
{
    public interface IBimModelCheckerJournalCounterHolder
    {
        int Failed { get; set; }
        int Successes { get; set; }
        bool ShowCounter { get; set; }
        void AddSuccesses(int successes);
        void AddFailed(int failed);
    }
}
