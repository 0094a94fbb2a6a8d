/*
 * Code-behind for the new tab dashboard view. Its ViewModel dependency property also becomes the
 * view's DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// Interaction logic for NewTabDashboardView.xaml
    /// </summary>
    public partial class NewTabDashboardView : UserControl
    {
        public NewTabDashboardView()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(NewTabViewModel), typeof(NewTabDashboardView),
                new PropertyMetadata(null, OnViewModelChanged));

        internal NewTabViewModel ViewModel
        {
            get => (NewTabViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// Setting ViewModel replaces the DataContext, so bindings in the XAML resolve against the
        /// new model. Setting it to null clears the DataContext.
        /// </summary>
        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NewTabDashboardView)d).DataContext = (NewTabViewModel)e.NewValue;
        }
    }
}
