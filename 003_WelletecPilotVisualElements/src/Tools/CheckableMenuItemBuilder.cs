/*
 * Fluent builder that makes a menu item checkable and can put it in a group where, through
 * MenuItemBehavior, checking one item unchecks the rest.
 */
using System.Windows.Controls;

namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// Билдер чекбоксов меню.
    /// </summary>
    internal class CheckableMenuItemBuilder : MenuItemBuilder, ICheckableMenuItemBuilder
    {
        private readonly MenuItem _item;

        /// <summary>
        /// Создает экземпляр <see cref="CheckableMenuItemBuilder"/>.
        /// </summary>
        /// <param name="item">Меню-айтем.</param>
        public CheckableMenuItemBuilder(MenuItem item)
            : base(item)
        {
            _item = item;

            _item.IsCheckable = true;
        }

        /// <inheritdoc />
        public ICheckableMenuItemBuilder WithIsChecked(bool value)
        {
            // Setting true here does not uncheck other group members unless the item already has a
            // group name, because the Checked handler is attached only when the name is set; call
            // WithGroupName first.
            _item.IsChecked = value;
            return this;
        }

        /// <inheritdoc />
        public ICheckableMenuItemBuilder WithGroupName(string groupName)
        {
            MenuItemBehavior.SetCheckableGroupName(_item, groupName);
            return this;
        }
    }
}
