/*
 * Extension that builds tabs for a given context and is told when a tab is activated, deactivated
 * or disposed.
 */
using System;

namespace Welletec.Pilot.SDK.Tabs
{
    public interface ITabsExtension<TTabsContext>
    {
        void BuildTabs(ITabsBuilder builder, TTabsContext context);
        void OnIsActiveChanged(Guid tabId, bool isActive);
        void OnDisposed(Guid tabId);
    }
}
