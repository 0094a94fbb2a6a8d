/*
 * Code-behind for the print dialog window. It binds three-state check boxes and a quality combo
 * box to settings that SettingsSerializer restores when the view loads and saves when it unloads
 * or the dispatcher shuts down. Assigning ViewModel makes it the DataContext. Once content has
 * rendered, the view model's Init loads the printers. Radio-button handlers rewrite the page-range
 * text box from the view model's default range or current page.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.XpsRender.Printer
{
    public partial class CustomPrintDialogView : ISupportSettingsSerialization
    {
        public CustomPrintDialogViewModel ViewModel
        {
            get { return (CustomPrintDialogViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        /// <summary>
        /// Each change runs OnViewModelChanged, which copies the new value into DataContext, so the
        /// XAML bindings follow this property.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(CustomPrintDialogViewModel), typeof(CustomPrintDialogView), new PropertyMetadata(null, OnViewModelChanged));

        [SerializableSetting(default(StoreKind), false, 0)]
        public bool? NeedFitToPaper
        {
            // The value comes from the check box itself, not the view model; null is the
            // indeterminate state of a three-state check box.
            get { return needFitToPaperCheckBox.IsChecked; }
            set { needFitToPaperCheckBox.IsChecked = value; }
        }

        [SerializableSetting(default(StoreKind), false, 0)]
        public bool? NeedAutoRotateAndCenter
        {
            get { return needAutoRotateAndCenterCheckBox.IsChecked; }
            set { needAutoRotateAndCenterCheckBox.IsChecked = value; }
        }

        [SerializableSetting(default(StoreKind), false, 0)]
        public bool? NeedAutoSelectPaperSource
        {
            get { return needAutoSelectPaperSourceCheckBox.IsChecked; }
            set { needAutoSelectPaperSourceCheckBox.IsChecked = value; }
        }

        [SerializableSetting(default(StoreKind), false, 0)]
        public bool? NeedPrintAsImage
        {
            get { return needPrintAsImageSourceCheckBox.IsChecked; }
            // ViewModel must already be set when this setter runs, because it is dereferenced
            // without a null check.
            set
            {
                needPrintAsImageSourceCheckBox.IsChecked = value;
                // The DPI options are shown only for true; both false and null hide them. This
                // keeps IsVisibleDpiChange matched to the check box, which the click handler below
                // relies on.
                ViewModel.IsVisibleDpiChange = value.HasValue && value.Value;
            }
        }

        [SerializableSetting(default(StoreKind), false, 0)]
        public string SelectedQuality
        {
            // Gives null when nothing is selected or when the selected item is not a string.
            get { return qualityComboBox.SelectedItem as String; }
            set { qualityComboBox.SelectedItem = value; }
        }

        public string UniqueName
        {
            get { return "Custom Print Dialog"; }
        }

        public void FillDefaultValues(System.Collections.Generic.Dictionary<string, object> defaultValuesByName)
        {
        }

        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dialog = (CustomPrintDialogView)d;
            dialog.DataContext = e.NewValue;
        }

        public CustomPrintDialogView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            Dispatcher.ShutdownStarted += OnDispatcherShutdownStarted;
            ContentRendered += OnContentRendered;
        }

        /// <summary>
        /// Removes the ShutdownStarted subscription made in the constructor; otherwise the
        /// dispatcher keeps a reference to the closed view and saves its settings again at
        /// shutdown.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            Dispatcher.ShutdownStarted -= OnDispatcherShutdownStarted;
            base.OnClosing(e);
        }

        /// <summary>
        /// Printer enumeration waits until the content is first drawn. If DataContext is not a
        /// CustomPrintDialogViewModel, nothing is loaded.
        /// </summary>
        private void OnContentRendered(object sender, EventArgs eventArgs)
        {
            var dialog = DataContext as CustomPrintDialogViewModel;
            if (dialog != null)
            {
                dialog.Init();
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            SettingsSerializer.Current.Restore(this);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Settings are saved on unload and also on dispatcher shutdown, so they are stored
            // when the application exits with the dialog still loaded.
            SettingsSerializer.Current.Save(this);
        }

        private void OnDispatcherShutdownStarted(object sender, EventArgs e)
        {
            SettingsSerializer.Current.Save(this);
        }

        /// <summary>
        /// When the user range is abandoned while its text box has a validation error, the box is
        /// reset to the default range. That lets the error clear, and CanPrint stays false while
        /// Errors is non-empty.
        /// </summary>
        private void UserPageRangeRadioButton_OnUnchecked(object sender, RoutedEventArgs e)
        {
            var handler = DataContext as IValidationErrorsHandler;

            if ((handler != null) && handler.Errors.ContainsKey(userPageRangeTextBox) && (ViewModel != null))
            {
                userPageRangeTextBox.Text = ViewModel.DefaultPageRange;
            }
        }

        /// <summary>
        /// Flips the flag instead of reading the check box. It stays in step only because the
        /// NeedPrintAsImage setter sets both together.
        /// </summary>
        private void NeedPrintAsImageSourceCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.IsVisibleDpiChange = !ViewModel.IsVisibleDpiChange;
        }

        /// <summary>
        /// Puts the default "1-N" range in the text box, so a later switch to the user range starts
        /// from all pages.
        /// </summary>
        private void AllRadioButton_OnChecked(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                userPageRangeTextBox.Text = ViewModel.DefaultPageRange;
            }
        }

        /// <summary>
        /// The invariant culture keeps the number free of culture-specific formatting; for example,
        /// viewer page 7 becomes "7".
        /// </summary>
        private void CurrentPageRadioButton_OnChecked(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                userPageRangeTextBox
                    .Text = ViewModel.CurrentPage.ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
