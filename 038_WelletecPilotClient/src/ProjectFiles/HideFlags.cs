/*
 * Bit flags for reasons an item is hidden; they combine, e.g. 1|4 = 5.
 */
using System;

namespace Welletec.Pilot.Client.ProjectFiles
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        ForbiddenObject = 1,
        AwaitingForRestore = 2,
        MarkedAsDeleted = 4,
        NonExistent = 8,
    }
}
