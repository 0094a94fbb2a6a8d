/*
 * Extends INavigation with showing a NavigationTarget, optionally in a new tab, and with shelving
 * or pulling out a list of selected ids for a tab type.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Client;
using ContextWrapper;

namespace Welletec.Pilot.ClientCore
{
    public interface INavigationProvider : INavigation
    {
        void ShowObject(NavigationTarget target);
        void ShowObject(NavigationTarget target, bool OpenNewTab);
        void ShelveSelection(NavTargetType tabType, List<Guid> selection);
        List<Guid> PullOutSelection(NavTargetType tabType);
    }
}
