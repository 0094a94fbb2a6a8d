/*
 * Builds main menu items into an IMenuHost and gets back the name of the clicked item.
 */
namespace Welletec.Pilot.SDK
{
    public interface IMainMenu
    {
        void BuildMenu(IMenuHost menuHost);
        void OnMenuItemClick(string itemName);
    }
}
