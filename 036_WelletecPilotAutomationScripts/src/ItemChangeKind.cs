/*
 * Bit flags for item change kinds, so Create and Modify combine to 3.
 */
using System;

namespace Welletec.Pilot.AutomationScripts
{
    [Flags]
    public enum ItemChangeKind
    {
        None = 0,
        Create = 1,
        Modify = 2,
    }
}
