/*
 * Saves a tab's state as a string together with an extension id and a title, and restores such a
 * state into a tab. Both steps report success as a bool in Try style.
 */
using System;

namespace Welletec.Pilot.SDK
{
    public interface ITabStateHandler
    {
        bool TrySaveTabState(Guid tabId, out Guid extensionId, out string state, out string tabTitle);
        bool TryAddTabAndRestoreState(Guid extensionId, string state, Guid tabId);
    }
}
