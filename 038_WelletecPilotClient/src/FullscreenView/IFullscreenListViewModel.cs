/*
 * Exposes the fullscreen object list: root, parent and selected nodes, a selection-changed event,
 * the preview loader, the objects list and list-view navigation.
 */
using System;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.FullscreenView.PreviewLoader;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.Client.FullscreenView
{
    public interface IFullscreenListViewModel
    {
        /// <summary>
        /// Both flags are required, so callers must state whether to open the target and whether
        /// navigation errors are muted.
        /// </summary>
        void ShowNode(NavigationTarget target, bool openIt, bool muteNavigationErros);
        event EventHandler<SelectedNodesChangedEventArgs> SelectedNodesChanged;
        INodeViewModel Parent { get; }
        NodeViewModel RootItem { get; }
        INodeViewModel SelectedItem { get; }
        /// <summary>
        /// onItemSelected defaults to null, so callers with no follow-up action may omit it.
        /// </summary>
        void NavigateToItem(NodeViewModel item, INodeViewModel selected, NavigationType navigationType, Action onItemSelected = null);
        void StopRenderPreview();
        XpsPreviewLoader PreviewLoader { get; }
        ObjectsListViewModel ObjectsListViewModel { get; }
        IListViewNavigation ListViewNavigation { get; }
    }
}
