/*
 * Exposes a single accessor that returns a DOrganisationUnitUpdateInfo value.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    public interface IPositionUpdateInfo
    {
        DOrganisationUnitUpdateInfo GetPositionUpdateInfo();
    }
}
