/*
 * A WPF view that carries its view model in a ViewModel dependency property. Whenever that
 * property changes, the registered callback makes the new value the DataContext of
 * tabViewLayoutRoot, an element defined in the XAML, so bindings under that element follow the
 * view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.MyAdmin.DraftSearch
{
    /// <summary>
    /// Interaction logic for DraftSearchTabView.xaml
    /// </summary>
    public partial class DraftSearchTabView
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel",
            typeof (DraftSearchTabViewModel),
            typeof (DraftSearchTabView),
            new PropertyMetadata(null, OnViewModelChanged));

        public DraftSearchTabView()
        {
            InitializeComponent();
        }

        public DraftSearchTabViewModel ViewModel
        {
            get { return (DraftSearchTabViewModel) GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (DraftSearchTabView)d;
            var viewModel = (DraftSearchTabViewModel)e.NewValue;
            // Setting ViewModel to null clears the layout root's DataContext, since the cast on
            // the line above lets null through.
            control.tabViewLayoutRoot.DataContext = viewModel;
        }
    }
}
