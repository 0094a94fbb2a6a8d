/*
 * Builds the section of a schedule card that lists whom the schedule is actual for. It holds a
 * title and an ActualForItemsListViewModel set up with the static Configuration and the card's
 * read-only state.
 */
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.ClientCore.ObjectCard;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Controls.ObjectCard.CalendarItemObjectCard.ActualFor
{
    class ActualForViewModel : PropertyChangedBase
    {
        /// <summary>
        /// Each read builds a new configuration with the resource title and input hint and fixed
        /// flags.
        /// </summary>
        public static OrgUnitAttributeConfiguration Configuration
        {
            get
            {
                var configuration = new OrgUnitAttributeConfiguration(
                    Resources.ActualForItemTitle, "",
                    Resources.ActualForInputHint);
                configuration.SetFlags(true, true, false, true, 1);
                return configuration;
            }
        }
        
        public ActualForViewModel(IChildDialogOpenOwner childDialogOpenOwner, IObjectCardViewModelContext objectCardViewModelContext, bool isReadOnly)
        {
            // Passes true for allowShowingCurrentPerson, and applies read-only after construction
            // through the initializer.
            ItemsListViewModel = new ActualForItemsListViewModel(null, childDialogOpenOwner, objectCardViewModelContext, true, Configuration)
            {
                IsReadonly = isReadOnly
            };
        }

        public string Title => Resources.ActualForItemTitle;
        public ActualForItemsListViewModel ItemsListViewModel { get; }
    }
}
