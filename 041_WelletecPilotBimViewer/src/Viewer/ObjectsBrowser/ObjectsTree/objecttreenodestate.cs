/*
 * Immutable snapshot of one object-tree node's display state: its title and whether it is
 * selected, visible and disabled, all fixed at construction.
 */
namespace Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree
{
    public class ObjectTreeNodeState
    {
        public string Title { get; }
        public bool IsSelected { get; }
        public bool IsVisible { get; }
        public bool IsDisabled { get; }

        public ObjectTreeNodeState(string title, bool isSelected, bool isVisible, bool isDisabled)
        {
            Title = title;
            IsSelected = isSelected;
            IsVisible = isVisible;
            IsDisabled = isDisabled;
        }
    }
}
