/*
 * Builds a context menu for the selected tasks through IMenuHost and handles clicks by item name.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.SDK
{
    public interface ITaskContextMenu
    {
        void BuildContextMenu(IMenuHost menuHost, IEnumerable<ITaskObject> selection);
        void OnMenuItemClick(string itemName);
    }
}
