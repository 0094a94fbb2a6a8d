/*
 * Builds a menu for a context of type TMenuContext. Item clicks are handled by name, with the same
 * context passed in.
 */
namespace Welletec.Pilot.SDK.Menu
{
    public interface IMenu<TMenuContext>
    {
        void Build(IMenuBuilder builder, TMenuContext context);
        void OnMenuItemClick(string name, TMenuContext context);
    }
}
