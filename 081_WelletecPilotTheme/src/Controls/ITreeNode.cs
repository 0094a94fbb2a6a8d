/*
 * Contract for a tree-control node, covering parent and child links and expand, visibility, check,
 * loading and highlight flags, plus INotifyPropertyChanged's PropertyChanged event for observing
 * them.
 */
using System.ComponentModel;

namespace Welletec.Pilot.Theme.Controls
{
    public interface ITreeNode : INotifyPropertyChanged
    {
        bool IsRoot { get; }
        ITreeNode Parent { get; set; }
        /// <summary>
        /// Children has only a getter, so code using this interface can change the collection's
        /// contents but cannot replace the collection.
        /// </summary>
        ITreeNodesCollection<ITreeNode> Children { get; }
        bool HasChildren { get; }
        bool ShowExpander { get; }
        bool ShowChildren { get; set; }
        bool IsVisible { get; set; }
        bool CanBeChecked { get; }
        bool IsChecked { get; set; }
        bool IsLoading { get; }
        bool IsHighlighted { get; set; }
    }
}
