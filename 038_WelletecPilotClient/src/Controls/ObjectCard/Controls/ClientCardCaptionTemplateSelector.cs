/*
 * Picks the caption DataTemplate for an object card attribute: org-unit attributes get the shared
 * OrgUnitCaptionTemplate from ClientCardEditorTemplates, and every other attribute type uses the
 * base selector's choice.
 */
using Welletec.Pilot.ClientCore.ObjectCard.Controls;
using Welletec.Pilot.DataClasses;
using System.Windows;

namespace Welletec.Pilot.Client.Controls.ObjectCard.Controls
{
    public class ClientCardCaptionTemplateSelector : CardCaptionTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The direct cast throws for a non-null item of another type, so only a null item
            // reaches the check below, and it yields no template.
            var viewModel = (CardControlViewModel)item;

            if (viewModel == null)
            {
                return null;
            }

            if (viewModel.Attribute.Type == MAttrType.orgUnit)
            {
                return ClientCardEditorTemplates.Instance.OrgUnitCaptionTemplate;
            }

            return base.SelectTemplate(item, container);
        }
    }
}
