/*
 * Tree node that adds an icon, a title and a writable selection state to ITreeNode.
 */
using System.Windows.Media;

namespace Welletec.Pilot.BimViewer.Controls.BimTreeView
{
    public interface ISelectableTreeNode : Theme.Controls.ITreeNode
    {
        ImageSource Icon { get; }
        string Title { get; }
        bool IsSelected { get; set; }
    }
}
