/*
 * Picks the editor DataTemplate for an object card attribute: org-unit attributes get
 * OrgUnitEditTemplate from the shared ClientCardEditorTemplates instance, and all other attribute
 * types use the base selector's choice.
 */
using Welletec.Pilot.ClientCore.ObjectCard.Controls;
using Welletec.Pilot.DataClasses;
using System.Windows;
using Welletec.Pilot.Client.ObjectCard;

namespace Welletec.Pilot.Client.Controls.ObjectCard.Controls
{
    internal class ClientCardEditorTemplateSelector : CardEditorTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var viewModel = (CardControlViewModel)item;

            if (viewModel == null)
            {
                return null;
            }

            // Checked before the base call, so for org-unit attributes this template wins over
            // whatever the base selector would return.
            if (viewModel.Attribute.Type == MAttrType.orgUnit)
            {
                return ClientCardEditorTemplates.Instance.OrgUnitEditTemplate;
            }

            return base.SelectTemplate(item, container);
        }
    }
}
