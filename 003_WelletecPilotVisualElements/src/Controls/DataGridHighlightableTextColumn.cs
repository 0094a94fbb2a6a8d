/*
 * A read-only DataGrid column whose cells are HighlightableTextBlocks. Each cell shows the bound
 * value and highlights the owner grid's Filter text, split into words by
 * SplitStringBySpacesConverter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.Theme.Tools.Converters;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.VisualElements.Controls
{
    public class DataGridHighlightableTextColumn : DataGridBoundColumn
    {

        protected static readonly SplitStringBySpacesConverter SplitStringBySpacesConverter = new SplitStringBySpacesConverter();
        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var element = new HighlightableTextBlock();
            // Only the column Binding's Path is copied, so the column binding must be a Binding,
            // and its converter or format settings are not applied; the source is the row item.
            element.SetBinding(HighlightableTextBlock.HighlightableTextProperty, new Binding { Path = ((Binding)Binding).Path });
            element.SetBinding(HighlightableTextBlock.SearchWordsProperty, new Binding
            {
                Path = new PropertyPath(DataGridFilterBehavior.FilterProperty),
                Source = DataGridOwner,
                Converter = SplitStringBySpacesConverter
            });

            element.IsHighlightingEnabled = true;
            return element;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            // Cells can't be edited; entering edit mode throws.
            throw new System.NotSupportedException();
        }

    }
}
