/*
 * Declares a view model that adds no members of its own: its only constructor forwards the object
 * list view model and every service unchanged to DialogObjectListViewerViewModel, so all of its
 * behaviour comes from that base class.
 */
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.Dialogs;
using IEventAggregator = Welletec.Pilot.SDK.IEventAggregator;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.AutoImport
{
    public class AutoImportObjectListViewerViewModel : DialogObjectListViewerViewModel
    {
        /// <summary>
        /// Nothing is stored here; the arguments reach the base constructor in the same order.
        /// </summary>
        public AutoImportObjectListViewerViewModel(ObjectsListViewModel objectsListViewModel, IEventAggregator eventAggregator,
                    IContextWrapper contextWrapper, IConnectionListener connectionListener, IViewModelFactory viewModelFactory, IDialogService dialogService)
            : base(objectsListViewModel, eventAggregator, contextWrapper, connectionListener, viewModelFactory, dialogService)
        {
        }
    }
}
