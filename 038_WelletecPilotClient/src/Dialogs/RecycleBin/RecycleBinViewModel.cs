/*
 * Top-level view model of the recycle-bin dialog. It builds a RecycleBinFilesListViewModel with a
 * new NodeViewModelFactory and wraps it in a RecycleBinObjectListViewerViewModel fed from the same
 * view model context. It also exposes the localized recycle-bin title for the window.
 */
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.Client.Properties;

namespace Welletec.Pilot.Client.Dialogs.RecycleBin
{
    internal class RecycleBinViewModel : PropertyChangedBase, ITitleProvider
    {
        /// <summary>
        /// RecycleBinView reaches the list's root item through this property when it unloads or
        /// saves on shutdown.
        /// </summary>
        public RecycleBinObjectListViewerViewModel ObjectListViewerViewModel { get; }

        public RecycleBinViewModel(IViewModelContext viewModelContext)
        {
            var objectsListViewModel = new RecycleBinFilesListViewModel(viewModelContext, new NodeViewModelFactory());
            // The initializer sets VerticalToolbarViewModel to null, leaving this viewer without a
            // vertical toolbar model.
            ObjectListViewerViewModel = new RecycleBinObjectListViewerViewModel(
                                                                  objectsListViewModel,
                                                                  viewModelContext.EventAggregator,
                                                                  viewModelContext.Context,
                                                                  viewModelContext.ConnectionListener,
                                                                  viewModelContext.ViewModelFactory,
                                                                  viewModelContext.DialogService)
            {
                VerticalToolbarViewModel = null
            };
        }

        public string Title
        {
            get { return Welletec.Pilot.VisualElements.Properties.Resources.RecycleBin; }
        }
    }
}
