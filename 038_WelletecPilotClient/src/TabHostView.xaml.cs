/*
 * Connects this WPF view to its TabHostViewModel. A view model can arrive through DataContext or
 * by setting ViewModel directly; the change callback then points the docking manager at it and
 * hands it a TabHostViewImpl over the document pane group, together with a compare manager that
 * dispatches on this view's Dispatcher.
 */
using System.Windows;
using Welletec.Pilot.ClientCore;
using Xceed.Wpf.AvalonDock.Layout;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// Interaction logic for TabHostView.xaml
    /// </summary>
    public partial class TabHostView
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel),
            typeof(TabHostViewModel),
            typeof(TabHostView),
            new PropertyMetadata(null, OnViewModelChanged));

        /// <summary>
        /// A DataContext of any other type, including null, leaves ViewModel unchanged.
        /// </summary>
        public TabHostView()
        {
            InitializeComponent();
            // The main windows bind this view's DataContext to their TabHostModel.
            DataContextChanged += (s, e) => { if (e.NewValue is TabHostViewModel viewModel) ViewModel = viewModel; };
        }

        internal TabHostViewModel ViewModel
        {
            get => (TabHostViewModel)GetValue(ViewModelProperty);
            set
            {
                SetValue(ViewModelProperty, value);
            }
        }

        /// <summary>
        /// Each new view model gets its own TabHostViewImpl and CompareManager built from this
        /// view's pane group and docking manager.
        /// </summary>
        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (TabHostView)d;
            view.tabDockingManager.DataContext = e.NewValue;
            var tabHostView = new TabHostViewImpl(view.layoutDocumentPaneGroup, view.tabDockingManager);
            ((TabHostViewModel)e.NewValue).SetTabHostView(tabHostView, new DocumentComparer.Compare.CompareManager(
                new DocumentComparer.PageAnalyzer(),
                new ContextDispatcher(view.Dispatcher)));
        }
    }
}
