using System;
using System.Collections.Generic;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.ThreeDStorageLinux.Stubs
{
    /// <summary>
    /// The navigation of the Linux client: it has no explorer tabs to show objects in, so showing
    /// an object does nothing; selections shelved for a tab type are kept and pulled out once, and
    /// a handler for the next navigation is called when that object is shown.
    /// </summary>
    internal class DummyNavigationProvider : INavigationProvider
    {
        private readonly Dictionary<NavTargetType, List<Guid>> _shelvedSelections = new Dictionary<NavTargetType, List<Guid>>();
        private readonly Dictionary<Guid, Action<NavigationTarget>> _nextNavigationHandlers = new Dictionary<Guid, Action<NavigationTarget>>();

        public void ShowObject(Guid objectId)
        {
        }

        public void ShowObject(Guid objectId, bool openNewTab)
        {
        }

        public void ShowObject(Guid objectId, DateTime version)
        {
        }

        public void ShowObject(Guid objectId, DateTime version, object[] args)
        {
        }

        public void ShowObject(Guid objectId, DateTime version, Dictionary<string, string> parameters)
        {
        }

        public void ShowObject(NavigationTarget target)
        {
            ShowObject(target, false);
        }

        public void ShowObject(NavigationTarget target, bool OpenNewTab)
        {
            if (target == null)
                return;
            Action<NavigationTarget> handler;
            lock (_nextNavigationHandlers)
            {
                if (!_nextNavigationHandlers.TryGetValue(target.ObjectId, out handler))
                    return;
                _nextNavigationHandlers.Remove(target.ObjectId);
            }
            handler(target);
        }

        public void ShelveSelection(NavTargetType tabType, List<Guid> selection)
        {
            lock (_shelvedSelections)
                _shelvedSelections[tabType] = selection;
        }

        public List<Guid> PullOutSelection(NavTargetType tabType)
        {
            lock (_shelvedSelections)
            {
                List<Guid> selection;
                if (!_shelvedSelections.TryGetValue(tabType, out selection))
                    return new List<Guid>();
                _shelvedSelections.Remove(tabType);
                return selection;
            }
        }

        public void AddCustomHandlerForNextNavigation(Guid targetId, Action<NavigationTarget> handler)
        {
            lock (_nextNavigationHandlers)
                _nextNavigationHandlers[targetId] = handler;
        }
    }
}
