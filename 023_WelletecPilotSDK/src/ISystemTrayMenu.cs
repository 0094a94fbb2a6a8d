/*
 * Fills a tray menu through IMenuHost. Clicks come back identified only by the item name.
 */
namespace Welletec.Pilot.SDK
{
    public interface ISystemTrayMenu
    {
        void BuildMenu(IMenuHost menuHost);
        void OnMenuItemClick(string itemName);
    }
}
