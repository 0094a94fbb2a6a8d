/*
 * Builder that sets IsAuto on the ToggleMenuItem it wraps and returns itself for chaining; the
 * same instance is passed to the base builder, so settings from both builders land on one item.
 */
namespace Welletec.Pilot.VisualElements.Tools
{
    public class ToggleMenuItemBuilder : MenuItemBuilder, IToggleMenuItemBuilder
    {
        private readonly ToggleMenuItem _toggleMenuItem;

        public ToggleMenuItemBuilder(ToggleMenuItem toggleMenuItem) : base(toggleMenuItem)
        {
            _toggleMenuItem = toggleMenuItem;
        }

        public IToggleMenuItemBuilder WithIsAuto(bool value)
        {
            _toggleMenuItem.IsAuto = value;
            return this;
        }
    }
}
