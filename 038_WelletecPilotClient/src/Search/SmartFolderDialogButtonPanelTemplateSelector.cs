/*
 * Chooses the smart-folder dialog's button-panel template from the view-model's type: the create
 * template for a create view-model and the edit template for an edit view-model.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.Client.Search
{
	internal class SmartFolderDialogButtonPanelTemplateSelector : DataTemplateSelector
	{
        public DataTemplate CreateTemplate { get; set; }
        public DataTemplate EditTemplate { get; set; }
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A null item gives no template; any other view-model type reaches the
            // NotSupportedException below.
            if (item == null)
            {
                return null;
            }

            if (item is SmartFolderCreateDialogViewModel)
            {
                return CreateTemplate;
            }
            if (item is SmartFolderEditDialogViewModel)
            {
                return EditTemplate;
            }

            throw new System.NotSupportedException();
        }
	}
}
