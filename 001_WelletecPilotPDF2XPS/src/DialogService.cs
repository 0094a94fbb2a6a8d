using System;
using System.ComponentModel.Composition;
using System.Reflection;
using System.Windows;

namespace Welletec.Pilot.PDF2XPS
{
    /// <summary>
    /// The plug-in's dialogs: the conversion runs behind ProgressDialog (its view model closes it
    /// with true when a result came, false on failure); the about box names the plug-in, its
    /// version and what it does.
    /// </summary>
    [Export(typeof(IDialogService))]
    public class DialogService : IDialogService
    {
        public bool? ShowProgressDialog(Func<string> func, out string result)
        {
            var dialog = new ProgressDialog { Title = Properties.Resources.Converting };
            var viewModel = new ProgressDialogViewModel(dialog);
            dialog.DataContext = viewModel;
            dialog.btnCancel.Content = Properties.Resources.Cancel;
            dialog.btnCancel.Click += (s, e) => dialog.CloseView(false);
            dialog.Closed += (s, e) => viewModel.IsClosed = true;
            viewModel.Run(func);
            var dialogResult = dialog.ShowDialog();
            result = viewModel.Result;
            return dialogResult;
        }

        public void ShowAboutDialog()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            MessageBox.Show(
                string.Format(Properties.Resources.VersionFormat, version) + Environment.NewLine + Environment.NewLine + Properties.Resources.Description,
                Properties.Resources.AboutPDF2XPS, MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
