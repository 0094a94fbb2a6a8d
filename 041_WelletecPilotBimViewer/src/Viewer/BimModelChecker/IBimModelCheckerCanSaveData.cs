/*
 * Save is given an IBimJournalsModifier by the caller on every call.
 */
using Welletec.Pilot.BimViewer.Viewer.BimModelChecker.Data;

namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker
{
    public interface IBimModelCheckerCanSaveData
    {
        void Save(IBimJournalsModifier modifier);
    }
}
