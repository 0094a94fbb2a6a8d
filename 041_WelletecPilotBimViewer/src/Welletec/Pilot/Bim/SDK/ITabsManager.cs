using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Bim.SDK
{
    /// <summary>
    /// The BIM add-in's open tabs, and the opening and selection of them.
    /// </summary>
    public interface ITabsManager
    {
        event EventHandler<TabEventArgs> TabOpened;

        event EventHandler<TabSelectionChangedEventArgs> TabSelectionChanged;

        IEnumerable<ITab> GetTabs();
    }
}
