/*
 * Builds context menu items for the selected objects into an IMenuHost, with a context flag, and
 * receives clicks by item name.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.SDK
{
    public interface IObjectContextMenu
    {
        void BuildContextMenu(IMenuHost menuHost, IEnumerable<IDataObject> selection, bool isContext);
        void OnMenuItemClick(string itemName);
    }
}
