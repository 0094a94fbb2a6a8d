/*
 * Adapts the general dialog service to the XPS composer's dialog interface by forwarding each
 * call. It adds a fixed true argument to the open-file call and shows errors through
 * OnUiThreadAsync.
 */
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls;
using Welletec.Pilot.XpsMerger;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Client.XpsMerger
{
    internal class ComposerDialogService : IComposerDialogService
    {
        private readonly IDialogService _dialogService;

        public ComposerDialogService(IDialogService dialogService)
        {
            _dialogService = dialogService;
        }

        public IContextThreadDispatcher UiThreadDispatcher => _dialogService.UiThreadDispatcher;

        public void OnUiThread(Action action)
        {
            _dialogService.OnUiThread(action);
        }

        public bool? ShowSaveFileDialog(string fileName, string directory, out string filePath, string filter, string title)
        {
            return _dialogService.ShowSaveFileDialog(fileName, directory, out filePath, filter, title);
        }
        

        public bool? ShowOpenFileDialog(string title, string filter, string initialDirectory, out List<string> filePaths)
        {
            // The true passed here is the only argument that does not come from the caller.
            return _dialogService.ShowOpenFileDialog(title, filter, true, initialDirectory, out filePaths);
        }

        public void ShowError(string message)
        {
            // The error dialog is shown through OnUiThreadAsync rather than directly on the
            // caller's thread.
            _dialogService.OnUiThreadAsync(() => _dialogService.ShowError(message));
        }
    }
}
