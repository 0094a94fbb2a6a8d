/*
 * Adds a checked state to a menu item builder. WithIsChecked returns this builder type to keep
 * chaining.
 */
namespace Welletec.Pilot.SDK.Menu
{
    public interface ICheckableMenuItemBuilder : IMenuItemBuilder
    {
        ICheckableMenuItemBuilder WithIsChecked(bool value);
    }
}
