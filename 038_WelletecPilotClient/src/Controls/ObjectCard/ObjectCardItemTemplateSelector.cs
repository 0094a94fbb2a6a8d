/*
 * Chooses the editor template for an object card field. Items that are not a CardControlViewModel
 * get no template. The "schedule" attribute on calendar work-schedule or calendar-exception types
 * gets the shared schedule view template, and every other case falls back to the base selector.
 */
using System.Windows;
using Welletec.Pilot.Client.Controls.ObjectCard.CalendarItemObjectCard;
using Welletec.Pilot.ClientCore.ObjectCard.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Client.ObjectCard;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Controls.ObjectCard
{
    internal class ObjectCardItemTemplateSelector : CardEditorTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var cardControlViewModel = item as CardControlViewModel;
            if (cardControlViewModel == null)
            {
                return null;
            }

            if (cardControlViewModel.Attribute.Name == "schedule")
            {
                // A "schedule" attribute on any other type falls through to the base selector.
                if (cardControlViewModel.Type.IsCalendarWorkSchedule() || cardControlViewModel.Type.IsCalendarException())
                {
                    return CalendarItemObjectCardEditorTemplates.Instance.ScheduleViewTemplate;
                } 
            }

            return base.SelectTemplate(item, container);
        }
    }
}
