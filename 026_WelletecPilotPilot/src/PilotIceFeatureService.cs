/*
 * Reports both optional features as switched off, so neither enterprise mode nor 3D storage is
 * offered.
 */
using Welletec.Pilot.ClientCore;

namespace Welletec.Pilot.Pilot
{
    public class PilotIceFeatureService : IFeatureService
    {
        public bool IsEnterprise
        {
            get { return false; }
        }

        public bool IsThreeDStorage
        {
            get { return false; }
        }
    }
}
