using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore;
using NavigationTarget = Welletec.Pilot.ProjectionsRepository.NavigationTarget;

namespace Welletec.Pilot.Client.Controls
{
    /// <summary>
    /// The list's selection as the object list viewer saves it with its layout: the ids of the
    /// selected objects, else the open folder's. Restoring shows the first stored object, as the
    /// viewer's model applies a stored selection.
    /// </summary>
    internal static class ListViewState
    {
        public static List<Guid> GetListViewState(ObjectsList list)
        {
            var viewModel = list.DataContext as ObjectsListViewModel;
            if (viewModel == null)
            {
                return new List<Guid>();
            }
            var ids = viewModel.SelectedNodes.OfType<IObjectNodeViewModel>().Select(n => n.Id).ToList();
            if (!ids.Any() && viewModel.CurrentParent is IObjectNodeViewModel parent)
            {
                ids.Add(parent.Id);
            }
            return ids;
        }

        public static void RestoreListViewState(ObjectsList list, List<Guid> selection)
        {
            var viewModel = list.DataContext as ObjectsListViewModel;
            var id = selection.FirstOrDefault(x => x != Guid.Empty);
            if (viewModel == null || id == Guid.Empty)
            {
                return;
            }
            viewModel.ShowNode(new NavigationTarget(id), false, false);
        }
    }
}
