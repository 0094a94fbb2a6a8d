/*
 * Receives the identifier of each tab that is opened.
 */
using System;

namespace Welletec.Pilot.BimViewer
{
    public interface IOpenedTabsListener
    {
        void OnTabOpened(Guid openedTabId);
    }
}
