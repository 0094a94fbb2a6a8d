/*
 * Code-behind for a user control that mirrors its ViewModel dependency property into DataContext,
 * so the XAML binds to whatever view model is assigned. It also records the Window containing it
 * once loaded.
 */
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.MyAdmin.CommonInfo
{
    public partial class MigrateFilesInArchiveView : UserControl
    {
        private Window _ownerWindow;

        public MigrateFilesInArchiveView()
        {
            InitializeComponent();

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(MigrateFilesInArchiveViewModel), typeof(MigrateFilesInArchiveView),
            new PropertyMetadata(null, OnViewModelChanged));

        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var migrateFilesInArchiveView = (MigrateFilesInArchiveView)d;
            // Every change of ViewModel, including setting it to null, is copied into DataContext.
            migrateFilesInArchiveView.DataContext = e.NewValue;
        }

        public MigrateFilesInArchiveViewModel ViewModel
        {
            get => (MigrateFilesInArchiveViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }


        private void OnUnloaded(object sender, RoutedEventArgs e)
        {

        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Runs on Loaded, because only then is the control attached to a parent. _ownerWindow
            // is null until that happens.
            _ownerWindow = LayoutHelper.FindParent<Window>(this);
        }
    }
}
