/*
 * Bit flags giving the reasons an item is hidden; each is a separate power of two, so several can
 * be combined.
 */
using System;

namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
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
