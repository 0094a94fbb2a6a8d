/*
 * Gives the object explorer dialog its own list viewer view model type.
 */
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using IEventAggregator = Welletec.Pilot.SDK.IEventAggregator;

namespace Welletec.Pilot.Client.Dialogs.ObjectsExplorer
{
    public class ObjectsExplorerObjectListViewerViewModel : DialogObjectListViewerViewModel
    {
        /// <summary>
        /// Adds no behaviour of its own: every dependency is passed unchanged to the dialog list
        /// viewer base, which supplies all the logic.
        /// </summary>
        public ObjectsExplorerObjectListViewerViewModel(ObjectsListViewModel objectsListViewModel,
            IEventAggregator eventAggregator, IContextWrapper contextWrapper, IConnectionListener connectionListener,
            IViewModelFactory viewModelFactory, IDialogService dialogService)
            : base(
                objectsListViewModel, eventAggregator, contextWrapper, connectionListener, viewModelFactory,
                dialogService)
        {
        }
    }
}
