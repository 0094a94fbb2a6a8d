/*
 * Combinable hide reasons; each flag is a distinct bit, and None is zero.
 */
using System;

namespace Welletec.Pilot.Client.PilotStorage
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        ForbiddenObject = 1,
        MarkedAsDeleted = 2,
        NonExistent = 4,
        Invisible = 8
    }
}
