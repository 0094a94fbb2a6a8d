namespace Welletec.Pilot.SDK.Toolbar
{
    /// <summary>
    /// Fills the submenu of a toolbar menu button when the user opens it.
    /// </summary>
    public interface IToolbarItemSubmenuHandler
    {
        void OnSubmenuRequested(IToolbarBuilder builder);
    }
}
