/*
 * Menu item builder with a checked state and a group name, each returning the builder for
 * chaining.
 */
namespace Welletec.Pilot.VisualElements.Tools
{
    public interface ICheckableMenuItemBuilder : IMenuItemBuilder
    {
        ICheckableMenuItemBuilder WithIsChecked(bool value);
        ICheckableMenuItemBuilder WithGroupName(string groupName);
    }
}
