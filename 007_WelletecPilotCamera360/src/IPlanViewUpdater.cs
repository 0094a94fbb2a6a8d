/*
 * Updates a plan view: north deviation, showing a plan, or clearing it.
 */
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Camera360
{
    interface IPlanViewUpdater
    {
        void UpdatePlanDeviationFromNorth(double deviationFromNorth);

        void UpdateView(IDataObject plan);

        void ClearView();
    }
}
