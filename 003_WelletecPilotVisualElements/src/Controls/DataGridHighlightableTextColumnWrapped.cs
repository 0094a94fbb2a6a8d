/*
 * The same highlighting column, except that each cell wraps its text over at most two lines, set
 * through TextBlockServices, and trims with a word ellipsis.
 */
using System.Windows;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.Theme.Tools;

namespace Welletec.Pilot.VisualElements.Controls
{
    public class DataGridHighlightableTextColumnWrapped : DataGridHighlightableTextColumn
    {
        protected override FrameworkElement GenerateElement(System.Windows.Controls.DataGridCell cell, object dataItem)
        {
            var element = base.GenerateElement(cell, dataItem);
            var textBlock = element as HighlightableTextBlock;
            // These settings apply only when the base returns a HighlightableTextBlock.
            if (textBlock != null)
            {
                textBlock.TextWrapping = TextWrapping.Wrap;
                textBlock.TextTrimming = TextTrimming.WordEllipsis;
                TextBlockServices.SetMaxLines(textBlock, 2);
            }

            return element;
        }
    }
}
