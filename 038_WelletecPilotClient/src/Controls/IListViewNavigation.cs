/*
 * Navigation for a list view: it exposes the root, the current parent and the selection, navigates
 * to an item with a navigation type and an optional selection callback, checks whether an item can
 * be navigated to or the parent changed, and raises CurrentParentChanged.
 */
using System;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.XpsRender.RenderToImage;

namespace Welletec.Pilot.Client.Controls
{
    public interface IListViewNavigation
    {
        NodeViewModel RootItem { get; }
        NodeViewModel CurrentParent { get; }
        INodeViewModel SelectedItem { get; }
        void NavigateToItem(NodeViewModel item, INodeViewModel selected, NavigationType navigationType, Action onItemSelected = null);
        bool CanNavigateToItem(INodeViewModel item);

        bool CanChangeParent();

        event EventHandler<CurrentParentChangedEventArgs> CurrentParentChanged;
    }
}
