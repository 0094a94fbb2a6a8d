/*
 * Tree view that clears its selection when a mouse button is released over an element with no
 * ListBoxItem parent, such as empty space.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.Theme.Tools;
using LayoutHelper = Welletec.Pilot.VisualElements.Tools.LayoutHelper;

namespace Welletec.Pilot.BimViewer.Controls.TreeListView
{
    class ObjectsTreeView : Theme.Controls.TreeView
    {
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            // Content elements such as text runs are neither cast nor searched; for them, the
            // release is left to the base handling.
            if (e.OriginalSource is FrameworkContentElement)
            {
                return;
            }

            var lbItem = LayoutHelper.FindParent<ListBoxItem>((DependencyObject)e.OriginalSource);
            if (lbItem == null)
            {
                UnselectAll();
            }
        }
    }
}
