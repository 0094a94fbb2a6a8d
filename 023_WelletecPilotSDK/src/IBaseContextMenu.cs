/*
 * Single callback that gets the name of the clicked menu item.
 */
namespace Welletec.Pilot.SDK
{
    public interface IBaseContextMenu
    {
        void OnMenuItemClick(string itemName);
    }
}
