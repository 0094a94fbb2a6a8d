/*
 * Lets one ComboBox show items differently in its drop-down list and in its selection box by
 * walking up the visual tree from the item's container.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Welletec.Pilot.VisualElements.Tools
{
    public class ComboBoxTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SelectedItemTemplate { get; set; }
        public DataTemplate DropdownItemsTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var reference = container;
            while (reference != null && (!(reference is ComboBoxItem)) && (!(reference is ComboBox)))
                reference = VisualTreeHelper.GetParent(reference);

            // Reaching the ComboBox, or the tree root, picks the selected-item template.
            return reference is ComboBoxItem ? DropdownItemsTemplate : SelectedItemTemplate;
        }
    }
}
