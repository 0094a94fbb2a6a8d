/*
 * Picks the caption template for a card control: org-unit attributes get their own caption, every
 * other attribute type gets the default one, and a null item gets no template.
 */
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ClientCore.ObjectCard.Controls;

namespace Welletec.Pilot.Client.ObjectCard
{
    internal class CardCaptionTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A non-null item of any other type makes this cast throw.
            var viewModel = (CardControlViewModel)item;
            if (viewModel == null)
                return null;

            if (viewModel.Attribute.Type == MAttrType.OrgUnit)
                return CardEditorTemplates.Instance.OrgUnitCaptionTemplate;

            return CardEditorTemplates.Instance.DefaultAttributeCaptionTemplate;
        }
    }
}
