/*
 * Viewer model for lists shown in dialogs. When an object is opened from a link typed into the
 * search input, it first registers a handler with the navigation provider for the next navigation
 * to that object id. That handler shows the node in this list through ShowNode. The base call runs
 * afterwards, so the handler is already in place.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using IEventAggregator = Welletec.Pilot.SDK.IEventAggregator;

namespace Welletec.Pilot.Client.Controls
{
    public abstract class DialogObjectListViewerViewModel : ObjectListViewerViewModel
    {
        protected DialogObjectListViewerViewModel(ObjectsListViewModel objectsListViewModel,
            IEventAggregator eventAggregator,
            IContextWrapper contextWrapper,
            IConnectionListener connectionListener,
            IViewModelFactory viewModelFactory,
            IDialogService dialogService) :
            base(objectsListViewModel, eventAggregator, contextWrapper, connectionListener, viewModelFactory, dialogService)
        {
        }

        protected override void ShowObjectFromSearchStringInputUri(NavigationTarget navigationTarget)
        {
            _contextWrapper.GetNavigationProvider().AddCustomHandlerForNextNavigation(navigationTarget.ObjectId, (t) =>
            {
                ShowNode(t, false);
            });

            base.ShowObjectFromSearchStringInputUri(navigationTarget);
        }
    }
}
