/*
 * Describes a relations list: commands to navigate to a relation and to remove it, the current
 * selection as a non-generic IList that can hold several items, and a way to redraw the view.
 */
using System.Collections;
using System.Windows.Input;

namespace Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectProperties
{
    public interface IRelationsViewModel
    {
        ICommand NavigateToCommand { get; }
        ICommand RemoveRelationCommand { get; }
        IList SelectedRelations { get; }
        void RefreshView();
    }
}
