using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using IEventAggregator = Welletec.Pilot.SDK.IEventAggregator;

namespace Welletec.Pilot.Client.Dialogs.ProjectsExplorer
{
    /// <summary>
    /// Object list viewer of the 3D-Storage projects explorer; its behaviour is the dialog list
    /// viewer's.
    /// </summary>
    public class ProjectsExplorerObjectListViewerViewModel : DialogObjectListViewerViewModel
    {
        public ProjectsExplorerObjectListViewerViewModel(ObjectsListViewModel objectsListViewModel,
            IEventAggregator eventAggregator, IContextWrapper contextWrapper, IConnectionListener connectionListener,
            IViewModelFactory viewModelFactory, IDialogService dialogService)
            : base(objectsListViewModel, eventAggregator, contextWrapper, connectionListener, viewModelFactory, dialogService)
        {
        }
    }
}
