/*
 * Button builder that can also attach a submenu handler.
 */
namespace Welletec.Pilot.SDK.Toolbar
{
    public interface IToolbarMenuButtonItemBuilder : IToolbarButtonItemBuilder
    {
        IToolbarMenuButtonItemBuilder WithMenu(IToolbarItemSubmenuHandler itemSubmenuHandler);
    }
}
