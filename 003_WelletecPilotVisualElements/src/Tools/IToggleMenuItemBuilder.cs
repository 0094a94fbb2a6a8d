/*
 * Fluent builder contract that adds setting the auto flag to menu item building.
 */
namespace Welletec.Pilot.VisualElements.Tools
{
    public interface IToggleMenuItemBuilder : IMenuItemBuilder
    {
        IToggleMenuItemBuilder WithIsAuto(bool value);
    }
}
