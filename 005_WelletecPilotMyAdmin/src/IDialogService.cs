using Welletec.Pilot.Common;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// MyAdmin's dialogs and message boxes, as its view models call them.
    /// </summary>
    public interface IDialogService
    {
        void ShowError(string message);
        /// <summary>
        /// Asks whether to delete what the message names: true for yes, false for no.
        /// </summary>
        bool? AskDeleteConfirmation(string message);

        /// <summary>
        /// The UI thread, for work the view models post to it.
        /// </summary>
        IContextThreadDispatcher UiThreadDispatcher { get; }
    }
}
