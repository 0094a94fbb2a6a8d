/*
 * Adds navigation by NavigationTarget to INavigation and keeps a list of Guids per tab type that
 * can be shelved and pulled back out. It can also register a handler for the next navigation to a
 * given target id.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.ProjectionsRepository
{
    public interface INavigationProvider : INavigation
    {
        void ShowObject(NavigationTarget target);
        void ShowObject(NavigationTarget target, bool OpenNewTab);
        void ShelveSelection(NavTargetType tabType, List<Guid> selection);
        List<Guid> PullOutSelection(NavTargetType tabType);
        void AddCustomHandlerForNextNavigation(Guid targetId, Action<NavigationTarget> handler);
    }
}
