/*
 * Fluent builder for a comparison-mode menu item: each With method writes properties straight onto
 * the item and returns the builder, so calls chain and the last call to set a property wins.
 */
using System.Windows.Controls;

namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// Билдер переключателей режима сравнения.
    /// </summary>
    public class CompareToggleMenuItemBuilder : MenuItemBuilder, ICompareToggleMenuItemBuilder
    {
        /// <summary>
        /// Kept typed as CompareModeMenuItem so the With methods can reach its comparison
        /// properties.
        /// </summary>
        private readonly CompareModeMenuItem _compareModeMenuItem;

        /// <summary>
        /// Создает экземпляр <see cref="CompareToggleMenuItemBuilder"/>.
        /// </summary>
        /// <param name="compareModeMenuItem">Меню-айтем.</param>
        public CompareToggleMenuItemBuilder(CompareModeMenuItem compareModeMenuItem)
            : base(compareModeMenuItem)
        {
            _compareModeMenuItem = compareModeMenuItem;
        }

        /// <inheritdoc />
        public ICompareToggleMenuItemBuilder WithCompareMode(bool isOverlay, bool isText, bool isManual, bool isByPages)
        {
            // All four flags are written on every call, so a later call replaces the whole
            // combination.
            _compareModeMenuItem.IsOverlay = isOverlay;
            _compareModeMenuItem.IsText = isText;
            _compareModeMenuItem.IsManual = isManual;
            _compareModeMenuItem.IsByPages = isByPages;
            return this;
        }

        /// <inheritdoc />
        public ICompareToggleMenuItemBuilder WithIsAutoEnabled(bool isAutoEnabled)
        {
            _compareModeMenuItem.IsAutoEnabled = isAutoEnabled;
            return this;
        }
    }
}
