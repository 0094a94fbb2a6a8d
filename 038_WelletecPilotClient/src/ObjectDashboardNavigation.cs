/*
 * Turns a dashboard item id into a navigation target and passes it to the tab navigation callback
 * given at construction.
 */
using System;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client
{
    internal class ObjectDashboardNavigation : IDashboardNavigation
    {
        private readonly Action<NavigationTarget> _tabNavigationAction;

        public ObjectDashboardNavigation(Action<NavigationTarget> tabNavigationAction)
        {
            _tabNavigationAction = tabNavigationAction;
        }

        public void Navigate(Guid navigationId)
        {
            // The target type is always Object.
            _tabNavigationAction(new NavigationTarget(navigationId) { Type = NavTargetType.Object });
        }
    }
}
