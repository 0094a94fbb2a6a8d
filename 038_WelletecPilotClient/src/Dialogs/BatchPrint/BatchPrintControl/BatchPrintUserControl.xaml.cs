/*
 * Code-behind for the batch print control that keeps the view model's user page range in step with
 * the page range radio buttons.
 */
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Printer;
using System.Globalization;

namespace Welletec.Pilot.Client.Dialogs.BatchPrint.BatchPrintControl
{
    public partial class BatchPrintUserControl : UserControl
    {
        /// <summary>
        /// Null when the DataContext is not a BatchPrintUserControlModel, which is why each handler
        /// checks it before using it.
        /// </summary>
        public BatchPrintUserControlModel ViewModel { get { return DataContext as BatchPrintUserControlModel; } }

        public BatchPrintUserControl()
        {
            InitializeComponent();
        }
        
        private void UserPageRangeRadioButton_OnUnchecked(object sender, RoutedEventArgs e)
        {
            var handler = DataContext as IValidationErrorsHandler;
            // Resets the range only when the user range text box currently has a validation error,
            // so leaving the custom option does not keep invalid text; a valid custom range is
            // left as typed.
            if (handler != null && handler.Errors.ContainsKey(userPageRangeTextBox) && ViewModel != null)
            {
                ViewModel.PrintSettings.UserPageRange = ViewModel.DefaultPageRange;
            }
        }
        private void AllRadioButton_OnChecked(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.PrintSettings.UserPageRange = ViewModel.DefaultPageRange;
            }
        }

        private void CurrentPageRadioButton_OnChecked(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.PrintSettings.UserPageRange = ViewModel.CurrentPage.ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
