/*
 * Contracts the composer needs from its host: UI thread dispatching, open and save file dialogs,
 * error display, and a receiver that takes the composed file's path. The dialogs return a nullable
 * result and give the chosen paths as out values.
 */
namespace Welletec.Pilot.XpsMerger
{
    using System.Collections.Generic;

    public interface IComposerDialogService
    {
        Welletec.Pilot.Common.IContextThreadDispatcher UiThreadDispatcher { get; }

        void OnUiThread(System.Action action);

        bool? ShowSaveFileDialog(string fileName, string directory, out string filePath, string filter, string title);

        bool? ShowOpenFileDialog(string title, string filter, string initialDirectory, out List<string> filePaths);

        void ShowError(string message);
    }

    public interface IComposedDocumentReceiver
    {
        string Caption { get; }

        void Receive(string filePath);
    }
}
