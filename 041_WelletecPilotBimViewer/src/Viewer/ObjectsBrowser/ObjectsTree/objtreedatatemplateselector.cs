/*
 * Chooses the icon template for an object-tree item by its runtime view-model type. Model parts
 * and model-part folders get their own templates, and every other non-null item falls back to the
 * object template.
 */
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree.ObjectNode;

namespace Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree
{
    public class ObjTreeDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ModelPartFolderIconsTemplate { get; set; }
        public DataTemplate ModelPartIconsTemplate { get; set; }
        public DataTemplate ObjectIconsTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A null template tells WPF to use its default presentation for the empty item.
            if (item == null) return null;


            if (item is ModelPartNodeViewModel) return ModelPartIconsTemplate;
            if (item is ModelPartFolderNodeViewModel) return ModelPartFolderIconsTemplate;

            return ObjectIconsTemplate;
        }
    }
}
