/*
 * Grid that exposes its DataContext as a MarkupPalette, or null otherwise.
 */
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.XpsRender.Annotations.Sticker.Palette
{
    public class PaletteGrid : AutomationSteadyGrid
    {
        public MarkupPalette MarkupPalette => DataContext as MarkupPalette;
    }
}
