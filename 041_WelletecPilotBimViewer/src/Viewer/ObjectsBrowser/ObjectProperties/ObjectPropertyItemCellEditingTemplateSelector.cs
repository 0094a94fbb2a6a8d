/*
 * Gives only editable property items a cell editing template and returns null for any other item.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectProperties
{
    public class ObjectPropertyItemCellEditingTemplateSelector : DataTemplateSelector
    {
        public DataTemplate EditingTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (!(item is EditableObjectPropertyItem))
            {
                return null;
            }

            return EditingTemplate;
        }
    }
}
