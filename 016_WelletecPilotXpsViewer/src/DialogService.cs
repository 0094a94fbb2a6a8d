/*
 * Shows the viewer's dialogs, each owned by the window that LayoutHelper returns. Error and
 * exception dialogs and the save question go through the UI dispatcher, so any thread may call
 * them. The file dialogs, the settings dialog, the about dialog and help show their windows on the
 * calling thread. The settings dialog is built in code over the shared settings object and saves
 * only on OK.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using log4net;
using Microsoft.Win32;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Dialogs;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsViewer.AboutDialog;
using Welletec.Pilot.XpsViewer.Properties;

namespace Welletec.Pilot.XpsViewer
{
    /// <summary>
    /// The viewer's dialogs over its main window: errors and exceptions in the visual elements'
    /// exception dialog, the file dialogs, the settings dialog over the application settings, the
    /// about dialog and the help file.
    /// </summary>
    internal class DialogService : IDialogService
    {
        /// <summary>
        /// One logger shared by every instance, used only to log exceptions before showing them.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DialogService));
        private readonly IApplicationSettingsProvider _settingsProvider;

        public DialogService(IContextThreadDispatcher dispatcher, IApplicationSettingsProvider settingsProvider)
        {
            UiThreadDispatcher = dispatcher;
            _settingsProvider = settingsProvider;
        }

        public IContextThreadDispatcher UiThreadDispatcher { get; }

        public event EventHandler ClickSubmitOnConnectDialogEvent;

        public void ShowError(string message, string processName = null, object additionalContent = null)
        {
            // Invoke waits until the dialog closes, so the caller blocks until the user dismisses
            // it.
            UiThreadDispatcher.Invoke(() =>
            {
                // The entry assembly supplies the dialog's application details and its icon.
                var entry = GetApplicationAssembly();
                var view = new ExceptionDialog
                {
                    DataContext = new ExceptionDialogViewModelBuilder(entry)
                        .Error(message, processName, ExceptionLevel.Error, LoadApplicationIcon(entry), additionalContent),
                    Owner = LayoutHelper.GetOwnerWindow()
                };
                view.ShowDialog();
            });
        }

        public void ShowException(Exception exception)
        {
            // Logged before the dialog, so the record exists even if showing the dialog fails.
            Logger.Error(exception);
            UiThreadDispatcher.Invoke(() =>
            {
                var entry = GetApplicationAssembly();
                var view = new ExceptionDialog
                {
                    DataContext = new ExceptionDialogViewModelBuilder(entry).Exception(exception, LoadApplicationIcon(entry)),
                    Owner = LayoutHelper.GetOwnerWindow()
                };
                view.ShowDialog();
            });
        }

        public bool? AskToSaveChanges(string title, string message)
        {
            // Cancel is the starting value, so anything but an explicit Yes or No ends as false.
            var result = MessageBoxResult.Cancel;
            UiThreadDispatcher.Invoke(() =>
                result = MessageBox.Show(LayoutHelper.GetOwnerWindow(), message, title, MessageBoxButton.YesNoCancel, MessageBoxImage.Question));
            // Yes gives true, No gives null, and Cancel or closing the box gives false; callers
            // must read the three values in this order.
            switch (result)
            {
                case MessageBoxResult.Yes:
                    return true;
                case MessageBoxResult.No:
                    return null;
                default:
                    return false;
            }
        }

        public bool? ShowOpenFileDialog(string title, string filter, out string filePath)
        {
            var dialog = new OpenFileDialog { Title = title, Filter = filter };
            var result = dialog.ShowDialog(LayoutHelper.GetOwnerWindow());
            // Assigned whatever the result, so callers must check the result before using the
            // path.
            filePath = dialog.FileName;
            return result;
        }

        public bool? ShowSaveFileDialog(string fileName, string filter, out string filePath)
        {
            // The name and extension come from the suggested path; for example, "C:\Docs\plan.xps"
            // gives "plan.xps", ".xps" and starting folder "C:\Docs".
            var dialog = new SaveFileDialog
            {
                FileName = Path.GetFileName(fileName),
                DefaultExt = Path.GetExtension(fileName),
                Filter = filter
            };
            // A null or empty name yields no folder, and Directory.Exists returns false for null
            // or a missing folder, so the dialog keeps its own start location.
            var directory = string.IsNullOrEmpty(fileName) ? null : Path.GetDirectoryName(fileName);
            if (Directory.Exists(directory))
                dialog.InitialDirectory = directory;
            var result = dialog.ShowDialog(LayoutHelper.GetOwnerWindow());
            filePath = dialog.FileName;
            return result;
        }

        /// <summary>
        /// The user name annotations are made under and the update options; stored on OK.
        /// </summary>
        public bool? ShowGeneralSettingsDialog()
        {
            var settings = _settingsProvider.Settings;
            // A null name shows as an empty box, so saving without typing stores an empty string.
            var userName = new TextBox { Text = settings.UserName ?? string.Empty, ToolTip = Resources.userNameSelectionHelpText };
            var checkOnStart = new CheckBox { Content = Resources.checkUpdatesOnStartUpId, IsChecked = settings.CheckUpdateonStartUp };
            var checkBeta = new CheckBox { Content = Resources.receiveBetaUpdatesId, IsChecked = settings.CheckBetaChannel, ToolTip = Resources.receiveBetaUpdatesWarningId };
            var ok = new Button { Content = "OK", IsDefault = true, HorizontalAlignment = HorizontalAlignment.Right, MinWidth = 75 };
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = Resources.userNameForCreatingAnnotations });
            panel.Children.Add(userName);
            panel.Children.Add(new TextBlock { Text = Resources.forProgramUpdates, Margin = new Thickness(0, 12, 0, 0) });
            panel.Children.Add(checkOnStart);
            panel.Children.Add(checkBeta);
            panel.Children.Add(ok);
            var window = new DialogWindow
            {
                Title = VisualElements.Properties.Resources.GeneralSettingsCaption,
                Content = panel,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = LayoutHelper.GetOwnerWindow()
            };
            // Only OK sets a true result; closing the window any other way leaves the settings
            // untouched.
            ok.Click += (s, e) => window.DialogResult = true;
            var result = window.ShowDialog();
            if (result == true)
            {
                // Stored as typed, even when empty, so the name prompt in the annotation proxy
                // comes back next time.
                settings.UserName = userName.Text;
                settings.CheckUpdateonStartUp = checkOnStart.IsChecked == true;
                settings.CheckBetaChannel = checkBeta.IsChecked == true;
                // One save for all three values, after they are all copied into the shared
                // settings object.
                _settingsProvider.SaveSettings();
            }
            return result;
        }

        public void ShowAboutDialog()
        {
            var view = new AboutDialogView
            {
                DataContext = new AboutDialogViewModel(ProductConsts.PRODUCT_NAME, SpecialDirectoryProvider.GetLogFolder()),
                Owner = LayoutHelper.GetOwnerWindow()
            };
            view.ShowDialog();
        }

        public void ShowHelp()
        {
            var helpFile = SpecialDirectoryProvider.HelpFilename;
            // A missing help file is reported through ShowError instead of letting Process.Start
            // fail.
            if (!File.Exists(helpFile))
            {
                ShowError(string.Format(Resources.CannotFindHelpFileFormat, helpFile));
                return;
            }
            // Shell execution opens the file with the program Windows associates with its type.
            Process.Start(new ProcessStartInfo(helpFile) { UseShellExecute = true });
        }

        private static Assembly GetApplicationAssembly()
        {
            // GetEntryAssembly can return null when managed code is not started from a managed
            // entry point, so the assembly calling this method is used then.
            return Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();
        }

        private static System.Windows.Media.ImageSource LoadApplicationIcon(Assembly entry)
        {
            // Loads "Images/icon.ico" at 16 pixels from the assembly named by the given one.
            return ImageLoader.LoadIcon(entry.GetName().Name, "Images/icon.ico", 16);
        }
    }
}
