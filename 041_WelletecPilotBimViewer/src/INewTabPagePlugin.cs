/*
 * Joins the new-tab page, tab state handling, hotkeys and the handlers for tab events (unload,
 * close, activation, dock and undock) into one plugin contract that also lists its tabs.
 */
using System.Collections.Generic;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.HotKey;

namespace Welletec.Pilot.BimViewer
{
    public interface INewTabPagePlugin : 
        INewTabPage, 
        ITabStateHandler,
        IHotKey<ObjectsViewContext>,
        IHandle<UnloadedEventArgs>,
        IHandle<CloseTabEventArgs>,
        IHandle<ActiveTabChangedEventArgs>,
        IHandle<TabUndockedEventArgs>,
        IHandle<TabDockedEventArgs>
    {
        IEnumerable<ITab> GetTabs();
    }
}
