/*
 * Markup-list view model that gets selection changes through IMarkupsListSelectionHost and adds
 * UnselectAll.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.XpsRender.Annotations.InlineObjectCard
{
    public interface IAnnotationMarkupsListViewModel : IMarkupsListSelectionHost
    {
        void UnselectAll();
    }
}
