using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.VisualElements.Controls
{
    /// <summary>
    /// A node of a view-model tree, shown by the Theme's tree views: its parent (set by the
    /// collection that holds it), its children, its title, and the check and navigation state its
    /// callers read; it tells its sorted collection when a value it is sorted by changed.
    /// </summary>
    public interface INodeViewModel : ITreeNode, INotifySortPropertyChanged
    {
        string Title { get; }

        bool CanIncludeChildObjects { get; }

        bool IsAllChildrenSelected { get; set; }
    }
}
