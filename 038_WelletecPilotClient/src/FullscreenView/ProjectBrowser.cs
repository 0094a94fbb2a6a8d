using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Welletec.Pilot.Client.FullscreenView;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.Client.Controls
{
    /// <summary>
    /// The full-screen window's navigation panel: the tree of its list model (the data context,
    /// an IFullscreenListViewModel) from the root; choosing a node shows it in the list, which
    /// brings its folder's documents to the window.
    /// </summary>
    public class ProjectBrowser : System.Windows.Controls.TreeView
    {
        public ProjectBrowser()
        {
            SetBinding(ItemsSourceProperty, new Binding("RootItem.Children"));
            var title = new FrameworkElementFactory(typeof(TextBlock));
            title.SetBinding(TextBlock.TextProperty, new Binding("Title"));
            ItemTemplate = new HierarchicalDataTemplate { ItemsSource = new Binding("Children"), VisualTree = title };
        }

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);
            if (e.NewValue is NodeViewModel node && DataContext is IFullscreenListViewModel listViewModel)
                listViewModel.ShowNode(new NavigationTarget(node.NavigationId), false, true);
        }
    }
}
