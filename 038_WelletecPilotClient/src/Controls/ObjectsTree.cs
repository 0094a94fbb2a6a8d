using System.Windows.Controls;
using System.Windows.Data;
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.Client.Controls
{
    /// <summary>
    /// The objects tree of the reference book dialog: a TreeViewControl (treeViewControl) over the
    /// RootItem of its DataContext, an ObjectsTreeViewModel.
    /// </summary>
    public class ObjectsTree : UserControl
    {
        public readonly TreeViewControl treeViewControl;

        public ObjectsTree()
        {
            treeViewControl = new TreeViewControl();
            treeViewControl.SetBinding(TreeViewControl.RootNodeProperty, new Binding("RootItem"));
            Content = treeViewControl;
        }
    }
}
