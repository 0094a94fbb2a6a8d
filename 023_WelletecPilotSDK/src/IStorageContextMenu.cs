using System.Collections.Generic;

namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// Context menu of items in the local storage; clicks come through IBaseContextMenu.
    /// </summary>
    public interface IStorageContextMenu : IBaseContextMenu
    {
        void BuildContextMenu(IMenuHost menuHost, IEnumerable<IStorageDataObject> selection);
    }
}
