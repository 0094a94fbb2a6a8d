using System;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.XpsViewer
{
    /// <summary>
    /// The viewer's dialogs and its UI thread, as the main view model, the file save manager and
    /// the exception handler call them. DialogService implements it.
    /// </summary>
    public interface IDialogService
    {
        IContextThreadDispatcher UiThreadDispatcher { get; }

        /// <summary>
        /// Raised when the user submits the connection (proxy) settings; the main view model checks
        /// for updates then.
        /// </summary>
        event EventHandler ClickSubmitOnConnectDialogEvent;

        void ShowError(string message, string processName = null, object additionalContent = null);
        void ShowException(Exception exception);

        /// <summary>
        /// True when the user chose to save, false when cancelled, null when not saving.
        /// </summary>
        bool? AskToSaveChanges(string title, string message);

        bool? ShowOpenFileDialog(string title, string filter, out string filePath);
        bool? ShowSaveFileDialog(string fileName, string filter, out string filePath);
        bool? ShowGeneralSettingsDialog();
        void ShowAboutDialog();
        void ShowHelp();
    }
}
