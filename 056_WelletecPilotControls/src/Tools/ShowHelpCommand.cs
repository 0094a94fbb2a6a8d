/*
 * Acts as a XAML markup extension that yields itself as a command which opens a help file with its
 * default handler. Execute picks either the general help file or a section-specific one, and if
 * the chosen file does not exist, it shows a modal warning dialog naming that path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements;
using Welletec.Pilot.VisualElements.Dialogs;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.Controls.Tools
{
  public class ShowHelpCommand : MarkupExtension, ICommand
  {
    public string Section { get; set; }

    public bool FallbackToIndexIfNotFound { get; set; }

    public string Caption => Resources.HelpCommandCaption;

    public void Execute(object parameter)
    {
      string filePath = SpecialDirectoryProvider.HelpFilename;

      if (!string.IsNullOrEmpty(Section))
      {
        string filenameSpecifiedSection = SpecialDirectoryProvider.GetHelpFilename(Section);
        // The section file is used when it exists, or whenever fallback is off; so with fallback
        // off, a missing section file leads to the error dialog rather than the general help file.
        if (File.Exists(filenameSpecifiedSection) || !FallbackToIndexIfNotFound)
        {
          filePath = filenameSpecifiedSection;
        }
      }

      if (File.Exists(filePath))
      {
        Process.Start(filePath);
      }
      else ShowError(Resources.FindHelpFileError, Resources.FindHelpFileProcess, string.Format(Resources.FindHelpFileSolution, filePath));
    }

    private void ShowError(string message, string processName, object additionalContent)
    {
      // GetEntryAssembly can return null, so the calling assembly is used instead to load the icon
      // and build the dialog.
      var ownerAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();
      ImageSource imageSource = ImageLoader.LoadIcon(ownerAssembly.GetName().Name, "Images/icon.ico", 16);
      var exceptionDialogViewModel =
        new ExceptionDialogViewModelBuilder(new[] { typeof(PilotServerException) }, ownerAssembly).Error(
          message, processName,
          ExceptionLevel.Warning, imageSource, additionalContent);

      var exceptionDialog = new ExceptionDialog { DataContext = exceptionDialogViewModel, ShowInTaskbar = false };
      exceptionDialog.ShowDialog();
    }

    public event EventHandler CanExecuteChanged;

    public bool CanExecute(object parameter)
    {
      return true;
    }

    /// <summary>
    /// Returning this lets XAML assign the extension directly as a Command value.
    /// </summary>
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      return this;
    }
  }
}
