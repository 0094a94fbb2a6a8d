/*
 * Reports this edition's feature switches to client code: enterprise features are on and three-D
 * storage is off.
 */
using Welletec.Pilot.ClientCore;

namespace Welletec.Pilot.PilotEnterprise
{
    internal class PilotIceEnterpriseFeatureService : IFeatureService
    {
        public bool IsEnterprise
        {
            get { return true; }
        }

        public bool IsThreeDStorage
        {
            get { return false; }
        }
    }
}
