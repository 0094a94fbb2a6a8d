/*
 * Chooses the button panel by dialog kind: any ObjectCreateDialogViewModel, subclasses included,
 * gets CreateTemplate, ObjectEditDialogViewModel gets EditTemplate, null gets no template, and any
 * other item throws NotSupportedException.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.Client.ObjectCard
{
    class ObjectDialogButtonPanelTemplateSelector : DataTemplateSelector
    {
        public DataTemplate CreateTemplate { get; set; }
        public DataTemplate EditTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item == null) return null;
            if (item is ObjectCreateDialogViewModel)
                return CreateTemplate;
            if (item is ObjectEditDialogViewModel)
                return EditTemplate;
            throw new System.NotSupportedException();
        }
    }
}
