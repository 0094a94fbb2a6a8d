/*
 * Picks a caption template for each card control view model from the shared CardEditorTemplates
 * instance, with a separate template for org-unit attributes.
 */
using System.Windows.Controls;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ClientCore.ObjectCard.Controls
{
    public class CardCaptionTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Определяет, какой шаблон будет использован для заголовка интерфейсного элемента карточки объекта
        /// </summary>
        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            // A null item casts to null, but any other non-view-model item throws here.
            var view = (ICardControlViewModel)item;
            if (view == null)
            {
                return null;
            }
            // Every attribute type other than orgunit falls through to the default caption
            // template.
            if (view.Attribute.Type == MAttrType.orgunit)
                return CardEditorTemplates.Instance.OrgUnitCaptionTemplate;

            return CardEditorTemplates.Instance.DefaultAttributeCaptionTemplate;
        }
    }
}
