using System.IO;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsViewer.Properties;

namespace Welletec.Pilot.XpsViewer
{
    /// <summary>
    /// Writes the host's document, with the saver's changes applied, to the file it was opened from
    /// or, for a converted file (an image or OXPS turned into another format) or when asked, to a
    /// file the user picks, of the document's own type.
    /// </summary>
    public class FileSaveManager : IFileSaverManager
    {
        private readonly IFileSaver _fileSaver;
        private readonly ISavableContentHost _host;
        private readonly IDialogService _dialogService;

        public FileSaveManager(IFileSaver fileSaver, ISavableContentHost host, IDialogService dialogService)
        {
            _fileSaver = fileSaver;
            _host = host;
            _dialogService = dialogService;
        }

        public void SaveFile()
        {
            TrySaveFile();
        }

        public void SaveFileAs()
        {
            TrySaveFileAs();
        }

        public bool? CheckToSaveChanges()
        {
            if (_fileSaver == null || !_fileSaver.HasChanges)
                return true;
            var answer = _dialogService.AskToSaveChanges(Resources.ConfirmationToSaveChangesTitle, Resources.ConfirmationToSaveChangesMessage);
            // A save the user cancels in the file dialog cancels the whole step.
            if (answer == true && !TrySaveFile())
                return false;
            return answer;
        }

        private bool TrySaveFile()
        {
            var filePath = _host.GetCurrentOpenedFile();
            if (_host.IsConvertedFile || string.IsNullOrEmpty(filePath))
                return TrySaveFileAs();
            Save(filePath);
            return true;
        }

        private bool TrySaveFileAs()
        {
            var currentFile = _host.GetCurrentOpenedFile();
            var fileName = string.IsNullOrEmpty(currentFile) ? "document.xps" : currentFile;
            var extension = Path.GetExtension(fileName);
            var filter = $"{extension.TrimStart('.').ToUpperInvariant()} (*{extension})|*{extension}";
            if (_dialogService.ShowSaveFileDialog(fileName, filter, out string filePath) != true)
                return false;
            Save(filePath);
            _host.IsConvertedFile = false;
            _host.SetCurrentOpenedFile(filePath);
            _host.SetCurrentDocumentTitle(filePath);
            return true;
        }

        private void Save(string filePath)
        {
            var context = _host.GetCompiledDocumentContext();
            var stream = context?.GetStream(DocumentUsageArea.Original);
            if (stream == null)
                return;
            stream.Position = 0;
            using (var file = File.Create(filePath))
            {
                stream.CopyTo(file);
            }
            _fileSaver?.Reset();
        }
    }
}
