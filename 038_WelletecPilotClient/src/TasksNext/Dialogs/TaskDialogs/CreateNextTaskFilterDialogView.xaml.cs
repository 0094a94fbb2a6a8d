/*
 * Code-behind for the filter dialog: it copies WPF binding validation errors into the view model's
 * ErrorsList and makes SubmitCommand recheck whether it can run.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.TaskDialogs
{
    public partial class CreateNextTaskFilterDialogView
    {
        private TaskFilterDialogViewModel _viewModel;

        public CreateNextTaskFilterDialogView()
        {
            InitializeComponent();
        }

        private void Validation_OnError(object sender, ValidationErrorEventArgs e)
        {
            if (_viewModel == null)
            {
                // The view model is read from DataContext on the first error and cached; while
                // there is none, errors are ignored.
                _viewModel = DataContext as TaskFilterDialogViewModel;
                if (_viewModel == null)
                    return;
            }

            var errorMessage = e.Error.ErrorContent.ToString();
            if (e.Action == ValidationErrorEventAction.Added)
            {
                _viewModel.ErrorsList.Add(errorMessage);
                _viewModel.SubmitCommand.RaiseCanExecuteChanged();
            }
            else if (e.Action == ValidationErrorEventAction.Removed)
            {
                // Only one matching message is removed, so if two controls report the same text,
                // one entry stays until both clear.
                var index = _viewModel.ErrorsList.IndexOf(errorMessage);
                if (index >= 0)
                {
                    _viewModel.ErrorsList.RemoveAt(index);
                    _viewModel.SubmitCommand.RaiseCanExecuteChanged();
                }
            }
        }
    }
}
