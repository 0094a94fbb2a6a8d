/*
 * Code-behind for a signature list that passes user actions to a view model set through a
 * dependency property. Each new view model becomes the data context of the inner layout root. The
 * click, double-click, checkbox, selection and Space-key handlers call into it and do nothing when
 * it is null.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Linq;

namespace Welletec.Pilot.XpsRender.Signatures
{
    public partial class SignatureView
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), 
            typeof(SignatureViewModel), 
            typeof(SignatureView),
            new PropertyMetadata(null, OnViewModelChanged));

        public SignatureView()
        {
            InitializeComponent();
        }

        public ISignatureViewModel ViewModel
        {
            get => (ISignatureViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }
        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var userControl = (SignatureView)d;
            // Bindings under layoutRoot resolve against the view model rather than the control's
            // own DataContext, and a null value clears them.
            userControl.layoutRoot.DataContext = e.NewValue;
        }

        public string UniqueName { get; } = "SignatureGrid";

        private void btShowCertificate_Click(object sender, RoutedEventArgs e)
        {
            ViewModel?.ShowSelectedCertificate();
        }

        private void SignaturesMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Unlike the button handler, a double-click first asks CanShowSelectedCertificate.
            if (ViewModel != null && ViewModel.CanShowSelectedCertificate())
                ViewModel.ShowSelectedCertificate();
        }

        private void OnSignatureCheckboxClick(object sender, RoutedEventArgs e)
        {
            ViewModel?.OnSignatureCheckBoxClicked();
        }

        private void SignaturesListView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Cast throws if any selected item is not a SignatureDisplayParams. The view model
            // gets a new list of every selected item.
            ViewModel?.SelectionChanged(signaturesListView.SelectedItems.Cast<SignatureDisplayParams>().ToList());
        }

        private void SignaturesListView_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                // Handling Space in the preview stage stops the list view from acting on the key
                // itself.
                e.Handled = true;
                ViewModel?.CheckSelectedSignatures();
            }
        }
    }
}
