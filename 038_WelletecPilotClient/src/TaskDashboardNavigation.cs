/*
 * Sends a dashboard task id to the tab navigation callback as a navigation target.
 */
using System;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client
{
    internal class TaskDashboardNavigation : IDashboardNavigation
    {
        private readonly Action<NavigationTarget> _tabNavigationAction;

        public TaskDashboardNavigation(Action<NavigationTarget> tabNavigationAction)
        {
            _tabNavigationAction = tabNavigationAction;
        }

        public void Navigate(Guid navigationId)
        {
            // Tasks are navigated as plain objects, with the same target type as
            // ObjectDashboardNavigation.
            _tabNavigationAction(new NavigationTarget(navigationId) { Type = NavTargetType.Object });
        }
    }
}
