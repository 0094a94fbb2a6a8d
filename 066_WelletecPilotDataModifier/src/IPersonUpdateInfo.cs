/*
 * Exposes a single accessor that returns a DPersonUpdateInfo value.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    public interface IPersonUpdateInfo
    {
        DPersonUpdateInfo GetPersonUpdateInfo();
    }
}
