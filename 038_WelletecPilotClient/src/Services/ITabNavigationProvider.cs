/*
 * Shows a navigation target on a tab, with an overload whose flag chooses whether to open a new
 * tab.
 */
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Services
{
    public interface ITabNavigationProvider
    {
        void ShowObjectOnTab(NavigationTarget target);

        void ShowObjectOnTab(NavigationTarget target, bool openNewTab);
    }
}
