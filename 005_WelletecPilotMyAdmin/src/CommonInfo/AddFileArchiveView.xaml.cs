/*
 * Code-behind for a user control whose ViewModel dependency property also becomes its DataContext,
 * so assigning ViewModel binds the XAML to it. When loaded, it looks up its enclosing Window.
 */
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.MyAdmin.CommonInfo
{
    public partial class AddFileArchiveView : UserControl
    {
        private Window _ownerWindow;

        public AddFileArchiveView()
        {
            InitializeComponent();

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(AddFileArchiveViewModel), typeof(AddFileArchiveView),
            new PropertyMetadata(null, OnViewModelChanged));

        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var addFileArchiveView = (AddFileArchiveView)d;
            // Replacing ViewModel replaces DataContext, and clearing ViewModel sets DataContext to
            // null.
            addFileArchiveView.DataContext = e.NewValue;
        }

        public AddFileArchiveViewModel ViewModel
        {
            get => (AddFileArchiveViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {

        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Looked up only on Loaded, because the control has no parent until it is placed.
            // _ownerWindow stays null before then.
            _ownerWindow = LayoutHelper.FindParent<Window>(this);
        }
    }
}
