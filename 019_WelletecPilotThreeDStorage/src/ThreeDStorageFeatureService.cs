/*
 * Implements IFeatureService with fixed answers: IsThreeDStorage always returns true and
 * IsEnterprise always returns false.
 */
using Welletec.Pilot.ClientCore;

namespace Welletec.Pilot.ThreeDStorage
{
    class ThreeDStorageFeatureService : IFeatureService
    {
        public bool IsEnterprise
        {
            get { return false; }
        }

        public bool IsThreeDStorage
        {
            get { return true; }
        }
    }
}
