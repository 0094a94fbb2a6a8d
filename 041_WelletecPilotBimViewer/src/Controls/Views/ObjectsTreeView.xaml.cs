/*
 * Turns a mouse click on a tree node into a call on the tab's IObjectsTree. The call carries an
 * ObjectClickEventArgs with the node id, the button pressed and whether Ctrl is held.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree;
using Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree.ObjectNode;
using Welletec.Pilot.BimViewer.Viewer.RenderView.Events;

namespace Welletec.Pilot.BimViewer.Controls.Views
{
    /// <summary>
    /// The objects tree's view; its data context is the tab's IObjectsTree.
    /// </summary>
    public partial class ObjectsTreeView : UserControl
    {
        public ObjectsTreeView()
        {
            InitializeComponent();
        }

        private void OnNodeClick(object sender, MouseButtonEventArgs e)
        {
            // A click acts only when both the view and the clicked element have the expected data
            // contexts. Any other click passes through unhandled.
            if (DataContext is IObjectsTree tree && ((FrameworkElement)sender).DataContext is ObjectNodeViewModel node)
            {
                tree.SelectObjectNode(new ObjectClickEventArgs(node.NodeId, e.ChangedButton, Keyboard.Modifiers.HasFlag(ModifierKeys.Control)));
                // Marking the routed event handled stops ancestors from reacting to the same
                // click, unless they registered for handled events.
                e.Handled = true;
            }
        }
    }
}
